/*
 * Shows the player's inventory as a scrolling list: category titles, each followed by its item
 * rows, drawn with a fixed pool of 5 title widgets and 20 item widgets. SetupList reads
 * InventoryData into flat title and item lists, marks equipped pieces and sorts the items. Each
 * Update then clamps the scroll and reuses the item widgets for whichever rows are on screen.
 * Clicks are kept as sticky flags plus an index into the sorted item list, which the caller reads
 * and clears. Which categories are listed, and how rows are greyed out, depends on the Mode given
 * to the constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {
	// インベントリのアイテム一覧表示クラス
	public class InventoryStockList : CommonPartsBase {
		// 定数宣言
		private const int TITLE_NUM = 5;                          // タイトルの最大数

		/// <summary>
		/// Only this many item widgets exist; SetupItemDisp recycles them, so the item list itself
		/// can be longer.
		/// </summary>
		private const int ITEM_NUM = 20;                          // アイテムの最大数

		/// <summary>
		/// Sets how far ahead of the top row SetupItemDisp starts shifting widgets to later items;
		/// the numbers are traced in SetupItemDisp.
		/// </summary>
		private const int ITEM_ROTATE_WITHHOLD_NUM = 4;           // アイテム回転の上下保留数

		/// <summary>
		/// Init turns the mode into the widget modes and foldability, and SetupList uses it to
		/// choose categories; Num is only a count.
		/// </summary>
		public enum Mode {
			Inventory = 0,
			Equipment,
			Consumable,

			Num
		}

		// ローカル構造体郡
		private struct TitleInfo {
			public string itemCateg;
			public string itemSubCateg;
			/// <summary>
			/// itemNum is the number of rows laid out under the title and includes an empty
			/// placeholder row, while itemDispNum is the count shown on the title and leaves the
			/// placeholder out.
			/// </summary>
			public int itemNum;
			public int itemDispNum;
		}

		/// <summary>
		/// One list row, either an owned item, an empty placeholder (empty ID) or a button-only row
		/// such as the slot-extension entry. The sort keys are category, equipLevel,
		/// equipLevelHash, rarity, price, isTwoHanded and essence.
		/// </summary>
		private struct ItemInfo {
			public string itemID;
			public string itemKey;
			public int itemPossessNum;
			public EquipmentData equip;
			public bool isEquipped;
			public PlayerEquipSlot equipSlot;
			public bool isButtonUse;
			public Vector2 buttonPosRatio;
			public Vector2 buttonSizeRatio;
			public GameConst.CommonButtonType buttonType;
			public string buttonText;
			/// <summary>
			/// Index into titleInfoes_. The default -1 and the slot-extension row's value (one past
			/// the last title) are out of range, so those rows count as never folded.
			/// </summary>
			public int titleIndex;
			public int category;
			public int equipLevel;
			/// <summary>
			/// Packs one byte of level requirement per PlayerJob; it is used only as a tie-breaker
			/// in the sort.
			/// </summary>
			public int equipLevelHash;
			public int rarity;
			public int price;
			public bool isTwoHanded;
			public Essence essence;

			/// <summary>
			/// Every field gets a neutral default because ItemInfo is a struct, and the add methods
			/// overwrite only what each kind of row needs.
			/// </summary>
			public ItemInfo(string _itemID) {
				itemID = _itemID;
				itemKey = string.Empty;
				itemPossessNum = 0;
				equip = null;
				isEquipped = false;
				equipSlot = PlayerEquipSlot.Body;
				isButtonUse = false;
				buttonPosRatio = Vector2.zero;
				buttonSizeRatio = Vector2.zero;
				buttonType = GameConst.CommonButtonType.Affirmative;
				buttonText = string.Empty;
				titleIndex = -1;
				category = 0;
				equipLevel = 0;
				equipLevelHash = 0;
				rarity = 0;
				price = 0;
				isTwoHanded = false;
				essence = Essence.None;
			}
		};

		// ローカル変数宣言
		private solritor.DispObject dispObj_;                         // 表示オブジェクト

		private ShopStockTitle[] titles_;                         // タイトル配列

		private ShopStockItem[] items_;                           // アイテム配列

		private TextTagParser parser_;                            // テキストのタグ解析クラス

		/// <summary>
		/// Built by SetupList in display order; index i is drawn by titles_[i].
		/// </summary>
		private List<TitleInfo> titleInfoes_;                     // タイトル情報リスト

		/// <summary>
		/// Sorted by SetupItemOrder, so resultItemIndex_ and the result getters use indices after
		/// sorting.
		/// </summary>
		private List<ItemInfo> itemInfoes_;                       // アイテム情報リスト

		private Mode mode_;                                       // リストの動作モード

		private PlayerEquipSlot equipSlot_;                       // 対象とする装備部位

		private Vector3 pos_;                                     // 座標

		/// <summary>
		/// After the clamp in SetupDispInfo, y lies between scrollLimitRect_.yMin and 0. A more
		/// negative value moves the content up.
		/// </summary>
		private Vector2 scrollPos_;                               // スクロールする座標

		/// <summary>
		/// x is always 0 and yMax is 0; only yMin changes, recomputed each Update from the content
		/// height.
		/// </summary>
		private Rect scrollLimitRect_;                            // スクロールの限界値

		/// <summary>
		/// Copied from the list counts at the end of each SetupList branch; the display loops bound
		/// their reads by these values.
		/// </summary>
		private int titleElemNum_;                                // リストに格納されているタイトルの総数

		private int itemElemNum_;                                 // リストに格納されているアイテムの総数

		private Vector2 titleDispSize_;                           // タイトルの表示サイズ

		/// <summary>
		/// Recomputed every Update as the list top shifted by the clamped scroll. Title and item
		/// offsets are added to it.
		/// </summary>
		private Vector3 itemDispBasePos_;                         // アイテムの表示基準座標

		private Vector2 itemDispSize_;                            // アイテムの表示サイズ

		private string winModifiedName_;                          // 名前が変更済みのWindowID

		private ScrollBar scrlBar_;                               // スクロールバー

		private bool isDecide_;                                   // 決定したらtrue

		private bool isIconButtonDecide_;                         // アイコンボタンが決定したらtrue

		private bool isAddButtonDecide_;                          // 追加ボタンが決定したらtrue

		/// <summary>
		/// An index into the sorted itemInfoes_. It can be -1 when a button fires on a slot with no
		/// row.
		/// </summary>
		private int resultItemIndex_;                             // 結果として返すアイテムインデックス

		// コンストラクタ
		public InventoryStockList(Mode mode) : base() {
			// Init also builds the first list, so the control is filled with data as soon as
			// construction finishes.
			Init(mode);
			return;
		}

		// 解放前処理
		public void PreDestroy() {
			// Must be called before dropping the object, because the created GameObject is only
			// destroyed here.
			Term();
			return;
		}

		// 更新
		public void Update() {
			// SetupDispInfo must run first: it clamps the scroll and sets itemDispBasePos_ and the
			// sizes that the scroll bar, title and item steps read later in the same Update.
			SetupDispInfo();
			SetupDisp();
			SetupScrollBarDisp();
			SetupTitleDisp();
			SetupItemDisp();
			return;
		}

		// UIの有効化
		public void SetUIEnable(bool isUIEnable) {
			// 表示アイテムの表示設定
			if (scrlBar_ != null) {
				// Broadcasts to every created widget; it does not change which rows are visible.
				scrlBar_.SetUIEnable(isUIEnable);
			}
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].SetUIEnable(isUIEnable);
					}
				}
			}
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].SetUIEnable(isUIEnable);
					}
				}
			}
			return;
		}

		// 表示設定
		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
			return;
		}
		public override void SetDisp(bool isDisp, bool isImmediately) {
			// 表示アイテムの表示設定
			isDisp_ = isDisp;
			// Per-widget visibility is computed again on the next Update, so widgets with no row,
			// off-screen or folded are hidden again even after SetDisp(true).
			if (scrlBar_ != null) {
				scrlBar_.SetDisp(isDisp_, isImmediately);
			}
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
			return;
		}

		// 再描画の有効設定
		public void SetRefresh(bool isRefresh) {
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].SetRefresh(isRefresh);
					}
				}
			}
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].SetRefresh(isRefresh);
					}
				}
			}
			return;
		}

		// 座標設定
		public void SetPos(Vector3 pos) {
			// Applied to the root transform by SetupDisp on the next Update, and only while the
			// list is displayed.
			pos_ = pos;
			return;
		}

		// スクロール座標の設定
		public void SetScrollPos(Vector2 scrollPos) {
			// Not checked here; the next Update clamps it into scrollLimitRect_.
			scrollPos_ = scrollPos;
			return;
		}

		// スクロールの限界矩形の取得
		public Rect GetScrollLimitRect() {
			// Holds the value from the most recent Update; before the first Update it is the
			// all-zero rect Init sets.
			return scrollLimitRect_;
		}

		// スクロールバーの操作中か取得
		public bool IsScrollBarOperating() {
			if (scrlBar_ != null) {
				return scrlBar_.IsButtonOperating();
			}
			return false;
		}

		// スクロールバーのドラッグ中か取得
		public bool IsScrollBarDragging() {
			if (scrlBar_ != null) {
				return scrlBar_.IsButtonDragging();
			}
			return false;
		}

		// スクロールバーのドラッグ座標の倍率を取得
		public Vector2 GetScrollBarDraggingPosRatio() {
			if (scrlBar_ != null) {
				return scrlBar_.GetButtonDraggingPosRatio();
			}
			return Vector2.zero;
		}

		// 表示サイズの取得
		public static Vector2 GetSuitableDispSize() {
			// Converts the screen resolution into layout units by dividing by the resolution
			// ratio. For example, a resolution of 1080×1920 with ratio 2 gives 540×960.
			Vector2 dispSize;
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			dispSize.x = resolution.x / resolutionRatio;
			dispSize.y = resolution.y / resolutionRatio;
			return dispSize;
		}

		// 装備部位の設定
		public void SetEquipSlot(PlayerEquipSlot equipSlot) {
			// Only read when SetupList builds the Equipment list and when SetupItemDisp greys out
			// rows. Call SetupList after changing it so the rows match the new slot.
			equipSlot_ = equipSlot;
			return;
		}

		// 装備部位の取得
		public PlayerEquipSlot GetEquipSlot() {
			return equipSlot_;
		}

		// データ再構築
		public void SetupList() {
			// リストの初期化
			titleInfoes_ = null;
			itemInfoes_ = null;

			// インベントリデータを取得
			InventoryData inventoryData = InventoryData.Inventory;

			// インベントリデータからリスト情報を構築
			switch (mode_) {
			// Any mode that has no case of its own builds the full Inventory list.
			case Mode.Inventory:
			default: {
				// リストの初期化
				itemInfoes_ = new List<ItemInfo>();
				titleInfoes_ = new List<TitleInfo>();

				// 装備品の情報構築
				AddItemAndTitleInfoForEquipments(EquipmentItemData.GetCategoryName(), inventoryData.GetEquipmentCategorizedData(), false);

				// 消費品の情報構築
				AddItemAndTitleInfoForStackables(ConsumableItemData.GetCategoryName(), inventoryData.GetConsumableCategorizedData(), false);

				// 素材の情報構築
				AddItemAndTitleInfoForStackables(IngredientItemData.GetCategoryName(), inventoryData.GetIngredientCategorizedData(), false);

				// アクセサリの情報構築
				AddItemAndTitleInfoForStackables(AccessoryItemData.GetCategoryName(), inventoryData.GetAccessoryCategorizedData(), false);

				// インベントリ拡張ボタン
				ItemInfo itemInfo = new ItemInfo(string.Empty);
				// A row with no item ID that shows only the slot-extension button at the given
				// ratios.
				itemInfo.isButtonUse = true;
				itemInfo.buttonPosRatio = Vector2.zero;
				itemInfo.buttonSizeRatio = new Vector2(0.5f, 0.46f);
				itemInfo.buttonType = GameConst.CommonButtonType.Important;
				// Fills the two placeholders of the message text before ParseText expands it.
				parser_.SetPresetText(0, 5.ToString());
				parser_.SetPresetText(1, 100.ToString());
				itemInfo.buttonText = parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
				// Set to one past the last title, so the sort always places this row last and the
				// title lookups treat it as untitled.
				itemInfo.titleIndex = titleInfoes_.Count;
				itemInfoes_.Add(itemInfo);

				// These counts must be set before the equipped-flag and sort passes at the end of
				// SetupList, which loop up to itemElemNum_.
				itemElemNum_ = itemInfoes_.Count;
				titleElemNum_ = titleInfoes_.Count;
			}
			break;
			case Mode.Equipment: {
				// リストの初期化
				itemInfoes_ = new List<ItemInfo>();
				titleInfoes_ = new List<TitleInfo>();

				// 装備品の情報構築
				AddItemAndTitleInfoForEquipments(EquipmentItemData.GetCategoryName(), inventoryData.GetSlotEquipmentCategorizedData(equipSlot_), true);

				// Equipment mode lists only pieces for equipSlot_ and adds an empty placeholder
				// row to each subcategory.
				itemElemNum_ = itemInfoes_.Count;
				titleElemNum_ = titleInfoes_.Count;
			}
			break;
			case Mode.Consumable: {
				// リストの初期化
				itemInfoes_ = new List<ItemInfo>();
				titleInfoes_ = new List<TitleInfo>();

				// 消費品の情報構築
				AddItemAndTitleInfoForStackables(ConsumableItemData.GetCategoryName(), inventoryData.GetConsumableCategorizedData(), true);

				// Consumable mode also adds a placeholder row to each subcategory, for example as
				// a "none" choice.
				itemElemNum_ = itemInfoes_.Count;
				titleElemNum_ = titleInfoes_.Count;
			}
			break;
			}

			// 装備中か否かの設定
			SetupItemEquippedFlags();

			// 並び順の設定
			SetupItemOrder();

			// 再描画
			SetRefresh(true);
			return;
		}

		// ボタンのリセット
		public void ResetAllButton() {
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].ResetButton();
					}
				}
			}
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].ResetAllButton();
					}
				}
			}
			return;
		}

		// 決定フラグの取得
		public bool IsDecide() {
			// The decide flags stay set until the matching Reset call, so the caller must clear
			// each one after handling it.
			return isDecide_;
		}

		// 決定フラグのリセット
		public void ResetDecide() {
			isDecide_ = false;
			return;
		}

		// アイコンボタンの決定取得
		public bool IsIconButtonDecide() {
			return isIconButtonDecide_;
		}

		// アイコンボタンの決定リセット
		public void ResetIconButtonDecide() {
			isIconButtonDecide_ = false;
			return;
		}

		// 追加ボタンの決定取得
		public bool IsAddButtonDecide() {
			return isAddButtonDecide_;
		}

		// 追加ボタンの決定リセット
		public void ResetAddButtonDecide() {
			isAddButtonDecide_ = false;
			return;
		}

		// 結果アイテムインデックスの取得
		public int GetResultItemIndex() {
			// Init sets it to 0, so until a button fires the result getters report the first
			// sorted row.
			return resultItemIndex_;
		}

		// 結果アイテムIDの取得
		public string GetResultItemID() {
			// Returns null when there is no list or the index is out of range, such as -1 from a
			// button on an empty slot.
			if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
				return itemInfoes_[resultItemIndex_].itemID;
			}
			return null;
		}

		// 結果アイテムキーの取得
		public string GetResultItemKey() {
			if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
				return itemInfoes_[resultItemIndex_].itemKey;
			}
			return null;
		}

		// 結果装備アイテムデータの取得
		public EquipmentData GetResultEquipmentData() {
			if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
				return itemInfoes_[resultItemIndex_].equip;
			}
			return null;
		}

		// 初期化
		private void Init(Mode mode) {
			// The order matters: the widgets and parser_ must exist before SetupList, which fills
			// button text with parser_ and calls SetRefresh on the widgets.
			mode_ = mode;

			// 装備部位の設定
			equipSlot_ = PlayerEquipSlot.Body;

			// 表示オブジェクトの作成と設定
			dispObj_ = new solritor.DispObject();
			solritor.Debug.Assert(dispObj_ != null);
			// Root object that every title and item widget is created under; Term destroys it, and
			// SetupDisp moves it to pos_.
			GameObject chgObj = new GameObject("InventoryStockList_");
			solritor.Debug.Assert(chgObj != null);
			dispObj_.SetGameObject(chgObj);
			dispObj_.SetTransform(chgObj.transform);
			// スクロールバーの作成
			scrlBar_ = new ScrollBar(null);
			// Passed null here; its placement is set each Update in SetupScrollBarDisp.
			solritor.Debug.Assert(scrlBar_ != null);
			// タイトルの作成と初期化
			titles_ = new ShopStockTitle[TITLE_NUM];
			solritor.Debug.Assert(titles_ != null);
			for (int i = 0; i < TITLE_NUM; ++i) {
				// Each title after the first is also given titles_[0] when it is built.
				titles_[i] = new ShopStockTitle(i, chgObj, i == 0 ? null : titles_[0]);
				solritor.Debug.Assert(titles_[i] != null);

				// タイトルの表示設定
				titles_[i].SetMode(ShopStockTitle.Mode.Item);
				// Only Inventory mode lets titles fold and unfold; the other modes keep every
				// category open.
				if (mode_ == Mode.Equipment || mode_ == Mode.Consumable) {
					titles_[i].SetFoldable(false);
				}
			}

			// アイテムの作成と初期化
			items_ = new ShopStockItem[ITEM_NUM];
			solritor.Debug.Assert(items_ != null);
			for (int i = 0; i < ITEM_NUM; ++i) {
				// Like the titles, items after the first are also given items_[0] when they are
				// built.
				items_[i] = new ShopStockItem(i, chgObj, i == 0 ? null : items_[0]);
				solritor.Debug.Assert(items_[i] != null);

				// アイテムの表示設定
				if (mode_ == Mode.Equipment) {
					// Inventory is the fallback widget mode for any other list mode.
					items_[i].SetMode(ShopStockItem.Mode.Player_EquipChange);
				} else if (mode_ == Mode.Consumable) {
					items_[i].SetMode(ShopStockItem.Mode.Party_ConsumableSelect);
				} else {
					items_[i].SetMode(ShopStockItem.Mode.Inventory);
				}
			}

			// タグ取得クラスの作成
			CreateTagParser();

			// リストデータの作成
			SetupList();

			// 値の初期化
			isDisp_ = true;
			// These defaults are set after SetupList, which does not read them.
			pos_ = Vector3.zero;
			scrollPos_ = Vector2.zero;
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
			titleDispSize_ = Vector2.zero;
			itemDispBasePos_ = Vector3.zero;
			itemDispSize_ = Vector2.zero;
			isDecide_ = false;
			isIconButtonDecide_ = false;
			isAddButtonDecide_ = false;
			resultItemIndex_ = 0;
			return;
		}

		// 終端処理
		private void Term() {
			// タグ取得クラスの削除
			DestroyTagParser();

			// アイテム情報リストの削除
			itemInfoes_ = null;
			// アイテムの削除
			if (items_ != null) {
				// Widgets are released before the root object they sit under, and each slot is
				// cleared so a second Term call skips it.
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_ = null;
			}

			// タイトル情報リストの削除
			titleInfoes_ = null;
			// タイトルの削除
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null) {
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}

			// スクロールバーの削除
			if (scrlBar_ != null) {
				scrlBar_.PreDestroy();
				scrlBar_ = null;
			}

			// 表示オブジェクトの削除
			if (dispObj_ != null) {
				// Object.Destroy is deferred by Unity to the end of the current frame; the
				// reference is dropped at once.
				GameObject dispObj = dispObj_.GetGameObject();
				if (dispObj != null) {
					Object.Destroy(dispObj);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
			return;
		}

		// タイトル情報とアイテム情報のリストを構築（データが無い場合は空を挿入する。ショップ等で使用想定）
		private void AddItemAndTitleInfoForStackables(string categoryName, Dictionary<string, List<KeyValuePair<string, int>>> categorizedData, bool isAddEmptyItem) {
			// Adds one title per subcategory key, in dictionary order, then that subcategory's
			// rows as ID and count pairs; titleIndex ties each row to the title just added.
			foreach (KeyValuePair<string, List<KeyValuePair<string, int>>> valueCategorizedData in categorizedData) {
				// タイトル情報の登録
				TitleInfo titleInfo;
				titleInfo = new TitleInfo();
				titleInfo.itemCateg = categoryName;
				titleInfo.itemSubCateg = valueCategorizedData.Key;
				titleInfo.itemNum = valueCategorizedData.Value.Count;
				titleInfo.itemDispNum = valueCategorizedData.Value.Count;
				titleInfoes_.Add(titleInfo);

				// アイテムが無い場合は空を挿入する。ショップ等で使用想定
				if (isAddEmptyItem) {
					// The placeholder has an empty ID, so SetupItemEquippedFlags skips it and the
					// result getters return an empty ID for it.
					ItemInfo emptyItemInfo = new ItemInfo(string.Empty);
					emptyItemInfo.itemPossessNum = 0;
					emptyItemInfo.isEquipped = false;
					emptyItemInfo.equipSlot = PlayerEquipSlot.Body;
					emptyItemInfo.titleIndex = titleInfoes_.Count - 1;
					itemInfoes_.Add(emptyItemInfo);

					// TitleInfo is a struct, so the list entry is read, changed and written back;
					// changing the local titleInfo alone would not reach the list.
					titleInfo = titleInfoes_[titleInfoes_.Count - 1];
					titleInfo.itemNum += 1;
					titleInfoes_[titleInfoes_.Count - 1] = titleInfo;
				}

				// アイテム情報の登録
				foreach (KeyValuePair<string, int> valueItem in valueCategorizedData.Value) {
					ItemInfo itemInfo = new ItemInfo(valueItem.Key);
					itemInfo.itemPossessNum = valueItem.Value;
					itemInfo.isEquipped = false;
					itemInfo.equipSlot = PlayerEquipSlot.Body;
					itemInfo.titleIndex = titleInfoes_.Count - 1;
					// Rarity and price are looked up only for consumable or ingredient IDs; other
					// IDs, such as accessories, keep 0 and sort on the later keys.
					if (ConsumableItemData.IsValidID(itemInfo.itemID)) {
						ConsumableItemData data = DataLoader.GetData<ConsumableItemData>(itemInfo.itemID);
						itemInfo.rarity = data.Rarity;
						itemInfo.price = data.Price;
					} else if (IngredientItemData.IsValidID(itemInfo.itemID)) {
						IngredientItemData data = DataLoader.GetData<IngredientItemData>(itemInfo.itemID);
						itemInfo.rarity = data.Rarity;
						itemInfo.price = data.Price;
					}
					itemInfoes_.Add(itemInfo);
				}
			}
			return;
		}
		private void AddItemAndTitleInfoForEquipments(string categoryName, Dictionary<string, List<EquipmentData>> categorizedData, bool isAddEmptyItem) {
			// プレイヤー情報の取得
			PlayerData player = PlayerMng.GetInstance().MyPlayer;

			// Works like the stackable version, but each row is an EquipmentData with a unique key
			// and a count of 1.
			foreach (KeyValuePair<string, List<EquipmentData>> valueCategorizedData in categorizedData) {
				// タイトル情報の登録
				TitleInfo titleInfo;
				titleInfo = new TitleInfo();
				titleInfo.itemCateg = categoryName;
				titleInfo.itemSubCateg = valueCategorizedData.Key;
				titleInfo.itemNum = valueCategorizedData.Value.Count;
				titleInfo.itemDispNum = valueCategorizedData.Value.Count;
				titleInfoes_.Add(titleInfo);

				// アイテムが無い場合は空を挿入する。ショップ等で使用想定
				if (isAddEmptyItem) {
					ItemInfo emptyItemInfo = new ItemInfo(string.Empty);
					emptyItemInfo.itemPossessNum = 0;
					emptyItemInfo.equip = null;
					emptyItemInfo.isEquipped = false;
					emptyItemInfo.equipSlot = PlayerEquipSlot.Body;
					emptyItemInfo.titleIndex = titleInfoes_.Count - 1;
					itemInfoes_.Add(emptyItemInfo);

					titleInfo = titleInfoes_[titleInfoes_.Count - 1];
					titleInfo.itemNum += 1;
					titleInfoes_[titleInfoes_.Count - 1] = titleInfo;
				}

				// アイテム情報の登録
				foreach (EquipmentData valueItem in valueCategorizedData.Value) {
					ItemInfo itemInfo = new ItemInfo(valueItem.EquipmentID);
					itemInfo.itemKey = valueItem.EquipmentKey;
					// Every equipment instance is its own row, so the count is always 1.
					itemInfo.itemPossessNum = 1;
					itemInfo.equip = valueItem;
					itemInfo.isEquipped = false;
					itemInfo.equipSlot = PlayerEquipSlot.Body;
					itemInfo.titleIndex = titleInfoes_.Count - 1;
					// The category sort key puts weapons (1) before shields (2) and armour (3).
					// Anything else stays 0, the same as placeholders, so those rows sort ahead of
					// them.
					if (EquipmentData.IsWeapon(itemInfo.itemID)) {
						itemInfo.category = 1;
					} else if (EquipmentData.IsShield(itemInfo.itemID)) {
						itemInfo.category = 2;
					} else if (EquipmentData.IsArmor(itemInfo.itemID)) {
						itemInfo.category = 3;
					}
					// 現在の職業レベル向けの職装備レベルを取得
					if (player != null) {
						// Without a player, equipLevel stays 0 and the row sorts among the
						// no-level rows.
						itemInfo.equipLevel = valueItem.GetLevelReq(player.Job);
					}
					// For each job in the order Enum.GetValues returns, the hash shifts left 8
					// bits and adds the low byte of that job's requirement. For example, two jobs
					// needing 10 and 3 give (10 << 8) | 3 = 2563. With more than four jobs, the
					// earliest bytes shift out of the int.
					itemInfo.equipLevelHash = 0;
					foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob))) {
						itemInfo.equipLevelHash = itemInfo.equipLevelHash << 8;
						itemInfo.equipLevelHash = itemInfo.equipLevelHash | (valueItem.GetLevelReq(job) & 0xff);
					}
					// These values feed the later sort keys in SetupItemOrder.
					itemInfo.rarity = valueItem.Rarity;
					itemInfo.price = valueItem.Price;
					itemInfo.isTwoHanded = valueItem.TwoHanded;
					itemInfo.essence = valueItem.Essence;
					itemInfoes_.Add(itemInfo);
				}
			}
			return;
		}

		// アイテム情報リストの装備中か否かの設定
		private void SetupItemEquippedFlags() {
			// Marks a row as equipped when some equipped entry has the same key and the same
			// equipment ID, and takes the slot from EquippedEquipmentSlots if that key has one.
			InventoryData inventoryData = InventoryData.Inventory;
			for (int i = 0; i < itemElemNum_; i++) {
				// ItemInfo is a value copy, so changes reach the list only through the write-back
				// below.
				ItemInfo itemInfo = itemInfoes_[i];
				if (string.IsNullOrEmpty(itemInfo.itemID) == false && string.IsNullOrEmpty(itemInfo.itemKey) == false) {
					foreach (KeyValuePair<string, EquipmentData> valueEquippedEquipmentItems in inventoryData.EquippedEquipmentItems) {
						EquipmentData itemEquipData = valueEquippedEquipmentItems.Value;
						if (string.IsNullOrEmpty(valueEquippedEquipmentItems.Key) == false && itemEquipData != null && string.IsNullOrEmpty(itemEquipData.EquipmentID) == false) {
							// Both the instance key and the equipment ID must match; matching the
							// ID alone would mark every copy of the same equipment.
							if (itemEquipData.EquipmentID == itemInfo.itemID && valueEquippedEquipmentItems.Key == itemInfo.itemKey) {
								itemInfo.isEquipped = true;
								// 装備スロット
								if (inventoryData.EquippedEquipmentSlots.ContainsKey(itemInfo.itemKey)) {
									itemInfo.equipSlot = inventoryData.EquippedEquipmentSlots[itemInfo.itemKey];
								}
								// Writes the changed copy back to the list; without this the flag
								// and slot would be lost.
								itemInfoes_[i] = itemInfo;
							}
						}
					}
				}
			}
			return;
		}

		// アイテム情報リストの並び順の設定
		private void SetupItemOrder() {
			// List.Sort is not stable, so the last keys (ID and count) keep equal-looking rows
			// from changing order between rebuilds.
			itemInfoes_.Sort((ItemInfo info0, ItemInfo info1) => {
				int result = 0;
				// Title order comes first, keeping each title's rows together and in the same
				// order as titleInfoes_, with the slot-extension row after all of them.
				result = info0.titleIndex - info1.titleIndex;
				if (result != 0) {
					return result;
				}
				result = info0.category - info1.category;
				if (result != 0) {
					return result;
				}
				// Rows with a level requirement above 0 come before rows at 0, then by rising
				// level. For example, levels 5, 0 and 2 sort as 2, 5, 0.
				result = (info0.equipLevel > 0 ? 0 : 1) - (info1.equipLevel > 0 ? 0 : 1);
				if (result != 0) {
					return result;
				}
				result = info0.equipLevel - info1.equipLevel;
				if (result != 0) {
					return result;
				}
				// Comparing the packed per-job requirements breaks ties between pieces with the
				// same level for the current job.
				result = info0.equipLevelHash - info1.equipLevelHash;
				if (result != 0) {
					return result;
				}
				result = info0.rarity - info1.rarity;
				if (result != 0) {
					return result;
				}
				result = info0.price - info1.price;
				if (result != 0) {
					return result;
				}
				result = (info0.isTwoHanded ? 1 : 0) - (info1.isTwoHanded ? 1 : 0);
				if (result != 0) {
					return result;
				}
				result = (int)info0.essence - (int)info1.essence;
				if (result != 0) {
					return result;
				}
				// The ID comparison ignores case; rows with the same ID then sort with the larger
				// count first.
				result = string.Compare(info0.itemID, info1.itemID, System.StringComparison.OrdinalIgnoreCase);
				if (result != 0) {
					return result;
				}
				// The operands are reversed, giving a descending count.
				result = info1.itemPossessNum - info0.itemPossessNum;
				if (result != 0) {
					return result;
				}
				return 0;
			});
			return;
		}

		// 表示情報の設定
		private void SetupDispInfo() {
			// 表示サイズの取得
			Vector2 navibarDispSize = HomeNaviBar.GetSuitableDispSize();
			// These sizes come from static methods, so they are read again every Update.
			Vector2 homeTabDispSize = HomeTab.GetSuitableDispSize();
			Vector2 contentsDispSize = InventoryBanner.GetSuitableDispSize();
			titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
			itemDispSize_ = ShopStockItem.GetSuitableDispSize();

			// 表示開始座標の取得
			itemDispBasePos_ = new Vector3(0.0f, 400.0f - navibarDispSize.y, -17.0f);
			// In Inventory mode the list starts below the banner, so its height is taken off the
			// start position.
			if (mode_ == Mode.Inventory) {
				itemDispBasePos_.y -= contentsDispSize.y;
			}

			// スクロール可能な範囲の矩形取得
			Vector2 resolutionSize = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			// Height of the visible area in layout units: the screen height minus the navi bar and
			// home tab, and minus the banner in Inventory mode.
			float scrollBasePosY = (resolutionSize.y / resolutionRatio) - (navibarDispSize.y + homeTabDispSize.y);
			if (mode_ == Mode.Inventory) {
				scrollBasePosY -= contentsDispSize.y;
			}
			float scrollLimitSizeY = 0.0f;
			// Content height is one title height for every title, including folded ones, plus one
			// item height for each row that is not folded.
			scrollLimitSizeY += titleDispSize_.y * titleElemNum_;
			if (titles_ != null && titleInfoes_ != null && itemInfoes_ != null) {
				int itemNum = 0;
				for (int i = 0; i < itemElemNum_; i++) {
					// Rows whose titleIndex is out of range, such as the slot-extension button,
					// are always counted.
					if (itemInfoes_[i].titleIndex >= 0 && itemInfoes_[i].titleIndex < titleElemNum_) {
						if (titles_[itemInfoes_[i].titleIndex] != null) {
							if (titles_[itemInfoes_[i].titleIndex].IsFold() == false) {
								itemNum++;
							}
						}
					} else {
						// Untitled rows always count as visible.
						itemNum++;
					}
				}
				scrollLimitSizeY += itemDispSize_.y * itemNum;
			} else {
				scrollLimitSizeY += itemDispSize_.y * itemElemNum_;
			}

			// yMin is the visible height minus the content height. For example, visible 1000 and
			// content 1500 give yMin -500, so the scroll can go 500 units. With content 800 the
			// value would be +200, which the next line resets to 0 so the list cannot scroll.
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, scrollBasePosY - scrollLimitSizeY, 0.0f, 0.0f);
			if (scrollLimitRect_.yMin > 0.0f) {
				scrollLimitRect_.yMin = 0.0f;
			}
			// The clamp keeps the scroll valid after the content shrinks, for example when a title
			// folds or SetupList rebuilds.
			scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
			scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);
			// Subtracting a negative scroll y raises the base, moving the list up on screen.
			itemDispBasePos_.x -= scrollPos_.x;
			itemDispBasePos_.y -= scrollPos_.y;
			return;
		}

		// 表示設定
		private void SetupDisp() {
			// Only the root position is set here; visibility is handled for each widget in the
			// later steps.
			if (dispObj_ == null) {
				return;
			}

			// 表示オブジェクトを設定
			if (isDisp_) {
				dispObj_.SetupTransformPos(pos_, false);
			}
			return;
		}

		// 表示用のゲームオブジェクトを取得
		public GameObject GetGameObject() {
			// May return null once Term has run.
			if (dispObj_ != null) {
				return dispObj_.GetGameObject();
			}
			return null;
		}

		// スクロールバーの表示設定
		private void SetupScrollBarDisp() {
			// The scroll bar follows the list's display and operate flags every Update, before its
			// own Update runs.
			if (scrlBar_ != null) {
				scrlBar_.SetDisp(isDisp_);
				scrlBar_.SetOperate(isOperate_);
				if (isDisp_) {
					// 表示サイズの取得
					Vector2 navibarDispSize = HomeNaviBar.GetSuitableDispSize();
					Vector2 homeTabDispSize = HomeTab.GetSuitableDispSize();
					Vector2 contentsDispSize = InventoryBanner.GetSuitableDispSize();
					float contentsPosYOffset = 0.0f;
					if (mode_ == Mode.Inventory) {
						contentsPosYOffset = contentsDispSize.y;
					}
					// スクロールバーの表示座標と矩形を指定
					Vector2 resolutionSize = GameConst.GetResolution();
					float resolutionRatio = GameConst.GetResolutionRatio();
					// The scroll bar centre sits half a screen down from the middle, raised by the
					// home tab height.
					float scrlCenterY = (resolutionSize.y * (-0.5f) / resolutionRatio + homeTabDispSize.y);
					float guemuContentsOffset = 2.2f; //ハマりきってないので応急処置
					// The bar is given the current scroll y and yMin, so it sees the same range
					// SetupDispInfo just clamped to.
					scrlBar_.SetDispParam(0.0f, scrlCenterY, resolutionSize.y * 0.5f / resolutionRatio - (navibarDispSize.y + contentsPosYOffset * guemuContentsOffset), -17.5f, scrollPos_.y, scrollLimitRect_.yMin);
				}
				// スクロールバーの制御
				scrlBar_.Update();
			}
			return;
		}

		// タイトルの表示設定
		private void SetupTitleDisp() {
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null) {
						// タイトルに情報が無い場合は非表示とする
						bool isTitleValid = i >= 0 && i < titleElemNum_;
						// Title slots at or above titleElemNum_ have no title data and are hidden.
						bool isDispTitle = isDisp_ && isTitleValid;
						titles_[i].SetDisp(isDispTitle);
						if (isDispTitle) {
							// タイトルが表示可能なら座標などを設定する

							// スクロール調整済み表示座標の算出
							float dispPosOffsetY = - (titleDispSize_.y * 0.5f);
							if (isTitleValid) {
								// Each earlier title moves this one down by one title height, plus
								// its rows if it is unfolded. For example, with titles 60 high,
								// rows 100 high, title 0 open with 3 rows and title 1 folded,
								// title 2's centre offset is -30 - 60 - 300 - 60 = -450.
								for (int j = 0; j < i; j++) {
									dispPosOffsetY -= titleDispSize_.y;
									if (!titles_[j].IsFold()) {
										dispPosOffsetY -= itemDispSize_.y * titleInfoes_[j].itemNum;
									}
								}
								// 表示範囲外の場合はタイトルを未表示とする
								if (((itemDispBasePos_.y + dispPosOffsetY + titleDispSize_.y * 0.5f) < -400.0f) || ((itemDispBasePos_.y + dispPosOffsetY + titleDispSize_.y * (-0.5f)) > 400.0f)) {
									// The ±400 range is the visible band around the centre. A
									// title fully outside it stays shown but with empty text and a
									// count of 0.
									isTitleValid = false;
								}
							}

							// タイトルの表示情報を設定
							if (isTitleValid) {
								// The count comes from itemDispNum, so placeholder rows do not add
								// to it.
								titles_[i].SetItemCategory(titleInfoes_[i].itemCateg);
								titles_[i].SetItemSubCategory(titleInfoes_[i].itemSubCateg);
								titles_[i].SetItemNum(titleInfoes_[i].itemDispNum);
							} else {
								titles_[i].SetItemCategory(string.Empty);
								titles_[i].SetItemSubCategory(string.Empty);
								titles_[i].SetItemNum(0);
							}

							// 表示座標等の設定
							titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, dispPosOffsetY, 0.0f));
							// Position, size and depth are set again every Update, since the
							// offset depends on scroll and fold state.
							titles_[i].SetDispSize(titleDispSize_);
							titles_[i].SetDispRangeZ(-0.2f);
						}
						// 制御
						titles_[i].Update();

						// ボタンの制御
						if (titles_[i].IsButtonDecide()) {
							// ボタンをリセット
							titles_[i].ResetButton();
							// 折り畳む
							if (titles_[i].IsFoldable()) {
								// Folding changes the content height and the row positions, which
								// the next Update's SetupDispInfo and SetupItemDisp pick up.
								titles_[i].SetFold(!titles_[i].IsFold());
								SoundManager.Play("KET01", null, 0.0f);
							}
						}
					}
				}
			}
			return;
		}

		// アイテムの表示設定
		private void SetupItemDisp() {
			// Finds the row index at the top of the viewport, spreads the pooled widgets over a
			// window from there, maps each widget's visible position to a real row and places it.
			// It also records clicks.
			if (items_ != null) {
				// 先頭アイテムの取得
				int itemIndex = 0;
				int titleIndex = -1;
				// Starts at the scroll distance (a positive number) and takes off title and row
				// heights until the remainder falls inside one row.
				float dispPosOffsetYTemp = - scrollPos_.y;
				// For example, titles 60 high, rows 100 high and scroll y -250 start at 250. The
				// first row's title takes it to 190. One full row takes it to 90 and index 1.
				// Since 90 is less than 100, the top row is 1. This walk counts every row, folded
				// or not.
				if (itemElemNum_ > 0) {
					while (true) {
						// タイトルの表示調整
						if (itemInfoes_[itemIndex].titleIndex != titleIndex) {
							dispPosOffsetYTemp -= titleDispSize_.y;
							titleIndex = itemInfoes_[itemIndex].titleIndex;
						}
						// 表示範囲に入っているかを確認
						if (dispPosOffsetYTemp <= 0.0f) {
							// 現状表示結果を確定する
							break;
						} else {
							// 表示範囲に入っていないので次を確認
							if (dispPosOffsetYTemp >= itemDispSize_.y) {
								// 1アイテム分スクロールしていくので次へ
								dispPosOffsetYTemp -= itemDispSize_.y;
								itemIndex++;
							} else {
								// 現状表示結果を確定する
								break;
							}
						}
					}
				}
				// 先頭アイテムを回転させるために調整
				int rotateWithholdNumPrev = 0;
				int rotateWithholdNumNext = 0;
				bool isRotated = false;
				// For example, itemIndex 10 gives prev 0 and next 6. Slots 0 to 6 move on to rows
				// 20 to 26, and slots 7 to 19 stay, covering visible rows 7 to 26. Each slot keeps
				// the rows equal to its index mod 20, so a widget holds its row while it stays in
				// the window.
				if (itemIndex >= ITEM_ROTATE_WITHHOLD_NUM) {
					rotateWithholdNumPrev = (itemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
					rotateWithholdNumNext = (itemIndex - ITEM_ROTATE_WITHHOLD_NUM) - ITEM_NUM * rotateWithholdNumPrev;
					isRotated = true;
				}

				// プレイヤー情報の取得
				PlayerData player = PlayerMng.GetInstance().MyPlayer;

				// アイテム情報種類の参照
				for (int i = 0; i < ITEM_NUM; ++i) {
					if (items_[i] != null) {
						// 先頭アイテムを回転させる
						int itemIndexTemp = i;
						if (isRotated) {
							itemIndexTemp += ITEM_NUM * (rotateWithholdNumPrev + ((i <= rotateWithholdNumNext) ? 1 : 0));
							// Near the end of the list a moved slot would pass the last row, so it
							// goes back 20 to an earlier one. For example, with 22 rows, slot 3
							// goes from 23 back to 3.
							if (itemIndexTemp >= itemElemNum_) {
								itemIndexTemp -= ITEM_NUM;
							}
						}

						// ターゲットのアイテムインデックス
						int targetItemIndex = -1;
						// スクロールの表示座標から参照するアイテムを探す
						if (itemIndexTemp >= 0 && itemIndexTemp < itemElemNum_) {
							// itemIndexTemp counts only rows under unfolded titles; this loop
							// finds the sorted row that sits at that visible position.
							int itemSkipIndex = 0;
							for (int j = 0; j < itemElemNum_; ++j) {
								bool isSkipTitleFold = false;
								if (itemInfoes_[j].titleIndex >= 0 && itemInfoes_[j].titleIndex < titleElemNum_) {
									isSkipTitleFold = titles_[itemInfoes_[j].titleIndex].IsFold();
								} else {
									isSkipTitleFold = false;
								}
								if (!isSkipTitleFold) {
									if (itemSkipIndex == itemIndexTemp) {
										targetItemIndex = j;
										break;
									}
									itemSkipIndex++;
								}
							}
						}
						// アイテムに情報が無い場合は非表示とする
						bool isItemValid = (targetItemIndex >= 0 && targetItemIndex < itemElemNum_);
						// Stays false for untitled rows, which therefore are never hidden by
						// folding.
						bool isTitleFold = false;
						if (isItemValid) {
							if (itemInfoes_[targetItemIndex].titleIndex >= 0 && itemInfoes_[targetItemIndex].titleIndex < titleElemNum_) {
								isTitleFold = titles_[itemInfoes_[targetItemIndex].titleIndex].IsFold();
							}
						}

						// アイテムが折り畳まれている場合は非表示とする
						// 描画用の情報データを座標から算出
						float dispPosOffsetY = 0.0f;
						if (isItemValid) {
							// スクロール調整済み表示座標の算出
							int workTitleIndex = 0;
							// Number of title bars above the row: its title plus all earlier ones,
							// or all titles for the slot-extension row. Folded titles still count
							// because their bars stay on screen.
							if (itemInfoes_[targetItemIndex].titleIndex < 0) {
								workTitleIndex = 0;
							} else if (itemInfoes_[targetItemIndex].titleIndex >= 0 && itemInfoes_[targetItemIndex].titleIndex < titleElemNum_) {
								workTitleIndex = 1 + itemInfoes_[targetItemIndex].titleIndex;
							} else {
								workTitleIndex = titleElemNum_;
							}
							// For example, titles 60 high, rows 100 high, a row under title 1 at
							// visible position 5 gives -50 - 120 - 500 = -670.
							dispPosOffsetY = - (itemDispSize_.y * 0.5f);
							dispPosOffsetY -= titleDispSize_.y * workTitleIndex + itemDispSize_.y * itemIndexTemp;
							// 表示範囲外の場合はアイテムを未表示とする
							if (((itemDispBasePos_.y + dispPosOffsetY + itemDispSize_.y * 0.5f) < -400.0f) || ((itemDispBasePos_.y + dispPosOffsetY + itemDispSize_.y * (-0.5f)) > 400.0f)) {
								isItemValid = false;
							}
						}

						// 表示物を結果により表示制御
						bool isDispItem = (isDisp_ && isItemValid && isTitleFold == false);
						// A slot is only usable when it is also shown, so hidden slots cannot
						// register clicks.
						bool isOperateItem = (isOperate_ && isItemValid && isTitleFold == false);
						items_[i].SetDisp(isDispItem);
						items_[i].SetOperate(isOperateItem);
						if (isDispItem) {
							// アイテムが表示可能なら座標などを設定する

							// 装備用画面での表示設定
							if (mode_ == Mode.Equipment) {
								// 灰色化の指定を行う
								// 参照中の装備スロットの場合は装備中のアイテム表示
								// 現在の職業レベルで使用するのに足りないレベルなら装備不可を指定
								bool isGrayOutEquipItem = false;
								// A piece already worn in a different slot is greyed out; the one
								// worn in the slot being changed stays selectable.
								if (itemInfoes_[targetItemIndex].isEquipped) {
									if (itemInfoes_[targetItemIndex].equipSlot != equipSlot_) {
										// 同じ装備を装備中ではない
										isGrayOutEquipItem = true;
									}
								}
								if (itemInfoes_[targetItemIndex].equip != null && player != null) {
									int neededLevel = itemInfoes_[targetItemIndex].equip.GetLevelReq(player.Job);
									int playerLevel = player.GetLevel(player.Job);
									// A requirement of 0 or less also greys the piece out, as does
									// a requirement above the player's level in the current job.
									if (neededLevel <= 0 || neededLevel > playerLevel) {
										// レベル不足
										isGrayOutEquipItem = true;
									}
								}
								// 属性が違うならば装備不可
								if (itemInfoes_[targetItemIndex].equip != null && player != null) {
									// Checks the pieces worn in every other slot: a Light piece
									// cannot be chosen alongside a Dark one, or the reverse. One
									// clash is enough, so the loop stops at it.
									foreach (var valueEquipSlot in player.Equips) {
										if (valueEquipSlot.Key == equipSlot_) {
											// 参照中装備を除外
											continue;
										}
										EquipmentData equipTemp = player.GetEquip(valueEquipSlot.Key);
										if (equipTemp != null) {
											// 光属性と闇属性は共存不可
											if ((equipTemp.Essence == Essence.Light && itemInfoes_[targetItemIndex].equip.Essence == Essence.Dark) ||
											    (equipTemp.Essence == Essence.Dark && itemInfoes_[targetItemIndex].equip.Essence == Essence.Light)) {
												// 光属性と闇属性は共存不可
												isGrayOutEquipItem = true;
												break;
											}
										}
									}
								}
								// 灰色化を設定
								items_[i].SetGrayOut(isGrayOutEquipItem);
							}
							else if (mode_ == Mode.Consumable) {
								// 灰色化の指定を行う
								// 個数がなければ選択不可
								if (!string.IsNullOrEmpty(itemInfoes_[targetItemIndex].itemID)) {
									// Only real consumables are greyed out for a zero count;
									// SetGrayOut is not called for the empty placeholder row.
									bool isGrayOutEquipItem = false;
									if (itemInfoes_[targetItemIndex].itemPossessNum <= 0) {
										isGrayOutEquipItem = true;
									}
									// 灰色化を設定
									items_[i].SetGrayOut(isGrayOutEquipItem);
								}
							}

							// アイテム表示情報の設定
							if (isItemValid) {
								// Every row field is pushed to the widget each Update, because a
								// recycled widget may have shown a different row in the previous
								// frame.
								items_[i].SetItemID(itemInfoes_[targetItemIndex].itemID);
								items_[i].SetItemKey(itemInfoes_[targetItemIndex].itemKey);
								items_[i].SetItemPossessNum(itemInfoes_[targetItemIndex].itemPossessNum);
								items_[i].SetEquipmentData(itemInfoes_[targetItemIndex].equip);
								items_[i].SetEquipped(itemInfoes_[targetItemIndex].isEquipped);
								items_[i].SetEquipSlot(itemInfoes_[targetItemIndex].equipSlot);
								// ボタン情報
								items_[i].SetButtonUse(itemInfoes_[targetItemIndex].isButtonUse);
								items_[i].SetButtonPosRatio(itemInfoes_[targetItemIndex].buttonPosRatio);
								items_[i].SetButtonSizeRatio(itemInfoes_[targetItemIndex].buttonSizeRatio);
								items_[i].SetButtonType(itemInfoes_[targetItemIndex].buttonType);
								items_[i].SetButtonText(itemInfoes_[targetItemIndex].buttonText);
							} else {
								items_[i].SetItemID(string.Empty);
								items_[i].SetItemKey(string.Empty);
								items_[i].SetItemPossessNum(0);
								items_[i].SetEquipmentData(null);
								items_[i].SetEquipped(false);
								items_[i].SetEquipSlot(PlayerEquipSlot.Body);
								// ボタン情報
								items_[i].SetButtonUse(false);
								items_[i].SetButtonPosRatio(Vector2.zero);
								items_[i].SetButtonSizeRatio(Vector2.zero);
								items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
								items_[i].SetButtonText(string.Empty);
							}

							// 表示座標等の設定
							items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, dispPosOffsetY, 0.0f));
							items_[i].SetDispSize(itemDispSize_);
							items_[i].SetDispRangeZ(-0.2f);
						}
						// 制御
						items_[i].Update();

						// アイテム選択ボタンの制御
						if (items_[i].IsButtonDecide()) {
							// ボタンをリセット
							items_[i].ResetButton();
							// 有効なら決定
							if (!items_[i].IsGrayOut()) {
								// Greyed-out rows ignore selection, but the icon and add buttons
								// below still fire for them.
								isDecide_ = true;
								resultItemIndex_ = targetItemIndex;
							}
						}
						// アイテム使用ボタンの制御
						if (items_[i].IsIconButtonDecide()) {
							// ボタンをリセット
							items_[i].ResetIconButton();
							// This sets the result index too, so a later click in the same frame
							// overwrites an earlier one.
							isIconButtonDecide_ = true;
							resultItemIndex_ = targetItemIndex;
						}
						// アイテム追加ボタンの制御
						if (items_[i].IsAddButtonDecide()) {
							// ボタンをリセット
							items_[i].ResetAddButton();
							isAddButtonDecide_ = true;
							resultItemIndex_ = targetItemIndex;
						}
					}
				}
			}
			return;
		}

		// タグ解析クラスの作成
		private void CreateTagParser() {
			// Created before the first SetupList, which uses it for the slot-extension button
			// text.
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
			return;
		}

		// タグ解析クラスの削除
		private void DestroyTagParser() {
			// Safe to call more than once, because the reference is cleared after release.
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
			return;
		}
	}
}
