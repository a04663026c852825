/*
 * Runs the inventory screen as a per-frame state machine over four views: the held-item list, the
 * player snapshot, an equipment list for one slot, and item detail. Update advances the inventory
 * step machine, then shows, hides, enables and updates every child widget, then fills the shared
 * manual popup. A pending change in nextState_ is applied only after all of that, so a view
 * requested during a frame appears on the next one. Init must run before Update or SetOperate
 * because it creates the scroll states and widgets, and Term releases them. Choosing an item in
 * the equipment list rewrites InventoryData's equipped maps and the player's data, sends the
 * change, and asks the town sequence to refresh the avatar. Slot expansion and gold purchase use
 * step_ and subStep_ together with the dialog window.
 */
namespace Pelrania {
	/// <summary>
	/// 持ち物画面
	/// </summary>
	public class InventoryScene {
		// 持ち物モード状態
		private enum State {
			/// <summary>
			/// Only Inventory has step processing in ProcState; the other three states react only
			/// to widget input inside their Setup…Disp methods.
			/// </summary>
			Inventory,       // 持ち物
			Snapshot,        // スナップショット
			Equipment,       // 装備
			ItemDetail,      // アイテム詳細
		}

		// 手順
		private const int	STEP_INVENTORY_SELECT				= 0;	// 持ち物選択
		/// <summary>
		/// Steps are only processed while state_ is Inventory. Steps 1 and 2 are the gold purchase,
		/// entered from an add-slot press when gold is short; steps 3 to 5 confirm, request and
		/// announce the slot expansion.
		/// </summary>
		private const int	STEP_INVENTORY_BUY_GOLD_CONFIRM		= 1;	// ゴールド購入確認
		private const int	STEP_INVENTORY_BUY_GOLD_EXECUTE		= 2;	// ゴールド購入決行
		private const int	STEP_INVENTORY_ADD_SLOT_CONFIRM		= 3;	// スロット拡張確認
		private const int	STEP_INVENTORY_ADD_SLOT_EXECUTE		= 4;	// スロット拡張決行
		private const int	STEP_INVENTORY_ADD_SLOT_NOTIFY		= 5;	// スロット拡張完了通知

		// メンバ
		private InventoryBanner			banner_;			// バナー
		private InventoryMenu			menu_;				// メニュー
		/// <summary>
		/// The held-item list and the equipment list are the same class built in different modes,
		/// each with its own scroll state.
		/// </summary>
		private InventoryStockList		stockList_;			// 持ち物リスト
		private TimelineSnapshotDisplay	snapshot_;			// スナップショット表示
		private InventoryStockList		equipList_;			// 装備リスト
		private TimelineItemDisplay		itemDisp_;			// アイテム表示
		private CommonBg				bg_;				// 背景
		private DialogWindow			dlgWin_;			// ダイアログウィンドウ
		private TextTagParser			parser_;			// テキストタグパーサー
		/// <summary>
		/// Two separate scroll states; ChangeState never touches them, so each list's scroll
		/// position is independent of the other.
		/// </summary>
		private ScrollInfo				stockScrollInfo_;	// リストスクロール情報
		private ScrollInfo				equipScrollInfo_;	// リストスクロール情報
		private bool					isDisp_;			// 表示フラグ
		private bool					isOperate_;			// 動作フラグ
		private State					state_;				// 状態
		/// <summary>
		/// Written by button and list handlers during the frame and applied by Update only after
		/// every display setup has run.
		/// </summary>
		private State					nextState_;			// 次状態
		/// <summary>
		/// Stored when entering ItemDetail, so BACK returns to whichever of Inventory, Snapshot or
		/// Equipment opened it.
		/// </summary>
		private State					prevState_;			// 前状態
		private int						step_;				// 手順
		/// <summary>
		/// Phase inside a step, reset to 0 by ChangeStep and ChangeState; phase 0 starts a dialog
		/// or request and phase 1 waits for it.
		/// </summary>
		private int						subStep_;			// サブ手順
		/// <summary>
		/// Recomputed each frame: SetupDisp clears it, either list sets it while scrolling, and
		/// SetupDialogWindowDisp applies it last.
		/// </summary>
		private bool					isDlgWinConceal_;	// ダイアログウィンドウ隠蔽フラグ
		/// <summary>
		/// Item shown by the item detail view, taken from the held-item list, the equipment list or
		/// a snapshot slot.
		/// </summary>
		private EquipmentData			selectEquip_;		// 選択装備データ
		/// <summary>
		/// Product chosen in the buy-gold dialog, kept from the confirm step to the execute step.
		/// </summary>
		private string					productID_;         // 商品ID

		// コンストラクタ
		public InventoryScene() {
		}

		// 更新処理
		public void Update() {
			// 状態処理
			ProcState();
			// 表示セットアップ
			SetupDisp();
			// マニュアルポップアップセットアップ
			SetupManualPopup();
			// 状態変更
			if (nextState_ != state_) {
				// ChangeState also resets step_ and subStep_, so leaving Inventory drops any step
				// in progress and returning starts at the select step.
				ChangeState(nextState_);
			}
		}

		// 初期化
		public void Init() {
			// リストスクロール情報オブジェクト作成
			stockScrollInfo_ = new ScrollInfo();
			// The scroll states are created first because SetOperate(false), called later in Init,
			// and both list setups use them directly.
			solritor.Debug.Assert(stockScrollInfo_ != null);
			// リストスクロール情報オブジェクト作成
			equipScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(equipScrollInfo_ != null);
			// バナー作成
			CreateBanner();
			// 持ち物リスト作成
			CreateStockList();
			// スナップショット表示作成
			CreateSnapshotDisplay();
			// 装備リスト作成
			CreateEquipmentList();
			// アイテム表示作成
			CreateItemDisplay();
			// 背景作成
			CreateBg();
			// ダイアログウィンドウ作成
			CreateDialogWindow();
			// テキストタグパーサー作成
			CreateTagParser();
			// UI有効設定
			SetUIEnable(false);
			// 表示設定
			SetDisp(false);
			// 動作設定
			SetOperate(false);
			// 状態変更
			ChangeState(State.Inventory);
			// 次状態設定
			nextState_ = state_;
			// 前状態設定
			prevState_ = state_;
			// ダイアログウィンドウ隠蔽フラグ設定
			isDlgWinConceal_ = false;
			// 選択装備データ設定
			selectEquip_ = null;
			// 商品ID設定
			productID_ = null;
			// 表示セットアップ
			SetupDisp();
		}

