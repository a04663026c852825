/*
 * Drives one sequence that owns a home screen with a navigation bar and ten content scenes,
 * grouped into five top-level modes. Two of those modes, adventure and misc, are split into four
 * sub-modes each. OnInit creates every scene hidden, UI-disabled and non-operable, picks the
 * starting adventure sub-mode from its int parameter, then turns on just that scene; OnTerm
 * terminates them all again. Each Update frame sets the bar's mode from the visible scene's state,
 * updates the home screen and forwards a pressed bar button to the current scene. It then reads
 * the mode the home screen now selects and, if mode or sub-mode changed, moves UI, display and
 * operation over before updating only the active scene. The ChangeTo and ChangeMisc methods only
 * record a next sub-mode, which Update applies and commits on the following frame.
 */
using UnityEngine;

namespace Pelrania
{
	// 街
	public class TownSeqObj : SequenceObj
	{
		// 冒険系メイン画面モード
		public enum ADVSMODE
		{
			/// <summary>
			/// Values double as int sub-mode indices passed through the generic
			/// SetScene/UpdateScene switches, and NUM (4) is the count the loops in Update and the
			/// Notify methods walk. WORLDMAP and TOWN both drive townSubScene_ alongside their own
			/// scene, so the walk order matters where both are touched.
			/// </summary>
			WORLDMAP = 0,
			TOWN,
			SHOP,
			BATTLE,

			NUM
		}

		// モード
		public enum MODE
		{
			/// <summary>
			/// Values 0 to 4 are iterated by index up to NUM in Update and the Notify methods; each
			/// one must also have an entry in g_modeInfoList so it can be reached from the home
			/// screen's mode.
			/// </summary>
			ADVENTURE = 0,
			TIMELINE,
			FOLLOW,
			INVENTORY,
			MISC,

			NUM
		}

		// その他モード
		public enum MSCSMODE
		{
			/// <summary>
			/// MISC, OPTION and POLICY all route to the single miscScene_, while MAILBOX (value 1,
			/// between them) routes to mailboxScene_; switching among the first three therefore
			/// keeps the same scene object.
			/// </summary>
			MISC = 0,
			MAILBOX,
			OPTION,
			POLICY,

			NUM
		}

//-----

		// 遷移用パラメータ
		public enum Param
		{
			/// <summary>
			/// OnInit receives this as a plain int and casts it; ToShop and ToGoodsShop both land
			/// in the SHOP sub-mode and differ only in the arguments passed to the shop start,
			/// while None, Num and any unnamed value take the town path.
			/// </summary>
			None = 0,	// なし
			ToWorldMap,	// 冒険-ワールドマップ
			ToTown,		// 冒険-町
			ToShop,		// 冒険-ショップ
			ToGoodsShop,// 冒険-道具屋
			ToBattle,	// 冒険-戦い

			Num
		}

//-----

		private MODE mode_ = MODE.ADVENTURE;
		/// <summary>
		/// mode_ is the mode whose scenes were active last frame and nextMode_ the one Update is
		/// moving to; Update recomputes nextMode_ from the home screen every frame and copies it
		/// into mode_ at the end.
		/// </summary>
		private MODE nextMode_ = MODE.ADVENTURE;
		/// <summary>
		/// Current and next adventure sub-mode; the ChangeTo methods write only the next value, and
		/// Update commits it. advSubMode_ keeps its value while another top mode is active, so
		/// returning to adventure resumes the same sub-mode, and GetBGM and the IsIn checks read it
		/// even outside adventure.
		/// </summary>
		private ADVSMODE advSubMode_ = ADVSMODE.TOWN;
		private ADVSMODE advNextSubMode_ = ADVSMODE.TOWN;
		/// <summary>
		/// Current and next misc sub-mode, written by the ChangeMisc methods and committed by
		/// Update the same way as the adventure pair.
		/// </summary>
		private MSCSMODE mscSubMode_ = MSCSMODE.MISC;
		private MSCSMODE mscNextSubMode_ = MSCSMODE.MISC;

		/// <summary>
		/// Holds the raw stamina-visibility result from the previous frame; IsStaminaViewing
		/// combines it with the new result so the gauge appears one frame late but hides at once.
		/// </summary>
		private bool isStaminaViewing_ = true;

		/// <summary>
		/// Combined with isOperate_ in Update, so the home screen is operable only when both are
		/// true; changed only through SetHomeOperate and reset to true by Init.
		/// </summary>
		private bool isHomeOperate_ = true;			// ホームシーンが操作できるかどうか

		/// <summary>
		/// Created in OnInit and dereferenced without checks in Update, GetHomeMode and
		/// SetupHomeNaviBarMode, so OnInit must run before any of them.
		/// </summary>
		private HomeScene homeScene_ = null;

		// 冒険-ワールドマップ
		private WorldMapScene worldMapScene_ = null;
		// 冒険-町
		private TownScene townScene_ = null;
		// 冒険-町・ワールドマップ
		private TownSubScene townSubScene_ = null;
		// 冒険-ショップ
		private ShopSceneBase shopScene_ = null;
		// 冒険-戦い
		private BattleScene battleScene_ = null;

		// 時の回廊
		private TimelineScene timelineScene_ = null;

		// お供シーン
		private FollowScene followScene_ = null;

		// 持物シーン
		private InventoryScene inventoryScene_ = null;

		// その他シーン
		private MiscScene miscScene_ = null;

		// メールボックス
		private MailboxScene mailboxScene_ = null;

//-----

		// モードとホーム画面のモード対応リスト
		private struct ModeInfo
		{
			/// <summary>
			/// One pairing of a sequence mode with the home screen mode that shows it; the table
			/// below is searched in both directions.
			/// </summary>
			public TownSeqObj.MODE mode;
			public HomeScene.MODE homeMode;

			public ModeInfo(TownSeqObj.MODE _mode, HomeScene.MODE _homeMode)
			{
				mode = _mode;
				homeMode = _homeMode;
			}
		}
		/// <summary>
		/// Five entries, one per MODE value; both lookups fall back to entry 0 (ADVENTURE) when no
		/// entry matches, so a mode added without an entry here silently maps to adventure.
		/// </summary>
		private static ModeInfo[] g_modeInfoList = new ModeInfo[]
		{
			new ModeInfo(MODE.ADVENTURE, HomeScene.MODE.ADVENTURE),
			new ModeInfo(MODE.TIMELINE, HomeScene.MODE.TIMELINE),
			new ModeInfo(MODE.FOLLOW, HomeScene.MODE.FOLLOW),
			new ModeInfo(MODE.INVENTORY, HomeScene.MODE.INVENTORY),
			new ModeInfo(MODE.MISC, HomeScene.MODE.MISC),
		};

//-----

		public TownSeqObj(SEQID seqID)
		{
			// Only resets state; no scene exists until OnInit, so Update called before OnInit
			// would dereference a null homeScene_.
			Init(seqID);
		}

		// 初期化
		private void Init(SEQID seqID)
		{
			// Clears the flags inherited from SequenceObj and puts both mode pairs on their
			// defaults (adventure/town and misc/top) with every scene reference null.
			seqID_ = seqID;
			isPause_ = false;
			isDisp_ = true;
			isOperate_ = true;

			mode_ = MODE.ADVENTURE;
			nextMode_ = mode_;
			advSubMode_ = ADVSMODE.TOWN;
			advNextSubMode_ = advSubMode_;

			mscSubMode_ = MSCSMODE.MISC;
			mscNextSubMode_ = mscSubMode_;

			isHomeOperate_ = true;

			homeScene_ = null;
			worldMapScene_ = null;
			townScene_ = null;
			townSubScene_ = null;
			shopScene_ = null;
			battleScene_ = null;
			timelineScene_ = null;
			inventoryScene_ = null;
			miscScene_ = null;
			mailboxScene_ = null;
		}

		// 終了
		private void Term()
		{
		}

