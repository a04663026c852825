/*
 * Marks an item as picked up while the current touch lies inside a world-space rectangle centred
 * on the object, and sends OnPickupItem to a registered receiver on each such frame. Update clears
 * the flag every frame, converts the touch point through the scene's ScrollBg into a static
 * position shared by all instances, and tests it against the rectangle.
 */
using UnityEngine;

namespace Pelrania
{
public class PickupItem : MonoBehaviour
{
	/// <summary>
	/// Colliderを指定するとそのSizeが拾える範囲
	/// </summary>
	[SerializeField]
	private		BoxCollider2D	boxCollider2D_ = null;
	
	/// <summary>
	/// 拾える範囲
	/// </summary>
	[SerializeField]
	private		Rect			pickupRange_ = new Rect( 0.0f, 0.0f, 1.0f, 1.0f);

	/// <summary>
	/// 拾われてるか
	/// </summary>
	private		bool			isPickup_ = false;
	
	/// <summary>
	/// アイテムを受け取るオブジェクト
	/// </summary>
	private		GameObject		receive_ = null;
	
	/// <summary>
	/// confirm_ and each instance's count_ work as a frame counter: the first instance to step
	/// count_ past confirm_ converts the touch point, and the rest copy confirm_ and reuse
	/// touchOnPos_. For example, A goes to 1, which is above 0, so it converts; B then gets 1,
	/// which is not above 1, so it only syncs.
	/// </summary>
	private static int				confirm_ = 0;
	private static Vector2			touchOnPos_ = new Vector2();
	private static ScrollBg			scrollBg_ = null;
	private		int					count_ = 0;
	
	/// <summary>
	/// 初期化
	/// </summary>
	private void	Start()
	{
		if( boxCollider2D_)
		{
			SetRange( boxCollider2D_.size);
			// とりあえず消しとく
			boxCollider2D_.enabled = false;
		}
	}

	/// <summary>
	/// 更新!!
	/// </summary>
	private void	Update()
	{
		isPickup_ = false;

		if( !solritor.Pad.IsTouchOn())
		{
			return;
		}
		if(EventManager.GetTownScene() != null && EventManager.GetTownScene().IsAnyInfoViewing())
		{
			return;
		}

		if( DialogWindowMng.GetInstance().IsBusy())
		{
			return;
		}
		if( !scrollBg_)
		{
			GameObject	go = GameObject.Find( "ScrollBg_");
			if( go)
			{
				scrollBg_ = go.GetComponent<ScrollBg>();
			}
			else
			{
				return;
			}
		}
		count_++;
		if( confirm_ < count_)
		{
			touchOnPos_ = scrollBg_.GetWorldPosByScreenPos( solritor.Pad.GetTouchOnPoint());
			confirm_ = count_;
		}
		else
		{
			count_ = confirm_;
		}
		if( pickupRange_.Contains( touchOnPos_))
		{
			isPickup_ = true;

			if(receive_)
			{
				receive_.SendMessage( "OnPickupItem", this);
			}
		}
	}

	/// <summary>
	/// アイテムを取れてるか
	/// </summary>
	public		bool	isPickup
	{
		get
		{
			return isPickup_;
		}
	}

	/// <summary>
	/// 拾われた時にデータを送る場所を指定
	/// </summary>
	public	void	SetReceiveGameObject( GameObject receive)
	{
		receive_ = receive;
	}

	/// <summary>
	/// 拾える範囲を直接指定
	/// </summary>
	public	void	SetRange( Vector2 range)
	{
		// Size is set before center because setting a Rect's size keeps its minimum corner; in the
		// other order the rectangle would end up offset from the transform.
		pickupRange_.size = range;
		pickupRange_.center = transform.position;
	}

	public	void	SetRangeOffset( Vector2 range, Vector2 offset)
	{
		pickupRange_.size = range;
		pickupRange_.center = new Vector2( transform.position.x + offset.x, transform.position.y + offset.y);
	}
}
} //end of namespace Pelrania
