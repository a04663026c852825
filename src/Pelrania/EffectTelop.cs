/*
 * Plays on-screen title overlays from static methods, borrowing the EffectManager object to host
 * their coroutines. The dungeon-clear and quest-clear telops share one static sprite, which plays
 * two non-looping animations with a pause between them and is then released. IsEnd reports whether
 * that sprite is free, and a start call made while it is busy does nothing. The town telop loads a
 * prefab from an asset bundle and instantiates it. It stays on screen until TownEnd sets a flag,
 * then fades out and is destroyed.
 */
using UnityEngine;
using System.Collections;
using solritor;

namespace Pelrania
{
	public class EffectTelop
	{
		static solritor.Sprite sprite_;
		static GameObject obj_;
	
		/// <summary>
		/// TownEnd sets this flag and the town coroutine waits on it before fading. Each TownStart
		/// resets it to false.
		/// </summary>
		static bool tonwTelopEnd_ = false;
		// ---------------------------------------------------------------------------
		// ダンジョンクリアテロップ 再生開始
		// ---------------------------------------------------------------------------
		public static void DungeonClear ()
		{
			if (!IsEnd ()) {
				return;
			}
			
			// The sprite is assigned before the coroutine starts, so IsEnd turns false at once and
			// the coroutine has an object to load into.
			sprite_ = new solritor.Sprite (0);
			{
				GameObject managerObject = GameObject.Find ("EffectManager");
				if (managerObject) {
					// Coroutines need a MonoBehaviour to run on, so this static class uses the
					// EffectManager component.
					managerObject.GetComponent<EffectManager> ().StartCoroutine (TelopDungeonClear_coroutine ());
				}
			}
		}
		static IEnumerator TelopDungeonClear_coroutine ()
		{
			sprite_.Load ("result/clear.uss");
			sprite_.SetAnimNo ("clear_01");
			sprite_.SetAnimLoop (false);				
			sprite_.SetPosZIntervalPerIndex (-0.002f);				
			sprite_.SetPos (Vector3.zero);
				
			float ratio = GameConst.GetAspectRatio ();
			float scale = 1.0f;
			// For aspect ratio 0.5, scale = 0.5 / 0.625 = 0.8. Ratios of 0.625 or more keep scale
			// 1.
			if (ratio < 0.625f) {
				scale = ratio / 0.625f;						
			}
			sprite_.SetScale (new Vector3 (scale, scale, 1));

			sprite_.SetDisp (true);
			
			TownSeqObj townSeq = SequenceMng.GetTownSeqObj ();
			if (townSeq != null) {
				// Background music drops to a quarter while the clear jingle plays and returns to
				// full volume once the jingle stops.
				townSeq.SetBGMVolume (0.25f);
			}
			SoundManager.Play ("SD_CLEAR02");
			if (sprite_.IsLoaded ()) {
				// The animation advances one tick per frame until the non-looping animation ends.
				// If the sprite is not loaded, the loop is skipped and the wait follows directly.
				while (!sprite_.IsAnimEnd ()) {
					sprite_.TickAnim (1.0f, false);
					sprite_.Update ();
					yield return null;
				}
			}
				
			// 1.5秒空けて終了処理..
			yield return new WaitForSeconds (1.5f); 
			
			// 中身２層目:ビョーンエフェクト
			sprite_.SetAnimNo ("clear_03");
			sprite_.SetAnimLoop (false);
			if (sprite_.IsLoaded ()) {
				while (!sprite_.IsAnimEnd ()) {
					sprite_.TickAnim (1.0f, false);
					sprite_.Update ();
					yield return null;
				}
			}
			// Volume is restored only after the jingle has finished, not when the animation ends.
			while (SoundManager.IsPlaying ("SD_CLEAR02")) {
				yield return null;
			}
			if (townSeq != null) {
				townSeq.SetBGMVolume (1);
			}
			if (sprite_ != null) {
				// Nulling the sprite makes IsEnd true, so the next telop can start.
				sprite_.PreDestroy (false);
				sprite_ = null;
			}
		}
		public static bool IsEnd ()
		{
			if (sprite_ == null) {
				return true;				
			}	
			return false;
		}
		
