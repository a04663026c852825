/*
 * Defines a closed set of server error kinds as singleton objects in the typed-enum manner, each
 * holding one key string. Every constructor call registers its instance in errorMap under that
 * key. GetError can then turn a key string from the server back into the shared instance, and it
 * falls back to UnknownError when the key is absent. TextName turns the key into a text-table key,
 * equality and hashing follow the key string, and an implicit conversion yields the key itself.
 */
using System;
using System.Collections.Generic;

namespace Pelrania {

    public sealed class NetErrorMessage {

        #region Singleton / Static Members

        /// <summary>
        /// Must stay declared above the instance fields. Static initializers run in textual order
        /// and each constructor below adds to this map, so moving it lower would leave it null when
        /// the first constructor runs and fail type initialization.
        /// </summary>
        private static Dictionary<string, NetErrorMessage> errorMap = new Dictionary<string, NetErrorMessage>();

        /// <summary>
        /// Each key must be unique: Dictionary.Add throws on a repeated key during static
        /// initialization, which makes the whole type unusable. A new kind is added by declaring
        /// another field like these with a fresh key.
        /// </summary>
        public static readonly NetErrorMessage AlreadyClaimedPresent = new NetErrorMessage("error_AlreadyClaimedPresent");
        public static readonly NetErrorMessage AlreadyFollowingPlayer = new NetErrorMessage("error_AlreadyFollowingPlayer");
        public static readonly NetErrorMessage AlreadyInDungeon = new NetErrorMessage("error_AlreadyInDungeon");
        public static readonly NetErrorMessage BillingError = new NetErrorMessage("error_BillingError");
        public static readonly NetErrorMessage CannotDowngradeItem = new NetErrorMessage("error_CannotDowngradeItem");
        public static readonly NetErrorMessage CannotStrengthenItem = new NetErrorMessage("error_CannotStrengthenItem");
        public static readonly NetErrorMessage CannotFollowSelf = new NetErrorMessage("error_CannotFollowSelf");
        public static readonly NetErrorMessage CannotModifyFlag = new NetErrorMessage("error_CannotModifyFlag");
        public static readonly NetErrorMessage CannotUnfollowSelf = new NetErrorMessage("error_CannotUnfollowSelf");
        public static readonly NetErrorMessage DungeonNotAvailable = new NetErrorMessage("error_DungeonNotAvailable");
        public static readonly NetErrorMessage EquipmentNotOwned = new NetErrorMessage("error_EquipmentNotOwned");
        public static readonly NetErrorMessage ExchangeNotOver = new NetErrorMessage("error_ExchangeNotOver");
        public static readonly NetErrorMessage FacebookAlreadyLinkedCharacter = new NetErrorMessage("error_FacebookAlreadyLinkedCharacter");
        public static readonly NetErrorMessage FacebookAlreadyLinkedDevice = new NetErrorMessage("error_FacebookAlreadyLinkedDevice");
        public static readonly NetErrorMessage GooglePlusLoadFailed = new NetErrorMessage("error_GooglePlusLoadFailed");
        public static readonly NetErrorMessage GooglePlusRequired = new NetErrorMessage("error_GooglePlusRequired");
        public static readonly NetErrorMessage GooglePlusSaveFailed = new NetErrorMessage("error_GooglePlusSaveFailed");
        public static readonly NetErrorMessage IncompatibleFusionTypes = new NetErrorMessage("error_IncompatibleFusionTypes");
        public static readonly NetErrorMessage InsufficientDiskSpace = new NetErrorMessage("error_InsufficientDiskSpace");
        public static readonly NetErrorMessage InsufficientGold = new NetErrorMessage("error_InsufficientGold");
        public static readonly NetErrorMessage InsufficientIngredient = new NetErrorMessage("error_InsufficientIngredient");
        public static readonly NetErrorMessage InsufficientPlayerData = new NetErrorMessage("error_InsufficientPlayerData");
        public static readonly NetErrorMessage InvalidReceipt = new NetErrorMessage("error_InvalidReceipt");
        public static readonly NetErrorMessage ItemNotFound = new NetErrorMessage("error_ItemNotFound");
        public static readonly NetErrorMessage ItemQuantityBelowZero = new NetErrorMessage("error_ItemQuantityBelowZero");
        public static readonly NetErrorMessage LoggedInOnDifferentDevice = new NetErrorMessage("error_LoggedInOnDifferentDevice");
        public static readonly NetErrorMessage MaxExchangeSizeExceeded = new NetErrorMessage("error_MaxExchangeSizeExceeded");
        public static readonly NetErrorMessage MaxFollowingSizeExceeded = new NetErrorMessage("error_MaxFollowingSizeExceeded");
        public static readonly NetErrorMessage MaxInventorySizeExceeded = new NetErrorMessage("error_MaxInventorySizeExceeded");
        public static readonly NetErrorMessage MissingOtherParameter = new NetErrorMessage("error_MissingOtherParameter");
        public static readonly NetErrorMessage MissingPlayerId = new NetErrorMessage("error_MissingPlayerId");
        public static readonly NetErrorMessage NetworkError = new NetErrorMessage("error_NetworkError");
        public static readonly NetErrorMessage NetworkFailure = new NetErrorMessage("error_NetworkFailure");
        public static readonly NetErrorMessage NoDungeonData = new NetErrorMessage("error_NoDungeonData");
        public static readonly NetErrorMessage NoKeySpecified = new NetErrorMessage("error_NoKeySpecified");
        public static readonly NetErrorMessage NoNetConnection = new NetErrorMessage("error_NoNetConnection");
        public static readonly NetErrorMessage NoSynthesisInSlot = new NetErrorMessage("error_NoSynthesisInSlot");
        public static readonly NetErrorMessage NotFollowingPlayer = new NetErrorMessage("error_NotFollowingPlayer");
        public static readonly NetErrorMessage NotForSale = new NetErrorMessage("error_NotForSale");
        public static readonly NetErrorMessage NotInDungeon = new NetErrorMessage("error_NotInDungeon");
        public static readonly NetErrorMessage PlayerDataNotFound = new NetErrorMessage("error_PlayerDataNotFound");
        /// <summary>
        /// The key carries an _Android suffix, so GetError matches only the suffixed string, and
        /// TextName yields MES_error_PurchaseFailed_Android.
        /// </summary>
        public static readonly NetErrorMessage PurchaseFailed = new NetErrorMessage("error_PurchaseFailed_Android");
        public static readonly NetErrorMessage PurchaseTokenAlreadyRegistered = new NetErrorMessage("error_PurchaseTokenAlreadyRegistered");
        public static readonly NetErrorMessage PurchaseTokenNotRegistered = new NetErrorMessage("error_PurchaseTokenNotRegistered");
        public static readonly NetErrorMessage RarityTooHigh = new NetErrorMessage("error_RarityTooHigh");
        /// <summary>
        /// Also suffixed; GetError needs error_RetrieveProductsFailed_Android to return this
        /// instance.
        /// </summary>
        public static readonly NetErrorMessage RetrieveProductsFailed = new NetErrorMessage("error_RetrieveProductsFailed_Android");
        public static readonly NetErrorMessage ServerMaintenance = new NetErrorMessage("error_ServerMaintenance");
        public static readonly NetErrorMessage ServerMaintenanceWithTime = new NetErrorMessage("error_ServerMaintenanceWithTime");
        public static readonly NetErrorMessage SlotInUse = new NetErrorMessage("error_SlotInUse");
        public static readonly NetErrorMessage SynthesisAlreadyComplete = new NetErrorMessage("error_SynthesisAlreadyComplete");
        public static readonly NetErrorMessage SynthesisNotComplete = new NetErrorMessage("error_SynthesisNotComplete");
        public static readonly NetErrorMessage UnknownError = new NetErrorMessage("error_UnknownError");
        public static readonly NetErrorMessage UnknownType = new NetErrorMessage("error_UnknownType");
        /// <summary>
        /// Also suffixed, so the text key is MES_error_UpdateRequired_Android.
        /// </summary>
        public static readonly NetErrorMessage UpdateRequired = new NetErrorMessage("error_UpdateRequired_Android");
        public static readonly NetErrorMessage VersionNotReleased = new NetErrorMessage("error_VersionNotReleased");
        public static readonly NetErrorMessage WillCloseGame = new NetErrorMessage("error_WillCloseGame");
        public static readonly NetErrorMessage NotMatchingParty = new NetErrorMessage("error_NotMatchingParty");
        public static readonly NetErrorMessage InsufficientBattleTickets = new NetErrorMessage("error_InsufficientBattleTickets");
        public static readonly NetErrorMessage InsufficientChestKey = new NetErrorMessage("error_InsufficientChestKey");
        public static readonly NetErrorMessage MissingHidingShopPrizeStage = new NetErrorMessage("error_MissingHidingShopPrizeStage");
        public static readonly NetErrorMessage ExpirationBattleCoinExchangeItem = new NetErrorMessage("error_ExpirationBattleCoinExchangeItem");
        public static readonly NetErrorMessage BattleLeagueRulesViolation = new NetErrorMessage("error_BattleLeagueRulesViolation");
        /// <summary>
        /// The last entry; once its constructor finishes, errorMap holds every key listed above and
        /// GetError can find any of them.
        /// </summary>
        public static readonly NetErrorMessage ClaimEventPresent = new NetErrorMessage("error_ClaimEventPresent");

