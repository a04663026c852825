/*
 * Tracks one pointer and a two-finger pinch from Unity's Input. Touches drive it on Android and
 * iPhone players, and the mouse button and scroll wheel drive it everywhere else. All state sits
 * in static fields. The constructor registers the single instance and clears the pointer record,
 * Update refreshes the state, and the static getters return only what the last Update stored. Each
 * update saves the old point in prev before writing cur, and it derives the on and off edge flags
 * by comparing the new frame with the stored state. Those edge flags are true only for the update
 * in which the change happens.
 */
using UnityEngine;

namespace solritor
{
	public class Pad
	{
		/// <summary>
		/// Set by the first constructor call; a later construction logs an error and leaves this
		/// unchanged.
		/// </summary>
		private static Pad instance_ = null;

		///** タッチ情報保持構造体.*/
		private struct MSINFO
		{
			/// <summary>
			/// Written only while the pointer is held, so after release it keeps the last held
			/// point.
			/// </summary>
			public Vector2	cur;
			/// <summary>
			/// Holds the cur value from before the latest held update; on the first press frame
			/// this is the last point of the previous press, or zero.
			/// </summary>
			public Vector2	prev;
			/// <summary>
			/// Copied from cur on the press frame, after cur has been refreshed, so it is this
			/// frame's press point.
			/// </summary>
			public Vector2	on;
			/// <summary>
			/// Copied on the release frame, when cur is not refreshed, so it equals the last held
			/// point.
			/// </summary>
			public Vector2	off;

			public bool isClicked;
			public bool isClickOn;
			public bool isClickOff;
			
			/// <summary>
			/// Zeroes every point and flag; Init calls this for mouseInfo_ only, and pinchInfo_
			/// keeps its default zero values.
			/// </summary>
			public void Clear()
			{
				cur		= Vector2.zero;
				prev	= Vector2.zero;
				on		= Vector2.zero;
				off		= Vector2.zero;

				isClicked  = false;
				isClickOn  = false;
				isClickOff = false;
			}
		}

		/** マウス.*/
		private static MSINFO mouseInfo_;

		/** ピンチ情報保持構造体.*/
		private struct PNINFO
		{
			/// <summary>
			/// With touch this is the measured finger gap; with the mouse it is a made-up value
			/// that the wheel scales.
			/// </summary>
			public float distCur;
			public float distPrev;
			/// <summary>
			/// Gap at pinch start: measured with touch, and fixed at 200 with the mouse.
			/// </summary>
			public float distOn;
			public float distOff;

			/// <summary>
			/// Taken only on the start frame: the midpoint of the two touches, or the mouse
			/// position.
			/// </summary>
			public Vector2 centerOn;

			public bool	isPinched;
			public bool	isPinchOn;
			public bool	isPinchOff;

			public void Clear()
			{
				distCur = 0.0f;
				distPrev = 0.0f;
				distOn = 0.0f;
				distOff = 0.0f;

				centerOn = Vector2.zero;

				isPinched = false;
				isPinchOn = false;
				isPinchOff = false;
			}
		}
		
		/** ピンチ. */
		private static PNINFO pinchInfo_;

		/** コンストラクタ. */
		public Pad()
		{
			// A second construction is logged and returns early, so it neither replaces the
			// instance nor calls Init again.
			if( instance_ != null )
			{
				Debug.Error( "シングルトンオブジェクト" + this + "を多重生成" );
				return;
			}

			instance_ = this;

			Init();
		}
		/** インスタンス取得. */
		public static Pad GetInstance() { return instance_; }

		/** 初期化. */
		private void Init()
		{
			mouseInfo_.Clear();
		}

		/** 終了. */
		private void Term()
		{
			// nop
		}
		
		/** 更新. */
		public static void Update()
		{
			// Android and iPhone players read touches; every other platform, including the editor,
			// reads the mouse.
			if( UnityEngine.Application.platform == RuntimePlatform.Android || UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer )
				UpdateTouch();
			else
				UpdateMouse();
		}

