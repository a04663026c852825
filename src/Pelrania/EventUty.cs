/*
 * Static helpers for story events. They cover a keyword-to-URL lookup, temporary overrides of
 * party equipment and levels, inventory and ingredient queries, and dialog window setup.
 * SetPrimaryEquipsAll and SetLevelAll each save every party member's current values into lists
 * indexed by party position before overwriting them. RestoreEquipsAll and RestoreLevelAll write
 * those saved values back by the same index and then clear the lists, so each set call must be
 * paired with its restore while the party order stays unchanged. Ownership checks scan the
 * equipment inventory, and the secondary-gear helpers map the local player's job to fixed item
 * IDs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {
    public class EventUty
    {
        /*--------------------------------------------------------------*/
        /* 静的メンバ
        /*--------------------------------------------------------------*/
        private static Dictionary<string, string> urlDic_ = new Dictionary<string, string>();

        /// <summary>
        /// Offset of a message window from the avatar it follows; EventWorldMap passes it to
        /// MessageWindow.SetReference when the window moves to the avatar, placing it 110 units up,
        /// against 50 for the attendant.
        /// </summary>
        public static Vector3 mwOffsetAvatar = new Vector3(0.0f, 110.0f, 0.0f);
        public static Vector3 mwOffsetAttendant = new Vector3(0.0f, 50.0f, 0.0f);
        /// <summary>
        /// One dictionary per party index, holding each slot's equipment as it was before
        /// SetPrimaryEquipsAll; RestoreEquipsAll empties it.
        /// </summary>
        private static List<Dictionary<PlayerEquipSlot, EquipmentData>> restoreEquips_ = new List<Dictionary<PlayerEquipSlot, EquipmentData>>();
        /// <summary>
        /// One dictionary per party index, with a single entry keyed by the job that was active
        /// when SetLevelAll saved it.
        /// </summary>
        private static List<Dictionary<PlayerJob, int>> restoreLevels_ = new List<Dictionary<PlayerJob, int>>();

        /// <summary>
        /// Secondary gear IDs by job. GetSecondaryEquipment, HaveAnySecondaryEquipment and
        /// GetJobSecondaryEquipment all compare against these same fields, so changing one ID
        /// changes all three lookups together.
        /// </summary>
        private static string secondaryEquipWarrior_ = "shield_Buckler";
        private static string secondaryEquipMage_ = "weapon_FlameStaff";
        private static string secondaryEquipPriest_ = "weapon_LongStaff";
        private static string secondaryEquipThief_ = "weapon_ArtisanKnife";
        /// <summary>
        /// Armor IDs by job, read only by GetSecondaryArmor.
        /// </summary>
        private static string secondaryArmorWarrior_ = "armor_WarriorsArmor";
        private static string secondaryArmorMage_ = "armor_MagesRobe";
        private static string secondaryArmorPriest_ = "armor_PriestsRobe";
        private static string secondaryArmorThief_ = "armor_ThiefsCloak";

        /// <summary>
        /// Fills the keyword table once, before the class is first used; urlDic_ is private and
        /// receives entries only here, and a second Add with the same key would throw.
        /// </summary>
        static EventUty() {
            urlDic_.Add("webmanFriendship", GameConst.FRIENDSHIP_GUIDE_URL);
            urlDic_.Add("webmanEssence", GameConst.ESSENCE_GUIDE_URL);
        }

        /*--------------------------------------------------------------*/
        //! キーワードからURLを取得
        /*--------------------------------------------------------------*/
        public static string GetURL(string keyword) {
            // Unknown keywords yield an empty string rather than throwing, so callers can test the
            // result for empty.
            if (urlDic_.ContainsKey(keyword)) {
                return urlDic_[keyword];
            }
            return String.Empty;
        }

        /*--------------------------------------------------------------*/
        //! itemIDの装備データを取得（持っていない装備はnullを返す）
        /*--------------------------------------------------------------*/
        private static EquipmentData GetEquipmentData(string itemID) {
            // Linear scan of the equipment inventory. Null values are skipped and the first entry
            // whose EquipmentID equals itemID wins, so with duplicates the earliest one enumerated
            // is returned; no match returns null.
            foreach (KeyValuePair<string, EquipmentData> pair in InventoryData.Inventory.GetEquipmentItems()) {
                if (pair.Value != null) {
                    EquipmentData equipment = pair.Value;
                    if (equipment.EquipmentID == itemID) {
                        return equipment;
                    }
                }
            }
            return null;
        }

        /*--------------------------------------------------------------*/
        //! itemIDの装備を装着する（装着中の装備情報を保持する）
        /*--------------------------------------------------------------*/
        private static void SetEquipment(int index, PlayerData playerData, PlayerEquipSlot slot, string itemID) {
            // The slot's current equipment is saved before anything changes, even when the
            // requested item turns out not to be owned, so the restore then writes back the same
            // value. Dictionary.Add throws if the same slot is set twice for one index before the
            // list is cleared.
            restoreEquips_[index].Add(slot, playerData.GetEquip(slot));
            // An empty ID clears the slot by storing an EquipmentData built from two empty strings
            // rather than null.
            if (itemID == String.Empty) {
                playerData.Equips[slot] = new EquipmentData(String.Empty, String.Empty);
            } else {
                EquipmentData equipment = GetEquipmentData(itemID);
                // An item not found in the inventory leaves the slot as it was.
                if(equipment != null) {
                    playerData.Equips[slot] = equipment;
                }
            }
        }

        /*--------------------------------------------------------------*/
        //! 全キャラの装備装着を復元
        /*--------------------------------------------------------------*/
        public static void RestoreEquipsAll() {
            // The loop stops at the smaller of the party size and the saved count. A party that
            // grew since the save leaves its extra members untouched, and one that shrank skips
            // the surplus entries; with 4 players and 3 saved entries, indexes 0 to 2 are
            // restored.
            int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
            for (int i = 0; i < playerNum && i < restoreEquips_.Count; i++) {
                PlayerData playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
                foreach (KeyValuePair<PlayerEquipSlot, EquipmentData> pair in restoreEquips_[i]) {
                    playerData.SetEquip(pair.Key, pair.Value);
                }
            }
            // After clearing, a second restore call does nothing until SetPrimaryEquipsAll saves
            // again.
            restoreEquips_.Clear();
        }

        /*--------------------------------------------------------------*/
        //! 全キャラの装備を初回クエストの状態にする
        /*--------------------------------------------------------------*/
        public static void SetPrimaryEquipsAll() {
            int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
            // Discards any earlier saved equipment, so calling this twice without a restore in
            // between loses the equipment held before the first call.
            restoreEquips_.Clear();
            for (int i = 0; i < playerNum; i++) {
                // The dictionary must be added before SetEquipment runs, because SetEquipment
                // indexes restoreEquips_ by i.
                restoreEquips_.Add(new Dictionary<PlayerEquipSlot, EquipmentData>());
                PlayerData playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);

                // Each job sets its body, right-hand and left-hand slots, and Mage, Priest and
                // Thief get an empty left hand. A job outside these four gets an empty saved entry
                // and keeps its gear.
                switch (playerData.Job) {
                case PlayerJob.Warrior:
                    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_AdventurersArmor");
                    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_BronzeSword");
                    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, "shield_WoodenShield");
                    break;
                case PlayerJob.Mage:
                    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_ApprenticesArmor");
                    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_ApprenticesStaff");
                    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, String.Empty);
                    break;
                case PlayerJob.Priest:
                    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_MonksArmor");
                    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_BronzeStaff");
                    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, String.Empty);
                    break;
                case PlayerJob.Thief:
                    SetEquipment(i, playerData, PlayerEquipSlot.Body, "armor_DashingCloak");
                    SetEquipment(i, playerData, PlayerEquipSlot.RightHand, "weapon_BronzeKnife");
                    SetEquipment(i, playerData, PlayerEquipSlot.LeftHand, String.Empty);
                    break;
                }
            }
        }

        /*--------------------------------------------------------------*/
        //! 全キャラのレベルを設定する
        /*--------------------------------------------------------------*/
        public static void SetLevelAll(int level) {
            int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
            // Any earlier saved level list is discarded, in the same way as the equipment list.
            restoreLevels_.Clear();
            for (int i = 0; i < playerNum; i++) {
                PlayerData playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
                restoreLevels_.Add(new Dictionary<PlayerJob, int>());
                // Only the level of the job active now is saved and overwritten; the levels of
                // other jobs stay as they were.
                restoreLevels_[i].Add(playerData.Job, playerData.GetLevel(playerData.Job));
                playerData.SetLevel(playerData.Job, level);
            }
        }

        /*--------------------------------------------------------------*/
        //! 全キャラのレベルを復元
        /*--------------------------------------------------------------*/
        public static void RestoreLevelAll() {
            int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
            // Bounded the same way as the equipment restore; each index restores the level of the
            // job it was saved under, even if the player's job has changed since.
            for (int i = 0; i < playerNum && i < restoreLevels_.Count; i++) {
                PlayerData playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
                foreach (KeyValuePair<PlayerJob, int> pair in restoreLevels_[i]) {
                    playerData.SetLevel(pair.Key, pair.Value);
                }
            }
            restoreLevels_.Clear();
        }

        /*--------------------------------------------------------------*/
        //! 自キャラの現状の副武器IDを取得する
        /*--------------------------------------------------------------*/
        public static string GetSecondaryEquipment() {
            // A job outside the four returns an empty ID.
            switch (PlayerMng.GetInstance().MyPlayer.Job) {
                case PlayerJob.Warrior: return secondaryEquipWarrior_;
                case PlayerJob.Mage:    return secondaryEquipMage_;
                case PlayerJob.Priest:  return secondaryEquipPriest_;
                case PlayerJob.Thief:   return secondaryEquipThief_;
            }
            return String.Empty;
        }
        /*--------------------------------------------------------------*/
        //! いずれかの副武器を持っているかチェック
        /*--------------------------------------------------------------*/
        public static string HaveAnySecondaryEquipment() {
            // Checked in the fixed order Warrior, Mage, Priest, Thief, and the first owned ID is
            // returned; owning both the mage and the thief item returns the mage one.
            if(HaveEquipment(secondaryEquipWarrior_)) {
                return secondaryEquipWarrior_;
            }
            if (HaveEquipment(secondaryEquipMage_)) {
                return secondaryEquipMage_;
            }
            if (HaveEquipment(secondaryEquipPriest_)) {
                return secondaryEquipPriest_;
            }
            if (HaveEquipment(secondaryEquipThief_)) {
                return secondaryEquipThief_;
            }
            return String.Empty;
        }

        /*--------------------------------------------------------------*/
        //! 副武器IDに対応する職業を取得する
        /*--------------------------------------------------------------*/
        public static PlayerJob GetJobSecondaryEquipment(string itemID) {
            // Any ID that is not the thief, priest or mage item maps to Warrior, including IDs
            // outside this set.
            if (itemID == secondaryEquipThief_) {
                return PlayerJob.Thief;
            }
            if (itemID == secondaryEquipPriest_) {
                return PlayerJob.Priest;
            }
            if (itemID == secondaryEquipMage_) {
                return PlayerJob.Mage;
            }
            return PlayerJob.Warrior;
        }

        /*--------------------------------------------------------------*/
        //! 自キャラが現状の副武器を持っているかチェックする
        /*--------------------------------------------------------------*/
        public static bool HaveSecondaryEquipment() {
            return HaveEquipment(GetSecondaryEquipment());
        }

        /*--------------------------------------------------------------*/
        //! 自キャラが現状の副武器を装備しているかチェックする
        /*--------------------------------------------------------------*/
        public static bool DoEquipSecondaryEquipment() {
            return DoEquipEquipment(GetSecondaryEquipment());
        }

        /*--------------------------------------------------------------*/
        //! 自キャラが指定の装備を装着しているかチェックする
        /*--------------------------------------------------------------*/
        public static bool DoEquipEquipment(string itemID) {
            // Compares only the local player's left-hand, right-hand and body slots, in that
            // order. GetEquip must return a non-null EquipmentData for each of them, since its
            // EquipmentID is read directly.
            PlayerData player = PlayerMng.GetInstance().MyPlayer;
            if(player.GetEquip(PlayerEquipSlot.LeftHand).EquipmentID == itemID) {
                return true;
            }
            if (player.GetEquip(PlayerEquipSlot.RightHand).EquipmentID == itemID) {
                return true;
            }
            if (player.GetEquip(PlayerEquipSlot.Body).EquipmentID == itemID) {
                return true;
            }
            return false;
        }

        /*--------------------------------------------------------------*/
        //! 指定のIDの装備を持っているかチェックする
        /*--------------------------------------------------------------*/
        public static bool HaveEquipment(string itemID) {
            // An item counts as owned when GetEquipmentData finds a matching non-null inventory
            // entry.
            return !(GetEquipmentData(itemID) == null);
        }

        /*--------------------------------------------------------------*/
        //! 自分の副武器が作成可能かチェックする
        /*--------------------------------------------------------------*/
        public static bool CanMakeSecondaryEquipment() {
            // Checks a fixed ingredient pair per job instead of reading the recipe. Every job
            // needs at least one coal, plus iron ore for Warrior and Thief, fire stone for Mage or
            // life stone for Priest; any other job returns false.
            switch (PlayerMng.GetInstance().MyPlayer.Job) {
            case PlayerJob.Warrior:
                if (GetIngredientNum("ingredient_Coal") > 0 && GetIngredientNum("ingredient_IronOre") > 0) {
                    return true;
                }
                break;
            case PlayerJob.Mage:
                if (GetIngredientNum("ingredient_Coal") > 0 && GetIngredientNum("ingredient_FireStone") > 0) {
                    return true;
                }
                break;
            case PlayerJob.Priest:
                if (GetIngredientNum("ingredient_Coal") > 0 && GetIngredientNum("ingredient_LifeStone") > 0) {
                    return true;
                }
                break;
            case PlayerJob.Thief:
                if (GetIngredientNum("ingredient_Coal") > 0 && GetIngredientNum("ingredient_IronOre") > 0) {
                    return true;
                }
                break;
            }
            return false;
        }

        /*--------------------------------------------------------------*/
        //! 自キャラの現状の防具IDを取得する
        /*--------------------------------------------------------------*/
        public static string GetSecondaryArmor() {
            switch (PlayerMng.GetInstance().MyPlayer.Job) {
                case PlayerJob.Warrior: return secondaryArmorWarrior_;
                case PlayerJob.Mage: return secondaryArmorMage_;
                case PlayerJob.Priest: return secondaryArmorPriest_;
                case PlayerJob.Thief: return secondaryArmorThief_;
            }
            return String.Empty;
        }

        /*--------------------------------------------------------------*/
        //! 装備品のレシピを取得
        /*--------------------------------------------------------------*/
        public static List<string> GetEquipmentRecipe(string itemID) {
            // DataLoader's record for itemID supplies the recipe as a list of ingredient IDs,
            // which can be passed to IsPossessIngres or NotPossessIngreMes.
            EquipmentItemData data = DataLoader.GetData<EquipmentItemData>(itemID);
            return data.Recipe;
        }

        /*--------------------------------------------------------------*/
        //! 素材を持っていない場合のメッセージを取得
        /*--------------------------------------------------------------*/
        public static List<string> NotPossessIngreMes(List<string> needs) {
            // Collects the display text for each missing ingredient, in the order of needs, using
            // the text object named MES_ plus the item ID. Owned items add nothing, so an empty
            // result means every ingredient is held.
            List<string> firsts = new List<string>();
            foreach (string itemID in needs) {
                if (GetIngredientNum(itemID) == 0) {
                    firsts.Add(TextMng.GetTextObj("MES_" + itemID).GetDispText(0));
                }
            }
            return firsts;
        }

        /*--------------------------------------------------------------*/
        //! 必要素材をすべてを持っているか
        /*--------------------------------------------------------------*/
        public static bool IsPossessIngres(List<string> needs) {
            foreach (string itemID in needs) {
                // Stops at the first ingredient with a count of zero; an empty list returns true.
                if (GetIngredientNum(itemID) == 0) {
                    return false;
                }
            }
            return true;
        }

        /*--------------------------------------------------------------*/
        //! 素材の所持数を取得
        /*--------------------------------------------------------------*/
        public static int GetIngredientNum(string itemID) {
            // Ingredients and consumables use the same possession-count lookup; GetConsumableNum
            // below differs only in name.
            return InventoryData.Inventory.GetPossessNum(itemID);
        }

        /*--------------------------------------------------------------*/
        //! 消耗品の所持数を取得
        /*--------------------------------------------------------------*/
        public static int GetConsumableNum(string itemID) {
            return InventoryData.Inventory.GetPossessNum(itemID);
        }

        /*--------------------------------------------------------------*/
        //! 選択中の消耗品の数を取得
        /*--------------------------------------------------------------*/
        public static int GetSelectedConsumableNum(string itemID) {
            // Items not in the selection map count as zero.
            if (InventoryData.Inventory.SelectedConsumableItems.ContainsKey(itemID)) {
                return InventoryData.Inventory.SelectedConsumableItems[itemID];
            }
            return 0;
        }

        /*--------------------------------------------------------------*/
        //! OKのダイアログ開始（presetTextで画面にセットしたいテキストを指定できる）
        /*--------------------------------------------------------------*/
        public static DialogWindow OKDialogStart(string label, IList<string> presetText = null) {
            // If the manager creates no window, null is returned and no setup is done.
            DialogWindow dlg = DialogWindowMng.GetInstance().CreateDialogWindow(0, String.Empty);
            if (dlg != null) {
                // With an empty label the dialog is not started, but the window is still
                // positioned and scaled.
                if (label != String.Empty) {
                    dlg.StartDialog(DialogWindow.DlgType.OK, label, null, null, presetText);
                }
                dlg.SetTailDisp(false);
                dlg.SetPos(Vector3.zero);
                // Scales x and y by the same screen-size factor and leaves z at 1.
                dlg.SetScale(new Vector3(GameConst.scaleByScreenInch, GameConst.scaleByScreenInch, 1.0f));
                // Runs one Update straight after setup.
                dlg.Update();
            }
            return dlg;
        }
        /*--------------------------------------------------------------*/
        //! OKのダイアログ終了
        /*--------------------------------------------------------------*/
        public static DialogWindow OKDialogEnd(DialogWindow dlg) {
            // Always returns null, so the caller can clear its reference in the same statement, as
            // in dlg = OKDialogEnd(dlg).
            DialogWindowMng.GetInstance().DestroyDialogWindow(dlg);
            return null;
        }
        /*--------------------------------------------------------------*/
        //! YesNoのダイアログ開始（presetTextで画面にセットしたいテキストを指定できる）
        /*--------------------------------------------------------------*/
        public static DialogWindow YesNoDialogStart(string label, IList<string> presetText = null) {
            DialogWindow dlg = DialogWindowMng.GetInstance().CreateDialogWindow(0, String.Empty);
            if (dlg != null) {
                dlg.SetLayer(0);
                dlg.SetFullWidth(true);
                dlg.StartDialog(DialogWindow.DlgType.YesNo, label, null, null, presetText);
                // Unlike the OK dialog, this one spans the full width, sits 400 units below the
                // centre, stays in front, is opaque and enters upward.
                dlg.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
                dlg.SetTailAlign(DialogWindow.TailAlign.Bottom);
                dlg.SetTailDisp(false);
                dlg.SetForefront(true);
                dlg.SetTransparent(false);
                dlg.SetEnterType(DialogWindow.EnterType.Upward);
                dlg.Update();
            }
            return dlg;
        }
        /*--------------------------------------------------------------*/
        //! YesNoのダイアログ終了
        /*--------------------------------------------------------------*/
        public static DialogWindow YesNoDialogEnd(DialogWindow dlg) {
            DialogWindowMng.GetInstance().DestroyDialogWindow(dlg);
            return null;
        }

        /*--------------------------------------------------------------*/
        //! レビューページを開く
        /*--------------------------------------------------------------*/
        public static void OpenReviewPage() {
            // Builds the store request from the running app's package name and hands it to
            // Application.OpenURL.
            Application.OpenURL("market://details?id="+SA_Singleton<AndroidAppInfoLoader>.instance.PacakgeInfo.packageName);
        }

        /*--------------------------------------------------------------*/
        //! （自分のフォローにいる相手から）自分と最も仲がいい人との関係値を取得
        /*--------------------------------------------------------------*/
        public static FriendshipLevel GetHighestFriendshipInFollow() {
            // Starts from None and keeps the largest enum value among followed players that have a
            // recorded friendship, skipping followed players with no entry. Levels with integer
            // values 1 and 3 give the one valued 3, and no entries at all leave None.
            FriendshipLevel highest = FriendshipLevel.None;
            foreach (string charaID in FollowData.Follow.FollowingPlayerIDs) {
                if (PlayerMng.GetInstance().MyPlayer.FriendshipLevels.ContainsKey(charaID)) {
                    FriendshipLevel friendship = PlayerMng.GetInstance().MyPlayer.FriendshipLevels[charaID];
                    if ((int)friendship > (int)highest) {
                        highest = friendship;
                    }
                }
            }
            return highest;
        }

        /*--------------------------------------------------------------*/
        //! 座標をy軸で奥行補正
        /*--------------------------------------------------------------*/
        public static Vector3 AdjustPosZ(Vector3 vec) {
            Vector3 res = vec;
            // Depth grows with y by z = -10 + y * 0.005, while x and y are kept: y = 200 gives z =
            // -9, and y = -400 gives z = -12.
            res.z = -10.0f + res.y * 0.005f;
            return res;
        }
    }
}