        #endregion

        #region Instance Members

        /// <summary>
        /// The key string. Equality, hashing, TextName and the string conversion all read it, and
        /// it never changes after construction.
        /// </summary>
        private readonly string message;

        /// <summary>
        /// Private, so only the static fields above create instances. That keeps one instance per
        /// key and lets key equality stand for identity.
        /// </summary>
        private NetErrorMessage(string msg) {
            this.message = msg;
            errorMap.Add(message, this);
        }

        /// <summary>
        /// TEXT ファイルの $key を返します。
        /// </summary>
        public string TextName {
            // Prefixes the key with MES_ on each call: InsufficientGold gives
            // MES_error_InsufficientGold. NetRequest passes this name to StartDialog.
            get { return new System.Text.StringBuilder("MES_").Append(message).ToString(); }
        }

        /// <summary>
        /// 文字列からエラーインスタンスを取得します。
        /// </summary>
        /// <param name="error">検索する文字列</param>
        /// <returns>見つからなかった場合、UnknownError を返します。</returns>
        public static NetErrorMessage GetError(string error) {
            // Lookup is by the exact, case-sensitive key: GetError("error_InsufficientGold")
            // returns InsufficientGold, while "InsufficientGold" or any unknown string returns
            // UnknownError. A null argument is not mapped to UnknownError; ContainsKey throws
            // ArgumentNullException.
            return errorMap.ContainsKey(error) ? errorMap[error] : NetErrorMessage.UnknownError;
        }

        /// <summary>
        /// Matches any NetErrorMessage with the same key; null and objects of other types compare
        /// unequal.
        /// </summary>
        public override bool Equals(System.Object obj) {
            if (obj == null)
                return false;

            if (!(obj is NetErrorMessage))
                return false;

            return (obj as NetErrorMessage).message.Equals(message);
        }

        public bool Equals(NetErrorMessage msg) {
            // The object cast makes the null test a reference check, so a null argument returns
            // false instead of being dereferenced.
            return (object)msg != null && msg.message.Equals(message);
        }

        public override int GetHashCode() {
            // Hashes the key, which keeps GetHashCode consistent with both Equals overloads so
            // instances work as dictionary keys.
            return message.GetHashCode();
        }

        public static implicit operator string(NetErrorMessage error) {
            // Lets an instance be used where a string is expected, yielding the raw key such as
            // error_NotForSale rather than TextName; a null reference throws
            // NullReferenceException here.
            return error.message;
        }

        #endregion
    }

}
