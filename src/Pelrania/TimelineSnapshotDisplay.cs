/*
 * Builds and drives a player profile panel with two views. The snapshot view draws the player's
 * name, job, rank, experience, stats, gender, best friend, essence and per-slot skills into one
 * message font. It also places an avatar model, friendship, essence and resistance icons, three
 * equipment-slot buttons and a rank button, while the ranking view is handed to
 * TimelineRankingDisplay. Init registers the UI controls with UIMng, most under names suffixed by
 * a per-instance counter; Term destroys the icons, model, parser and ranking display, deletes
 * controls from UIMng and destroys the root GameObject. Each Update recomputes the display area,
 * tests last frame's touch rectangles, then runs the Setup steps in a fixed order, because
 * SetupMessageDisp writes the anchors and section width the button and icon steps read. Text is
 * rebuilt only when its inputs change, and deciding the rank icon or its base button switches to
 * the ranking view, where the manual-item queries forward to the ranking display.
 */
using UnityEngine;
using System.Collections.Generic;
using solritor;
using System.Text;

namespace Pelrania
{
	/// <summary>
	/// One profile panel instance; each part's visibility is the inherited isDisp_ ANDed with the
	/// matching state test, so SetDisp and the per-frame Setup steps have to apply the same
	/// conditions or parts will flicker between them.
	/// </summary>
	public class TimelineSnapshotDisplay : TimelinePartsBase // TimelineSnapshotDisplay class.
	{
		//! State Enum
		public enum State
		{
			Snapshot, // スナップショット(通常)表示
			Ranking, // ランキング表示
			Num,
		}

		//! BTN_ID Enum
		public enum BTN_ID
		{
			
			/// <summary>
			/// Values index btnInfoes_, g_equipBtnInfoList and g_equipMsgInfoList, and
			/// GetEquipButtonSuitableDispPos multiplies the value by a row pitch, so RIGHT_HAND is
			/// the top row; reordering changes both the layout and which template each button uses.
			/// </summary>
			RIGHT_HAND = 0, // 右手バトル項目
			LEFT_HAND, // 左手バトル項目
			BODY, // 体バトル項目
			/// <summary>
			/// Sizes btnInfoes_ and bounds every loop over the equipment buttons, so it must stay
			/// last.
			/// </summary>
			NUM, // バトル項目数
		}
		//! SPR_BTN_ID Enum
		public enum SPR_BTN_ID
		{
			/// <summary>
			/// Indexes sprBtnInfoes_ and g_infoList; the single sprite button is the rank icon,
			/// which opens the ranking view when decided.
			/// </summary>
			RANK = 0, // ランクボタン
			NUM, // アイテム数
		}

		//! BtnInfo Struct
		private struct BtnInfo
		{
			/// <summary>
			/// Caller-set gates written by SetButtonDisp, SetButtonOperate and SetButtonPress;
			/// SetupEquipButtonDisp ANDs isDisp and isOperate with the panel flags, the snapshot
			/// state and a non-null player, while isPress forces the pressed animation and text
			/// colour.
			/// </summary>
			public bool isDisp; // 表示フラグ
			public bool isOperate; // 操作フラグ
			public bool isPress; // 押下フラグ
			public UIWindowButtonCtrl btnCtrl; // ボタン制御
			public UIMessageCtrl msgCtrl;
			/// <summary>
			/// Last label text passed to StartMessage; SetupEquipButtonDisp compares against it so
			/// the message restarts only when the shortened equipment name changes.
			/// </summary>
			public string msgEquipName; // 装備名

			//! constructor
			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				// References start null; Init fills them after looking the controls up by name,
				// and the null checks on btnCtrl and msgCtrl elsewhere guard a failed lookup.
				btnCtrl = null;
				msgCtrl = null;
				msgEquipName = null;
			}
		};
		//! SprBtnInfo Struct
		private struct SprBtnInfo
		{
			public bool isDisp; // 表示フラグ
			public bool isOperate; // 操作フラグ
			public bool isPress; // 押下フラグ
			/// <summary>
			/// Only btnCtrl is filled from UIMng; the flags gate display and input in
			/// SetupRankIconDisp together with IsRankIconValid.
			/// </summary>
			public UISpriteButtonCtrl btnCtrl; // ボタン制御