		/** 指した座標を取得. */
		public static Vector2 GetTouchPoint()		{ return mouseInfo_.cur; }
		/** 指した座標(1Frame前)を取得. */
		public static Vector2 GetTouchPrevPoint()	{ return mouseInfo_.prev; }
		/** 画面に触れた最初の座標を取得. */
		public static Vector2 GetTouchOnPoint()		{ return mouseInfo_.on; }
		/** 画面から離れた時の座標を取得. */
		public static Vector2 GetTouchOffPoint()	{ return mouseInfo_.off; }
		  
		/** 画面に触れているか. */
		public static bool IsTouched()				{ return mouseInfo_.isClicked; }
		/** 画面に指が触れた瞬間か. */
		public static bool IsTouchOn()				{ return mouseInfo_.isClickOn; }
		/** 画面から指が離れた瞬間か. */
		public static bool IsTouchOff()				{ return mouseInfo_.isClickOff; }

		/** 2本指の距離. */
		public static float GetPinchDistance()		{ return pinchInfo_.distCur; }
		/** 2本指の距離Prev. */
		public static float GetPinchPrevDistance()	{ return pinchInfo_.distPrev; }
		/** 2本指の押した距離. */
		public static float GetPinchOnDistance()	{ return pinchInfo_.distOn; }
		/** 2本指の離した距離. */
		public static float GetPinchOffDistance()	{ return pinchInfo_.distOff; }

		/** 2本指の中心座標（画面上） */
		public static Vector2 GetPinchOnCenter()	{ return pinchInfo_.centerOn; }

		/** ピンチ中か. */
		public static bool IsPinched()				{ return pinchInfo_.isPinched; }
		/** ピンチ開始. */
		public static bool IsPinchOn()				{ return pinchInfo_.isPinchOn; }
		/** ピンチ終了. */
		public static bool IsPinchOff()				{ return pinchInfo_.isPinchOff; }

		/** マウスの更新. */
		private static void UpdateMouse()
		{
			// Button 0 gives its held, pressed-this-frame and released-this-frame states.
			bool bIsClicked = Input.GetMouseButton( 0 );
			bool bIsClickOn = Input.GetMouseButtonDown( 0 );
			bool bIsClickOff = Input.GetMouseButtonUp( 0 );
			
			// Position is sampled only while held, so prev trails cur by one held update and cur
			// stays frozen after release.
			if( bIsClicked )
			{
				mouseInfo_.prev = mouseInfo_.cur;
				mouseInfo_.cur.x = Input.mousePosition.x;
				mouseInfo_.cur.y = Input.mousePosition.y;
			}
			// This runs after cur was refreshed, so on receives this frame's press point.
			if( bIsClickOn )
				mouseInfo_.on = mouseInfo_.cur;
			if( bIsClickOff )
				mouseInfo_.off = mouseInfo_.cur;

			mouseInfo_.isClicked  = bIsClicked;
			mouseInfo_.isClickOn  = bIsClickOn;
			mouseInfo_.isClickOff = bIsClickOff;

			// pinch
			bool bIsPinched = false;
			bool bIsPinchOn = false;
			bool bIsPinchOff = false;

			// Wheel movement stands in for a pinch: any frame with an absolute delta above 0.001
			// counts as pinched, so the pinch ends on the first frame the wheel is still.
			float fScrollWheel = Input.GetAxis("Mouse ScrollWheel");
			if( Mathf.Abs(fScrollWheel) > 0.001f )
				bIsPinched = true;

			// Edges compare this frame against the stored isPinched, which is overwritten only at
			// the end of the method.
			bIsPinchOn  = !pinchInfo_.isPinched && bIsPinched;
			bIsPinchOff =  pinchInfo_.isPinched && !bIsPinched;

			if( bIsPinchOn )
			{
				pinchInfo_.centerOn = Input.mousePosition;
				// The start gap is fixed at 200 and then scaled by the wheel delta: a delta of 0.1
				// gives distCur = 200 × 1.1 = 220, with distPrev at 200.
				pinchInfo_.distOn = 200.0f;
				pinchInfo_.distPrev = pinchInfo_.distOn;
				pinchInfo_.distCur  = pinchInfo_.distPrev * (1.0f + fScrollWheel);
			}
			else if( bIsPinchOff )
			{
				// On the end frame distCur is not scaled, so distOff keeps the last scaled value.
				pinchInfo_.distOff = pinchInfo_.distCur;
			}
			else if( bIsPinched )
			{
				// Each further wheel frame compounds the scaling: from 220 with a delta of 0.1,
				// distPrev becomes 220 and distCur becomes 242.
				pinchInfo_.distPrev = pinchInfo_.distCur;
				pinchInfo_.distCur  = pinchInfo_.distCur * (1.0f + fScrollWheel);
			}

			pinchInfo_.isPinched  = bIsPinched;
			pinchInfo_.isPinchOn  = bIsPinchOn;
			pinchInfo_.isPinchOff = bIsPinchOff;
		}

