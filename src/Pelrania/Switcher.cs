/*
 * Fires once when a collider enters the trigger (by default only the MyAvatar-tagged one). It
 * toggles the configured objects, plays a sound, starts animations and loops a sound while they
 * run. Update polls the animations, stopping the loop and playing an end sound when all finish.
 * Leaving the trigger either deactivates this object, deferred until the animations end, or
 * re-arms it.
 */
using UnityEngine;

namespace Pelrania
{
public class Switcher : MonoBehaviour
{
	private		bool	animePlaying_ = false;
	private		bool	deleteRequest_ = false;
	private		bool	used_ = false;		// 切り替えが通ったか

	[SerializeField]
	private		GameObject[]	disableObjects_;
	[SerializeField]
	private		GameObject[]	enableObjects_;

	[SerializeField]
	private		GameObject[]	animeObjects_;
	[SerializeField]
	private		string[]		animeNames_;

	[SerializeField]
	private		string			onEnterSE_;
	[SerializeField]
	private		string			onAnimeSE_;
	[SerializeField]
	private		string			onAnimeEndSE_;
	[SerializeField]
	private		GameObject		targetSEObject_;
	
	[SerializeField]
	private		bool			deleteAnimeObject_ = false;

	[SerializeField]
	private		bool			playerOnly_ = true;

	[SerializeField]
	private		bool			deleteThisObject_ = true;

	//-----------------------------------
	// 触れ始めたら
	public void OnTriggerEnter2D( Collider2D c)
	{
		if( used_ || (playerOnly_ && !c.CompareTag("MyAvatar")))
		{
			return;
		}
		used_ = true;

		foreach(GameObject obj in disableObjects_)
		{
			obj.SetActive(false);
		}

		foreach(GameObject obj in enableObjects_)
		{
			obj.SetActive(true);
		}

		// エンターSE
		if( onEnterSE_ != string.Empty)
		{
			SoundManager.Play( onEnterSE_, targetSEObject_, 0.0f);
		}
	
		string animeName = string.Empty;
		// animeNames_ is indexed alongside animeObjects_, and an empty name reuses the previous
		// one: names {"Open", ""} play "Open" on both objects. An object is skipped when it is
		// missing or no name has been seen yet.
		for( int i = 0; i < animeObjects_.Length; i++)
		{
			if( animeNames_[i] != string.Empty)
			{
				animeName = animeNames_[i];
			}
			
			if( animeObjects_[i] && animeName != string.Empty)
			{
				animeObjects_[i].GetComponent<Animation>().Play( animeName);
				animePlaying_ = true;
			}
		}

		if(animePlaying_)
		{
			if( onAnimeSE_ != string.Empty)
			{
				// アニメが再生されたならループするSEを鳴らす
				SoundManager.Play( onAnimeSE_, targetSEObject_, 0.0f).Loop(true);
			}
		}
	}

	//-----------------------------------
	// 外れたら消える
	public void OnTriggerExit2D( Collider2D c)
	{
		if( playerOnly_ && !c.CompareTag("MyAvatar"))
		{
			return;
		}
		if( deleteThisObject_)
		{
			// アニメ中だったら消さない
			if( animePlaying_)
			{
				deleteRequest_ = true;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
		else
		{
			// With deleteThisObject_ off, exiting re-arms the switch, so the next entry fires
			// again.
			used_ = false;
		}
	}

	//-----------------------------------
	// 消しリクエストがでていればアニメ終了待ち
	public		void		Update()
	{
		if(animePlaying_)
		{
			bool 	finish = true;
			string	animeName = string.Empty;
			for( int i = 0; i < animeObjects_.Length; i++)
			{
				if( animeNames_[i] != string.Empty)
				{
					animeName = animeNames_[i];
				}
				
				if( animeObjects_[i] && animeName != string.Empty)
				{
					var anime = animeObjects_[i].GetComponent<Animation>();
					if( anime.IsPlaying( animeName))
					{
						finish = false;
					}
					else if( deleteAnimeObject_)
					{
						animeObjects_[i].SetActive(false);
					}
				}
			}
			
			// finish stays true only when no listed animation is still playing, using the same
			// name carry-over as OnTriggerEnter2D.
			if( finish)
			{
				// アニメループSEを消す
				if( onAnimeSE_ != string.Empty)
				{
					SoundManager.Stop( onAnimeSE_, 0.2f);
				}
				
				// アニメ終了SEを鳴らす
				if( onAnimeEndSE_ != string.Empty)
				{
					SoundManager.Play( onAnimeEndSE_, targetSEObject_, 0.0f);
				}
				
				animePlaying_ = false;
			}
		}	// animePlaying_ から外れているのに、deleteが要求されていたら消す
		else if( deleteRequest_)
		{
			gameObject.SetActive(false);
		}
	}
	
}
} //end of namespace Pelrania
