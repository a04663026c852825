/*
 * Shows the title screen's map sprite under one GameObject whose scale follows the screen's aspect
 * ratio, using the same step and visibility scheme as TitleLogo but with a single sprite and no
 * models. The constructor creates the sprite and enters Start, which marks the sprite visible and
 * restarts anime_1. The owner calls Update each frame, which rescales the root and ticks the
 * sprite, and calls PreDestroy to release it. Nothing appears until SetDisp(true) sets the shared
 * isDisp_ flag.
 */
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania
{

	//-------------------------------------------------------------------------
	public class TitleMap : CommonPartsBase
	{
		// スプライトオブジェクト
		private const string ResName		= "title/title_map.uss";
		private const string AnimName		= "anime_1";
		private const float	ScaleRatio		= 1.0f;
		/// <summary>
		/// Static, but built from the MAP_POS_Z constant, so the constant's later declaration order
		/// does not matter.
		/// </summary>
		private static Vector3 Pos			= new Vector3( 0.0f, 0.0f, MAP_POS_Z );

		private const float	MAP_POS_Z		= -10.00f;
		private const float	AVATAR_SCALE_STD	= 0.6f;
		private const float INTV_PER_IDX		= -0.0001f;
		private const float INTV_PER_PRIO		= -0.0020f;

		private const int ANIM_INTP_TIME		= 18;

		private const int AVATAR_STOP_STEP_TIME	= 42;



		// ステップ
		//-------------------------------------------------------------------------
		public enum Step
		{
			Start,
			Wait,
		}


		// プロパティ
		//-------------------------------------------------------------------------
		private TitleMap.Step step_;
		/// <summary>
		/// Counts Update calls as whole numbers, unlike TitleLogo's time-scaled float.
		/// </summary>
		private int stepCount_;

		private Vector3			pos_;
		private Vector3			rot_;
		private Vector3			scale_;

		private DispObject		dispObj_;
		private Sprite			spr_;
		private bool			sprDisp_;


		// メソッド
		//-------------------------------------------------------------------------
		public TitleMap()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			SetupDisp();
		}

		// UIが有効か無効か
		public void SetUIEnable( bool isUIEnable )
		{

		}

		//--------------------------------------------
		// 表示非表示
		public override void SetDisp( bool isDisp )
		{
			this.SetDisp( isDisp, false );
		}

		/// <summary>
		/// Applies the combined visibility right away; the sprite shows only when both isDisp_ and
		/// sprDisp_ are true.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;

			if( spr_ != null )
			{
				spr_.SetDisp( ( isDisp_ && sprDisp_ ), isImmediately );
			}
		}

		//--------------------------------------------
		// 遷移
		public void ChangeStep( TitleMap.Step step )
		{
			step_		= step;
			stepCount_	= 0;

			switch( step )
			{
				// Start shows the sprite and plays anime_1 from its beginning.
				case Step.Start:
					SetSpriteDisp( true );
					StartSpriteAnim( AnimName );
					break;
				case Step.Wait:
					break;
			}
		}

		//--------------------------------------------
		public TitleMap.Step GetStep()
		{
			return step_;
		}

		//-------------------------------------------------------------------------
		private void Init()
		{
			CreateSprite();

			isDisp_		= false;
			// Must follow CreateSprite, since the Start step uses spr_.
			ChangeStep( Step.Start );

			pos_		= Vector3.zero;
			rot_		= Vector3.zero;
			scale_		= Vector3.one;
		}

		private void Term()
		{
			DestroySprite();
		}

		private void SetupDisp()
		{
			Vector2 resolution = GameConst.GetResolution();
			float ratio;
			// Same ratio as TitleLogo. For 1024x768, 976 * 0.75 = 732 and 800 / 732 ≈ 1.093.
			if( resolution.x > resolution.y )
			{
				ratio = 800.0f / ( 976.0f * ( resolution.y / resolution.x ) );
			}
			else
			{
				ratio = 0.8196721f;
			}

			scale_ = new Vector3( ratio, ratio, 1.0f );

			// The root transform is only updated while displayed.
			if( isDisp_ == true )
			{
				dispObj_.SetupTransformTRS( pos_, rot_, scale_, false );
			}

			SetupSpriteDisp();

			stepCount_++;
		}

		private void CreateSprite()
		{
			dispObj_ = new DispObject();
			Debug.Assert( dispObj_ != null );

			GameObject goTemp = new GameObject( "TitleMap_" );
			Debug.Assert( goTemp != null );
			dispObj_.SetGameObject( goTemp );
			dispObj_.SetTransform( goTemp.transform );

			spr_ = new Sprite( 0 );
			Debug.Assert( spr_ != null );
			// The resource name is used as given, with no locale parsing.
			spr_.Load( ResName, string.Empty );

			spr_.SetAnimNo( AnimName );
			
			spr_.SetPos( Pos );

			spr_.SetScale( new Vector3( ScaleRatio, ScaleRatio, 1.0f ) );
			spr_.SetPosZIntervalPerIndex( INTV_PER_IDX );
            spr_.SetPosZIntervalPerPriority( INTV_PER_PRIO );

			sprDisp_ = false;

			// Parenting places the sprite under dispObj_'s scaled transform.
			spr_.SetParentGameObject( goTemp );
		}

		private void DestroySprite()
		{
			if( spr_ != null )
			{
				// The sprite is detached before PreDestroy; the root GameObject is destroyed
				// afterwards.
				spr_.SetParentGameObject( null );

				spr_.PreDestroy( false );
				spr_ = null;
			}

			if( dispObj_ != null )
			{
				GameObject goTemp = dispObj_.GetGameObject();
				if( goTemp != null )
				{
					GameObject.Destroy( goTemp );
					dispObj_.SetGameObject( null );
				}

				dispObj_ = null;
			}
		}

		/// <summary>
		/// Runs every Update: it reapplies the combined visibility, ticks the animation by 1.0, and
		/// forces a sprite Update.
		/// </summary>
		private void SetupSpriteDisp()
		{
			// 見た目設定
			if( spr_ != null )
			{
				//特に期間指定なしの場合
				spr_.SetDisp( ( isDisp_ && sprDisp_ ) );

				//座標反映
				spr_.TickAnim( 1.0f, false );

				//アニメーションをリアルタイムで完了させる強制Updateを呼ぶ
				spr_.Update();
			}
		}

		private Sprite GetSprite()
		{
			return spr_;
		}

		private void StartSpriteAnim( string animNo, int animIntpTime = 0 )
		{
			//ここでアニメーション番号を再設定している。
			spr_.SetAnimNo( animNo, animIntpTime );

			//ここで再生している。
			spr_.RestartAnim();
		}
		private void TickSpriteAnim( int frame )
		{
			spr_.TickAnim( frame );
		}
		private void SetSpriteAnimLoop( bool isLoop )
		{
			spr_.SetAnimLoop( isLoop );
		}
		private bool IsSpriteAnimEnd()
		{
			return spr_.IsAnimEnd();
		}

		private void SetSpriteDisp( bool isDisp )
		{
			sprDisp_ = isDisp;
		}
		private bool IsSpriteDisp()
		{
			return sprDisp_;
		}
	}

} // Pelrania