			//! constructor
			public SprBtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
			}
		};

		//! AtariInfo Struct
		private struct AtariInfo
		{
			/// <summary>
			/// A touch hit rectangle in world coordinates: pos is its centre and size its full
			/// width and height, so ProcOperate accepts points in the half-open box from pos -
			/// size/2 up to pos + size/2. itemID is either a Status_ key or a skill ID.
			/// </summary>
			public Vector2 pos; // 位置
			public Vector2	size; // サイズ
			public string itemID; // 項目ID
		};

		/// <summary>
		/// Base depth of the panel; each part sits at this z plus dispRangeZ_ (-0.2) times a
		/// fraction: model 0.2, friendship icon 0.4, other icons 0.5, equipment buttons 0.6, text
		/// 0.7, so text gets the most negative z, -17.14.
		/// </summary>
		private const float WIN_POS_Z = -17f; // ウィンドウ座標Z

		/// <summary>
		/// Reference height the message layout is authored in; dispRatio = baseDispSize_.y / 768
		/// scales it to the screen, e.g. a 614.4 high area gives 0.8, and canvas units are world
		/// units divided by that ratio.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 768f;
		private const float MSG_DISP_MARGIN_RATIO_LX = 0.15f;
		private const float MSG_DISP_MARGIN_RATIO_RX = 0.15f;
		private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.42f;
		/// <summary>
		/// Fraction of the display width cut from the text canvas: canvas width is baseDispSize_.x
		/// * (1 - 0.30) / dispRatio, so the stats text spans 70% of the width.
		/// </summary>
		private const float MSG_DISP_MARGIN_RATIO_NARROW_LX_ON_RANK = 0.30f;
		private const float MSG_DISP_OFS_RATIO_X = 0.00f;
		/// <summary>
		/// Added to a text line's canvas y before conversion to world space, placing the rank,
		/// essence and equipment essence icon anchors 16 canvas units below the line.
		/// </summary>
		private const float MSG_DISP_PADD = 16f;

		/// <summary>
		/// Resource height of a button label; label scale is button height / 40, and since this
		/// equals g_msgPitch.y a one-line-high equipment button gets a label scale equal to
		/// dispRatio.
		/// </summary>
		private const float BTN_MSG_RES_SIZE_Y = 40f;
		private const float BTN_MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		private const float BTN_MSG_DISP_MARGIN_RATIO_RX = 0.05f;
		
		/// <summary>
		/// The model is placed 25% of the display width right and 8% of its height up from
		/// baseDispPos_; equipSectionHeadSize_.x and the resistance icon region width reuse 0.25 so
		/// the equipment column starts at the model.
		/// </summary>
		private const float MODEL_DISP_OFS_RATIO_X = 0.25f;
		private const float MODEL_DISP_OFS_RATIO_Y = 0.08f;
		/// <summary>
		/// 11/16 = 0.6875, applied to x and y of the model scale.
		/// </summary>
		private const float MODEL_DISP_SCALE = 11f / 16f;

		/// <summary>
		/// The friendship icon is shown 24 units wide from a 32-unit resource, hence the fixed 0.75
		/// scale in SetupFriendshipIconDisp; the 2-unit margin separates it from the name.
		/// </summary>
		private const float FRIEND_ICON_DISP_SIZE_X = 24f;
		private const float FRIEND_ICON_DISP_SIZE_Y = 24f;
		private const float FRIEND_ICON_DISP_MARGIN_X = 2f;
		private const float FRIEND_ICON_RES_SIZE_X = 32f;
		private const float FRIEND_ICON_RES_SIZE_Y = 32f;

		private const float ESSENCE_ICON_DISP_SIZE_X = 32f; // 属性アイコン表示サイズX
		private const float ESSENCE_ICON_DISP_SIZE_Y = 32f; // 属性アイコン表示サイズY
		private const float ESSENCE_ICON_RES_SIZE_X = 64f; // 属性アイコンリソースサイズX
		private const float ESSENCE_ICON_RES_SIZE_Y = 64f; // 属性アイコンリソースサイズY

		private const float EQUIP_ESSENCE_ICON_DISP_SIZE_X = 32f; // 装備属性アイコン表示サイズX
		private const float EQUIP_ESSENCE_ICON_DISP_SIZE_Y = 32f; // 装備属性アイコン表示サイズY
		private const float EQUIP_ESSENCE_ICON_RES_SIZE_X = 64f; // 装備属性アイコンリソースサイズX
		private const float EQUIP_ESSENCE_ICON_RES_SIZE_Y = 64f; // 装備属性アイコンリソースサイズY

		private const float EQUIP_RESIST_ICON_DISP_SIZE_X = 32f; // 装備耐性アイコン表示サイズX
		private const float EQUIP_RESIST_ICON_DISP_SIZE_Y = 32f; // 装備耐性アイコン表示サイズY
		private const float EQUIP_RESIST_ICON_RES_SIZE_X = 64f; // 装備耐性アイコンリソースサイズX
		private const float EQUIP_RESIST_ICON_RES_SIZE_Y = 64f; // 装備耐性アイコンリソースサイズY

		/// <summary>
		/// Offset added to the touch point to form manualPos_: nothing horizontally and 5% of the
		/// display height vertically, e.g. 40 for an 800 high area.
		/// </summary>
		private const float MANUAL_DISP_OFS_RATIO_X = 0.00f;
		private const float MANUAL_DISP_OFS_RATIO_Y = 0.05f;

		/// <summary>
		/// Rank icon display versus resource size; GetRankIconSize divides these, giving 0.75 for
		/// ranks without a larger frame.
		/// </summary>
		private const float RANK_ICON_DISP_SIZE_X = 24f;
		private const float RANK_ICON_DISP_SIZE_Y = 24f;
		private const float RANK_ICON_RES_SIZE_X = 32f;
		private const float RANK_ICON_RES_SIZE_Y = 32f;

		private const float RANK_BUTTON_SIZE_X = 12f;	// (ボタンの1/4幅)
		/// <summary>
		/// Scale of the rank base button; GetRankButtonSize divides by it so the size handed to
		/// SetSize is in pre-scale units.
		/// </summary>
		private const float RANK_BUTTON_SCALE = 5f / 8f;

		/// <summary>
		/// Line pitch of the message controls and the row unit of the whole snapshot layout:
		/// SetupMessageDisp places rows at multiples of 40, and gaugeOfs = (40 - 32) / 2 = 4
		/// centres 32-high icon rows.
		/// </summary>
		private static Vector2 g_msgPitch = new Vector2( 0f, 40f ); // メッセージ行間
		private static Color g_msgColor = Color.black; // メッセージ色
		/// <summary>
		/// Template only: Init clones it and appends the instance index to the name before
		/// registering, so this static array is left unchanged.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] // メッセージ生成情報リスト
		{
			new UIMessageBuildInfo( 
				"MsgTSS",			// メッセージ制御名
				Vector3.zero,		// 相対座標
				Vector2.one,		// 表示サイズ比率
				null				// 表示テキスト
			),
		};
		//! UIWindowButtonBuildInfo
		private static UIWindowButtonBuildInfo[] g_equipBtnInfoList = new UIWindowButtonBuildInfo[] // 装備ボタン生成情報リスト
		{
			new UIWindowButtonBuildInfo( 
				"WinTSSRH",					// ウィンドウボタン制御名
				Vector3.zero,				// 相対座標
				Vector2.zero,				// 相対サイズ
				GameConst.CommonAffirmativeButtonUvs, 	// UV座標除外リスト
				true,						// 共通使用フラグ
				0,							// Off時アニメ番号
				1,							// On時アニメ番号
				0,							// 無効時アニメ番号
				"common/button_01",			// SSリソースキー
				string.Empty				// SSアニメ名
			),
			new UIWindowButtonBuildInfo( 
				"WinTSSLH",					// ウィンドウボタン制御名
				Vector3.zero,				// 相対座標
				Vector2.zero,				// 相対サイズ
				GameConst.CommonAffirmativeButtonUvs, 	// UV座標除外リスト
				true,						// 共通使用フラグ
				0,							// Off時アニメ番号
				1,							// On時アニメ番号
				0,							// 無効時アニメ番号
				"common/button_01",			// SSリソースキー
				string.Empty				// SSアニメ名
			),
			new UIWindowButtonBuildInfo( 
				"WinTSSB",					// ウィンドウボタン制御名
				Vector3.zero,				// 相対座標
				Vector2.zero,				// 相対サイズ
				GameConst.CommonAffirmativeButtonUvs, 	// UV座標除外リスト
				true,						// 共通使用フラグ
				0,							// Off時アニメ番号
				1,							// On時アニメ番号
				0,							// 無効時アニメ番号
				"common/button_01",			// SSリソースキー
				string.Empty				// SSアニメ名
			),
		};
		/// <summary>
		/// Label templates for the three equipment buttons, in BTN_ID order; Init makes each label
		/// left-aligned and vertically centred after creation.
		/// </summary>
		private static UIMessageBuildInfo[] g_equipMsgInfoList = new UIMessageBuildInfo[] // 装備メッセージ生成情報リスト
		{
			new UIMessageBuildInfo( 
				"MsgTSSRH",			// メッセージ制御名
				Vector3.zero,		// 相対座標
				Vector2.one,		// 表示サイズ比率
				null				// 表示テキスト
			),
			new UIMessageBuildInfo( 
				"MsgTSSLH",			// メッセージ制御名
				Vector3.zero,		// 相対座標
				Vector2.one,		// 表示サイズ比率
				null				// 表示テキスト
			),
			new UIMessageBuildInfo( 
				"MsgTSSB",			// メッセージ制御名
				Vector3.zero,		// 相対座標
				Vector2.one,		// 表示サイズ比率
				null				// 表示テキスト
			),
		};
		
		/// <summary>
		/// Row order of the equipment section; the loop position gives the row (2.625 pitches
		/// apart), while per-slot arrays are indexed by (int)slot, so anchors stay tied to their
		/// slot even if this order changes.
		/// </summary>
		private static PlayerEquipSlot[] g_equipSlotOrderList = new PlayerEquipSlot[] // 装備スロット順リスト
		{
			PlayerEquipSlot.RightHand,
			PlayerEquipSlot.LeftHand,
			PlayerEquipSlot.Body,
		};

		//! UISpriteButtonBuildInfo
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[]
		{
			new UISpriteButtonBuildInfo(
				"BtnTSSRANK",			// ボタン制御名
				Vector3.zero,			// 相対座標
				Vector2.zero,			// 相対サイズ
				"battleleague_icon",	// 関連SSキー
				"Commoner",				// 初期アニメ名
				"Commoner",				// 選択アニメ名
				"Commoner",				// 操作不可アニメ名
				"battleleague_icon/battleleague_rank_icon.uss",	// ガイドヘルプSS名
				"BtnTSSRANK"			// ガイドヘルプキー
			),
		};
		//! rankBaseInfo
		private static UIWindowButtonBuildInfo g_rankBaseInfo = new UIWindowButtonBuildInfo( 
				"WinTSRB001",				// ウィンドウボタン制御名
				Vector3.zero,				// 相対座標
				Vector2.zero,				// 相対サイズ
				GameConst.CommonAffirmativeButtonUvs, 	// UV座標除外リスト
				true,						// 共通使用フラグ
				0,							// Off時アニメ番号
				1,							// On時アニメ番号
				0,							// 無効時アニメ番号
				"common/button_01",			// SSリソースキー
				string.Empty				// SSアニメ名
			);
		/// <summary>
		/// Label of the rank base button; Init right-aligns it after creation.
		/// </summary>
		private static UIMessageBuildInfo g_rankBaseMsgInfo = new UIMessageBuildInfo( 
				"MsgTSRB001",			// メッセージ制御名
				Vector3.zero,		// 相対座標
				Vector2.one,		// 表示サイズ比率
				null				// 表示テキスト
			);
		/// <summary>
		/// Separate message for the rank number, drawn with a white edge; its font is cleared and
		/// redrawn only during a text rebuild.
		/// </summary>
		private static UIMessageBuildInfo g_rankingMsgInfo = new UIMessageBuildInfo( 
				"MsgTSR001",			// メッセージ制御名
				Vector3.zero,		// 相対座標
				Vector2.one,		// 表示サイズ比率
				null				// 表示テキスト
			);

		/// <summary>
		/// Root of the panel hierarchy; background, messages, buttons, icons and model are parented
		/// here, and Term destroys it last.
		/// </summary>
		private GameObject					base_; // ゲームオブジェクト

		private TextTagParser				parser_; // タグパーサー
		
		/// <summary>
		/// Static counter shared by every instance; Init takes the next value and appends _index to
		/// control names so UIMng.SearchControlByName finds this instance's controls and not
		/// another panel's.
		/// </summary>
		private static int					totalIndex_ = 0; // 総インデックス番号
		/// <summary>
		/// Set during a text rebuild to the world width from the canvas left edge to the model
		/// column (canvas width * 0.25 * dispRatio); equipment button size and position and the
		/// skill grid subtract it.
		/// </summary>
		private Vector2						equipSectionHeadSize_ = new Vector2(); // 装備セクション先頭サイズ
		private TimelineRankingDisplay		rankingDisp_; // ランキング表示制御

		/// <summary>
		/// Not assigned in Init, so it starts at the enum default, Snapshot.
		/// </summary>
		private State						state_;

		private PlayerData					player_; // プレイヤーデータ
		/// <summary>
		/// msgPlayer_ through msgCanvasSize_ record the inputs of the last text build;
		/// SetupMessageDisp compares current values against them to decide whether to rebuild.
		/// </summary>
		private PlayerData					msgPlayer_; // メッセージ生成時のプレイヤーデータ
		/// <summary>
		/// Compared by reference in SetupModelDisp; a different PlayerData object, even for the
		/// same player, recreates the avatar model.
		/// </summary>
		private PlayerData					modelPlayer_; // モデル生成時のプレイヤーデータ
		private FriendshipLevel				msgFriendshipLevel_; // メッセージ生成時の友好度
		private string						msgBestFriendName_; // メッセージ生成時のベストフレンド名
		private BattlePower					msgBattlePower_; // メッセージ生成時の総合戦闘力
		private BattlePower					msgFriendshipBattlePower_; // メッセージ生成時の友好度戦闘力
		private Vector2						msgCanvasSize_; // メッセージ生成時のキャンバスサイズ
		/// <summary>
		/// Instance-unique name of the main message control, built in Init, e.g. MsgTSS_0 for the
		/// first instance.
		/// </summary>
		private string						msgModifiedName_; // メッセージ制御名
		private bool						isEquipChangable_; // 装備可能フラグ
		/// <summary>
		/// Set by Refresh and by ChangeState back to Snapshot; cleared after the next rebuild.
		/// </summary>
		private bool						isMsgRefresh_; // メッセージ再生成フラグ
		/// <summary>
		/// True from a rebuild in SetupMessageDisp until the end of that Update, so the icon steps
		/// append their hit rectangles once per rebuild, to the list the rebuild just cleared.
		/// </summary>
		private bool						isIconAtariRefresh_; // アイコン当たり再収集フラグ
		/// <summary>
		/// Cleared at the start of every Update and set by ProcOperate on a hit, so it holds an ID
		/// only during a frame in which a touch lands on a rectangle.
		/// </summary>
		private string						manualItemID_; // 手動アイテムID
		private Vector3						manualPos_; // 手動位置

		private TimelineSnapshotBg			bg_; // 背景制御
		private UIMessageCtrl				msgCtrl_; // メッセージ制御
		private UIMessageCtrl				rankingMsgCtrl_; // ランキング数値メッセージ制御
		private AvatarModel					model_; // アバターモデル
		private solritor.Sprite					friendshipIcon_; // 友好度アイコン
		/// <summary>
		/// World position of the player name's left edge, written during a rebuild and read each
		/// frame by SetupFriendshipIconDisp.
		/// </summary>
		private Vector3						friendshipIconHeadPos_;
		private solritor.Sprite					essenceIcon_; // 属性アイコン
		private Vector3						essenceIconHeadPos_;
		private Vector2						essenceIconRegionSize_;
		private solritor.Sprite[]				equipEssenceIcons_; // 装備属性アイコン
		/// <summary>
		/// Per-slot anchors, indexed by (int)PlayerEquipSlot, for the equipment essence icons
		/// beside each slot label.
		/// </summary>
		private Vector3[]					equipEssenceIconHeadPoses_;
		private Vector2[]					equipEssenceIconRegionSizes_;
		/// <summary>
		/// Three slots by four icons; an equipment's resistances past the fourth have no sprite.
		/// </summary>
		private solritor.Sprite[][]				equipResistIcons_; // 装備耐性アイコン
		/// <summary>
		/// Per-slot anchor and region; the region width (model column width, zero height) limits
		/// how wide a row of resistance icons may be before they shrink.
		/// </summary>
		private Vector3[]					equipResistIconHeadPoses_;
		private Vector2[]					equipResistIconRegionSizes_;
		/// <summary>
		/// Recomputed at the start of each Update from the navigation and tab bar sizes, so the
		/// layout follows bar changes.
		/// </summary>
		private Vector3						baseDispPos_; // 基準表示座標
		private Vector2						baseDispSize_; // 基準表示サイズ
		/// <summary>
		/// Depth span used for layering, set to -0.2 every Update; WIN_POS_Z lists the fractions
		/// each part uses.
		/// </summary>
		private float						dispRangeZ_; // 表示範囲Z
		private Vector3						rankIconHeadPos_;
		private Vector2						rankIconRegionSize_;

		/// <summary>
		/// Three equipment buttons in BTN_ID order; null after Term, which the public setters
		/// check.
		/// </summary>
		private BtnInfo[]					btnInfoes_; // 装備ボタン情報
		private SprBtnInfo[]				sprBtnInfoes_; // スプライトボタン情報
		private BtnInfo						rankBaseInfo_; // ランク下地ボタン情報
		/// <summary>
		/// Hit rectangles tested by ProcOperate: text rectangles are added during a rebuild and
		/// icon rectangles right after it, and the list is cleared on each rebuild and when
		/// switching to the ranking view.
		/// </summary>
		private List<AtariInfo>				atariInfoes_; // 手動取得矩形情報

		//--------------------------------------------------------------------------

		//! コンストラクタ
		public TimelineSnapshotDisplay() // TimelineSnapshotDisplayクラスのコンストラクタ
		{
			// Init builds the controls and icons immediately, so a constructed instance already
			// owns UIMng controls and has to be released with PreDestroy.
			Init();
		}
		//! 破棄前処理
		public void PreDestroy()
		{
			// Delegates to Term, which releases sprites, model, parser, ranking display and UIMng
			// controls and destroys base_.
			Term();
		}

		//--------------------------------------------------------------------------

		//! 更新
		public void Update()
		{
			// Display area is recomputed first because the Setup steps and ProcOperate's
			// manualPos_ offset read baseDispPos_ and baseDispSize_.
			baseDispPos_ = GetSuitableDispPos();
			baseDispSize_ = GetSuitableDispSize();
			dispRangeZ_ = 0f - 0.2f;
			// Reset before ProcOperate so a manual item ID only survives the frame of the touch
			// that produced it.
			manualItemID_ = null;
			if( isOperate_ ){
				// Runs before the Setup steps, so it tests the hit rectangles built in earlier
				// frames; a rebuild later in this frame replaces them.
				ProcOperate(); // 操作処理
			}
			SetupBgDisp(); // 背景表示設定
			// Must precede the button and icon steps: it writes equipSectionHeadSize_, the icon
			// anchors and isIconAtariRefresh_, which they read.
			SetupMessageDisp(); // メッセージ表示設定
			SetupEquipButtonDisp(); // 装備ボタン表示設定
			SetupModelDisp(); // モデル表示設定
			SetupFriendshipIconDisp();	// 友好度アイコン表示設定
			SetupEssenceIconDisp();		// 属性アイコン表示設定
			SetupEquipEssenceIconDisp();	// 装備属性アイコン表示設定
			SetupResistanceIconDisp();	// 耐性アイコン表示設定
			// May call ChangeState(State.Ranking) when the rank icon or base button is decided;
			// the change affects the rest of this step and every visibility check from the next
			// Update on.
			SetupRankIconDisp();		// ランクアイコン表示設定
			if( rankingDisp_ != null ){
				// Updated every frame in both states; this class sets its visibility only in
				// SetDisp.
				rankingDisp_.Update();		// ランキング表示更新
			}
			// Clears the one-frame flag so icon hit rectangles are not appended again on later
			// frames.
			isIconAtariRefresh_ = false;
		}

		//--------------------------------------------------------------------------

		//! UI有効設定
		public void SetUIEnable( bool isUIEnable )
		{
			// Enables or disables input on each part; the rank number, rank base button and its
			// label are enabled only when IsRankIconValid, i.e. the player has positive total
			// battle points.
			if( bg_ != null ){
				bg_.SetUIEnable( isUIEnable );
			}
			if( msgCtrl_ != null ){
				msgCtrl_.SetEnable( isUIEnable );
			}
			if( rankingMsgCtrl_ != null ){
				rankingMsgCtrl_.SetEnable( isUIEnable && IsRankIconValid() );
			}
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; i++ )
				{
					if( btnInfoes_[i].btnCtrl != null ){
						btnInfoes_[i].btnCtrl.SetEnable( isUIEnable );
					}
					if( btnInfoes_[i].msgCtrl != null ){
						btnInfoes_[i].msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
			if( sprBtnInfoes_ != null )
			{
				for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
				{
					UISpriteButtonCtrl btn = sprBtnInfoes_[i].btnCtrl;
					if( btn != null ){
						btn.SetEnable( isUIEnable );
					}
				}
			}
			if( rankBaseInfo_.btnCtrl != null ){
				rankBaseInfo_.btnCtrl.SetEnable( isUIEnable && IsRankIconValid() );
			}
			if( rankBaseInfo_.msgCtrl != null ){
				rankBaseInfo_.msgCtrl.SetEnable( isUIEnable && IsRankIconValid() );
			}
		}
		//! GameObject取得
		public GameObject GetGameObject()
		{
			return base_;
		}
		//! 表示設定
		public override void SetDisp( bool isDisp )
		{
			// Defaults to the non-immediate transition.
			SetDisp( isDisp, false );
		}
		//! 表示設定
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// Stores the flag for the per-frame Setup steps, then applies it at once: snapshot
			// parts need state Snapshot, the ranking display needs Ranking, and rank, essence and
			// resistance parts also need their validity checks.
			isDisp_ = isDisp;
			
			if( bg_ != null ){
				bg_.SetDisp( isDisp_ && IsSnapshotViewing(), isImmediately );
			}
			if( rankingDisp_ != null ){
				rankingDisp_.SetDisp( isDisp_ && IsRankingViewing(), isImmediately );
			}
			if( msgCtrl_ != null ){
				msgCtrl_.SetDisp( isDisp_ && IsSnapshotViewing(), isImmediately );
			}
			if( rankingMsgCtrl_ != null ){
				rankingMsgCtrl_.SetDisp( isDisp_ && IsSnapshotViewing() && IsRankIconValid(), isImmediately );
			}
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; i++ )
				{
					if( btnInfoes_[i].btnCtrl != null ){
						btnInfoes_[i].btnCtrl.SetDisp( isDisp_ && IsSnapshotViewing() && btnInfoes_[i].isDisp, isImmediately );
					}
					if( btnInfoes_[i].msgCtrl != null ){
						btnInfoes_[i].msgCtrl.SetDisp( isDisp_ && IsSnapshotViewing() && btnInfoes_[i].isDisp, isImmediately );
					}
				}
			}
			if( model_ != null ){
				model_.SetDisp( isDisp_ && IsSnapshotViewing(), isImmediately );
			}
			if( friendshipIcon_ != null ){
				friendshipIcon_.SetDisp( isDisp_ && IsSnapshotViewing(), isImmediately );
			}
			if( essenceIcon_ != null ){
				essenceIcon_.SetDisp( isDisp_ && IsSnapshotViewing() && IsEssenceIconValid(), isImmediately );
			}
			if( equipEssenceIcons_ != null ){
				// Bounds of 3 and 4 match the array sizes made in Init; slot index i is cast to
				// PlayerEquipSlot.
				for( int i = 0; i < 3; i++ ){
					if( equipEssenceIcons_[i] != null ){
						equipEssenceIcons_[i].SetDisp( isDisp_ && IsSnapshotViewing() && IsEquipEssenceIconValid( (PlayerEquipSlot)i ), isImmediately );
					}
				}
			}
			if( equipResistIcons_ != null ){
				for( int i = 0; i < 3; i++ ){
					if( equipResistIcons_[i] != null ){
						for( int j = 0; j < 4; j++ ){
							if( equipResistIcons_[i][j] != null ){
								equipResistIcons_[i][j].SetDisp( isDisp_ && IsSnapshotViewing() && IsEquipResistanceIconValid( (PlayerEquipSlot)i, j ), isImmediately );
							}
						}
					}
				}
			}
			if( sprBtnInfoes_ != null )
			{
				for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
				{
					UISpriteButtonCtrl btn = sprBtnInfoes_[i].btnCtrl;
					if( btn != null ){
						btn.SetDisp( isDisp_ && IsSnapshotViewing() && sprBtnInfoes_[i].isDisp && IsRankIconValid(), isImmediately );
					}
				}
			}
			if( rankBaseInfo_.btnCtrl != null ){
				rankBaseInfo_.btnCtrl.SetDisp( isDisp_ && IsSnapshotViewing() && IsRankIconValid(), isImmediately );
			}
			if( rankBaseInfo_.msgCtrl != null ){
				rankBaseInfo_.msgCtrl.SetDisp( isDisp_ && IsSnapshotViewing() && IsRankIconValid(), isImmediately );
			}
		}
		//! 表示取得
		public bool IsDisp()
		{
			return isDisp_;
		}

		//--------------------------------------------------------------------------

		//! 操作中判定
		public bool IsOperating()
		{
			// True while any equipment button or the rank sprite button reports operating; the
			// rank base window button is not part of this check.
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; i++ )
				{
					UIWindowButtonCtrl btn = btnInfoes_[i].btnCtrl;
					if( btn != null && btn.IsOperating() ){
						return true;
					}
				}
			}
			if( sprBtnInfoes_ != null )
			{
				for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
				{
					UISpriteButtonCtrl btn = sprBtnInfoes_[i].btnCtrl;
					if( btn != null && btn.IsOperating() ){
						return true;
					}
				}
			}
			return false;
		}
		//! 全ボタンリセット
		public void ResetAllButton()
		{
			// Resets the equipment and rank sprite buttons; the rank base button is reset in
			// SetupRankIconDisp when it is decided.
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; i++ )
				{
					UIWindowButtonCtrl btn = btnInfoes_[i].btnCtrl;
					if( btn != null ){
						btn.Reset();
					}
				}
			}
			if( sprBtnInfoes_ != null )
			{
				for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
				{
					UISpriteButtonCtrl btn = sprBtnInfoes_[i].btnCtrl;
					if( btn != null ){
						btn.Reset();
					}
				}
			}
		}
		//! ボタン表示設定
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if( btnInfoes_ != null ){
				// Takes effect on the next Update, when SetupEquipButtonDisp combines it with the
				// panel flags; ignored once Term has cleared btnInfoes_.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}
		//! ボタン操作設定
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if( btnInfoes_ != null ){
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}
		//! ボタン押下設定
		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			if( btnInfoes_ != null ){
				btnInfoes_[(int)id].isPress = isPress;
			}
		}
		//! ボタン決定判定
		public bool IsButtonDecide( BTN_ID id )
		{
			if( btnInfoes_ != null )
			{
				// Reads the control's decide state directly; nothing is cleared here, so repeated
				// calls in a frame give the same answer.
				UIWindowButtonCtrl btn = btnInfoes_[(int)id].btnCtrl;
				if( btn != null && btn.IsDecide() ){
					return true;
				}
			}
			return false;
		}
		//! ボタン決定判定
		public bool IsButtonDecide( SPR_BTN_ID id )
		{
			if( sprBtnInfoes_ != null )
			{
				UISpriteButtonCtrl btn = sprBtnInfoes_[(int)id].btnCtrl;
				if( btn != null && btn.IsDecide() ){
					return true;
				}
			}
			return false;
		}
		//! ボタン装備スロット取得
		public PlayerEquipSlot GetButtonEquipSlot( BTN_ID id )
		{
			// Any id outside the three named cases falls back to Body.
			PlayerEquipSlot slot = PlayerEquipSlot.Body;
			switch( id ){
			case BTN_ID.RIGHT_HAND: slot = PlayerEquipSlot.RightHand; break;
			case BTN_ID.LEFT_HAND: slot = PlayerEquipSlot.LeftHand; break;
			case BTN_ID.BODY: slot = PlayerEquipSlot.Body; break;
			}
			return slot;
		}
		//! プレイヤーデータ設定
		public void SetPlayerData( PlayerData player )
		{
			// A different PlayerData object triggers a text rebuild and a new avatar model on the
			// next Update, through msgPlayer_ and modelPlayer_; null hides the parts that require
			// a player but keeps the model object.
			player_ = player;
			if( rankingDisp_ != null ){
				rankingDisp_.SetPlayerData( player );				// ランキング表示制御
			}
		}
		//! プレイヤーデータ取得
		public PlayerData GetPlayerData()
		{
			return player_;
		}
		//! 装備可能設定
		public void SetEquipChangable( bool isEquipChangable )
		{
			isEquipChangable_ = isEquipChangable;
		}
		//! 装備可能判定
		public bool IsEquipChangable()
		{
			return isEquipChangable_;
		}
		//! 再表示
		public void Refresh()
		{
			// Reapplies equipment and accessories to the existing model and forces the next
			// SetupMessageDisp to rebuild even if no compared value changed.
			if( player_ != null && model_ != null ){
				model_.RefreshEquipment( player_, null );
				model_.RefreshAccessory( player_, null );
			}
			isMsgRefresh_ = true;
		}
		//! アバターモデル観測
		public void ObserveAvatarModel()
		{
			// When the model reports its hierarchy changed, visibility is reapplied immediately so
			// newly added parts match the current state, then the flag is cleared so this runs
			// once per change.
			if( model_ != null && model_.IsHierarchyChanged() )
			{
				model_.SetDisp( isDisp_ && IsSnapshotViewing(), true ); // 即時適用
				model_.SetHierarchyChanged( false );
			}
		}
		//! 手動アイテムID取得
		public string GetManualItemID()
		{
			// In Snapshot the ID comes from ProcOperate's hit test; otherwise the ranking display
			// answers.
			if( state_ == State.Snapshot ){
				return manualItemID_;
			}else{
				return rankingDisp_.GetManualItemID(); // ランキング情報IDを渡す
			}
		}
		//! 手動位置取得
		public Vector3 GetManualPos()
		{
			if( state_ == State.Snapshot ){
				return manualPos_;
			}else{
				return rankingDisp_.GetManualPos(); // ランキング情報の位置を渡す
			}
		}
		//! 手動パラメータ取得
		public object GetManualParam()
		{
			// The snapshot view carries no extra parameter.
			if( state_ == State.Snapshot ){
				return null;
			}else{
				return rankingDisp_.GetManualParam(); // ランキング情報のパラメータを渡す
			}
		}


		//--------------------------------------------------------------------------

		//! 初期化
		private void Init()
		{
			// Post-increment: the first instance gets 0 and the next gets 1.
			int index = totalIndex_++;

			// 管理変数
			player_				= null;
			msgPlayer_			= null;
			modelPlayer_		= null;
			msgFriendshipLevel_	= FriendshipLevel.None;
			msgBestFriendName_	= null;
			msgBattlePower_ = new BattlePower();
			msgFriendshipBattlePower_ = new BattlePower();
			msgCanvasSize_		= Vector2.zero;
			msgModifiedName_	= g_msgInfoList[0].name_ + "_" + index;
			isEquipChangable_	= false;
			isMsgRefresh_		= false;
			isIconAtariRefresh_ = false;
			manualItemID_		= null;
			manualPos_			= Vector3.zero;

			atariInfoes_		= new List<AtariInfo>();
			model_				= null;
			baseDispPos_		= Vector3.zero;
			baseDispSize_		= Vector2.zero;
			dispRangeZ_			= 0f;

			// ゲームオブジェクト
			base_ = new GameObject( "TimelineSnapshotDisplay" );

			// 背景制御
			bg_ = new TimelineSnapshotBg();
			solritor.Debug.Assert( bg_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			if( base_ != null ){
				bg_.SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
			}

			// メッセージ(表示項目)制御.
			UIMessageBuildInfo msg = g_msgInfoList[0].Clone();
			// The static template was cloned first, so renaming here leaves it intact for other
			// instances.
			msg.name_ = msgModifiedName_;
			UIMng.GetInstance().AddMessage( msg );
			// Looked up by the unique name just registered; a failed lookup leaves msgCtrl_ null,
			// and SetupMessageDisp then returns without drawing.
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgModifiedName_ );
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetPitch( g_msgPitch );
				msgCtrl_.SetColor( g_msgColor );
				if( base_ != null ){
					msgCtrl_.SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
				}
			}

			// 数値メッセージ(ランク表示用)制御
			string rankingMsgName = g_rankingMsgInfo.name_ + "_" + index;
			UIMessageBuildInfo rankingMsg = g_rankingMsgInfo.Clone();
			rankingMsg.name_ = rankingMsgName;
			UIMng.GetInstance().AddMessage( rankingMsg );
			rankingMsgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( rankingMsgName );
			if( rankingMsgCtrl_ != null )
			{
				rankingMsgCtrl_.SetPitch( g_msgPitch );
				rankingMsgCtrl_.SetColor( Color.black );
				// Black text with a white edge for the rank number, which is drawn at the rank
				// icon's position.
				rankingMsgCtrl_.SetEdge( true );
				rankingMsgCtrl_.SetEdgeColor( Color.white );
				if( base_ != null ){
					rankingMsgCtrl_.SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
				}
			}

			// ボタン(装備スロット)制御
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for( int i = 0; i < (int)BTN_ID.NUM; i++ )
			{
				// ウィンドウボタン(装備スロット)制御
				// メッセージ(装備情報)制御
				string btnName = g_equipBtnInfoList[i].name_ + "_" + index;
				string msgName = g_equipMsgInfoList[i].name_ + "_" + index;
				UIWindowButtonBuildInfo btn = g_equipBtnInfoList[i].Clone();
				btn.name_ = btnName;
				UIMng.GetInstance().AddWindowButton( btn );
				UIMessageBuildInfo equipMsg = g_equipMsgInfoList[i].Clone();
				equipMsg.name_ = msgName;
				UIMng.GetInstance().AddMessage( equipMsg );

				// Buttons start shown, operable and not pressed.
				btnInfoes_[i] = new BtnInfo( true, true, false );
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( btnName );
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgName );
				btnInfoes_[i].btnCtrl = btnCtrl;
				btnInfoes_[i].msgCtrl = msgCtrl;

				if( btnCtrl != null )
				{
					if( base_ != null ){
						btnCtrl.SetParentGameObject( base_ );
					}
				}
				if( msgCtrl != null )
				{
					// メッセージ(装備情報)は左端中央を原点に配置する為、左アライン・垂直センターにしておく
					msgCtrl.GetMessage().SetAlign( Message.AlignH.Left, Message.AlignV.Center );
					if( base_ != null ){
						msgCtrl.SetParentGameObject( base_ );
					}
				}
			}
			// スプライトボタン(ランクボタン)制御
			sprBtnInfoes_ = new SprBtnInfo[(int)SPR_BTN_ID.NUM];
			for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
			{
				sprBtnInfoes_[i] = new SprBtnInfo( true, true, false );
			}

			// The rank sprite button is registered from the static list and found by its template
			// name, without an instance suffix.
			UIMng.GetInstance().AddSpriteButtonList( g_infoList ); // ボタン
			for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
			{
				UISpriteButtonCtrl btnCtrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[i].name_ );
				if( btnCtrl != null ) {
					sprBtnInfoes_[i].btnCtrl = btnCtrl;
					btnCtrl.GetSprite().SetEvalAttributeFlags( solritor.Sprite.AttrFlag.Cell );	// セルの変更を不要と設定する
				}
			}

			// ウィンドウボタン(ランク下地)制御
			// メッセージ(ランキング閲覧)制御
			string rankBtnName = g_rankBaseInfo.name_ + "_" + index;
			string rankMsgName = g_rankBaseMsgInfo.name_ + "_" + index;
			UIWindowButtonBuildInfo rankBtn = g_rankBaseInfo.Clone();
			rankBtn.name_ = rankBtnName;
			UIMng.GetInstance().AddWindowButton( rankBtn );
			UIMessageBuildInfo rankMsg = g_rankBaseMsgInfo.Clone();
			rankMsg.name_ = rankMsgName;
			UIMng.GetInstance().AddMessage( rankMsg );
			rankBaseInfo_ = new BtnInfo( true, true, false );
			UIWindowButtonCtrl rankBtnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( rankBtnName );
			UIMessageCtrl rankMsgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( rankMsgName );
			rankBaseInfo_.btnCtrl = rankBtnCtrl;
			rankBaseInfo_.msgCtrl = rankMsgCtrl;
			if( rankBtnCtrl != null )
			{
				if( base_ != null ){
					rankBtnCtrl.SetParentGameObject( base_ );
				}
			}
			if( rankMsgCtrl != null )
			{
				// メッセージ(ランキング閲覧)は右アライン・垂直センターにしておく
				rankMsgCtrl.GetMessage().SetAlign( Message.AlignH.Right, Message.AlignV.Center );
				if( base_ != null ){
					rankMsgCtrl.SetParentGameObject( base_ );
				}
			}

			friendshipIcon_ = new solritor.Sprite( 0 ); // 友好度アイコン制御
			solritor.Debug.Assert( friendshipIcon_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			// Animations in this sheet are picked by FriendshipLevel name in
			// SetupFriendshipIconDisp.
			friendshipIcon_.Load( "friend_icon/friend_icon.uss", string.Empty );
			friendshipIconHeadPos_ = Vector3.zero;
			if( base_ != null ){
				friendshipIcon_.SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
			}

			// 属性アイコン(立ち絵上部)制御
			essenceIcon_ = new solritor.Sprite( 0 );
			solritor.Debug.Assert( essenceIcon_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			essenceIcon_.Load( "status_icon/status_icon.uss", string.Empty );
			essenceIconHeadPos_ = Vector3.zero;
			essenceIconRegionSize_ = Vector2.zero;
			if( base_ != null ){
				essenceIcon_.SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
			}
			// 装備属性アイコン制御
			equipEssenceIcons_ = new solritor.Sprite[3];
			solritor.Debug.Assert( equipEssenceIcons_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			equipEssenceIconHeadPoses_ = new Vector3[3];
			solritor.Debug.Assert( equipEssenceIconHeadPoses_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			equipEssenceIconRegionSizes_ = new Vector2[3];
			solritor.Debug.Assert( equipEssenceIconRegionSizes_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			for( int i = 0; i < 3; i++ ){
				// Cloned from essenceIcon_ so each slot's icon uses the status_icon sheet loaded
				// above; each clone is parented and positioned separately.
				equipEssenceIcons_[i] = essenceIcon_.Clone();
				solritor.Debug.Assert( equipEssenceIcons_[i] != null ); // ※ここでアサートが通らなかったら、メモリ不足.
				equipEssenceIconHeadPoses_[i] = Vector3.zero;
				equipEssenceIconRegionSizes_[i] = Vector2.zero;
				if( base_ != null ){
					equipEssenceIcons_[i].SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
				}
			}

			// 装備耐性アイコン制御
			equipResistIcons_ = new solritor.Sprite[3][];
			solritor.Debug.Assert( equipResistIcons_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			equipResistIconHeadPoses_ = new Vector3[3];
			solritor.Debug.Assert( equipResistIconHeadPoses_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			equipResistIconRegionSizes_ = new Vector2[3];
			solritor.Debug.Assert( equipResistIconRegionSizes_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
			for( int i = 0; i < 3; i++ ){
				equipResistIcons_[i] = new solritor.Sprite[4];
				solritor.Debug.Assert( equipResistIcons_[i] != null ); // ※ここでアサートが通らなかったら、メモリ不足.
				for( int j = 0; j < 4; j++ ){
					// Resistance icons are also clones of essenceIcon_ and select ResistUp_
					// animations from the same sheet.
					equipResistIcons_[i][j] = essenceIcon_.Clone();
					solritor.Debug.Assert( equipResistIcons_[i][j] != null ); // ※ここでアサートが通らなかったら、メモリ不足.
					if( base_ != null ){
						equipResistIcons_[i][j].SetParentGameObject( base_ ); // 親のGameObjectを、自身に設定
					}
				}
				equipResistIconHeadPoses_[i] = Vector3.zero;
				equipResistIconRegionSizes_[i] = Vector2.zero;
			}

			// ランキング表示制御生成
			CreateRankingDisplay();
			
			// タグパーサー生成
			CreateTagParser();
		}
		//! 終了
		private void Term()
		{
			// Destruction goes from the most recently made parts (parser, model, icons) toward
			// base_, which goes last so children are released before their parent object.
			DestroyTagParser(); // タグパーサー破棄
			atariInfoes_ = null;

			if( model_ != null )
			{
				model_.PreDestroy();
				model_ = null;
			}
			if( equipResistIcons_ != null )
			{
				// Walks backwards over the same 3 by 4 shape built in Init.
				for( int i = 2; i >= 0; i-- ){
					if( equipResistIcons_[i] != null ){
						for( int j = 3; j >= 0; j-- ){
							if( equipResistIcons_[i][j] != null ){
								equipResistIcons_[i][j].PreDestroy( false );
								equipResistIcons_[i][j] = null;
							}
						}
						equipResistIcons_[i] = null;
					}
				}
				equipResistIcons_ = null;
			}
			equipResistIconHeadPoses_ = null;
			equipResistIconRegionSizes_ = null;
			if( equipEssenceIcons_ != null )
			{
				for( int i = 2; i >= 0; i-- ){
					if( equipEssenceIcons_[i] != null ){
						equipEssenceIcons_[i].PreDestroy( false );
						equipEssenceIcons_[i] = null;
					}
				}
				equipEssenceIcons_ = null;
			}
			equipEssenceIconHeadPoses_ = null;
			equipEssenceIconRegionSizes_ = null;
			if( essenceIcon_ != null ){
				essenceIcon_.PreDestroy( false );
				essenceIcon_ = null;
			}
			if( friendshipIcon_ != null ){
				friendshipIcon_.PreDestroy( false );
				friendshipIcon_ = null;
			}
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)BTN_ID.NUM; i++ )
				{
					if( btnInfoes_[i].msgCtrl != null ){
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].msgCtrl ); // 管理より削除
						btnInfoes_[i].msgCtrl = null;
					}
					if( btnInfoes_[i].btnCtrl != null ){
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].btnCtrl ); // 管理より削除
						btnInfoes_[i].btnCtrl = null;
					}
				}
				btnInfoes_ = null;
			}
			if( msgCtrl_ != null ){
				UIMng.GetInstance().DeleteControl( msgCtrl_ ); // 管理より削除.
				msgCtrl_ = null;
			}
			if( rankingMsgCtrl_ != null ){
				UIMng.GetInstance().DeleteControl( rankingMsgCtrl_ ); // 管理より削除.
				rankingMsgCtrl_ = null;
			}
			if( bg_ != null ){
				bg_.PreDestroy(); // 背景制御破棄
				bg_ = null;
			}

			if( rankBaseInfo_.btnCtrl != null ){
				UIMng.GetInstance().DeleteControl( rankBaseInfo_.btnCtrl ); // 管理より削除
			}

			DestroyRankingDisplay(); // ランキング表示制御破棄

			msgFriendshipBattlePower_ = null;
			msgBattlePower_ = null;

			// ゲームオブジェクト
			if( base_ != null ){
				// Unity's Object.Destroy takes effect at the end of the frame, after the controls
				// above have already been released.
				GameObject.Destroy( base_ );
				base_ = null;
			}
		}
		//! 操作処理
		private void ProcOperate()
		{
			// 手動取得
			// タッチ中
			if( Pad.IsTouched() )
			{
				// ワールド座標取得
				Vector2 point = GameConst.GetWorldPosByScreenPos( Pad.GetTouchPoint() );
				// Tested on every frame of a touch; the first rectangle containing the point wins,
				// and text rectangles from the rebuild precede icon rectangles. Example: pos
				// (100,50), size (40,20) accepts x from 80 up to 120 and y from 40 up to 60.
				for( int i = 0; i < atariInfoes_.Count; i++ )
				{
					if( point.x >= atariInfoes_[i].pos.x + atariInfoes_[i].size.x * ( -0.5f ) && point.x < atariInfoes_[i].pos.x + atariInfoes_[i].size.x * 0.5f &&
						point.y >= atariInfoes_[i].pos.y + atariInfoes_[i].size.y * ( -0.5f ) && point.y < atariInfoes_[i].pos.y + atariInfoes_[i].size.y * 0.5f )
					{
						manualItemID_ = atariInfoes_[i].itemID;
						// manualPos_ is the touch point shifted by the MANUAL ratios of the
						// display size, e.g. +40 in y for an 800 high area.
						manualPos_.x = point.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
						manualPos_.y = point.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
						manualPos_.z = 0f;
						break;
					}
				}
			}
		}
		//! 表示取扱い座標取得
		private Vector3 GetSuitableDispPos()
		{
			Vector2 navi = HomeNaviBar.GetSuitableDispSize();
			Vector2 tab = HomeTab.GetSuitableDispSize();
			Vector3 suitableDispPos;
			suitableDispPos.x = 0f;
			// The vertical centre shifts by half the tab/navigation height difference: tab 100 and
			// navigation 60 give y = 20. Z is the fixed panel depth.
			suitableDispPos.y = ( tab.y - navi.y ) * 0.5f;
			suitableDispPos.z = WIN_POS_Z;
			return suitableDispPos;
		}
		//! 表示取扱いサイズ取得
		private Vector2 GetSuitableDispSize()
		{
			Vector2 navi = HomeNaviBar.GetSuitableDispSize();
			Vector2 tab = HomeTab.GetSuitableDispSize();
			Vector2 suitableDispSize;
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			suitableDispSize.x = res.x / resRatio; // ※幅は最大限使う
			// Width uses the whole screen in world units; height removes both bars, e.g. 960 - (60
			// + 100) = 800.
			suitableDispSize.y = res.y / resRatio - ( navi.y + tab.y );
			return suitableDispSize;
		}
		//! 表示取扱い座標取得(装備ボタン)
		private Vector3 GetEquipButtonSuitableDispPos( BTN_ID id )
		{
			Vector2 tab = HomeTab.GetSuitableDispSize();
			Vector2 equip = GetEquipButtonSuitableDispSize( id );
			Vector3 suitableDispPos;
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			// With the width from GetEquipButtonSuitableDispSize the centre lands at half the
			// equipment head width, so the left edge is at -0.35 of the screen width plus that
			// head width and the right edge at +0.35.
			suitableDispPos.x = res.x * -0.35f / resRatio + equipSectionHeadSize_.x + equip.x * 0.5f;
			// Rows are 2.625 button heights apart with RIGHT_HAND highest: with tab 100 and height
			// 40, ids 0, 1 and 2 give y = 12, -93 and -198.
			suitableDispPos.y = -400f + ( tab.y + equip.y * ( 7.8f - 2.625f * (int)id ) );
			// Depth fraction 0.6, between the icons (0.5) and the labels (0.7).
			suitableDispPos.z = baseDispPos_.z + dispRangeZ_ * 0.6f;
			return suitableDispPos;
		}
		//! 表示取扱いサイズ取得(装備ボタン)
		private Vector2 GetEquipButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 suitableDispSize;
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			suitableDispSize.x = res.x * 0.7f / resRatio - equipSectionHeadSize_.x;
			// Height equals one message line scaled by dispRatio, e.g. 40 for a 768 high area.
			suitableDispSize.y = baseDispSize_.y * g_msgPitch.y / MSG_RES_SIZE_Y; // ※リソース数値ピクセル座標をそのまま使う
			return suitableDispSize;
		}
		//! 背景表示設定
		private void SetupBgDisp()
		{
			if( bg_ == null ){
				return;
			}
			// Shown only in Snapshot, though Update is called in both states.
			bg_.SetDisp( isDisp_ && IsSnapshotViewing() ); // 表示設定
			bg_.Update(); // 背景更新
		}
		//! メッセージ表示設定
		private void SetupMessageDisp()
		{
			// ランキング表示中は処理しない
			if( state_ == State.Ranking )
			{
				// Cached inputs stay as they were; ChangeState back to Snapshot forces the
				// rebuild.
				return;
			}

			UIMessageCtrl msg = msgCtrl_;
			UIMessageCtrl rankingMsg = rankingMsgCtrl_;
			// Both message controls are needed, since the rank number is drawn into the second one
			// during a rebuild.
			if( msg == null || rankingMsg == null ){
				return;
			}

			// For a 768 high area dispRatio is 1 and canvas units equal world units.
			float dispRatio = baseDispSize_.y / MSG_RES_SIZE_Y;
			Vector3 dispPos = new Vector3( baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.7f );
			Vector3 dispScale = new Vector3( dispRatio, dispRatio, 1f );

			Vector2 canvasSize;
			// Canvas units: 70% of the display width and the full height, each divided by
			// dispRatio, e.g. 720 x 768 at ratio 1 gives 504 x 768. The origin is the canvas
			// centre with y growing downward, since world y = baseDispPos_.y - canvas y *
			// dispRatio.
			canvasSize.x = ( baseDispSize_.x - baseDispSize_.x * MSG_DISP_MARGIN_RATIO_NARROW_LX_ON_RANK ) / dispRatio;
			canvasSize.y = baseDispSize_.y / dispRatio;

			FriendshipLevel friendshipLevel = FriendshipLevel.None;
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			// Level comes from the local player's map keyed by the shown player's ID; None when
			// either player is missing or no entry exists.
			if( player_ != null && player != null && player.FriendshipLevels.ContainsKey( player_.PlayerID ) ){
				friendshipLevel = player.FriendshipLevels[ player_.PlayerID ];
			}
			string bestFriendName = null;
			// An empty best friend ID or a failed search leaves null, which the text later shows
			// as the none message.
			if( player_ != null && !string.IsNullOrEmpty( player_.BestFriendID ) )
			{
				PlayerData bestFriend = PlayerMng.GetInstance().SearchPlayerByPlayerID( player_.BestFriendID, string.Empty, false, false );
				if( bestFriend != null ){
					bestFriendName = bestFriend.Name;
				}
			}
			if( player_ != null ){
				// Recomputed every Snapshot frame before the comparison below, so a battle power
				// change alone triggers a rebuild.
				player_.SetupTotalBattlePower();	// ※総合戦闘力更新
			}
			// The panel text is rebuilt only when something it shows has changed: another player,
			// friendship level, best friend name, total or friendship battle power, canvas size,
			// a Refresh() request, or a return from ranking. Otherwise the glyphs drawn last time stay in the font and
			// nothing is redrawn this frame.
			if( ( player_ != null && player_ != msgPlayer_ )
			 || friendshipLevel != msgFriendshipLevel_ 
			 || bestFriendName != msgBestFriendName_
			 || ( player_ != null && ( 
			        !player_.GetTotalBattlePower().IsEqual( msgBattlePower_ ) ||
					!player_.GetFriendshipBattlePower().IsEqual( msgFriendshipBattlePower_ ) 
				 ) ) // ※総合戦闘力、友好度戦闘力
			 || isMsgRefresh_
			 || canvasSize != msgCanvasSize_ )
			{
				StringBuilder buffer = new StringBuilder();
				solritor.Font font = msg.GetMessage().GetFont();

				// Clearing the font and the hit list together keeps every rectangle matched to the
				// glyphs drawn now; icon rectangles come back later this frame through
				// isIconAtariRefresh_.
				font.ClearDraw();
				atariInfoes_.Clear();
				equipSectionHeadSize_ = Vector2.zero;

				Vector2 strSize;
				// Stays zero without a player; it is copied into msgBattlePower_ only when a
				// player exists.
				BattlePower totalBattlePower = new BattlePower();

				if( player_ != null )
				{
					// ゲージの係数
					float gaugeOfs = ( g_msgPitch.y - FRIEND_ICON_RES_SIZE_Y ) * 0.5f;

					// 基礎戦闘力
					BattlePower baseBattlePower = new BattlePower();
					// Reference for the up/down markers: base + friendship + equipment, so a stat
					// is coloured only when the total differs from that sum.
					baseBattlePower.CopyFrom( player_.GetBaseBattlePower() );
					baseBattlePower.Add( player_.GetFriendshipBattlePower() );
					baseBattlePower.Add( player_.GetEquipBattlePower() );

					// 総合戦闘力
					totalBattlePower.CopyFrom( player_.GetTotalBattlePower() );

					// プレイヤー名
					if( string.IsNullOrEmpty( player_.Name ) == false )
					{
						buffer.Length = 0;
						buffer.Append( "<size=120>" );
						buffer.Append( player_.Name );
						buffer.Append( "</size>" );
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						// Shrinks the name to the canvas width if needed, then re-measures so
						// centring uses the reduced width.
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x ); // ※邪魔にならない範囲に留める.
						strSize = font.GetStringDrawSize( text );
						Vector2 pos = new Vector2( strSize.x * -0.5f, canvasSize.y * -0.5f + g_msgPitch.y * 0.2f + gaugeOfs );
						font.DrawString( text, pos, true );
						// Canvas-to-world conversion used throughout: x scales by dispRatio, y is
						// negated and then scaled.
						friendshipIconHeadPos_.x = baseDispPos_.x + pos.x * dispRatio;
						friendshipIconHeadPos_.y = baseDispPos_.y + ( -pos.y ) * dispRatio;
						friendshipIconHeadPos_.z = 0f;
					}

					// 職業とレベル
					buffer.Length = 0;
					// Presets 0 and 1 fill the job name and current job level into the localized
					// JobAndLevel template.
					parser_.SetPresetText( 0, TextMng.GetTextObj( "MES_Job_" + player_.Job.ToString() ).GetDispText( 0 ) ); // 職業名
					parser_.SetPresetText( 1, player_.GetCurrentJobLevel().ToString() ); // 現職業レベル
					buffer.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Prop_JobAndLevel" ).GetDispText( 0 ) ) ); // 職業とレベル
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						// This pos only anchors the rank icon below; the text itself is drawn on
						// row 1.5.
						Vector2 pos = new Vector2( canvasSize.x * -0.5f, canvasSize.y * -0.4f );// ※ランク表示に被る為、位置調整.
						// Width cap is 0.58 * 0.8 = 0.464 of the canvas.
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.58f * 0.8f ); // ※邪魔にならない範囲に留める.
						if( IsRankIconValid() == false )
						{
							font.DrawString( text, new Vector2( canvasSize.x * -0.5f, canvasSize.y * -0.5f + g_msgPitch.y * 1.5f + gaugeOfs ), true );
						}else{
							// With a rank icon, x = max(min(0.5w + 95, -0.25w), -0.12w - s), which
							// for a positive width w is max(-0.25w, -0.12w - s): right-aligned at
							// -0.12w but never left of -0.25w. For w = 504 and s = 100, -160.48
							// clamps to -126.
							font.DrawString( text, new Vector2( Mathf.Max( Mathf.Min( canvasSize.x * 0.5f + 95f, canvasSize.x * -0.25f ), canvasSize.x * -0.12f - strSize.x ), canvasSize.y * -0.5f + g_msgPitch.y * 1.5f + gaugeOfs ), true );
						}
						// Rank icon at the canvas left edge, MSG_DISP_PADD below the row at -0.4
						// of the height.
						rankIconHeadPos_.x = baseDispPos_.x + canvasSize.x * -0.5f * dispRatio;
						rankIconHeadPos_.y = baseDispPos_.y + ( -( pos.y + MSG_DISP_PADD ) * dispRatio );
						rankIconHeadPos_.z = 0f;
					}

					if( IsRankIconValid() != false )
					{
						solritor.Font rankFont = rankingMsg.GetMessage().GetFont();
						rankFont.ClearDraw();

						// ランキング
						buffer.Length = 0;
						// Rank number shown only for ranks 1 to 500; the digit count picks the x
						// offset (35, 30 or 28 divided by dispRatio), so the under-1000 branch
						// covers 100 to 500.
						if( 0 < player_.GetRanking( BattleLeagueData.BPKind.Total ) && player_.GetRanking( BattleLeagueData.BPKind.Total ) <= 500 )
						{
							buffer.Append( "<size=60>" );
							buffer.Append( player_.GetRanking( BattleLeagueData.BPKind.Total ) );
							buffer.Append( "</size>" );
							if( player_.GetRanking( BattleLeagueData.BPKind.Total ) < 10 ){
								rankFont.DrawString( buffer.ToString(), new Vector2( rankIconHeadPos_.x / dispRatio + 35f / dispRatio, canvasSize.y * -0.5f + 66f ), true );
							}else if( player_.GetRanking( BattleLeagueData.BPKind.Total ) < 100 ){
								rankFont.DrawString( buffer.ToString(), new Vector2( rankIconHeadPos_.x / dispRatio + 30f / dispRatio, canvasSize.y * -0.5f + 66f ), true );
							}else if( player_.GetRanking( BattleLeagueData.BPKind.Total ) < 1000 ){
								rankFont.DrawString( buffer.ToString(), new Vector2( rankIconHeadPos_.x / dispRatio + 28f / dispRatio, canvasSize.y * -0.5f + 66f ), true );
							}
						}
					}
					
					// 次レベルまで経験値
					if( player_.ExpsTNLReceived != false ){
						buffer.Length = 0;
						buffer.Append( "<size=75>" );
						parser_.SetPresetText( 0, player_.GetCurrentJobExpToNextLevel().ToString() );
						buffer.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Prop_ExpToNextLevel" ).GetDispText( 0 ) ) ); // 次レベルまで経験値
						buffer.Append( "</size>" );
						if( buffer.Length > 0 )
						{
							string text = buffer.ToString();
							strSize = font.GetStringDrawSize( text );
							text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.412f ); // ※邪魔にならない範囲に留める.
							strSize = font.GetStringDrawSize( text );
							if( IsRankIconValid() == false ){
								// Right edge of the text at 0.08 of the canvas width, row 2.25.
								font.DrawString( text, new Vector2( canvasSize.x * 0.08f - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 2.25f + gaugeOfs ), true );
							}else{
								// With a rank icon this is max(-0.18w, 0.08w - s) for a positive
								// width, keeping the right edge at 0.08w unless the text would
								// start left of -0.18w.
								font.DrawString( text, new Vector2( Mathf.Max( Mathf.Min( canvasSize.x * 0.5f + 80f, canvasSize.x * -0.18f ), canvasSize.x * 0.08f - strSize.x ), canvasSize.y * -0.5f + g_msgPitch.y * 2.25f + gaugeOfs ), true );
							}
						}
					}

					// HP
					float hpLxWidth;
					float hpGaugeRatio = 1f;
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_HP" ).GetDispText( 0 ) );
					buffer.Append( ":<size=25> </size>" );
					// Current HP below zero shows as 0; the maximum gets the up/down marker.
					buffer.Append( Mathf.Max( totalBattlePower.Hp, 0 ) );
					buffer.Append( "/" );
					buffer.Append( GetParamWithUpDownString( totalBattlePower.MaxHp, baseBattlePower.MaxHp ) );
					buffer.Append( "</size>" );
					// Width before shrinking; multiplied by hpGaugeRatio it gives the drawn width,
					// where the friendship bonus is right-aligned. Example: 300 wide at ratio 0.9
					// ends at -0.5w + 270.
					hpLxWidth = font.GetStringDrawSize( buffer.ToString() ).x;
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.58f ); // ※数幅を縮める.
						// Shrink factor of the reduction just applied, used to find where the
						// drawn HP text ends.
						hpGaugeRatio = TimelineDataHelper.GetSizeReduceRatio( text, strSize.x, canvasSize.x * 0.58f ).x;
						font.DrawString( text, new Vector2( canvasSize.x * -0.5f, canvasSize.y * -0.5f + g_msgPitch.y * 3.1f + gaugeOfs ), true );
					}
					
					rankIconRegionSize_.x = RANK_ICON_DISP_SIZE_X;
					rankIconRegionSize_.y = RANK_ICON_DISP_SIZE_Y;

					// HPの友好度加算分
					buffer.Length = 0;
					// Bonus text only for a positive friendship bonus, drawn in green 0.4 rows
					// under the HP line.
					if( player_.GetFriendshipBattlePower().MaxHp > 0 ){
						buffer.Append( "<color=green><size=50>" );
						buffer.Append( "(+" );
						buffer.Append( player_.GetFriendshipBattlePower().MaxHp );
						buffer.Append( ")" );
						buffer.Append( "</size></color>" );
					}
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						font.DrawString( text, new Vector2( canvasSize.x * -0.5f + hpLxWidth * hpGaugeRatio - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 3.5f + gaugeOfs ), true );
					}

					// 攻撃力
					float atkLxWidth;
					float atkGaugeRatio = 1f;
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_Attack_S" ).GetDispText( 0 ) );
					buffer.Append( ":<size=25> </size>" );
					buffer.Append( GetParamWithUpDownString( totalBattlePower.Attack, baseBattlePower.Attack ) );
					buffer.Append( "</size>" );
					atkLxWidth = font.GetStringDrawSize( buffer.ToString() ).x;
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						// Attack, defense, magic and agility share a column at -0.48w, each capped
						// at 0.22w, on rows 4.2, 5.2, 6.2 and 7.2.
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.22f ); // ※数幅を縮める.
						atkGaugeRatio = TimelineDataHelper.GetSizeReduceRatio( text, strSize.x, canvasSize.x * 0.22f ).x;
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f, canvasSize.y * -0.5f + g_msgPitch.y * 4.2f + gaugeOfs ), true );
					}
					// 防御力
					float defLxWidth;
					float defGaugeRatio = 1f;
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_Defense_S" ).GetDispText( 0 ) );
					buffer.Append( ":<size=25> </size>" );
					buffer.Append( GetParamWithUpDownString( totalBattlePower.Defense, baseBattlePower.Defense ) );
					buffer.Append( "</size>" );
					defLxWidth = font.GetStringDrawSize( buffer.ToString() ).x;
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.22f ); // ※数幅を縮める.
						defGaugeRatio = TimelineDataHelper.GetSizeReduceRatio( text, strSize.x, canvasSize.x * 0.22f ).x;
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f, canvasSize.y * -0.5f + g_msgPitch.y * 5.2f + gaugeOfs ), true );
					}
					// 魔力
					float magLxWidth;
					float magGaugeRatio = 1f;
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_Magic_S" ).GetDispText( 0 ) );
					buffer.Append( ":<size=25> </size>" );
					buffer.Append( GetParamWithUpDownString( totalBattlePower.Magic, baseBattlePower.Magic ) );
					buffer.Append( "</size>" );
					magLxWidth = font.GetStringDrawSize( buffer.ToString() ).x;
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.22f ); // ※数幅を縮める.
						magGaugeRatio = TimelineDataHelper.GetSizeReduceRatio( text, strSize.x, canvasSize.x * 0.22f ).x;
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f, canvasSize.y * -0.5f + g_msgPitch.y * 6.2f + gaugeOfs ), true );
					}
					// 敏捷
					float agiLxWidth;
					float agiGaugeRatio = 1f;
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_Agility_S" ).GetDispText( 0 ) );
					buffer.Append( ":<size=25> </size>" );
					buffer.Append( GetParamWithUpDownString( totalBattlePower.Agility, baseBattlePower.Agility ) );
					buffer.Append( "</size>" );
					agiLxWidth = font.GetStringDrawSize( buffer.ToString() ).x;
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.22f ); // ※数幅を縮める.
						agiGaugeRatio = TimelineDataHelper.GetSizeReduceRatio( text, strSize.x, canvasSize.x * 0.22f ).x;
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f, canvasSize.y * -0.5f + g_msgPitch.y * 7.2f + gaugeOfs ), true );
					}

					// 攻撃力の友好度加算分
					buffer.Length = 0;
					if( player_.GetFriendshipBattlePower().Attack > 0 ){
						buffer.Append( "<color=green><size=50>" );
						buffer.Append( "(+" );
						buffer.Append( player_.GetFriendshipBattlePower().Attack );
						buffer.Append( ")" );
						buffer.Append( "</size></color>" );
					}
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						// Bonus lines sit 0.4 rows under their stats and end where the shrunk stat
						// text ends.
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f + atkLxWidth * atkGaugeRatio - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 4.6f + gaugeOfs ), true );
					}
					// 防御力の友好度加算分
					buffer.Length = 0;
					if( player_.GetFriendshipBattlePower().Defense > 0 ){
						buffer.Append( "<color=green><size=50>" );
						buffer.Append( "(+" );
						buffer.Append( player_.GetFriendshipBattlePower().Defense );
						buffer.Append( ")" );
						buffer.Append( "</size></color>" );
					}
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f + defLxWidth * defGaugeRatio - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 5.6f + gaugeOfs ), true );
					}
					// 魔力の友好度加算分
					buffer.Length = 0;
					if( player_.GetFriendshipBattlePower().Magic > 0 ){
						buffer.Append( "<color=green><size=50>" );
						buffer.Append( "(+" );
						buffer.Append( player_.GetFriendshipBattlePower().Magic );
						buffer.Append( ")" );
						buffer.Append( "</size></color>" );
					}
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f + magLxWidth * magGaugeRatio - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 6.6f + gaugeOfs ), true );
					}
					// 敏捷の友好度加算分
					buffer.Length = 0;
					if( player_.GetFriendshipBattlePower().Agility > 0 ){
						buffer.Append( "<color=green><size=50>" );
						buffer.Append( "(+" );
						buffer.Append( player_.GetFriendshipBattlePower().Agility );
						buffer.Append( ")" );
						buffer.Append( "</size></color>" );
					}
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						font.DrawString( text, new Vector2( canvasSize.x * -0.48f + agiLxWidth * agiGaugeRatio - strSize.x, canvasSize.y * -0.5f + g_msgPitch.y * 7.6f + gaugeOfs ), true );
					}

					// 性別(下段右)
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_Gender" ).GetDispText( 0 ) );
					buffer.Append( ":<size=25> </size>" );
					buffer.Append( TextMng.GetTextObj( "MES_Gender_" + player_.Gender.ToString() ).GetDispText( 0 ) );
					buffer.Append( "</size>" );
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.27f ); // ※邪魔にならない範囲に留める.
						// Second column at -0.2w: gender on row 4.2, best friend label 5.2, best
						// friend name 5.95, essence 7.2.
						font.DrawString( text, new Vector2( canvasSize.x * -0.2f, canvasSize.y * -0.5f + g_msgPitch.y * 4.2f + gaugeOfs ), true );
					}
					
					// ベストフレンド(下段右)
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Prop_BestFriend" ).GetDispText( 0 ) );
					buffer.Append( ":" );
					buffer.Append( "</size>" );
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.24f ); // ※邪魔にならない範囲に留める.
						font.DrawString( text, new Vector2( canvasSize.x * -0.2f, canvasSize.y * -0.5f + g_msgPitch.y * 5.2f + gaugeOfs ), true );
					}
					
					// ベストフレンド名(下段右→右端に寄せる)
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					if( !string.IsNullOrEmpty( bestFriendName ) ){
						buffer.Append( bestFriendName );
					}else{
						buffer.Append( TextMng.GetTextObj( "MES_Shop_Item_BestFriend_None" ).GetDispText( 0 ) );
					}
					buffer.Append( "</size>" );
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.24f ); // ※邪魔にならない範囲に留める.
						strSize = font.GetStringDrawSize( text );
						// Right-aligned so the name ends at 0.07 of the canvas width.
						font.DrawString( text, new Vector2( canvasSize.x * 0.07f + strSize.x * -1f, canvasSize.y * -0.5f + g_msgPitch.y * 5.95f + gaugeOfs ), true );
					}
					
					// 属性(下段右)
					buffer.Length = 0;
					buffer.Append( "<size=80>" );
					buffer.Append( TextMng.GetTextObj( "MES_Essence_" + player_.GetBattleStatus().Essence.ToString() ).GetDispText( 0 ) );
					buffer.Append( "</size>" );
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						Vector2 pos = new Vector2( canvasSize.x * -0.2f, canvasSize.y * -0.5f + g_msgPitch.y * 7.2f + gaugeOfs );
						// Text shifted right by one essence icon width in canvas units, leaving
						// room for the icon at the row start.
						Vector2 addPos = new Vector2( ESSENCE_ICON_DISP_SIZE_X / dispRatio, 0f );// ※アイコンマージン
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.27f - addPos.x ); // ※邪魔にならない範囲に留める.
						strSize = font.GetStringDrawSize( text );
						font.DrawString( text, pos + addPos, true );
						// Icon anchor is the row start, MSG_DISP_PADD lower.
						essenceIconHeadPos_.x = baseDispPos_.x + ( pos.x ) * dispRatio;
						essenceIconHeadPos_.y = baseDispPos_.y + ( -( pos.y + MSG_DISP_PADD ) * dispRatio );
						essenceIconHeadPos_.z = 0f;
						essenceIconRegionSize_.x = ESSENCE_ICON_DISP_SIZE_X;
						essenceIconRegionSize_.y = ESSENCE_ICON_DISP_SIZE_Y;

						// 手動取得矩形情報収集
						AtariInfo info;
						info = new AtariInfo();
						// Hit rectangle centred on the shifted text: canvas point pos + addPos +
						// half the text size converted to world, size scaled by dispRatio.
						info.pos.x = baseDispPos_.x + ( pos.x + addPos.x + strSize.x * 0.5f ) * dispRatio;
						info.pos.y = baseDispPos_.y - ( pos.y + addPos.y + strSize.y * 0.5f ) * dispRatio;
						info.size = strSize * dispRatio;
						info.itemID = "Status_Essence_" + player_.GetBattleStatus().Essence.ToString();
						atariInfoes_.Add( info );
					}

					// 装備
					buffer.Length = 0;
					buffer.Append( TextMng.GetTextObj( "MES_Prop_Equip" ).GetDispText( 0 ) ); // 装備
					if( buffer.Length > 0 )
					{
						string text = buffer.ToString();
						strSize = font.GetStringDrawSize( text );
						text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x ); // ※邪魔にならない範囲に留める.
						strSize = font.GetStringDrawSize( text );
						// Equipment heading centred, 9.8 rows above the canvas bottom.
						font.DrawString( text, new Vector2( strSize.x * -0.5f, canvasSize.y * 0.5f + g_msgPitch.y * -9.8f ), true );
					}
					// World width of the label column: 0.25 of the canvas width, e.g. 504 * 0.25 *
					// 1 = 126.
					equipSectionHeadSize_.x = canvasSize.x * MODEL_DISP_OFS_RATIO_X * dispRatio; // モデル位置を基準にしている
					equipSectionHeadSize_.y = 0f;

					// 各装備項目名
					int index = 0;
					foreach( PlayerEquipSlot equipSlot in g_equipSlotOrderList )
					{
						buffer.Length = 0;
						buffer.Append( "<size=85>" );
						buffer.Append( TextMng.GetTextObj( "MES_EquipSlot_" + equipSlot.ToString() ).GetDispText( 0 ) );
						buffer.Append( "</size>" );
						if( buffer.Length > 0 )
						{
							string text = buffer.ToString();
							// Slot labels step 2.625 rows per slot, starting 8.2 rows above the
							// canvas bottom.
							Vector2 pos = new Vector2( canvasSize.x * -0.5f, canvasSize.y * 0.5f + g_msgPitch.y * ( -8.3f + 2.625f * index + 0.1f ) );
							strSize = font.GetStringDrawSize( text );
							// Width leaves room for the equipment essence icon.
							text = TimelineDataHelper.GetSizeReducedString( text, strSize.x, canvasSize.x * 0.24f - EQUIP_ESSENCE_ICON_DISP_SIZE_X / dispRatio ); // ※属性アイコン余白
							font.DrawString( text, pos, true );
							// Icon x fixed at -0.25 of the canvas width, stored per slot at
							// (int)equipSlot.
							equipEssenceIconHeadPoses_[(int)equipSlot].x = baseDispPos_.x + ( canvasSize.x * -0.25f ) * dispRatio;
							equipEssenceIconHeadPoses_[(int)equipSlot].y = baseDispPos_.y + ( -( pos.y + MSG_DISP_PADD ) * dispRatio );
							equipEssenceIconHeadPoses_[(int)equipSlot].z = 0f;
							equipEssenceIconRegionSizes_[(int)equipSlot].x = EQUIP_ESSENCE_ICON_DISP_SIZE_X;
							equipEssenceIconRegionSizes_[(int)equipSlot].y = EQUIP_ESSENCE_ICON_DISP_SIZE_Y;
						}
						index++;
					}

					// 各特殊効果項目名
					index = 0;
					foreach( PlayerEquipSlot equipSlot in g_equipSlotOrderList )
					{
						// effectIndex counts this slot's entries, including those with no skill
						// ID, so an empty action still takes a cell in the two-column grid.
						int effectIndex = 0;
						foreach( KeyValuePair<int, ActionInfo> dateAction in player_.GetActionStatus().ActionInfos )
						{
							int actionNumber = dateAction.Key;
							// Each slot owns four action keys: key / 4 gives the slot value, e.g.
							// keys 4 to 7 belong to the slot with value 1.
							if( actionNumber / 4 != (int)equipSlot ){
								continue; // ※別スロットのアクションは対象外
							}
							ActionInfo actionInfo = dateAction.Value;
							string skillID = actionInfo.SkillID;
							if( string.IsNullOrEmpty( skillID ) == false )
							{
								buffer.Length = 0;
								buffer.Append( "<size=75>" );
								buffer.Append( SkillData.GetDispName( skillID ) );
								buffer.Append( "</size>" );
								string text = buffer.ToString();
								strSize = font.GetStringDrawSize( text );
								float strWidth = strSize.x;
								// Each column may use 47.5% of the width right of the label
								// column.
								float allowWidth = ( canvasSize.x - equipSectionHeadSize_.x / dispRatio ) * 0.475f;
								buffer.Length = 0;
								if( strWidth > allowWidth ){
									text = TimelineDataHelper.GetSizeReducedString( text, strWidth, allowWidth ); // ※邪魔にならない範囲に留める.
								}
								buffer.Append( text );
								if( buffer.Length > 0 )
								{
									// Two columns, rows 0.7 pitch apart: entry 3 goes to column 1,
									// row 1.
									int col = effectIndex % 2;
									int row = effectIndex / 2;
									string dispSkillName = buffer.ToString();
									Vector2 pos;
									// The first column starts 2.5% into the area right of the
									// label column, the second at 52.5%.
									pos.x = canvasSize.x * -0.5f + equipSectionHeadSize_.x / dispRatio + ( canvasSize.x - equipSectionHeadSize_.x / dispRatio ) * ( 0.025f + 0.5f * col );
									pos.y = canvasSize.y * 0.5f + g_msgPitch.y * ( -7.4f + 2.625f * index + 0.7f * row ) + gaugeOfs;
									strSize = font.GetStringDrawSize( dispSkillName );
									font.DrawString( dispSkillName, pos, true );

									// 手動取得矩形情報収集
									AtariInfo info;
									info = new AtariInfo();
									info.pos.x = baseDispPos_.x + ( pos.x + strSize.x * 0.5f ) * dispRatio;
									info.pos.y = baseDispPos_.y - ( pos.y + strSize.y * 0.5f ) * dispRatio;
									info.size = strSize * dispRatio;
									// The skill ID itself becomes the hit item ID.
									info.itemID = skillID;
									atariInfoes_.Add( info );
								}
							}
							effectIndex++;
						}
						// Resistance icons start at the canvas left edge on the slot's first skill
						// row; their region spans to the model column with zero height.
						equipResistIconHeadPoses_[(int)equipSlot].x = baseDispPos_.x + ( canvasSize.x * -0.5f ) * dispRatio;
						equipResistIconHeadPoses_[(int)equipSlot].y = baseDispPos_.y + ( -( canvasSize.y * 0.5f + g_msgPitch.y * ( -7.4f + 2.625f * index ) + gaugeOfs ) * dispRatio );
						equipResistIconHeadPoses_[(int)equipSlot].z = 0f;
						equipResistIconRegionSizes_[(int)equipSlot].x = canvasSize.x * MODEL_DISP_OFS_RATIO_X * dispRatio; // モデル位置まで
						equipResistIconRegionSizes_[(int)equipSlot].y = 0f;
						index++;
					}
				}
				
				// Recorded after drawing so the next frame's comparison reflects what is now
				// shown.
				msgPlayer_ = player_;
				msgFriendshipLevel_ = friendshipLevel;
				msgBestFriendName_ = bestFriendName;
				if( player_ != null ){
					msgBattlePower_.CopyFrom( totalBattlePower );
					msgFriendshipBattlePower_.CopyFrom( player_.GetFriendshipBattlePower() );
				}
				msgCanvasSize_ = canvasSize;
				isMsgRefresh_ = false;
				// Tells the icon steps later in this Update to re-add their hit rectangles.
				isIconAtariRefresh_ = true;
			}

			// Position, scale and visibility are applied every frame, rebuilt or not, so the
			// messages follow display area changes between rebuilds.
			msg.SetEnable( true ); // 可
			msg.SetDisp( isDisp_ && IsSnapshotViewing() && player_ != null ); // 表示設定
			msg.SetPos( dispPos );
			msg.SetScale( dispScale );

			rankingMsg.SetEnable( true ); // 可
			rankingMsg.SetDisp( isDisp_ && IsSnapshotViewing() && player_ != null && IsRankIconValid() ); // 表示設定
			rankingMsg.SetPos( dispPos );
			rankingMsg.SetScale( dispScale );
		}
		//! Param増減文字列の取得
		private string GetParamWithUpDownString( int paramValue, int orgValue )
		{
			// Compares a total against its reference: 120 vs 100 gives green 120 with the up
			// marker raised by alignv=top, 80 vs 100 gives red with the down marker, and an equal
			// value stays plain.
			StringBuilder buffer = new StringBuilder();
			if( paramValue > orgValue )
			{
				buffer.Append( "<color=green>" );
				buffer.Append( paramValue );
				buffer.Append( "<size=80><alignv=top>" );
				buffer.Append( TextMng.GetTextObj( "MES_Prop_ParamUp" ).GetDispText( 0 ) );
				buffer.Append( "</alignv></size></color>" );
			}
			else if( paramValue < orgValue )
			{
				buffer.Append( "<color=red>" );
				buffer.Append( paramValue );
				buffer.Append( "<size=80><alignv=bottom>" );
				buffer.Append( TextMng.GetTextObj( "MES_Prop_ParamDown" ).GetDispText( 0 ) );
				buffer.Append( "</alignv></size></color>" );
			}
			else
			{
				buffer.Append( paramValue );
			}
			return buffer.ToString();
		}
		//! 装備ボタン表示設定
		private void SetupEquipButtonDisp()
		{
			if( btnInfoes_ == null ){
				return;
			}

			StringBuilder buffer = new StringBuilder();
			for( int i = 0; i < (int)BTN_ID.NUM; i++ )
			{
				UIWindowButtonCtrl btn = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msg = btnInfoes_[i].msgCtrl;
				// A button missing its label control is skipped entirely.
				if( btn == null || msg == null ){
					continue;
				}

				bool isDisp = isDisp_ && IsSnapshotViewing() && btnInfoes_[i].isDisp && player_ != null;
				bool isOperate = isOperate_ && IsSnapshotViewing() && btnInfoes_[i].isOperate && player_ != null;
				// Pressed look when UIMng's focus is this button or the caller forced isPress.
				bool isPress = ( UIMng.GetInstance().GetFocusControl() == btn || btnInfoes_[i].isPress );

				btn.SetEnable( true ); // 可
				btn.SetDisp( isDisp ); // 表示設定
				btn.SetInput( isOperate ); // 入力設定
				// When equipment can change, a pressed button also shows the On animation while
				// off; otherwise every state uses animation 2.
				if( isEquipChangable_ ){
					btn.SetOffAnimNo( isPress ? g_equipBtnInfoList[i].animNoOn_ : g_equipBtnInfoList[i].animNoOff_ );
					btn.SetOnAnimNo( g_equipBtnInfoList[i].animNoOn_ );
					btn.SetDisableAnimNo( g_equipBtnInfoList[i].animNoDisable_ );
				}else{
					btn.SetOffAnimNo( 2 );// 装備機能が非アクティブ中は、アニメーション番号を2に統一する
					btn.SetOnAnimNo( 2 );
					btn.SetDisableAnimNo( 2 );
				}
				Vector3 pos = GetEquipButtonSuitableDispPos( (BTN_ID)i );
				Vector2 size = GetEquipButtonSuitableDispSize( (BTN_ID)i );
				btn.SetPos( pos );
				btn.SetSize( size );
				// メッセージ(装備名)制御
				float dispRatio = size.y / BTN_MSG_RES_SIZE_Y;
				msg.SetEnable( true ); // 可
				msg.SetDisp( isDisp ); // 表示設定
				// Label starts 5% of the button width in from its left edge (centre - 0.45 *
				// width); the left alignment set in Init makes this its starting point.
				msg.SetPos( new Vector3( pos.x + size.x * -0.45f, pos.y, baseDispPos_.z + dispRangeZ_ * 0.7f ) );
				msg.SetScale( new Vector3( dispRatio, dispRatio, 1f ) );
				msg.SetColor( isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR ); // 押下中は、決定文字色になる
				// With no player or no equipment in the slot, the label text is left unchanged.
				EquipmentData equip = player_ != null ? player_.GetEquip( GetButtonEquipSlot( (BTN_ID)i ) ) : null;
				if( equip != null )
				{
					solritor.Font font = msg.GetMessage().GetFont();
					Vector2 w;
					string text = equip.GetDispName();
					w = font.GetStringDrawSize( text );
					float strWidth = w.x;
					float allowWidth = size.x / dispRatio * 0.9f;// ※装備ガイド等、右側に表示を増やす可能性がある為、90%制限.
					buffer.Length = 0;
					if( strWidth > allowWidth ){
						text = TimelineDataHelper.GetSizeReducedString( text, strWidth, allowWidth ); // ※邪魔にならない範囲に留める.
					}
					buffer.Append( text );
					if( buffer.Length > 0 ){
						string dispEquipName = buffer.ToString();
						if( dispEquipName != btnInfoes_[i].msgEquipName ){
							msg.StartMessage( dispEquipName );
							btnInfoes_[i].msgEquipName = dispEquipName; //次の更新で、ややこしい計算をして文字列を取得しない様にキャッシュしておく
						}
					}
				}
			}
		}
		//! モデル表示設定
		private void SetupModelDisp()
		{
			// A new model is built only when player_ is a different object from the one the model
			// was made for; the old one is released first.
			if( player_ != null && player_ != modelPlayer_ )
			{
				if( model_ != null ){
					model_.PreDestroy();
					model_ = null;
				}
				model_ = new AvatarModel( player_, null, 0 );
				solritor.Debug.Assert( model_ != null );
				if( base_ != null && model_.GetGameObject() != null ){
					// Parented under base_ so it moves with the panel hierarchy.
					model_.GetGameObject().transform.parent = base_.transform; // GameObjectより下の階層にぶら下げます。
				}
				model_.SetFaceData( player_.FaceData ); // 顔を表示する
				model_.StartAnim( BattleModel.AnimType.Wait );
				modelPlayer_ = player_;
			}
			if( model_ != null )
			{
				// Placed 25% of the width right and 8% of the height up, at depth fraction 0.2.
				Vector3 pos = new Vector3( baseDispPos_.x + baseDispSize_.x * MODEL_DISP_OFS_RATIO_X, baseDispPos_.y + baseDispSize_.y * MODEL_DISP_OFS_RATIO_Y, baseDispPos_.z + dispRangeZ_ * 0.2f );
				Vector3 scale = new Vector3( MODEL_DISP_SCALE, MODEL_DISP_SCALE, 1f );
				model_.SetDisp( isDisp_ && IsSnapshotViewing() && player_ != null );
				model_.SetPos( pos );
				model_.SetScale( scale );
				// Updated every frame in both states; visibility follows state and player.
				model_.Update(); // 更新
			}
		}
		//! 友好度アイコン表示設定
		private void SetupFriendshipIconDisp()
		{
			if( friendshipIcon_ != null )
			{
				bool isDisp = isDisp_ && IsSnapshotViewing();
				FriendshipLevel level = FriendshipLevel.None;
				PlayerData player = PlayerMng.GetInstance().MyPlayer;
				if( player_ != null && player != null && player.FriendshipLevels.ContainsKey( player_.PlayerID ) ){
					level = player.FriendshipLevels[ player_.PlayerID ];
				}
				
				friendshipIcon_.SetDisp( isDisp );
				if( isDisp ){
					// Icon centre sits left of the name by half its 24-unit width plus 2, and half
					// its height lower.
					friendshipIcon_.SetPos( new Vector3( friendshipIconHeadPos_.x + FRIEND_ICON_DISP_SIZE_X * -0.5f - FRIEND_ICON_DISP_MARGIN_X, friendshipIconHeadPos_.y + FRIEND_ICON_DISP_SIZE_Y * -0.5f, baseDispPos_.z + dispRangeZ_ * 0.4f ) );
					friendshipIcon_.SetScale( new Vector3( 0.75f, 0.75f, 1f ) );
					// Animation chosen by the FriendshipLevel name, None when no entry exists.
					friendshipIcon_.SetAnimNo( level.ToString() );
				}
				friendshipIcon_.Update(); // 更新
			}
		}
		//! 表示取扱いスケール取得(アイコン)
		private Vector3 GetFriendshipIconSuitableDispScale()
		{
			return Vector3.one;
		}
		//! 属性アイコン(立ち絵上部)表示設定
		private void SetupEssenceIconDisp()
		{
			if( essenceIcon_ != null )
			{
				bool isDisp = isDisp_ && IsSnapshotViewing() && IsEssenceIconValid();
				
				// x shifted by 64 * 0.25 = 16, half the 32-unit display size; scale 0.5 maps the
				// 64-unit resource to 32.
				Vector3 pos = new Vector3( essenceIconHeadPos_.x + ESSENCE_ICON_RES_SIZE_X * 0.25f, essenceIconHeadPos_.y, baseDispPos_.z + dispRangeZ_ * 0.5f );
				essenceIcon_.SetDisp( isDisp );
				if( isDisp ){
					essenceIcon_.SetPos( pos );
					essenceIcon_.SetScale( new Vector2( 0.5f, 0.5f ) );
					essenceIcon_.SetAnimNo( "Essence_" + GetEssence().ToString() );
				}
				essenceIcon_.Update(); // 更新

				// Added only on a rebuild frame and only with a player, using the icon's drawn
				// position and display size.
				if( isIconAtariRefresh_ && IsEssenceIconValid() )
				{
					// 手動取得矩形情報収集
					AtariInfo info;
					info = new AtariInfo();
					info.pos.x = pos.x;
					info.pos.y = pos.y;
					info.size.x = ESSENCE_ICON_DISP_SIZE_X;
					info.size.y = ESSENCE_ICON_DISP_SIZE_Y;
					info.itemID = "Status_Essence_" + GetEssence().ToString();
					atariInfoes_.Add( info );
				}
			}
		}
		//! 属性アイコン有効判定
		private bool IsEssenceIconValid()
		{
			return ( player_ != null );
		}
		//! 属性取得
		private Essence GetEssence()
		{
			if( player_ != null ){
				return player_.GetBattleStatus().Essence;
			}
			return Essence.None;
		}
		//! 装備属性アイコン表示設定
		private void SetupEquipEssenceIconDisp()
		{
			if( equipEssenceIcons_ != null )
			{
				for( int i = 0; i < 3; i++ ){
					PlayerEquipSlot equipSlot = (PlayerEquipSlot)i;
					if( equipEssenceIcons_[i] != null )
					{
						bool isDisp = isDisp_ && IsSnapshotViewing() && IsEquipEssenceIconValid( equipSlot );
						
						// Icon centre 16 left of the anchor, half its 32-unit width.
						Vector3 pos = new Vector3( equipEssenceIconHeadPoses_[i].x + EQUIP_ESSENCE_ICON_DISP_SIZE_X * -0.5f, equipEssenceIconHeadPoses_[i].y, baseDispPos_.z + dispRangeZ_ * 0.5f );
						equipEssenceIcons_[i].SetDisp( isDisp );
						if( isDisp ){
							equipEssenceIcons_[i].SetPos( pos );
							equipEssenceIcons_[i].SetScale( new Vector3( 0.5f, 0.5f, 1f ) );
							equipEssenceIcons_[i].SetAnimNo( "Essence_" + GetEquipEssence( equipSlot ).ToString() );
						}
						equipEssenceIcons_[i].Update(); // 更新
		
						if( isIconAtariRefresh_ && IsEquipEssenceIconValid( equipSlot ) )
						{
							// 手動取得矩形情報収集
							AtariInfo info;
							info = new AtariInfo();
							info.pos.x = pos.x;
							info.pos.y = pos.y;
							info.size.x = EQUIP_ESSENCE_ICON_DISP_SIZE_X;
							info.size.y = EQUIP_ESSENCE_ICON_DISP_SIZE_Y;
							info.itemID = "Status_Essence_" + GetEquipEssence( equipSlot ).ToString();
							atariInfoes_.Add( info );
						}
					}
				}
			}
		}
		//! 装備属性アイコン有効判定
		private bool IsEquipEssenceIconValid( PlayerEquipSlot slot )
		{
			if( player_ != null ){
				EquipmentData equip = player_.GetEquip( slot );
				// Requires both an equipment object and a valid ID; equipment with an invalid ID
				// shows no icon.
				if( equip != null && equip.IsValidID() ){
					return true;
				}
			}
			return false;
		}
		//! 装備属性取得
		private Essence GetEquipEssence( PlayerEquipSlot slot )
		{
			if( player_ != null ){
				EquipmentData equip = player_.GetEquip( slot );
				if( equip != null ){
					return equip.Essence;
				}
			}
			return Essence.None;
		}
		//! 耐性アイコン表示設定
		private void SetupResistanceIconDisp()
		{
			if( equipResistIcons_ != null )
			{
				for( int i = 0; i < 3; i++ ){
					PlayerEquipSlot equipSlot = (PlayerEquipSlot)i;
					if( equipResistIcons_[i] != null )
					{
						int equipNum = GetEquipResistanceNum( equipSlot );
						float iconRatio = 1f;
						// Icons shrink together when count * 32 exceeds the region width: 4 icons
						// in a 100-wide region give 100 / 128 = 0.78125. A zero region or no
						// resistances keeps 1.
						if( equipNum > 0 && equipResistIconRegionSizes_[i].x > 0f && EQUIP_RESIST_ICON_DISP_SIZE_X * equipNum > equipResistIconRegionSizes_[i].x ){
							iconRatio = equipResistIconRegionSizes_[i].x / ( EQUIP_RESIST_ICON_DISP_SIZE_X * equipNum );
						}
						for( int j = 0; j < 4; j++ ){
							if( equipResistIcons_[i][j] != null )
							{
								bool isDisp = isDisp_ && IsSnapshotViewing() && IsEquipResistanceIconValid( equipSlot, j );
								// ※1列4段登録数固定
								int col = j % 4;
								int row = j / 4;
								// Each centre is (0.5 + col) scaled icon widths right of the
								// anchor and half a scaled height below it.
								Vector3 pos = new Vector3( equipResistIconHeadPoses_[i].x + EQUIP_RESIST_ICON_DISP_SIZE_X * ( 0.5f + 1f * col ) * iconRatio, equipResistIconHeadPoses_[i].y + EQUIP_RESIST_ICON_DISP_SIZE_Y * ( -0.5f + -1f * row ) * iconRatio, baseDispPos_.z + dispRangeZ_ * 0.5f );
								equipResistIcons_[i][j].SetDisp( isDisp );
								if( isDisp ){
									equipResistIcons_[i][j].SetPos( pos );
									equipResistIcons_[i][j].SetScale( new Vector3( 0.5f * iconRatio, 0.5f * iconRatio, 1f ) );
									equipResistIcons_[i][j].SetAnimNo( "ResistUp_" + GetEquipResistanceElement( equipSlot, j ).ToString() );
								}
								equipResistIcons_[i][j].Update(); // 更新
		
								// Hit size uses the shrunk icon size.
								if( isIconAtariRefresh_ && IsEquipResistanceIconValid( equipSlot, j ) )
								{
									// 手動取得矩形情報収集
									AtariInfo info;
									info = new AtariInfo();
									info.pos.x = pos.x;
									info.pos.y = pos.y;
									info.size.x = EQUIP_RESIST_ICON_DISP_SIZE_X * iconRatio;
									info.size.y = EQUIP_RESIST_ICON_DISP_SIZE_Y * iconRatio;
									info.itemID = "Status_ResistUp_" + GetEquipResistanceElement( equipSlot, j ).ToString();
									atariInfoes_.Add( info );
								}
							}
						}
					}
				}
			}
		}
		//! 装備耐性アイコン有効判定
		private bool IsEquipResistanceIconValid( PlayerEquipSlot slot, int index )
		{
			// Valid for indexes below the equipment's resistance count, which is 0 with no player
			// or equipment.
			return ( index >= 0 && index < GetEquipResistanceNum( slot ) );
		}
		//! 装備耐性取得
		private SkillElement GetEquipResistanceElement( PlayerEquipSlot slot, int index )
		{
			if( player_ != null ){
				EquipmentData equip = player_.GetEquip( slot );
				if( equip != null && index >= 0 && index < equip.Resistances.Count ){
					return equip.Resistances[index];
				}
			}
			return SkillElement.None;
		}
		//! 装備耐性数取得
		private int GetEquipResistanceNum( PlayerEquipSlot slot )
		{
			if( player_ != null ){
				EquipmentData equip = player_.GetEquip( slot );
				if( equip != null ){
					return equip.Resistances.Count;
				}
			}
			return 0;
		}
		//! ランクアイコン有効判定
		private bool IsRankIconValid()
		{
			if( player_ != null ){
				// Rank parts show only with positive total battle points.
				return player_.GetBattlePoint( BattleLeagueData.BPKind.Total ) > 0;
			}
			return false;
		}
		//! ランク取得
		private BattleLeagueData.Rank GetRank()
		{
			// Assumes player_ is set.
			return player_.GetRank();
		}
		//! ランクアイコン表示設定
		private void SetupRankIconDisp()
		{
			// Returns before the base button too, so without a player the rank parts keep whatever
			// state was last set.
			if( sprBtnInfoes_ == null || player_ == null ){
				return;
			}

			// y is scaled by 0.995 rather than offset, so the shift grows with distance from y =
			// 0.
			Vector3 rank_pos = new Vector3( rankIconHeadPos_.x, rankIconHeadPos_.y * 0.995f, baseDispPos_.z + dispRangeZ_ * 0.5f );
			for( int i = 0; i < (int)SPR_BTN_ID.NUM; i++ )
			{
				UISpriteButtonCtrl btn = sprBtnInfoes_[i].btnCtrl;
				if( btn == null ){
					continue;
				}

				bool isDisp = isDisp_ && IsSnapshotViewing() && IsRankIconValid() && sprBtnInfoes_[i].isDisp;
				bool isOperate = isOperate_ && IsSnapshotViewing() && IsRankIconValid() && sprBtnInfoes_[i].isOperate;

				btn.SetEnable( true ); // 可
				btn.SetDisp( isDisp ); // 表示設定
				btn.SetInput( isOperate ); // 入力設定
				// Animation names come from the rank enum name, the same for all three button
				// states.
				btn.SetOnAnimNo( player_.GetRank().ToString() );
				btn.SetOffAnimNo( player_.GetRank().ToString() );
				btn.SetDisableAnimNo( player_.GetRank().ToString() );
				if( isDisp ){
					btn.SetPos( rank_pos );
					// GetRankIconSize returns a scale factor, not a size.
					btn.SetScale( GetRankIconSize() );
				}
				// Deciding the icon resets the buttons, plays KET01, drops snapshot hit rectangles
				// and switches to Ranking; the base button checks below already see the ranking
				// state and hide it.
				if( IsButtonDecide( (SPR_BTN_ID)i ) )
				{
					ResetAllButton();
					SoundManager.Play( "KET01", null, 0f );
					atariInfoes_.Clear();
					ChangeState( State.Ranking );
				}
			}
			UIWindowButtonCtrl btnBase = rankBaseInfo_.btnCtrl;
			UIMessageCtrl msgBase = rankBaseInfo_.msgCtrl;
			if( btnBase == null || msgBase == null ){
				return;
			}

			// ボタン下地
			bool isDispBase = isDisp_ && IsSnapshotViewing() && IsRankIconValid();
			bool isOperateBase = isOperate_ && IsSnapshotViewing() && IsRankIconValid();
			bool isPressBase = ( UIMng.GetInstance().GetFocusControl() == btnBase || rankBaseInfo_.isPress );

			btnBase.SetEnable( true ); // 可
			btnBase.SetDisp( isDispBase ); // 表示設定
			btnBase.SetInput( isOperateBase ); // 入力設定
			msgBase.SetEnable( true ); // 可
			msgBase.SetDisp( isDispBase ); // 表示設定

			if( isDispBase ){
				// ボタン
				Vector2 buttonSize = GetRankButtonSize();
				float rankingDispRatio = buttonSize.y / BTN_MSG_RES_SIZE_Y;
				// Button sits a quarter width right of the rank icon, at 0.96 of its y.
				btnBase.SetPos( new Vector3( rank_pos.x + buttonSize.x * 0.25f, rank_pos.y * 0.96f, rank_pos.z ) );
				btnBase.SetScale( new Vector3( RANK_BUTTON_SCALE, RANK_BUTTON_SCALE, 1f ) );
				// Height cap is 5% of the display height divided by the label ratio: a 38.4-high
				// button gives ratio 0.96, so a 768 high area caps it at 40 and it keeps 38.4.
				btnBase.SetSize( new Vector2( buttonSize.x, Mathf.Clamp( buttonSize.y, 0f, baseDispSize_.y * 0.05f / rankingDispRatio ) ) ); // 異常な大きさにしない為制限をかける
				// メッセージ(ランキング用)制御
				msgBase.SetPos( new Vector3( rank_pos.x + buttonSize.x * ( BTN_MSG_DISP_MARGIN_RATIO_LX + 0.40f ), rank_pos.y * 0.96f, baseDispPos_.z + dispRangeZ_ * 0.7f ) );
				// Label scale is 0.8 of the button scale.
				msgBase.SetScale( btnBase.GetScale() * 0.8f );
				msgBase.SetColor( isPressBase ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR ); // 押下中は、決定文字色になる
				solritor.Font font = msgBase.GetMessage().GetFont();
				Vector2 w;
				string text = TextMng.GetTextObj( "MES_Snapshot_RankingDetailButton" ).GetDispText( 0 );// ランキング閲覧
				w = font.GetStringDrawSize( text );
				float strWidth = w.x;
				float allowWidth = buttonSize.x;
				if( strWidth > allowWidth ){
					text = TimelineDataHelper.GetSizeReducedString( text, strWidth, allowWidth ); // ※邪魔にならない範囲に留める.
				}
				// Started every frame while shown.
				msgBase.StartMessage( text );
			}

			// ボタン決定通知
			if( btnBase.IsDecide() )
			{
				// Reset so the decide is consumed, then the same switch as for the rank icon.
				btnBase.Reset();
				SoundManager.Play( "KET01", null, 0f );
				atariInfoes_.Clear();
				ChangeState( State.Ranking );
			}
		}
		//! タグパーサー生成
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
		}
		//! タグパーサー破棄
		private void DestroyTagParser()
		{
			if( parser_ != null ){
				parser_.PreDestroy();
				parser_ = null;
			}
		}
		//! ランキング表示制御生成
		private void CreateRankingDisplay()
		{
			// Destroying first makes a repeated call replace the display instead of keeping two.
			DestroyRankingDisplay();
			rankingDisp_ = new TimelineRankingDisplay();
			solritor.Debug.Assert( rankingDisp_ != null ); // ※ここでアサートが通らなかったら、メモリ不足.
		}
		//! ランキング表示制御破棄
		private void DestroyRankingDisplay()
		{
			if( rankingDisp_ != null ){
				rankingDisp_.PreDestroy();
				rankingDisp_ = null;
			}
		}
		//! スナップショット表示中判定
		public bool IsSnapshotViewing()
		{
			return state_ == State.Snapshot;
		}
		//! ランキング表示中
		public bool IsRankingViewing()
		{
			return state_ == State.Ranking;
		}
		//! 状態変更
		public void ChangeState( State next )
		{
			if( next == State.Snapshot && state_ != next ){
				// Switching back to Snapshot forces a text rebuild, because SetupMessageDisp skips
				// work in Ranking and the hit list was cleared on leaving.
				isMsgRefresh_ = true;
			}
			state_ = next;
		}
		//! 状態取得
		public State GetState()
		{
			return state_;
		}
		public Vector2 GetRankIconSize()
		{
			// Returns display/resource ratio: 24 / 32 = 0.75 by default, 24 / 48 = 0.5 for Noble
			// to Tycoon, 24 / 57.6 ≈ 0.417 for Emperor. Requires player_.
			Vector2 scale = new Vector2( RANK_ICON_RES_SIZE_X, RANK_ICON_RES_SIZE_Y );
			
			switch( player_.GetRank())
			{
				case BattleLeagueData.Rank.Noble:
				case BattleLeagueData.Rank.Baron:
				case BattleLeagueData.Rank.Lord:
				case BattleLeagueData.Rank.Royal:
				case BattleLeagueData.Rank.King:
				case BattleLeagueData.Rank.Tycoon:
					scale *= 1.5f;
					break;
				case BattleLeagueData.Rank.Emperor:
					scale *= 1.8f;
					break;
			}
			return new Vector2( RANK_ICON_DISP_SIZE_X / scale.x, RANK_ICON_DISP_SIZE_Y / scale.y );
		}
		//! ランクボタンのサイズ取得
		public Vector2 GetRankButtonSize()
		{
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Lengths in world units adjusted by the DPI ratio; buttonSize.y becomes the larger of
			// the two.
			float rankButtonLengthX = RANK_BUTTON_SIZE_X / resRatio * dpiRatio;
			float rankButtonLengthY = RANK_ICON_DISP_SIZE_Y / resRatio * dpiRatio;
			Vector2 buttonSize;
			buttonSize.x = rankButtonLengthX;
			buttonSize.y = rankButtonLengthX;
			if( buttonSize.y < rankButtonLengthY ){
				buttonSize.y = rankButtonLengthY;
			}
			// Dividing by 5/8 undoes the base button scale, e.g. 24 becomes 38.4.
			buttonSize /= RANK_BUTTON_SCALE; // リソース上のアスペクト比を実表示サイズで戻す
			// Width is then replaced by 40% of the screen width in world units, capped at 130.
			buttonSize.x = ( res.x * 0.4f ) / resRatio;
			buttonSize.x = Mathf.Clamp( buttonSize.x, 0f, 130f );
			return buttonSize;
		}
		
	} // class TimelineSnapshotDisplay

} // namespace Pelrania