		// 更新
		public override void Update()
		{
			// Order within a frame: bar mode from last frame's scene, home update, button
			// dispatch, mode switch, scene update, commit, then avatar observation and stamina
			// display.
			ProcKeyOperate();

			////
			// ホーム画面更新
			////

			// モード設定
			SetupHomeNaviBarMode();

			// The home screen follows the sequence's display flag directly, but its input also
			// needs isHomeOperate_, so a scene can lock the home screen via SetHomeOperate without
			// hiding it.
			homeScene_.SetDisp(isDisp_);
			homeScene_.SetOperate(isOperate_ && isHomeOperate_);
			homeScene_.Update();

			// 処理係に処理を渡す
			DispatchHomeNaviBarResult();

			// The home screen is the only source of top-mode changes here: its selected mode is
			// mapped back through g_modeInfoList every frame, and an unmapped value sends the
			// sequence to ADVENTURE.
			HomeScene.MODE homeMode = homeScene_.GetMode();
			nextMode_ = GetModeByHomeMode(homeMode);

			// subMode describes what is on screen now and nextSubMode what should be; modes
			// without sub-modes read 0 on both sides. Example: leaving adventure/town (1) for
			// inventory gives subMode 1 and nextSubMode 0.
			int subMode = GetSubModeByMode(mode_);
			int nextSubMode = GetNextSubModeByMode(nextMode_);

			// On any change the old scene loses its UI and is hidden immediately before the new
			// scene's UI is enabled. That order matters when both share townSubScene_: for world
			// map to town the shared scene is first switched off, then back on, and ends enabled.
			if(nextMode_ != mode_ || nextSubMode != subMode)
			{
				SetSceneUIEnable(mode_, subMode, false);
				SetSceneDisp(mode_, subMode, false, true);
				SetSceneUIEnable(nextMode_, nextSubMode, true);
			}

			// Runs every frame, not only on a change, so the active scene tracks isDisp_ as the
			// sequence is shown or hidden; this call uses the non-immediate overload.
			SetSceneDisp(nextMode_, nextSubMode, isDisp_);

			// Read after homeScene_.Update, so while the home screen reports it is being operated,
			// every content scene is made non-operable for this frame.
			bool isHomeOperating = homeScene_.IsOperating();
			for(int modeNum = 0; modeNum < (int)MODE.NUM; modeNum++)
			{
				int subModeNum = GetSubModeNumByMode((MODE)modeNum);
				for(int iSubMode = 0; iSubMode < subModeNum; iSubMode++)
				{
					// 全てのシーンの操作ON/OFF
					// 現在のモードの現在のサブモードのシーンのみ、操作を受け取る
					// 他のモードやサブモードのシーンは操作を受け取らない。
					bool isSubOperate = false;
					// Only the pair (nextMode_, nextSubMode) may take input; single-scene modes
					// have subModeNum 1, so their only index 0 qualifies whenever that mode is
					// next.
					if(isHomeOperating == false)
					{
						if(modeNum == (int)nextMode_)
						{
							if(subModeNum <= 1 || iSubMode == nextSubMode)
							{
								isSubOperate = true;	// 現在のもルドの現在のサブモード
							}
						}
					}
					SetSceneOperate((MODE)modeNum, iSubMode, isOperate_ && isSubOperate);
				}
			}

			// Re-applies operation to the active scene after the loop, because shared scenes can
			// be switched off by a later index. Example: next is misc OPTION (2); index 2 enables
			// miscScene_ but index 3 (POLICY) disables it again, and this line turns it back on;
			// the same happens to townSubScene_ for WORLDMAP followed by TOWN.
			SetSceneOperate(nextMode_, nextSubMode, isOperate_ && !isHomeOperating);
			// Only the active mode's scenes are ticked; every other scene receives no Update until
			// its mode becomes active again.
			UpdateScene(nextMode_, nextSubMode);

			// Commits this frame's switch; SetSubModeByMode stores nothing for modes without
			// sub-modes, so their dummy 0 is never persisted.
			mode_ = nextMode_;
			SetSubModeByMode(nextMode_, nextSubMode);

//-----

			ObserveAvatarModel();

			// IsStaminaViewing must run once per frame because it updates isStaminaViewing_;
			// calling it more often would shift the one-frame delay.
			homeScene_.SetStaminaDisp(IsStaminaViewing());
			homeScene_.UpdateStamina();
		}

		// 初期化時処理
		public override void OnInit(SEQID prevSeqID, int param)
		{
			// Resets the fade manager before any scene is built or started.
			FadeMng.GetInstance().Reset();

			// ホームシーン
			homeScene_ = new HomeScene();
			// The home screen starts hidden and locked; the first Update applies isDisp_ and the
			// combined operate flag to it.
			homeScene_.Init();
			homeScene_.SetDisp(false);
			homeScene_.SetOperate(false);

			// 冒険-ワールドマップ
			worldMapScene_ = new WorldMapScene();
			// Every content scene gets the same sequence: Init, UI off, hidden immediately (second
			// argument true), input off, so that only the scene chosen below is turned on
			// afterwards.
			worldMapScene_.Init();
			worldMapScene_.SetUIEnable(false);
			worldMapScene_.SetDisp(false, true);
			worldMapScene_.SetOperate(false);

			// 冒険-町
			townScene_ = new TownScene();
			townScene_.Init();
			townScene_.SetUIEnable(false);
			townScene_.SetDisp(false, true);
			townScene_.SetOperate(false);

			// 冒険-町・ワールドマップ
			townSubScene_ = new TownSubScene();
			townSubScene_.Init();
			townSubScene_.SetUIEnable(false);
			townSubScene_.SetDisp(false, true);
			townSubScene_.SetOperate(false);

			// 冒険-ショップ
			shopScene_ = new ShopSceneBase();
			shopScene_.Init();
			shopScene_.SetUIEnable(false);
			shopScene_.SetDisp(false, true);
			shopScene_.SetOperate(false);

			// 冒険-戦い
			battleScene_ = new BattleScene();
			battleScene_.Init();
			battleScene_.SetUIEnable(false);
			battleScene_.SetDisp(false, true);
			battleScene_.SetOperate(false);

			// 時の回廊
			timelineScene_ = new TimelineScene();
			timelineScene_.Init();
			timelineScene_.SetUIEnable(false);
			timelineScene_.SetDisp(false, true);
			timelineScene_.SetOperate(false);

			// お供シーン
			followScene_ = new FollowScene();
			followScene_.Init();
			followScene_.SetUIEnable(false);
			followScene_.SetDisp(false, true);
			followScene_.SetOperate(false);

			// 持物シーン
			inventoryScene_ = new InventoryScene();
			inventoryScene_.Init();
			inventoryScene_.SetUIEnable(false);
			inventoryScene_.SetDisp(false, true);
			inventoryScene_.SetOperate(false);

			// その他シーン
			miscScene_ = new MiscScene();
			miscScene_.Init();
			miscScene_.SetUIEnable(false);
			miscScene_.SetDisp(false, true);
			miscScene_.SetOperate(false);

			// メールボックス
			mailboxScene_ = new MailboxScene();
			mailboxScene_.Init();
			mailboxScene_.SetUIEnable(false);
			mailboxScene_.SetDisp(false, true);
			mailboxScene_.SetOperate(false);

			//--

			Param eParam = (Param)param;
			// mode_ is set to ADVENTURE in every branch before the ChangeTo call, because each
			// ChangeTo method returns without effect unless mode_ is already ADVENTURE.
			switch(eParam)
			{
			case Param.ToWorldMap:	// 冒険-ワールドマップ
				// ワールドマップ画面に遷移
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.WORLDMAP;
				advNextSubMode_ = advSubMode_;
				ChangeToWorldMap();
				break;
			// The default label is stacked on the ToTown case, so None, Num and any out-of-range
			// int start in the town.
			default:
				// デフォルトは町へ。
			case Param.ToTown:		// 冒険-町
				// 町画面に遷移
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.TOWN;
				advNextSubMode_ = advSubMode_;
				ChangeToTown();
				break;
			case Param.ToShop:		// 冒険-ショップ
			case Param.ToGoodsShop:	// 冒険-道具屋
				// ショップ画面に遷移
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.SHOP;
				advNextSubMode_ = advSubMode_;

				// The goods shop needs the type of the town at the player's current location, so
				// the town info is looked up by that ID and passed with SpotType.GoodsShop; plain
				// ToShop passes no town or spot type.
				if(eParam == Param.ToGoodsShop)	// 道具屋 
				{
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID(TownData.Town.CurrentLocation);
					ChangeToShop(townInfo.townType, SpotType.GoodsShop);
				}
				else
				{
					ChangeToShop();
				}
				break;
			case Param.ToBattle:	// 冒険-戦い
				// 戦い画面に遷移
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.BATTLE;
				advNextSubMode_ = advSubMode_;
				// Three outcomes: a loaded dungeon registered as travel between two towns starts a
				// travel battle, any other loaded dungeon starts a battle with that dungeon, and
				// no loaded dungeon starts a battle with the scene's existing setup.
				if(DungeonMng.GetInstance().IsDungeonLoaded == true)	// ダンジョンが読まれている
				{
					// ダンジョン情報を取得
					string dungeonID = DungeonMng.GetInstance().GetDungeonID();
					if(TownDataHelper.IsTravelInfoExistByDungeonID(dungeonID))	// 移動情報に登録されているダンジョン
					{
						// 移動情報を取得
						TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByDungeonID(dungeonID);

						// 出発町、到着町付きで遷移
						ChangeToTravel(travelInfo.srcTownID, travelInfo.dstTownID);
					}
					else
					{
						// 戦い背景情報を取得
						BattleDataHelper.BattleBgInfo battleBgInfo = BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID);

						// For the dungeon whose background info carries the ID
						// "dungeon_BattleLeague", the current location is passed as town ID
						// instead of the town ID from the background info.
						if(!battleBgInfo.dungeonID.Equals("dungeon_BattleLeague"))
						{
							// ダンジョンID・戦い背景ID付きで遷移
							ChangeToBattle(dungeonID, battleBgInfo.townID);
						}
						else
						{
							// ダンジョンID付きで遷移
							ChangeToBattle(dungeonID, TownData.Town.CurrentLocation);
						}
					}
				}
				else	// ダンジョンが読まれていない
				{
					// 戦い画面に通常の遷移
					ChangeToBattle();
				}
				break;
			}

