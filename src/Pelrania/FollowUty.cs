/*
 * Static helpers that check a player's place in the follow lists held by FollowData.Follow and set
 * up the game's confirmation and notice dialogs on a caller-supplied DialogWindow. Each dialog
 * method returns at once on a null window. It sets any preset texts, layer and width before
 * StartDialog, then sets position, tail, forefront, transparency and entry style after it. Most
 * dialogs use a full-width panel offset downward that enters upward; reward, invitation and
 * return-to-title notices use a centred, narrower panel with no entry motion. Each purchase dialog
 * is a Start/Get pair: the Get method turns the chosen index back into a product ID by rebuilding
 * the same filtered product list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Pelrania
{
    /// <summary>
    /// The class keeps no fields of its own. Every method reads shared state at call time from
    /// FollowData.Follow, GameSave, InventoryData, TextMng or the billing service, so results
    /// follow whatever those hold when the call is made.
    /// </summary>
    public class FollowUty
    {
        // フレンドユーティリティクラス

        /// <summary>
        /// 指定プレイヤーをフォローしているかどうかの判定
        /// </summary>
        public static bool IsPlayerFollowing(PlayerData player)
        {
            // 指定プレイヤーがnullもしくは空文字列であるか
            if (player != null)
            {
                string playerID = player.PlayerID;
                // A null player or an empty ID is treated as not followed, so the following-list
                // lookup only ever sees a non-empty ID.
                if (!string.IsNullOrEmpty(playerID))
                {
                    // 指定プレイヤーのプレイヤーIDがフォローしているプレイヤー一覧に含まれているかどうか
                    if (FollowData.Follow.IsContainedInMyFollowings(playerID))
                    {
                        return true;
                    }
                }
            }
            // Reached for a null player, an empty ID, or an ID that is not in the following list.
            return false;
        }

        /// <summary>
        /// 指定プレイヤーがフォローできるかどうかの判定
        /// </summary>
        public static bool IsPlayerFollowable(PlayerData player)
        {
            // 指定プレイヤーがnullもしくは空文字列であるか
            if (player != null)
            {
                string playerID = player.PlayerID;
                // GameSave.IsPlayerIDValid() is tested together with the target ID. While the
                // local player's own ID is not valid, no target is followable, whoever it is.
                if (GameSave.IsPlayerIDValid() && !string.IsNullOrEmpty(playerID))
                {
                    // 無効なプレイヤーIDでない＆指定プレイヤーのプレイヤーIDが自プレイヤーのプレイヤーIDと異なるかどうか
                    // ＆指定プレイヤーのプレイヤーIDがフォローされているプレイヤー一覧に含まれていないかどうか
                    // ＆指定プレイヤーのプレイヤーIDがフォローしているプレイヤー一覧に含まれていないかどうか
                    if (playerID != GameSave.PlayerID &&
                        !FollowData.Follow.IsContainedInMyFollowSubjects(playerID) &&
                        !FollowData.Follow.IsContainedInMyFollowings(playerID))
                    {
                        // True only when the target differs from the local player's ID and appears
                        // in neither the follow-subject list nor the following list. An ID found
                        // in the follow-subject list therefore returns false even when it is
                        // absent from the following list.
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 指定プレイヤーをフォローさせて、フォロー関係の状態も保存する
        /// </summary>
        public static void FollowPlayer(PlayerData player)
        {
            // 指定プレイヤーがnullもしくは空文字列であるか
            if (player != null)
            {
                string playerID = player.PlayerID;
                if (!string.IsNullOrEmpty(playerID))
                {
                    // Nothing is returned. A call with a null player or an empty ID does nothing
                    // and cannot be told apart from one that reached
                    // FollowData.Follow.FollowPlayer.
                    FollowData.Follow.FollowPlayer(playerID);
                }
            }
        }

        /// <summary>
        /// 指定プレイヤーがフォローされているかどうかの判定
        /// </summary>
        public static bool IsPlayerFollowSubject(PlayerData player)
        {
            // 指定プレイヤーがnullもしくは空文字列であるか
            if (player != null)
            {
                string playerID = player.PlayerID;
                if (!string.IsNullOrEmpty(playerID))
                {
                    // 指定プレイヤーのプレイヤーIDがフォローされているプレイヤー一覧に含まれているかどうか
                    if (FollowData.Follow.IsContainedInMyFollowSubjects(playerID))
                    {
                        // Same guards as IsPlayerFollowing, but the follow-subject list is
                        // checked. Whenever this returns true, IsPlayerFollowable returns false
                        // for the same player.
                        return true;
                    }
                }
            }
            return false;
        }

        // Common
        /// <summary>
        /// 指定の商品フィルターでフィルターされた品物に応じて、購入確認ダイアログの前準備処理
        /// </summary>
        private static void StartBuyBillingProductConfirmDialog(DialogWindow dlgWin, BillingFilterType filterType)
        {
            // A null window returns before any product list is fetched or parsed.
            if (dlgWin == null) { return; }
            TextTagParser parser = new TextTagParser();

            // ManyChoices is used for both product kinds. Only the title key and the per-product
            // choice template change with the filter.
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.ManyChoices;
            string title = string.Empty;
            string choice = string.Empty;
            switch (filterType)
            {
                case BillingFilterType.Gold:
                // The default label shares the Gold case, so BillingFilterType.All and any other
                // value get the Gold title and choice template.
                default:
                    // title stays a message key and is handed to StartDialog unresolved. choice is
                    // fetched as display text now because it is parsed once per product below.
                    title = "MES_Inventory_Confirm_BuyGold";
                    choice = TextMng.GetTextObj("MES_Inventory_Item_BuyGold").GetDispText(0);
                    break;
                case BillingFilterType.Key:
                    title = "MES_Inventory_Confirm_BuyKey";
                    choice = TextMng.GetTextObj("MES_Inventory_Item_BuyKey").GetDispText(0);
                    break;
            }

            // 選択肢ダイアログパラメータ
            DialogManyChoicesParam param = new DialogManyChoicesParam();
            param.choiceInfoes = new List<DialogManyChoicesParam.ChoiceInfo>();
            // Choices are added in the order of this filtered list, so a choice index equals the
            // product's position in it. GetBuyBillingProductConfirmDialogResultProductID depends
            // on that match.
            List<string> productList = GetBillingFilteredProductList(filterType);
            foreach (var product in productList)
            {
                DialogManyChoicesParam.ChoiceInfo choiceInfo = new DialogManyChoicesParam.ChoiceInfo();
                // The one parser is reused for every product. Presets 0 and 1 are set again with
                // this product's name and price just before ParseText, so each choice text is
                // built from the current product.
                parser.SetPresetText(0, BillingServiceLocator.GetService().GetProductName(product));
                parser.SetPresetText(1, BillingServiceLocator.GetService().GetProductPrice(product));
                choiceInfo.text = parser.ParseText(choice);
                // Product choices use the Important button style, are fitted to the maximum width
                // and have centred text.
                choiceInfo.buttonType = GameConst.CommonButtonType.Important;
                choiceInfo.isFitToMax = true;
                choiceInfo.fitTextAlignH = Message.AlignH.Center;
                param.choiceInfoes.Add(choiceInfo);
            }
            // The negative choice is appended after every product choice, so its index equals
            // productList.Count. For example, with three gold products, indexes 0 to 2 pick
            // products and 3 picks this choice, which the result method turns into an empty
            // string.
            DialogManyChoicesParam.ChoiceInfo exitChoiceInfo = new DialogManyChoicesParam.ChoiceInfo();
            exitChoiceInfo.text = TextMng.GetTextObj("MES_Dialog_No").GetDispText(0);
            exitChoiceInfo.buttonType = GameConst.CommonButtonType.Negative;
            // Unlike the product choices, this choice is not fitted to the maximum width and takes
            // the Negative button style.
            exitChoiceInfo.isFitToMax = false;
            param.choiceInfoes.Add(exitChoiceInfo);

            // ダイアログ起動
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, param, null, null, string.Empty, string.Empty, 0, 0, true, true);
            // Position, tail, forefront, transparency and entry style are applied after
            // StartDialog, the order every dialog in this class follows.
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }
        /// <summary>
        /// 指定の商品フィルターでフィルターされた品物に応じて、購入確認ダイアログの購入品物の決定処理
        /// </summary>
        private static string GetBuyBillingProductConfirmDialogResultProductID(DialogWindow dlgWin, BillingFilterType filterType)
        {
            // A null window gives an empty string. That is the same value as choosing the negative
            // button or getting an out-of-range index, so callers see all three cases alike.
            if (dlgWin == null) { return string.Empty; }
            int index = dlgWin.GetDialogResultChoiceIndex();
            // The list is rebuilt here rather than kept from the Start call. The index matches the
            // shown choices only while the billing service returns the same products in the same
            // order between the two calls.
            List<string> productList = GetBillingFilteredProductList(filterType);
            // Any negative index, and the index of the trailing negative choice, falls outside
            // this range and returns an empty string.
            if (index >= 0 && index < productList.Count)
            {
                return productList[index];
            }
            return string.Empty;
        }
        /// <summary>
        /// 指定の商品フィルターでフィルターされた品物の一覧取得
        /// </summary>
        private static List<string> GetBillingFilteredProductList(BillingFilterType filterType)
        {
            // A new list is built on every call from the service's full product list, keeping its
            // order.
            List<string> productAll = BillingServiceLocator.GetService().GetProductList();
            List<string> filterd = new List<string>();
            foreach (var product in productAll)
            {
                // Gold keeps only products for which BillingService.IsGold is true, and Key only
                // those for which IsKey is true. All skips both tests and so keeps every product.
                if (filterType == BillingFilterType.Gold)
                {
                    if (!BillingService.IsGold(product))
                    {
                        continue;
                    }
                }
                else if (filterType == BillingFilterType.Key)
                {
                    if (!BillingService.IsKey(product))
                    {
                        continue;
                    }
                }
                filterd.Add(product);
            }
            return filterd;
        }

        // Gold
        /// <summary>
        /// ゴールド購入確認ダイアログの前準備処理
        /// </summary>
        public static void StartBuyGoldConfirmDialog(DialogWindow dlgWin)
        {
            // The filter enum is private, so callers choose a product kind only through these
            // wrappers. The Start and Get calls for one dialog must be the matching Gold or Key
            // pair, since each rebuilds its own filtered list.
            StartBuyBillingProductConfirmDialog(dlgWin, BillingFilterType.Gold);
        }        
        /// <summary>
        /// ゴールド購入確認ダイアログの購入品物の決定処理
        /// </summary>
        public static string GetBuyGoldConfirmDialogResultProductID(DialogWindow dlgWin)
        {
            // Returns a Gold-filtered product ID, or an empty string for the negative choice or a
            // null window.
            return GetBuyBillingProductConfirmDialogResultProductID(dlgWin, BillingFilterType.Gold);
        }
        // Key
        /// <summary>
        /// 鍵購入確認ダイアログの前準備処理
        /// </summary>
        public static void StartBuyKeyConfirmDialog(DialogWindow dlgWin)
        {
            // Key counterpart of StartBuyGoldConfirmDialog, using the Key title and choice
            // template.
            StartBuyBillingProductConfirmDialog(dlgWin, BillingFilterType.Key);
        }
        /// <summary>
        /// 鍵購入確認ダイアログの購入品物の決定処理
        /// </summary>
        public static string GetBuyKeyConfirmDialogResultProductID(DialogWindow dlgWin)
        {
            // Must follow StartBuyKeyConfirmDialog, not the Gold start, or the index is looked up
            // in the wrong list.
            return GetBuyBillingProductConfirmDialogResultProductID(dlgWin, BillingFilterType.Key);
        }

        // Billing Common
        private enum BillingFilterType
        {
            All,
            Gold,
            Key,
        }

        // Follow
        /// <summary>
        /// フレンドスロット解放クエリダイアログの前準備処理
        /// </summary>
        public static void StartAddSlotConfirmDialog(DialogWindow dlgWin)
        {
            if (dlgWin == null) { return; }

            // スロット追加数・追加に必要なミスリルの置き換えデータを取得
            TextTagParser parser = new TextTagParser();
            // Presets 0 and 1 are fixed literals, not values read from FollowData or any setting,
            // so the text does not change when those change.
            parser.SetPresetText(0, 5.ToString());
            parser.SetPresetText(1, 100.ToString());

            // The description is resolved now and carried in DialogYesNoParam, while title stays a
            // message key for StartDialog.
            string description = parser.ParseText(TextMng.GetTextObj("MES_Follow_Item_AddSlot").GetDispText(0));
            DialogYesNoParam param = new DialogYesNoParam(description);
            // Only the yes button's style is set; the rest of the parameter keeps
            // DialogYesNoParam's defaults.
            param.yesButtonType = GameConst.CommonButtonType.Important;
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string title = "MES_Follow_Confirm_AddSlot";

            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, param, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        /// <summary>
        /// フレンドスロット解放完了通知ダイアログの前準備処理
        /// </summary>
        public static void StartAddSlotNotifyDialog(DialogWindow dlgWin)
        {
            if (dlgWin == null) { return; }

            // Shows the current MaxFollowingSlots. Start it only after the slot increase has
            // reached FollowData.Follow, or it shows the old count.
            dlgWin.SetPresetText(0, FollowData.Follow.MaxFollowingSlots.ToString());
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string title = "MES_Follow_Notify_AddSlot";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            // A null param gives a plain OK notice whose text comes only from the title key and
            // preset 0.
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        /// <summary>
        /// フォロー確認ダイアログの前準備処理
        /// </summary>
        public static void StartFollowConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
            if (dlgWin == null) { return; }
            // A null player still opens the dialog, just without preset 0 being set.
            if (player != null)
            {
                dlgWin.SetPresetText(0, player.Name);
            }
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string title = "MES_Follow_Confirm_Follow";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        /// <summary>
        /// Wraps a Queue&lt;T&gt;. Enqueue removes items from the front before adding the new one,
        /// based on size, which is 50 unless the second constructor sets it.
        /// </summary>
        public class FixedSizeQueue<T>
        {
            Queue<T> queue;
            int size = 50;

            public FixedSizeQueue()
            {
                queue = new Queue<T>();
            }

            public FixedSizeQueue(int size)
            {
                queue = new Queue<T>();
                this.size = size;
            }

            public void Enqueue(T obj)
            {
                while (queue.Count > size)
                {
                    queue.Dequeue();
                }
                queue.Enqueue(obj);
            }

            /// <summary>
            /// Discards the front item without returning it. Queue&lt;T&gt;.Dequeue throws
            /// InvalidOperationException when the queue is empty.
            /// </summary>
            public void Dequeue()
            {
                queue.Dequeue();
            }

            /// <summary>
            /// A method rather than a property, so callers must write Count().
            /// </summary>
            public int Count()
            {
                return queue.Count;
            }

            /// <summary>
            /// Returns a new array in queue order, oldest item first.
            /// </summary>
            public T[] ToArray()
            {
                return queue.ToArray();
            }
        }

        /// <summary>
        /// フォロー先解除確認ダイアログの前準備処理
        /// </summary>
        public static void StartUnfollowConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
            if (dlgWin == null) { return; }
            // As with the follow dialog, a null player skips only the name preset and the unfollow
            // prompt still opens.
            if (player != null)
            {
                dlgWin.SetPresetText(0, player.Name);
            }
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string title = "MES_Follow_Confirm_Unfollow";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        /// <summary>
        /// スタンプ送信確認ダイアログの前準備処理
        /// </summary>
        public static void StartSendStampConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
            if (dlgWin == null) { return; }
            // A null player leaves preset 0 unset, but the stamp prompt still starts.
            if (player != null)
            {
                dlgWin.SetPresetText(0, player.Name);
            }
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string title = "MES_Follow_Confirm_SendStamp";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        // Inventory
        /// <summary>
        /// インベントリースロット解放確認ダイアログの前準備処理
        /// </summary>
        public static void StartAddInventorySlotConfirmDialog(DialogWindow dlgWin, bool isByButton = false)
        {
            if (dlgWin == null) { return; }

            // スロット追加数・追加に必要なミスリルの置き換えデータを取得
            TextTagParser parser = new TextTagParser();
            // Same fixed literals as the follow-slot dialog, filled into the inventory slot
            // template.
            parser.SetPresetText(0, 5.ToString());
            parser.SetPresetText(1, 100.ToString());

            string description = parser.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
            DialogYesNoParam param = new DialogYesNoParam(description);
            param.yesButtonType = GameConst.CommonButtonType.Important;
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            // isByButton true picks the inventory title key. The default false picks the
            // goods-shop key, so callers that omit the argument get the shop wording.
            string title = isByButton ? "MES_Inventory_Confirm_AddSlot" : "MES_GoodsShop_Confirm_AddSlot";

            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, param, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }
        /// <summary>
        /// インベントリースロット解放完了通知ダイアログの前準備処理
        /// </summary>
        public static void StartAddInventorySlotNotifyDialog(DialogWindow dlgWin)
        {
            if (dlgWin == null) { return; }

            // Shows InventoryData.Inventory.SlotNum as it is now, so call this after the slot
            // increase has been applied to see the new count.
            dlgWin.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string title = "MES_Inventory_Notify_AddSlot";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        // Mailbox
        /// <summary>
        /// 削除確認ダイアログの前準備処理
        /// </summary>
        public static void StartDeleteMailConfirmDialog(DialogWindow dlgWin)
        {
            // No presets or param are set, so the text comes only from the title key.
            if (dlgWin == null) { return; }
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string title = "MES_Mailbox_Confirm_DeleteMail";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }
        /// <summary>
        /// 添付物受取完了通知ダイアログの前準備処理
        /// </summary>
        public static void StartClaimMailRewardNotifyDialog(DialogWindow dlgWin, MailMessage mail)
        {
            if (dlgWin == null) { return; }
            // A null mail returns before SetLayer, so the window is not changed at all.
            if (mail == null) { return; }

            // Layer and narrow width are set before the reward branches. The layout calls after
            // the branches still run when no reward matches and StartDialog is never called.
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(false);
            // 受取完了メッセージ
            if (mail.IsRewardItemExist())
            {
                // A quantity of 2 or more picks the plural key, with the count as preset 1 and the
                // name fetched with true. For example, quantity 3 shows MES_ReceiveItems with
                // preset 1 set to "3", while quantity 1 shows MES_ReceiveItem with only the name.
                if (mail.ItemQuantity >= 2)
                {
                    dlgWin.SetPresetText(0, EquipmentData.GetDispName(mail.ItemId, true));
                    dlgWin.SetPresetText(1, mail.ItemQuantity.ToString());
                    dlgWin.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveItems", null, null, null, string.Empty, string.Empty, 0, 0, true, true);
                }
                else
                {
                    dlgWin.SetPresetText(0, EquipmentData.GetDispName(mail.ItemId, false));
                    dlgWin.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveItem", null, null, null, string.Empty, string.Empty, 0, 0, true, true);
                }
            }
            else if(mail.IsRewardGoldExist())
            {
                // Rewards are tested in a fixed order: item, gold, key, battle coin. Only the
                // first one found is announced, so a mail with both an item and gold shows only
                // the item message.
                dlgWin.SetPresetText(0, mail.Gold.ToString());
                dlgWin.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveGold", null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            }
            else if(mail.IsRewardKeyExist())
            {
                dlgWin.SetPresetText(0, mail.ChestKey.ToString());
                dlgWin.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveChestKeys", null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            }
            else if(mail.IsRewardBattleCoinExist())
            {
                dlgWin.SetPresetText(0, mail.BattleCoin.ToString());
                dlgWin.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveBattleCoins", null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            }

            // A centred position with a centre tail and no entry motion, unlike the
            // bottom-anchored confirmation dialogs.
            dlgWin.SetPos(Vector3.zero);
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Center);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.None);
        }
        /// <summary>
        /// 失効通知ダイアログの前準備処理
        /// </summary>
        public static void StartExpiredMailNotifyDialog(DialogWindow dlgWin)
        {
            if (dlgWin == null) { return; }
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string title = "MES_Mailbox_Notify_ExpiredMail";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            // A plain OK notice with no presets; all of its text comes from the title key.
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        // Dungeon
        /// <summary>
        /// ダンジョン招待ポイント通知ダイアログの前準備処理
        /// </summary>
        public static void StartInvitedToDungeonNotifyDialog(DialogWindow dlgWin, 
            int invitedPlayers, int invitedFloors, int acquiredExp, int maxStamina, int expTNL)
        {
            if (dlgWin == null) { return; }

            // 招待フロア数を2で割って切り上げたものが、レベルアップに関係なく部隊経験値の獲得上限値
            var exppointEffectCurrFloor = (invitedFloors + 1) / 2;
            // 獲得部隊経験値の値が、部隊経験値の獲得上限値未満かどうか
            bool limitedExpPoint = (acquiredExp < exppointEffectCurrFloor);

            // The exp cap is invitedFloors divided by 2, rounded up, using integer division. For
            // example, 5 floors give (5+1)/2 = 3, so 2 acquired exp picks the _Limited text; 4
            // floors give 2, so 2 exp picks the plain text.
            TextTagParser parser = new TextTagParser();
            // Presets 0 to 4 hold invited players, invited floors, max stamina, exp to next level
            // and acquired exp. They are set before the message is assembled and resolved in one
            // ParseText call at the end.
            parser.SetPresetText(0, invitedPlayers.ToString());
            parser.SetPresetText(1, invitedFloors.ToString());
            parser.SetPresetText(2, maxStamina.ToString());
            parser.SetPresetText(3, expTNL.ToString());
            parser.SetPresetText(4, acquiredExp.ToString());

            StringBuilder message = new StringBuilder();
            message.Length = 0;

            // 招待フロア数
            message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToDungeon_InvitedFloors").GetDispText(0));
            // The invited-floors line is always present, whatever the other values are.
            message.Append("\n");

            // The experience block appears only when maxStamina or expTNL is positive. With both
            // at zero the dialog shows just the invited-floors line, even if exp was acquired.
            if (maxStamina > 0 || expTNL > 0)
            {
                message.Append("\n");
                // 部隊経験値
                if (limitedExpPoint)
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToDungeon_AcquiredExp_Limited").GetDispText(0));
                }
                else
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToDungeon_AcquiredExp").GetDispText(0));
                }
                message.Append("\n");

                // レベルアップ
                if (maxStamina > 0)
                {
                    // The level-up line depends only on maxStamina being positive. It does not
                    // depend on the to-next-level line, so both can appear together.
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToDungeon_LevelUp").GetDispText(0));
                    message.Append("\n");
                }
                // レベルアップまで
                if (expTNL > 0)
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToDungeon_ExpToNextLevel").GetDispText(0));
                    message.Append("\n");
                }
            }
            // The joined message is parsed once, so every text object above can use any of the
            // five presets.
            string content = parser.ParseText(message.ToString());

            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(false);
            // No title key is given. The built content goes in the slot where the other dialogs
            // pass string.Empty.
            dlgWin.StartDialog(DialogWindow.DlgType.OK, string.Empty, null, null, null, string.Empty, content, 0, 0, true, true);
            dlgWin.SetPos(Vector3.zero);
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Center);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.None);
        }
        // GVG
        /// <summary>
        /// 対人戦招待ポイント通知ダイアログの前準備処理
        /// </summary>
        public static void StartInvitedToBattleLeagueNotifyDialog(DialogWindow dlgWin,
            int invitedPlayers, int invitedBattles, int invitedBattlePoint, BattleLeagueData.Rank rank, bool isRankUp, int bpToNextRank)
        {
            if (dlgWin == null) { return; }

            // 招待対戦数分が戦功ポイントの獲得上限値
            var battlepointEffectCurrBattle = (invitedBattles);
            // 獲得戦功ポイントの値が、戦功ポイントの獲得上限値未満かどうか
            bool limitedBattlePoint = (invitedBattlePoint < battlepointEffectCurrBattle);

            // The point cap equals invitedBattles with no rounding. For example, 4 battles with 3
            // points pick the _Limited text, and 4 or more points pick the plain text.
            TextTagParser parser = new TextTagParser();
            parser.SetPresetText(0, invitedPlayers.ToString());
            parser.SetPresetText(1, invitedBattles.ToString());
            // The rank's display text comes from the key "MES_Rank_" plus the Rank member name, so
            // each Rank member needs a text entry with that exact key.
            parser.SetPresetText(2, TextMng.GetTextObj("MES_Rank_" + rank.ToString()).GetDispText(0));
            parser.SetPresetText(3, bpToNextRank.ToString());
            parser.SetPresetText(4, invitedBattlePoint.ToString());

            StringBuilder message = new StringBuilder();
            message.Length = 0;

            // 招待対戦数
            message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToBattleLeague_InvitedBattles").GetDispText(0));
            message.Append("\n");

            // 戦功ポイントを稼いだ、もしくは次の戦功ランクまでのポイントがある場合に表示
            if (invitedBattlePoint > 0 || bpToNextRank > 0)
            {
                // The block is gated on points earned or points to the next rank. The rank-up line
                // depends on isRankUp rather than on a count, unlike the dungeon's level-up line.
                message.Append("\n");
                // 戦功ポイント
                if (limitedBattlePoint)
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToBattleLeague_AcquiredBp_Limited").GetDispText(0));
                }
                else
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToBattleLeague_AcquiredBp").GetDispText(0));
                }
                message.Append("\n");

                // 戦功ランクアップ
                if (isRankUp)
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToBattleLeague_RankUp").GetDispText(0));
                    message.Append("\n");
                }
                // 次の戦功ランクへ
                if (bpToNextRank > 0)
                {
                    message.Append(TextMng.GetTextObj("MES_Title_Notify_InvitedToBattleLeague_BpToNextRank").GetDispText(0));
                    message.Append("\n");
                }
            }
            // All presets, including the rank name, are resolved in this single parse of the
            // joined message.
            string content = parser.ParseText(message.ToString());

            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(false);
            // As with the dungeon notice, the title is empty and the text is passed through the
            // content argument.
            dlgWin.StartDialog(DialogWindow.DlgType.OK, string.Empty, null, null, null, string.Empty, content, 0, 0, true, true);
            dlgWin.SetPos(Vector3.zero);
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Center);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.None);
        }

        /// <summary>
        /// 部隊からフレンドを削除確認ダイアログの前準備処理
        /// </summary>
        public static void StartDeletePlayerFromPartyConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
            if (dlgWin == null) { return; }
            // Unlike the follow dialogs, a null player aborts here, so this prompt never opens
            // without the name preset.
            if (player == null) { return; }

            dlgWin.SetPresetText(0, player.Name);
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
            string title = "MES_Town_Confirm_DeletePlayerFromParty";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(new Vector3(0, -400f, 0));
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
        }

        /// <summary>
        /// タイトルに戻る通知ダイアログの前準備処理
        /// </summary>
        public static void StartReturnToTitleNotifyDialog(DialogWindow dlgWin)
        {
            if (dlgWin == null) { return; }
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
            string title = "MES_Town_Notify_ReturnToTitle";
            dlgWin.SetLayer(0);
            // Uses the narrow, centred notice layout of the reward and invitation dialogs rather
            // than the bottom-anchored one.
            dlgWin.SetFullWidth(false);
            dlgWin.StartDialog(dlgType, title, null, null, null, string.Empty, string.Empty, 0, 0, true, true);
            dlgWin.SetPos(Vector3.zero);
            dlgWin.SetTailAlign(DialogWindow.TailAlign.Center);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.None);
        }
    }
}
