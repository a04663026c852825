/*
 * Holds the player's one shared inventory: owned equipment instances under their own keys, counted
 * consumables, ingredients, accessories and key items, the equipped equipment and accessory slots,
 * currencies and slot capacity. SetupInventory fills the static Inventory instance from a loaded
 * dictionary, and the Set/Inc/Dec methods change item counts, each ending by recomputing the
 * used-slot total. The categorized getters turn the stores into sorted lists: consumables and
 * ingredients are split into stacks of MaxStack, and accessories into single units.
 * SetupUsedSlotNum counts exactly those list entries against SlotNum. Equipped state leaves the
 * class three ways: applied to a PlayerData, written to a save-shaped dictionary, or sent in a
 * network request whose reply updates the player's snapshot key.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
    /// <summary>
    /// The constructor is private, so the class is reached only through the static Inventory field,
    /// and every static method here reads and writes that one instance.
    /// </summary>
    public class InventoryData
    {
        /// <summary>
        /// Starts every store empty and every number at zero; UsedSlotNum keeps its default of zero
        /// until SetupUsedSlotNum first runs.
        /// </summary>
        private InventoryData()
        {
            EquipmentItems = new Dictionary<string, EquipmentData>();
            EquippedEquipmentItems = new Dictionary<string, EquipmentData>();
            EquippedEquipmentSlots = new Dictionary<string, PlayerEquipSlot>();
            ConsumableItems = new Dictionary<string, int>();
            KeyItems = new Dictionary<string, int>();
            SelectedConsumableItems = new Dictionary<string, int>();
            SelectedConsumableItemList = new List<string>();
            IngredientItems = new Dictionary<string, int>();
            SynthesisResults = new Dictionary<string, Dictionary<string, object>>();
            AccessoryItems = new Dictionary<string, int>();
            EquippedAccessorySlots = new Dictionary<PlayerAccessorySlot, string>();
            Gold = 0;
            ChestKey = 0;
            BattleCoin = 0;
            SlotNum = 0;
            MaxStack = 0;
        }

        /// <summary>
        /// The shared instance that SetupInventory, SetupInventoryEquipment and the selection
        /// helpers all write into.
        /// </summary>
        public static InventoryData Inventory = new InventoryData();

        /// <summary>
        /// Owned equipment indexed by each instance's EquipmentKey, so two copies of one
        /// EquipmentID live under different keys. Equipped items stay in here too, which is why
        /// they still count toward used slots.
        /// </summary>
        private Dictionary<string, EquipmentData> EquipmentItems { get; set; }

        /// <summary>
        /// The equipped subset of EquipmentItems, under the same keys and holding the same
        /// EquipmentData objects.
        /// </summary>
        public Dictionary<string, EquipmentData> EquippedEquipmentItems { get; private set; }

        /// <summary>
        /// Slot of each equipped key; filled together with EquippedEquipmentItems and read only for
        /// keys found there.
        /// </summary>
        public Dictionary<string, PlayerEquipSlot> EquippedEquipmentSlots { get; private set; }

        /// <summary>
        /// Consumable counts per ID. After SetupInventory runs without isKeepSelCons, these counts
        /// include each selected unit, so readers subtract SelectedConsumableItems to get the
        /// unselected amount.
        /// </summary>
        private Dictionary<string, int> ConsumableItems { get; set; }

        /// <summary>
        /// Loaded by SetupInventory but never part of the used-slot count.
        /// </summary>
        public Dictionary<string, int> KeyItems { get; private set; }

        /// <summary>
        /// How many of each consumable ID is selected; empty IDs are never counted here.
        /// </summary>
        public Dictionary<string, int> SelectedConsumableItems { get; private set; }

        /// <summary>
        /// Selected consumable IDs in the order received, with repeats and empty strings kept.
        /// </summary>
        public List<string> SelectedConsumableItemList { get; private set; }

        /// <summary>
        /// Ingredient counts per ID; they are split into MaxStack-sized stacks when slots are
        /// counted.
        /// </summary>
        private Dictionary<string, int> IngredientItems { get; set; }

        /// <summary>
        /// Synthesis process data per slot ID; an entry holds null when its loaded value was not a
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        public Dictionary<string, Dictionary<string, object>> SynthesisResults { get; private set; }

        /// <summary>
        /// Accessory counts per ID; each unit takes its own slot.
        /// </summary>
        public Dictionary<string, int> AccessoryItems { get; private set; }

        /// <summary>
        /// Accessory ID per slot, stored as loaded; entries may hold empty strings, which
        /// ApplyAccessoriesToPlayer skips.
        /// </summary>
        public Dictionary<PlayerAccessorySlot, string> EquippedAccessorySlots { get; private set; }

        public int Gold { get; set; }

        public int ChestKey { get; set; }

        public int BattleCoin { get; set; }

        /// <summary>
        /// Capacity compared with UsedSlotNum by IsUsedSlotFull and IsUsedSlotOver.
        /// </summary>
        public int SlotNum { get; set; }

        /// <summary>
        /// Cached result of SetupUsedSlotNum; it changes only when that method runs, not when a
        /// store is edited elsewhere.
        /// </summary>
        public int UsedSlotNum { get; private set; }

        /// <summary>
        /// Stack size for consumables and ingredients; zero or less makes each ID a single entry,
        /// whatever its amount.
        /// </summary>
        public int MaxStack { get; private set; }

        /// <summary>
        /// Returns a new dictionary, so callers can add or remove entries without touching the
        /// store, though the EquipmentData values are the same objects.
        /// </summary>
        public Dictionary<string, EquipmentData> GetEquipmentItems()
        {
            return EquipmentItems.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Copy of the raw counts, which still include selected units.
        /// </summary>
        public Dictionary<string, int> GetConsumableItems()
        {
            return ConsumableItems.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Copy of the raw ingredient counts, before any stacking.
        /// </summary>
        public Dictionary<string, int> GetIngredientItems()
        {
            return IngredientItems.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Copy of the raw accessory counts.
        /// </summary>
        public Dictionary<string, int> GetAccessoryItems()
        {
            return AccessoryItems.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// 武器と防御具に分類したIDリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<string>> GetEquipmentIDCategorizedData()
        {
            // The result always has both "Weapon" and "Protector" keys, even when a list is empty.
            var retDic = new Dictionary<string, List<string>>();

            var weaponList = new List<string>();
            var protectorList = new List<string>();
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    // Weapon is tested first, so an ID that also passes IsArmor or IsShield is
                    // listed only as a weapon. IDs that pass none of the three tests are left out.
                    if (EquipmentData.IsWeapon(data.EquipmentID))
                    {
                        weaponList.Add(data.EquipmentID);
                    }
                    else if (EquipmentData.IsArmor(data.EquipmentID) || EquipmentData.IsShield(data.EquipmentID))
                    {
                        protectorList.Add(data.EquipmentID);
                    }
                }
            }
            // Ordinal, case-insensitive order on IDs; copies of one ID from separate instances end
            // up next to each other.
            weaponList.Sort(
                delegate (string id1, string id2)
                {
                    return string.Compare(id1, id2, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            protectorList.Sort(
                delegate (string id1, string id2)
                {
                    return string.Compare(id1, id2, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Weapon", weaponList);
            retDic.Add("Protector", protectorList);

            return retDic;
        }

        /// <summary>
        /// 武器と防御具に分類したキーとIDのペアリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<KeyValuePair<string, string>>> GetEquipmentPairCategorizedData()
        {
            // Same split as GetEquipmentIDCategorizedData, but each entry is a (instance key,
            // EquipmentID) pair, so callers can tell copies of one ID apart.
            var retDic = new Dictionary<string, List<KeyValuePair<string, string>>>();

            var weaponList = new List<KeyValuePair<string, string>>();
            var protectorList = new List<KeyValuePair<string, string>>();
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (EquipmentData.IsWeapon(data.EquipmentID))
                    {
                        weaponList.Add(new KeyValuePair<string, string>(item.Key, data.EquipmentID));
                    }
                    else if (EquipmentData.IsArmor(data.EquipmentID) || EquipmentData.IsShield(data.EquipmentID))
                    {
                        protectorList.Add(new KeyValuePair<string, string>(item.Key, data.EquipmentID));
                    }
                }
            }
            // Sorted by the ID half only; List.Sort is not stable, so pairs sharing an ID can come
            // out in any order relative to each other.
            weaponList.Sort(
                delegate (KeyValuePair<string, string> pair1, KeyValuePair<string, string> pair2)
                {
                    return string.Compare(pair1.Value, pair2.Value, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            protectorList.Sort(
                delegate (KeyValuePair<string, string> pair1, KeyValuePair<string, string> pair2)
                {
                    return string.Compare(pair1.Value, pair2.Value, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Weapon", weaponList);
            retDic.Add("Protector", protectorList);

            return retDic;
        }

        /// <summary>
        /// 指定のスロットに装備できるキーとIDのペアリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<KeyValuePair<string, string>>> GetSlotEquipmentPairCategorizedData(PlayerEquipSlot slot)
        {
            // Body accepts armor only, and either hand accepts weapons and shields alike. Any
            // other slot value falls through the switch and gets an empty dictionary.
            var retDic = new Dictionary<string, List<KeyValuePair<string, string>>>();

            switch(slot)
            {
                case PlayerEquipSlot.Body:
                    {
                        var bodyList = new List<KeyValuePair<string, string>>();
                        foreach (var item in EquipmentItems)
                        {
                            if (item.Value != null)
                            {
                                var data = item.Value;
                                if (EquipmentData.IsArmor(data.EquipmentID))
                                {
                                    bodyList.Add(new KeyValuePair<string, string>(item.Key, data.EquipmentID));
                                }
                            }
                        }
                        bodyList.Sort(
                            delegate (KeyValuePair<string, string> pair1, KeyValuePair<string, string> pair2)
                            {
                                return string.Compare(pair1.Value, pair2.Value, System.StringComparison.OrdinalIgnoreCase);
                            }
                        );
                        retDic.Add("Body", bodyList);
                    }
                    break;
                case PlayerEquipSlot.LeftHand:
                case PlayerEquipSlot.RightHand:
                    {
                        var equipList = new List<KeyValuePair<string, string>>();
                        foreach (var item in EquipmentItems)
                        {
                            if (item.Value != null)
                            {
                                var data = item.Value;
                                if (EquipmentData.IsWeapon(data.EquipmentID) || EquipmentData.IsShield(data.EquipmentID))
                                {
                                    equipList.Add(new KeyValuePair<string, string>(item.Key, data.EquipmentID));
                                }
                            }
                        }
                        equipList.Sort(
                            delegate (KeyValuePair<string, string> pair1, KeyValuePair<string, string> pair2)
                            {
                                return string.Compare(pair1.Value, pair2.Value, System.StringComparison.OrdinalIgnoreCase);
                            }
                        );
                        // The single list is labelled with the hand that was asked for, so the
                        // result holds exactly one key.
                        retDic.Add((slot == PlayerEquipSlot.LeftHand) ? "LeftHand" : "RightHand", equipList);
                    }
                    break;
            }

            return retDic;
        }

        /// <summary>
        /// 武器と防御具に分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<EquipmentData>> GetEquipmentCategorizedData()
        {
            // Same weapon-first split as the ID version but returns the EquipmentData objects.
            // SetupUsedSlotNum counts these two lists, so equipment in neither category takes no
            // slot.
            var retDic = new Dictionary<string, List<EquipmentData>>();

            var weaponList = new List<EquipmentData>();
            var protectorList = new List<EquipmentData>();
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (EquipmentData.IsWeapon(data.EquipmentID))
                    {
                        weaponList.Add(data);
                    }
                    else if (EquipmentData.IsArmor(data.EquipmentID) || EquipmentData.IsShield(data.EquipmentID))
                    {
                        protectorList.Add(data);
                    }
                }
            }
            weaponList.Sort(
                delegate (EquipmentData equip1, EquipmentData equip2)
                {
                    return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            protectorList.Sort(
                delegate (EquipmentData equip1, EquipmentData equip2)
                {
                    return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Weapon", weaponList);
            retDic.Add("Protector", protectorList);

            return retDic;
        }

        /// <summary>
        /// 指定のスロットに装備できるリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<EquipmentData>> GetSlotEquipmentCategorizedData(PlayerEquipSlot slot)
        {
            // Same slot rules as GetSlotEquipmentPairCategorizedData, returning EquipmentData
            // objects instead of key/ID pairs.
            var retDic = new Dictionary<string, List<EquipmentData>>();

            switch (slot)
            {
                case PlayerEquipSlot.Body:
                    {
                        var bodyList = new List<EquipmentData>();
                        foreach (var item in EquipmentItems)
                        {
                            if (item.Value != null)
                            {
                                var data = item.Value;
                                if (EquipmentData.IsArmor(data.EquipmentID))
                                {
                                    bodyList.Add(data);
                                }
                            }
                        }
                        bodyList.Sort(
                            delegate (EquipmentData equip1, EquipmentData equip2)
                            {
                                return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                            }
                        );
                        retDic.Add("Body", bodyList);
                    }
                    break;
                case PlayerEquipSlot.LeftHand:
                case PlayerEquipSlot.RightHand:
                    {
                        var equipList = new List<EquipmentData>();
                        foreach (var item in EquipmentItems)
                        {
                            if (item.Value != null)
                            {
                                var data = item.Value;
                                if (EquipmentData.IsWeapon(data.EquipmentID) || EquipmentData.IsShield(data.EquipmentID))
                                {
                                    equipList.Add(data);
                                }
                            }
                        }
                        equipList.Sort(
                            delegate (EquipmentData equip1, EquipmentData equip2)
                            {
                                return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                            }
                        );
                        retDic.Add((slot == PlayerEquipSlot.LeftHand) ? "LeftHand" : "RightHand", equipList);
                    }
                    break;
            }

            return retDic;
        }

        /// <summary>
        /// 武器に分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<EquipmentData>> GetWeaponCategorizedData()
        {
            // Weapons only, under the single "Weapon" key.
            var retDic = new Dictionary<string, List<EquipmentData>>();

            var weaponList = new List<EquipmentData>();
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (EquipmentData.IsWeapon(data.EquipmentID))
                    {
                        weaponList.Add(data);
                    }
                }
            }
            weaponList.Sort(
                delegate (EquipmentData equip1, EquipmentData equip2)
                {
                    return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Weapon", weaponList);

            return retDic;
        }

        /// <summary>
        /// 盾に分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<EquipmentData>> GetShieldCategorizedData()
        {
            // Shields come back under "Protector", the same key GetArmorCategorizedData uses, so
            // callers cannot tell the two results apart by key.
            var retDic = new Dictionary<string, List<EquipmentData>>();

            var shieldList = new List<EquipmentData>();
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (EquipmentData.IsShield(data.EquipmentID))
                    {
                        shieldList.Add(data);
                    }
                }
            }
            shieldList.Sort(
                delegate (EquipmentData equip1, EquipmentData equip2)
                {
                    return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Protector", shieldList);

            return retDic;
        }

        /// <summary>
        /// 防具に分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<EquipmentData>> GetArmorCategorizedData()
        {
            // Armor only, under the single "Protector" key.
            var retDic = new Dictionary<string, List<EquipmentData>>();

            var armorList = new List<EquipmentData>();
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (EquipmentData.IsArmor(data.EquipmentID))
                    {
                        armorList.Add(data);
                    }
                }
            }
            armorList.Sort(
                delegate (EquipmentData equip1, EquipmentData equip2)
                {
                    return string.Compare(equip1.EquipmentID, equip2.EquipmentID, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Protector", armorList);

            return retDic;
        }

        /// <summary>
        /// 消費アイテムに分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<KeyValuePair<string, int>>> GetConsumableCategorizedData()
        {
            var retDic = new Dictionary<string, List<KeyValuePair<string, int>>>();

            var consList = new List<KeyValuePair<string, int>>();
            foreach (var pair in ConsumableItems)
            {
                string itemID = pair.Key;
                int itemNum = pair.Value;
                // Selected units are subtracted first and the rest clamped at zero, so only
                // unselected consumables are listed.
                if (SelectedConsumableItems.ContainsKey(itemID))
                {
                    itemNum -= SelectedConsumableItems[itemID];
                    if (itemNum < 0)
                    {
                        itemNum = 0;
                    }
                }
                // Only IDs with this prefix, compared case-insensitively, are listed; any other
                // key in ConsumableItems takes no slot.
                if (itemID.StartsWith("consumable_", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (MaxStack > 0)
                    {
                        // Ceiling division: with MaxStack 10, 25 items give (25 + 9) / 10 = 3
                        // stacks. A count of zero or less still yields one entry holding that
                        // count, so an ID whose units are all selected keeps one slot.
                        int dupNum = itemNum <= 0 ? 1 : (itemNum + MaxStack - 1) / MaxStack;
                        for (int dup = 0; dup < dupNum; dup++)
                        {
                            if (dup < dupNum - 1)
                            {
                                consList.Add(new KeyValuePair<string, int>(itemID, MaxStack));
                            }
                            else
                            {
                                // The last stack takes the remainder: 25 - 10 * 2 = 5. For an
                                // exact multiple such as 20, dupNum is 2 and the last stack is a
                                // full 10, not 0.
                                consList.Add(new KeyValuePair<string, int>(itemID, itemNum - (MaxStack * (dupNum - 1))));
                            }
                        }
                    }
                    else
                    {
                        // Without a positive MaxStack the whole count becomes one entry.
                        consList.Add(new KeyValuePair<string, int>(itemID, itemNum));
                    }
                }
            }
            // Stacks are sorted by ID; List.Sort is not stable, so the full and partial stacks of
            // one ID may appear in either order.
            consList.Sort(
                delegate (KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2)
                {
                    return string.Compare(pair1.Key, pair2.Key, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Consumable", consList);

            return retDic;
        }

        /// <summary>
        /// 素材アイテムに分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<KeyValuePair<string, int>>> GetIngredientCategorizedData()
        {
            var retDic = new Dictionary<string, List<KeyValuePair<string, int>>>();

            var ingrList = new List<KeyValuePair<string, int>>();
            foreach (var pair in IngredientItems)
            {
                string itemID = pair.Key;
                int itemNum = pair.Value;
                // Same stacking as consumables, but nothing is subtracted for selection. Only IDs
                // with the "ingredient_" prefix are listed.
                if (itemID.StartsWith("ingredient_", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (MaxStack > 0)
                    {
                        // With MaxStack 5 and 12 of an item: (12 + 4) / 5 = 3 stacks of 5, 5 and
                        // 2.
                        var dupNum = itemNum <= 0 ? 1 : (itemNum + MaxStack - 1) / MaxStack;
                        for (int dup = 0; dup < dupNum; dup++)
                        {
                            if (dup < dupNum - 1)
                            {
                                ingrList.Add(new KeyValuePair<string, int>(itemID, MaxStack));
                            }
                            else
                            {
                                ingrList.Add(new KeyValuePair<string, int>(itemID, itemNum - (MaxStack * (dupNum - 1))));
                            }
                        }
                    }
                    else
                    {
                        ingrList.Add(new KeyValuePair<string, int>(itemID, itemNum));
                    }
                }
            }
            ingrList.Sort(
                delegate (KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2)
                {
                    return string.Compare(pair1.Key, pair2.Key, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Ingredient", ingrList);

            return retDic;
        }

        /// <summary>
        /// アクセサリーに分類したリストを返します
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, List<KeyValuePair<string, int>>> GetAccessoryCategorizedData()
        {
            var retDic = new Dictionary<string, List<KeyValuePair<string, int>>>();

            var accList = new List<KeyValuePair<string, int>>();
            foreach (var pair in AccessoryItems)
            {
                string itemID = pair.Key;
                int itemNum = pair.Value;
                // Accessories ignore MaxStack: each unit becomes its own entry with count 1, so 3
                // of one ID make 3 entries and a count of zero or less makes none.
                if (itemID.StartsWith("accessory_", System.StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i < itemNum; i++)
                    {
                        accList.Add(new KeyValuePair<string, int>(itemID, 1));
                    }
                }
            }
            accList.Sort(
                delegate (KeyValuePair<string, int> pair1, KeyValuePair<string, int> pair2)
                {
                    return string.Compare(pair1.Key, pair2.Key, System.StringComparison.OrdinalIgnoreCase);
                }
            );
            retDic.Add("Accessory", accList);

            return retDic;
        }

        /// <summary>
        /// 所持枠の使用数を算出します
        /// </summary>
        void SetupUsedSlotNum()
        {
            // Used slots are the total number of list entries from the four categorized getters:
            // equipment instances, consumable and ingredient stacks, and single accessories.
            // Example with MaxStack 10: two weapons, 25 of one consumable with none selected, and
            // three accessories give 2 + 3 + 3 = 8. Key items are never counted.
            var num = 0;
            var equipmentCategorizedData = GetEquipmentCategorizedData();
            foreach (var equipmentCategorizedDataPair in equipmentCategorizedData)
            {
                num += equipmentCategorizedDataPair.Value.Count;
            }
            var consumableCategorizedData = GetConsumableCategorizedData();
            foreach (var consumableCategorizedDataPair in consumableCategorizedData)
            {
                num += consumableCategorizedDataPair.Value.Count;
            }
            var ingredientCategorizedData = GetIngredientCategorizedData();
            foreach (var ingredientCategorizedDataPair in ingredientCategorizedData)
            {
                num += ingredientCategorizedDataPair.Value.Count;
            }
            var accessoryCategorizedData = GetAccessoryCategorizedData();
            foreach (var accessoryCategorizedDataPair in accessoryCategorizedData)
            {
                num += accessoryCategorizedDataPair.Value.Count;
            }

            UsedSlotNum = num;
        }

        /// <summary>
        /// 所持枠の使用数を返します
        /// </summary>
        /// <returns></returns>
        public int GetUsedSlotNum()
        {
            // Returns the cached value without recomputing it.
            return UsedSlotNum;
        }

        /// <summary>
        /// 所持枠が一杯かどうかを返します
        /// </summary>
        /// <returns></returns>
        public bool IsUsedSlotFull()
        {
            // Full already at equality: with SlotNum 20, 20 used slots is full but not over.
            return (GetUsedSlotNum() >= SlotNum) ? true : false;
        }

        /// <summary>
        /// 所持枠が溢れているかどうかを返します
        /// </summary>
        /// <returns></returns>
        public bool IsUsedSlotOver()
        {
            // Over only when strictly above capacity, e.g. 21 used of 20.
            return (GetUsedSlotNum() > SlotNum) ? true : false;
        }

        /// <summary>
        /// 指定のアイテムを何個所持しているかを返します
        /// </summary>
        /// <returns></returns>
        public int GetPossessNum(string itemID)
        {
            // The ID's type is decided by the first IsValidID check that accepts it, in the order
            // equipment, consumable, ingredient, accessory. An ID that no check accepts returns 0.
            int possessNum = 0;

            if (EquipmentData.IsValidID(itemID))
            {
                // Counts every instance, equipped or not, whose EquipmentID matches with ordinal,
                // case-sensitive string equality.
                foreach (var item in EquipmentItems)
                {
                    if (item.Value != null)
                    {
                        var data = item.Value;
                        if (data.EquipmentID == itemID)
                        {
                            possessNum++;
                        }
                    }
                }
            }
            else if (ConsumableItemData.IsValidID(itemID))
            {
                if (ConsumableItems.ContainsKey(itemID))
                {
                    possessNum = ConsumableItems[itemID];
                }
                // Selected units are taken off and the result is clamped at zero: 5 stored with 2
                // selected returns 3.
                if (SelectedConsumableItems.ContainsKey(itemID))
                {
                    possessNum -= SelectedConsumableItems[itemID];
                    if (possessNum < 0)
                    {
                        possessNum = 0;
                    }
                }
            }
            else if (IngredientItemData.IsValidID(itemID))
            {
                if (IngredientItems.ContainsKey(itemID))
                {
                    possessNum = IngredientItems[itemID];
                }
            }
            else if (AccessoryItemData.IsValidID(itemID))
            {
                if (AccessoryItems.ContainsKey(itemID))
                {
                    possessNum = AccessoryItems[itemID];
                }
            }

            return possessNum;
        }

        /// <summary>
        /// 指定のアイテムを指定の個数所持している事にします
        /// </summary>
        public void SetPossessNum(string itemID, int num)
        {
            // An equipment ID is caught by this first branch and changes no count; equipment
            // instances enter only through AddEquipment or SetupInventory.
            if (EquipmentData.IsValidID(itemID))
            {
            }
            else if (ConsumableItemData.IsValidID(itemID))
            {
                // Setting 0 keeps the entry instead of removing it. A zero consumable or
                // ingredient entry whose ID carries the category prefix still takes one slot in
                // SetupUsedSlotNum.
                if (ConsumableItems.ContainsKey(itemID))
                {
                    ConsumableItems[itemID] = num;
                }
                else
                {
                    ConsumableItems.Add(itemID, num);
                }
            }
            else if (IngredientItemData.IsValidID(itemID))
            {
                if (IngredientItems.ContainsKey(itemID))
                {
                    IngredientItems[itemID] = num;
                }
                else
                {
                    IngredientItems.Add(itemID, num);
                }
            }
            else if (AccessoryItemData.IsValidID(itemID))
            {
                if (AccessoryItems.ContainsKey(itemID))
                {
                    AccessoryItems[itemID] = num;
                }
                else
                {
                    AccessoryItems.Add(itemID, num);
                }
            }

            // Recomputed after every call, even when no branch matched.
            SetupUsedSlotNum();
        }

        /// <summary>
        /// 指定のアイテムを指定の個数増減させます
        /// </summary>
        public void IncPossessNum(string itemID, int num)
        {
            if (EquipmentData.IsValidID(itemID))
            {
            }
            else if (ConsumableItemData.IsValidID(itemID))
            {
                // num may be negative, and unlike DecPossessNum nothing is removed when the total
                // reaches zero or below.
                if (ConsumableItems.ContainsKey(itemID))
                {
                    ConsumableItems[itemID] += num;
                }
                else
                {
                    // A new ID starts at num itself, which may be zero or negative.
                    ConsumableItems.Add(itemID, num);
                }
            }
            else if (IngredientItemData.IsValidID(itemID))
            {
                if (IngredientItems.ContainsKey(itemID))
                {
                    IngredientItems[itemID] += num;
                }
                else
                {
                    IngredientItems.Add(itemID, num);
                }
            }
            else if (AccessoryItemData.IsValidID(itemID))
            {
                if (AccessoryItems.ContainsKey(itemID))
                {
                    AccessoryItems[itemID] += num;
                }
                else
                {
                    AccessoryItems.Add(itemID, num);
                }
            }

            SetupUsedSlotNum();
        }

        /// <summary>
        /// 指定のアイテムを指定の個数減らします
        /// </summary>
        public void DecPossessNum(string itemID, int num)
        {
            if (EquipmentData.IsValidID(itemID))
            {
            }
            else if (ConsumableItemData.IsValidID(itemID))
            {
                // An ID that is not present is ignored rather than stored as a negative count.
                if (ConsumableItems.ContainsKey(itemID))
                {
                    ConsumableItems[itemID] -= num;
                    // An entry that reaches zero or below is removed outright, so taking 5 from 3
                    // leaves no entry rather than -2.
                    if (ConsumableItems[itemID] <= 0)
                    {
                        ConsumableItems.Remove(itemID);
                    }
                }
            }
            else if (IngredientItemData.IsValidID(itemID))
            {
                if (IngredientItems.ContainsKey(itemID))
                {
                    IngredientItems[itemID] -= num;
                    if (IngredientItems[itemID] <= 0)
                    {
                        IngredientItems.Remove(itemID);
                    }
                }
            }
            else if (AccessoryItemData.IsValidID(itemID))
            {
                if (AccessoryItems.ContainsKey(itemID))
                {
                    AccessoryItems[itemID] -= num;
                    if (AccessoryItems[itemID] <= 0)
                    {
                        AccessoryItems.Remove(itemID);
                    }
                }
            }

            SetupUsedSlotNum();
        }

        /// <summary>
        /// 指定のアイテムを追加します
        /// </summary>
        public void AddItems(IDictionary<string, int> items)
        {
            // Each entry goes through IncPossessNum, so UsedSlotNum is recomputed once per entry;
            // equipment IDs in the dictionary change nothing.
            foreach (var item in items)
            {
                IncPossessNum(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 指定のアイテムを除去します
        /// </summary>
        public void RemoveItems(IDictionary<string, int> items)
        {
            // Each entry goes through DecPossessNum, so entries that drop to zero or below
            // disappear and missing IDs are ignored.
            foreach (var item in items)
            {
                DecPossessNum(item.Key, item.Value);
            }
        }

        /// <summary>
        /// 指定のアイテムを追加した場合に所持枠が溢れるかどうかを返します
        /// ※Equipment非対応
        /// </summary>
        /// <returns></returns>
        public bool IsUsedSlotOverWithItems(string itemID, int itemQuantity)
        {
            IDictionary<string, int> items = new Dictionary<string, int>();
            // A null or empty ID adds nothing, so the result only tells whether the inventory is
            // already over capacity.
            if (!string.IsNullOrEmpty(itemID))
            {
                items.Add(itemID, itemQuantity);
            }

            return IsUsedSlotOverWithItems(items);
        }

        /// <summary>
        /// 指定のアイテムを追加した場合に所持枠が溢れるかどうかを返します
        /// ※Equipment非対応
        /// </summary>
        /// <returns></returns>
        public bool IsUsedSlotOverWithItems(IDictionary<string, int> items)
        {
            // Snapshots of the three stores that AddItems can change; equipment and the selection
            // are never touched by it, so they need no copy.
            Dictionary<string, int> originalConsumableItems = new Dictionary<string, int>();
            Dictionary<string, int> originalIngredientItems = new Dictionary<string, int>();
            Dictionary<string, int> originalAccessoryItems = new Dictionary<string, int>();

            foreach (var pair in ConsumableItems)
            {
                originalConsumableItems.Add(pair.Key, pair.Value);
            }

            foreach (var pair in IngredientItems)
            {
                originalIngredientItems.Add(pair.Key, pair.Value);
            }

            foreach (var pair in AccessoryItems)
            {
                originalAccessoryItems.Add(pair.Key, pair.Value);
            }

            // Applies the items for real so that IsUsedSlotOver sees the stacked totals; the
            // restore that follows puts the old counts back.
            AddItems(items);
            var retVal = IsUsedSlotOver();

            // Each store is rebuilt in place rather than replaced, so the same dictionary objects
            // remain in use.
            ConsumableItems.Clear();
            foreach (var pair in originalConsumableItems)
            {
                ConsumableItems.Add(pair.Key, pair.Value);
            }
            IngredientItems.Clear();
            foreach (var pair in originalIngredientItems)
            {
                IngredientItems.Add(pair.Key, pair.Value);
            }
            AccessoryItems.Clear();
            foreach (var pair in originalAccessoryItems)
            {
                AccessoryItems.Add(pair.Key, pair.Value);
            }

            // UsedSlotNum still reflects the trial counts at this point, so it is recomputed from
            // the restored ones.
            SetupUsedSlotNum();

            return retVal;
        }

        /// <summary>
        /// 指定の装備を装備以外の状態で追加します
        /// </summary>
        /// <param name="equipDic"></param>
        public void AddEquipment(IDictionary<string, object> equipDic)
        {
            // Keyごとの追加なので初期化は行わない
            SetupInventoryEquipment(equipDic, false, PlayerEquipSlot.Body);
            // SetupInventoryEquipment drops an item with an empty key and only logs a warning for
            // a key already owned; in every case the slot count is still recomputed. The slot
            // argument has no effect when isEquipped is false.
            SetupUsedSlotNum();
        }

        /// <summary>
        /// 指定アイテムの詳細データを返します
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public EquipmentData SearchEquipmentData(string itemID, string itemKey = null)
        {
            // Without itemKey the first instance with the ID is returned. Dictionary enumeration
            // order is not defined, so which copy that is can vary when several share an ID.
            // Returns null when nothing matches.
            foreach (var item in EquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (data.EquipmentID == itemID)
                    {
                        if (itemKey == null || item.Key == itemKey)
                        {
                            return data;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 指定のアイテムを除去します
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public void RemoveEquipmentData(string itemID, string itemKey)
        {
            // Both values must be non-empty, but only itemKey selects the entry; itemID is not
            // compared against the stored data and appears only in the warning.
            if (string.IsNullOrEmpty(itemID) || string.IsNullOrEmpty(itemKey))
            {
                return;
            }

            if (EquipmentItems.ContainsKey(itemKey))
            {
                // The equipped maps and UsedSlotNum are left as they are, so the removed item
                // stays in EquippedEquipmentItems and the slot total keeps its old value until
                // SetupUsedSlotNum next runs.
                EquipmentItems.Remove(itemKey);
            }
            else
            {
                solritor.Debug.Warning("InventoryData: failed to remove equipment id \"" + itemID + "\" / key \"" + itemKey + "\"");
            }
        }

        /// <summary>
        /// 指定アイテムの装備中データを返します
        /// </summary>
        /// <param name="itemID"></param>
        /// <returns></returns>
        public EquipmentData SearchEquippedEquipmentData(string itemID, string itemKey)
        {
            // Both the ID and the key must match; returns null when that pair is not equipped.
            foreach (var item in EquippedEquipmentItems)
            {
                if (item.Value != null)
                {
                    var data = item.Value;
                    if (data.EquipmentID == itemID && item.Key == itemKey)
                    {
                        return data;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 指定アイテムの合成過程データを返します
        /// </summary>
        /// <param name="slotID"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetSynthesisProcess(string slotID)
        {
            // Returns null both when the slot ID has no entry and when the stored entry is null; a
            // null slotID makes ContainsKey throw ArgumentNullException.
            return SynthesisResults.ContainsKey(slotID) ? SynthesisResults[slotID] : null;
        }

        /// <summary>
        /// 指定アイテムの合成過程データを返します
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="type"></param>
        /// <param name="slotIndex"></param>
        /// <returns></returns>
        public Dictionary<string, object> GetSynthesisProcess(string shopID, SynthesisType type, int slotIndex)
        {
            // ShopDataHelper turns the shop, type and index into the slot ID, which is then looked
            // up as in the other overload.
            string slotID = ShopDataHelper.GetSlotID(shopID, type, slotIndex);
            return GetSynthesisProcess(slotID);
        }

        /// <summary>
        /// 装備している装備が有効かどうかを送信します
        /// </summary>
        public void SendEquipValidEquipmentsRequest()
        {
            string bodyEquipID = string.Empty;
            string bodyEquipKey = string.Empty;
            string leftHandEquipID = string.Empty;
            string leftHandEquipKey = string.Empty;
            string rightHandEquipID = string.Empty;
            string rightHandEquipKey = string.Empty;

            // Chooses from all owned equipment, equipped or not: the first armor seen fills body,
            // the first shield fills the left hand and the first weapon fills the right hand.
            // Dictionary enumeration order decides which copy is first, and a slot with no
            // candidate is sent as empty strings.
            foreach (var equipmentPair in EquipmentItems)
            {
                string key = equipmentPair.Key;
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                EquipmentData data = equipmentPair.Value;
                if (data == null)
                {
                    continue;
                }

                // Armor is tested before shield and shield before weapon, so an ID that passes
                // more than one test can fill only the first of those slots.
                string id = data.EquipmentID;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                // BodyではなくArmorなので、Shopでの処理と注意
                if (EquipmentData.IsArmor(id))
                {
                    if (string.IsNullOrEmpty(bodyEquipID))
                    {
                        bodyEquipID = id;
                        bodyEquipKey = key;
                    }
                }
                else if (EquipmentData.IsShield(id))
                {
                    if (string.IsNullOrEmpty(leftHandEquipID))
                    {
                        leftHandEquipID = id;
                        leftHandEquipKey = key;
                    }
                }
                else if (EquipmentData.IsWeapon(id))
                {
                    if (string.IsNullOrEmpty(rightHandEquipID))
                    {
                        rightHandEquipID = id;
                        rightHandEquipKey = key;
                    }
                }
            }

            // Nothing is sent unless GameSave reports a valid player ID.
            if (GameSave.IsPlayerIDValid())
            {
                // Arguments are ordered right hand, left hand, body, each as ID and then key.
                var req = NetRequestFactory.BuildSetEquippedItemsRequest(
                    GameSave.PlayerID,
                    rightHandEquipID,
                    rightHandEquipKey,
                    leftHandEquipID,
                    leftHandEquipKey,
                    bodyEquipID,
                    bodyEquipKey);
                // On reply, a non-null snapshotKey is stored on the local player and marked as
                // received; a reply without one changes nothing.
                req.Callback += (response) => {
                    if (response.ContainsKey("snapshotKey") && response["snapshotKey"] != null)
                    {
                        string snapshotKey = response["snapshotKey"].ToString();
                        PlayerData player = PlayerMng.GetInstance().MyPlayer;
                        player.SnapshotKey = snapshotKey;
                        player.SnapshotReceived = true;
                    }
                };
                NetServiceLocator.GetService().SendRequest(req);
            }
        }

        /// <summary>
        /// 装備中の装備を送信します
        /// </summary>
        public void SendEquipEquippedEquipmentsRequest()
        {
            string bodyEquipID = string.Empty;
            string bodyEquipKey = string.Empty;
            string leftHandEquipID = string.Empty;
            string leftHandEquipKey = string.Empty;
            string rightHandEquipID = string.Empty;
            string rightHandEquipKey = string.Empty;

            // Here the slot comes from EquippedEquipmentSlots, not from the item's type. Keys with
            // no slot entry are skipped, and if two keys claim one slot the later one in
            // enumeration order wins.
            foreach (var equipmentPair in EquippedEquipmentItems)
            {
                string key = equipmentPair.Key;
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                EquipmentData data = equipmentPair.Value;
                if (data == null)
                {
                    continue;
                }

                string id = data.EquipmentID;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                if (EquippedEquipmentSlots.ContainsKey(key))
                {
                    PlayerEquipSlot slot = EquippedEquipmentSlots[key];
                    if (slot == PlayerEquipSlot.Body)
                    {
                        bodyEquipID = id;
                        bodyEquipKey = key;
                    }
                    else if(slot == PlayerEquipSlot.LeftHand)
                    {
                        leftHandEquipID = id;
                        leftHandEquipKey = key;
                    }
                    else if (slot == PlayerEquipSlot.RightHand)
                    {
                        rightHandEquipID = id;
                        rightHandEquipKey = key;
                    }
                }
            }

            // Sends the same request as SendEquipValidEquipmentsRequest, built from the recorded
            // slots, and handles the reply the same way.
            if (GameSave.IsPlayerIDValid())
            {
                var req = NetRequestFactory.BuildSetEquippedItemsRequest(
                    GameSave.PlayerID,
                    rightHandEquipID,
                    rightHandEquipKey,
                    leftHandEquipID,
                    leftHandEquipKey,
                    bodyEquipID,
                    bodyEquipKey);
                req.Callback += (response) => {
                    if (response.ContainsKey("snapshotKey") && response["snapshotKey"] != null)
                    {
                        string snapshotKey = response["snapshotKey"].ToString();
                        PlayerData player = PlayerMng.GetInstance().MyPlayer;
                        player.SnapshotKey = snapshotKey;
                        player.SnapshotReceived = true;
                    }
                };
                NetServiceLocator.GetService().SendRequest(req);
            }
        }

        public void SendEquipEquippedAccessoriesRequest()
        {
        }

        /// <summary>
        /// 装備中の装備をプレイヤーに適用します
        /// </summary>
        /// <param name="player"></param>
        public void ApplyEquipmentsToPlayer(PlayerData player)
        {
            // A null player makes this a no-op.
            if (player == null)
            {
                return;
            }

            bool isBodyPlayerUsingItem = false;
            bool isLeftHandPlayerUsingItem = false;
            bool isRightHandPlayerUsingItem = false;
            // Each equipped key is put on the player in its recorded slot, and the three flags
            // note which slots were filled.
            foreach (var equipmentPair in EquippedEquipmentItems)
            {
                string key = equipmentPair.Key;
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                EquipmentData data = equipmentPair.Value;
                if (data == null)
                {
                    continue;
                }

                string id = data.EquipmentID;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                if (EquippedEquipmentSlots.ContainsKey(key))
                {
                    PlayerEquipSlot slot = EquippedEquipmentSlots[key];
                    if (slot == PlayerEquipSlot.Body)
                    {
                        player.SetEquip(PlayerEquipSlot.Body, data);
                        isBodyPlayerUsingItem = true;
                    }
                    else if (slot == PlayerEquipSlot.LeftHand)
                    {
                        player.SetEquip(PlayerEquipSlot.LeftHand, data);
                        isLeftHandPlayerUsingItem = true;
                    }
                    else if (slot == PlayerEquipSlot.RightHand)
                    {
                        player.SetEquip(PlayerEquipSlot.RightHand, data);
                        isRightHandPlayerUsingItem = true;
                    }
                }
            }

            // Slots left unfilled get an EquipmentData built from empty strings, so whatever the
            // player wore there before is replaced.
            if (!isBodyPlayerUsingItem)
            {
                player.SetEquip(PlayerEquipSlot.Body, new EquipmentData(string.Empty, string.Empty));
            }
            if (!isLeftHandPlayerUsingItem)
            {
                player.SetEquip(PlayerEquipSlot.LeftHand, new EquipmentData(string.Empty, string.Empty));
            }
            if (!isRightHandPlayerUsingItem)
            {
                player.SetEquip(PlayerEquipSlot.RightHand, new EquipmentData(string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// 装備しているアクセサリをプレイヤーに適用します
        /// </summary>
        /// <param name="player"></param>
        public void ApplyAccessoriesToPlayer(PlayerData player)
        {
            // A null player makes this a no-op.
            if (player == null)
            {
                return;
            }

            bool isPlayerUsingHead = false;
            bool isPlayerUsingFace = false;
            bool isPlayerUsingBack = false;
            bool isPlayerUsingNeck = false;
            bool isPlayerUsingInner= false;
            // Every non-empty ID is applied, even for a slot outside the five tracked below; such
            // a slot is set here but is never reset.
            foreach (var accessoryPair in EquippedAccessorySlots)
            {
                string accessoryID = accessoryPair.Value;
                if (string.IsNullOrEmpty(accessoryID))
                {
                    continue;
                }

                PlayerAccessorySlot slot = accessoryPair.Key;
                player.SetAccessory(slot, accessoryID);
                switch (slot)
                {
                    case PlayerAccessorySlot.Head:
                        isPlayerUsingHead = true;
                        break;
                    case PlayerAccessorySlot.Face:
                        isPlayerUsingFace = true;
                        break;
                    case PlayerAccessorySlot.Back:
                        isPlayerUsingBack = true;
                        break;
                    case PlayerAccessorySlot.Neck:
                        isPlayerUsingNeck = true;
                        break;
                    case PlayerAccessorySlot.Inner:
                        isPlayerUsingInner = true;
                        break;
                    default:
                        break;
                }
            }

            // Each of the five slots not filled above is set to an empty ID, clearing what the
            // player had there.
            if (!isPlayerUsingHead)
            {
                player.SetAccessory(PlayerAccessorySlot.Head, string.Empty);
            }
            if (!isPlayerUsingFace)
            {
                player.SetAccessory(PlayerAccessorySlot.Face, string.Empty);
            }
            if (!isPlayerUsingBack)
            {
                player.SetAccessory(PlayerAccessorySlot.Back, string.Empty);
            }
            if (!isPlayerUsingNeck)
            {
                player.SetAccessory(PlayerAccessorySlot.Neck, string.Empty);
            }
            if (!isPlayerUsingInner)
            {
                player.SetAccessory(PlayerAccessorySlot.Inner, string.Empty);
            }
        }

        /// <summary>
        /// 装備中の装備を返します
        /// </summary>
        public IDictionary<string, object> GetEquippedEquipmentsForSave()
        {
            // Always returns all six keys, with empty strings for any slot left unfilled. The key
            // names match MakeEquippedEquipmentsForSave and ApplyEquippedEquipmentsForSave.
            var ret = new Dictionary<string, object>();

            string bodyEquipID = string.Empty;
            string bodyEquipKey = string.Empty;
            string leftHandEquipID = string.Empty;
            string leftHandEquipKey = string.Empty;
            string rightHandEquipID = string.Empty;
            string rightHandEquipKey = string.Empty;

            // If two keys claim the same slot, the later one in enumeration order overwrites the
            // earlier.
            foreach (var equipmentPair in EquippedEquipmentItems)
            {
                string key = equipmentPair.Key;
                if (string.IsNullOrEmpty(key))
                {
                    continue;
                }

                EquipmentData data = equipmentPair.Value;
                if (data == null)
                {
                    continue;
                }

                string id = data.EquipmentID;
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }

                if (EquippedEquipmentSlots.ContainsKey(key))
                {
                    PlayerEquipSlot slot = EquippedEquipmentSlots[key];
                    if (slot == PlayerEquipSlot.Body)
                    {
                        bodyEquipID = id;
                        bodyEquipKey = key;
                    }
                    else if (slot == PlayerEquipSlot.LeftHand)
                    {
                        leftHandEquipID = id;
                        leftHandEquipKey = key;
                    }
                    else if (slot == PlayerEquipSlot.RightHand)
                    {
                        rightHandEquipID = id;
                        rightHandEquipKey = key;
                    }
                }
            }

            ret.Add("bodyID", bodyEquipID);
            ret.Add("bodyKey", bodyEquipKey);
            ret.Add("leftHandID", leftHandEquipID);
            ret.Add("leftHandKey", leftHandEquipKey);
            ret.Add("rightHandID", rightHandEquipID);
            ret.Add("rightHandKey", rightHandEquipKey);

            return ret;
        }

        /// <summary>
        /// ★セーブへ送信用 指定のデータを元に辞書を作成します
        /// </summary>
        public IDictionary<string, object> MakeEquippedEquipmentsForSave(
            string bodyID = "",
            string bodyKey = "",
            string leftHandID = "",
            string leftHandKey = "",
            string rightHandID = "",
            string rightHandKey = "")
        {
            // Builds the same six-key shape as GetEquippedEquipmentsForSave from the given values;
            // any value not passed defaults to an empty string.
            return new Dictionary<string, object>
            {
                { "bodyID", bodyID },
                { "bodyKey", bodyKey },
                { "leftHandID", leftHandID },
                { "leftHandKey", leftHandKey },
                { "rightHandID", rightHandID },
                { "rightHandKey", rightHandKey },
            };
        }

        /// <summary>
        /// ★セーブへ送信用 指定のデータを元に辞書を作成します
        /// </summary>
        public IDictionary<string, object> MakeEquippedAccessoriesForSave(
            string headID = "",
            string faceID = "",
            string backID = "",
            string chestID = "",
            string innerID = "")
        {
            // ApplyEquippedAccessoriesForSave loads the "chestID" entry into the Neck slot.
            return new Dictionary<string, object>
            {
                { "headID", headID },
                { "faceID", faceID },
                { "backID", backID },
                { "chestID", chestID },
                { "innerID", innerID },
            };
        }

        /// <summary>
        /// 装備中の装備をセットアップします
        /// </summary>
        /// <param name="equipDic"></param>
        public void ApplyEquippedEquipmentsForSave(IDictionary<string, object> equipDic)
        {
            // A null dictionary leaves the equipped state untouched. Any other input clears it
            // first, so a slot whose ID or key is missing or null ends up empty.
            if (equipDic == null)
            {
                return;
            }

            EquippedEquipmentItems.Clear();
            EquippedEquipmentSlots.Clear();

            if (equipDic.ContainsKey("bodyID") && 
                equipDic["bodyID"] != null &&
                equipDic.ContainsKey("bodyKey") && 
                equipDic["bodyKey"] != null)
            {
                string id = equipDic["bodyID"].ToString();
                string key = equipDic["bodyKey"].ToString();
                // The ID and key must both match an owned instance. An unknown pair is skipped, so
                // this can only equip items already in EquipmentItems.
                EquipmentData data = SearchEquipmentData(id, key);
                if (data != null)
                {
                    // Dictionary.Add throws on a repeated key, so one instance key cannot fill two
                    // slots in the same input.
                    EquippedEquipmentItems.Add(key, data);
                    EquippedEquipmentSlots.Add(key, PlayerEquipSlot.Body);
                }
            }
            if (equipDic.ContainsKey("leftHandID") && 
                equipDic["leftHandID"] != null && 
                equipDic.ContainsKey("leftHandKey") && 
                equipDic["leftHandKey"] != null)
            {
                string id = equipDic["leftHandID"].ToString();
                string key = equipDic["leftHandKey"].ToString();
                EquipmentData data = SearchEquipmentData(id, key);
                if (data != null)
                {
                    EquippedEquipmentItems.Add(key, data);
                    EquippedEquipmentSlots.Add(key, PlayerEquipSlot.LeftHand);
                }
            }
            if (equipDic.ContainsKey("rightHandID") && 
                equipDic["rightHandID"] != null && 
                equipDic.ContainsKey("rightHandKey") && equipDic["rightHandKey"] != null)
            {
                string id = equipDic["rightHandID"].ToString();
                string key = equipDic["rightHandKey"].ToString();
                EquipmentData data = SearchEquipmentData(id, key);
                if (data != null)
                {
                    EquippedEquipmentItems.Add(key, data);
                    EquippedEquipmentSlots.Add(key, PlayerEquipSlot.RightHand);
                }
            }
        }

        /// <summary>
        /// 装備中のアクセサリをセットアップします
        /// </summary>
        /// <param name="acceDic"></param>
        public void ApplyEquippedAccessoriesForSave(IDictionary<string, object> acceDic)
        {
            if (acceDic == null)
            {
                return;
            }

            // Cleared first. IDs are stored as given, without checking AccessoryItems, and empty
            // strings are kept.
            EquippedAccessorySlots.Clear();

            if (acceDic.ContainsKey("headID") && acceDic["headID"] != null)
            {
                string id = acceDic["headID"].ToString();
                EquippedAccessorySlots.Add(PlayerAccessorySlot.Head, id);
            }
            if (acceDic.ContainsKey("faceID") && acceDic["faceID"] != null)
            {
                string id = acceDic["faceID"].ToString();
                EquippedAccessorySlots.Add(PlayerAccessorySlot.Face, id);
            }
            if (acceDic.ContainsKey("backID") && acceDic["backID"] != null)
            {
                string id = acceDic["backID"].ToString();
                EquippedAccessorySlots.Add(PlayerAccessorySlot.Back, id);
            }
            if (acceDic.ContainsKey("chestID") && acceDic["chestID"] != null)
            {
                string id = acceDic["chestID"].ToString();
                // The save key is "chestID", but the value goes into the Neck slot.
                EquippedAccessorySlots.Add(PlayerAccessorySlot.Neck, id);
            }
            if (acceDic.ContainsKey("innerID") && acceDic["innerID"] != null)
            {
                string id = acceDic["innerID"].ToString();
                EquippedAccessorySlots.Add(PlayerAccessorySlot.Inner, id);
            }
        }

        /// <summary>
        /// インベントリをセットアップします
        /// </summary>
        /// <param name="invDic"></param>
        public static void SetupInventory(IDictionary<string, object> invDic, bool isKeepSelCons = false)
        {
            // A null dictionary returns before anything is cleared, leaving the whole inventory
            // unchanged.
            if (invDic == null)
            {
                return;
            }

            // Equipment is rebuilt from scratch; the three equipped sources are read before the
            // unequipped map.
            Inventory.EquipmentItems.Clear();
            Inventory.EquippedEquipmentItems.Clear();
            Inventory.EquippedEquipmentSlots.Clear();

            // Equipped entries are loaded first. If the same key then appears in "equipment",
            // SetupInventoryEquipment finds it already owned and skips it with a warning, so the
            // item is stored once and stays equipped. Reading the map first would make the
            // equipped entry the duplicate and leave it unequipped.
            if (invDic.ContainsKey("rightHandEquipment") && invDic["rightHandEquipment"] != null)
            {
                // Sections are read with direct casts, so each must really be a Dictionary<string,
                // object> (a List<object> for "selectedConsumables"); any other type throws
                // InvalidCastException and setup stops partway.
                var equDic = (Dictionary<string, object>)invDic["rightHandEquipment"];
                SetupInventoryEquipment(equDic, true, PlayerEquipSlot.RightHand);
            }
            if (invDic.ContainsKey("leftHandEquipment") && invDic["leftHandEquipment"] != null)
            {
                var equDic = (Dictionary<string, object>)invDic["leftHandEquipment"];
                SetupInventoryEquipment(equDic, true, PlayerEquipSlot.LeftHand);
            }
            if (invDic.ContainsKey("bodyEquipment") && invDic["bodyEquipment"] != null)
            {
                var equDic = (Dictionary<string, object>)invDic["bodyEquipment"];
                SetupInventoryEquipment(equDic, true, PlayerEquipSlot.Body);
            }
            if (invDic.ContainsKey("equipment") && invDic["equipment"] != null)
            {
                var equMap = (Dictionary<string, object>)invDic["equipment"];
                foreach (var pair in equMap)
                {
                    var equDic = (Dictionary<string, object>)pair.Value;
                    // Each value in this map is one owned, unequipped instance's dictionary.
                    SetupInventoryEquipment(equDic, false);
                }
            }

            Inventory.ConsumableItems.Clear();
            if (invDic.ContainsKey("consumables") && invDic["consumables"] != null)
            {
                var consMap = (Dictionary<string, object>)invDic["consumables"];
                foreach (var pair in consMap)
                {
                    // Convert.ToInt32 accepts any boxed numeric type or numeric string as the
                    // count.
                    var itemNum = System.Convert.ToInt32(pair.Value);
                    if (Inventory.ConsumableItems.ContainsKey(pair.Key))
                    {
                        Inventory.ConsumableItems[pair.Key] += itemNum;
                    }
                    else
                    {
                        Inventory.ConsumableItems.Add(pair.Key, itemNum);
                    }
                }
            }

            // Key items load the same way as consumables but never enter the slot count.
            Inventory.KeyItems.Clear();
            if (invDic.ContainsKey("keyItems") && invDic["keyItems"] != null)
            {
                var consMap = (Dictionary<string, object>)invDic["keyItems"];
                foreach (var pair in consMap)
                {
                    var itemNum = System.Convert.ToInt32(pair.Value);
                    if (Inventory.KeyItems.ContainsKey(pair.Key))
                    {
                        Inventory.KeyItems[pair.Key] += itemNum;
                    }
                    else
                    {
                        Inventory.KeyItems.Add(pair.Key, itemNum);
                    }
                }
            }

            // マップ移動時等ではなく、ゲーム起動時のセットアップならクリアする
            if (!isKeepSelCons)
            {
                // When isKeepSelCons is true this block is skipped: the previous selection
                // survives and nothing is added back, so ConsumableItems then holds only the
                // loaded amounts.
                Inventory.SelectedConsumableItems.Clear();
                Inventory.SelectedConsumableItemList.Clear();
                if (invDic.ContainsKey("selectedConsumables") && invDic["selectedConsumables"] != null)
                {
                    var consList = (List<object>)invDic["selectedConsumables"];
                    SetupSelectedConsumables(consList);

                    // Each selected entry adds one unit to ConsumableItems, so the stored count is
                    // the loaded amount plus the selected units. Example: "consumables" gives 3
                    // and two selected entries raise it to 5, while GetPossessNum still returns 5
                    // - 2 = 3.
                    foreach (var item in consList)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        var itemID = item.ToString();
                        if (Inventory.ConsumableItems.ContainsKey(itemID))
                        {
                            Inventory.ConsumableItems[itemID]++;
                        }
                        else
                        {
                            Inventory.ConsumableItems.Add(itemID, 1);
                        }
                    }
                }
            }

            // Ingredients load like consumables, with no selection adjustment.
            Inventory.IngredientItems.Clear();
            if (invDic.ContainsKey("ingredients") && invDic["ingredients"] != null)
            {
                var consMap = (Dictionary<string, object>)invDic["ingredients"];
                foreach (var pair in consMap)
                {
                    var itemNum = System.Convert.ToInt32(pair.Value);
                    if (Inventory.IngredientItems.ContainsKey(pair.Key))
                    {
                        Inventory.IngredientItems[pair.Key] += itemNum;
                    }
                    else
                    {
                        Inventory.IngredientItems.Add(pair.Key, itemNum);
                    }
                }
            }

            // Both accessory stores are cleared even when their keys are absent from the input.
            Inventory.AccessoryItems.Clear();
            Inventory.EquippedAccessorySlots.Clear();
            if (invDic.ContainsKey("equipAccessories") && invDic["equipAccessories"] != null)
            {
                var accDic = invDic["equipAccessories"] as IDictionary<string, object>;
                foreach (var pair in accDic)
                {
                    // Keys must be PlayerAccessorySlot names; Enum.Parse here is case-sensitive
                    // and throws on any other name.
                    Inventory.EquippedAccessorySlots.Add(
                        (PlayerAccessorySlot)System.Enum.Parse(typeof(PlayerAccessorySlot), pair.Key),
                        pair.Value.ToString());
                }
            }
            if (invDic.ContainsKey("accessoriesMap") && invDic["accessoriesMap"] != null)
            {
                var accMap = (Dictionary<string, object>)invDic["accessoriesMap"];
                foreach (var pair in accMap)
                {
                    var itemNum = System.Convert.ToInt32(pair.Value);
                    if (Inventory.AccessoryItems.ContainsKey(pair.Key))
                    {
                        Inventory.AccessoryItems[pair.Key] += itemNum;
                    }
                    else
                    {
                        Inventory.AccessoryItems.Add(pair.Key, itemNum);
                    }
                }
            }

            // Cleared and refilled; values that are not a Dictionary<string, object> are stored as
            // null by the as cast.
            Inventory.SynthesisResults.Clear();
            if (invDic.ContainsKey("synthesisResults") && invDic["synthesisResults"] != null)
            {
                var synthMap = invDic["synthesisResults"] as Dictionary<string, object>;
                foreach (var pair in synthMap)
                {
                    Inventory.SynthesisResults.Add(pair.Key, pair.Value as Dictionary<string, object>);
                }
            }

            // Each scalar is overwritten only when its key is present; a missing key keeps the
            // earlier value rather than resetting it to zero.
            if (invDic.ContainsKey("gold") && invDic["gold"] != null)
            {
                Inventory.Gold = System.Convert.ToInt32(invDic["gold"]);
            }

            if (invDic.ContainsKey("chestKey") && invDic["chestKey"] != null)
            {
                Inventory.ChestKey = System.Convert.ToInt32(invDic["chestKey"]);
            }

            if (invDic.ContainsKey("battleCoin") && invDic["battleCoin"] != null)
            {
                Inventory.BattleCoin = System.Convert.ToInt32(invDic["battleCoin"]);
            }

            if (invDic.ContainsKey("size") && invDic["size"] != null)
            {
                Inventory.SlotNum = System.Convert.ToInt32(invDic["size"]);
            }

            if (invDic.ContainsKey("maxStack") && invDic["maxStack"] != null)
            {
                // MaxStack must be loaded before the final SetupUsedSlotNum, which uses it to
                // split stacks.
                Inventory.MaxStack = System.Convert.ToInt32(invDic["maxStack"]);
            }

            if (invDic.ContainsKey("battleCoinExchangeCount") && invDic["battleCoinExchangeCount"] != null)
            {
                // Counts are written through SetBattleCoinExchangeCount without clearing first, so
                // IDs absent here keep their earlier counts.
                var map = invDic["battleCoinExchangeCount"] as IDictionary<string, object>;
                foreach (var pair in map)
                {
                    // int.Parse reads the text form of each value; text that is not an integer
                    // throws FormatException.
                    Inventory.SetBattleCoinExchangeCount(pair.Key, int.Parse(pair.Value.ToString()));
                }
            }

            // Runs last, once every store and MaxStack are loaded.
            Inventory.SetupUsedSlotNum();
        }

        /// <summary>
        /// 装備をセットアップします
        /// </summary>
        /// <param name="equipDic"></param>
        /// <param name="isEquipped"></param>
        static void SetupInventoryEquipment(IDictionary<string, object> equipDic, bool isEquipped, PlayerEquipSlot slot = PlayerEquipSlot.Body)
        {
            // ParseEquipment builds the data; its key, not its ID, indexes the stores.
            var data = EquipmentData.ParseEquipment(equipDic, false);
            var key = data.EquipmentKey;
            // An item with an empty key is dropped without a warning.
            if (!string.IsNullOrEmpty(key))
            {
                // A key that is already owned is logged and skipped, and it is not marked equipped
                // even when isEquipped is true.
                if (Inventory.EquipmentItems.ContainsKey(key))
                {
                    solritor.Debug.Warning("InventoryData: failed to add equipment id \"" + data.EquipmentID + "\" / key \"" + key + "\"");
                    return;
                }
                Inventory.EquipmentItems.Add(key, data);
                if (isEquipped)
                {
                    // Equipped items go into all three maps under one key and share the same
                    // EquipmentData object.
                    Inventory.EquippedEquipmentItems.Add(key, data);
                    Inventory.EquippedEquipmentSlots.Add(key, slot);
                }
            }
        }

        /// <summary>
        /// 選択済み消費アイテムをクリアします
        /// </summary>
        public static void ClearSelectedConsumables()
        {
            // Clears both selection stores but leaves ConsumableItems alone, so units that were
            // added back for the selection stay in the counts and now read as unselected.
            // UsedSlotNum is not recomputed.
            Inventory.SelectedConsumableItems.Clear();
            Inventory.SelectedConsumableItemList.Clear();
        }

        /// <summary>
        /// 選択済み消費アイテムをセットアップします
        /// </summary>
        public static void SetupSelectedConsumables(IList<object> consList)
        {
            // Replaces the whole selection; a null list leaves it empty. ConsumableItems is not
            // changed and UsedSlotNum is not recomputed.
            Inventory.SelectedConsumableItems.Clear();
            Inventory.SelectedConsumableItemList.Clear();
            if (consList != null)
            {
                foreach (var item in consList)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    var itemID = item.ToString();
                    // The ordered list keeps every non-null entry, including empty strings, while
                    // the count map below skips empty IDs.
                    Inventory.SelectedConsumableItemList.Add(itemID);
                    if (!string.IsNullOrEmpty(itemID))
                    {
                        if (Inventory.SelectedConsumableItems.ContainsKey(itemID))
                        {
                            Inventory.SelectedConsumableItems[itemID]++;
                        }
                        else
                        {
                            Inventory.SelectedConsumableItems.Add(itemID, 1);
                        }
                    }
                }
            }
        }

        public int GetBattleCoinExchangeCount(string id)
        {
            // Returns zero for an ID that was never set; a null id throws ArgumentNullException
            // from the dictionary.
            return _battleCoinExchangeCount.ContainsKey(id) ? _battleCoinExchangeCount[id] : 0;
        }

        public void SetBattleCoinExchangeCount(string id, int stock)
        {
            // Overwrites an existing count instead of adding to it.
            if (_battleCoinExchangeCount.ContainsKey(id))
                _battleCoinExchangeCount[id] = stock;
            else
                _battleCoinExchangeCount.Add(id, stock);
        }

        #region ---- innerData ----

        /// <summary>
        /// Exchange counts per ID. SetupInventory never clears this, so counts persist across
        /// reloads unless they are overwritten.
        /// </summary>
        Dictionary<string, int> _battleCoinExchangeCount = new Dictionary<string, int>();

        #endregion //  innerData
    }
}