			// After the switch mode_ is ADVENTURE and advSubMode_ holds the chosen sub-mode, so
			// these three calls turn on exactly the starting scene, plus townSubScene_ when that
			// is world map or town.
			int subMode = GetSubModeByMode(mode_);
			SetSceneUIEnable(mode_, subMode, true);
			SetSceneDisp(mode_, subMode, true);
			SetSceneOperate(mode_, subMode, true);
		}

		// 終了時処理
		public override void OnTerm(bool isAbort)
		{
			// Terminates scenes in reverse creation order and the home screen last; every field is
			// dereferenced without a null check, so OnInit must have run before this.
			mailboxScene_.Term();
			mailboxScene_ = null;

			miscScene_.Term();
			miscScene_ = null;

			inventoryScene_.Term();
			inventoryScene_ = null;

			followScene_.Term();
			followScene_ = null;

			timelineScene_.Term();
			timelineScene_ = null;

			// 戦い
			battleScene_.Term();
			battleScene_ = null;

			// ショップ
			shopScene_.Term();
			shopScene_ = null;

			// 町・ワールドマップ
			townSubScene_.Term();
			townSubScene_ = null;

			// 町
			townScene_.Term();
			townScene_ = null;

			// ワールドマップ
			worldMapScene_.Term();
			worldMapScene_ = null;

			homeScene_.Term();
			homeScene_ = null;
		}

		// 返しを受け取ったときの処理
		public override void OnReturn(SEQID retSeqID, int param)
		{
		}

//-----

		public void ChangeToWorldMap()
		{
			// Called in any other mode this does nothing at all, not even recording the sub-mode.
			if(mode_ != MODE.ADVENTURE)
			{
				return;
			}

			// Records the target sub-mode first, then ends every busy adventure scene, including
			// the world map itself if busy, so Start always follows an End; the on-screen switch
			// happens in the next Update.
			SetNextSubModeByMode(mode_, (int)ADVSMODE.WORLDMAP);
			EndSubModeSceneAllByMode(mode_);
			if(worldMapScene_ != null)
			{
				worldMapScene_.Start();
			}
		}

		/// <summary>
		/// A null townID keeps whatever town the town scene already has; a value is set before
		/// Start so the scene starts in that town.
		/// </summary>
		public void ChangeToTown(string townID = null)
		{
			if(mode_ != MODE.ADVENTURE)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)ADVSMODE.TOWN);
			EndSubModeSceneAllByMode(mode_);
			if(townScene_ != null)
			{
				if(townID != null)
				{
					townScene_.SetTownID(townID);
				}
				townScene_.Start();
			}
		}

		/// <summary>
		/// Defaults None for both arguments start the shop without a specific town or spot type;
		/// OnInit passes both only for the goods shop.
		/// </summary>
		public void ChangeToShop(TownType townType = TownType.None, SpotType spotType = SpotType.None)
		{
			if(mode_ != MODE.ADVENTURE)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)ADVSMODE.SHOP);
			EndSubModeSceneAllByMode(mode_);
			if(shopScene_ != null)
			{
				// The field is passed by ref, which lets Start store a different shop instance
				// into shopScene_; code holding the old reference should re-read it via
				// GetShopScene.
				shopScene_.Start(ref shopScene_, townType, spotType);
			}
		}

		/// <summary>
		/// A non-null dungeonID clears the battle scene's previous dungeon before setting the new
		/// one; a null one leaves the previous dungeon in place. townID is applied independently of
		/// dungeonID.
		/// </summary>
		public void ChangeToBattle(string dungeonID = null, string townID = null)
		{
			if(mode_ != MODE.ADVENTURE)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)ADVSMODE.BATTLE);
			EndSubModeSceneAllByMode(mode_);
			if(battleScene_ != null)
			{
				if(dungeonID != null)
				{
					battleScene_.ClearDungeon();
					battleScene_.SetDungeonID(dungeonID);
				}
				if(townID != null)
				{
					battleScene_.SetTownID(townID);
				}

				battleScene_.Start();
			}
		}

		/// <summary>
		/// Travel uses the BATTLE sub-mode and the battle scene; the travel record is looked up
		/// only when both town IDs are given, and otherwise the battle starts with its existing
		/// settings.
		/// </summary>
		public void ChangeToTravel(string srcTownID = null, string dstTownID = null)
		{
			if(mode_ != MODE.ADVENTURE)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)ADVSMODE.BATTLE);
			EndSubModeSceneAllByMode(mode_);
			if(battleScene_ != null)
			{
				if(srcTownID != null && dstTownID != null)
				{
					TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByTownID(srcTownID, dstTownID);
					battleScene_.ClearDungeon();
					battleScene_.SetDungeonID(travelInfo.dungeonID);
					battleScene_.SetTravelTownID(srcTownID, dstTownID);
				}
				battleScene_.Start();
			}
		}

		/// <summary>
		/// The four ChangeMisc methods only work while mode_ is MISC and only record the next
		/// sub-mode; Update then swaps scenes. Between MISC, OPTION and POLICY the same miscScene_
		/// is hidden and shown again, while MAILBOX switches to mailboxScene_.
		/// </summary>
		public void ChangeMiscToTopMenu()
		{
			if(mode_ != MODE.MISC)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)MSCSMODE.MISC);
		}

		public void ChangeMiscToOption()
		{
			if(mode_ != MODE.MISC)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)MSCSMODE.OPTION);
		}

		public void ChangeMiscToPolicy()
		{
			if(mode_ != MODE.MISC)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)MSCSMODE.POLICY);
		}

		public void ChangeMiscToMailbox()
		{
			if(mode_ != MODE.MISC)
			{
				return;
			}

			SetNextSubModeByMode(mode_, (int)MSCSMODE.MAILBOX);
		}

//-----

		public bool IsInWorldMap()
		{
			// These four checks read advSubMode_ regardless of mode_, so IsInTown can be true
			// while, for example, the inventory mode is on screen.
			return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.WORLDMAP);
		}

		public bool IsInTown()
		{
			return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.TOWN);
		}

		public bool IsInShop()
		{
			return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.SHOP);
		}

		public bool IsInBattle()
		{
			return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.BATTLE);
		}

		/// <summary>
		/// 装備品変更可能かどうか
		/// </summary>
		/// <returns><c>true</c>装備品変更可能, <c>false</c>装備品変更不可能</returns>
		public bool IsEquipChangable()
		{
			// True only when the adventure sub-mode is town or world map and that scene reports it
			// is not in a dungeon; shop and battle sub-modes always give false. The scene getters
			// are dereferenced without checks, so this needs OnInit first.
			bool isChangable = false;
			if(IsInTown())
			{
				if(!GetTownScene().IsInDungeon())
				{
					isChangable = true;
				}
			}
			else if(IsInWorldMap())
			{
				if(!GetWorldMapScene().IsInDungeon())
				{
					isChangable = true;
				}
			}

			return isChangable;
		}

		/// <summary>
		/// アバターのカスタマイズ変更可能かどうか
		/// </summary>
		/// <returns><c>true</c>変更可能, <c>false</c>変更不可能</returns>
		public bool IsAvatarReeditable()
		{
			// Same rule as IsEquipChangable: town or world map sub-mode and not in a dungeon,
			// otherwise false.
			bool isReeditable = false;
			if(IsInTown())
			{
				if(!GetTownScene().IsInDungeon())
				{
					isReeditable = true;
				}
			}
			else if(IsInWorldMap())
			{
				if(!GetWorldMapScene().IsInDungeon())
				{
					isReeditable = true;
				}
			}

			return isReeditable;
		}

		// 持物リストを作り直す
		public void SetupInventoryList()
		{
			// Does nothing before OnInit or after OnTerm, when the inventory scene is null.
			if(inventoryScene_ != null)
			{
				inventoryScene_.SetupList();
			}
		}

		/// <summary>
		/// クエスト再リスト更新
		/// </summary>
		public void NotifyRefreshQuest()
		{
			// Walks all 11 mode/sub-mode pairs (4 + 1 + 1 + 1 + 4), so hidden scenes are refreshed
			// too; WORLDMAP and TOWN both map to townSubScene_, so its floor-list refresh runs
			// twice per call, the shop once, and no other scene is touched.
			for(int iMode = 0; iMode < (int)MODE.NUM; iMode++)
			{
				int subModeNum = GetSubModeNumByMode((MODE)iMode);
				for(int iSubMode = 0; iSubMode < subModeNum; iSubMode++)
				{
					DispatchSceneRefreshQuest((MODE)iMode, iSubMode);
				}
			}
		}

		/// <summary>
		/// アバターモデルの更新
		/// </summary>
		public void NotifyRefreshAvatarModel ()
		{
			// Same walk as NotifyRefreshQuest; townSubScene_ is refreshed twice (world map and
			// town entries), world map, town, timeline, follow and inventory once each, and shop,
			// battle, misc and mailbox not at all.
			for (int iMode = 0; iMode < (int)MODE.NUM; iMode++) {
				int subModeNum = GetSubModeNumByMode ((MODE)iMode);
				for (int iSubMode = 0; iSubMode < subModeNum; iSubMode++) {
					DispatchSceneRefreshAvatarModel ((MODE)iMode, iSubMode);
				}
			}
		}

