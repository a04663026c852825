using UnityEngine;


namespace Pelrania
{
public partial class ShopScene
{
	/// <summary>
	/// ステップ.
	/// </summary>
	private enum Step
	{
		/// <summary>
		/// Members take consecutive values from zero in declaration order, so inserting or
		/// reordering entries renumbers every later step; anything that stores or compares the
		/// numeric value depends on this order.
		/// </summary>
		TopMenu, //!< トップメニュー.
		Make_Prepare, //!< アイテム製作:準備.
		Make_ItemSelect, //!< アイテム製作:アイテム選択.
		Make_ItemQuantity, //!< アイテム製作:製作数選択.
		Make_ItemRecipe, //!< アイテム製作:設計図で製作.
		Make_ItemConfirm, //!< アイテム製作:確認.
		Make_ItemMakeExecute, //!< アイテム製作:アイテム製作の実行.
		Make_ItemClaimExecute, //!< アイテム製作:クレームの実行.
		Make_Processing, //!< アイテム製作:製作処理 .
		Make_Processed, //!< アイテム製作:製作完了 .
		Synthesis_ItemRecipe, //!< アイテム合成:設計図で製作.
		Synthesis_ItemSelect, //!< アイテム合成:ベースアイテム.
		Synthesis_ItemPreviewPrepare, //!< アイテム合成:アイテム合成のプレビュー用リクエスト.
		Synthesis_ItemPreview, //!< アイテム合成:アイテム合成の結果プレビュー.
		Synthesis_ItemConfirm, //!< アイテム合成:確認.

		GoodsShop_Prepare, //!<  道具屋:準備.
		GoodsShop_ItemBuySelect, //!<  道具屋:アイテム購入:アイテム選択.
		GoodsShop_ItemBuyConfirm, //!<  道具屋:アイテム購入:確認.
		GoodsShop_ItemBuyExecute, //!<  道具屋:アイテム購入:アイテム購入の実行.
		GoodsShop_ItemSellSelect, //!<  道具屋:アイテム売却:アイテム売却選択.
		GoodsShop_ItemSellQuantity, //!<  道具屋:アイテム売却:個数.
		GoodsShop_ItemSellConfirm, //!<  道具屋:アイテム売却:売却確認.
		GoodsShop_ItemSellExecute, //!<  道具屋:アイテム売却:アイテム売却の実行.
	
		Bazaar_ItemBidPrepare, //!< 競り市:アイテム入札:準備.
		Bazaar_ItemBidSelect, //!< 競り市:アイテム入札:アイテム入札選択.
		Bazaar_ItemBidSortOrder, //!< 競り市:アイテム入札:並び替え:大項目
		Bazaar_ItemBidSortOrder_EquipLevel, //!< 競り市:アイテム入札:並び替え:装備Lv:項目
		Bazaar_ItemBidFilter_TopMenu, //!< 競り市:アイテム入札:絞込み:トップメニュー .
		Bazaar_ItemBidFilter, //!< 競り市:アイテム入札:絞込み:詳細 .
		Bazaar_ItemBidFilter_Range, //!< 競り市:アイテム入札:絞込み:詳細:範囲指定モード
		Bazaar_ItemBidFilter_EquipItemType, //!< 競り市:アイテム入札:絞込み:詳細:装備:種別選択
		Bazaar_ItemBidFilter_Essence, //!< 競り市:アイテム入札:絞込み:詳細:エッセンスレア度:選択
		Bazaar_ItemBidFilter_Skill, //!< 競り市:アイテム入札:絞込み:詳細:スキル選択
		Bazaar_ItemBidFilter_EquipLevel, //!< 競り市:アイテム入札:絞込み:詳細:装備Lv mode 選択
		Bazaar_ItemBidFilter_EquipLevel_Range, //!< 競り市:アイテム入札:絞込み:詳細:装備Lv 選択モード 範囲指定
		Bazaar_ItemBidFilter_Resist, //!< 競り市:アイテム入札:絞込み:詳細:耐性 選択
		Bazaar_ItemBidFilter_Resist_SkillElement, //!< 競り市:アイテム入札:絞込み:詳細:耐性:スキル属性 選択
		Bazaar_ItemBidSearch, //!< 競り市:アイテム入札:検索 .
		Bazaar_ItemBidConfirm, //!< 競り市:アイテム入札:確認.
		Bazaar_ItemBidExecute, //!< 競り市:アイテム入札:アイテム入札の実行.
		Bazaar_ItemOfferPrepare, //!< 競り市:アイテム出品:準備.
		Bazaar_ItemOfferList, //!< 競り市:アイテム出品:一覧.
		Bazaar_ItemOfferSelect, //!< 競り市:アイテム出品:アイテム出品選択.
		Bazaar_ItemOfferProperty, //!< 競り市:アイテム出品:入札プロパティ.
		Bazaar_ItemOfferConfirm, //!< 競り市:アイテム出品:確認.
		Bazaar_ItemOfferExecute, //!< 競り市:アイテム出品:アイテム出品の実行.
		Bazaar_ItemClaimExecute, //!< 競り市:クレームの実行.
		Bazaar_ItemRepurchaseConfirm, //!< 競り市:買い戻し確認.
		Bazaar_ItemRepurchaseExecute, //!< 競り市:買い戻し実行.

		/// <summary>
		/// The bank steps run Prepare, then GoldQuantity, GoldBuyConfirm and GoldBuyExecute, and
		/// both the cancel and finish paths return to GoldQuantity.
		/// </summary>
		Bank_Prepare, //!< 銀行:準備.
		Bank_GoldQuantity, //!< 銀行:G購入数指定.
		Bank_GoldBuyConfirm, //!< 銀行:G購入確認.
		Bank_GoldBuyExecute, //!< 銀行:G購入の実行.
		
		Guild_QuestSelect, //!< ギルド：クエストPt選択.
		Guild_RewardClaimExecute, //!< ギルド：排除完了報酬の実行.
		
		Church_Prepare, //!< 教会：準備.
		Church_JobSelect, //!< 教会：職業選択.
		Church_JobChangeConfirm, //!< 教会：職業転職確認.
		Church_JobChangeExecute, //!< 教会：職業転職の実行.
	
		/// <summary>
		/// The Common_ steps are shared by several shop flows rather than belonging to one of them.
		/// </summary>
		Common_GoldBuy, //!< 共通：Gの購入.
		Common_AddInventorySlot, //!< 共通：アイテム欄枠拡張.
		Common_AddInventorySlotByButton, //!< 共通：アイテム欄枠拡張ボタン.
		Common_AddOfferSlotByButton, //!< 共通：出品枠の購入ボタン.
		Common_ReduceTimeByButton, //!< 共通：短縮ボタン.
		Common_Snapshot, //!< 共通：スナップショット.
		Common_ItemDetail, //!< 共通：アイテム（スペック）.
		Common_QuestDetail, //!< 共通.ミニクエスト詳細.
		/// <summary>
		/// Num is not a real step; it equals the number of steps above it, so it must stay last.
		/// </summary>
		Num,
	}
}
}
