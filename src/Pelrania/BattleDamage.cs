/*
 * Shows a floating damage or heal number for one battle unit, fed from a queue of values. Callers
 * create the UI message with CreateDisp, set the base position and size, queue values with
 * AddDamage, optionally call StartMove, and call Update every frame. Update first runs a small
 * state machine (Enter, Ascend, Descend, Leave) that drives UIMoveCtrl and produces an offset. It
 * then calls SetupMessageDisp, which places and scales the message and restarts its text only when
 * the value, heal flag or canvas size has changed. After each descent, a non-empty queue sends the
 * state back to None and the next value is dequeued in the same frame. An empty queue leads to a
 * short Leave step instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
	public class BattleDamage : BattlePartsBase
	{
		//	定数.
		private	const float	MSG_OFS_RATIO_Z	=	0.2f;
		/// <summary>
		/// The display height is divided by this to get the per-row scale; for example, a height of
		/// 640 gives a scale of 20.
		/// </summary>
		private	const float	MSG_RES_SIZE_Y	=	32.0f;
		private	const float	MSG_MOVE_OFS_Y	=	80.0f;
		private	const float	MSG_EFFECT_OFS_Y=	20.0f;
		/// <summary>
		/// Enter and Leave times are compared with moveCount_, which grows by 60 × deltaTime per
		/// Update, so 1 is about one frame at 60 fps. The other times are passed to
		/// UIMoveCtrl.StartMove.
		/// </summary>
		private	const int	MOVE_ENTER_TIME	=	1;
		private	const int	MOVE_ASCEND_TIME=	16;
		private	const int	MOVE_DESCEND_TIME=	16;
		private	const int	MOVE_EFFECT_TIME=	16;
		private	const int	MOVE_LEAVE_TIME	=	1;


		//	スタティック変数郡.
		//	メッセージ情報.
		static Color			g_msgDamageColor		= new Color( 1.0f, 0.5f, 0.5f );
		static Color			g_msgHealColor			= new Color( 0.5f, 1.0f, 0.5f );
		static Color			g_msgEdgeColor			= Color.black;
		static UIMessageBuildInfo[]	g_msgInfoList		= new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgBtDmg", Vector3.zero, Vector2.one, null ),
		};
		/// <summary>
		/// Shared by every instance and only ever incremented, so each CreateDisp gets a distinct
		/// control name such as "MsgBtDmg_0" or "MsgBtDmg_1".
		/// </summary>
		protected static	int		totalIndex_	=	0;	//	全体数.


		//	変数郡.
		//	メッセージ情報.
		private	UIMessageCtrl	msgCtrl_;		//	移動メッセージ制御.		
		private	bool			isUIEnable_ = true;	//	UI有効.
		//	ベース表示情報.
		private	Vector3			baseDispPos_;	//	基本表示位置.
		private	Vector2			baseDispSize_;	//	基本表示サイズ.
		//	ダメージ情報.
		class DamageInfo
		{
			public int	damage	= 0;
			public bool	isHeal	= false;

			public DamageInfo(){}
			public DamageInfo( int _damage, bool _isHeal ){ damage = _damage; isHeal = _isHeal; }
		}
		/// <summary>
		/// Pending values in arrival order; StartMove and UpdateMove dequeue from it.
		/// </summary>
		private Queue<DamageInfo>	damageInfoes_;
		private int					damage_		= 0;		//	ダメージ値.
		private bool				isHeal_		= false;	//	回復か？.
		//	過去データ.
		private Vector2				msgCanvasSize_;	//	メッセージキャンバスサイズ.
		/// <summary>
		/// Values last sent to the message; SetupMessageDisp compares against these so the message
		/// is not restarted every frame.
		/// </summary>
		private int					msgDamage_ = 0;	//	メッセージダメージ値.
		private bool				msgIsHeal_ = false;	//	メッセージ回復.
		//	移動情報.
		private UIMoveCtrl			move_;			//	移動制御.
		private enum MoveState
		{
			None	=	0,
			Enter,
			Ascend,
			Descend,
			Leave,
			Num,
		}
		private MoveState			moveState_	= MoveState.None;	//	移動状態.
		private float				moveCount_	= 0;				//	移動カウンタ.
		private Vector3				moveOfs_;						//	移動オフセット.

		/**
		 *	コンストラクタ.
		 */
		public BattleDamage()
		{
			//	基本初期化.
			Init();
		}

		/**
		 *	事前破棄.
		 */
		public void PreDestroy()
		{
			Term();
		}

		/**
		 *	UI有効設定.
		 */
		public void SetUIEnable( bool isUIEnable )
		{
			isUIEnable_ = isUIEnable;
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetEnable( isUIEnable );
			}
		}

		/**
		 *	表示設定.
		 */
		public override void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			//	表示情報の保存.
			isDisp_ = isDisp;
			//	表示設定.
			if( msgCtrl_ != null )
			{
				// The message shows only while a value is moving, so setting display on does not
				// reveal an idle number.
				msgCtrl_.SetDisp( isDisp_ && IsMoving(), isImmediately );
			}
		}

		/**
		 *	更新.
		 */
		public void Update()
		{
			//	移動更新.
			UpdateMove();
			//	メッセージ表示.
			SetupMessageDisp();
		}

		/**
		 *	再初期化.
		 */
		public void Reinitialize()
		{
			//	パラメータ初期化.
			InitParam();
		}

		/**
		 *	基本初期化.
		 */
		private void Init()
		{
			//	表示設定.
			isDisp_		= false;
			//	表示制御.
			msgCtrl_	= null;
			//	移動初期化.
			move_		= new UIMoveCtrl();
			solritor.Debug.Assert( move_ != null );
			//	ダメージ情報.
			damageInfoes_ = new Queue<DamageInfo>();
			solritor.Debug.Assert( damageInfoes_ != null );
			//	各種パラメータ.
			InitParam();
		}

		/**
		 *	終了.
		 */
		private void Term()
		{
			//	控え解除.
			DestroyDisp();
			//	ダメージ情報.
			damageInfoes_ = null;
			//	移動解放.
			move_		= null;
		}

		/**
		 *	各種パラメータ初期化.
		 */
		private void InitParam()
		{
			//	表示情報.
			//	位置情報.
			baseDispPos_	= Vector3.zero;
			baseDispSize_	= Vector2.zero;
			//	ダメージ情報.
			damageInfoes_.Clear();
			damage_			= 0;
			isHeal_			= false;
			//	過去データ.
			msgCanvasSize_	= Vector2.zero;
			msgDamage_		= 0;
			msgIsHeal_		= false;
			//	移動情報.
			ChangeMoveState( MoveState.None );
			moveOfs_		= Vector3.zero;
		}

		/**
		 *	控え生成.
		 */
		public void CreateDisp( int layer = 0 )
		{
			//	控えは一つ作成.
			DestroyDisp();
			//	個別識別.
			int index = totalIndex_++;
			//	メッセージ情報の生成.
			string	uiName		=	g_msgInfoList[ 0 ].name_ + "_" + index;
			UIMessageBuildInfo	buildInfo	=	g_msgInfoList[ 0 ].Clone();
			buildInfo.name_		=	uiName;
			// The name is unique per instance because the control is fetched back by that name on
			// the next line.
			UIMng.GetInstance().AddMessage( buildInfo );
			// If no control is found, msgCtrl_ stays null and every display call in this class is
			// skipped.
			msgCtrl_		=	(UIMessageCtrl)UIMng.GetInstance().SearchControlByName( uiName );
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetLayer( layer );
				msgCtrl_.SetColor( g_msgDamageColor );
				msgCtrl_.SetEdgeColor( g_msgEdgeColor );
				msgCtrl_.SetEdge( true );
			}
			//	各種パラメータ初期化.
			InitParam();
		}

		/**
		 *	控え解除.
		 */
		public void DestroyDisp()
		{
			if( msgCtrl_ != null )
			{
				//	UI制御削除.
				UIMng.GetInstance().DeleteControl( msgCtrl_ );
				msgCtrl_ = null;
			}
		}

		/**
		 *	表示位置の設定.
		 */
		public void SetDispPos( Vector3 dispPos )
		{
			//	表示位置の記憶.
			baseDispPos_	=	dispPos;
		}

		/**
		 *	表示サイズの設定.
		 */
		public void SetDispSize( Vector2 dispSize )
		{
			//	表示サイズの記憶.
			baseDispSize_	=	dispSize;
		}

		/**
		 *	ダメージのクリア.
		 */
		public void ClearDamage()
		{
			//	キュー情報クリア.
			damageInfoes_.Clear();
		}

		/**
		 *	ダメージの追加.
		 */
		public void AddDamage( int damage, bool isHeal )
		{
			//	キュー情報の追加.
			damageInfoes_.Enqueue( new DamageInfo( damage, isHeal ) );
		}

		/**
		 *	移動開始.
		 */
		public void StartMove()
		{
			// With an empty queue nothing changes. If a value is already moving, the next one
			// replaces it and Enter restarts.
			if( damageInfoes_.Count > 0 )
			{
				//	キュー情報の取得.
				DamageInfo	info	=	damageInfoes_.Dequeue();
				damage_				=	info.damage;
				isHeal_				=	info.isHeal;
				//	入場開始.
				ChangeMoveState( MoveState.Enter );
			}
		}

		/**
		 *	移動中か？.
		 */
		public bool IsMoving()
		{
			return moveState_ != MoveState.None;
		}
		
		/**
		 *	メッセージ表示の設定.
		 */
		private void SetupMessageDisp()
		{
			//	ダメージ表示.
			UIMessageCtrl	ctrl	=	this.msgCtrl_;
			if( ctrl == null )
			{
				return;
			}

			//	画面表示位置をUIキャンバスの資源解像度の行単位で整数丸めを行って
			//	文字サイズが同じになるように仕様を変更.
			//	行あたりの資源解像度.
			float rowResSize	=	baseDispSize_.y / MSG_RES_SIZE_Y;
			//	位置.
			Vector3	dispPos		=	baseDispPos_ + moveOfs_
				+ new Vector3( 0, 0, -MSG_OFS_RATIO_Z * MSG_OFS_RATIO_Z );
			//	スケール.
			Vector3 dispScale	=	new Vector3( rowResSize, rowResSize, 1.0f );
			//	描画.
			ctrl.SetEnable( isUIEnable_ );
			ctrl.SetDisp( isDisp_ && IsMoving() );
			ctrl.SetPos( dispPos );
			ctrl.SetScale( dispScale );
			//	メッセージのキャンバスサイズ.
			Vector2		canvasSize	=	baseDispSize_ / rowResSize;
			//	メッセージ更新条件ならメッセージを更新.
			if( canvasSize != msgCanvasSize_
			||	damage_ != msgDamage_
			||	isHeal_ != msgIsHeal_ )
			{
				//	色設定.
				ctrl.SetColor( isHeal_ ? g_msgHealColor : g_msgDamageColor );
				//	メッセージ表示.
				ctrl.StartMessage( damage_.ToString() );
				//	過去データ更新.
				msgCanvasSize_	=	canvasSize;
				msgDamage_		=	damage_;
				msgIsHeal_		=	isHeal_;
			}
		}

		/**
		 *	移動更新.
		 */
		private void UpdateMove()
		{
			//	移動が存在しない場合は処理しない.
			if( move_ == null )
			{
				return;
			}

			//	移動オフセットのクリア.
			moveOfs_	=	Vector3.zero;
			//	更新前の移動状態.
			MoveState	prevState	=	moveState_;
			//	移動状態別処理.
			switch( moveState_ )
			{
			case MoveState.None:
				//	スタートしてない.
				break;
			// After MOVE_ENTER_TIME counts, starts a sine rise from 0 to 80 units.
			case MoveState.Enter:
				//	入場中.
				if( moveCount_ >= MOVE_ENTER_TIME )
				{
					//	上昇開始.
					move_.StartMove
					(
						Vector2.zero,
						new Vector2( 0, MSG_MOVE_OFS_Y ),
						0,
						UIMoveCtrl.MoveMode.Sine,
						MOVE_ASCEND_TIME,
						0, 0, 0
					);
					//	状態更新.
					ChangeMoveState( MoveState.Ascend );
				}
				break;
			// Once the rise ends, falls back from 80 to 0. While more values are queued, the fall
			// is plain; the last value also gets the effect offset and time.
			case MoveState.Ascend:
				//	上昇中.
				//	完了まで待つ.
				if( move_.IsMoving() == false )
				{
					//	下降.
					if( damageInfoes_.Count > 0 )
					{
						//	浮遊.
						move_.StartMove
						(
							new Vector2( 0, MSG_MOVE_OFS_Y ),
							new Vector2( 0, 0 ),
							0,
							UIMoveCtrl.MoveMode.Linear_Bound,
							MOVE_DESCEND_TIME,
							0, 0, 0
						);
					}
					else
					{
						move_.StartMove
						(
							new Vector2( 0, MSG_MOVE_OFS_Y ),
							new Vector2( 0, 0 ),
							MSG_EFFECT_OFS_Y,
							UIMoveCtrl.MoveMode.Linear_Bound,
							MOVE_DESCEND_TIME,
							MOVE_EFFECT_TIME,
							0, 0 );
					}
					//	状態更新.
					ChangeMoveState( MoveState.Descend );
				}
				break;
			// With more values queued, returns to None so the block below starts the next value
			// this same frame. Otherwise it goes to Leave.
			case MoveState.Descend:
				//	下降中.
				//	完了まで待つ.
				if( move_.IsMoving() == false )
				{
					//	続きがあるかないか？.
					if( damageInfoes_.Count > 0 )
					{
						//	続きがあれば移動完了.
						ChangeMoveState( MoveState.None );
					}
					else
					{
						//	続きがなければ退場.
						ChangeMoveState( MoveState.Leave );
					}
				}
				break;
			case MoveState.Leave:
				//	最後の退場中.
				if( moveCount_ >= MOVE_LEAVE_TIME )
				{
					//	移動完了.
					ChangeMoveState( MoveState.None );
				}
				break;
			default:
				break;
			}

			//	移動がなくなったら次のダメージを開始.
			if( moveState_ == MoveState.None && prevState != MoveState.Leave )
			{
				//	続きがあるかどうか？.
				if( damageInfoes_.Count > 0 )
				{
					//	キュー情報の取得.
					DamageInfo	info	=	damageInfoes_.Dequeue();
					damage_				=	info.damage;
					isHeal_				=	info.isHeal;
					//	入場開始.
					ChangeMoveState( MoveState.Enter );
				}
			}

			//	移動中なら移動更新しオフセット取得.
			if( move_.IsMoving() )
			{
				move_.Update();
				moveOfs_.x	=	move_.GetMovePos().x;
				moveOfs_.y	=	move_.GetMovePos().y;
			}
			//	カウンタ更新.
			this.moveCount_	+=	60.0f * Time.deltaTime;
		}

		/**
		 *	移動状態の変更.
		 */
		private void ChangeMoveState( MoveState moveState )
		{
			moveState_	= moveState;
			// Restarting the counter makes each state's wait measured from its own entry.
			moveCount_	=	0;
		}
	}
}