// ここから下は個別シーンにアクセスするメソッド群

		public HomeScene GetHomeScene()
		{
			return homeScene_;
		}

		// ワールドマップシーンを取得
		public WorldMapScene GetWorldMapScene()
		{
			return worldMapScene_;
		}

		// 町シーンを取得
		public TownScene GetTownScene()
		{
			return townScene_;
		}

		// 町・ワールドマップシーン
		public TownSubScene GetTownSubScene()
		{
			return townSubScene_;
		}

		// ショップシーン
		public ShopSceneBase GetShopScene()
		{
			return shopScene_;
		}

		// 戦いシーンを取得
		public BattleScene GetBattleScene()
		{
			return battleScene_;
		}

		// 時の回廊シーンを取得
		public TimelineScene GetTimelineScene()
		{
			return timelineScene_;
		}

		// お供シーンを取得
		public FollowScene GetFollowScene()
		{
			return followScene_;
		}

		// 持物シーンを取得
		public InventoryScene GetInventoryScene()
		{
			return inventoryScene_;
		}

		// その他シーンを取得
		public MiscScene GetMiscScene()
		{
			return miscScene_;
		}

		// メールボックスシーンを取得する
		public MailboxScene GetMailboxScene()
		{
			return mailboxScene_;
		}

		/// <summary>
		/// The value persists until changed again and is combined with isOperate_ on every Update.
		/// </summary>
		public void SetHomeOperate(bool isHomeOperate)
		{
			isHomeOperate_ = isHomeOperate;
		}

		/// <summary>
		/// BGM再生停止
		/// </summary>
		/// <param name="isPlay"></param>
		public void PlayBGM(bool isPlay)
		{
			// The saved BGM_OFF option overrides a request to play, turning it into the stop
			// branch.
			isPlay = isPlay && !GameSave.GetOption("BGM_OFF");
			if(isPlay)
			{
				string bgmName = GetBGM();
				// An empty name, such as a town whose info has no track, starts nothing and also
				// leaves any current track playing.
				if(bgmName != string.Empty)
				{
					SoundManager.PlaySolo(bgmName)
						.Loop(true)
						.Volume(0.5f)
						;
				}
			}
			else
			{
				// Any request not to play, or one overridden by BGM_OFF, stops all sounds with
				// 0.5f passed to StopAll.
				SoundManager.StopAll(0.5f);
			}
		}

		public void SetBGMVolume(float vol)
		{
			// Scales the same 0.5 base volume used by PlayBGM: vol 1 gives 0.5 and vol 0.4 gives
			// 0.2. The handle is looked up by the name GetBGM returns at the time of this call.
			SoundManager.GetSoundHandle(GetBGM()).Volume(0.5f * vol);
		}

		public string GetBGM()
		{
			string bgmName = string.Empty;
			// Selects by advSubMode_ alone, so outside adventure mode this returns the track of
			// the last adventure sub-mode; a sub-mode with no case returns the empty string.
			switch(advSubMode_)
			{
			case ADVSMODE.WORLDMAP:
				bgmName = "SD_BGM03";
				break;
			case ADVSMODE.TOWN:
				// The town track comes from the town info matched by the town scene's type; a null
				// scene or a null bgmName leaves the result empty.
				if(townScene_ != null)
				{
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townScene_.townType);
					if(townInfo.bgmName != null)
					{
						bgmName = townInfo.bgmName;
					}
				}
				break;
			case ADVSMODE.SHOP:
				bgmName = "SD_BGM08";
				break;
			case ADVSMODE.BATTLE:
				if(battleScene_ != null)
				{
					// Precedence in battle: result screen, then battle league, then boss battle as
					// reported by the dungeon manager, otherwise the normal battle track, which is
					// also used when the battle scene or the manager is null.
					if(battleScene_.IsResult())
					{
						bgmName = "SD_BGM08";
					}
					else if(battleScene_.IsBattleLeague())
					{
						bgmName = "SD_BGM13";
					}
					else if(DungeonMng.GetInstance() != null)
					{
						if(DungeonMng.GetInstance().IsCurrentBattleBossBattle())
						{
							bgmName = "SD_BGM12";
						}
						else
						{
							bgmName = "SD_BGM04";
						}
					}
					else
					{
						bgmName = "SD_BGM04";
					}
				}
				else
				{
					bgmName = "SD_BGM04";
				}
				break;
			}

			return bgmName;
		}

