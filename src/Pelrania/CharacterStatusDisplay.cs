/*
 * Keeps a battle character's HP line, targeted skill name and row of status icons in step with an
 * IBattleActor and draws them as font text and pooled sprites. Each Update reads HP and statuses
 * from the actor, places the icon sprites, then rebuilds the text only when something differs from
 * the copy kept of what was last drawn (the msg* fields). An HP change is animated: the old value
 * is held for a wait, then slides toward the new value over a set number of 60-per-second frames.
 * The abstract base calls three hooks for text layout, per-icon numbers and icon row offsets.
 * PlayerStatusDisplay fills them in, creates the lists the base uses and then calls Init, so the
 * lists exist before any Update.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Debug=solritor.Debug;

namespace Pelrania
{
	// ------------------------------------------------------------------------
	/** キャラクターステータス表示基底クラス */
	// ------------------------------------------------------------------------
	public abstract class CharacterStatusDisplay : BattlePartsBase
	{
		// ステータスアイコン情報
		private const string IconPath = "status_icon/status_icon.uss"; /// アイコンファイルパス
		/// <summary>
		/// Size of the absolute-coordinate icon pool, filled once in the static constructor;
		/// GetSprite returns null after all of them are taken.
		/// </summary>
		private const int MAX_SPRITES = 64; /// 最大スプライト数
		/// <summary>
		/// Size of the canvas-coordinate icon pool, filled the same way for GetSprite2D.
		/// </summary>
		private const int MAX_SPRITES_2D = 64; /// 最大スプライト数

		// メッセージ基本情報
		protected const float MSG_OFS_RATIO_Z = 0.1f; /// Z割合ずらし
		/// <summary>
		/// Reference text height: SetupMessageDisp divides the display height by it, so a 96-unit
		/// tall display gives scale 0.5 and a canvas twice the display size.
		/// </summary>
		protected const float MSG_RES_SIZE_Y = 192.0f;

		// アイコン基本情報
		protected const float STICON_OFS_RATIO_Z = 0.0f; /// Z割合ずらし
		protected const float STICON_RES_SIZE_X = 64.0f; /// 解像度幅
		protected const float STICON_RES_SIZE_Y = 64.0f; /// 解像度高さ
		protected const float STICON_DISP_SIZE_X = STICON_RES_SIZE_X * 0.5f; /// 表示幅サイズ
		protected const float STICON_DISP_SIZE_Y = STICON_RES_SIZE_Y * 0.5f; /// 表示高さサイズ
		/// <summary>
		/// With 64 resolution and 32 display size both scales are 0.5; SetupStatusDisp multiplies
		/// them by iconScale_ to get the sprite scale.
		/// </summary>
		protected const float STICON_DISP_SCALE_X = STICON_DISP_SIZE_X / STICON_RES_SIZE_X; /// 表示幅サイズ調整
		protected const float STICON_DISP_SCALE_Y = STICON_DISP_SIZE_Y / STICON_RES_SIZE_Y; /// 表示高さサイズ調整

		// 共通
		protected const int HP_SIGN_TIME_STD = 24; /// HPゲージ表面等待機フレーム数（標準）
		/// <summary>
		/// SetHp loads hpCount_ with wait plus slide, 24 + 45 = 69 by default, and Update counts it
		/// down at 60 per second.
		/// </summary>
		protected const int HP_INC_TIME_STD = 45; /// HPゲージ表面到達フレーム数（標準）

		// メッセージカラー設定
		protected static Color g_msgColor = Color.white;
		/// <summary>
		/// Edge color applies only to controls on a non-zero layer; layer 0 uses g_msgColor_2D with
		/// no edge.
		/// </summary>
		protected static Color g_msgEdgeColor = Color.black;
		protected static Color g_msgColor_2D = Color.black;

		/** 生成情報リスト */
		protected static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo ("MsgBtSta"	// 名称
			, Vector3.zero		// 座標（親の中心からの画面ピクセル数）
			, Vector2.one		// サイズ（解像度的な意味）
			, null ),
		};

		// ステータスアイコン情報
		static solritor.Sprite BaseSprite = null; /// ベーススプライト
		/// <summary>
		/// Shared by every instance; sprites leave through GetSprite and come back through
		/// ReturnSprite.
		/// </summary>
		static Queue<solritor.Sprite> SpritePool = null; /// プール
		static solritor.Sprite BaseSprite2D = null; /// ベーススプライト
		static Queue<solritor.Sprite> SpritePool2D = null; /// プール

		/// 表示リソース
		protected UIMessageCtrl msgCtrl_ = null;
		protected TextTagParser parser_ = null;

		/// 表示座標
		protected Vector3 baseDispPos_;
		protected Vector2 baseDispSize_;
		protected float iconScale_;

		/// パラメータ
		protected int hp_;			/// HP
		protected int maxHp_;			/// 最大HP
		/// <summary>
		/// HP shown during the wait phase and the starting point of the slide toward hp_.
		/// </summary>
		protected int prevHp_;			/// 前HP
		protected int hpSignTime_;		/// HPゲージ表面等待機フレーム数
		protected int hpIncTime_;		/// HPゲージ表面到達フレーム数
		/// <summary>
		/// Counts down from wait plus slide: above hpIncTime_ the old HP is shown, from hpIncTime_
		/// down to 0 it is interpolated, at 0 the animation is over.
		/// </summary>
		protected float hpCount_;		/// HPゲージ表面等待機・到達カウンタ
		protected SkillDispMode skillDispMode_; /// スキル表示モード
		/// <summary>
		/// Its length is fixed by the derived class; SetSkillInfo only overwrites existing slots.
		/// </summary>
		protected List<SkillInfo> skillInfoes_;
		protected List<StatusInfo> statusInfoes_;
		protected StatusInfo essenceInfo_; /// エッセンス効果
		protected bool isDispEssenceInfo_; /// エッセンス効果表示
		protected OrbInfo orbInfo_; /// 魂の状態
		protected bool isDispOrbInfo_; /// 魂の状態表示

		/// メッセージ表示判別用
		protected Vector2 msgCanvasSize_;
		/// <summary>
		/// Largest HP text size, in scaled units, seen at the current canvas size; Rightward skill
		/// placement reads it.
		/// </summary>
		protected Vector2 msgHpMaxDrawSize_;
		/// <summary>
		/// The msg* fields hold what the text was last built from; SetupMessageDisp compares the
		/// live fields against them to decide on a redraw.
		/// </summary>
		protected int msgHp_;
		protected int msgMaxHp_;
		protected SkillDispMode msgSkillDispMode_;
		protected List<SkillInfo> msgSkillInfoes_;
		protected List<StatusInfo> msgStatusInfoes_;
		protected StatusInfo msgEssenceInfo_;
		protected OrbInfo msgOrbInfo_;


		/// スキル情報構造体
		protected struct SkillInfo
		{
			public string skillID; /// アビリティID
			public int restTurnNum; /// 残りターン数

			/// クリア
			public void Clear()
			{
				skillID = string.Empty;
				restTurnNum = 0;
			}

			/// コピー
			public void CopyFrom ( SkillInfo skillInfo )
			{
				skillID = skillInfo.skillID;
				restTurnNum = skillInfo.restTurnNum;
			}

			/// 等価判定
			public bool IsEqual ( SkillInfo skillInfo )
			{
				// Compares ID and turn count by value, so a reset slot (empty ID, 0 turns) equals
				// another reset slot.
				return skillInfo.skillID == skillID &&
					skillInfo.restTurnNum == restTurnNum;
			}
		}

		/// スキル表示モード
		public enum SkillDispMode
		{
			/// <summary>
			/// Normal puts the skill name on the line after the HP text; Leftward and Rightward
			/// draw it at a fixed offset of 80 from the HP line's y.
			/// </summary>
			Normal,
			Leftward,
			Rightward,
		}


		// 抽象
		protected abstract void SetupMessageDispImpl ( solritor.Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio );
		protected abstract void SetupMessageStatusDispImpl ( solritor.Font font, float scaleRatio );
		/// <summary>
		/// Called from SetupStatusDisp only while visible, to set the first icon offset, the row
		/// cursors and whether bad and good icons go on separate rows.
		/// </summary>
		protected abstract void SetupStatusDispImpl ( bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate );

		// 継承
		protected static int totalIndex_ = 0;

		// ------------------------------------------------------------------------
		/** コンストラクタ */
		// ------------------------------------------------------------------------
		protected CharacterStatusDisplay ( IBattleActor actor )
		{
			// Runs before the derived constructor body, so only the HP fields are set here; the
			// lists and Init come afterwards.
			SetStartingHp ( actor );
		}

		// ------------------------------------------------------------------------
		/** スタティックコンストラクタ */
		// ------------------------------------------------------------------------
		static CharacterStatusDisplay ()
		{
			// ベーススプライトを生成
			BaseSprite = new solritor.Sprite ( solritor.Sprite.CoordType.AbsCoord );
			// Only this sprite loads the icon file; the pooled sprites share its resource through
			// LoadShare.
			BaseSprite.Load ( IconPath, "" );

			// プールを生成
			SpritePool = new Queue<solritor.Sprite> ( MAX_SPRITES );
			// Every pooled sprite starts hidden so it shows nothing until a caller positions and
			// shows it.
			for ( int i = 0; i < MAX_SPRITES; i ++ )
			{
				solritor.Sprite sprite = new solritor.Sprite ( solritor.Sprite.CoordType.AbsCoord );
				sprite.LoadShare ( IconPath, BaseSprite, "" );
				sprite.SetDisp ( false ); // 非表示
				SpritePool.Enqueue ( sprite );
			}

			// ベース2D用スプライトを生成
			BaseSprite2D = new solritor.Sprite ( solritor.Sprite.CoordType.CanvasCoord );
			BaseSprite2D.Load ( IconPath, "" );

			// プール2D用を生成
			SpritePool2D = new Queue<solritor.Sprite> ( MAX_SPRITES_2D );
			for ( int i = 0; i < MAX_SPRITES_2D; i ++ )
			{
				solritor.Sprite sprite = new solritor.Sprite ( solritor.Sprite.CoordType.CanvasCoord );
				sprite.LoadShare ( IconPath, BaseSprite2D, "" );
				sprite.SetDisp ( false ); // 非表示
				SpritePool2D.Enqueue ( sprite );
			}
		}

		/// プールにスプライトが残っているかどうか
		public static bool HasSprites ()
		{
			return SpritePool.Count > 0;
		}

		/// プールにスプライトが残っているかどうか
		public static bool HasSprites2D ()
		{
			return SpritePool2D.Count > 0;
		}

		/// プールからスプライトを一つ取り出す
		public static solritor.Sprite GetSprite ()
		{
			// Returns null once the pool is empty; callers must check before use.
			return HasSprites () ? SpritePool.Dequeue () : null;
		}

		/// プールからスプライトを一つ取り出す
		public static solritor.Sprite GetSprite2D ()
		{
			return HasSprites2D () ? SpritePool2D.Dequeue () : null;
		}

		/// プールにスプライトを一つ返す
		public static void ReturnSprite ( solritor.Sprite sprite )
		{
			sprite.SetDisp ( false ); // 非表示
			// Update is run after hiding so the hidden state takes effect before the sprite goes
			// back into the queue.
			sprite.Update (); // 一旦Updateさせる
			SpritePool.Enqueue ( sprite );
		}

		/// プールにスプライトを一つ返す
		public static void ReturnSprite2D ( solritor.Sprite sprite )
		{
			sprite.SetDisp ( false ); // 非表示
			sprite.Update (); // 一旦Updateさせる
			SpritePool2D.Enqueue ( sprite );
		}

		/** ステータスアイコンを行に並べる（悪い状態と良い状態が両方あれば別の行、rowDirは良い行の向き） */
		protected void SetupStatusRows ( bool badStatus, bool goodStatus, float ofsY, float rowDir, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate )
		{
			// Icon width and height on screen, e.g. 32 by 32 at scale 1; with a display width of
			// 200 the first icon center sits at -100 + 16 = -84, and each following icon moves
			// right by w.
			float w = STICON_DISP_SIZE_X * iconScale_, h = STICON_DISP_SIZE_Y * iconScale_;
			iconBaseOfs = new Vector3 ( baseDispSize_.x * -0.5f + w * 0.5f, ofsY, STICON_OFS_RATIO_Z );
			// Two rows only when both kinds exist; the good row is then shifted by one icon height
			// times rowDir, otherwise all icons share one row.
			separate = badStatus && goodStatus;
			cursorBad = Vector3.zero;
			cursorGood = separate ? new Vector3 ( 0.0f, h * rowDir, 0.0f ) : Vector3.zero;
			cursorMove = new Vector3 ( w, 0.0f, 0.0f );
		}

		// ------------------------------------------------------------------------
		/** 再初期化（現状データをクリアする） */
		// ------------------------------------------------------------------------
		public virtual void Reinitialize ( IBattleActor actor )
		{
			// The base only resets HP; the derived override also clears lists and parameters.
			SetStartingHp ( actor );
		}

		// ------------------------------------------------------------------------
		/** 最初のHP設定（演出をカットして設定する） */
		// ------------------------------------------------------------------------
		private void SetStartingHp ( IBattleActor actor )
		{
			// HPをカットして
			SetHpIncTimeZero ();
			// With both times zero, SetHp sets prevHp_ = hp_ and hpCount_ = 0, so the starting
			// value appears at once without animation; standard times are restored afterwards.
			SetHp ( actor.GetHp () );
			// HP演出を元に戻す
			SetHpIncTimeDefault ();

			// 最大HP
			SetMaxHp ( actor.GetTotalMaxHp () );
		}

		// ------------------------------------------------------------------------
		/** 消える前の処理 */
		// ------------------------------------------------------------------------
		public void PreDestroy ()
		{
			// 描画を消す
			Term ();
		}

		// ------------------------------------------------------------------------
		/** 更新 */
		// ------------------------------------------------------------------------
		public void Update ( IBattleActor actor )
		{
			// --------------------------------
			// HP更新
			SetHp ( actor.GetHp () );
			// HP is read every frame; SetHp returns early when the value has not changed, so a
			// running animation is not restarted.
			SetMaxHp ( actor.GetTotalMaxHp () );
			if ( hpCount_ > 0 )
			{
				// Counting at 60 per second keeps the timing independent of frame rate: at 30 fps
				// each frame subtracts 2.
				hpCount_ -= 60.0f * Time.deltaTime;

				if ( hpCount_ <= 0 )
				{
					hpCount_ = 0;
					// At the end of the animation the old value catches up, so the next change
					// starts from the current HP.
					prevHp_ = hp_;
				}
			}

			// Status取得
			IEnumerable<StatusInfo> statusEnum = actor.GetBattleStatus ().GetStatusList ();
			statusInfoes_.Clear ();
			// The list is rebuilt from the actor every frame, so it always matches the actor's
			// current statuses in the actor's order.
			if ( statusEnum != null && statusEnum.Count () > 0 )
			{
				statusInfoes_.AddRange ( statusEnum );
			}

			// Icon placement must run before the text, because SetupMessageStatusDispImpl reads
			// the Disp.DispPos offsets set here.
			SetupStatusDisp ( actor );

			SetupMessageDisp ();

			// The snapshot of statuses, essence and orb is taken after the text step and only
			// while visible, so the next frame compares against this frame's state.
			if ( isDisp_ )
			{
				// 前フレームの状態に切り替える
				msgStatusInfoes_.Clear ();
				foreach ( StatusInfo statusInfo in statusInfoes_ )
				{
					msgStatusInfoes_.Add ( statusInfo.Clone () );
				}
				if ( essenceInfo_ != null && msgEssenceInfo_ != null )
				{
					msgEssenceInfo_.CopyFrom ( essenceInfo_ );
				}
				if ( orbInfo_ != null && msgOrbInfo_ != null )
				{
					msgOrbInfo_.CopyFrom ( orbInfo_ );
				}
			}
		}

		// ------------------------------------------------------------------------
		/** UI有効判別設定 */
		// ------------------------------------------------------------------------
		public void SetUIEnable ( bool isUIEnable )
		{
			if ( msgCtrl_ != null )
			{
				// SetupMessageDisp calls SetEnable(true) on every Update, so disabling here lasts
				// only until the next Update.
				msgCtrl_.SetEnable ( isUIEnable );
			}
		}

		// ------------------------------------------------------------------------
		/** 表示判別設定 */
		// ------------------------------------------------------------------------
		public override void SetDisp ( bool isDisp )
		{
			// Without a flag the change is not immediate.
			SetDisp ( isDisp, false );
		}
		public override void SetDisp ( bool isDisp, bool isImmediately )
		{
			// Essence and orb icons are shown only when both this flag and their own display flag,
			// set in SetupStatusDisp, are true.
			isDisp_ = isDisp;

			// ステータス表示状態切替
			if ( statusInfoes_ != null )
			{
				int count = statusInfoes_.Count;
				for ( int i = 0; i < count; i ++ )
				{
					StatusInfo status = statusInfoes_[i];
					if ( status.Disp != null && status.Disp.Sprite != null )
					{
						status.Disp.Sprite.SetDisp ( isDisp_, isImmediately );
					}
				}
			}

			// エッセンス表示状態切替
			if ( essenceInfo_ != null &&
				essenceInfo_.Disp != null &&
				essenceInfo_.Disp.Sprite != null )
			{
				essenceInfo_.Disp.Sprite.SetDisp ( isDisp_ && isDispEssenceInfo_, isImmediately );
			}

			// 魂状態表示状態切替
			if ( orbInfo_ != null &&
				orbInfo_.Disp != null &&
				orbInfo_.Disp.Sprite != null )
			{
				orbInfo_.Disp.Sprite.SetDisp ( isDisp_ && isDispOrbInfo_, isImmediately );
			}

			// メッセージ表示状態切替
			if ( msgCtrl_ != null )
			{
				msgCtrl_.SetDisp ( isDisp_, isImmediately );
			}
		}

		// ------------------------------------------------------------------------
		/** 初期化 */
		// ------------------------------------------------------------------------
		protected void Init ()
		{
			// 非表示に
			isDisp_ = false;
			// The reference is dropped without DestroyDisp; PlayerStatusDisplay calls Init from
			// its constructor, before any CreateDisp.
			msgCtrl_ = null;

			// パーサー設定
			CreateTagParser ();

			// パラメータ
			InitParam ();
		}

		// ------------------------------------------------------------------------
		/** 破棄 */
		// ------------------------------------------------------------------------
		private void Term ()
		{
			// 表示物削除
			DestroyDisp ();

			// パーサー設定
			DestroyTagParser ();

			// After PreDestroy the lists are null, so Update must not be called again on this
			// instance.
			msgOrbInfo_ = null;
			orbInfo_ = null;
			msgEssenceInfo_ = null;
			essenceInfo_ = null;
			msgStatusInfoes_ = null;
			statusInfoes_ = null;
			msgSkillInfoes_ = null;
			skillInfoes_ = null;
		}

		// ------------------------------------------------------------------------
		/** パラメータ初期化 */
		// ------------------------------------------------------------------------
		protected void InitParam ()
		{
			// 表示座標
			iconScale_ = 1.0f;
			// Does not touch hp_, prevHp_, maxHp_ or msgHp_; only layout, timings and the
			// comparison keys are reset.
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			hpSignTime_ = HP_SIGN_TIME_STD;
			hpIncTime_ = HP_INC_TIME_STD;
			hpCount_ = 0.0f;

			// スキル判別用
			skillDispMode_ = SkillDispMode.Normal;

			// メッセージ表示判別用
			msgCanvasSize_ = Vector2.zero;
			// A zero canvas size differs from any real one, so the next visible frame always
			// rebuilds the text.
			msgHpMaxDrawSize_ = Vector2.zero;
			msgSkillDispMode_ = SkillDispMode.Normal;
		}

		// ------------------------------------------------------------------------
		/** 表示物の生成 */
		// ------------------------------------------------------------------------
		public void CreateDisp ( int layer = 0, GameObject parentObj = null )
		{
			// Removes any earlier control first, so each instance owns at most one message
			// control.
			DestroyDisp ();

			// The suffix advances on every call, including re-creation, so names never repeat
			// within the process.
			int index = totalIndex_ ++;

			// 生成
			string name = g_msgInfoList[0].name_ + "_" + index;
			UIMessageBuildInfo info = g_msgInfoList[0].Clone ();
			info.name_ = name;
			UIMng.GetInstance ().AddMessage ( info );

			// The control is found by the name just registered; the cast leaves msgCtrl_ null if
			// the result is not a UIMessageCtrl.
			msgCtrl_ = UIMng.GetInstance ().SearchControlByName ( name ) as UIMessageCtrl;
			if ( msgCtrl_ != null )
			{
				// レイヤー・親
				msgCtrl_.SetLayer ( layer );
				msgCtrl_.SetParentGameObject ( parentObj );

				// Layer 0 gets black text with no edge; any other layer gets white text with a
				// black edge.
				if ( layer == 0 )
				{
					msgCtrl_.SetColor ( g_msgColor_2D );
					msgCtrl_.SetEdge ( false );
				}
				else
				{
					msgCtrl_.SetColor ( g_msgColor );
					msgCtrl_.SetEdgeColor ( g_msgEdgeColor );
					msgCtrl_.SetEdge ( true );
				}
			}
		}

		// ------------------------------------------------------------------------
		/** 表示物の破棄 */
		// ------------------------------------------------------------------------
		public void DestroyDisp ()
		{
			if ( msgCtrl_ != null )
			{
				UIMng.GetInstance ().DeleteControl ( msgCtrl_ );

				msgCtrl_ = null;
			}
		}

		// ------------------------------------------------------------------------
		/** 表示座標の設定
		@param [in] dispPos 表示座標
		*/
		// ------------------------------------------------------------------------
		public void SetDispPos ( Vector3 dispPos )
		{
			baseDispPos_ = dispPos;
		}

		// ------------------------------------------------------------------------
		/** 表示サイズの設定
		@param [in] dispSize 表示サイズ
		*/
		// ------------------------------------------------------------------------
		public void SetDispSize ( Vector2 dispSize )
		{
			baseDispSize_ = dispSize;
		}

		// ------------------------------------------------------------------------
		/** アイコン表示スケールの設定
		@param [in] scale 表示スケール
		*/
		// ------------------------------------------------------------------------
		public void SetIconScale ( float scale )
		{
			iconScale_ = scale;
		}

		// ------------------------------------------------------------------------
		/** HP値の設定
		@param [in] hp HP値
		*/
		// ------------------------------------------------------------------------
		private void SetHp ( int hp )
		{
			// An unchanged value returns here so the wait and slide already running keep going.
			if ( hp == hp_ )
			{
				return;
			}

			// HP演出カウンタ
			if ( hpIncTime_ >= 0 &&
				hpCount_ >= 0.0f &&
				hpCount_ <= hpIncTime_ )
			{
				prevHp_ = hp_;
			}

			hp_ = hp;
			// Every real change restarts the full wait plus slide.
			hpCount_ = hpSignTime_ + hpIncTime_;

			// Zero times mean no animation: the new value is shown at once.
			if ( hpSignTime_ == 0 && hpIncTime_ == 0 )
			{
				prevHp_ = hp_;
			}
		}

		// ------------------------------------------------------------------------
		/** 最大HP値の設定
		@param [in] maxhp 最大HP値
		*/
		// ------------------------------------------------------------------------
		private void SetMaxHp ( int maxHp )
		{
			maxHp_ = maxHp;
		}

		// ------------------------------------------------------------------------
		/** HP演出時間の設定
		@param [in] signTime 表面到達後等待フレーム数
		@param [in] incTime	表面到達フレーム数
		*/
		// ------------------------------------------------------------------------
		private void SetHpIncTime ( int signTime, int incTime )
		{
			// Any negative time forces the wait to 0; a negative slide becomes -1, which leaves
			// hpCount_ at -1 so Update never counts it down and SetupMessageDisp shows prevHp_
			// until the times are changed.
			if ( signTime < 0 || incTime < 0 )
			{
				signTime = 0;
			}
			if ( incTime < 0 )
			{
				incTime = -1; // 無効化のため-1をいれる
			}

			hpSignTime_ = signTime;
			hpIncTime_ = incTime;
		}

		// ------------------------------------------------------------------------
		/** HP演出時間の設定（デフォルト） */
		// ------------------------------------------------------------------------
		private void SetHpIncTimeDefault ()
		{
			SetHpIncTime ( HP_SIGN_TIME_STD, HP_INC_TIME_STD );
		}

		// ------------------------------------------------------------------------
		/** HP演出時間の設定（ゼロ） */
		// ------------------------------------------------------------------------
		private void SetHpIncTimeZero ()
		{
			SetHpIncTime ( 0, 0 );
		}

		// ------------------------------------------------------------------------
		/** HP演出時間の設定（無限） */
		// ------------------------------------------------------------------------
		private void SetHpIncTimeInfinity ()
		{
			// Freezes the shown HP at its current start value; SetHp also stops moving prevHp_
			// because hpIncTime_ is negative.
			SetHpIncTime ( 0, -1 );
		}

		// ------------------------------------------------------------------------
		/** スキル表示モード設定
		@param [in] mode モード
		*/
		// ------------------------------------------------------------------------
		public void SetSkillDispMode ( SkillDispMode mode )
		{
			skillDispMode_ = mode;
		}

		// ------------------------------------------------------------------------
		/** スキル表示モードリセット */
		// ------------------------------------------------------------------------
		public void ResetSkillDispMode ()
		{
			SetSkillDispMode ( SkillDispMode.Normal );
		}

		// ------------------------------------------------------------------------
		/** スキル情報設定
		@param [in] index 設定番号
		@param [in] skillID アビリティID
		*/
		// ------------------------------------------------------------------------
		public void SetSkillInfo ( int index, string skillID, int restTurnNum )
		{
			// Out-of-range indexes are ignored by the check below; the assert only reports them.
			Debug.Assert ( index >= 0 && index < skillInfoes_.Count );
			if ( skillInfoes_ != null && index >= 0 && index < skillInfoes_.Count )
			{
				// SkillInfo is a struct, so the slot is copied out, edited and written back;
				// editing the list element in place would not compile.
				SkillInfo skillInfo = skillInfoes_[index];
				skillInfo.skillID = skillID;
				skillInfo.restTurnNum = restTurnNum;
				skillInfoes_[index] = skillInfo;
			}
		}

		// ------------------------------------------------------------------------
		/** スキル情報のリセット
		@param [in] index 設定番号
		*/
		// ------------------------------------------------------------------------
		public void ResetSkillInfo ( int index )
		{
			SetSkillInfo ( index, string.Empty, 0 );
		}

		// ------------------------------------------------------------------------
		/** スキル情報すべてのリセット */
		// ------------------------------------------------------------------------
		public void ResetSkillInfoAll ()
		{
			// Resets every slot to an empty ID and 0 turns; the list length stays the same.
			for ( int i = 0; i < skillInfoes_.Count; i ++ )
			{
				ResetSkillInfo ( i );
			}
		}

		// ------------------------------------------------------------------------
		/** エッセンス情報設定
		@param [in] essence エッセンス
		*/
		// ------------------------------------------------------------------------
		public void SetEssenceInfo ( Essence essence )
		{
			if ( essenceInfo_ != null )
			{
				// クリア
				essenceInfo_.Term ();
				// Term and Clear run before the fields are refilled, so each call replaces the
				// previous essence.
				essenceInfo_.Clear ();

				// 永続型
				essenceInfo_.DurationTurnNum = int.MaxValue;
				// Duration and remaining turns are both int.MaxValue, so the entry acts as
				// permanent.
				essenceInfo_.RestTurnNum = essenceInfo_.DurationTurnNum; // 残りターン数
				essenceInfo_.Effect = StatusEffect.Essence; // 異常表示有り
				essenceInfo_.Params.Add ( SkillParameter.Essence, essence );

				// 初期化
				essenceInfo_.Init ();
			}
		}

		// ------------------------------------------------------------------------
		/** エッセンス情報のリセット */
		// ------------------------------------------------------------------------
		public void ResetEssenceInfo ()
		{
			if ( essenceInfo_ != null )
			{
				// 終了
				essenceInfo_.Term ();
			}
		}

		// ------------------------------------------------------------------------
		/** 魂の状態情報設定
		*/
		// ------------------------------------------------------------------------
		public void SetupOrbInfo ()
		{
			if ( orbInfo_ != null )
			{
				// クリア
				orbInfo_.Term ();
				orbInfo_.Clear ();

				// 初期化
				orbInfo_.Init ();
			}
		}

		// ------------------------------------------------------------------------
		/** 魂の状態情報のリセット */
		// ------------------------------------------------------------------------
		public void ResetOrbInfo ()
		{
			if ( orbInfo_ != null )
			{
				// 終了
				orbInfo_.Term ();
			}
		}

		// ------------------------------------------------------------------------
		/** ターン前のスキル情報との等価判別
		@retval true	等しい
		@retval false	等しくない
		*/
		// ------------------------------------------------------------------------
		private bool IsSkillInfoesEqualToMessage ()
		{
			if ( skillInfoes_ != null && msgSkillInfoes_ != null )
			{
				// Compares slot by slot and expects the message list to be at least as long; a
				// null list on either side counts as equal.
				for ( int i = 0; i < skillInfoes_.Count; i ++ )
				{
					if ( !skillInfoes_[i].IsEqual ( msgSkillInfoes_[i] ) )
					{
						return false;
					}
				}
			}

			return true;
		}

		// ------------------------------------------------------------------------
		/** ターン前のステータス状態との等価判別
		@retval true	等しい
		@retval false	等しくない
		*/
		// ------------------------------------------------------------------------
		private bool IsStatusInfoesEqualToMessage ()
		{
			if ( statusInfoes_ != null && msgStatusInfoes_ != null )
			{
				// A different count means a status was added or removed, which forces a redraw.
				if ( statusInfoes_.Count != msgStatusInfoes_.Count )
				{
					return false;
				}
				for ( int i = 0; i < statusInfoes_.Count; i ++ )
				{
					if ( !statusInfoes_[i].IsEqual ( msgStatusInfoes_[i] ) )
					{
						return false;
					}
				}
			}

			return true;
		}

		// ------------------------------------------------------------------------
		/** ターン前のエッセンス属性との等価判別
		@retval true	等しい
		@retval false	等しくない
		*/
		// ------------------------------------------------------------------------
		private bool IsEssenceInfoEqualToMessage ()
		{
			if ( essenceInfo_ != null && msgEssenceInfo_ != null )
			{
				// Equal when either side is null; only two existing entries are compared.
				if ( !essenceInfo_.IsEqual ( msgEssenceInfo_ ) )
				{
					return false;
				}
			}

			return true;
		}

		// ------------------------------------------------------------------------
		/** ターン前の魂の状態との等価判別
		@retval true	等しい
		@retval false	等しくない
		*/
		// ------------------------------------------------------------------------
		private bool IsOrbInfoEqualToMessage ()
		{
			if ( orbInfo_ != null && msgOrbInfo_ != null )
			{
				// Same rule as the essence check: only two existing entries are compared.
				if ( !orbInfo_.IsEqual ( msgOrbInfo_ ) )
				{
					return false;
				}
			}

			return true;
		}

		// ------------------------------------------------------------------------
		/** メッセージ表示座標等設定 */
		// ------------------------------------------------------------------------
		private void SetupMessageDisp ()
		{
			UIMessageCtrl messageCtrl = msgCtrl_;
			if ( messageCtrl == null )
			{
				return;
			}

			bool isDisp = isDisp_;

			// 表示設定
			messageCtrl.SetEnable ( true );
			messageCtrl.SetDisp ( isDisp );
			if ( !isDisp )
			{
				return;
			}

			// ------------------------------------------------
			// 座標・サイズ
			float scaleRatio = baseDispSize_.y / MSG_RES_SIZE_Y;
			// The small negative z moves the text slightly off the base position.
			Vector3 dispPos = baseDispPos_ + new Vector3 ( 0.0f, 0.0f, -0.02f );
			Vector3 scale = new Vector3 ( scaleRatio, scaleRatio, 1.0f );

			messageCtrl.SetPos ( dispPos );
			messageCtrl.SetScale ( scale );

			Vector2 canvasSize = baseDispSize_ / scaleRatio;

			// ------------------------------------------------
			// HP値
			int hp;
			// Example with prevHp_ 100, hp_ 40, slide 45: count 60 shows 100, count 30 shows 40 +
			// 60 × 0.667 = 80, count 0 shows 40; a negative slide always shows prevHp_.
			if ( hpIncTime_ < 0 || hpCount_ > 0 )
			{
				if ( hpIncTime_ < 0 || hpCount_ > hpIncTime_ )
				{
					hp = prevHp_;
				}
				else
				{
					float ratio = hpCount_ / hpIncTime_;
					hp = hp_ + (int)( ( prevHp_ - hp_ ) * ratio );
				}
			}
			else
			{
				hp = hp_;
			}
			// The shown value never goes below 0.
			if ( hp < 0 )
			{
				hp = 0;
			}
			int maxHp = maxHp_;

			// ------------------------------------------------
			// 変化があればメッセージ更新
			if ( canvasSize != msgCanvasSize_ ||
				hp != msgHp_ ||
				maxHp != msgMaxHp_ ||
				skillDispMode_ != msgSkillDispMode_ ||
				!IsSkillInfoesEqualToMessage () ||
				!IsStatusInfoesEqualToMessage () ||
				!IsEssenceInfoEqualToMessage () ||
				!IsOrbInfoEqualToMessage () )
			{
				StringBuilder builder = new StringBuilder ();
				solritor.Font font = messageCtrl.GetMessage ().GetFont ();
				font.ClearDraw ();

				// ------------------------------------------------
				// HP値

				builder.Length = 0;
				// With max HP 200: up to 50 is orangered, up to 100 orange, up to 150 yellow,
				// above that white; with max HP 0 any HP of 0 or less is orangered.
				if ( hp <= maxHp * 0.25f )
				{
					builder.Append ( "<color=orangered>" );
				}
				else if ( hp <= maxHp * 0.50f )
				{
					builder.Append ( "<color=orange>" );
				}
				else if ( hp <= maxHp * 0.75f )
				{
					builder.Append ( "<color=yellow>" );
				}
				else
				{
					builder.Append ( "<color=white>" );
				}
				// The HP label comes from the text table; the line reads label, space,
				// current/max.
				builder.Append ( TextMng.GetTextObj ( "MES_Prop_HP" ).GetDispText ( 0 ) );
				builder.Append ( " " );
				builder.Append ( hp );
				builder.Append ( "/" );
				builder.Append ( maxHp );
				builder.Append ( "</color>" );

				// The text hook runs first, so the status hook draws on the same cleared font
				// after it.
				SetupMessageDispImpl ( font, builder, canvasSize, scaleRatio );
				SetupMessageStatusDispImpl ( font, scaleRatio );

				// Only the HP, canvas, mode and skill keys are saved here; status, essence and orb
				// copies are made in Update.
				msgCanvasSize_ = canvasSize;
				msgHp_ = hp; // 描画可否判別用
				msgMaxHp_ = maxHp;
				msgSkillDispMode_ = skillDispMode_;
				if ( skillInfoes_ != null && msgSkillInfoes_ != null )
				{
					for ( int i = 0; i < skillInfoes_.Count; i ++ )
					{
						// Plain assignment is enough here, since SkillInfo is a struct.
						msgSkillInfoes_[i] = skillInfoes_[i];
					}
				}
			}
		}

		// ------------------------------------------------------------------------
		/** ステータス表示座標等設定
		@param [in] actor 表示対象キャラクター
		*/
		// ------------------------------------------------------------------------
		private void SetupStatusDisp ( IBattleActor actor )
		{
			// キャラクター相対座標からメッセージの左上を原点とした座標
			Vector3 iconBaseOfs = Vector3.zero;
			Vector3 cursorBad = Vector3.zero;
			Vector3 cursorGood = Vector3.zero;
			Vector3 cursorMove = Vector3.zero;
			Vector3 iconScale = new Vector3 ( STICON_DISP_SCALE_X * iconScale_, STICON_DISP_SCALE_Y * iconScale_, 1.0f );
			bool separate = false;

			// 各値決め
			if ( isDisp_ )
			{
				// The bad flag is true for any non-good actor status or a non-good essence icon;
				// the good flag is the reverse; neither looks at the orb icon.
				SetupStatusDispImpl (
					actor.GetBattleStatus ().IsStatusTypeExist ( false ) ||
						( essenceInfo_ != null && essenceInfo_.Disp != null &&
						essenceInfo_.Disp.Sprite != null && !essenceInfo_.Effect.IsGood () ),
					actor.GetBattleStatus ().IsStatusTypeExist ( true ) ||
						( essenceInfo_ != null && essenceInfo_.Disp != null &&
						essenceInfo_.Disp.Sprite != null && essenceInfo_.Effect.IsGood () ),
					ref iconBaseOfs,
					ref cursorBad,
					ref cursorGood,
					ref cursorMove,
					ref separate );
			}

			// ステータスに応じたスプライトの更新
			List<SpriteDispBase> statusInfoDisp = null;
			// The list exists when any icon source exists, even if nothing is added to it.
			if ( essenceInfo_ != null ||
				orbInfo_ != null ||
				( statusInfoes_ != null && statusInfoes_.Count > 0 ) )
			{
				statusInfoDisp = new List<SpriteDispBase> ();
			}

			if ( essenceInfo_ != null )
			{
				// 戦闘不能時でも表示
				isDispEssenceInfo_ = !actor.GetBattleStatus ().HasStatus<Essence> ( StatusEffect.Essence );
				if ( isDispEssenceInfo_ )
				{
					if ( statusInfoDisp != null && essenceInfo_.Disp != null )
					{
						statusInfoDisp.Add ( essenceInfo_.Disp );
					}
				}
				else
				{
					if ( essenceInfo_.Disp != null && essenceInfo_.Disp.Sprite != null )
					{
						essenceInfo_.Disp.Sprite.SetDisp ( false );
						essenceInfo_.Disp.Sprite.Update ();
					}
				}
			}

			if ( orbInfo_ != null )
			{
				// 戦闘不能時でも表示
				isDispOrbInfo_ = ( actor.GetBattleStatus ().OrbState == BattleOrbState.Alive );
				if ( isDispOrbInfo_ )
				{
					if ( statusInfoDisp != null && orbInfo_.Disp != null )
					{
						statusInfoDisp.Add ( orbInfo_.Disp );
					}
				}
				else
				{
					if ( orbInfo_.Disp != null && orbInfo_.Disp.Sprite != null )
					{
						orbInfo_.Disp.Sprite.SetDisp ( false );
						orbInfo_.Disp.Sprite.Update ();
					}
				}
			}

			// Icons are placed in order: essence, orb, then the actor's statuses in list order.
			if ( statusInfoes_ != null && statusInfoes_.Count > 0 )
			{
				foreach ( StatusInfo statusInfo in statusInfoes_ )
				{
					if ( statusInfoDisp != null && statusInfo.Disp != null )
					{
						statusInfoDisp.Add ( statusInfo.Disp );
					}
				}
			}

			if ( statusInfoDisp != null && statusInfoDisp.Count > 0 )
			{
				foreach ( SpriteDispBase info in statusInfoDisp )
				{
					if ( info == null || info.Sprite == null )
					{
						continue;
					}
					Vector3 dispOfs = Vector3.zero;

					// Only visible icons are positioned and advance a cursor; without separate
					// rows all of them use cursorBad.
					info.Sprite.SetDisp ( isDisp_ );
					if ( info.Sprite.IsDisp () )
					{
						if ( separate )
						{
							if ( !info.IsGood )
							{
								dispOfs = iconBaseOfs + cursorBad;
								info.Sprite.SetPos ( baseDispPos_ + dispOfs );
								cursorBad += cursorMove;
							}
							else
							{
								dispOfs = iconBaseOfs + cursorGood;
								info.Sprite.SetPos ( baseDispPos_ + dispOfs );
								cursorGood += cursorMove;
							}
						}
						else
						{
							dispOfs = iconBaseOfs + cursorBad;
							info.Sprite.SetPos ( baseDispPos_ + dispOfs );
							cursorBad += cursorMove;
						}

						// Every visible icon gets the same scale, 0.5 × iconScale_ on both axes.
						info.Sprite.SetScale ( iconScale );
					}
					info.Sprite.Update ();
					// Stores the offset from baseDispPos_ (zero when hidden);
					// SetupMessageStatusDispImpl reads it to place numbers on the icon.
					info.DispPos = dispOfs;
				}
			}
		}

		// ------------------------------------------------------------------------
		/** タグのパーサーを作成する */
		// ------------------------------------------------------------------------
		private void CreateTagParser ()
		{
			parser_ = new TextTagParser ();
			Debug.Assert ( parser_ != null );
		}

		// ------------------------------------------------------------------------
		/** タグのパーサー */
		// ------------------------------------------------------------------------
		private void DestroyTagParser ()
		{
			if ( parser_ != null )
			{
				parser_.PreDestroy ();
				parser_ = null;
			}
		}
	}

	// ------------------------------------------------------------------------
	/** プレイヤーキャラクターステータス表示 */
	// ------------------------------------------------------------------------
	public partial class PlayerStatusDisplay : CharacterStatusDisplay
	{
		// ------------------------------------------------------------------------
		/** コンストラクタ */
		// ------------------------------------------------------------------------
		public PlayerStatusDisplay ( IBattleActor actor ) : base ( actor )
		{
			// スキル部分は１つに絞る
			skillInfoes_ = new List<SkillInfo> ( 1 );
			msgSkillInfoes_ = new List<SkillInfo> ( 1 );
			for ( int i = 0; i < skillInfoes_.Capacity; i ++ )
			{
				skillInfoes_.Add ( new SkillInfo () );
				msgSkillInfoes_.Add ( new SkillInfo () );
			}

			statusInfoes_ = new List<StatusInfo> ();
			msgStatusInfoes_ = new List<StatusInfo> ();
			// The live and message-side entries are separate objects, compared with IsEqual and
			// synchronised with CopyFrom.
			essenceInfo_ = new StatusInfo ();
			msgEssenceInfo_ = new StatusInfo ();
			orbInfo_ = new OrbInfo ();
			msgOrbInfo_ = new OrbInfo ();

			// Init runs after the lists exist; it creates the parser and resets layout parameters.
			Init ();
		}

		// ------------------------------------------------------------------------
		/** 再初期化（現状データをクリアする） */
		// ------------------------------------------------------------------------
		public override void Reinitialize ( IBattleActor actor )
		{
			// HP is reset first by the base, then the lists are rebuilt with one empty slot each.
			base.Reinitialize ( actor );

			skillInfoes_.Clear ();
			msgSkillInfoes_.Clear ();
			// Setting the capacity after Clear is allowed because the count is already 0.
			skillInfoes_.Capacity = 1;
			msgSkillInfoes_.Capacity = 1;
			for ( int i = 0; i < skillInfoes_.Capacity; i ++ )
			{
				skillInfoes_.Add ( new SkillInfo () );
				msgSkillInfoes_.Add ( new SkillInfo () );
			}

			statusInfoes_.Clear ();
			msgStatusInfoes_.Clear ();
			essenceInfo_.Clear ();
			msgEssenceInfo_.Clear ();
			orbInfo_.Clear ();
			msgOrbInfo_.Clear ();

			// InitParam zeroes msgCanvasSize_, so the next visible Update rebuilds the text.
			InitParam ();
		}

		/** メッセージの表示実装：ダメージ型 */
		protected override void SetupMessageDispImpl ( solritor.Font font, StringBuilder builder, Vector2 canvasSize, float scaleRatio )
		{
			// 制御用
			Vector2 adheringPos = Vector2.zero;
			Vector2 drawSize;

			// ------------------------------------------------
			// HP値
			if ( builder.Length > 0 )
			{
				string text = builder.ToString ();
				drawSize = font.GetStringDrawSize ( text );

				// The HP text is shortened to the canvas width and measured again, so the stored
				// size matches what is drawn.
				text = TimelineDataHelper.GetSizeReducedString ( text, drawSize.x, canvasSize.x );

				drawSize = font.GetStringDrawSize ( text );
				// The HP line is drawn at x 0 and half the canvas height; adheringPos.y then holds
				// its height for the next Normal line.
				font.DrawString ( text,
					new Vector2 (  0.0f, canvasSize.y * -0.5f ), true );
				adheringPos.y += drawSize.y;

				// 描画サイズ最大値を調べておく
				Vector2 hpMaxDrawSize = drawSize * scaleRatio;
				if ( canvasSize != msgCanvasSize_ )
				{
					msgHpMaxDrawSize_ = Vector2.zero;
				}
				if ( hpMaxDrawSize.x > msgHpMaxDrawSize_.x )
				{
					msgHpMaxDrawSize_.x = hpMaxDrawSize.x;
				}
				if ( hpMaxDrawSize.y > msgHpMaxDrawSize_.y )
				{
					msgHpMaxDrawSize_.y = hpMaxDrawSize.y;
				}
			}

			// ------------------------------------------------
			// ターゲッティングスキル
			string skillID = skillInfoes_[0].skillID;
			if ( !string.IsNullOrEmpty ( skillID ) )
			{
				// スキル名
				builder.Length = 0;
				builder.Append ( SkillData.GetDispName ( skillID ) );

				string skillName = builder.ToString ();
				drawSize = font.GetStringDrawSize ( skillName );

				// ちょっと長いやつの対応
				float drawSizeX = drawSize.x;
				float baseSizeX = canvasSize.x;
				builder.Length = 0;
				// Only names wider than the canvas are shortened.
				if ( drawSizeX > baseSizeX )
				{
					skillName = TimelineDataHelper.GetSizeReducedString ( skillName, drawSizeX, baseSizeX );
				}
				builder.Append ( skillName );

				if ( builder.Length > 0 )
				{
					string text = builder.ToString ();
					drawSize = font.GetStringDrawSize ( text );

					// Leftward centers the name on x 0; Rightward shifts it right by the widest HP
					// text converted back to text units, e.g. 60 / 0.5 = 120.
					if ( skillDispMode_ == SkillDispMode.Leftward )
					{
						font.DrawString ( text,
							new Vector2 (
							drawSize.x * -0.5f,
							canvasSize.y * -0.5f + 80.0f ), true ); // 座標はてきとうです
					}
					else if ( skillDispMode_ == SkillDispMode.Rightward )
					{
						font.DrawString ( text,
							new Vector2 ( 
							msgHpMaxDrawSize_.x / scaleRatio + drawSize.x * -0.5f,
							canvasSize.y * -0.5f + 80.0f ), true ); // 座標はてきとうです
					}
					else
					{
						font.DrawString ( text,
							new Vector2 (  0.0f, canvasSize.y * -0.5f + adheringPos.y ), true );
						adheringPos.y += drawSize.y;
					}
				}
			}
		}

		/** ステータスアイコン配置実装：メッセージの上に並べる */
		protected override void SetupStatusDispImpl ( bool badStatus, bool goodStatus, ref Vector3 iconBaseOfs, ref Vector3 cursorBad, ref Vector3 cursorGood, ref Vector3 cursorMove, ref bool separate )
		{
			// The row sits half the display height plus half an icon from the base, e.g. (96 + 32)
			// × 0.5 = 64; rowDir 1 puts the good row one icon height further.
			SetupStatusRows ( badStatus, goodStatus, ( baseDispSize_.y + STICON_DISP_SIZE_Y * iconScale_ ) * 0.5f, 1.0f, ref iconBaseOfs, ref cursorBad, ref cursorGood, ref cursorMove, ref separate );
		}

		/** メッセージのステータス表示実装 */
		protected override void SetupMessageStatusDispImpl ( solritor.Font font, float scaleRatio )
		{
			// Every icon number is drawn at size 75, measured first so it can be aligned by its
			// own size.
			Vector2 airSize;			

			foreach ( StatusInfo info in statusInfoes_ )
			{
				// Statuses without an icon get no numbers.
				if ( info.Disp == null )
				{
					continue;
				}

				// 残りターン数
				if ( !info.IsPermanent () && !info.Effect.IsPseudoPermanent () )
				{
					// Remaining turns, right-aligned to the icon's right edge: at scale 1, ratio
					// 0.5 and offset (-84, 64), x = (-84 + 16) / 0.5 - width = -136 - width and y
					// = -(64 + 16) / 0.5 = -160.
					string drawTurn = string.Concat ( "<size=75>", info.RestTurnNum.ToString (), "</size>" );
					airSize = font.GetStringDrawSize ( drawTurn );
					font.DrawString ( drawTurn, new Vector2 (
						( info.Disp.DispPos.x + STICON_DISP_SIZE_X * iconScale_ * STICON_DISP_SCALE_X ) / scaleRatio - airSize.x,
						-( info.Disp.DispPos.y + STICON_DISP_SIZE_Y * iconScale_ * STICON_DISP_SCALE_Y ) / scaleRatio ), true );
				}

				// 運用制御値
				if ( info.Effect.IsObservable () )
				{
					// The status value, placed from the icon offset minus a quarter icon: same
					// example gives x = (-84 - 8) / 0.5 = -184 and y = -(64 - 8) / 0.5 - height =
					// -112 - height.
					string drawValue = string.Concat ( "<size=75>", info.GetValue ().ToString (), "</size>" );
					airSize = font.GetStringDrawSize ( drawValue );
					font.DrawString ( drawValue, new Vector2 (
						( info.Disp.DispPos.x + STICON_DISP_SIZE_X * iconScale_ * STICON_DISP_SCALE_X * -0.5f ) / scaleRatio,
						-( info.Disp.DispPos.y + STICON_DISP_SIZE_Y * iconScale_ * STICON_DISP_SCALE_Y * -0.5f ) / scaleRatio - airSize.y ), true );
				}
			}
		}
	}
}
