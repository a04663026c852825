/*
 * Holds bazaar state on the static Bazaar instance: fee and markup rates, a slot price table,
 * offers from the server kept both as raw dictionaries and as parsed EquipmentData (for general
 * offers and for the player's own), and sort and filter settings. The static Setup methods fill
 * these from server dictionaries, and both offer tables go through ParseToOfferingItems, which can
 * replace or add to them. GetSortedOfferingEquipmentItems orders the equipment offers using
 * SortSetting, and the fee helpers round the fee up onto a price.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    public class BazaarData
    {
        #region プロパティ
        public float                                           Fee { get; set; }
        public float                                           OfferingPriceMaxMarkup { get; set; }
        public float                                           OfferingPriceMaxEquipmentAddMarkup { get; set; }
        public float                                           OfferingPriceInitialMarkup { get; set; }

        public int                                             MaxOfferingSlots { get; set; }
        /// <summary>
        /// Keys are slot-count thresholds and values are prices; SortedList keeps the keys
        /// ascending, and GetOfferingSlotPrice depends on that order.
        /// </summary>
        public SortedList<int, int>                            OfferingSlotPrices { get; private set; }

        public Dictionary<string, object>                      OfferingItems { get; private set; }
        public Dictionary<string, EquipmentData>               OfferingEquipmentItems { get; private set; }    // 装備品

        public Dictionary<string, object>                      MyOfferingItems { get; private set; }
        public Dictionary<string, EquipmentData>               MyOfferingEquipmentItems { get; private set; }  // 装備品

        public BazaarSortSetting                               SortSetting { get; private set; }               // バザーソート条件
        public BazaarFilterSetting                             FilterSetting { get; private set; }             // バザーフィルタ条件
        #endregion


        #region 静的メンバ
        /// <summary>
        /// Created by the static constructor, which the private instance constructor limits to
        /// being the only creator.
        /// </summary>
        public static BazaarData                               Bazaar;
        #endregion


        #region 静的関数
        /// <summary>
        /// 静的コンストラクタ
        /// </summary>
        static BazaarData()
        {
            Bazaar = new BazaarData();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private BazaarData()
        {
            Fee = 0.0f;
            OfferingPriceMaxMarkup = 0.0f;
            OfferingPriceMaxEquipmentAddMarkup = 0.0f;
            OfferingPriceInitialMarkup = 0.0f;

            MaxOfferingSlots = 0;
            OfferingSlotPrices = new SortedList<int, int>();

            OfferingItems = new Dictionary<string, object>();
            OfferingEquipmentItems = new Dictionary<string, EquipmentData>();

            MyOfferingItems = new Dictionary<string, object>();
            MyOfferingEquipmentItems = new Dictionary<string, EquipmentData>();

            SortSetting = new BazaarSortSetting();
            FilterSetting = new BazaarFilterSetting();
        }

        /// <summary>
        /// オファースロット価格テーブルをセットアップ
        /// </summary>
        public static void SetupOfferingSlotPriceTable(System.Collections.Generic.IDictionary<string, object> slotPrices)
        {
            // The table is cleared first, so passing null leaves it empty.
            Bazaar.OfferingSlotPrices.Clear();

            if (slotPrices != null)
            {
                foreach (KeyValuePair<string, object> kvp in slotPrices)
                {
                    // Keys and values are parsed as int; a repeated numeric key throws from
                    // SortedList.Add.
                    Bazaar.OfferingSlotPrices.Add(int.Parse(kvp.Key.ToString()), int.Parse(kvp.Value.ToString()));
                }
            }
        }

        /// <summary>
        /// オファースロットの価格を取得
        /// </summary>
        public static int GetOfferingSlotPrice(int slots)
        {
            // Walks the thresholds in ascending order and takes the price of the first key that is
            // at least slots. With the table {2:100, 5:300}, slot 1 gives 100, slot 3 gives 300,
            // and slot 7, which is past every key, gets the last price, 300. An empty table gives
            // 0.
            int price = 0;

            foreach (KeyValuePair<int, int> kvp in Bazaar.OfferingSlotPrices)
            {
                price = kvp.Value;
                if (slots <= kvp.Key)
                {
                    break;
                }
            }

            return price;
        }

        /// <summary>
        /// 範囲のオファースロットの総額を取得
        /// </summary>
        public static int GetOfferingSlotTotalPrice(int slotsFrom, int slotsTo)
        {
            int price = 0;

            // Adds up the price of each slot after slotsFrom up to slotsTo, which is the cost of
            // growing from slotsFrom slots to slotsTo slots. With the table above, going from 1 to
            // 3 costs 100 + 300 = 400. When slotsTo is not greater than slotsFrom, the result is
            // 0.
            for (int i = slotsFrom + 1; i <= slotsTo; ++i)
            {
                price += GetOfferingSlotPrice(i);
            }

            return price;
        }

        /// <summary>
        /// クライアント提示ショップ商品情報をセットアップ
        /// </summary>
        public static void SetupOfferingItems(System.Collections.Generic.IDictionary<string, object> offerDic, bool isAdditive)
        {
            // Public offers go into OfferingItems and OfferingEquipmentItems; isAdditive chooses
            // whether to merge or to replace.
            ParseToOfferingItems(offerDic, isAdditive, Bazaar.OfferingItems, Bazaar.OfferingEquipmentItems);
        }

        /// <summary>
        /// 自分オファー品情報をセットアップ
        /// </summary>
        public static void SetupMyOfferingItems(System.Collections.Generic.IDictionary<string, object> offerDic, bool isAdditive)
        {
            // The player's own offers are kept in their own pair of tables, so loading them never
            // touches the public offers.
            ParseToOfferingItems(offerDic, isAdditive, Bazaar.MyOfferingItems, Bazaar.MyOfferingEquipmentItems);
        }
        #endregion


        #region メンバ関数
        /// <summary>
        /// ソート済みオファー品情報の取得
        /// </summary>
        public System.Collections.Generic.Dictionary<string, EquipmentData> GetSortedOfferingEquipmentItems()
        {
            // リストに変換してソート
            List<KeyValuePair<string, EquipmentData>> lists = new List<KeyValuePair<string, EquipmentData>>();
            // The pairs are copied into a list because a Dictionary cannot be sorted in place.
            foreach (KeyValuePair<string, EquipmentData> kvp in OfferingEquipmentItems)
            {
                lists.Add(kvp);
            }
            lists.Sort((KeyValuePair<string, EquipmentData> pair1, KeyValuePair<string, EquipmentData> pair2) =>
            {
                // ソートキー種別ごとの比較
                int ans = 0;
                bool isCheckLastKeys = false;
                var data1 = pair1.Value;
                var data2 = pair2.Value;

                // Unknown key types fall through to the Category group through the default label.
                switch(SortSetting.SortKeyType)
                {
                    default:
                    case BazaarSortKeyType.Category:
                    case BazaarSortKeyType.SubCategory:
                    case BazaarSortKeyType.EquipItemType:
                    {
                        // Category order: 0 for a valid equipment ID, 1 for a consumable ID, 2 for
                        // anything else. The value is negated so that the default Descending flip
                        // at the end puts equipment first, then consumables, then the rest.
                        int order1 = (data1.IsValidID() ? 0 : ConsumableItemData.IsValidID(data1.EquipmentID) ? 1 : 2);
                        int order2 = (data2.IsValidID() ? 0 : ConsumableItemData.IsValidID(data2.EquipmentID) ? 1 : 2);

                        ans = -(order1 - order2);
                    }
                    break;
                    case BazaarSortKeyType.Essence:
                    {
                        // Essence is negated like the category rank, so its direction is opposite
                        // to the plain numeric keys below.
                        ans = -(((int)data1.Essence) - ((int)data2.Essence));
                    }
                    break;
                    case BazaarSortKeyType.Rarity:
                    {
                        ans = data1.Rarity - data2.Rarity;
                    }
                    break;
                    case BazaarSortKeyType.HP:
                    {
                        ans = data1.HP - data2.HP;
                    }
                    break;
                    case BazaarSortKeyType.Attack:
                    {
                        ans = data1.Attack - data2.Attack;
                    }
                    break;
                    case BazaarSortKeyType.Defense:
                    {
                        ans = data1.Defense - data2.Defense;
                    }
                    break;
                    case BazaarSortKeyType.Magic:
                    {
                        ans = data1.Magic - data2.Magic;
                    }
                    break;
                    case BazaarSortKeyType.Agility:
                    {
                        ans = data1.Speed - data2.Speed;
                    }
                    break;
                    case BazaarSortKeyType.EnhanceLevel:
                    {
                        ans = data1.Level - data2.Level;
                    }
                    break;
                    case BazaarSortKeyType.EquipLevel:
                    {
                        // Compares the level each item requires for SortSetting.SortJob, not the
                        // item's own level.
                        ans = data1.GetLevelReq(SortSetting.SortJob) - data2.GetLevelReq(SortSetting.SortJob);
                    }
                    break;
                    case BazaarSortKeyType.Quantity:
                    {
                        ans = data1.Quantity - data2.Quantity;
                    }
                    break;
                    case BazaarSortKeyType.Price:
                    {
                        ans = data1.Price - data2.Price;
                    }
                    break;
                    case BazaarSortKeyType.DaysLeft:
                    {
                        // Only the sign of the long tick difference is kept, so a large gap cannot
                        // overflow an int cast.
                        var diffTicks = data1.OfferedDate.Ticks - data2.OfferedDate.Ticks;
                        ans = (diffTicks > 0) ? 1 : (diffTicks < 0) ? -1 : 0;
                    }
                    break;
                }

                // ソートキーが同じだったら、カテゴリで比較する
                if (ans == 0 && SortSetting.SortKeyType != BazaarSortKeyType.Category)
                {     
                    // A tie on any key other than Category falls back to category order, this time
                    // without negation: equipment (0) comes before consumables (1), the same
                    // result the primary key gives under Descending.
                    int order1 = (data1.IsValidID() ? 0 : ConsumableItemData.IsValidID(data1.EquipmentID) ? 1 : 2);
                    int order2 = (data2.IsValidID() ? 0 : ConsumableItemData.IsValidID(data2.EquipmentID) ? 1 : 2);

                    ans = order1 - order2;
                    // Tie-break results skip the direction flip below, so the category and ID
                    // order stays fixed whichever SortOrderType is chosen.
                    isCheckLastKeys = true;
                }

                // ソートキーが同じだったら、IDで比較する
                if (ans == 0)
                {
                    // The last tie-break is an ordinal, case-insensitive ID comparison. Items
                    // whose IDs are also equal compare as 0, and List.Sort is not stable, so their
                    // order is not fixed.
                    ans = String.Compare(data1.EquipmentID,
                                            data2.EquipmentID,
                                            System.StringComparison.OrdinalIgnoreCase);
                    isCheckLastKeys = true;
                }
                
                // Results decided by a tie-break are returned as they are.
                if (isCheckLastKeys == true)
                {
                    return ans;
                }

                // ソート順の調整
                return (SortSetting.SortOrderType == BazaarSortOrderType.Descending) ? -ans : ans;
            });

            // 再度連想配列に変換
            Dictionary<string, EquipmentData> retDic = new Dictionary<string, EquipmentData>();

            // The sorted order exists only as the insertion order of this new dictionary.
            foreach (KeyValuePair<string, EquipmentData> info in lists)
            {
                retDic.Add(info.Key, info.Value);
            }

            return retDic;
        }

        /// <summary>
        /// 手数料を取得
        /// </summary>
        public int GetFeePrice(int price)
        {
            // Uses the Fee property, which is 0 until it is set, so the fee is 0 until then.
            return GetFeePrice(price, Fee);
        }

        /// <summary>
        /// 手数料を含めた合計の価格を取得
        /// </summary>
        public int GetFeeAddedPrice(int price)
        {
            return GetFeeAddedPrice(price, Fee);
        }

        /// <summary>
        /// 手数料を取得
        /// </summary>
        public int GetFeePrice(int price, float fee)
        {
            // Rounds up, so any fractional fee costs a whole unit: price 999 × 0.05 = 49.95 gives
            // 50.
            return Mathf.CeilToInt(price * fee);
        }

        /// <summary>
        /// 手数料を含めた合計の価格を取得
        /// </summary>
        public int GetFeeAddedPrice(int price, float fee)
        {
            // The price plus the rounded-up fee: 999 becomes 1049 with a fee of 0.05.
            return price + GetFeePrice(price, fee);
        }
        #endregion


        #region プライベート静的関数
        /// <summary>
        /// サーバーから来たオファー情報をパースしてオファー品情報に変換
        /// </summary>
        private static void ParseToOfferingItems(System.Collections.Generic.IDictionary<string, object> offerDic, bool isAdditive,
                                                    Dictionary<string, object> offerItems, Dictionary<string, EquipmentData> offerEquipItems)
        {
            // Null input leaves both tables as they were, even when isAdditive is false.
            if (offerDic == null)
                return;

            // 追記ではなかった場合、既存情報をクリアする
            if (!isAdditive)
            {
                // Replace mode empties both tables before reading, so offers that are no longer
                // listed disappear.
                offerItems.Clear();
                offerEquipItems.Clear();
            }

            // アイテム情報を取得
            foreach (KeyValuePair<string, object> kvp in offerDic)
            {
                // アイテム情報
                if (!offerItems.ContainsKey(kvp.Key))
                    offerItems.Add(kvp.Key, kvp.Value);

                // EquipmentData生成
                var param = kvp.Value as Dictionary<string, object>;
                // Only entries whose value is a Dictionary<string, object> produce EquipmentData;
                // any other value is kept only in the raw table.
                if (param != null)
                {
                    // In add mode an existing key keeps its earlier EquipmentData, so newer data
                    // for the same article is not applied.
                    if (!offerEquipItems.ContainsKey(kvp.Key))
                    {
                        var data = EquipmentData.ParseEquipment(param, true);
                        // The offer key is stored on the parsed data, so an item taken from the
                        // sorted table can still be matched to its article.
                        data.ArticleKey = kvp.Key;
                        offerEquipItems.Add(kvp.Key, data);
                    }
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// バザーソート条件
    /// </summary>
    public class BazaarSortSetting
    {
        #region プロパティ
        // ソートキー
        public BazaarSortKeyType  SortKeyType { get; set; }

        // ソートジョブ
        public PlayerJob          SortJob { get; set; }

        // ソート順
        public BazaarSortOrderType SortOrderType { get; set; }
        #endregion


        #region メンバ関数
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BazaarSortSetting()
        {
            // A new setting starts at the same defaults that ResetAll restores.
            ResetAll();
        }
        
        public void ResetAll()
        {
            // Defaults are Category key, Warrior job and Descending order; under these, equipment
            // is listed before consumables.
            SortKeyType = BazaarSortKeyType.Category;
            SortJob = PlayerJob.Warrior;
            SortOrderType = BazaarSortOrderType.Descending;
        }
        #endregion
    }
}