//-----

		// ホーム画面のモードを取得する
		public HomeScene.MODE GetHomeMode()
		{
			// Reads the home screen directly, so this throws if called before OnInit.
			return homeScene_.GetMode();
		}

		// 指定モードのホーム画面モードを取得する
		private HomeScene.MODE GetHomeModeByMode(MODE mode)
		{
			// Linear search over the five table entries; a mode with no entry returns entry 0's
			// home mode.
			int infoNum = g_modeInfoList.Length;
			for(int iInfo = 0; iInfo < infoNum; iInfo++)
			{
				if(g_modeInfoList[iInfo].mode == mode)
				{
					return g_modeInfoList[iInfo].homeMode;
				}
			}

			// 見つからなかったので0番を
			return g_modeInfoList[0].homeMode;
		}

		// 指定ホーム画面モードのモードを取得する
		private MODE GetModeByHomeMode(HomeScene.MODE homeMode)
		{
			// Reverse lookup used by Update each frame; a home mode with no entry maps to
			// ADVENTURE, which would switch the sequence to adventure.
			int infoNum = g_modeInfoList.Length;
			for(int iInfo = 0; iInfo < infoNum; iInfo++)
			{
				if(g_modeInfoList[iInfo].homeMode == homeMode)
				{
					return g_modeInfoList[iInfo].mode;
				}
			}

			// 見つからなかったので0番を
			return g_modeInfoList[0].mode;
		}

		// 指定モードのサブモード数を取得する
		private int GetSubModeNumByMode(MODE mode)
		{
			// Gives the loop bounds used by Update and the Notify methods: 4 for adventure, 4 for
			// misc, and 1 for every other mode, whose single index is a placeholder.
			switch(mode)
			{
			case MODE.ADVENTURE:	return (int)ADVSMODE.NUM;
			case MODE.MISC:		return (int)MSCSMODE.NUM;
			default:			return 1;	// その他はダミー
			}
		}

		// 指定モードのサブモードを書き込む
		private void SetSubModeByMode(MODE mode, int subMode)
		{
			// Writes only adventure and misc; for other modes there is no sub-mode storage and the
			// call has no effect.
			switch(mode)
			{
			case MODE.ADVENTURE:	advSubMode_ = (ADVSMODE)subMode;	break;
			case MODE.MISC:			mscSubMode_ = (MSCSMODE)subMode;	break;
			}
		}

		// 指定モードのサブモードを取得する
		public int GetSubModeByMode(MODE mode)
		{
			// Returns the current sub-mode; single-scene modes always report 0, matching their
			// placeholder index.
			switch(mode)
			{
			case MODE.ADVENTURE:	return (int)advSubMode_;
			case MODE.MISC:			return (int)mscSubMode_;
			default:				return 0;	// その他はダミー
			}
		}

		// 指定モードのネクストサブモードを書き込む
		private void SetNextSubModeByMode(MODE mode, int nextSubMode)
		{
			// Writes only adventure and misc; other modes have no next sub-mode, so
			// GetNextSubModeByMode reports 0 for them.
			switch(mode)
			{
			case MODE.ADVENTURE:	advNextSubMode_ = (ADVSMODE)nextSubMode;	break;
			case MODE.MISC:			mscNextSubMode_ = (MSCSMODE)nextSubMode;	break;
			}
		}

		// 指定モードのサブモードを取得する
		private int GetNextSubModeByMode(MODE mode)
		{
			// Read once per Update for nextMode_; a value stored here stays pending until Update
			// commits it into the current sub-mode.
			switch(mode)
			{
			case MODE.ADVENTURE:	return (int)advNextSubMode_;
			case MODE.MISC:			return (int)mscNextSubMode_;
			default:				return 0;	// その他はダミー
			}
		}

		// 指定モードのサブモードのシーンを全て終了する
		private void EndSubModeSceneAllByMode(MODE mode)
		{
			// Only adventure scenes are ended, and each only if it reports busy; townSubScene_ and
			// the misc scenes are never ended here.
			switch(mode)
			{
			case MODE.ADVENTURE:
				if(worldMapScene_ != null && worldMapScene_.IsBusy())
				{
					worldMapScene_.End();
				}
				if(townScene_ != null && townScene_.IsBusy())
				{
					townScene_.End();
				}
				if(shopScene_ != null && shopScene_.IsBusy())
				{
					shopScene_.End();
				}
				if(battleScene_ != null && battleScene_.IsBusy())
				{
					battleScene_.End();
				}
				break;
			default:
				break;
			}
		}

		// 指定モードごとのUIのオン/オフを切り替える
		private void SetSceneUIEnable(MODE mode, int subMode, bool isEnable)
		{
			// World map and town each carry townSubScene_ with them, and misc, option and policy
			// all route to miscScene_; null scenes are skipped, so this can run before OnInit or
			// after OnTerm without effect.
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if(worldMapScene_ != null)
						{
							worldMapScene_.SetUIEnable(isEnable);
						}
						if(townSubScene_ != null)
						{
							townSubScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if(townScene_ != null)
						{
							townScene_.SetUIEnable(isEnable);
						}
						if(townSubScene_ != null)
						{
							townSubScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if(shopScene_ != null)
						{
							shopScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if(battleScene_ != null)
						{
							battleScene_.SetUIEnable(isEnable);
						}
					}
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					if(timelineScene_ != null)
					{
						timelineScene_.SetUIEnable(isEnable);
					}
				}
				break;
			case MODE.FOLLOW:
				{
					if(followScene_ != null)
					{
						followScene_.SetUIEnable(isEnable);
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						inventoryScene_.SetUIEnable(isEnable);
					}
				}
				break;
			case MODE.MISC:
				switch((MSCSMODE)subMode)
				{
				case MSCSMODE.MISC:
				case MSCSMODE.OPTION:
				case MSCSMODE.POLICY:
					{
						if(miscScene_ != null)
						{
							miscScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case MSCSMODE.MAILBOX:
					{
						if(mailboxScene_ != null)
						{
							mailboxScene_.SetUIEnable(isEnable);
						}
					}
					break;
				}
				break;
			}
		}

		// 指定モードごとのオブジェクトの表示／非表示を切り替える
		private void SetSceneDisp(MODE mode, int subMode, bool isDisp)
		{
			// Non-immediate form used by Update and OnInit when showing the active scene; only the
			// hide step on a switch asks for an immediate change.
			SetSceneDisp(mode, subMode, isDisp, false);
		}

		// 指定モードごとのオブジェクトの表示／非表示を即時切り替える
		private void SetSceneDisp(MODE mode, int subMode, bool isDisp, bool isImmediately)
		{
			// Same routing as SetSceneUIEnable; isImmediately is forwarded unchanged to each
			// scene's SetDisp.
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if(worldMapScene_ != null)
						{
							worldMapScene_.SetDisp(isDisp, isImmediately);
						}
						if(townSubScene_ != null)
						{
							townSubScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if(townScene_ != null)
						{
							townScene_.SetDisp(isDisp, isImmediately);
						}
						if(townSubScene_ != null)
						{
							townSubScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if(shopScene_ != null)
						{
							shopScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if(battleScene_ != null)
						{
							battleScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					if(timelineScene_ != null)
					{
						timelineScene_.SetDisp(isDisp, isImmediately);
					}
				}
				break;
			case MODE.FOLLOW:
				{
					if(followScene_ != null)
					{
						followScene_.SetDisp(isDisp, isImmediately);
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						inventoryScene_.SetDisp(isDisp, isImmediately);
					}
				}
				break;
			case MODE.MISC:
				switch((MSCSMODE)subMode)
				{
				case MSCSMODE.MISC:
				case MSCSMODE.OPTION:
				case MSCSMODE.POLICY:
					{
						if(miscScene_ != null)
						{
							miscScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case MSCSMODE.MAILBOX:
					{
						if(mailboxScene_ != null)
						{
							mailboxScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				}
				break;
			}
		}

		// 指定モードごとのオブジェクトの操作可能／不可能を切り替える
		private void SetSceneOperate(MODE mode, int subMode, bool isOperate)
		{
			// Same routing as SetSceneUIEnable; because world map and town share townSubScene_ and
			// three misc sub-modes share miscScene_, the last call for a shared scene decides its
			// state.
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if(worldMapScene_ != null)
						{
							worldMapScene_.SetOperate(isOperate);
						}
						if(townSubScene_ != null)
						{
							townSubScene_.SetOperate(isOperate);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if(townScene_ != null)
						{
							townScene_.SetOperate(isOperate);
						}
						if(townSubScene_ != null)
						{
							townSubScene_.SetOperate(isOperate);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if(shopScene_ != null)
						{
							shopScene_.SetOperate(isOperate);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if(battleScene_ != null)
						{
							battleScene_.SetOperate(isOperate);
						}
					}
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					if(timelineScene_ != null)
					{
						timelineScene_.SetOperate(isOperate);
					}
				}
				break;
			case MODE.FOLLOW:
				{
					if(followScene_ != null)
					{
						followScene_.SetOperate(isOperate);
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						inventoryScene_.SetOperate(isOperate);
					}
				}
				break;
			case MODE.MISC:
				switch((MSCSMODE)subMode)
				{
				case MSCSMODE.MISC:
				case MSCSMODE.OPTION:
				case MSCSMODE.POLICY:
					{
						if(miscScene_ != null)
						{
							miscScene_.SetOperate(isOperate);
						}
					}
					break;
				case MSCSMODE.MAILBOX:
					{
						if(mailboxScene_ != null)
						{
							mailboxScene_.SetOperate(isOperate);
						}
					}
					break;
				}
				break;
			}
		}

		// 指定モードごとのホーム画面のモードNaviBarを取得する
		private void SetupHomeNaviBarMode()
		{
			// Uses mode_ and its current sub-mode, which are still last frame's values at this
			// point in Update. The result starts as None, so timeline, follow, inventory and
			// mailbox with a null scene, or with no matching state, send None to the bar.
			HomeNaviBar.Mode naviMode = HomeNaviBar.Mode.None;

			int subMode = GetSubModeByMode(mode_);
			switch(mode_)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						// World map is the base value; the nested checks below run in order and
						// the first match wins, so the party list takes precedence over the floor
						// list, and both over the command view. A floor list with none of its
						// three sub-views open keeps the base value.
						naviMode = HomeNaviBar.Mode.WorldMap;
						// Both scenes must exist; otherwise the bar stays in the base world-map
						// mode.
						if(worldMapScene_ != null && townSubScene_ != null)
						{
							if(townSubScene_.IsPartyListViewing())
							{
								if(townSubScene_.IsPartyListSnapshotViewing())
								{
									// Snapshot branches share one precedence in every scene:
									// following beats followable, which beats ranking detail, and
									// ranking detail always maps to the shared
									// TimelineRankingDetail bar mode.
									if(townSubScene_.IsSnapshotPlayerFollowing() == true)
									{
										naviMode = HomeNaviBar.Mode.WorldMapSnapshotFollowing;
									}
									else if(townSubScene_.IsSnapshotPlayerFollowable() == true)
									{
										naviMode = HomeNaviBar.Mode.WorldMapSnapshotFollowable;
									}
									else if(townSubScene_.IsRankingDetailViewing() == true)
									{
										naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.WorldMapSnapshot;
									}
								}
								else if(townSubScene_.IsPartyListItemDetailViewing())
								{
									if(townSubScene_.IsItemDetailEquipmentViewing())
									{
										naviMode = HomeNaviBar.Mode.WorldMapItemDetailEquip;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.WorldMapItemDetail;
									}
								}
								else
								{
									naviMode = HomeNaviBar.Mode.WorldMapParty;
								}
							}
							else if(townSubScene_.IsFloorListViewing())
							{
								if(townSubScene_.IsFloorListQuestSelectViewing())
								{
									naviMode = HomeNaviBar.Mode.WorldMapQuestSelect;
								}
								else if(townSubScene_.IsFloorListQuestDetailViewing())
								{
									naviMode = HomeNaviBar.Mode.WorldMapQuestDetail;
								}
								else if(townSubScene_.IsFloorListItemDetailViewing())
								{
									naviMode = HomeNaviBar.Mode.WorldMapItemDetail;
								}
							}
							else if(worldMapScene_.IsCommandViewing())
							{
								naviMode = HomeNaviBar.Mode.WorldMapCommand;
							}
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						// Town base value; the town sub-scene's snapshot view is checked first,
						// then the party list, then the floor list, then the town's own command
						// view.
						naviMode = HomeNaviBar.Mode.Town;
						if(townScene_ != null && townSubScene_ != null)
						{
							if(townSubScene_.IsSnapshotViewing())
							{
								if(townSubScene_.IsSnapshotSnapshotViewing())
								{
									if(townSubScene_.IsSnapshotPlayerFollowing() == true)
									{
										naviMode = HomeNaviBar.Mode.TownSnapshotFollowing;
									}
									else if(townSubScene_.IsSnapshotPlayerFollowable() == true)
									{
										naviMode = HomeNaviBar.Mode.TownSnapshotFollowable;
									}
									else if(townSubScene_.IsRankingDetailViewing() == true)
									{
										naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.TownSnapshot;
									}
								}
								else if(townSubScene_.IsSnapshotEquipmentViewing())
								{
									naviMode = HomeNaviBar.Mode.TownEquipment;
								}
								else if(townSubScene_.IsSnapshotItemDetailViewing())
								{
									if(townSubScene_.IsItemDetailEquipmentViewing())
									{
										naviMode = HomeNaviBar.Mode.TownItemDetailEquip;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.TownItemDetail;
									}
								}
							}
							else if(townSubScene_.IsPartyListViewing())
							{
								if(townSubScene_.IsPartyListSnapshotViewing())
								{
									if(townSubScene_.IsSnapshotPlayerFollowing() == true)
									{
										naviMode = HomeNaviBar.Mode.TownSnapshotFollowing;
									}
									else if(townSubScene_.IsSnapshotPlayerFollowable() == true)
									{
										naviMode = HomeNaviBar.Mode.TownSnapshotFollowable;
									}
									else if(townSubScene_.IsRankingDetailViewing() == true)
									{
										naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.TownSnapshot;
									}
								}
								else
								{
									naviMode = HomeNaviBar.Mode.TownParty;
								}
							}
							else if(townSubScene_.IsFloorListViewing())
							{
								// The dungeon configuration view on the town scene is checked
								// before the floor list's own sub-views, so it wins when both are
								// open.
								if(townScene_.IsDungeonConfigViewing())
								{
									naviMode = HomeNaviBar.Mode.TownDungeonConfig;
								}
								else if(townSubScene_.IsFloorListQuestSelectViewing())
								{
									naviMode = HomeNaviBar.Mode.TownQuestSelect;
								}
								else if(townSubScene_.IsFloorListQuestDetailViewing())
								{
									naviMode = HomeNaviBar.Mode.TownQuestDetail;
								}
								else if(townSubScene_.IsFloorListItemDetailViewing())
								{
									naviMode = HomeNaviBar.Mode.TownItemDetail;
								}
							}
							else if(townScene_.IsCommandViewing())
							{
								// The leavable command bar is chosen only outside a dungeon and
								// while EventManager.disableWorldMap is false; either condition
								// failing gives the plain command bar.
								if(!townScene_.IsInDungeon() && !EventManager.disableWorldMap)
								{
									naviMode = HomeNaviBar.Mode.TownCommandLeavable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.TownCommand;
								}
							}
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						// Shop base value followed by one long chain; its order is the priority,
						// so for example an open goods-shop sell view wins over an item detail
						// view open at the same time.
						naviMode = HomeNaviBar.Mode.Shop;
						if(shopScene_ != null)
						{
							if(shopScene_.IsGoodsShopSell())
							{
								naviMode = HomeNaviBar.Mode.ShopGoodsShopOneSell;
							}
							else if(shopScene_.IsGoodsShopBundleSell())
							{
								// The checked bundle-sell bar needs the static BundleSellItems
								// list to be non-null with at least one entry; null or empty gives
								// the unchecked bar.
								naviMode = (ShopSceneGoodsShop.BundleSellItems != null && ShopSceneGoodsShop.BundleSellItems.Count > 0)
									? HomeNaviBar.Mode.ShopGoodsShopBundleSellChecked : HomeNaviBar.Mode.ShopGoodsShopBundleSell;
							}
							else if(shopScene_.IsBlacksmithEnhanceViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBlacksmithEnhance;
							}
							else if(shopScene_.IsBlacksmithDeclineViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBlacksmithDecline;
							}
							else if(shopScene_.IsBlacksmithSynthesizeViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBlacksmithSynthesize;
							}
							else if(shopScene_.IsBlacksmithPolishViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBlacksmithPolish;
							}
							else if(shopScene_.IsBazaarBidSelectViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBazaarBidSelect;
							}
							else if(shopScene_.IsBazaarBidSelectFilteredViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBazaarBidSelectFiltered;
							}
							else if(shopScene_.IsBazaarBidSortOrderViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBazaarBidSortOrder;
							}
							else if(shopScene_.IsBazaarBidFilterViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBazaarBidFilter;
							}
							else if(shopScene_.IsGuildQuestSelectCurrentViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopGuildQuestSelectCurrent;
							}
							else if(shopScene_.IsGuildQuestSelectClearedViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopGuildQuestSelectCleared;
							}
							else if(shopScene_.IsSnapshotViewing())
							{
								if(shopScene_.IsSnapshotPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.ShopSnapshotFollowing;
								}
								else if(shopScene_.IsSnapshotPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.ShopSnapshotFollowable;
								}
								else if(shopScene_.IsRankingDetailViewing() == true)
								{
									naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.ShopSnapshot;
								}
							}
							else if(shopScene_.IsItemDetailViewing())
							{
								if(shopScene_.IsItemDetailEquipmentViewing())
								{
									if(shopScene_.IsItemDetailBazaarSellerViewable())
									{
										naviMode = HomeNaviBar.Mode.ShopItemDetailEquipSellerViewable;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.ShopItemDetailEquip;
									}
								}
								else
								{
									if(shopScene_.IsItemDetailBazaarSellerViewable())
									{
										naviMode = HomeNaviBar.Mode.ShopItemDetailSellerViewable;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.ShopItemDetail;
									}
								}
							}
							else if(shopScene_.IsBoardWorldRankingViewing(false))
							{
								// The current-period world and follow rankings (argument false)
								// are checked before the last-period ones (argument true).
								naviMode = HomeNaviBar.Mode.ShopBoardWorldRanking;
							}
							else if(shopScene_.IsBoardFollowRankingViewing(false))
							{
								naviMode = HomeNaviBar.Mode.ShopBoardFollowRanking;
							}
							else if(shopScene_.IsBoardWorldRankingViewing(true))
							{
								naviMode = HomeNaviBar.Mode.ShopBoardLastWorldRanking;
							}
							else if(shopScene_.IsBoardFollowRankingViewing(true))
							{
								naviMode = HomeNaviBar.Mode.ShopBoardLastFollowRanking;
							}
							else if(shopScene_.IsBoardRewardsListViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBoardRewardsList;
							}
							else if(shopScene_.IsBoardBattleLeagueStatusViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopBoardBattleLeague;
							}
							else if(shopScene_.IsBoardBattleLeagueMatching())
							{
								naviMode = HomeNaviBar.Mode.ShopBoardBattleLeagueMatching;
							}
							else if(shopScene_.IsHidingShopPrizeListViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopHidingShopPrizeList;
							}
							else if(shopScene_.IsHidingShopChestViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopHidingShopChestSelect;
							}
							else if(shopScene_.IsCommandViewing())
							{
								naviMode = HomeNaviBar.Mode.ShopCommand;
							}
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						// Battle base value; in the command view battle league wins over travel,
						// and within travel or normal battles a disabled auto battle wins over
						// autopilot.
						naviMode = HomeNaviBar.Mode.Battle;
						if(battleScene_ != null)
						{
							if(battleScene_.IsCommandViewing())
							{
								if(battleScene_.IsBattleLeague())
								{
									naviMode = HomeNaviBar.Mode.BattleCommandBattleLeague;
								}
								else if(battleScene_.IsTravel())
								{
									if(battleScene_.IsDisableAutoBattle())
									{
										naviMode = HomeNaviBar.Mode.BattleCommandTravelTraining;
									}
									else if(battleScene_.IsWithinAutoPilot())
									{
										naviMode = HomeNaviBar.Mode.BattleCommandTravelAutoPilot;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.BattleCommandTravel;
									}
								}
								else
								{
									if(battleScene_.IsDisableAutoBattle())
									{
										naviMode = HomeNaviBar.Mode.BattleCommandTraining;
									}
									else if(battleScene_.IsWithinAutoPilot())
									{
										naviMode = HomeNaviBar.Mode.BattleCommandAutoPilot;
									}
									else
									{
										naviMode = HomeNaviBar.Mode.BattleCommand;
									}
								}
							}
							else if(battleScene_.IsItemDetailViewing())
							{
								if(battleScene_.IsItemDetailEquipmentViewing())
								{
									naviMode = HomeNaviBar.Mode.BattleItemDetailEquip;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.BattleItemDetail;
								}
							}
						}
					}
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					// Falls back to Timeline when the snapshot, prepare, item detail, enemy detail
					// and top-level checks all fail.
					if(timelineScene_ != null)
					{
						if(timelineScene_.IsSnapshotViewing())
						{
							if(timelineScene_.IsSnapshotPlayerFollowing() == true)
							{
								naviMode = HomeNaviBar.Mode.TimelineSnapshotFollowing;
							}
							else if(timelineScene_.IsSnapshotPlayerFollowable() == true)
							{
								naviMode = HomeNaviBar.Mode.TimelineSnapshotFollowable;
							}
							else if(timelineScene_.IsRankingDetailViewing() == true)
							{
								naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.TimelineSnapshot;
							}
						}
						else if(timelineScene_.IsSnapshotPrepareViewing())
						{
							naviMode = HomeNaviBar.Mode.TimelineSnapshotPrepare;
						}
						else if(timelineScene_.IsItemDetailViewing())
						{
							if(timelineScene_.IsItemDetailEquipmentViewing())
							{
								naviMode = HomeNaviBar.Mode.TimelineItemDetailEquip;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.TimelineItemDetail;
							}
						}
						else if(timelineScene_.IsEnemyDetailViewing())
						{
							naviMode = HomeNaviBar.Mode.TimelineEnemyDetail;
						}
						else if(timelineScene_.IsTopLevel())
						{
							naviMode = HomeNaviBar.Mode.TimelineTop;
						}
						else
						{
							naviMode = HomeNaviBar.Mode.Timeline;
						}
					}
				}
				break;
			case MODE.FOLLOW:
				{
					// Follow and follower lists are split by top context first, then by whether
					// the context is the player's own, then following, then followable, giving
					// four bar modes per list and level.
					if(followScene_ != null)
					{
						if(followScene_.IsFollowListViewing())
						{
							if(followScene_.IsTopContext() == true)
							{
								if(followScene_.IsMyContext() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowMyFollowListTop;
								}
								else if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowListTopFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowListTopFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowListTop;
								}
							}
							else
							{
								if(followScene_.IsMyContext() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowMyFollowList;
								}
								else if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowListFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowListFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowList;
								}
							}
						}
						else if(followScene_.IsFollowerListViewing())
						{
							if(followScene_.IsTopContext() == true)
							{
								if(followScene_.IsMyContext() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowMyFollowerListTop;
								}
								else if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowerListTopFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowerListTopFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowerListTop;
								}
							}
							else
							{
								if(followScene_.IsMyContext() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowMyFollowerList;
								}
								else if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowerListFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowerListFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowOtherFollowerList;
								}
							}
						}
						else if(followScene_.IsEditListViewing())
						{
							naviMode = HomeNaviBar.Mode.FollowEdit;
						}
						else if(followScene_.IsTimelineListViewing())
						{
							// In the timeline list a stamp-sending process wins over a follow
							// process, and the remaining case uses the Transable bar modes; each
							// still splits on following and followable.
							if(followScene_.IsContextPlayerSendStampProcess() == true)
							{
								if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineSendStampFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineSendStampFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineSendStamp;
								}
							}
							else if(followScene_.IsContextPlayerFollowProcess() == true)
							{
								if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowTimeline;
								}
							}
							else
							{
								if(followScene_.IsContextPlayerFollowing() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineTransableFollowing;
								}
								else if(followScene_.IsContextPlayerFollowable() == true)
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineTransableFollowable;
								}
								else
								{
									naviMode = HomeNaviBar.Mode.FollowTimelineTransable;
								}
							}
						}
						else if(followScene_.IsSearchViewing())
						{
							naviMode = HomeNaviBar.Mode.FollowSearch;
						}
						else if(followScene_.IsStampListViewing())
						{
							naviMode = HomeNaviBar.Mode.FollowStampList;
						}
						else if(followScene_.IsSnapshotViewing())
						{
							if(followScene_.IsSnapshotPlayerFollowing() == true)
							{
								naviMode = HomeNaviBar.Mode.FollowSnapshotFollowing;
							}
							else if(followScene_.IsSnapshotPlayerFollowable() == true)
							{
								naviMode = HomeNaviBar.Mode.FollowSnapshotFollowable;
							}
							else if(followScene_.IsRankingDetailViewing() == true)
							{
								naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.FollowSnapshot;
							}
						}
						else if(followScene_.IsSnapshotPrepareViewing())
						{
							naviMode = HomeNaviBar.Mode.FollowSnapshotPrepare;
						}
						else if(followScene_.IsItemDetailViewing())
						{
							if(followScene_.IsItemDetailEquipmentViewing())
							{
								naviMode = HomeNaviBar.Mode.FollowItemDetailEquip;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.FollowItemDetail;
							}
						}
						else if(followScene_.IsEnemyDetailViewing())
						{
							naviMode = HomeNaviBar.Mode.FollowEnemyDetail;
						}
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						if(inventoryScene_.IsInventoryViewing())
						{
							if(inventoryScene_.IsInventoryCommandViewing())
							{
								naviMode = HomeNaviBar.Mode.InventoryCommand;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.Inventory;
							}
						}
						else if(inventoryScene_.IsSnapshotViewing())
						{
							if(inventoryScene_.IsRankingDetailViewing() == true)
							{
								naviMode = HomeNaviBar.Mode.TimelineRankingDetail;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.InventorySnapshot;
							}
						}
						else if(inventoryScene_.IsEquipmentViewing())
						{
							naviMode = HomeNaviBar.Mode.InventoryEquipment;
						}
						else if(inventoryScene_.IsItemDetailViewing())
						{
							if(inventoryScene_.IsItemDetailEquipmentViewing())
							{
								naviMode = HomeNaviBar.Mode.InventoryItemDetailEquip;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.InventoryItemDetail;
							}
						}
					}
				}
				break;
			case MODE.MISC:
				// Option and policy map to fixed bar modes; the mailbox depends on its command
				// view and stays None if the mailbox scene is null.
				switch((MSCSMODE)subMode)
				{
				case MSCSMODE.MISC:
					{
						naviMode = HomeNaviBar.Mode.Misc;
					}
					break;
				case MSCSMODE.OPTION:
					{
						naviMode = HomeNaviBar.Mode.MiscOption;
					}
					break;
				case MSCSMODE.POLICY:
					{
						naviMode = HomeNaviBar.Mode.MiscPolicy;
					}
					break;
				case MSCSMODE.MAILBOX:
					{
						if(mailboxScene_ != null)
						{
							if(mailboxScene_.IsCommandViewing())
							{
								naviMode = HomeNaviBar.Mode.MailboxCommand;
							}
							else
							{
								naviMode = HomeNaviBar.Mode.Mailbox;
							}
						}
					}
					break;
				}
				break;
			}

			// The chosen mode is pushed to the bar on every frame, even when unchanged.
			homeScene_.GetHomeNaviBar().SetMode(naviMode);
		}

		// ホーム画面のモードナビバー結果を対応係に処理を渡す
		private void DispatchHomeNaviBarResult()
		{
			// 戻るボタンが押されたかどうか
			bool isBackKeyDown = false;
			// On Android the Escape key is treated as the BACK button; on other platforms Escape
			// is not read here.
			if(Application.platform == RuntimePlatform.Android)
			{
				if(Input.GetKeyDown(KeyCode.Escape))
				{
					isBackKeyDown = true;
				}
			}

			// ホームUI無効の依頼処理
			// 何らかのコマンドが有効にされたとき
			int btnIdNum = (int)HomeNaviBar.BTN_ID.NUM;
			// Buttons are scanned in BTN_ID order and the loop stops at the first pressed one, so
			// at most one bar command reaches a scene per frame.
			for(int iBtn = 0; iBtn < btnIdNum; iBtn++)
			{
				bool isPressed = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)iBtn);

				// 戻るボタンがNaviBar.BTN_ID.BACKに相当する。
				if(iBtn == (int)HomeNaviBar.BTN_ID.BACK)
				{
					isPressed |= isBackKeyDown;	// Androidのみ戻るボタンを押したら相当する。
				}

				// All buttons are reset before the command is dispatched, so the same press is not
				// seen again on the next frame.
				if(isPressed == true)
				{
					// NaviBarのボタンを全て無効に
					homeScene_.GetHomeNaviBar().ResetAllButton();
					
					// 支持されたボタンをモードに渡す
					DispatchHomeNaviBarButtonCommandToScene(mode_, GetSubModeByMode(mode_), (HomeNaviBar.BTN_ID)iBtn);
					break;
				}
			}
		}

		// 支持されたボタンをモードに渡す
		private void DispatchHomeNaviBarButtonCommandToScene(MODE mode, int subMode, HomeNaviBar.BTN_ID id)
		{
			// Routes to the scene of the given mode and sub-mode; world map and town send commands
			// to their own scenes, never to townSubScene_.
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if(worldMapScene_ != null)
						{
							worldMapScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if(townScene_ != null)
						{
							townScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if(shopScene_ != null)
						{
							shopScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if(battleScene_ != null)
						{
							battleScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					if(timelineScene_ != null)
					{
						timelineScene_.DoHomeNaviBarButtonCommand(id);
					}
				}
				break;
			case MODE.FOLLOW:
				{
					if(followScene_ != null)
					{
						followScene_.DoHomeNaviBarButtonCommand(id);
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						inventoryScene_.DoHomeNaviBarButtonCommand(id);
					}
				}
				break;
			case MODE.MISC:
				switch((MSCSMODE)subMode)
				{
				case MSCSMODE.MISC:
				case MSCSMODE.OPTION:
				case MSCSMODE.POLICY:
					{
						if(miscScene_ != null)
						{
							miscScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case MSCSMODE.MAILBOX:
					{
						if(mailboxScene_ != null)
						{
							mailboxScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// クエストリスト更新を各シーンに依頼する
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="subMode"></param>
		private void DispatchSceneRefreshQuest(MODE mode, int subMode)
		{
			// Only adventure sub-modes react: world map and town refresh the town sub-scene's
			// floor list, the shop refreshes its quests, and battle and every other mode do
			// nothing.
			switch(mode)
			{
			case MODE.ADVENTURE:
				{
					switch((ADVSMODE)subMode)
					{
					case ADVSMODE.WORLDMAP:
					case ADVSMODE.TOWN:
						{
							if(townSubScene_ != null)
							{
								townSubScene_.RefreshFloorListQuest();
							}
						}
						break;
					case ADVSMODE.SHOP:
						{
							if(shopScene_ != null)
							{
								shopScene_.RefreshQuest();
							}
						}
						break;
					case ADVSMODE.BATTLE:
						break;
					default:
						break;
					}
				}
				break;
			case MODE.TIMELINE:
			case MODE.FOLLOW:
			case MODE.INVENTORY:
			case MODE.MISC:
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// アバターモデルの更新を各シーンに依頼する
		/// </summary>
		/// <param name="mode"></param>
		/// <param name="subMode"></param>
		private void DispatchSceneRefreshAvatarModel(MODE mode, int subMode)
		{
			// Shop, battle and misc do nothing; world map and town also refresh townSubScene_,
			// which is why a full walk refreshes it twice.
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if(worldMapScene_ != null)
						{
							worldMapScene_.DoRefreshAvatarModel();
						}
						if(townSubScene_ != null)
						{
							townSubScene_.DoRefreshAvatarModel();
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if(townScene_ != null)
						{
							townScene_.DoRefreshAvatarModel();
						}
						if(townSubScene_ != null)
						{
							townSubScene_.DoRefreshAvatarModel();
						}
					}
					break;
				case ADVSMODE.SHOP:
					break;
				case ADVSMODE.BATTLE:
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					if(timelineScene_ != null)
					{
						timelineScene_.DoRefreshAvatarModel();
					}
				}
				break;
			case MODE.FOLLOW:
				{
					if(followScene_ != null)
					{
						followScene_.DoRefreshAvatarModel();
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						inventoryScene_.DoRefreshAvatarModel();
					}
				}
				break;
			case MODE.MISC:
				break;
			}
		}

		// 指定モードごとの更新
		private void UpdateScene(MODE mode, int subMode)
		{
			// Called once per frame with the next mode and sub-mode; townSubScene_ is ticked
			// together with either the world map or the town.
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if(worldMapScene_ != null)
						{
							worldMapScene_.Update();
						}
						if(townSubScene_ != null)
						{
							townSubScene_.Update();
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if(townScene_ != null)
						{
							townScene_.Update();
						}
						if(townSubScene_ != null)
						{
							townSubScene_.Update();
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if(shopScene_ != null)
						{
							shopScene_.Update();
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if(battleScene_ != null)
						{
							battleScene_.Update();
						}
					}
					break;
				}
				break;
			case MODE.TIMELINE:
				{
					if(timelineScene_ != null)
					{
						timelineScene_.Update();
					}
				}
				break;
			case MODE.FOLLOW:
				{
					if(followScene_ != null)
					{
						followScene_.Update();
					}
				}
				break;
			case MODE.INVENTORY:
				{
					if(inventoryScene_ != null)
					{
						inventoryScene_.Update();
					}
				}
				break;
			case MODE.MISC:
				switch((MSCSMODE)subMode)
				{
				case MSCSMODE.MISC:
				case MSCSMODE.OPTION:
				case MSCSMODE.POLICY:
					{
						if(miscScene_ != null)
						{
							miscScene_.Update();
						}
					}
					break;
				case MSCSMODE.MAILBOX:
					{
						if(mailboxScene_ != null)
						{
							mailboxScene_.Update();
						}
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// アバターモデル観測変化処理
		/// </summary>
		private void ObserveAvatarModel()
		{
			// Runs every frame for these six scenes whatever mode is active; shop, battle, misc
			// and mailbox are not observed.
			if(townScene_ != null)
			{
				townScene_.ObserveAvatarModel();
			}
			if(worldMapScene_ != null)
			{
				worldMapScene_.ObserveAvatarModel();
			}
			if(townSubScene_ != null)
			{
				townSubScene_.ObserveAvatarModel();
			}
			if(timelineScene_ != null)
			{
				timelineScene_.ObserveAvatarModel();
			}
			if(followScene_ != null)
			{
				followScene_.ObserveAvatarModel();
			}
			if(inventoryScene_ != null)
			{
				inventoryScene_.ObserveAvatarModel();
			}
		}

		// キー入力の処理
		private void ProcKeyOperate()
		{
		}

		private bool IsStaminaViewing()
		{
			// Shows the gauge only when the raw result is true on this frame and the one before.
			// Example with raw values true, false, true, true starting from the initial true: the
			// results are true, false, false, true.
			bool beforeViewing = isStaminaViewing_;
			isStaminaViewing_ = _IsStaminaViewing();

			return (beforeViewing && isStaminaViewing_);
		}

		private bool _IsStaminaViewing()
		{
			// Called after Update has committed mode_ and advSubMode_, so it judges the mode just
			// switched to.
			MODE mode = mode_;
			switch(mode)
			{
			case MODE.ADVENTURE:
				switch(advSubMode_)
				{
				case ADVSMODE.WORLDMAP:
				case ADVSMODE.TOWN:
					{
						if(townSubScene_ != null)
						{
							// An open snapshot or party list on the town sub-scene hides the
							// gauge.
							if(townSubScene_.IsSnapshotViewing() || townSubScene_.IsPartyListViewing())
							{
								return false;
							}

							// フロアリスト表示中はフロア選択中のみ表示する。
							if(townSubScene_.IsFloorListViewing())
							{
								// While the floor list is open, the floor-select state alone
								// decides, and the dialog and scenario check below is skipped.
								return townSubScene_.IsFloorListFloorSelectViewing();
							}
						}

						// ダイアログが存在中に非表示にしている。
						if(DialogWindowMng.GetInstance().IsBusy() || EventManager.IsScenarioRunning())
						{
							// A busy dialog manager or a running scenario hides the gauge on world
							// map and town.
							return false;
						}

						return true;
					}
				}
				break;
			}

			// Every other mode and sub-mode, including shop and battle, hides the gauge.
			return false;
		}
	}
}
