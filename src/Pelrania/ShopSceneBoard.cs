/*
 * Runs the bulletin-board shop screen for the battle league. It fetches this week's and last
 * week's rankings, the follow list and the ranking rewards, then shows the ranking and reward
 * pages, a paged guide and the player's league status, and finally walks through item selection
 * and matchmaking until it hands off to a battle. ProcStart picks the first step, SetupStep
 * configures the banner, the stock list and the button labels before it changes step, ProcMain
 * advances each step's numbered sub-steps, and SetupDisp lays out the buttons, icons, avatars, the
 * message and the consumable list. Network callbacks store their results and then set a finish
 * flag or move the sub-step, and ProcMain polls for those changes. Init must run first because it
 * creates every UI control the other methods use, and ProcUnload deletes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Overrides the load, main, unload, display and step hooks of ShopSceneBase. It reads and
	/// drives the inherited step_, subStep_, stockList_, banner_ and dlgWin_ members.
	/// </summary>
	public class ShopSceneBoard : ShopSceneBase
	{
		// ボタン表示Ｚ座標
		private const float BTN_POS_Z = -10.27f;
		// ボタン内部メッセージ表示Ｚ座標
		private const float MSG_POS_Z = -10.29f;
		// アイコン表示Ｚ座標.
		private const float ICON_POS_Z = -16.52f;
		// アバター表示Ｚ座標
		private const float AVATAR_POS_Z = -10.31f;
		// ボタン・メッセージ水平内部マージン
		private const float BTN_INSIDE_MARGIN_X = 32.0f;
		// ボタン・メッセージ横長さ比率
		private const float BTN_DISP_RATIO_X = 0.7f;
		// ボタン高さ .
		private const float BTN_DISP_SIZE_Y = 64.0f;
		// ボタンメッセージ元の高さ.
		private const float BTN_MSG_RES_SIZE_Y = 64.0f;
		// ガイドメッセージ元の高さ.
		private const float GUIDE_MSG_RES_SIZE_Y = 640.0f;
		// ステータスメッセージ元の高さ.
		private const float STATUS_MSG_RES_SIZE_Y = 768.0f;
		// メッセージ水平オフセット位置
		private const float MSG_DISP_OFS_RATIO_X = 0.0f;
		// メッセージ水平左マージン比率
		private const float MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		// メッセージ水平右マージン比率
		private const float MSG_DISP_MARGIN_RATIO_RX = 0.05f;
		// メッセージ水平右マージン比率（狭幅用）
		private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.15f;
		// アバター標準スケール
		private const float AVATAR_SCALE_STD = 0.5f;
		private const float RANK_ICON_DISP_SIZE_X = 64f;				// ランクアイコン横サイズ
		private const float RANK_ICON_DISP_SIZE_Y = 64f;				// ランクアイコン縦サイズ	
		private const float RANK_ICON_RES_SIZE_X = 64f;					// ランクアイコン元の横サイズ
		private const float RANK_ICON_RES_SIZE_Y = 64f;					// ランクアイコン元の縦サイズ
		/// <summary>
		/// Background layout. SetDisp shows it only while the step is Board_BattleLeagueStatus.
		/// </summary>
		private ShopSceneBoardBg layoutBg_ = null;
		/// <summary>
		/// Player IDs gathered by the ranking callback, this week's first and then last week's IDs
		/// that are not yet listed. Sub-step 3 of the prepare step requests avatars for exactly
		/// these IDs.
		/// </summary>
		private List<string> ids_ = null;
		/// <summary>
		/// These three fields together with msgCanvasSize_ are cache keys for the shared message:
		/// the guide page, the time left and the canvas size that were last drawn. ProcMain redraws
		/// only when one of them differs from the current value or when Refresh has set
		/// isMsgRefresh_.
		/// </summary>
		private int msgGuideNum_;
		private TimeSpan msgTimeLeft_;
		private Vector2 msgCanvasSize_;
		/// <summary>
		/// Two-slot copy of the consumable selection, taken before matching. When no item is used,
		/// the selection is emptied for the match request and then restored from this list in the
		/// matching callback.
		/// </summary>
		private List<object> saveConsumables_ = null;
		private InventoryStockList consList_;
		private ScrollInfo consScrollInfo_ = null;
        /// <summary>
        /// Line pitch for the shared message. Its y of 40 also sets lineOfsY in ProcMain to (40 −
        /// 32) × 0.5 = 4 and spaces the rows of the status page.
        /// </summary>
        private Vector2 g_msgPitch = new Vector2(0f, 40f);
        private Color g_msgColor = Color.black;
		/// <summary>
		/// Ranking step that was showing when the join button was pressed. Back on the status page,
		/// or on guide page 1 while the guide is unread, returns to this step.
		/// </summary>
		private ShopSceneBase.Step prevRankingStep_;
		/// <summary>
		/// Set to 4 in Init. SetupButtonDisp hides any index at or above this count.
		/// </summary>
		private int buttonNum_;
		/// <summary>
		/// Slot tapped on the item list. It indexes the two-entry selection rebuilt in
		/// SetupConsListDisp, so it has to be 0 or 1.
		/// </summary>
		private int consSelectIndex_;
		/// <summary>
		/// Guide page number, starting at 1. It names the text object
		/// MES_Board_Battle_League_Guide_&lt;n&gt;, and NEXT raises it only when page n+1 has text.
		/// </summary>
		private int guideNum_;
		private bool isFollowingDataRequestFinish_;
		private bool isRankingRewardsRequestFinish_;
		/// <summary>
		/// True while the battle league banner is set up. ProcIfBackFromBattleLeague uses it to
		/// switch the banner back to the bulletin board once, and then clears it.
		/// </summary>
		private bool isBattleLeagueEnter_;
		/// <summary>
		/// Set once the use-item question has been asked during the current status visit, so that
		/// coming back to the item list does not ask again. SetupStep for the status step clears
		/// it.
		/// </summary>
		private bool isUseItemConfirmed_;
		/// <summary>
		/// Answer to the use-item question. It decides whether the selected consumables are sent to
		/// the server and whether the selection is restored after matching.
		/// </summary>
		private bool isUseItem_;
		/// <summary>
		/// Set when matching starts, and back is ignored on the matching step while it is true.
		/// After Init it is cleared only when the server reports that no matching party was found.
		/// </summary>
		private bool isMatching_;
		private bool isMsgRefresh_;
        /// <summary>
        /// Static, so it outlives this scene object. ProcStart skips the fetch when the player has
        /// joined and this flag is set, and ProcUnload clears it only when the player has not
        /// joined. Both the success callback and the error callback set it, so it means the request
        /// has ended, not that it succeeded.
        /// </summary>
        private static bool isRankingRequestFinish_ = false;
		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		/// <summary>
		/// Set to -0.2 in Init. Fractions of it offset z from baseDispPos_.z of -17, for example
		/// -17 + (-0.2 × 0.7) = -17.14 for the message and -17.08 for the icons.
		/// </summary>
		private float dispRangeZ_;
		/// <summary>
		/// Screen positions of the ticket row and the rank icon. They are written only when the
		/// status message is redrawn, and while a position is zero SetupIconDisp keeps its icons
		/// hidden on the status step.
		/// </summary>
		private Vector2 ticketPos_;
		private Vector2 rankPos_;
		/// <summary>
		/// Four entries indexed by BTN_ID, in the same order as g_infoList and g_buttonMsgInfoList.
		/// Init looks each control up by its name after adding those lists.
		/// </summary>
		private ShopSceneBoard.BtnInfo[] btnInfoes_ = null;
		private List<ShopSceneBoard.AvatarInfo> avatarInfoes_ = null;
		private UISpriteCtrl[] ticketIconCtrl_;
		private UISpriteCtrl[] rankIconCtrl_;
		private UIMessageCtrl msgCtrl_ = null;
		// ボタン配置情報（ウインドウボタン）.
		private static UIWindowButtonBuildInfo[] g_infoList =
        {
            new UIWindowButtonBuildInfo("WinBBSel00", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("WinBBOK", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("WinBBNext", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
            new UIWindowButtonBuildInfo("WinBBStart", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty)
        };
		// ボタン配置情報（メッセージ）.
		private static UIMessageBuildInfo[] g_buttonMsgInfoList =
        {
            new UIMessageBuildInfo("MsgSSBSel00", Vector3.zero, Vector2.zero, string.Empty),
            new UIMessageBuildInfo("MsgSSBOK", Vector3.zero, Vector2.one, null),
            new UIMessageBuildInfo("MsgSSBNext", Vector3.zero, Vector2.one, null),
            new UIMessageBuildInfo("MsgSSBStart", Vector3.zero, Vector2.one, null)
        };
		// メッセージ配置情報.
		private static UIMessageBuildInfo[] g_msgInfoList =
        {
            new UIMessageBuildInfo("MsgSSBM01",                  Vector3.zero, Vector2.one, null)
        };
		/// <summary>
		/// Ten fixed slots, and Init fills those below BattleTicketsMax. The array is static, so
		/// slots filled by an earlier Init stay filled. The icon count helpers count the run of
		/// filled slots from index 0.
		/// </summary>
		private static UISpriteBuildInfo[] g_ticketsIconInfoList = new UISpriteBuildInfo[10];
		private static UISpriteBuildInfo[] g_rankIconInfoList =
        {
            new UISpriteBuildInfo("IcoRANK", Vector3.zero, Vector2.zero, "Commoner",      "battleleague_icon/battleleague_rank_icon.uss",      string.Empty)
        };
		/// <summary>
		/// With isLast the question is whether last week's world ranking is showing, otherwise
		/// whether this week's is.
		/// </summary>
		public override bool IsBoardWorldRankingViewing(bool isLast = false)
		{
			if (!isLast)
			{
				return this.step_ == ShopSceneBase.Step.Board_WeeklyWorldRanking;
			}
			return this.step_ == ShopSceneBase.Step.Board_LastWeeklyWorldRanking;
		}
		public override bool IsBoardFollowRankingViewing(bool isLast = false)
		{
			if (!isLast)
			{
				return this.step_ == ShopSceneBase.Step.Board_WeeklyFollowRanking;
			}
			return this.step_ == ShopSceneBase.Step.Board_LastWeeklyFollowRanking;
		}
		public override bool IsBoardRewardsListViewing()
		{
			return this.step_ == ShopSceneBase.Step.Board_RewardsList;
		}
		/// <summary>
		/// Also true for the item list and item select pages, because both are reached from the
		/// status page.
		/// </summary>
		public override bool IsBoardBattleLeagueStatusViewing()
		{
			ShopSceneBase.Step step = this.step_;
			return step == ShopSceneBase.Step.Board_BattleLeagueStatus || step == ShopSceneBase.Step.Board_BattleLeagueItemList || step == ShopSceneBase.Step.Board_BattleLeagueItemSelect;
		}
		public override bool IsBoardBattleLeagueMatching()
		{
			return this.step_ == ShopSceneBase.Step.Board_BattleLeagueMatching;
		}
		/// <summary>
		/// When the player has joined, the ranking, player and reward data are kept so that a
		/// return visit can skip the fetch, while the matching data is cleared every time. Each UI
		/// list must be added before its controls are looked up by name, and base.Init runs last,
		/// once every control exists.
		/// </summary>
		public override void Init()
		{
			if (!BattleLeagueData.IsBattleLeagueJoin)
			{
				BattleLeagueData.BattleLeague.RankingDataDic_ThisWeek.Clear();
				BattleLeagueData.BattleLeague.RankingDataDic_LastWeek.Clear();
				BattleLeagueData.BattleLeague.PlayerDataDic.Clear();
				BattleLeagueData.BattleLeague.RewardDataList.Clear();
			}
			BattleLeagueData.BattleLeague.MatchingPlayerDataDic.Clear();
			this.baseDispPos_ = Vector3.zero;
			this.baseDispSize_ = Vector2.zero;
			this.dispRangeZ_ = -0.2f;
			this.guideNum_ = 1;
			this.isMsgRefresh_ = false;
			this.isFollowingDataRequestFinish_ = false;
			this.isRankingRewardsRequestFinish_ = false;
			this.isMatching_ = false;
			this.isBattleLeagueEnter_ = false;
			this.consList_ = new InventoryStockList(InventoryStockList.Mode.Consumable);
			solritor.Debug.Assert(this.consList_ != null);
			this.layoutBg_ = new ShopSceneBoardBg();
			solritor.Debug.Assert(this.layoutBg_ != null);
			this.layoutBg_.SetIsBackBGDisp(false);
			// All four buttons start with isDisp true, and SetupButtonDisp rewrites the flag for
			// each step.
			this.buttonNum_ = 4;
			this.btnInfoes_ = new ShopSceneBoard.BtnInfo[4];
			for (int i = 0; i < 4; i++)
			{
				this.btnInfoes_[i] = new ShopSceneBoard.BtnInfo(true, true, false);
			}
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			for (int j = 0; j < 4; j++)
			{
				// When a control is not found, btnCtrl stays null, and both SetDisp and
				// SetupButtonDisp skip null controls.
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[j].name_);
				if (btnCtrl != null)
				{
					this.btnInfoes_[j].btnCtrl = btnCtrl;
				}
			}
			UIMng.GetInstance().AddMessageList(g_buttonMsgInfoList);
			for (int k = 0; k < 4; k++)
			{
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_buttonMsgInfoList[k].name_);
				if (msgCtrl != null)
				{
					this.btnInfoes_[k].msgCtrl = msgCtrl;
				}
				// Empty text and empty msgText compare equal, so no label is drawn until
				// SetupButtonInfo gives the button its text.
				this.btnInfoes_[k].text = string.Empty;
				this.btnInfoes_[k].msgText = string.Empty;
			}
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			this.msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[0].name_);
			// Every guide and status row is placed from this pitch.
			this.msgCtrl_.SetPitch(this.g_msgPitch);
			this.msgCtrl_.SetColor(this.g_msgColor);
			// Builds one sprite info per ticket up to the maximum, named IcoBTK0, IcoBTK1 and so
			// on. With a maximum of 5, slots 0 to 4 are filled.
			for (int l = 0; l < g_ticketsIconInfoList.Length; l++)
			{
				if (l < BattleLeagueData.BattleLeague.BattleTicketsMax)
				{
					g_ticketsIconInfoList[l] = new UISpriteBuildInfo("IcoBTK" + l, Vector3.zero, Vector2.zero, "battle_ticket01", "battleleague_icon/battle_ticket.uss", string.Empty);
				}
			}
			UIMng.GetInstance().AddSpriteList(g_ticketsIconInfoList);
			// Controls are looked up only for filled slots, so ticketIconCtrl_ stays null wherever
			// the info is null.
			this.ticketIconCtrl_ = new UISpriteCtrl[g_ticketsIconInfoList.Length];
			for (int m = 0; m < g_ticketsIconInfoList.Length; m++)
			{
				if (g_ticketsIconInfoList[m] != null)
				{
					this.ticketIconCtrl_[m] = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(g_ticketsIconInfoList[m].name_);
				}
			}
			UIMng.GetInstance().AddSpriteList(g_rankIconInfoList);
			this.rankIconCtrl_ = new UISpriteCtrl[g_rankIconInfoList.Length];
			for (int n = 0; n < g_rankIconInfoList.Length; n++)
			{
				if (g_rankIconInfoList[n] != null)
				{
					this.rankIconCtrl_[n] = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(g_rankIconInfoList[n].name_);
				}
			}
			this.avatarInfoes_ = new List<ShopSceneBoard.AvatarInfo>();
			this.consScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(this.consScrollInfo_ != null);
			base.Init();
		}
		/// <summary>
		/// Forces the next guide or status redraw in ProcMain, even when the page, the time left
		/// and the canvas size are unchanged.
		/// </summary>
		public void Refresh()
		{
			this.isMsgRefresh_ = true;
		}
		/// <summary>
		/// The base termination runs first, then ProcUnload releases this class's controls and
		/// data.
		/// </summary>
		public override void Term()
		{
			base.Term();
			this.ProcUnload();
		}
		public override void SetUIEnable(bool isUIEnable)
		{
			if (this.layoutBg_ != null)
			{
				this.layoutBg_.SetUIEnable(isUIEnable);
			}
			base.SetUIEnable(isUIEnable);
		}
		/// <summary>
		/// A part is shown only when the whole scene is shown and the current step uses it: the
		/// background on the status page, the consumable list on item select, a button when it is
		/// flagged and the menu is in use, and each icon by its own step check. Avatars also wait
		/// until both equipment and accessories have loaded, so this method does not activate a
		/// half-loaded model.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			if (this.layoutBg_ != null)
			{
				this.layoutBg_.SetDisp(isDisp && this.step_ == ShopSceneBase.Step.Board_BattleLeagueStatus, isImmediately);
			}
			if (this.consList_ != null)
			{
				this.consList_.SetDisp(isDisp && this.step_ == ShopSceneBase.Step.Board_BattleLeagueItemSelect, isImmediately);
			}
			if (this.btnInfoes_ != null)
			{
				for (int i = 0; i < 4; i++)
				{
					UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.SetDisp(isDisp && this.btnInfoes_[i].isDisp && this.IsMenuUse(), isImmediately);
					}
					UIMessageCtrl msgCtrl = this.btnInfoes_[i].msgCtrl;
					if (msgCtrl != null)
					{
						msgCtrl.SetDisp(isDisp && this.btnInfoes_[i].isDisp && this.IsMenuUse(), isImmediately);
					}
				}
			}
			if (this.msgCtrl_ != null)
			{
				this.msgCtrl_.SetDisp(isDisp, isImmediately);
			}
			if (this.avatarInfoes_ != null)
			{
				foreach (ShopSceneBoard.AvatarInfo avatarInfo in this.avatarInfoes_)
				{
					if (avatarInfo != null)
					{
						avatarInfo.model.GetGameObject().SetActive(isDisp && avatarInfo.isDisp && this.IsAvatarUse() && avatarInfo.model.IsEquipmentLoaded() && avatarInfo.model.IsAccessoryLoaded());
					}
				}
			}
			if (this.ticketIconCtrl_ != null)
			{
				for (int j = 0; j < this.ticketIconCtrl_.Length; j++)
				{
					if (this.ticketIconCtrl_[j] != null)
					{
						this.ticketIconCtrl_[j].SetDisp(isDisp && this.IsTicketIconUse(), isImmediately);
					}
				}
			}
			if (this.rankIconCtrl_ != null)
			{
				for (int k = 0; k < this.rankIconCtrl_.Length; k++)
				{
					if (this.rankIconCtrl_[k] != null)
					{
						this.rankIconCtrl_[k].SetDisp(isDisp && this.IsRankIconUse(), isImmediately);
					}
				}
			}
            base.SetDisp(isDisp, isImmediately);
		}
		/// <summary>
		/// Goes straight to this week's world ranking only when the player has joined and the
		/// static ranking fetch has finished; otherwise the prepare step fetches the data first. In
		/// the direct case isBattleLeagueEnter_ is set so that SetupStep restores the bulletin
		/// board banner. The state then waits for the common asset bundle, whose load callback
		/// moves on to Load.
		/// </summary>
		protected override void ProcStart()
		{
			this.shopID_ = ShopDataHelper.GetShopID(this.townType_, this.spotType_);
			if (!BattleLeagueData.IsBattleLeagueJoin || !ShopSceneBoard.isRankingRequestFinish_)
			{
				this.ChangeStep(ShopSceneBase.Step.Board_WeeklyRankingPrepare);
			}
			else
			{
				this.isBattleLeagueEnter_ = true;
				this.ChangeStep(ShopSceneBase.Step.Board_WeeklyWorldRanking);
			}
			FadeMng.GetInstance().SetFadeRatio(-1f);
			this.ChangeState(ShopSceneBase.State.WaitLoad);
			DataLoader.LoadAssetBundleIntoMemory("town_Common", delegate
			{
				this.ChangeState(ShopSceneBase.State.Load);
			});
		}
		/// <summary>
		/// SetupStep runs with the step that ProcStart chose, so that step's banner and list are
		/// configured before the Enter state begins.
		/// </summary>
		protected override void ProcLoad()
		{
			this.ProcLoadCreate();
			this.scrollInfo_.Clear();
			this.banner_.IsSubBarDisp = false;
			this.SetupStep(this.step_);
			TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			townSeqObj.PlayBGM(true);
			this.ChangeState(ShopSceneBase.State.Enter);
		}
        /// <summary>
        /// Refreshes the ticket count and the time left, recomputes the base display area, and then
        /// advances the current step's sub-step. base.ProcMain runs at the end unless a branch
        /// returns early.
        /// </summary>
        protected override void ProcMain()
        {
		TimeSpan timeLeft;
			BattleLeagueData.UpdateBattleTickets(out timeLeft);
			this.baseDispPos_ = this.GetSuitableDispPos();
			this.baseDispSize_ = this.GetSuitableDispSize();
			// Half the gap between the pitch and 32, so (40 − 32) × 0.5 = 4. This offset is added
			// to the y of every guide and status row.
			float lineOfsY = (this.g_msgPitch.y - 32f) * 0.5f;
			int subStep=this.subStep_;

			switch (this.step_)
			{
			case ShopSceneBase.Step.Board_WeeklyRankingPrepare:
				switch (subStep)
				{
				// Sub-steps: 0 opens the network dialog, 1 sends three requests, 2 waits until all
				// three have ended, 3 requests avatars, and 10 moves on to the world ranking.
				case 0:
                    NetServiceLocator.GetService().StartNetDialog();
					this.ChangeSubStep(1);
					break;
				case 1:
				{
					BattleLeagueData battleLeague = BattleLeagueData.BattleLeague;
					// Without league data the sub-step stays at 1, and this call returns before
					// base.ProcMain, so the step is retried on the next call.
					if (battleLeague == null)
					{
						return;
					}
					// A new list on every fetch, so the avatar requests use only the IDs from this
					// fetch.
					this.ids_ = new List<string>();
					NetRequest rankingRequest = NetRequestFactory.BuildGetBattleLeagueRankingRequest(100, false);
					rankingRequest.Callback += delegate(IDictionary<string, object> response)
					{
						if (response.ContainsKey("battleLeagueRanking") && response["battleLeagueRanking"] != null)
						{
							IDictionary rankingDic = response["battleLeagueRanking"] as IDictionary;
							foreach (string playerID in rankingDic.Keys)
							{
								// Only IDs not already in this week's table are added. Each new ID
								// gets an empty PlayerData that the avatar callback fills in
								// later.
								if (!battleLeague.RankingDataDic_ThisWeek.ContainsKey(playerID))
								{
									IDictionary rankingEntry = rankingDic[playerID] as IDictionary;
									IDictionary battlePoints = rankingEntry["battlePoints"] as IDictionary;
									BattleLeagueData.AddRangkingData(playerID, rankingEntry["name"].ToString(), (PlayerJob)Enum.Parse(typeof(PlayerJob), rankingEntry["job"].ToString()), int.Parse(rankingEntry["level"].ToString()), int.Parse(battlePoints["ThisWeek"].ToString()), int.Parse(battlePoints["LastWeek"].ToString()), int.Parse(battlePoints["Total"].ToString()));
									PlayerData playerData = new PlayerData();
									BattleLeagueData.AddPlayerData(playerID, playerData);
									this.ids_.Add(playerID);
								}
							}
						}
						// Last week's table is filled only while it is empty, so an existing table
						// is not replaced. Its IDs join ids_ without duplicates, and they get a
						// PlayerData only if they have none.
						if (BattleLeagueData.BattleLeague.RankingDataDic_LastWeek.Count == 0 && response.ContainsKey("battleLeagueLastWeekRanking") && response["battleLeagueLastWeekRanking"] != null)
						{
							IDictionary lastWeekRankingDic = response["battleLeagueLastWeekRanking"] as IDictionary;
							foreach (string lastWeekPlayerID in lastWeekRankingDic.Keys)
							{
								if (!battleLeague.RankingDataDic_LastWeek.ContainsKey(lastWeekPlayerID))
								{
									IDictionary lastWeekEntry = lastWeekRankingDic[lastWeekPlayerID] as IDictionary;
									IDictionary lastWeekBattlePoints = lastWeekEntry["battlePoints"] as IDictionary;
									BattleLeagueData.AddRangkingData_LastWeek(lastWeekPlayerID, lastWeekEntry["name"].ToString(), (PlayerJob)Enum.Parse(typeof(PlayerJob), lastWeekEntry["job"].ToString()), int.Parse(lastWeekEntry["level"].ToString()), int.Parse(lastWeekBattlePoints["ThisWeek"].ToString()), int.Parse(lastWeekBattlePoints["LastWeek"].ToString()), int.Parse(lastWeekBattlePoints["Total"].ToString()));
									PlayerData lastWeekPlayerData = new PlayerData();
									if (!battleLeague.PlayerDataDic.ContainsKey(lastWeekPlayerID))
									{
										BattleLeagueData.AddPlayerData(lastWeekPlayerID, lastWeekPlayerData);
									}
									if (!this.ids_.Contains(lastWeekPlayerID))
									{
										this.ids_.Add(lastWeekPlayerID);
									}
								}
							}
						}
						ShopSceneBoard.isRankingRequestFinish_ = true;
					};
					rankingRequest.ErrorCallback += delegate(IDictionary<string, object> response)
					{
						ShopSceneBoard.isRankingRequestFinish_ = true;
					};
					NetServiceLocator.GetService().SendRequest(rankingRequest);
					// The following list is taken from memory when it is not empty, otherwise from
					// a valid cache, and only otherwise from the server, whose answer is also
					// stored as the new cache. Entries already in MyFollowingData are kept.
					if (FollowData.Follow.MyFollowingData.Count == 0)
					{
						if (FollowData.Follow.ValidFollowingCacheDataExists(GameSave.PlayerID))
						{
							IDictionary<string, object> playerFollowingCacheData = FollowData.Follow.GetPlayerFollowingCacheData(GameSave.PlayerID);
							if (playerFollowingCacheData != null)
							{
								foreach (KeyValuePair<string, object> cacheEntry in playerFollowingCacheData)
								{
									if (!FollowData.Follow.MyFollowingData.ContainsKey(cacheEntry.Key))
									{
										FollowData.Follow.MyFollowingData.Add(cacheEntry.Key, cacheEntry.Value);
									}
								}
							}
							this.isFollowingDataRequestFinish_ = true;
						}
						else
						{
							NetRequest followingRequest = NetRequestFactory.BuildGetFollowingListRequest(GameSave.PlayerID, false);
							followingRequest.Callback += delegate(IDictionary<string, object> response)
							{
								if (response.ContainsKey("following") && response["following"] != null)
								{
									IDictionary<string, object> followingDic = response["following"] as IDictionary<string, object>;
									if (followingDic != null)
									{
										foreach (KeyValuePair<string, object> followingEntry in followingDic)
										{
											if (!FollowData.Follow.MyFollowingData.ContainsKey(followingEntry.Key))
											{
												FollowData.Follow.MyFollowingData.Add(followingEntry.Key, followingEntry.Value);
											}
										}
										FollowData.Follow.SetupPlayerFollowingCacheData(GameSave.PlayerID, followingDic);
									}
								}
								this.isFollowingDataRequestFinish_ = true;
							};
							followingRequest.ErrorCallback += delegate(IDictionary<string, object> response)
							{
								this.isFollowingDataRequestFinish_ = true;
							};
							NetServiceLocator.GetService().SendRequest(followingRequest);
						}
					}
					else
					{
						this.isFollowingDataRequestFinish_ = true;
					}
					NetRequest rewardsRequest = NetRequestFactory.BuildGetRankingRewardsRequest();
					rewardsRequest.Callback += delegate(IDictionary<string, object> response)
					{
						if (response.ContainsKey("rankingRewards") && response["rankingRewards"] != null)
						{
							IList rewardList = response["rankingRewards"] as IList;
							// Each reward row becomes one entry, chosen in this order: a non-empty
							// item ID, else a positive gold amount, else a positive chest key
							// count, else the battle coin amount. For example, a row with 500 gold
							// and no item ID is stored as the gold item with quantity 500 at that
							// row's rank.
							foreach (IDictionary reward in rewardList)
							{
								if (!string.IsNullOrEmpty(reward["itemID"].ToString()))
								{
									BattleLeagueData.AddRewardData(reward["itemID"].ToString(), int.Parse(reward["itemQuantity"].ToString()), int.Parse(reward["rank"].ToString()));
								}
								else if (int.Parse(reward["gold"].ToString()) > 0)
								{
									BattleLeagueData.AddRewardData(GameConst.GOLD_ITEM_ID, int.Parse(reward["gold"].ToString()), int.Parse(reward["rank"].ToString()));
								}
								else if (int.Parse(reward["chestKey"].ToString()) > 0)
								{
									BattleLeagueData.AddRewardData(GameConst.KEY_ITEM_ID, int.Parse(reward["chestKey"].ToString()), int.Parse(reward["rank"].ToString()));
								}
								else
								{
									BattleLeagueData.AddRewardData(GameConst.BATTLE_COIN_ITEM_ID, int.Parse(reward["battleCoin"].ToString()), int.Parse(reward["rank"].ToString()));
								}
							}
						}
						this.isRankingRewardsRequestFinish_ = true;
					};
					rewardsRequest.ErrorCallback += delegate(IDictionary<string, object> response)
					{
						this.isRankingRewardsRequestFinish_ = true;
					};
					NetServiceLocator.GetService().SendRequest(rewardsRequest);
					// Moves to the waiting sub-step right after sending, because the three
					// callbacks may finish in any order.
					this.ChangeSubStep(2);
					break;
				}
				case 2:
					// The error callbacks set the same flags, so a failed request also ends the
					// wait.
					if (ShopSceneBoard.isRankingRequestFinish_ && this.isFollowingDataRequestFinish_ && this.isRankingRewardsRequestFinish_)
					{
						NetServiceLocator.GetService().EndNetDialog();
						this.ChangeSubStep(3);
					}
					break;
				case 3:
				{
					List<string> batchIDs = new List<string>();
					// Ids are sent in batches of 10. For example, 23 ids produce three requests of
					// 10, 10 and 3. batchIDs is reused, so BuildGetAvatarsRequest must take what it
					// needs before the next Clear.
					for (int i = 0; i < this.ids_.Count<string>(); i += 10)
					{
						batchIDs.Clear();
						for (int j = 0; j < 10; j++)
						{
							if (i + j >= this.ids_.Count<string>())
							{
								break;
							}
							batchIDs.Add(this.ids_[i + j]);
						}
						NetRequest avatarsRequest = NetRequestFactory.BuildGetAvatarsRequest(batchIDs, true);
						avatarsRequest.Callback += delegate(IDictionary<string, object> response)
						{
							IDictionary avatarDic = response["avatars"] as IDictionary;
							IDictionary accessoryDic = null;
							if (response.ContainsKey("accessories") && response["accessories"] != null)
							{
								accessoryDic = (response["accessories"] as IDictionary);
							}
							foreach (string playerID in avatarDic.Keys)
							{
								if (BattleLeagueData.BattleLeague.PlayerDataDic.ContainsKey(playerID))
								{
									PlayerData rankedPlayer = BattleLeagueData.BattleLeague.PlayerDataDic[playerID];
									if (rankedPlayer != null)
									{
										PlayerDataHelper.ParseFace(rankedPlayer.FaceData, avatarDic[playerID] as IDictionary);
										rankedPlayer.FaceDataReceived = true;
									}
									if (accessoryDic != null)
									{
										IDictionary<string, object> playerAccessories = accessoryDic[playerID] as IDictionary<string, object>;
										if (playerAccessories != null)
										foreach (KeyValuePair<string, object> accessory in playerAccessories)
										{
											rankedPlayer.SetAccessory((PlayerAccessorySlot)Enum.Parse(typeof(PlayerAccessorySlot), accessory.Key.ToString()), accessory.Value.ToString());
										}
									}
								}
							}
						};
						NetServiceLocator.GetService().SendRequest(avatarsRequest);
					}
					this.ChangeSubStep(10);
					break;
				}
				// SetupStep ends the prepare step. Inside it, step_ still reads as the prepare
				// step, because ChangeStep runs at its end.
				case 10:
					this.SetupStep(ShopSceneBase.Step.Board_WeeklyWorldRanking);
					break;
				}
                break;
			case ShopSceneBase.Step.Board_WeeklyWorldRanking:
			case ShopSceneBase.Step.Board_WeeklyFollowRanking:
			case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
			case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
				// Sub-step 0 only moves to 1. In sub-step 1, a press on an entry's icon button
				// opens that player's snapshot.
				switch (subStep)
				{
				case 0:
					this.ChangeSubStep(1);
					break;
				case 1:
					if (this.stockList_.IsIconButtonDecide())
					{
						this.stockList_.ResetIconButtonDecide();
						this.SetupAndChangeStepToSnapshot();
					}
					break;
				}
                break;
			case ShopSceneBase.Step.Board_RewardsList:
				if (this.stockList_.IsIconButtonDecide())
				{
					// The decide flag is reset before leaving the page, so a tap is handled only
					// once.
					this.stockList_.ResetIconButtonDecide();
					this.SetupAndChangeStepToItemDetail(string.Empty, true, false);
				}
                break;
			case ShopSceneBase.Step.Board_BattleLeagueGuide:
			{
				// Scales a design that is 640 units high to the available area. A 960-high area
				// gives a scale of 1.5, and the text canvas becomes the message size divided by
				// 1.5.
				float guideScale = this.baseDispSize_.y / GUIDE_MSG_RES_SIZE_Y;
				Vector3 pos = new Vector3(this.baseDispPos_.x + this.baseDispSize_.x * MSG_DISP_OFS_RATIO_X, this.baseDispPos_.y, this.baseDispPos_.z + this.dispRangeZ_ * 0.7f);
				Vector3 scale = new Vector3(guideScale, guideScale, 1f);
				Vector2 msgSize = this.GetMessageSuitableDispSize();
				Vector2 canvasSize = msgSize / guideScale;
				// Skips the redraw when the canvas size and the page are unchanged and no refresh
				// was requested, so the font is rebuilt only after a change.
				if (!(canvasSize != this.msgCanvasSize_) && this.msgGuideNum_ == this.guideNum_ && !this.isMsgRefresh_)
				{
					break;
				}
				StringBuilder strBld = new StringBuilder();
				solritor.Font font = this.msgCtrl_.GetMessage().GetFont();
				font.ClearDraw();
				font.SetScale(Vector3.one);
				// Looks up the page text by its number. The string is shrunk to fit 85% of the
				// canvas width and 80% of its height, then drawn centred by starting half its
				// width left of 0, with its first line at the canvas edge plus half a pitch plus
				// lineOfsY.
				strBld.Append(TextMng.GetTextObj("MES_Board_Battle_League_Guide_" + this.guideNum_).GetDispText(0));
				if (strBld.Length > 0)
				{
					string text = strBld.ToString();
					Vector2 stringDrawSize = font.GetStringDrawSize(text);
					text = TimelineDataHelper.GetSizeReducedString(text, stringDrawSize, new Vector2(canvasSize.x * 0.85f, canvasSize.y * 0.8f));
					stringDrawSize = font.GetStringDrawSize(text);
					font.DrawString(text, new Vector2(-stringDrawSize.x * 0.5f, canvasSize.y * -0.5f + this.g_msgPitch.y * 0.5f + lineOfsY), true);
				}
				this.msgCtrl_.SetPos(pos);
				this.msgCtrl_.SetScale(scale);
				// The cache keys are stored only after drawing, so the check above matches the
				// text that is on screen.
				this.msgCanvasSize_ = canvasSize;
				this.msgGuideNum_ = this.guideNum_;
				this.isMsgRefresh_ = false;
				break;
			}
			case ShopSceneBase.Step.Board_BattleLeagueStatus:
			{
				// Follows the same pattern as the guide, with a 768-unit design height.
				float statusScale = this.baseDispSize_.y / STATUS_MSG_RES_SIZE_Y;
				Vector3 msgPos = new Vector3(this.baseDispPos_.x + this.baseDispSize_.x * MSG_DISP_OFS_RATIO_X, this.baseDispPos_.y, this.baseDispPos_.z + this.dispRangeZ_ * 0.7f);
				Vector3 msgScale = new Vector3(statusScale, statusScale, 1f);
				Vector2 msgSize = this.GetMessageSuitableDispSize();
				Vector2 canvasSize = msgSize / statusScale;
				// Here a change in the hours or minutes left also triggers a redraw, so the
				// countdown text changes with minute granularity.
				if (!(canvasSize != this.msgCanvasSize_) && this.msgTimeLeft_.Hours == timeLeft.Hours && this.msgTimeLeft_.Minutes == timeLeft.Minutes && !this.isMsgRefresh_)
				{
					break;
				}
				solritor.Font font = this.msgCtrl_.GetMessage().GetFont();
				font.ClearDraw();
				font.SetScale(Vector3.one);
				StringBuilder strBld = new StringBuilder();
				PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
				// The rank's enum value plus one is shown as the position out of 10, so a value of
				// 2 reads (3/10).
				int rankNo = (int)(myPlayer.GetRank() + 1);
				strBld.Length = 0;
				// Each label and value is wrapped in a size tag, measured, shrunk to a share of
				// the canvas width, measured again and drawn. The second measurement gives the
				// width used to align the next piece.
				strBld.Append("<size=" + 100 + ">");
				strBld.Append(TextMng.GetTextObj("MES_Snapshot_RankingDetailRank").GetDispText(0) + "：");
				strBld.Append("</size>");
				string rankText = strBld.ToString();
				Vector2 rankDrawSize = font.GetStringDrawSize(rankText);
				rankText = TimelineDataHelper.GetSizeReducedString(rankText, rankDrawSize.x, canvasSize.x * 0.2f);
				rankDrawSize = font.GetStringDrawSize(rankText);
				// Each row's y is -canvas.y/2 + pitch × k + lineOfsY, with k = 0.9 for rank, 2.3
				// for rounds, 3.6 for points and 5.7 for tickets. With a pitch of 40 this puts the
				// rows 36, 92, 144 and 228 units past the edge, plus 4 each.
				Vector2 rankLabelPos = new Vector2(canvasSize.x * -0.2f, canvasSize.y * -0.5f + this.g_msgPitch.y * 0.9f + lineOfsY);
				font.DrawString(rankText, rankLabelPos, true);
				strBld.Length = 0;
				strBld.Append("<size=" + 100 + ">");
				strBld.Append(TextMng.GetTextObj("MES_Rank_" + myPlayer.GetRank().ToString()).GetDispText(0));
				strBld.Append("</size>");
				rankText = strBld.ToString();
				rankDrawSize = font.GetStringDrawSize(rankText);
				rankText = TimelineDataHelper.GetSizeReducedString(rankText, rankDrawSize.x, canvasSize.x * 0.3f);
				rankDrawSize = font.GetStringDrawSize(rankText);
				// Right-aligns the rank name: it starts at 0.375 of the canvas width minus 1.1
				// times its own width. The (n/10) count is then drawn where the name ends.
				Vector2 rankNamePos = new Vector2((canvasSize.x * 0.375f) + rankDrawSize.x * -1.1f, canvasSize.y * -0.5f + this.g_msgPitch.y * 0.9f + lineOfsY);
				font.DrawString(rankText, rankNamePos, true);
				Vector2 rankNameEnd = new Vector2(rankNamePos.x + rankDrawSize.x, rankNamePos.y);
				strBld.Length = 0;
				strBld.Append("<size=" + 50 + ">");
				strBld.Append(string.Concat(new object[]
				{
					"(",
					rankNo,
					"/",
					10,
					")"
				}));
				strBld.Append("</size>");
				rankText = strBld.ToString();
				rankDrawSize = font.GetStringDrawSize(rankText);
				rankText = TimelineDataHelper.GetSizeReducedString(rankText, rankDrawSize.x, canvasSize.x * 0.1f);
				rankDrawSize = font.GetStringDrawSize(rankText);
				Vector2 rankNoPos = new Vector2(rankNameEnd.x, canvasSize.y * -0.5f + this.g_msgPitch.y * 1f + lineOfsY);
				font.DrawString(rankText, rankNoPos, true);
				strBld.Length = 0;
				strBld.Append("<size=" + 100 + ">");
				strBld.Append(TextMng.GetTextObj("MES_Board_Battle_League_Status_BattleRound").GetDispText(0) + "：");
				strBld.Append("</size>");
				string roundText = strBld.ToString();
				Vector2 roundDrawSize = font.GetStringDrawSize(roundText);
				roundText = TimelineDataHelper.GetSizeReducedString(roundText, roundDrawSize.x, canvasSize.x * 0.3f);
				roundDrawSize = font.GetStringDrawSize(roundText);
				Vector2 roundLabelPos = new Vector2(canvasSize.x * -0.2f, canvasSize.y * -0.5f + this.g_msgPitch.y * 2.3f + lineOfsY);
				font.DrawString(roundText, roundLabelPos, true);
				strBld.Length = 0;
				strBld.Append("<size=" + 100 + ">");
				// The number of rounds comes from MatchingCountTable, keyed by the rank's enum
				// name. A rank missing from the table shows a question mark.
				if (BattleLeagueData.BattleLeague.MatchingCountTable.ContainsKey(myPlayer.GetRank().ToString()))
				{
					strBld.Append(BattleLeagueData.BattleLeague.MatchingCountTable[myPlayer.GetRank().ToString()]);
				}
				else
				{
					strBld.Append("?");
				}
				strBld.Append(TextMng.GetTextObj("MES_Board_Battle_League_Status_BattleRoundUnit").GetDispText(0));
				strBld.Append("</size>");
				roundText = strBld.ToString();
				roundDrawSize = font.GetStringDrawSize(roundText);
				roundText = TimelineDataHelper.GetSizeReducedString(roundText, roundDrawSize.x, canvasSize.x * 0.3f);
				roundDrawSize = font.GetStringDrawSize(roundText);
				Vector2 roundNumPos = new Vector2(canvasSize.x * 0.4f + roundDrawSize.x * -0.85f, canvasSize.y * -0.5f + this.g_msgPitch.y * 2.3f + lineOfsY);
				font.DrawString(roundText, roundNumPos, true);
				strBld.Length = 0;
				strBld.Append("<size=" + 100 + ">");
				strBld.Append(TextMng.GetTextObj("MES_Snapshot_RankingDetailThisWeekBattlePoint").GetDispText(0) + "：");
				strBld.Append("</size>");
				string bpText = strBld.ToString();
				Vector2 bpDrawSize = font.GetStringDrawSize(bpText);
				bpText = TimelineDataHelper.GetSizeReducedString(bpText, bpDrawSize.x, canvasSize.x * 0.325f);
				bpDrawSize = font.GetStringDrawSize(bpText);
				Vector2 bpLabelPos = new Vector2(canvasSize.x * -0.2f, canvasSize.y * -0.5f + this.g_msgPitch.y * 3.6f + lineOfsY);
				font.DrawString(bpText, bpLabelPos, true);
				strBld.Length = 0;
				strBld.Append("<size=" + 100 + ">");
				strBld.Append(PlayerMng.GetInstance().MyPlayer.GetBattlePoint(BattleLeagueData.BPKind.ThisWeek));
				strBld.Append("</size>");
				bpText = strBld.ToString();
				bpDrawSize = font.GetStringDrawSize(bpText);
				bpText = TimelineDataHelper.GetSizeReducedString(bpText, bpDrawSize.x, canvasSize.x * 0.2f);
				bpDrawSize = font.GetStringDrawSize(bpText);
				Vector2 bpValuePos = new Vector2((canvasSize.x * 0.4f) + bpDrawSize.x * -0.85f, canvasSize.y * -0.5f + this.g_msgPitch.y * 3.6f + lineOfsY);
				font.DrawString(bpText, bpValuePos, true);
				Vector2 bpValueEnd = new Vector2(bpValuePos.x + bpDrawSize.x, bpValuePos.y);
				strBld.Length = 0;
				strBld.Append("<size=" + 60 + ">");
				strBld.Append("BP");
				strBld.Append("</size>");
				if (strBld.Length > 0)
				{
					bpText = strBld.ToString();
					bpDrawSize = font.GetStringDrawSize(bpText);
					bpText = TimelineDataHelper.GetSizeReducedString(bpText, bpDrawSize.x, canvasSize.x * 0.05f);
					Vector2 bpUnitPos = new Vector2(bpValueEnd.x, canvasSize.y * -0.5f + this.g_msgPitch.y * 3.7f + lineOfsY);
					font.DrawString(bpText, bpUnitPos, true);
				}
				// This is converted from canvas units back to screen units by statusScale. The rank icon
				// is placed from this value, and it stays hidden while rankPos_ is zero.
				this.rankPos_ = new Vector2(canvasSize.x * -0.35f * statusScale, this.baseDispPos_.y + -(canvasSize.y * -0.5f + this.g_msgPitch.y * 2.35f + lineOfsY + 16f) * statusScale);
				strBld.Length = 0;
				strBld.Append("<size=" + 100 + ">");
				strBld.Append(TextMng.GetTextObj("MES_Board_Battle_League_Status_Ticket").GetDispText(0) + "：");
				strBld.Append(BattleLeagueData.BattleLeague.BattleTicketsNum + "／" + BattleLeagueData.BattleLeague.BattleTicketsMax);
				strBld.Append("</size>");
				string ticketText = strBld.ToString();
				Vector2 ticketDrawSize = font.GetStringDrawSize(ticketText);
				ticketText = TimelineDataHelper.GetSizeReducedString(ticketText, ticketDrawSize.x, canvasSize.x * 0.4f);
				ticketDrawSize = font.GetStringDrawSize(ticketText);
				Vector2 ticketLabelPos = new Vector2(canvasSize.x * -0.43f, canvasSize.y * -0.5f + this.g_msgPitch.y * 5.7f + lineOfsY);
				font.DrawString(ticketText, ticketLabelPos, true);
				// Position of the ticket row, at 7.5 pitches and scaled back to screen units in
				// the same way as rankPos_. Its x is 0, so the row is centred.
				this.ticketPos_ = new Vector2(0f, this.baseDispPos_.y + -(canvasSize.y * -0.5f + this.g_msgPitch.y * 7.5f + lineOfsY + 16f) * statusScale);
				strBld.Length = 0;
				// The countdown is shown only while tickets are below the maximum. It uses the
				// hours-and-minutes text when both are non-zero, the hours text for 1 h 0 min, or
				// the minutes text; at 0 h 0 min only the size tags remain.
				if (BattleLeagueData.BattleLeague.BattleTicketsNum < BattleLeagueData.BattleLeague.BattleTicketsMax)
				{
					TextTagParser textTagParser = new TextTagParser();
					strBld.Append("<size=" + 100 + ">");
					strBld.Append(string.Empty);
					if (timeLeft.Hours > 0 && timeLeft.Minutes > 0)
					{
						TextObj hoursMinutesText = TextMng.GetTextObj("MES_Board_Battle_League_HoursMinutesLeft");
						textTagParser.SetPresetText(0, timeLeft.Hours.ToString());
						textTagParser.SetPresetText(1, timeLeft.Minutes.ToString());
						strBld.Append(textTagParser.ParseText(hoursMinutesText.GetDispText(0)));
					}
					else if (timeLeft.Hours > 0)
					{
						TextObj hoursText = TextMng.GetTextObj("MES_Board_Battle_League_HoursLeft");
						textTagParser.SetPresetText(0, timeLeft.Hours.ToString());
						strBld.Append(textTagParser.ParseText(hoursText.GetDispText(0)));
					}
					else if (timeLeft.Minutes > 0)
					{
						TextObj minutesText = TextMng.GetTextObj("MES_Board_Battle_League_MinutesLeft");
						textTagParser.SetPresetText(0, timeLeft.Minutes.ToString());
						strBld.Append(textTagParser.ParseText(minutesText.GetDispText(0)));
					}
					strBld.Append("</size>");
				}
				ticketText = strBld.ToString();
				ticketDrawSize = font.GetStringDrawSize(ticketText);
				ticketText = TimelineDataHelper.GetSizeReducedString(ticketText, ticketDrawSize.x, canvasSize.x * 0.4f);
				ticketDrawSize = font.GetStringDrawSize(ticketText);
				Vector2 ticketTimePos = new Vector2((canvasSize.x * 0.4f) + ticketDrawSize.x * -0.85f, canvasSize.y * -0.5f + this.g_msgPitch.y * 5.7f + lineOfsY);
				font.DrawString(ticketText, ticketTimePos, true);
				// This runs only on calls that redraw. Once the dialog has ended, it clears the
				// stock list's decisions and resets the sub-step to 0.
				if (this.dlgWin_.IsDialogEnd())
				{
					this.stockList_.ResetAllDecide();
					this.ChangeSubStep(0);
				}
				this.msgCtrl_.SetPos(msgPos);
				this.msgCtrl_.SetScale(msgScale);
				this.msgCanvasSize_ = canvasSize;
				this.msgTimeLeft_ = timeLeft;
				this.isMsgRefresh_ = false;
				break;
			}
			case ShopSceneBase.Step.Board_BattleLeagueItemList:
				// Sub-steps: 0 asks once per status visit whether to use items, 1 waits for that
				// answer, 2 waits for a slot tap or an icon tap, and 3 waits for the final
				// confirmation opened by the START button.
				switch (subStep)
				{
				case 0:
					if (!this.isUseItemConfirmed_)
					{
						this.isUseItemConfirmed_ = true;
						this.StartItemConfirmDialog(true);
						this.ChangeSubStep(1);
					}
					else
					{
						this.ChangeSubStep(2);
					}
					break;
				case 1:
					if (this.dlgWin_.IsDialogEnd())
					{
						if (this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							this.isUseItem_ = true;
							this.stockList_.ResetAllDecide();
							this.ChangeSubStep(2);
						}
						else
						{
							// Declining skips item selection and goes straight to matching with
							// isUseItem_ set to false.
							this.isUseItem_ = false;
							this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueMatching);
						}
					}
					break;
				case 2:
					if (this.stockList_.IsDecide())
					{
						this.stockList_.ResetDecide();
						SoundManager.Play("KET01", null, 0f);
						if (this.consList_ != null)
						{
							this.consList_.SetupList();
						}
						// The tapped slot index is kept, so the consumable chosen on the select
						// page replaces that slot.
						this.consSelectIndex_ = this.stockList_.GetResultItemIndex();
						this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueItemSelect);
					}
					else if (this.stockList_.IsIconButtonDecide())
					{
						this.stockList_.ResetIconButtonDecide();
						this.SetupAndChangeStepToItemDetail(string.Empty, false, false);
					}
					break;
				case 3:
					if (this.dlgWin_.IsDialogEnd())
					{
						if (this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							this.stockList_.ResetAllDecide();
							this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueMatching);
						}
						else
						{
							this.ChangeSubStep(2);
						}
					}
					break;
				}
                break;
			case ShopSceneBase.Step.Board_BattleLeagueItemSelect:
				break;
			case ShopSceneBase.Step.Board_BattleLeagueMatching:
				// Each request callback advances the sub-step, and 9 idles while a request is
				// pending. Step 1 saves the party, plus the chosen consumables when items are
				// used; 2 saves initial progress from floor 1; 3 asks for a match; 4 saves
				// progress again and starts a fade; 10 waits for the fade and starts the battle.
				switch (subStep)
				{
				case 0:
					this.isMatching_ = true;
                    NetServiceLocator.GetService().StartNetDialog();
					this.ChangeSubStep(1);
					break;
				case 1:
				{
					NetRequest partyRequest = NetRequestFactory.BuildSetPartyRequest(PlayerDataHelper.MakePartySnapshots());
					partyRequest.Callback += delegate(IDictionary<string, object> partyResponse)
					{
						PlayerDataHelper.SetupAndSetupReplicaParty();
						if (this.isUseItem_)
						{
							// Empty slot entries are dropped before the selection is sent.
							List<string> selectedItemIDs = new List<string>();
							solritor.Debug.Assert(selectedItemIDs != null);
							int count = InventoryData.Inventory.SelectedConsumableItemList.Count;
							for (int k = 0; k < count; k++)
							{
								string itemID = InventoryData.Inventory.SelectedConsumableItemList[k];
								if (!string.IsNullOrEmpty(itemID))
								{
									selectedItemIDs.Add(itemID);
								}
							}
							NetRequest consumablesRequest = NetRequestFactory.BuildSetSelectedConsumablesRequest(GameSave.PlayerID, selectedItemIDs);
							consumablesRequest.Callback += delegate(IDictionary<string, object> consumablesResponse)
							{
								this.ChangeSubStep(2);
							};
							NetServiceLocator.GetService().SendRequest(consumablesRequest);
						}
						else
						{
							this.ChangeSubStep(2);
						}
					};
                    NetServiceLocator.GetService().SendRequest(partyRequest);
					this.ChangeSubStep(9);
					break;
				}
				case 2:
                    // Copies the first two selected consumables, padded with empty strings, so a
                    // selection of one item becomes [item, ""].
                    this.saveConsumables_ = new List<object>();
					List<string> selectedConsumableItemList = InventoryData.Inventory.SelectedConsumableItemList;
					for (int k = 0; k < 2; k++)
					{
						if (k < selectedConsumableItemList.Count)
						{
							this.saveConsumables_.Add(selectedConsumableItemList[k]);
						}
						else
						{
							this.saveConsumables_.Add(string.Empty);
						}
					}
					// When items are not used, the selection is emptied before progress is saved
					// and the match is requested. The callback of sub-step 3 restores it from
					// saveConsumables_.
					if (!this.isUseItem_)
					{
						InventoryData.SetupSelectedConsumables(new List<object>());
					}
					DungeonMng.GetInstance().SetTargetFloor(1);
					PlayerDataHelper.SaveInitialDungeonProgress();
					NetRequest initialProgressRequest = NetRequestFactory.BuildSaveBattleLeagueProgressRequest(true);
					initialProgressRequest.Callback += delegate(IDictionary<string, object> response)
					{
						this.ChangeSubStep(3);
					};
                    NetServiceLocator.GetService().SendRequest(initialProgressRequest);
					this.ChangeSubStep(9);
					break;
				case 3:
				{
					// Sends isUseItem_ together with the current selection, which is empty when
					// items are not used.
					NetRequest matchingRequest = NetRequestFactory.BuildMatchingForBattleLeagueRequest(this.isUseItem_, InventoryData.Inventory.SelectedConsumableItemList);
					matchingRequest.Block = true;
					matchingRequest.Callback += delegate(IDictionary<string, object> response)
					{
						if (response.ContainsKey("participateBattleLeague") && response["participateBattleLeague"] != null)
						{
							PlayerMng.GetInstance().MyPlayer.SetParticipateBattleLeague(int.Parse(response["participateBattleLeague"].ToString()));
						}
						DungeonMng.GetInstance().SetupBattleData(response["dungeon"] as IDictionary);
						string key = string.Empty;
						// The event key is optional. Without it, the timeline key is set to an
						// empty string.
						if (response.ContainsKey("event") && response["event"] != null)
						{
							IDictionary eventDic = response["event"] as IDictionary;
							if (eventDic != null)
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(eventDic, false);
								if (eventDic.Contains("key") && eventDic["key"] != null)
								{
									key = eventDic["key"].ToString();
								}
							}
						}
						DungeonMng.GetInstance().SetTimelineKey(key);
						BattleQuantityData.ClearQuantityRecordAll();
						BattleAcquisitionData.ClearAcquisitionAll();
						PlayerDataHelper.SaveInitialDungeonProgress();
						TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
						if (!this.isUseItem_)
						{
							InventoryData.SetupSelectedConsumables(this.saveConsumables_);
							this.saveConsumables_.Clear();
						}
						this.ChangeSubStep(4);
					};
					// Only a no-matching-party error acknowledged with Decide clears isMatching_
					// and returns to the status page. Any other error leaves the sub-step at 9.
					matchingRequest.ErrorResultCallback += delegate(IDictionary<string, object> response, DialogWindow.DlgResult result)
					{
						if (response.ContainsKey("error") && response["error"] != null && response["error"].Equals(NetErrorMessage.NotMatchingParty) && result == DialogWindow.DlgResult.Decide)
						{
							this.isMatching_ = false;
							this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueStatus);
						}
					};
                    NetServiceLocator.GetService().SendRequest(matchingRequest);
					this.ChangeSubStep(9);
					break;
				}
				case 4:
				{
					// On error only the network dialog is closed, and the sub-step stays at 9.
					NetRequest battleProgressRequest = NetRequestFactory.BuildSaveBattleLeagueProgressRequest(false);
					battleProgressRequest.Callback += delegate(IDictionary<string, object> response)
					{
						NetServiceLocator.GetService().EndNetDialog();
						FadeMng.GetInstance().StartFade(-1f, 16);
						this.ChangeSubStep(10);
					};
					battleProgressRequest.ErrorCallback += delegate(IDictionary<string, object> response)
					{
						NetServiceLocator.GetService().EndNetDialog();
					};
                    NetServiceLocator.GetService().SendRequest(battleProgressRequest);
					this.ChangeSubStep(9);
					break;
				}
				case 9:
					break;
				case 10:
				{
					// Returns while the fade is running, which skips base.ProcMain for that call.
					// Once the fade ends, the player is marked as joined before the battle starts,
					// so Init and ProcUnload keep the league data for the return visit.
					if (FadeMng.GetInstance().IsFading())
					{
						return;
					}
					BattleLeagueData.IsBattleLeagueJoin = true;
					TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					townSeqObj.PlayBGM(false);
					townSeqObj.ChangeToBattle(DungeonMng.GetInstance().GetDungeonID(), townSeqObj.GetTownScene().GetTownID());
					break;
				}
				}
                break;
			}
			base.ProcMain();
		}
		/// <summary>
		/// Unless the player has joined, clears this week's rankings, the players, the rewards and
		/// the static fetch flag, so an unjoined return fetches again; last week's table is not
		/// cleared here. It then deletes every UI list that Init added, destroys the avatars and
		/// releases the objects this class owns.
		/// </summary>
		protected override void ProcUnload()
		{
			base.ProcUnload();
			if (!BattleLeagueData.IsBattleLeagueJoin)
			{
				BattleLeagueData.BattleLeague.RankingDataDic_ThisWeek.Clear();
				BattleLeagueData.BattleLeague.PlayerDataDic.Clear();
				BattleLeagueData.BattleLeague.RewardDataList.Clear();
				ShopSceneBoard.isRankingRequestFinish_ = false;
			}
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
			UIMng.GetInstance().DeleteMessageList(g_buttonMsgInfoList);
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteSpriteList(g_ticketsIconInfoList);
			UIMng.GetInstance().DeleteSpriteList(g_rankIconInfoList);
			this.DestroyAvatar();
			if (this.layoutBg_ != null)
			{
				this.layoutBg_.PreDestroy();
				this.layoutBg_ = null;
			}
			if (this.consList_ != null)
			{
				this.consList_.PreDestroy();
				this.consList_ = null;
			}
			if (this.btnInfoes_ != null)
			{
				this.btnInfoes_ = null;
			}
			if (this.msgCtrl_ != null)
			{
				this.msgCtrl_ = null;
			}
			if (this.ticketIconCtrl_ != null)
			{
				this.ticketIconCtrl_ = null;
			}
			if (this.rankIconCtrl_ != null)
			{
				this.rankIconCtrl_ = null;
			}
			if (this.consScrollInfo_ != null)
			{
				this.consScrollInfo_.PreDestroy();
				this.consScrollInfo_ = null;
			}
		}
		/// <summary>
		/// Spreads snapshot parsing over several frames by yielding between stages. It reads the
		/// key first, creates a PlayerData when none is given, parses the dictionary into it, then
		/// marks the snapshot as received and adds the player to the timeline players.
		/// </summary>
		private static IEnumerator AddSnapshotCoroutine(IDictionary<string, object> snapshotDic, PlayerData player)
		{
			string snapshotKey = snapshotDic["key"].ToString();
			yield return null;
			if (player == null)
			{
				player = new PlayerData();
			}
			yield return null;
			PlayerDataHelper.ParseToPlayer(snapshotDic, player);
			yield return null;
			player.SnapshotKey = snapshotKey;
			player.SnapshotReceived = true;
			PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, false);
			yield return null;
		}
		/// <summary>
		/// BACK first cancels a running follow process and returns. Otherwise it steps back through
		/// the pages in reverse order, from rewards to last week's follow, last week's world, this
		/// week's follow and this week's world ranking, where it clears the joined flag and leaves.
		/// The other IDs jump to their pages, and the guide opens only when no dialog is showing,
		/// remembering the current step. The base handler runs in every case except the follow
		/// cancel.
		/// </summary>
		public override void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			if (id == HomeNaviBar.BTN_ID.BACK)
			{
				if (this.followProc_.IsFollowProcess())
				{
					this.followProc_.CancelFollowProcess();
					return;
				}
				switch (this.step_)
				{
				case ShopSceneBase.Step.Board_WeeklyWorldRanking:
                    BattleLeagueData.IsBattleLeagueJoin = false;
					this.ChangeState(ShopSceneBase.State.Leave);
					break;
				case ShopSceneBase.Step.Board_WeeklyFollowRanking:
					this.SetupStep(ShopSceneBase.Step.Board_WeeklyWorldRanking);
					break;
				case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
					this.SetupStep(ShopSceneBase.Step.Board_WeeklyFollowRanking);
					break;
				case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
					this.SetupStep(ShopSceneBase.Step.Board_LastWeeklyWorldRanking);
					break;
				case ShopSceneBase.Step.Board_RewardsList:
					this.SetupStep(ShopSceneBase.Step.Board_LastWeeklyFollowRanking);
					break;
				case ShopSceneBase.Step.Board_BattleLeagueGuide:
					// On page 1, back leaves the guide: to the ranking page that opened it if the
					// guide is still unread, otherwise to the step saved when the guide opened. On
					// later pages, back goes one page back.
					if (this.guideNum_ == 1)
					{
						if (!EventFlag.Get("ReadBattleLeagueGuide"))
						{
							this.SetupStep(this.prevRankingStep_);
						}
						else
						{
							this.SetupStep(this.prevStep_);
						}
					}
					else
					{
						this.guideNum_--;
					}
					break;
				case ShopSceneBase.Step.Board_BattleLeagueStatus:
					this.dlgWin_.CancelDialog();
					this.SetupStep(this.prevRankingStep_);
					break;
				case ShopSceneBase.Step.Board_BattleLeagueItemList:
					this.dlgWin_.CancelDialog();
					// Sub-steps up to 2 return to the status page. Sub-step 3, the final
					// confirmation, goes back to slot selection.
					if (this.subStep_ <= 2)
					{
						this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueStatus);
					}
					else
					{
						this.ChangeSubStep(2);
					}
					break;
				case ShopSceneBase.Step.Board_BattleLeagueItemSelect:
					this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueItemList);
					break;
				case ShopSceneBase.Step.Board_BattleLeagueMatching:
					// Once matching has begun, back is ignored.
					if (!this.isMatching_)
					{
						this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueStatus);
					}
					break;
				}
			}
			else if (id == HomeNaviBar.BTN_ID.WEEKLY_FOLLOW_RANKING_R)
			{
				this.SetupStep(ShopSceneBase.Step.Board_WeeklyFollowRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.LAST_WEEKLY_WORLD_RANKING_R)
			{
				this.SetupStep(ShopSceneBase.Step.Board_LastWeeklyWorldRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.LAST_WEEKLY_FOLLOW_RANKING_R)
			{
				this.SetupStep(ShopSceneBase.Step.Board_LastWeeklyFollowRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.REWARD_LIST)
			{
				this.SetupStep(ShopSceneBase.Step.Board_RewardsList);
			}
			else if (id == HomeNaviBar.BTN_ID.WEEKLY_WORLD_RANKING)
			{
				this.SetupStep(ShopSceneBase.Step.Board_WeeklyWorldRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.WEEKLY_FOLLOW_RANKING)
			{
				this.SetupStep(ShopSceneBase.Step.Board_WeeklyFollowRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.LAST_WEEKLY_WORLD_RANKING)
			{
				this.SetupStep(ShopSceneBase.Step.Board_LastWeeklyWorldRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.LAST_WEEKLY_FOLLOW_RANKING)
			{
				this.SetupStep(ShopSceneBase.Step.Board_LastWeeklyFollowRanking);
			}
			else if (id == HomeNaviBar.BTN_ID.BATTLE_LEAGUE_GUIDE)
			{
				if (this.dlgWin_.IsDialogEnd())
				{
					this.prevStep_ = this.step_;
					this.guideNum_ = 1;
					this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueGuide);
				}
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW && !this.followProc_.IsFollowProcess())
			{
				this.followProc_.SetDialogWindow(this.dlgWin_);
				this.followProc_.SetPlayer(this.selectPlayerForDetail_);
				this.followProc_.StartFollowProcess();
			}
			base.DoHomeNaviBarButtonCommand(id);
		}
		/// <summary>
		/// Resets the button's decide state and plays the tap sound, then acts by BTN_ID. btnIndex
		/// is the button's position in btnInfoes_.
		/// </summary>
		private void MenuButtonDecideProc(int btnIndex)
		{
			this.btnInfoes_[btnIndex].btnCtrl.Reset();
			SoundManager.Play("KET02", null, 0f);
			switch ((ShopSceneBoard.BTN_ID)btnIndex)
			{
			case ShopSceneBoard.BTN_ID.JOIN_BATTLE_LEAGUE:
				this.isBattleLeagueEnter_ = true;
				this.prevRankingStep_ = this.step_;
				// Players who have not read the guide see it before the status page.
				if (!EventFlag.Get("ReadBattleLeagueGuide"))
				{
					this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueGuide);
				}
				else
				{
					this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueStatus);
				}
				break;
			case ShopSceneBoard.BTN_ID.NEXT:
                if (this.step_ == ShopSceneBase.Step.Board_BattleLeagueGuide)
				{
                    // A page count of 0 for the next text object marks the last page. There NEXT
                    // does nothing, and SetupButtonDisp shows OK instead.
                    if (TextMng.GetTextObj("MES_Board_Battle_League_Guide_" + (this.guideNum_ + 1)).GetPageNum() > 0)
					{
                        this.guideNum_++;
					}
				}
				break;
			case ShopSceneBoard.BTN_ID.OK:
                if (this.step_ == ShopSceneBase.Step.Board_BattleLeagueGuide)
				{
					// If either flag is still unset, OK records the guide as read (and, during a
					// limited-time league, sets the limited join flag), uploads the flags and
					// shows the status page. Otherwise it returns to the step the guide was opened
					// from.
					if (!EventFlag.Get("ReadBattleLeagueGuide") || (BattleLeagueData.IsLimitedTimeBattleLeague && !EventFlag.Get("BattleLeagueLimitJoin")))
					{
						EventFlag.Set("ReadBattleLeagueGuide", true);
						if (BattleLeagueData.IsLimitedTimeBattleLeague)
						{
							EventFlag.Set("BattleLeagueLimitJoin", true);
						}
						EventFlag.Upload();
						this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueStatus);
					}
					else
					{
                        this.SetupStep(this.prevStep_);
					}
				}
				break;
			case ShopSceneBoard.BTN_ID.START:
				// Ignored while a dialog is open. On the status page, zero tickets brings up a
				// shortage notice instead of the item list. On the item list, it opens the final
				// confirmation, and sub-step 3 waits for the answer.
				if (this.dlgWin_.IsDialogEnd())
				{
					switch (this.step_)
					{
					case ShopSceneBase.Step.Board_BattleLeagueStatus:
						if (BattleLeagueData.BattleLeague.BattleTicketsNum == 0)
						{
							this.StartTicketShortageConfirmDialog();
						}
						else
						{
							this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueItemList);
						}
						break;
					case ShopSceneBase.Step.Board_BattleLeagueItemList:
						this.StartItemConfirmDialog(false);
						this.ChangeSubStep(3);
						break;
					}
				}
				break;
			}
		}
		/// <summary>
		/// A single-button notice placed full width at y -400, in front of other UI, entering
		/// upward. No sub-step waits for it; the status step's ProcMain resets the sub-step once it
		/// ends.
		/// </summary>
		private void StartTicketShortageConfirmDialog()
		{
			DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
			string dlgMessageID = "MES_Board_Battle_League_TicketShortage";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dlgType, dlgMessageID, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
			this.dlgWin_.SetPos(new Vector3(0f, -400f, 0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}
		/// <summary>
		/// A Yes/No dialog with the same layout as the shortage notice. With useItemConfirm it asks
		/// whether to use items; otherwise its message depends on whether any consumable is
		/// selected.
		/// </summary>
		private void StartItemConfirmDialog(bool useItemConfirm)
		{
			DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
			string dlgMessageID;
			if (useItemConfirm)
			{
				dlgMessageID = "MES_Board_Battle_League_UseItemConfirm";
			}
			else
			{
				List<string> selectedConsumableItemList = InventoryData.Inventory.SelectedConsumableItemList;
				if (selectedConsumableItemList.Count == 0)
				{
					dlgMessageID = "MES_Board_Battle_League_NoItemConfirm";
				}
				else
				{
					dlgMessageID = "MES_Board_Battle_League_ItemConfirm";
				}
			}
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dlgType, dlgMessageID, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
			this.dlgWin_.SetPos(new Vector3(0f, -400f, 0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}
		/// <summary>
		/// On the item list the menu appears only from sub-step 2, so the buttons stay hidden while
		/// the first use-item question is open.
		/// </summary>
		protected override bool IsMenuUse()
		{
			switch (this.step_)
			{
			case ShopSceneBase.Step.Board_WeeklyWorldRanking:
			case ShopSceneBase.Step.Board_WeeklyFollowRanking:
			case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
			case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
			case ShopSceneBase.Step.Board_RewardsList:
			case ShopSceneBase.Step.Board_BattleLeagueGuide:
			case ShopSceneBase.Step.Board_BattleLeagueStatus:
				return true;
			case ShopSceneBase.Step.Board_BattleLeagueItemList:
				return this.subStep_ > 1;
			default:
				return false;
			}
		}
		/// <summary>
		/// Ticket icons appear on the ranking, rewards and status pages, but not on the guide or
		/// the item pages.
		/// </summary>
		private bool IsTicketIconUse()
		{
			switch (this.step_)
			{
			case ShopSceneBase.Step.Board_WeeklyWorldRanking:
			case ShopSceneBase.Step.Board_WeeklyFollowRanking:
			case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
			case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
			case ShopSceneBase.Step.Board_RewardsList:
			case ShopSceneBase.Step.Board_BattleLeagueStatus:
				return true;
			default:
				return false;
			}
		}
		private bool IsRankIconUse()
		{
			return this.step_ == ShopSceneBase.Step.Board_BattleLeagueStatus;
		}
		private bool IsRankingView()
		{
			switch (this.step_)
			{
			case ShopSceneBase.Step.Board_WeeklyWorldRanking:
			case ShopSceneBase.Step.Board_WeeklyFollowRanking:
			case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
			case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
				return true;
			default:
				return false;
			}
		}
		/// <summary>
		/// Sets the banner and the stock list mode for the new step, then runs base.SetupStep,
		/// refreshes the button labels and finally calls ChangeStep. Because ChangeStep comes last,
		/// step_ still holds the previous step inside the switch. Ranking pages therefore keep
		/// their scroll when returning from Common_Snapshot, and IsRankingView tells whether
		/// ChangeEnterStep(0) is needed.
		/// </summary>
		protected override void SetupStep(ShopSceneBase.Step step)
		{
			switch (step)
			{
			case ShopSceneBase.Step.Board_WeeklyRankingPrepare:
				if (this.isBattleLeagueEnter_)
				{
					this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_WeeklyWorldRanking);
				}
				this.ProcIfBackFromBattleLeague();
				this.banner_.IsSubBarDisp = false;
				if (this.IsMenuUse())
				{
					this.SetupButtonInfo();
				}
				break;
			case ShopSceneBase.Step.Board_WeeklyWorldRanking:
				this.ProcIfBackFromBattleLeague();
				if (this.step_ != ShopSceneBase.Step.Common_Snapshot)
				{
					this.scrollInfo_.Clear();
				}
				// Only this week's world ranking is scrolled back to the top on every entry.
				this.stockList_.SetScrollPos(Vector2.zero);
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_WeeklyWorldRanking);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_WeeklyWorldRanking, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_WeeklyFollowRanking:
				this.ProcIfBackFromBattleLeague();
				if (this.step_ != ShopSceneBase.Step.Common_Snapshot)
				{
					this.scrollInfo_.Clear();
				}
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_WeeklyFollowRanking);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_WeeklyFollowRanking, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
				this.ProcIfBackFromBattleLeague();
				if (this.step_ != ShopSceneBase.Step.Common_Snapshot)
				{
					this.scrollInfo_.Clear();
				}
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_LastWeeklyWorldRanking);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_LastWeeklyWorldRanking, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
				this.ProcIfBackFromBattleLeague();
				if (this.step_ != ShopSceneBase.Step.Common_Snapshot)
				{
					this.scrollInfo_.Clear();
				}
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_LastWeeklyFollowRanking);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_LastWeeklyFollowRanking, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_RewardsList:
				this.ProcIfBackFromBattleLeague();
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_ThisWeekRewards);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_ThisWeekRewards, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_BattleLeagueGuide:
				if (this.IsRankingView())
				{
					this.banner_.ChangeEnterStep(0);
				}
				this.banner_.IsSubBarDisp = true;
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_BattleLeagueGuide);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_BattleLeagueGuide, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_BattleLeagueStatus:
				if (this.IsRankingView())
				{
					this.banner_.ChangeEnterStep(0);
				}
				// Avatars are built only while the list is empty and are then reused; ProcUnload
				// destroys them.
				if (this.avatarInfoes_.Count == 0)
				{
					this.CreateAvatar();
				}
				Debug.Log("PlayerRank = " + PlayerMng.GetInstance().MyPlayer.GetRank().ToString());
				Debug.Log("TableCount = " + BattleLeagueData.BattleLeague.MatchingCountTable.Count);
				// Forces the status text to redraw and clears the shared font, so the text of the
				// previous page does not remain.
				this.Refresh();
				solritor.Font font = this.msgCtrl_.GetMessage().GetFont();
				font.ClearDraw();
				font.SetScale(Vector3.one);
				this.SetupBanner(SpotType.BattleLeague);
				this.banner_.ChangeEnterStep(0);
				this.isUseItemConfirmed_ = false;
				this.banner_.IsSubBarDisp = true;
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_BattleLeagueStatus);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_BattleLeagueStatus, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_BattleLeagueItemList:
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_BattleLeagueStatus);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_BattleLeagueItemList, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_BattleLeagueItemSelect:
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_BattleLeagueStatus);
				this.stockList_.SetupMode(ShopStockList.Mode.Board_BattleLeagueItemSelect, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			case ShopSceneBase.Step.Board_BattleLeagueMatching:
				this.banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Board_BattleLeagueMatching);
				// The matching step reuses the item select list mode.
				this.stockList_.SetupMode(ShopStockList.Mode.Board_BattleLeagueItemSelect, this.townType_, this.spotType_, null, null, null, null, null, null, 1, 0, 0);
				break;
			}
			base.SetupStep(step);
			this.SetupButtonInfo();
			this.ChangeStep(step);
		}
		/// <summary>
		/// Lays out each part for the current step, then lets the base class do its own layout.
		/// Buttons and avatars are skipped when the step does not use them.
		/// </summary>
		protected override void SetupDisp()
		{
			this.SetupBgDisp();
			if (this.IsMenuUse())
			{
				this.SetupButtonDisp();
			}
			this.SetupIconDisp();
			if (this.IsAvatarUse())
			{
				this.SetupAvatarDisp();
			}
			this.SetupMessageDisp();
			this.SetupConsListDisp();
			base.SetupDisp();
		}
		private void SetupBgDisp()
		{
			if (this.layoutBg_ == null)
			{
				return;
			}
			this.layoutBg_.Update();
		}
		/// <summary>
		/// Called when the prepare, ranking and rewards steps are set up. The banner is switched
		/// back only once after entering the league pages, while the sub bar is hidden every time.
		/// </summary>
		private void ProcIfBackFromBattleLeague()
		{
			if (this.isBattleLeagueEnter_)
			{
				this.SetupBanner(SpotType.BulletinBoard);
				this.banner_.ChangeEnterStep(0);
				this.isBattleLeagueEnter_ = false;
			}
			this.banner_.IsSubBarDisp = false;
		}
		/// <summary>
		/// For each button, decides whether this step shows it, places and sizes it, handles a
		/// decide tap and lays out its label. The label is measured again and restarted only when
		/// its text or its canvas has changed; msgText and msgCanvasSize record what was last
		/// drawn.
		/// </summary>
		private void SetupButtonDisp()
		{
			if (this.btnInfoes_ == null)
			{
				return;
			}
			for (int i = 0; i < 4; i++)
			{
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = this.btnInfoes_[i].msgCtrl;
				if (btnCtrl == null || msgCtrl == null)
				{
					continue;
				}
				// JOIN shows on the ranking and rewards pages. In the prepare step it shows once
				// this week's table has entries, and otherwise keeps its previous flag.
				if (i == 0)
				{
					switch (this.step_)
					{
					case ShopSceneBase.Step.Board_WeeklyRankingPrepare:
						if (BattleLeagueData.BattleLeague.RankingDataDic_ThisWeek.Count > 0)
						{
							this.btnInfoes_[i].isDisp = true;
						}
						break;
					case ShopSceneBase.Step.Board_WeeklyWorldRanking:
					case ShopSceneBase.Step.Board_WeeklyFollowRanking:
					case ShopSceneBase.Step.Board_LastWeeklyWorldRanking:
					case ShopSceneBase.Step.Board_LastWeeklyFollowRanking:
					case ShopSceneBase.Step.Board_RewardsList:
						this.btnInfoes_[i].isDisp = true;
						break;
					default:
						this.btnInfoes_[i].isDisp = false;
						break;
					}
				}
				else if (i == 1)
				{
					// On the guide, OK and NEXT exclude each other: OK shows when page guideNum_+1
					// has no pages, NEXT when it has.
					if (this.step_ == ShopSceneBase.Step.Board_BattleLeagueGuide)
					{
						if (TextMng.GetTextObj("MES_Board_Battle_League_Guide_" + (this.guideNum_ + 1)).GetPageNum() == 0)
						{
							this.btnInfoes_[i].isDisp = true;
						}
						else
						{
							this.btnInfoes_[i].isDisp = false;
						}
					}
					else
					{
						this.btnInfoes_[i].isDisp = false;
					}
				}
				else if (i == 2)
				{
					if (this.step_ == ShopSceneBase.Step.Board_BattleLeagueGuide)
					{
						if (TextMng.GetTextObj("MES_Board_Battle_League_Guide_" + (this.guideNum_ + 1)).GetPageNum() > 0)
						{
							this.btnInfoes_[i].isDisp = true;
						}
						else
						{
							this.btnInfoes_[i].isDisp = false;
						}
					}
					else
					{
						this.btnInfoes_[i].isDisp = false;
					}
				}
				else if (i == 3)
				{
					switch (this.step_)
					{
					case ShopSceneBase.Step.Board_BattleLeagueStatus:
					case ShopSceneBase.Step.Board_BattleLeagueItemList:
						this.btnInfoes_[i].isDisp = true;
						break;
					default:
						this.btnInfoes_[i].isDisp = false;
						break;
					}
				}
				bool dispFlag = this.isDisp_ && this.btnInfoes_[i].isDisp && i >= 0 && i < this.buttonNum_;
				// A focused or pressed button uses the "on" label colour.
				bool isOn = UIMng.GetInstance().GetFocusControl() == btnCtrl || this.btnInfoes_[i].isPress;
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(dispFlag);
				Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize((ShopSceneBoard.BTN_ID)i);
				Vector3 buttonSuitableDispPos = this.GetButtonSuitableDispPos((ShopSceneBoard.BTN_ID)i);
				btnCtrl.SetPos(buttonSuitableDispPos);
				btnCtrl.SetSize(buttonSuitableDispSize);
				// The tap is handled during layout, so MenuButtonDecideProc may change the step
				// before the label code below runs for this button.
				if (btnCtrl.IsDecide())
				{
					this.MenuButtonDecideProc(i);
				}
				Vector3 messageSuitableDispPos = this.GetMessageSuitableDispPos((ShopSceneBoard.BTN_ID)i);
				Vector2 messageSuitableDispSize = this.GetMessageSuitableDispSize((ShopSceneBoard.BTN_ID)i);
				// The label scale is the height divided by the 64-unit design height. A button
				// 57.6 high gives a scale of 0.9 and a canvas 64 high.
				float msgScale = messageSuitableDispSize.y / BTN_MSG_RES_SIZE_Y;
				Vector2 canvasSize = messageSuitableDispSize / msgScale;
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(dispFlag);
				msgCtrl.SetPos(messageSuitableDispPos);
				msgCtrl.SetScale(new Vector3(msgScale, msgScale, 1f));
				msgCtrl.SetColor(isOn ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
				if (this.btnInfoes_[i].text != this.btnInfoes_[i].msgText || canvasSize != this.btnInfoes_[i].msgCanvasSize)
				{
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					string text = this.btnInfoes_[i].text;
					Vector2 stringDrawSize = font.GetStringDrawSize(text);
					text = TimelineDataHelper.GetSizeReducedString(text, stringDrawSize.x, canvasSize.x);
					msgCtrl.StartMessage(text);
					this.btnInfoes_[i].msgText = this.btnInfoes_[i].text;
					this.btnInfoes_[i].msgCanvasSize = canvasSize;
				}
			}
		}
		private void SetupMessageDisp()
		{
			if (this.msgCtrl_ == null)
			{
				return;
			}
			if (this.step_ == ShopSceneBase.Step.Board_BattleLeagueGuide || this.step_ == ShopSceneBase.Step.Board_BattleLeagueStatus)
			{
				this.msgCtrl_.SetDisp(true);
			}
			else
			{
				this.msgCtrl_.SetDisp(false);
			}
		}
		/// <summary>
		/// On the status page the icons stay hidden until ProcMain has set their position;
		/// elsewhere they follow the scene's visibility. Tickets below the current count use
		/// battle_ticket01 and the rest use battle_ticket02, so 3 of 5 tickets gives three of the
		/// first and two of the second.
		/// </summary>
		private void SetupIconDisp()
		{
			if (this.ticketIconCtrl_ == null)
			{
				return;
			}
			if (this.IsTicketIconUse())
			{
				for (int i = 0; i < g_ticketsIconInfoList.Length; i++)
				{
					if (g_ticketsIconInfoList[i] != null)
					{
						this.ticketIconCtrl_[i].SetEnable(true);
						this.ticketIconCtrl_[i].SetDisp((this.step_ == ShopSceneBase.Step.Board_BattleLeagueStatus) ? (this.isDisp_ && !(this.ticketPos_.sqrMagnitude == 0f)) : this.isDisp_);
						this.ticketIconCtrl_[i].SetPos(this.GetTicketIconSuitableDispPos(i));
						this.ticketIconCtrl_[i].SetScale(this.GetTicketIconSuitableDispSize());
						if (i < BattleLeagueData.BattleLeague.BattleTicketsNum)
						{
							this.ticketIconCtrl_[i].SetAnimNo("battle_ticket01");
						}
						else
						{
							this.ticketIconCtrl_[i].SetAnimNo("battle_ticket02");
						}
					}
				}
			}
			if (this.IsRankIconUse())
			{
				for (int j = 0; j < g_rankIconInfoList.Length; j++)
				{
					if (g_rankIconInfoList[j] != null)
					{
						this.rankIconCtrl_[j].SetEnable(true);
						this.rankIconCtrl_[j].SetDisp((this.step_ == ShopSceneBase.Step.Board_BattleLeagueStatus) ? (this.isDisp_ && !(this.rankPos_.sqrMagnitude == 0f)) : this.isDisp_);
						this.rankIconCtrl_[j].SetPos(this.GetRankIconSuitableDispPos(j));
						this.rankIconCtrl_[j].SetScale(this.GetRankIconSuitableDispSize());
						// The rank icon's animation is named after the rank's enum value.
						this.rankIconCtrl_[j].SetAnimNo(PlayerMng.GetInstance().MyPlayer.GetRank().ToString());
					}
				}
			}
		}
		private void SetupButtonInfo()
		{
			if (this.btnInfoes_ == null)
			{
				return;
			}
			this.btnInfoes_[0].text = TextMng.GetTextObj("MES_Board_Battle_League").GetDispText(0);
			this.btnInfoes_[1].text = "OK";
			this.btnInfoes_[2].text = TextMng.GetTextObj("MES_Board_Battle_League_Next").GetDispText(0);
			this.btnInfoes_[3].text = TextMng.GetTextObj("MES_Board_Battle_League_Start").GetDispText(0);
		}
		/// <summary>
		/// Drives the consumable list only on the item select step, and deactivates its game object
		/// on every other step. Touch scrolling is applied only while the scene is operable and
		/// neither a dialog nor the scroll bar is in use; dragging the bar sets the scroll position
		/// directly instead.
		/// </summary>
		private void SetupConsListDisp()
		{
			if (this.isDisp_ && this.step_ == ShopSceneBase.Step.Board_BattleLeagueItemSelect)
			{
				if (this.consList_ != null && this.consList_.GetGameObject())
				{
					this.consList_.GetGameObject().SetActive(true);
				}
				if (this.consScrollInfo_ != null)
				{
					if (this.isOperate_ && !this.IsConsListCovererOperating() && this.step_ == ShopSceneBase.Step.Board_BattleLeagueItemSelect)
					{
						this.consScrollInfo_.Update();
					}
					else
					{
						this.consScrollInfo_.ResetTouchState();
					}
				}
				if (this.consList_ != null)
				{
					if (this.consList_.IsScrollBarDragging())
					{
						Rect scrollLimit = this.consScrollInfo_.GetScrollLimit();
						Vector2 scrollBarDraggingPosRatio = this.consList_.GetScrollBarDraggingPosRatio();
						// Maps a bar ratio in [-1, 0] onto the scroll limits: -1 gives yMin and 0
						// gives yMax. With limits of -200 and 0, a ratio of -0.25 gives -50.
						float dragRatioY = Mathf.Clamp(scrollBarDraggingPosRatio.y, -1f, 0f);
						this.consScrollInfo_.SetScrollPos(new Vector2(0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (dragRatioY + 1f)));
					}
					if (this.consScrollInfo_.IsScrollDone())
					{
						this.consList_.ResetAllButton();
					}
					this.consList_.SetDisp(this.isDisp_ && this.step_ == ShopSceneBase.Step.Board_BattleLeagueItemSelect);
					this.consList_.SetOperate(this.isOperate_ && this.step_ == ShopSceneBase.Step.Board_BattleLeagueItemSelect);
					this.consList_.SetScrollPos(this.consScrollInfo_.GetScrollPos());
					this.consList_.Update();
					if (this.consList_.IsDecide())
					{
						this.consList_.ResetDecide();
						SoundManager.Play("KET02", null, 0f);
						// Rebuilds a two-slot selection and replaces the tapped slot. With a
						// selection of [A], choosing B for slot 1 yields [A, B], and choosing it
						// for slot 0 yields [B, ""].
						List<string> selectedConsumableItemList = InventoryData.Inventory.SelectedConsumableItemList;
						List<object> newSelection = new List<object>();
						for (int i = 0; i < 2; i++)
						{
							if (i < selectedConsumableItemList.Count)
							{
								newSelection.Add(selectedConsumableItemList[i]);
							}
							else
							{
								newSelection.Add(string.Empty);
							}
						}
						newSelection[this.consSelectIndex_] = this.consList_.GetResultItemID();
						InventoryData.SetupSelectedConsumables(newSelection);
						// Before returning to the item list, each party member's stats and battle
						// power are recomputed with the new consumables, and the town inventory
						// list is rebuilt.
						int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
						for (int i = 0; i < playerNum; i++)
						{
							PlayerData partyPlayer = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
							partyPlayer.SetupEquipAndConsumableStatus(true);
							BattleLeagueData.BattleLeague.AddCorrectBattlePower(partyPlayer);
						}
						TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						townSeqObj.SetupInventoryList();
						this.SetupStep(ShopSceneBase.Step.Board_BattleLeagueItemList);
					}
					else if (this.consList_.IsIconButtonDecide())
					{
						this.consList_.ResetIconButtonDecide();
						SoundManager.Play("KET01", null, 0f);
						string resultItemID = this.consList_.GetResultItemID();
						// Only a valid consumable ID opens the detail page.
						if (ConsumableItemData.IsValidID(resultItemID))
						{
							this.SetupAndChangeStepToItemDetail(resultItemID, true, false);
						}
					}
					if (this.consScrollInfo_ != null)
					{
						// The scroll limits follow the list after its update, so the next call
						// clamps to the current content.
						this.consScrollInfo_.SetScrollLimit(this.consList_.GetScrollLimitRect());
						this.consScrollInfo_.ApplyScrollLimit();
						return;
					}
				}
			}
			else
			{
				if (this.consList_ != null && this.consList_.GetGameObject())
				{
					this.consList_.GetGameObject().SetActive(false);
				}
			}
		}
		private bool IsConsListCovererOperating()
		{
			return (this.dlgWin_ != null && this.dlgWin_.IsOperating()) || (this.consList_ != null && this.consList_.IsScrollBarOperating());
		}
		/// <summary>
		/// Opens the snapshot of the tapped ranking entry. If the entry lacks face data, it borrows
		/// it from the player with the same ID found by PlayerMng, and without face data nothing
		/// happens. The current step is pushed so the snapshot can return to it, and the prepare
		/// step is used when the snapshot has not yet been received.
		/// </summary>
		private void SetupAndChangeStepToSnapshot()
		{
			SoundManager.Play("KET01", null, 0f);
			int resultItemLineIndex = this.stockList_.GetResultItemLineIndex();
			PlayerData playerData = this.stockList_.GetItems(resultItemLineIndex).GetPlayerData();
			if (playerData != null && !playerData.FaceDataReceived)
			{
				PlayerData samePlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(this.stockList_.GetItems(resultItemLineIndex).GetPlayerData().PlayerID, string.Empty, false, true);
				if (samePlayer != null && samePlayer.FaceDataReceived)
				{
					playerData.FaceData = samePlayer.FaceData;
					playerData.FaceDataReceived = true;
				}
			}
			if (playerData != null && playerData.FaceDataReceived)
			{
				this.selectPlayerForDetail_ = playerData;
				this.selectSnapshotKey_ = (playerData.SnapshotReceived ? playerData.SnapshotKey : null);
				this.prevStepsForSnapshot_.Push(this.step_);
				if (playerData.SnapshotReceived)
				{
					this.SetupStep(ShopSceneBase.Step.Common_Snapshot);
				}
				else
				{
					this.SetupStep(ShopSceneBase.Step.Common_SnapshotPrepare);
				}
			}
		}
		private void SetupBanner(SpotType spotType)
		{
			this.banner_.SetupSpot(spotType);
		}
		/// <summary>
		/// Centre of the area between the top bars and the bottom tab. With a navi bar of 100, a
		/// banner of 80 and a tab of 120, y = (120 − 100 − 80) × 0.5 = -30.
		/// </summary>
		private Vector3 GetSuitableDispPos()
		{
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            return new Vector3
			{
				x = 0f,
				y = (tabSize.y - naviBarSize.y - bannerSize.y) * 0.5f,
				z = -17f
			};
		}
		/// <summary>
		/// Full screen width in design units, and the height left after the three bars. A height of
		/// 1136 at ratio 1 with bars of 100, 80 and 120 leaves 836.
		/// </summary>
		private Vector2 GetSuitableDispSize()
		{
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			return new Vector2
			{
				x = resolution.x / resolutionRatio,
				y = resolution.y / resolutionRatio - (naviBarSize.y + bannerSize.y + tabSize.y)
			};
		}
		/// <summary>
		/// The guide text gets 85% of the width and other steps get 70%, both with the full height.
		/// </summary>
		private Vector2 GetMessageSuitableDispSize()
		{
			Vector2 suitableDispSize = this.GetSuitableDispSize();
			Vector2 result;
			switch (this.step_)
			{
			case ShopSceneBase.Step.Board_BattleLeagueGuide:
				result.x = suitableDispSize.x * 0.85f;
				result.y = suitableDispSize.y;
				break;
			default:
				result.x = suitableDispSize.x * 0.7f;
				result.y = suitableDispSize.y;
				break;
			}
			return result;
		}
		/// <summary>
		/// JOIN sits at the banner's centre, just under the navi bar, while OK, NEXT and START sit
		/// near the tab. With a height of 1136, ratio 1 and a 120 tab, the tab edge is at -448,
		/// giving y = -403.2, or -134.4 on the item list, closer to the centre.
		/// </summary>
		private Vector3 GetButtonSuitableDispPos(ShopSceneBoard.BTN_ID id)
		{
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			Vector3 result = default(Vector3);
			result.z = -10.570001f;
			if (id == ShopSceneBoard.BTN_ID.JOIN_BATTLE_LEAGUE)
			{
				float naviBarBottomY = resolution.y * 0.5f / resolutionRatio - naviBarSize.y;
				result.x = 0f;
				result.y = naviBarBottomY - bannerSize.y * 0.5f;
			}
			else if (id == ShopSceneBoard.BTN_ID.OK || id == ShopSceneBoard.BTN_ID.NEXT || id == ShopSceneBoard.BTN_ID.START)
			{
				Vector2 tabSize = HomeTab.GetSuitableDispSize();
				float tabTopY = resolution.y * -0.5f / resolutionRatio + tabSize.y;
				if (this.step_ != ShopSceneBase.Step.Board_BattleLeagueItemList)
				{
					result.x = 0f;
					result.y = tabTopY * 0.9f;
				}
				else
				{
					result.x = 0f;
					result.y = tabTopY * 0.3f;
				}
			}
			return result;
		}
		private Vector2 GetButtonSuitableDispSize(ShopSceneBoard.BTN_ID id)
		{
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			// For a positive area height, the upper bound of JOIN's height reduces to 0.6 × 64 =
			// 38.4, because heightScale is that height divided by 64.
			float heightScale = this.baseDispSize_.y / 64f;
			Vector2 result = default(Vector2);
            if (id == ShopSceneBoard.BTN_ID.JOIN_BATTLE_LEAGUE)
			{
				result.x = resolution.x * 0.48999998f / resolutionRatio;
				result.y = this.baseDispSize_.y * this.g_msgPitch.y;
				result.y = Mathf.Clamp(result.y, 0f, this.baseDispSize_.y * 0.6f / heightScale);
			}
			else if (id == ShopSceneBoard.BTN_ID.OK || id == ShopSceneBoard.BTN_ID.NEXT || id == ShopSceneBoard.BTN_ID.START)
			{
				// The other buttons are 35% of the screen width, capped at 287, and 57.6 high. A
				// 640-wide screen at ratio 1 gives a width of 224.
				result.x = resolution.x * 0.35f / resolutionRatio;
				result.x = Mathf.Clamp(result.x, 0f, 287f);
				result.y = 57.6f;
			}
			return result;
		}
		/// <summary>
		/// A label sits at its button's position, with z -10.69 instead of the button's -10.57.
		/// </summary>
		private Vector3 GetMessageSuitableDispPos(ShopSceneBoard.BTN_ID id)
		{
			Vector3 pos = this.btnInfoes_[(int)id].btnCtrl.GetPos();
			return new Vector3(pos.x, pos.y, -10.69f);
		}
		/// <summary>
		/// Subtracts the inside margin of 32, scaled by the DPI ratio over the resolution ratio.
		/// With both ratios at 1, a 224-wide button leaves 192 for text.
		/// </summary>
		private Vector2 GetMessageSuitableDispSize(ShopSceneBoard.BTN_ID id)
		{
			Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize(id);
			return new Vector2
			{
				x = buttonSuitableDispSize.x - BTN_INSIDE_MARGIN_X / GameConst.GetResolutionRatio() * GameConst.GetDpiRatio(),
				y = buttonSuitableDispSize.y
			};
		}
		/// <summary>
		/// In the ranking and rewards views the row is placed from the screen's right side, below
		/// the navi bar; on the status page it is centred on ticketPos_. With a scale of 0.375 and
		/// 5 icons, the status row sits at x -90, -45, 0, 45 and 90 around ticketPos_.x.
		/// </summary>
		private Vector3 GetTicketIconSuitableDispPos(int index)
		{
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			// Counts the filled info slots from index 0, stopping at the first empty one.
			int iconCount = 0;
			for (int i = 0; i < g_ticketsIconInfoList.Length; i++)
			{
				if (g_ticketsIconInfoList[i] == null)
				{
					break;
				}
				iconCount++;
			}
			Vector3 result;
			if (this.IsRankingView() || this.step_ == ShopSceneBase.Step.Board_RewardsList)
			{
				float iconScale = this.GetTicketIconSuitableDispSize().x;
				float naviBarBottomY = resolution.y * 0.5f / resolutionRatio - naviBarSize.y;
				result.x = resolution.x * 0.5f / resolutionRatio - 120f * iconScale * 1.5f * iconCount * 0.6f + 120f * iconScale * index;
				result.y = naviBarBottomY - this.GetTicketIconSuitableDispSize().y * 64f;
				result.z = this.baseDispPos_.z + this.dispRangeZ_ * 0.4f;
			}
			else
			{
				float iconScale = this.GetTicketIconSuitableDispSize().x;
				result.x = this.ticketPos_.x - 120f * iconScale * iconCount * 0.4f + 120f * iconScale * index;
				result.y = this.ticketPos_.y;
				result.z = this.baseDispPos_.z + this.dispRangeZ_ * 0.4f;
			}
			return result;
		}
		/// <summary>
		/// The base scale maps the 64-unit sprite to 24 units (0.375), and it shrinks further when
		/// a row of 64-unit icons would exceed 40% of the width (ranking views) or 45% (status).
		/// For five icons on a 640-wide screen at ratio 1, 320 &gt; 256, so the ranking views use
		/// 0.375 × 0.8 = 0.3.
		/// </summary>
		private Vector2 GetTicketIconSuitableDispSize()
		{
			Vector2 result;
			int iconCount = 0;
			for (int i = 0; i < g_ticketsIconInfoList.Length; i++)
			{
				if (g_ticketsIconInfoList[i] == null)
				{
					break;
				}
				iconCount++;
			}
			float iconResSize = 64f;
			float baseScale = 24f / iconResSize;
			float fitRatio = 1f;
			if (this.IsRankingView() || this.step_ == ShopSceneBase.Step.Board_RewardsList)
			{
				float maxRowWidth = GameConst.GetResolution().x * 0.4f / GameConst.GetResolutionRatio();
				if (iconResSize * iconCount > maxRowWidth)
				{
					fitRatio = maxRowWidth / (iconResSize * iconCount);
				}
				result.x = baseScale * fitRatio;
				result.y = baseScale * fitRatio;
			}
			else
			{
				float maxRowWidth = GameConst.GetResolution().x * 0.45f / GameConst.GetResolutionRatio();
				if (iconResSize * iconCount > maxRowWidth)
				{
					fitRatio = maxRowWidth / (iconResSize * iconCount);
				}
				result.x = baseScale * fitRatio;
				result.y = baseScale * fitRatio;
			}
			return result;
		}
		private Vector3 GetRankIconSuitableDispPos(int index)
		{
			return new Vector3
			{
				x = this.rankPos_.x,
				y = this.rankPos_.y,
				z = this.baseDispPos_.z + this.dispRangeZ_ * 0.4f
			};
		}
		/// <summary>
		/// The result is 64 divided by the enlarged size: about 0.67 for Noble to Tycoon (64/96),
		/// about 0.56 for Emperor (64/115.2) and about 0.77 for other ranks (64/83.2). Every result
		/// shrinks further when 10% of the screen width is under 64.
		/// </summary>
		private Vector2 GetRankIconSuitableDispSize()
		{
			Vector2 scaledSize = new Vector2(64f, 64f);
			switch (PlayerMng.GetInstance().MyPlayer.GetRank())
			{
			case BattleLeagueData.Rank.Noble:
			case BattleLeagueData.Rank.Baron:
			case BattleLeagueData.Rank.Lord:
			case BattleLeagueData.Rank.Royal:
			case BattleLeagueData.Rank.King:
			case BattleLeagueData.Rank.Tycoon:
				scaledSize *= 1.5f;
				break;
			case BattleLeagueData.Rank.Emperor:
				scaledSize *= 1.8f;
				break;
			default:
				scaledSize *= 1.3f;
				break;
			}
			float screenFit = 1f;
			float maxIconWidth = GameConst.GetResolution().x * 0.1f / GameConst.GetResolutionRatio();
			if (64f > maxIconWidth)
			{
				screenFit = maxIconWidth / 64f;
			}
			Vector2 result = new Vector2(64f / scaledSize.x, 64f / scaledSize.y);
			result *= screenFit;
			return result;
		}
		/// <summary>
		/// Visible models face left at half scale. Update is called for hidden models too.
		/// </summary>
		private void SetupAvatarDisp()
		{
			if (this.avatarInfoes_ == null)
			{
				return;
			}
			int count = this.avatarInfoes_.Count;
			for (int i = 0; i < count; i++)
			{
				AvatarModel model = this.avatarInfoes_[i].model;
				if (model == null)
				{
					continue;
				}
				bool isAvatarDisp = this.isDisp_ && this.avatarInfoes_[i].isDisp;
				model.SetDisp(isAvatarDisp);
				if (isAvatarDisp)
				{
					Vector3 avatarSuitableDispPos = this.GetAvatarSuitableDispPos(i);
					model.SetPos(avatarSuitableDispPos);
					model.SetDir(new Vector2(-1f, 0f));
					model.SetScale(new Vector3(AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1f));
				}
				model.Update();
			}
		}
		/// <summary>
		/// Rebuilds one model per party member after destroying any old ones. Each model starts its
		/// battle-wait animation advanced by a random 0 to 59, so the members' animations are out
		/// of step.
		/// </summary>
		private void CreateAvatar()
		{
			if (this.avatarInfoes_ == null)
			{
				return;
			}
			this.DestroyAvatar();
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			for (int i = 0; i < playerNum; i++)
			{
				ShopSceneBoard.AvatarInfo avatarInfo = new ShopSceneBoard.AvatarInfo(true);
				PlayerData partyPlayer = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				AvatarModel avatarModel = new AvatarModel(partyPlayer, null, 0);
				solritor.Debug.Assert(avatarModel != null);
				avatarModel.SetFaceData(partyPlayer.FaceData);
				avatarModel.StartAnim(BattleModel.AnimType.BattleWait);
				avatarModel.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);
				avatarInfo.model = avatarModel;
				this.avatarInfoes_.Add(avatarInfo);
			}
		}
		/// <summary>
		/// Removes entries from the front until the list is empty, releasing each model with
		/// PreDestroy.
		/// </summary>
		private void DestroyAvatar()
		{
			if (this.avatarInfoes_ == null)
			{
				return;
			}
			while (this.avatarInfoes_.Count > 0)
			{
				if (this.avatarInfoes_[0].model != null)
				{
					this.avatarInfoes_[0].model.PreDestroy();
					this.avatarInfoes_[0].model = null;
				}
				this.avatarInfoes_.RemoveAt(0);
			}
			solritor.Debug.Assert(this.avatarInfoes_.Count <= 0);
		}
		/// <summary>
		/// x spreads the members 500 × ratio from the centre, and y is three quarters of the tab
		/// edge.
		/// </summary>
		private Vector3 GetAvatarSuitableDispPos(int index)
		{
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float ofsRatioX;
			float ofsRatioY;
			this.GetAvatarOffsetRatio(index, (this.avatarInfoes_ == null) ? 0 : this.avatarInfoes_.Count, out ofsRatioX, out ofsRatioY);
			float tabTopY = resolution.y * -0.5f / resolutionRatio + tabSize.y;
			return new Vector3
			{
				x = 500f * ofsRatioX,
				y = tabTopY * 0.75f,
				z = AVATAR_POS_Z
			};
		}
		private bool IsAvatarUse()
		{
			return this.step_ == ShopSceneBase.Step.Board_BattleLeagueStatus;
		}
		/// <summary>
		/// Spaces members around 0 in steps of 0.2: two give -0.1 and 0.1, three give -0.2, 0 and
		/// 0.2, and four give -0.3 to 0.3, while a fifth continues at 0.5. The caller multiplies by
		/// 500, so two members sit at -50 and 50.
		/// </summary>
		private bool GetAvatarOffsetRatio(int index, int totalNum, out float ofsRatioX, out float ofsRatioY)
		{
			if (totalNum <= 1)
			{
				ofsRatioX = 0f;
			}
			else if (totalNum <= 2)
			{
				ofsRatioX = 0.2f * (index - 0.5f);
			}
			else if (totalNum <= 3)
			{
				ofsRatioX = 0.2f * (index - 1f);
			}
			else
			{
				ofsRatioX = 0.2f * (index - 1.5f);
			}
			ofsRatioY = 0.0625f;
			return true;
		}
		/// <summary>
		/// The values index btnInfoes_ and the two static button lists, and NUM equals the button
		/// count, 4.
		/// </summary>
		public enum BTN_ID
		{
			JOIN_BATTLE_LEAGUE,
			OK,
			NEXT,
			START,
			NUM
		}
		/// <summary>
		/// A struct held in an array, so its fields are changed in place through btnInfoes_[i]; a
		/// local copy of an element does not write back. text is the label wanted, while msgText
		/// and msgCanvasSize record what was last drawn.
		/// </summary>
		private struct BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public bool isPress;
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			public string text;
			public string msgText;
			public Vector2 msgCanvasSize;
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				this.isDisp = _isDisp;
				this.isOperate = _isOperate;
				this.isPress = _isPress;
				this.btnCtrl = null;
				this.msgCtrl = null;
				this.text = null;
				this.msgText = null;
				this.msgCanvasSize = Vector2.zero;
			}
		}
		/// <summary>
		/// A class, so the list holds references and DestroyAvatar can null an entry's model in
		/// place.
		/// </summary>
		private class AvatarInfo
		{
			public bool isDisp;
			public AvatarModel model;
			public AvatarInfo(bool _isDisp)
			{
				this.isDisp = _isDisp;
				this.model = null;
			}
		}
	}
}
