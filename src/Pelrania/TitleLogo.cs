/*
 * Builds and drives the title screen's logo sprite and up to four avatar models, all parented
 * under one GameObject whose scale follows the screen's aspect ratio. The constructor creates the
 * sprite, then one model per replica player, and enters the Start step. The owner then calls
 * Update each frame, moves through the steps with ChangeStep, polls IsLogoAppearStepDone and
 * IsAvatarStopStepDone, and calls PreDestroy at the end. Each object's own visibility flag is
 * combined with the shared isDisp_ flag. Models stay hidden until every model reports its
 * equipment and accessories loaded.
 */
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania
{

	//-------------------------------------------------------------------------
	public class TitleLogo : CommonPartsBase
	{
		// スプライトオブジェクト
		private struct ObjInfo
		{
			public	string			resName;		//!< リソース名
			public	string			animName;		//!< アニメ名
			public	Vector3			pos;			//!< 位置
			public	float			scaleRatio;		//!< 倍率

			public ObjInfo( string _resName, string _animName, Vector3 _pos, float _scaleRatio )
			{
				resName		= _resName;
				animName	= _animName;
				pos			= _pos;
				scaleRatio	= _scaleRatio;
			}
		}

		/// <summary>
		/// Indexes sprs_, sprDisps_ and g_objInfoes; NUM is the number of sprite slots and bounds
		/// every sprite loop.
		/// </summary>
		private enum OBJ_ID
		{
			LOGO = 0,
			NUM,
		}

		/// <summary>
		/// Needs one entry per OBJ_ID below NUM, because CreateSprite reads g_objInfoes[i] for each
		/// slot.
		/// </summary>
		private static ObjInfo[] g_objInfoes =
		{
			new ObjInfo( "title/$0/title_logo.uss",	"title_anm",	new Vector3( -13.0f,	200.0f,	LOGO_POS_Z ),	1.0f ),
		};

		private const float	LOGO_POS_Z			= -10.14f;
		private const float	AVATAR1_POS_Z		= -10.06f;
		private const float	AVATAR2_POS_Z		= -10.10f;
		private const float	AVATAR3_POS_Z		= -10.06f;
		private const float	AVATAR4_POS_Z		= -10.10f;
		private const float	AVATAR_SCALE_STD	= 0.6f;
		/// <summary>
		/// Z offsets handed to each sprite, per index and per priority.
		/// </summary>
		private const float INTV_PER_IDX		= -0.0001f;
		private const float INTV_PER_PRIO		= -0.0020f;

		/// <summary>
		/// Blend time passed to the models when AvatarStop switches them to BattleWait.
		/// </summary>
		private const int ANIM_INTP_TIME		= 18;

		/// <summary>
		/// AvatarStop counts as done once stepCount_ reaches this value, which is 0.7 seconds at 60
		/// units per second.
		/// </summary>
		private const int AVATAR_STOP_STEP_TIME	= 42;

		//! モデル位置
		private static Vector3[][] g_modelPoses =
		{
			//モデル数1
			new Vector3[]
			{
				new Vector3(    0f,	-420f, AVATAR1_POS_Z),
			},
			//モデル数2
			new Vector3[]
			{
				new Vector3( -60.000004f,	-420f, AVATAR1_POS_Z),
				new Vector3(  60.000004f,	-420f, AVATAR1_POS_Z),
			},
			//モデル数3
			new Vector3[]
			{
				new Vector3( -120.00001f,	-420f, AVATAR3_POS_Z),
				new Vector3(    0f,	-420f, AVATAR3_POS_Z),
				new Vector3(  120.00001f,	-420f, AVATAR3_POS_Z),
			},
			//モデル数4
			new Vector3[]
			{
				new Vector3( -180f,	-420f, AVATAR3_POS_Z),
				new Vector3(  -60.000004f,	-420f, AVATAR3_POS_Z),
				new Vector3(   60.000004f,	-420f, AVATAR3_POS_Z),
				new Vector3(  180f,	-420f, AVATAR3_POS_Z),
			},
		};

		// ステップ
		//-------------------------------------------------------------------------
		public enum Step
		{
			Start,
			LogoAppear,
			AvatarStop,
			Wait,
		}


		// プロパティ
		//-------------------------------------------------------------------------
		private TitleLogo.Step step_;
		/// <summary>
		/// A float because SetupDisp adds 60 * deltaTime per Update rather than whole frames.
		/// </summary>
		private float stepCount_;

		private Vector3			pos_;
		private Vector3			rot_;
		private Vector3			scale_;

		private DispObject		dispObj_;
		private Sprite[]		sprs_;
		private bool[]			sprDisps_;

		/// <summary>
		/// Capped at 4 in CreateModel to match the four rows of g_modelPoses.
		/// </summary>
		private int				modelNum_;
		private AvatarModel[]	models_;
		private bool[]			modelDisps_;
		/// <summary>
		/// Latches true once every model has loaded, and starts true when there are no models.
		/// </summary>
		private bool			modelLoaded_;


		// メソッド
		//-------------------------------------------------------------------------
		public TitleLogo()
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
		/// Pushes the combined visibility to every sprite and model right away, instead of waiting
		/// for the next Update. Models additionally require modelLoaded_.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;

			if( sprs_ != null && sprDisps_ != null)
			{
				for( int i = 0; i < (int)OBJ_ID.NUM; i++ )
				{
					if( sprs_[i] != null )
					{
						sprs_[i].SetDisp( ( isDisp_ && sprDisps_[i] ), isImmediately );
					}
				}
			}

			if( models_ != null && modelDisps_ != null )
			{
				for( int i = 0; i < modelNum_; i++ )
				{
					if( models_[i] != null )
					{
						models_[i].SetDisp( ( isDisp_ && modelDisps_[i] && modelLoaded_ ), isImmediately );
					}
				}
			}
		}

		//--------------------------------------------
		// 遷移
		public void ChangeStep( TitleLogo.Step step )
		{
			// Resetting the count makes IsAvatarStopStepDone measure time from this step change.
			step_		= step;
			stepCount_	= 0.0f;

			switch( step )
			{
				// Start hides the logo and starts each model running with no blend. Each model is
				// then advanced a random 0 to 59 frames (the upper bound of the int Range is
				// exclusive), so the avatars do not move in lockstep.
				case Step.Start:
					SetSpriteDisp( OBJ_ID.LOGO, false );

					// アバター
					for( int i = 0; i < modelNum_; i++ )
					{
						StartModelAnim( i, BattleModel.AnimType.Run, 0 );

						// アニメ進行
						int frameMax = 60;	// 1ループの長さを固定にする
						int frame	= UnityEngine.Random.Range( 0, frameMax );
						TickModelAnim( i, frame, false );
					}
					break;
				// LogoAppear plays title_anm once without looping, which lets IsSpriteAnimEnd
				// become true and end the step.
				case Step.LogoAppear:
					SetSpriteDisp( OBJ_ID.LOGO, true );
					StartSpriteAnim( OBJ_ID.LOGO, "title_anm" );
					SetSpriteAnimLoop( OBJ_ID.LOGO, false );
					break;
				case Step.AvatarStop:
					// アバター
					for( int i = 0; i < modelNum_; i++ )
					{
						// Blends each model into BattleWait over ANIM_INTP_TIME frames, then
						// applies a random 0 to 59 frame offset with isWithoutIntp set to true.
						StartModelAnim( i, BattleModel.AnimType.BattleWait, ANIM_INTP_TIME );

						// アニメ進行
						int frameMax = 60;	// 1ループの長さを固定にする
						int frame	= UnityEngine.Random.Range( 0, frameMax );
						TickModelAnim( i, frame, true );
					}
					break;
				case Step.Wait:
					break;
			}
		}

		//--------------------------------------------
		public TitleLogo.Step GetStep()
		{
			return step_;
		}

		//--------------------------------------------
		// ロゴ出現ステップ終了か
		public bool IsLogoAppearStepDone()
		{
			// Only reports true while in LogoAppear; a finished logo animation in any other step
			// still returns false.
			if( step_ == Step.LogoAppear )
			{
				if( IsSpriteAnimEnd( OBJ_ID.LOGO ) == true )
				{
					return true;
				}
			}

			return false;
		}

		//--------------------------------------------
		public bool IsAvatarStopStepDone()
		{
			if( step_ == Step.AvatarStop )
			{
				// stepCount_ grows by 60 * deltaTime per Update. At 60 fps this takes 42 Updates,
				// and at 30 fps 21 Updates adding 2 each.
				if( stepCount_ >= AVATAR_STOP_STEP_TIME )
				{
					return true;
				}
			}

			return false;
		}


		//-------------------------------------------------------------------------
		private void Init()
		{
			// The sprite must be created first, because CreateModel parents the models to
			// dispObj_'s GameObject. CreateSprite also fills scale_, which CreateModel divides by.
			CreateSprite();
			CreateModel();

			isDisp_		= false;
			// Runs after CreateModel because the Start step starts animations on the models.
			ChangeStep( Step.Start );

			pos_		= Vector3.zero;
			rot_		= Vector3.zero;
			scale_		= Vector3.one;

			// With zero players there is nothing to wait for, so models count as loaded from the
			// start.
			modelLoaded_ = ( modelNum_ > 0 ) ? false : true;
		}

		private void Term()
		{
			DestroyModel();
			DestroySprite();

			DataLoader.UnloadAssetBundleFromMemory( "title", false );
		}

		private void SetupDisp()
		{
			// モデルのロード判定
			if( modelLoaded_ == false &&
				models_ != null && modelDisps_ != null )
			{
				// Each model's display flag is set from whether its equipment and accessories are
				// loaded. Once all are set, modelLoaded_ latches and this check stops running.
				bool allLoaded = true;

				for( int i = 0; i < modelNum_; i++ )
				{
					SetModelDisp( i, models_[i].IsEquipmentLoaded() && models_[i].IsAccessoryLoaded() );

					if( modelDisps_[i] == false )
					{
						allLoaded = false;
					}
				}

				if( allLoaded == true )
				{
					modelLoaded_ = true;
				}
			}

			Vector2 resolution = GameConst.GetResolution();
			float ratio;
			if( resolution.x > resolution.y )
			{
				// This equals (800 / 976) * (x / y). For example, 1920x1080 gives 976 * 0.5625 =
				// 549 and 800 / 549 ≈ 1.457.
				ratio = 800.0f / ( 976.0f * ( resolution.y / resolution.x ) );
			}
			else
			{
				// Portrait uses the fixed 800 / 976.
				ratio = 0.8196721f;
			}

			scale_ = new Vector3( ratio, ratio, 1.0f );

			// The root transform is only updated while displayed.
			if( isDisp_ == true )
			{
				dispObj_.SetupTransformTRS( pos_, rot_, scale_, false );
			}

			SetupSpriteDisp();
			SetupModelDisp();

			// Adds 1 per Update at 60 fps, so step timing follows real time.
			stepCount_ += ( 60.0f * Time.deltaTime );
		}

		private void CreateSprite()
		{
			dispObj_ = new DispObject();
			Debug.Assert( dispObj_ != null );

			GameObject goTemp = new GameObject( "TitleLogo_" );
			Debug.Assert( goTemp != null );
			dispObj_.SetGameObject( goTemp );
			dispObj_.SetTransform( goTemp.transform );

			sprs_ = new Sprite[(int)TitleLogo.OBJ_ID.NUM];
			Debug.Assert( sprs_ != null );

			sprDisps_	= new bool[sprs_.Length];
			Debug.Assert( sprDisps_ != null );

			// Called before the positions below so that scale_ already holds the aspect ratio they
			// divide by. Init later resets scale_ to one, and the next Update recomputes it.
			SetupDisp();

			TextTagParser ttp = new TextTagParser();
			ttp.SetPresetText( 0, LocaleManager.GetLocale() );
			Vector2 resolution = GameConst.GetResolution();
			for( int i = 0; i < (int)TitleLogo.OBJ_ID.NUM; i++ )
			{
				ObjInfo objInfo	= g_objInfoes[i];

				sprs_[i] = new Sprite( 0 );
				Debug.Assert( sprs_[i] != null );
				// The resource name is passed through a TextTagParser whose preset 0 holds the
				// current locale.
				sprs_[i].Load( ttp.ParseText( objInfo.resName ), string.Empty );

				sprs_[i].SetAnimNo( objInfo.animName );
				
				// In landscape, y is replaced by half of mainCameraSize divided by scale_.y, the
				// scale that the parent object receives; x and z are kept.
				if( resolution.y < resolution.x )
				{
					sprs_[i].SetPos( new Vector3( objInfo.pos.x, ( ( GameConst.mainCameraSize * 0.5f ) / scale_.y ), objInfo.pos.z ) );
				}
				else
				{
					sprs_[i].SetPos( objInfo.pos );
				}
				
				sprs_[i].SetScale( new Vector3( objInfo.scaleRatio, objInfo.scaleRatio, 1.0f ) );
				sprs_[i].SetPosZIntervalPerIndex( INTV_PER_IDX );
                sprs_[i].SetPosZIntervalPerPriority( INTV_PER_PRIO );

				// Stays hidden until ChangeStep(LogoAppear) sets the flag.
				sprDisps_[i] = false;

				// Parenting to goTemp puts the sprite under dispObj_'s scaled transform.
				sprs_[i].SetParentGameObject( goTemp );
			}
		}

		private void DestroySprite()
		{
			if( sprs_ != null )
			{
				// Each sprite is detached from the root before PreDestroy, going from the last
				// slot down.
				for( int i = ( (int)TitleLogo.OBJ_ID.NUM - 1 ); i >= 0; i-- )
				{
					if( sprs_[i] != null )
					{
						sprs_[i].SetParentGameObject( null );

						sprs_[i].PreDestroy( false );
						sprs_[i] = null;
					}
				}

				sprs_ = null;
			}

			sprDisps_ = null;

			if( dispObj_ != null )
			{
				GameObject goTemp = dispObj_.GetGameObject();
				if( goTemp != null )
				{
					// The root GameObject is destroyed only after the sprites have been detached
					// and released.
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
			if( ( sprs_ != null ) && ( sprDisps_ != null ) )
			{
				for( int i = 0; i < (int)TitleLogo.OBJ_ID.NUM; i++ )
				{
					if( sprs_[i] != null )
					{
						//特に期間指定なしの場合
						sprs_[i].SetDisp( ( isDisp_ && sprDisps_[i] ) );

						//座標反映
						sprs_[i].TickAnim( 1.0f, false );

						//アニメーションをリアルタイムで完了させる強制Updateを呼ぶ
						sprs_[i].Update();
					}
				}
			}
		}

		private Sprite GetSprite( TitleLogo.OBJ_ID objID )
		{
			return sprs_[(int)objID];
		}

		/// <summary>
		/// SetAnimNo followed by RestartAnim makes playback begin from the animation's start.
		/// </summary>
		private void StartSpriteAnim( TitleLogo.OBJ_ID objID, string animNo, int animIntpTime = 0 )
		{
			//ここでアニメーション番号を再設定している。
			sprs_[(int)objID].SetAnimNo( animNo, animIntpTime );

			//ここで再生している。
			sprs_[(int)objID].RestartAnim();
		}
		private void TickSpriteAnim( TitleLogo.OBJ_ID objID, int frame )
		{
			sprs_[(int)objID].TickAnim( frame );
		}
		private void SetSpriteAnimLoop( TitleLogo.OBJ_ID objID, bool isLoop )
		{
			sprs_[(int)objID].SetAnimLoop( isLoop );
		}
		private bool IsSpriteAnimEnd( TitleLogo.OBJ_ID objID )
		{
			return sprs_[(int)objID].IsAnimEnd();
		}

		/// <summary>
		/// Only stores the flag; it takes effect at the next SetupSpriteDisp or SetDisp.
		/// </summary>
		private void SetSpriteDisp( TitleLogo.OBJ_ID objID, bool isDisp )
		{
			sprDisps_[(int)objID] = isDisp;
		}
		private bool IsSpriteDisp( TitleLogo.OBJ_ID objID )
		{
			return sprDisps_[(int)objID];
		}


		private void CreateModel()
		{
			models_		= null;
			modelDisps_ = null;

			// 見た目設定
			GameObject dispObjGo = dispObj_.GetGameObject();

			Vector2 resolution = GameConst.GetResolution();
			// Landscape y shared by all models: mainCameraSize minus 24, divided by scale_.y and
			// negated.
			float ofsY = -( ( GameConst.mainCameraSize - 24.0f ) / scale_.y );

			// At most four models are shown, one per row count in g_modelPoses.
			modelNum_ = Mathf.Min( PlayerMng.GetInstance().ReplicaPlayers.GetPlayerNum(), 4 );

			if( modelNum_ > 0 )
			{
				models_ = new AvatarModel[modelNum_];
				Debug.Assert( models_ != null );

				modelDisps_ = new bool[modelNum_];
				Debug.Assert( modelDisps_ != null );

				for( int i = 0; i < modelNum_; i++ )
				{
					PlayerData pd = PlayerMng.GetInstance().ReplicaPlayers.GetPlayerByIndex(i);

					models_[i] = new AvatarModel( pd, null );
					models_[i].SetFaceData( pd.FaceData );		// 顔データだけは保存してあるので、再度設定しておく
					models_[i].StartAnim( BattleModel.AnimType.Wait );

					if( resolution.y < resolution.x )
					{
						// Row modelNum_ - 1 holds the positions for that count; for example, 3
						// players use row 2 with x at -120, 0 and 120. In landscape, y is replaced
						// by ofsY.
						Vector3 pos = g_modelPoses[modelNum_ - 1][i];
						pos.y = ofsY;
						models_[i].SetPos( pos );
					}
					else
					{
						models_[i].SetPos( g_modelPoses[modelNum_ - 1][i] );
					}

					models_[i].SetScale( new Vector3( AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1.0f ) );

					modelDisps_[i] = false;

					// Parenting to the root makes the models follow dispObj_'s aspect scale.
					if( dispObjGo != null )
					{
						GameObject objGo = models_[i].GetGameObject();
						if( objGo != null )
						{
							objGo.transform.parent = dispObjGo.transform;
						}
					}
				}
			}
		}

		private void DestroyModel()
		{
			if( models_ != null )
			{
				for( int i = ( modelNum_ - 1 ); i >= 0; i-- )
				{
					if( models_[i] != null )
					{
						models_[i].PreDestroy();
						models_[i] = null;
					}
				}
				models_ = null;
			}

			modelDisps_ = null;
		}

		private void SetupModelDisp()
		{
			// 見た目設定
			if( ( models_ != null) && ( modelDisps_ != null ) )
			{
				for( int i = 0; i < modelNum_; i++ )
				{
					if( models_[i] != null )
					{
						// Requiring modelLoaded_ keeps every model hidden until all of them have
						// loaded, so they appear together.
						models_[i].SetDisp( ( isDisp_ && modelDisps_[i] && modelLoaded_ ) );

						models_[i].Update();
					}
				}
			}
		}

		private void StartModelAnim( int index, BattleModel.AnimType animType, int animIntpTime = 0 )
		{
			// Indices outside 0 to modelNum_ - 1 are ignored here and in the helpers below.
			if( ( index >= 0 ) && ( index < modelNum_ ) )
			{
				models_[index].StartAnim( animType, animIntpTime );
			}
		}

		private void TickModelAnim( int index, int frame, bool isWithoutIntp = false )
		{
			if( ( index >= 0 ) && ( index < modelNum_ ) )
			{
				models_[index].TickAnim( frame, isWithoutIntp );
			}
		}

		private void SetModelDisp( int index, bool isDisp )
		{
			if( ( index >= 0 ) && ( index < modelNum_ ) )
			{
				modelDisps_[index] = isDisp;
			}
		}
		//　表示フラグ
		private bool IsModelDisp( int index )
		{
			// Returns false for an out-of-range index.
			if( ( index >= 0 ) && ( index < modelNum_ ) )
			{
				return modelDisps_[index];
			}

			return false;
		}

		//　モデルロード完了フラグ
		public bool IsModelLoaded()
		{
			return modelLoaded_;
		}
	}

} // Pelrania