		/** タッチの更新. */
		private static void UpdateTouch()
		{
			// タッチのカウント.
			int iTouchCount = Input.touchCount;
			// Flags are reset first, so they read false on frames with no touch at all.
			mouseInfo_.isClicked = mouseInfo_.isClickOn = mouseInfo_.isClickOff = false;

			for( int i = 0; i < iTouchCount; ++i )
			{
				// Only the first touch drives the pointer, so the loop body runs at most once.
				if( i > 0 ) break; // 1本指のみ

				Touch touch = Input.touches[0];
				TouchPhase phase = touch.phase;
		
				// Moved and Stationary count as held. Ended and Canceled count as released and
				// leave cur unchanged.
				bool bIsClicked  = phase != TouchPhase.Canceled && phase != TouchPhase.Ended;
				bool bIsClickOn  = phase == TouchPhase.Began;
				bool bIsClickOff = phase == TouchPhase.Canceled || phase == TouchPhase.Ended;
	
				// 指した座標保存.
				if( bIsClicked )
				{
					mouseInfo_.prev = mouseInfo_.cur;
					mouseInfo_.cur.x = touch.position.x;
					mouseInfo_.cur.y = touch.position.y;
				}

				// 画面に触れた最初の座標保存.
				if( bIsClickOn )
					mouseInfo_.on = mouseInfo_.cur;

				// 画面から離れたときの座標保存.
				if( bIsClickOff )
					mouseInfo_.off = mouseInfo_.cur;

				mouseInfo_.isClicked  = bIsClicked;
				mouseInfo_.isClickOn  = bIsClickOn;
				mouseInfo_.isClickOff = bIsClickOff;
			}

			// pinch
			bool bIsPinched = false;
			bool bIsPinchOn = false;
			bool bIsPinchOff = false;

			float fDist = 0.0f;
			Vector2 centerOn = Vector2.zero;

			// A pinch needs exactly two touches, so one finger or three fingers end it.
			if( iTouchCount == 2 )
			{
				bIsPinched = true;
				fDist = Vector2.Distance( Input.touches[0].position, Input.touches[1].position );
				centerOn = ( Input.touches[0].position + Input.touches[1].position ) * 0.5f;
			}

			bIsPinchOn  = !pinchInfo_.isPinched && bIsPinched;
			bIsPinchOff =  pinchInfo_.isPinched && !bIsPinched;

			// distCur is written before the start check, so on the start frame distOn, distPrev
			// and distCur all equal the measured gap. For example, fingers 300 px apart set all
			// three to 300.
			if( bIsPinched )
			{
				pinchInfo_.distPrev = pinchInfo_.distCur;
				pinchInfo_.distCur = fDist;
			}

			if( bIsPinchOn )
			{
				pinchInfo_.distOn = pinchInfo_.distCur;
				pinchInfo_.distPrev = pinchInfo_.distCur;
				pinchInfo_.centerOn = centerOn;
			}
			// distCur is written only while pinched, so on the end frame it still holds the last
			// two-finger gap.
			if( bIsPinchOff )
				pinchInfo_.distOff = pinchInfo_.distCur;

			pinchInfo_.isPinched  = bIsPinched;
			pinchInfo_.isPinchOn  = bIsPinchOn;
			pinchInfo_.isPinchOff = bIsPinchOff;
		}
	}
}