		// 終了処理
		public void Term() {
			// テキストタグパーサー削除
			DestroyTagParser();
			// ダイアログウィンドウ削除
			DestroyDialogWindow();
			// 背景削除
			DestroyBg();
			// アイテム表示削除
			DestroyItemDisplay();
			// 装備リスト削除
			DestroyEquipmentList();
			// スナップショット表示削除
			DestroySnapshotDisplay();
			// 持ち物リスト削除
			DestroyStockList();
			// バナー削除
			DestroyBanner();
			// リストスクロール情報オブジェクト削除
			equipScrollInfo_ = null;
			// リストスクロール情報オブジェクト削除
			stockScrollInfo_ = null;
		}

		// UI有効設定
		public void SetUIEnable(bool isUIEnable) {
			// Each widget is skipped when null, so the call has no effect on widgets not yet
			// created or already destroyed.
			if (banner_ != null) {
				// バナーUI有効設定
				banner_.SetUIEnable(isUIEnable);
			}
			if (stockList_ != null) {
				// 持ち物リストUI有効設定
				stockList_.SetUIEnable(isUIEnable);
			}
			if (snapshot_ != null) {
				// スナップショット表示UI有効設定
				snapshot_.SetUIEnable(isUIEnable);
			}
			if (equipList_ != null) {
				// 装備リストUI有効設定
				equipList_.SetUIEnable(isUIEnable);
			}
			if (itemDisp_ != null) {
				// アイテム表示UI有効設定
				itemDisp_.SetUIEnable(isUIEnable);
			}
			if (bg_ != null) {
				// 背景UI有効設定
				bg_.SetUIEnable(isUIEnable);
			}
			if (dlgWin_ != null) {
				// ダイアログウィンドウUI有効設定
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}

		// 表示設定
		public void SetDisp(bool isDisp) {
			// The one-argument form never uses immediate mode.
			SetDisp(isDisp, false);
		}
		public void SetDisp(bool isDisp, bool isImmediately) {
			// 表示フラグ設定
			isDisp_ = isDisp;
			// A view is shown only when the flag is on and its state is current. The banner always
			// passes true for immediate mode whatever isImmediately is; background and dialog
			// follow isDisp_ alone.
			if (banner_ != null) {
				// バナー表示設定
				banner_.SetDisp((isDisp_ && IsInventoryViewing()), true);
			}
			if (stockList_ != null) {
				// 持ち物リスト表示設定
				stockList_.SetDisp((isDisp_ && IsInventoryViewing()), isImmediately);
			}
			if (snapshot_ != null) {
				// スナップショット表示
				snapshot_.SetDisp((isDisp_ && IsSnapshotViewing()), isImmediately);
			}
			if (equipList_ != null) {
				// 装備リスト表示
				equipList_.SetDisp((isDisp_ && IsEquipmentViewing()), isImmediately);
			}
			if (itemDisp_ != null) {
				// アイテム表示設定
				itemDisp_.SetDisp((isDisp_ && IsItemDetailViewing()), isImmediately);
			}
			if (bg_ != null) {
				// 背景表示
				bg_.SetDisp(isDisp_, isImmediately);
			}
			if (dlgWin_ != null) {
				// ダイアログウィンドウ表示設定
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}

		// 動作設定
		public void SetOperate(bool isOperate) {
			// 動作フラグ設定
			isOperate_ = isOperate;
			// Turning operation off resets touch state on both scroll states, which needs Init to
			// have created them.
			if (isOperate_ == false) {
				stockScrollInfo_.ResetTouchState();
				equipScrollInfo_.ResetTouchState();
			}
		}

		// ホームナビゲーションボタンコマンド実行
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
			// BACK steps back one level (ItemDetail to prevState_, Equipment to Snapshot, Snapshot
			// to Inventory) and EQUIP opens the snapshot from Inventory; other button IDs do
			// nothing.
			switch (state_) {
			case State.Inventory:
				if (id == HomeNaviBar.BTN_ID.BACK) {
					// BACK only acts while a confirm dialog is waiting; in the select, execute or
					// notify steps it is ignored.
					if (step_ == STEP_INVENTORY_BUY_GOLD_CONFIRM
							|| step_ == STEP_INVENTORY_ADD_SLOT_CONFIRM) {
						// キャンセル
						dlgWin_.CancelDialog();
						// ChangeStep resets subStep_, so the next add-slot press opens a fresh
						// dialog.
						ChangeStep(STEP_INVENTORY_SELECT);
					}
				} else if (id == HomeNaviBar.BTN_ID.EQUIP) {
					// スナップショット状態に
					nextState_ = State.Snapshot;
				}
				break;
			case State.Snapshot:
				if (id == HomeNaviBar.BTN_ID.BACK) {
					// Ranking is a sub-view inside the snapshot widget, so BACK first closes it
					// without leaving the Snapshot state.
					if (snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking) {
						// スナップショット表示に戻す
						snapshot_.ChangeState(TimelineSnapshotDisplay.State.Snapshot);
					} else {
						// 持ち物状態に
						nextState_ = State.Inventory;
					}
				}
				break;
			case State.Equipment:
				if (id == HomeNaviBar.BTN_ID.BACK) {
					// スナップショット状態に
					nextState_ = State.Snapshot;
				}
				break;
			case State.ItemDetail:
				if (id == HomeNaviBar.BTN_ID.BACK) {
					// 前状態に
					nextState_ = prevState_;
				}
				break;
			default:
				break;
			}
		}
		
		// アバターモデル更新処理
		public void DoRefreshAvatarModel() {
			// スナップショット表示
			if (snapshot_ != null) {
				// Rebuilds views that depend on the current equipment; the equipment list is
				// rebuilt only while it is being viewed.
				snapshot_.Refresh();
			}
			// 持ち物リスト
			if (stockList_ != null) {
				stockList_.SetupList();
			}
			// 装備リスト
			if (IsEquipmentViewing()) {
				if (equipList_ != null) {
					equipList_.SetupList();
				}
			}
		}

		// アバターモデルの監視を行う
		public void ObserveAvatarModel(){
			// スナップショット表示
			if (snapshot_ != null) {
				// Forwards avatar model watching to the snapshot, the only view shown here that
				// takes part.
				snapshot_.ObserveAvatarModel();
			}
		}

		// リスト設定
		public void SetupList() {
			// 持ち物リスト
			if (stockList_ != null) {
				// Rebuilds only the held-item list, not the equipment list.
				stockList_.SetupList();
			}
		}

		// 表示設定
		private void SetupDisp() {
			// ダイアログウィンドウ隠蔽フラグ初期化
			isDlgWinConceal_ = false;
			// バナー表示設定
			SetupBannerDisp();
			// 持ち物リスト表示設定
			SetupStockListDisp();
			// スナップショット表示設定
			SetupSnapshotDisplayDisp();
			// 装備リスト表示設定
			SetupEquipmentListDisp();
			// アイテム表示設定
			SetupItemDisplayDisp();
			// 背景表示設定
			SetupBgDisp();
			// ダイアログウィンドウ表示設定
			SetupDialogWindowDisp();
		}

		// マニュアルポップアップ表示設定
		private void SetupManualPopup() {
			// With nothing supplying a target, including while hidden, the popup gets a null item,
			// a zero position and a null param.
			string itemID = null;
			object param = null;
			UnityEngine.Vector3 pos = UnityEngine.Vector3.zero;
			if (isDisp_ == true) {
				if (snapshot_ != null && IsSnapshotViewing() == true) {
					itemID = snapshot_.GetManualItemID();
					pos = snapshot_.GetManualPos();
					param = snapshot_.GetManualParam();
				}
				// Only one state is current, so at most one branch runs; item detail supplies no
				// param, so param stays null.
				if (itemDisp_ != null && IsItemDetailViewing() == true) {
					itemID = itemDisp_.GetManualItemID();
					pos = itemDisp_.GetManualPos();
				}
			}
			// Requires the current sequence to be a TownSeqObj; the as cast yields null for any
			// other sequence type.
			TownSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
			seqObj.GetHomeScene().GetManualPopup().SetItemID(itemID);
			seqObj.GetHomeScene().GetManualPopup().SetPos(pos);
			seqObj.GetHomeScene().GetManualPopup().SetParam(param);
		}

		// 持ち物リストを操作中かどうか
		private bool IsStockListCovererOperating() {
			// True when the banner, the dialog or either list's scroll bar is being operated; both
			// list setups then stop feeding touches to their scroll states.
			if (banner_ != null) {
				// バナー操作中なら有効
				if (banner_.IsOperating() == true) {
					return true;
				}
			}
			if (dlgWin_ != null) {
				// ダイアログウィンドウ操作中なら有効
				if (dlgWin_.IsOperating() == true) {
					return true;
				}
			}
			if (stockList_ != null ) {
				// スクロールバー操作中なら有効
				if (stockList_.IsScrollBarOperating() == true) {
					return true;
				}
			}
			if (equipList_ != null) {
				// スクロールバー操作中なら有効
				if (equipList_.IsScrollBarOperating() == true) {
					return true;
				}
			}
			return false;
		}

		// バナー作成
		private void CreateBanner() {
			// バナー削除
			DestroyBanner();
			// バナー作成
			banner_ = new InventoryBanner();
			solritor.Debug.Assert(banner_ != null);
			// バナーメッセージモード設定
			banner_.SetBannerMessageMode(InventoryBanner.BannerMessageMode.Inventory);
		}

		// バナー削除
		private void DestroyBanner() {
			if (banner_ != null) {
				// バナー終了処理
				banner_.PreDestroy();
				// バナー削除
				banner_ = null;
			}
		}

		// バナー表示設定
		private void SetupBannerDisp() {
			// When the game object exists and the banner should be hidden, it is deactivated and
			// the method returns before SetDisp, SetOperate and Update, so a hidden banner gets no
			// update. When no game object exists yet, those calls still run. The other widget
			// setups follow the same pattern.
			if (banner_ != null) {
				// バナーゲームオブジェクト存在
				if (banner_.GetGameObject() != null) {
					// 表示フラグor持ち物中なら無効
					if (isDisp_ == false || IsInventoryViewing() == false) {
						// バナーゲームオブジェクト非アクティブ化
						banner_.GetGameObject().SetActive(false);
						return;
					} else {
						// バナーゲームオブジェクトアクティブ化
						banner_.GetGameObject().SetActive(true);
					}
				}
			}
			if (banner_ != null) {
				// バナー表示設定
				banner_.SetDisp(isDisp_ && IsInventoryViewing());
				// バナー動作設定 持ち物中なら有効
				banner_.SetOperate(isOperate_ && IsInventoryViewing());
				// バナー更新処理
				banner_.Update();
			}
		}

		// メニュー作成
		private void CreateMenu() {
			// メニュー削除
			DestroyMenu();
			// メニュー作成
			menu_ = new InventoryMenu();
			solritor.Debug.Assert(menu_ != null);
		}

		// メニュー削除
		private void DestroyMenu() {
			if (menu_ != null) {
				// メニュー終了処理
				menu_.PreDestroy();
				// メニュー削除
				menu_ = null;
			}
		}

		// メニュー表示設定
		private void SetupMenuDisp() {
			// Same show and early-return pattern as the banner, plus pushing the current gold from
			// InventoryData before each update.
			if (menu_ != null) {
				// メニューゲームオブジェクト存在
				if (menu_.GetGameObject() != null) {
					// 表示フラグor持ち物中なら無効
					if (isDisp_ == false || IsInventoryViewing() == false) {
						// メニューゲームオブジェクト非アクティブ化
						menu_.GetGameObject().SetActive(false);
						return;
					} else {
						// メニューゲームオブジェクトアクティブ化
						menu_.GetGameObject().SetActive(true);
					}
				}
			}
			if (menu_ != null) {
				// 表示設定
				menu_.SetDisp(isDisp_ && IsInventoryViewing());
				// 動作設定 持ち物中なら有効
				menu_.SetOperate(isOperate_ && IsInventoryViewing());
				// ゴールド更新
				menu_.SetGold(InventoryData.Inventory.Gold);
				// 更新処理
				menu_.Update();
			}
		}

		// 持ち物リスト作成
		private void CreateStockList() {
			// 持ち物リスト削除
			DestroyStockList();
			// 持ち物リスト作成
			stockList_ = new InventoryStockList(InventoryStockList.Mode.Inventory);
			solritor.Debug.Assert(stockList_ != null);
		}

		// 持ち物リスト削除
		private void DestroyStockList() {
			if (stockList_ != null) {
				// 持ち物リスト終了処理
				stockList_.PreDestroy();
				// 持ち物リスト削除
				stockList_ = null;
			}
		}

		// 持ち物リスト表示設定
		private void SetupStockListDisp() {
			// Same show and early-return pattern: while not viewing Inventory, scrolling, item
			// selection and limit updates are all skipped.
			if (stockList_ != null) {
				// 持ち物リストゲームオブジェクト存在
				if (stockList_.GetGameObject() != null) {
					// 表示フラグor持ち物中なら無効
					if (isDisp_ == false || IsInventoryViewing() == false) {
						// 持ち物リストゲームオブジェクト非アクティブ化
						stockList_.GetGameObject().SetActive(false);
						return;
					} else {
						// 持ち物リストゲームオブジェクトアクティブ化
						stockList_.GetGameObject().SetActive(true);
					}
				}
			}
			// スクロール情報更新
 			if (isOperate_ == true && IsStockListCovererOperating() == false) {
				// Touches move the list only while the scene operates and no covering element has
				// them; otherwise touch state is reset.
				stockScrollInfo_.Update();
			} else {
				stockScrollInfo_.ResetTouchState();
			}
			if (stockList_ != null) {
				if (stockList_.IsScrollBarDragging() == true) {
					UnityEngine.Rect scrollLimit = stockScrollInfo_.GetScrollLimit();
					UnityEngine.Vector2 dragRatio = stockList_.GetScrollBarDraggingPosRatio();
					// Maps the drag ratio, clamped to -1..0, linearly onto the limit: -1 gives
					// yMin and 0 gives yMax. With yMin -800 and yMax 0, a ratio of -0.25 gives
					// -800 + 800 × 0.75 = -600.
					float yDragRatio = UnityEngine.Mathf.Clamp(dragRatio.y, -1.0f, 0.0f);
					stockScrollInfo_.SetScrollPos(new UnityEngine.Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (yDragRatio + 1.0f)));
				}
				// When a scroll completes, all list buttons are reset.
				if (stockScrollInfo_.IsScrollDone() == true) {
					stockList_.ResetAllButton();
				}
				// Hides the dialog while the list is scrolling; it is shown again on the first
				// frame that no list sets the flag.
				if (stockScrollInfo_.IsScrolling() == true) {
					// ダイアログウィンドウ隠蔽
					isDlgWinConceal_ = true;
				}
				// 表示設定
				stockList_.SetDisp(isDisp_ && IsInventoryViewing());
				// 動作設定 持ち物中で、ダイアログウィンドウ終了中なら有効
				stockList_.SetOperate(isOperate_ && IsInventoryViewing() && !IsDialogWindowBusy());
				// スクロール位置設定
				stockList_.SetScrollPos(stockScrollInfo_.GetScrollPos());
				// 更新処理
				stockList_.Update();
				// The decide flag is cleared before use so one tap opens detail only once; entries
				// with an empty item ID are ignored.
				if (stockList_.IsIconButtonDecide() == true) {
					stockList_.ResetIconButtonDecide();
					if (string.IsNullOrEmpty(stockList_.GetResultItemID()) == false) {
						SoundManager.Play("KET01");
						selectEquip_ = stockList_.GetResultEquipmentData();
						// When the list has no equipment data for the entry, a new EquipmentData
						// is built from the item ID and key, and CompleteProperty is called on it
						// before detail is shown.
						if (selectEquip_ == null) {
							string itemID = stockList_.GetResultItemID();
							string itemKey = stockList_.GetResultItemKey();
							selectEquip_ = new EquipmentData(itemID, itemKey);
							selectEquip_.CompleteProperty();
						}
						// prevState_ becomes Inventory, so BACK from detail returns to this list.
						prevState_ = state_;
						nextState_ = State.ItemDetail;
					}
				}
				// スクロール範囲設定
				stockScrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
				// スクロール範囲適用
				stockScrollInfo_.ApplyScrollLimit();
			}
		}