		// ---------------------------------------------------------------------------
		// 依頼レベルアップテロップ 再生開始
		// ---------------------------------------------------------------------------
		public static void QuestClear ()
		{
			if (!IsEnd ()) {
				return;
			}
			
			sprite_ = new solritor.Sprite (0);
			{
				GameObject managerObject = GameObject.Find ("EffectManager");
				if (managerObject) {
					managerObject.GetComponent<EffectManager> ().StartCoroutine (TelopQuestClear_coroutine ());
				}
			}
		}
		static IEnumerator TelopQuestClear_coroutine ()
		{
			sprite_.Load ("result/guild_clear.uss");
			sprite_.SetAnimNo ("clear_01");
			sprite_.SetAnimLoop (false);				
			sprite_.SetPosZIntervalPerIndex (-0.002f);				
			sprite_.SetPos (new Vector3 (0, 0, -17.75f));
			sprite_.SetScale (Vector3.one);
				
			float ratio = GameConst.GetAspectRatio ();
			float scale = 1.0f;
			if (ratio < 0.625f) {
				scale = ratio / 0.625f;						
			}
			sprite_.SetScale (new Vector3 (scale, scale, 1));

			sprite_.SetDisp (true);
			
			SoundManager.Play ("SD_CLEAR01");
			if (sprite_.IsLoaded ()) {
				while (!sprite_.IsAnimEnd ()) {
					sprite_.TickAnim (1.0f, false);
					sprite_.Update ();
					yield return null;
				}
			}

			// 1.5秒空けて終了処理..
			yield return new WaitForSeconds (1.5f); 
			
			// 中身２層目:ビョーンエフェクト
			sprite_.SetAnimNo ("clear_03");
			sprite_.SetAnimLoop (false);
			if (sprite_.IsLoaded ()) {
				while (!sprite_.IsAnimEnd ()) {
					sprite_.TickAnim (1.0f, false);
					sprite_.Update ();
					yield return null;
				}
			}
			if (sprite_ != null) {
				sprite_.PreDestroy (false);
				sprite_ = null;
			}
		}
		


		//  ---------------------------------------------------------------------------
		//  街入りテロップ
		//  ---------------------------------------------------------------------------
		public static void TownStart (string townID)
		{
			if (!IsEnd ()) {
				return;
			}
			
			tonwTelopEnd_ = false;
			GameObject managerObject = GameObject.Find ("EffectManager");
			if (managerObject) {
				// For townID "t01" this is "t01/title/t01_title_prefab", loaded from the bundle
				// named by the same ID.
				string resourceName = townID + "/title/" + townID + "_title_prefab";
				DataLoader.LoadAssetBundleIntoMemory
					(
						townID
						, () => {
							Object obj = DataLoader.GetAsset<Object> (resourceName);
							if (obj == null) {
								UnityEngine.Debug.Log ("<color=red>EffectTelop: No Prefab " + resourceName + "</color>");
							} else {
								managerObject.GetComponent<EffectManager> ().StartCoroutine 
									(
										TelopTownStart_coroutine (obj)
									);
							}
							// The bundle is unloaded once the prefab has been fetched, whether or
							// not it was found.
							DataLoader.UnloadAssetBundleFromMemory (townID);
						}
					);
			}
		}
		// 演出終了
		public static void TownEnd ()
		{
			tonwTelopEnd_ = true;
		}
		static IEnumerator TelopTownStart_coroutine (Object prefab)
		{
			GameObject obj = Object.Instantiate (prefab) as GameObject;
			obj_ = obj;
			obj.transform.localPosition = new Vector3 (0, 0, -19.25f);
			float scale = 96f;
			
			float ratio = GameConst.GetAspectRatio ();
			
			if (ratio < 0.625f) {
				// The base scale of 96 shrinks by the same aspect factor, so ratio 0.5 gives 76.8.
				scale *= ratio / 0.625f;
			}			
			obj.transform.localScale = new Vector3 (scale, scale, 1f);
			// The title shows for at least 0.2 seconds, even if TownEnd was already called.
			yield return new WaitForSeconds (0.2f);
			while (!tonwTelopEnd_) {
				yield return null;
			}
			
			// フェードアウト
			for (int fade = 1; fade <= 16; ++fade) {
				SpriteRenderer sp = obj.GetComponent<SpriteRenderer> ();
				// Alpha drops by 1/16 each frame, from 15/16 down to 0 on the sixteenth frame.
				sp.color = new Color (1, 1, 1, 1 - (fade / 16.0f));
				yield return null;
			}
			Object.Destroy (obj);
			// obj_ is cleared only if it still points to this instance, because a later TownStart
			// may have replaced it.
			if (obj_ == obj) {
				obj_ = null;
			}
		}
	}
}