		// スナップショット表示作成
		private void CreateSnapshotDisplay() {
			// スナップショット表示削除
			DestroySnapshotDisplay();
			// スナップショット表示作成
			snapshot_ = new TimelineSnapshotDisplay();
			solritor.Debug.Assert(snapshot_ != null);
		}

		// スナップショット表示削除
		private void DestroySnapshotDisplay() {
			if (snapshot_ != null) {
				// スナップショット表示終了処理
				snapshot_.PreDestroy();
				// スナップショット表示削除
				snapshot_ = null;
			}
		}

		// スナップショット表示表示設定
		private void SetupSnapshotDisplayDisp() {
			// Same show and early-return pattern as the banner; the snapshot is given player data
			// and the equip-change flag every frame it is shown.
			if (snapshot_ != null) {
				// スナップショット表示ゲームオブジェクト存在
				if (snapshot_.GetGameObject() != null) {
					// 表示フラグorスナップショット中なら無効
					if (isDisp_ == false || IsSnapshotViewing() == false) {
						// スナップショット表示ゲームオブジェクト非アクティブ化
						snapshot_.GetGameObject().SetActive(false);
						return;
					} else {
						// スナップショット表示ゲームオブジェクトアクティブ化
						snapshot_.GetGameObject().SetActive(true);
					}
				}
			}
			if (snapshot_ != null) {
				// 装備変更可能か
				TownSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
				// Whether equipment may be changed is taken from the town sequence each frame, so
				// the answer can change while the snapshot is open.
				bool isEquipChangable = seqObj.IsEquipChangable();
				// スナップショット表示設定
				snapshot_.SetDisp(isDisp_ && IsSnapshotViewing());
				// スナップショット動作設定 スナップショット中なら有効
				snapshot_.SetOperate(isOperate_ && IsSnapshotViewing());
				// スナップショットプレイヤーデータ設定
				snapshot_.SetPlayerData(PlayerMng.GetInstance().MyPlayer);
				// スナップショット装備変更可能設定
				snapshot_.SetEquipChangable(isEquipChangable);
				// スナップショット更新処理
				snapshot_.Update();
				// Checks button IDs 0, 1 and 2 in order and handles at most one per frame because
				// of the break.
				for (int i = 0; i < 3; i++) {
					// スナップショットボタン決定設定取得
					if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i) == true) {
						// スナップショットボタン決定設定
						snapshot_.ResetAllButton();
						// スナップショットボタン装備スロット取得
						PlayerEquipSlot equipSlot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
						// 装備変更可能
						if (snapshot_.IsEquipChangable()) {
							// The list gets the slot and is rebuilt before the state switches, so
							// it already holds that slot's items on its first shown frame.
							SoundManager.Play("KET02");
							// 装備リストに装備スロット設定
							if (equipList_ != null) {
								equipList_.SetEquipSlot(equipSlot);
								// 装備リスト更新処理
								equipList_.SetupList();
							}
							// 状態変更：装備に
							nextState_ = State.Equipment;
						}
						// 装備変更不可
						else {
							// When changes are not allowed, the slot's current equipment is shown
							// read-only in item detail; an empty slot or empty ID only plays the
							// sound.
							SoundManager.Play("KET01");
							// プレイヤーデータ取得
							PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
							if (playerData != null) {
								// 装備データ取得
								EquipmentData equip = playerData.GetEquip(equipSlot);
								if (equip != null) {
									// 装備ID存在確認
									if (string.IsNullOrEmpty(equip.EquipmentID) == false) {
										// 選択装備データ設定
										selectEquip_ = equip;
										// 前状態更新
										prevState_ = state_;
										// 状態変更：アイテム詳細に
										nextState_ = State.ItemDetail;
									}
								}
							}
						}
						break;
					}
				}
			}
		}

		// 装備リスト作成
		private void CreateEquipmentList() {
			// 装備リスト削除
			DestroyEquipmentList();
			// 装備リスト作成
			equipList_= new InventoryStockList(InventoryStockList.Mode.Equipment);
			solritor.Debug.Assert(equipList_ != null);
		}

		// 装備リスト削除
		private void DestroyEquipmentList() {
			if (equipList_ != null) {
				// 装備リスト終了処理
				equipList_.PreDestroy();
				// 装備リスト削除
				equipList_ = null;
			}
		}

		// 装備リスト表示設定
		private void SetupEquipmentListDisp() {
			// Same show and early-return pattern as the banner, for the Equipment state.
			if (equipList_ != null) {
				// 装備リストゲームオブジェクト存在
				if (equipList_.GetGameObject() != null) {
					// 表示フラグor装備中なら無効
					if (isDisp_ == false || IsEquipmentViewing() == false) {
						// 装備リストゲームオブジェクト非アクティブ化
						equipList_.GetGameObject().SetActive(false);
						return;
					} else {
						// 装備リストゲームオブジェクトアクティブ化
						equipList_.GetGameObject().SetActive(true);
					}
				}
			}
			// スクロール情報更新
 			if (isOperate_ == true && IsStockListCovererOperating() == false) {
				// Uses the same covering check as the held-item list, so either list's scroll bar
				// suspends touches for both.
				equipScrollInfo_.Update();
			} else {
				equipScrollInfo_.ResetTouchState();
			}
			if (equipList_ != null) {
				if (equipList_.IsScrollBarDragging() == true) {
					UnityEngine.Rect scrollLimit = equipScrollInfo_.GetScrollLimit();
					UnityEngine.Vector2 dragRatio = equipList_.GetScrollBarDraggingPosRatio();
					float yDragRatio = UnityEngine.Mathf.Clamp(dragRatio.y, -1.0f, 0.0f);
					equipScrollInfo_.SetScrollPos(new UnityEngine.Vector2(0.0f, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (yDragRatio + 1.0f)));
				}
				if (equipScrollInfo_.IsScrollDone() == true) {
					equipList_.ResetAllButton();
				}
				if (equipScrollInfo_.IsScrolling() == true) {
					// ダイアログウィンドウ隠蔽
					isDlgWinConceal_ = true;
				}
				// 表示設定
				equipList_.SetDisp(isDisp_ && IsEquipmentViewing());
				// 動作設定 装備中なら有効
				equipList_.SetOperate(isOperate_ && IsEquipmentViewing());
				// スクロール位置設定
				equipList_.SetScrollPos(equipScrollInfo_.GetScrollPos());
				// 更新処理
				equipList_.Update();
				// 決定リストアイコン
				if (equipList_.IsDecide() == true) {
					// Finds what the chosen slot holds now, replaces it in InventoryData's two
					// equipped maps, which are keyed by item key (one to the slot, one to the
					// data), then copies the change into PlayerData and sends it.
					equipList_.ResetDecide();
					SoundManager.Play("KET02");
					// 装備スロット取得
					PlayerEquipSlot changingEquipSlot = equipList_.GetEquipSlot();
					// 装着装備ID名初期化
					string changingEquippedId = string.Empty;
					// 装着中の装備品ID名取得
					//   換装対象となる IDと装着中の装備品IDが異なるかをチェックするために取得
					string equippedId = string.Empty;
					InventoryData inventoryData = InventoryData.Inventory;
					// The slot map goes from key to slot, so finding a slot's occupant means
					// scanning for the matching value; the first match is used.
					foreach (var pair in inventoryData.EquippedEquipmentSlots) {	// NULLCHECKED
						if (pair.Value == changingEquipSlot) {
							equippedId = pair.Key;
							break;
						}
					}
					if (string.IsNullOrEmpty(equippedId) == false) {
						// Reads the occupant's equipment ID; a null entry leaves
						// changingEquippedId empty.
						foreach (var pair in inventoryData.EquippedEquipmentItems) {	// NULLCHECKED
							if (pair.Key == equippedId) {
								if (pair.Value != null) {
									EquipmentData equipmentData = pair.Value as EquipmentData;
									changingEquippedId = equipmentData.EquipmentID;
								}
								break;
							}
						}
					}
					// An empty result key means the player chose to unequip the slot.
					string changingItemId = equipList_.GetResultItemID();
					string changingItemKey = equipList_.GetResultItemKey();
					// otherSlot and isDelHand are only meaningful after a hand slot is changed;
					// otherSlot is read only when isDelHand is true, and that is set only after
					// otherSlot is assigned.
					PlayerEquipSlot otherSlot = PlayerEquipSlot.Body;
					string otherHandkey = null;
					bool isDelHand = false;
					// 換装対象となる IDと装着中の装備品IDが異なるかをチェック
					if (changingItemId != changingEquippedId || changingItemKey != equippedId) {
						// 手持ち装備データ取得
						System.Collections.Generic.Dictionary<string, EquipmentData> equipments = inventoryData.GetEquipmentItems();
						// 装着中の装備品を外す
						if (string.IsNullOrEmpty(equippedId) == false) {	// NULLCHECKED
							// The old occupant leaves both maps together so they stay keyed alike.
							inventoryData.EquippedEquipmentItems.Remove(equippedId);
							inventoryData.EquippedEquipmentSlots.Remove(equippedId);
						}
						// When the key is empty, the slot is left empty and only the removal is
						// sent.
						if (string.IsNullOrEmpty(changingItemKey) == false) {
							// 新しい装備品を装着する
							EquipmentData changingEquipmentData = equipments[changingItemKey];
							// The new item enters both maps under its item key.
							inventoryData.EquippedEquipmentItems.Add(changingItemKey, changingEquipmentData);
							inventoryData.EquippedEquipmentSlots.Add(changingItemKey, changingEquipSlot);
							
							// 手持ちスロットか
							if ((changingEquipSlot == PlayerEquipSlot.LeftHand)
								|| (changingEquipSlot == PlayerEquipSlot.RightHand)) {
								// 左右 どちらのハンドかをチェック
								otherSlot = (changingEquipSlot == PlayerEquipSlot.LeftHand) ? PlayerEquipSlot.RightHand : PlayerEquipSlot.LeftHand;
								//左右 もう一方のハンド Keyを検索
								foreach (var pair in inventoryData.EquippedEquipmentSlots) {	// NULLCHECKED
									// Scans after the new entry is added; that entry carries the
									// changing slot, so it never matches the opposite hand.
									if (pair.Value == otherSlot) {
										otherHandkey = pair.Key;
										break;
									}
								}
								
								// The other hand is cleared when the new item is two-handed or the
								// other hand holds a two-handed item. For example, a one-handed
								// item in RightHand beside a two-handed item in LeftHand frees
								// LeftHand, while two one-handed items both stay.
								if ( (changingEquipmentData.TwoHanded == true) 	// 装備変更中の武器は両手持ち武器か
									// 片手 もう一方が両手装備
									|| ( (string.IsNullOrEmpty(otherHandkey) == false)
										&& (inventoryData.EquippedEquipmentItems.ContainsKey(otherHandkey))
										&& (inventoryData.EquippedEquipmentItems[otherHandkey] != null)
										&& (inventoryData.EquippedEquipmentItems[otherHandkey].TwoHanded == true))
								) {
									// もう一方の手持ち装備を外す
									// 現状態では otherHandのキーチェックが保証しない。
									if (string.IsNullOrEmpty(otherHandkey) == false) {	// NULLCHECKED
										// isDelHand is set only when an entry was actually
										// removed, so PlayerData clears the other hand only in
										// that case.
										inventoryData.EquippedEquipmentItems.Remove(otherHandkey);
										inventoryData.EquippedEquipmentSlots.Remove(otherHandkey);
										isDelHand = true;
									}
								}
							}
						}

						// 換装通信リクエスト送信
						inventoryData.SendEquipEquippedEquipmentsRequest();
						// プレイヤーデータ取得
						PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
						// Changes PlayerData locally without waiting for a server reply.
						if (playerData != null) {
							// プレイヤーデータも更新してしまう。
							// こうすることでセーブ時の通信があるまでは、サーバー上のステータスが古いまま
							// なので、サーバー上のステータスで制約されるアイテム使用が反映されないことがなくなる。
							// また、外から外れる設定は、新規が存在しない場合のみ設定
							EquipmentData equipData;
							// An EquipmentData with empty ID and key is what this code uses for an
							// empty slot.
							if (string.IsNullOrEmpty(changingItemKey) == false) {
								equipData = equipments[changingItemKey];
							} else {
								// 装備無しのデータを設定
								equipData = new EquipmentData(string.Empty, string.Empty);
							}
							playerData.SetEquip(changingEquipSlot, equipData);
							
							// The opposite hand gets the same empty data when it was cleared
							// above.
							if (isDelHand == true) {
								// もう一方の手が外される場合はブランクデータを設定
								playerData.SetEquip(otherSlot, new EquipmentData(string.Empty, string.Empty));			// NULLCHECKED
							}
							// 装備してないと解除されるHP・EPドレインの計算をするためにここでも計算しておく
							playerData.SetupConsumableStatus(true);
						}
						// プレイヤーパーティデータ保存・再セットアップ
						// ・プレイヤーデータが装着更新されたので、ブレンドなどの処理も変わる
						PlayerDataHelper.SaveAndSetupReplicaParty();
						// アバターモデル再取得通知
						TownSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
						// Other views, including this scene's DoRefreshAvatarModel when the
						// sequence passes the notice on, pick up the new look from this call.
						seqObj.NotifyRefreshAvatarModel();
					}
					// 状態変更：スナップショットに
					nextState_ = State.Snapshot;
				} else if (equipList_.IsIconButtonDecide() == true) {
					// Checked only when no equip decision happened this frame. Unlike the
					// held-item list, selectEquip_ takes whatever the list returns, with no
					// fallback construction.
					equipList_.ResetIconButtonDecide();
					if (string.IsNullOrEmpty(equipList_.GetResultItemID()) == false) {
						SoundManager.Play("KET01");
						selectEquip_ = equipList_.GetResultEquipmentData();
						prevState_ = state_;
						nextState_ = State.ItemDetail;
					}
				}
				// スクロール範囲設定
				equipScrollInfo_.SetScrollLimit(equipList_.GetScrollLimitRect());
				// スクロール範囲適用
				equipScrollInfo_.ApplyScrollLimit();
			}
		}

		// アイテム表示作成
		private void CreateItemDisplay() {
			// アイテム表示削除
			DestroyItemDisplay();
			// アイテム表示作成
			itemDisp_ = new TimelineItemDisplay();
			solritor.Debug.Assert(itemDisp_ != null);
			// アイテム表示：ノーマルモード設定
			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
		}

		// アイテム表示削除
		private void DestroyItemDisplay() {
			if (itemDisp_ != null) {
				// アイテム表示終了処理
				itemDisp_.PreDestroy();
				// アイテム表示削除
				itemDisp_ = null;
			}
		}

		// アイテム表示表示設定
		private void SetupItemDisplayDisp() {
			if (itemDisp_ != null) {
				// アイテム表示ゲームオブジェクト存在
				if (itemDisp_.GetGameObject() != null) {
					// 表示フラグorアイテム詳細中なら無効
					if (isDisp_ == false || IsItemDetailViewing() == false) {
						// アイテム表示ゲームオブジェクト非アクティブ化
						itemDisp_.GetGameObject().SetActive(false);
						return;
					} else {
						// アイテム表示ゲームオブジェクトアクティブ化
						itemDisp_.GetGameObject().SetActive(true);
					}
				}
			}
			if (itemDisp_ != null) {
				// アイテム表示設定
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
				// アイテム動作設定 アイテム詳細中なら有効
				itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
				// アイテム表示装備データ設定
				itemDisp_.SetEquipmentData(selectEquip_);
				// アイテム表示更新処理
				itemDisp_.Update();
				// 完了済みクエストセットアップ
				QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
		}

		// 背景作成
		private void CreateBg() {
			// 背景削除
			DestroyBg();
			// 背景作成
			bg_ = new CommonBg();
			solritor.Debug.Assert(bg_ != null);
		}

		// 背景削除
		private void DestroyBg() {
			if (bg_ != null) {
				// 背景終了処理
				bg_.PreDestroy();
				// 背景削除
				bg_ = null;
			}
		}

		// 背景表示設定
		private void SetupBgDisp() {
			// The background follows the display and operate flags alone, whatever the state.
			if (bg_ != null) {
				// 背景表示
				bg_.SetDisp(isDisp_);
				// 背景動作設定
				bg_.SetOperate(isOperate_);
				// 背景更新処理
				bg_.Update();
			}
		}

		// ダイアログウィンドウ作成
		private void CreateDialogWindow() {
			// ダイアログウィンドウ削除
			DestroyDialogWindow();
			// ダイアログウィンドウ作成
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow();
			// The window comes from the dialog manager and goes back to it in DestroyDialogWindow,
			// not through PreDestroy.
			solritor.Debug.Assert(dlgWin_ != null);
		}

		// ダイアログウィンドウ削除
		private void DestroyDialogWindow() {
			if (dlgWin_ != null) {
				// ダイアログウィンドウ削除
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				// ダイアログウィンドウ削除
				dlgWin_ = null;
			}
		}

		// ダイアログウィンドウ表示設定
		private void SetupDialogWindowDisp() {
			// Runs last in SetupDisp, so it sees the conceal flag as set by either list this
			// frame.
			if (dlgWin_ != null) {
				// ダイアログウィンドウ表示
				dlgWin_.SetDisp(isDisp_);
				// ダイアログウィンドウ隠蔽
				dlgWin_.SetConceal(isDlgWinConceal_);
			}
		}

		// ダイアログウィンドウ操作中かどうか
		private bool IsDialogWindowOperating() {
			// With no window, it counts as not operating.
			return (dlgWin_ != null ? dlgWin_.IsOperating() : false);
		}

		// ダイアログウィンドウ終了中かどうか
		private bool IsDialogWindowBusy() {
			// Busy means the current dialog has not ended; with no window it counts as not busy.
			// The held-item list is locked while busy.
			return (dlgWin_ != null ? !dlgWin_.IsDialogEnd() : false);
		}

		// 状態変更
		private void ChangeState(State state) {
			// 状態更新
			state_ = state;
			// 手順初期化
			step_ = STEP_INVENTORY_SELECT;
			// サブ手順初期化
			subStep_ = 0;
		}

		// 手順変更
		private void ChangeStep(int step) {
			// 手順更新
			step_ = step;
			// サブ手順初期化
			subStep_ = 0;
		}

		// サブ手順変更
		private void ChangeSubStep(int subStep) {
			// サブ手順更新
			subStep_ = subStep;
		}

		// 状態処理
		private void ProcState() {
			// Only Inventory has steps; the other states are driven from the display setups.
			switch (state_) {
			case State.Inventory:
				ProcInventory();
				break;
			}
		}

		// 持ち物処理
		private void ProcInventory() {
			// Each step's work runs at most once per frame; step changes made here take effect on
			// the next frame's pass.
			switch (step_) {
			case STEP_INVENTORY_SELECT:
				// スロット拡張選択
				if (stockList_.IsAddButtonDecide() == true) {
					// スロット拡張選択ボタン決定設定初期化
					stockList_.ResetAddButtonDecide();
					// 100 is also the amount placed in the add-slot confirm text. With at least
					// 100 gold the slot confirm opens, otherwise a gold purchase is offered; 99
					// gold goes to the buy-gold step.
					SoundManager.Play("KET02");
					// ゴールド数が足りているか
					if(InventoryData.Inventory.Gold >= 100) {
						ChangeStep(STEP_INVENTORY_ADD_SLOT_CONFIRM);
					}else{
						// ゴールド購入確認開始
						ChangeStep(STEP_INVENTORY_BUY_GOLD_CONFIRM);
					}
				}
				break;
			case STEP_INVENTORY_BUY_GOLD_CONFIRM:	// ゴールド購入確認
				switch (subStep_) {
				// The purchase dialog opens only when the billing service lists at least one
				// product.
				case 0:
					// 購入するアイテムのIDリストを取得する
					System.Collections.Generic.List<string> IDList = BillingServiceLocator.GetService().GetProductList();
					// 購入するアイテムが存在するか
					if(IDList != null && IDList.Count > 0) {
						// ゴールド購入確認ダイアログ開始
						FollowUty.StartBuyGoldConfirmDialog(dlgWin_); 
						ChangeSubStep(1);
					}else{
						// With no products, a warning names the billing platform and the step
						// falls back to select.
						solritor.Debug.Warning("InventoryScene: no billing product data for platform \""+BillingServiceLocator.GetService().Platform+"\"");
						ChangeStep(STEP_INVENTORY_SELECT);
					}
					break;
				case 1:
					// Polled every frame until the dialog ends; an empty product ID means the
					// player backed out.
					if (dlgWin_.IsDialogEnd() == true) {
						// ゴールド購入確認ダイアログ結果取得
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						// ゴールド購入確認ダイアログ結果取得
						if (string.IsNullOrEmpty(productID_) == false) {
							// ゴールド購入決行開始
							ChangeStep(STEP_INVENTORY_BUY_GOLD_EXECUTE);
						} else {
							// 持ち物選択開始
							ChangeStep(STEP_INVENTORY_SELECT);
						}
					}
					break;
				}
				break;
			case STEP_INVENTORY_BUY_GOLD_EXECUTE:	// ゴールド購入決行
				// Purchase is started and the step returns to select at once; its outcome is not
				// awaited here.
				BillingServiceLocator.GetService().Purchase(productID_);
				// 持ち物選択開始
				ChangeStep(STEP_INVENTORY_SELECT);
				break;
                // Phase 0 opens the Yes/No dialog; phase 1 waits for its result.
                case STEP_INVENTORY_ADD_SLOT_CONFIRM:	// スロット拡張確認
                    switch (subStep_) {
                    case 0:
                        // スロット拡張確認ダイアログ開始
                        StartAddSlotConfirmDialog();
				ChangeSubStep(1);
                        break;
                    case 1:
				if (dlgWin_.IsDialogEnd() == true) {
					// Only the Decide result proceeds; any other result returns to select.
					if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						ChangeStep(STEP_INVENTORY_ADD_SLOT_EXECUTE);
					} else {
						ChangeStep(STEP_INVENTORY_SELECT);
					}
				}
                        break;
                    }
                    break;
                case STEP_INVENTORY_ADD_SLOT_EXECUTE:	// スロット拡張決行
                    switch (subStep_) {
                    case 0:
                        // スロット拡張リクエスト
                        NetRequest request = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
                        request.Block = true;
                        // Slot count and gold are each taken from the response only when present
                        // and non-null, read through ToString and Convert.ToInt32, which throws
                        // FormatException on non-numeric text. The town sequence then rebuilds the
                        // inventory list and the step moves to the notice.
                        request.Callback += (response) => {
                            // スロット確認
                            if (response.ContainsKey("size") && response["size"] != null) {
                                InventoryData.Inventory.SlotNum = System.Convert.ToInt32(response["size"].ToString());
                            }
                            // ゴールド確認
                            if (response.ContainsKey("gold") && response["gold"] != null) {
                                InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                            }
						// リスト更新
                            TownSeqObj seqObj = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
                            seqObj.SetupInventoryList();
                            ChangeStep(STEP_INVENTORY_ADD_SLOT_NOTIFY);
                        };
                        // On error the step returns to select and the inventory values stay as
                        // they were.
                        request.ErrorCallback += (response) => {
						// エラー時は処理を行わない
                            ChangeStep(STEP_INVENTORY_SELECT);
                        };
                        NetServiceLocator.GetService().SendRequest(request);
                        // Phase 1 waits; only the two callbacks move the step on.
                        ChangeSubStep(1);
				break;
                    case 1:
                        break;
                    }
                    break;
                case STEP_INVENTORY_ADD_SLOT_NOTIFY:    // スロット拡張完了通知
                    switch (subStep_) {
                    // Phase 0 opens the notice, which shows the slot count the success callback
                    // stored.
                    case 0:
                        // ダイアログ開始
                        StartAddSlotNotifyDialog();
				ChangeSubStep(1);
                        break;
                    case 1:
				// Any way of closing the OK dialog returns to select.
				if (dlgWin_.IsDialogEnd() == true) {
						// 持ち物選択開始
						ChangeStep(STEP_INVENTORY_SELECT);
					}
					break;
				}
				break;
			}
		}

		// スロット拡張確認ダイアログ開始
		private void StartAddSlotConfirmDialog()
		{
                        // Fills preset slots 0 and 1 with 5 and 100, the same literals used for
                        // the request size and the gold check.
                        parser_.SetPresetText(0, 5.ToString());
                        parser_.SetPresetText(1, 100.ToString());
		// The preset values are substituted into the message text by the parser.
		string message = parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
		DialogYesNoParam param = new DialogYesNoParam(message, (string)null);
		// The Yes button is given the Important type.
		param.yesButtonType = GameConst.CommonButtonType.Important;
		DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
		string contentText = "MES_Inventory_Confirm_AddSlot";
		// Full width, placed at y -400 with the tail hidden, in front of other windows, not
		// transparent, entering upward; the notice dialog uses the same layout.
		dlgWin_.SetFullWidth(true);
		dlgWin_.StartDialog(dlgType, contentText, param, null, null, string.Empty, string.Empty, 0, 0);
		dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}
		// スロット拡張完了通知ダイアログ開始
		private void StartAddSlotNotifyDialog() {
                        // The slot count goes to the dialog window's own preset text rather than
                        // through the parser.
                        dlgWin_.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());
			DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
		string contentText = "MES_Inventory_Notify_AddSlot";
		dlgWin_.SetFullWidth(true);
		dlgWin_.StartDialog(dlgType, contentText, null, null, null, string.Empty, string.Empty, 0, 0);
		dlgWin_.SetPos(new UnityEngine.Vector3(0.0f, -400.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		// テキストタグパーサー作成
		private void CreateTagParser() {
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		// テキストタグパーサー削除
		private void DestroyTagParser() {
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}

		// 持ち物中かどうか
		public bool IsInventoryViewing() {
			return (state_ == State.Inventory);
		}

		// 持ち物コマンド中かどうか
		public bool IsInventoryCommandViewing() {
			// True only in the select step, so it turns false while any purchase or slot dialog or
			// request is in progress.
			return (state_ == State.Inventory && step_ == STEP_INVENTORY_SELECT);
		}

		// スナップショット中かどうか
		public bool IsSnapshotViewing() {
			return (state_ == State.Snapshot);
		}

		// ランキング詳細中かどうか
		public bool IsRankingDetailViewing() {
			// Requires snapshot_ to exist whenever the state is Snapshot, since its state is read
			// directly.
			return (state_ == State.Snapshot && snapshot_.GetState() == TimelineSnapshotDisplay.State.Ranking);
		}

		// 装備中かどうか
		public bool IsEquipmentViewing() {
			return (state_ == State.Equipment);
		}

		// アイテム詳細中かどうか
		public bool IsItemDetailViewing() {
			return (state_ == State.ItemDetail);
		}
		
		// アイテム詳細表示で、かつ、装備品を表示しているかどうか
		public bool IsItemDetailEquipmentViewing() {
			// False when the detail view has no item or its ID is not valid.
			return (IsItemDetailViewing() && selectEquip_ != null && selectEquip_.IsValidID());
		}
	}
}
