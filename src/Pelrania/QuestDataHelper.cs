/*
 * Detects when certain quests are finished from UI and timeline events, and reports quest progress
 * numbers. InitCondition loads the timeline conditions from the "ai/AIQuests" text asset into a
 * static list, which SetupCompletedQuestsForTimeline matches against timeline entries. Each
 * SetupCompletedQuests method continues only for a quest that is current and not yet completed: it
 * marks the quest completed, sets and uploads its event flag through UploadQuestEventFlag, and
 * tells the current town sequence to refresh quests. GetQuestProgressValue turns a player's
 * counters into a progress value, and the expiration helpers read the end time of the quest chain
 * the quest belongs to.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using solritor;

namespace Pelrania
{
    /// <summary>
    /// クエストデータヘルパークラス
    /// </summary>
    public class QuestDataHelper
    {
        /// <summary>
        /// タイムライン条件情報
        /// </summary>
        public struct TimelineCondInfo
        {
            /// <summary>
            /// A quest may have several entries in the condition list; matching any one of them
            /// completes the quest.
            /// </summary>
            public string              questID;
            public TimelineEventType   eventType;
            public TimelineParamType   paramType;
            public string              paramValue;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public TimelineCondInfo (string _questID, TimelineEventType _eventType, TimelineParamType _paramType, string _paramValue)
            {
                questID    = _questID;
                eventType  = _eventType;
                paramType  = _paramType;
                paramValue = _paramValue;
            }
        }
        /// <summary>
        /// タイムライン条件情報リスト
        /// </summary>
        static private List<TimelineCondInfo> g_timelineCondInfoList = new List<TimelineCondInfo>();

        /// <summary>
        /// クエスト条件リストセットアップ
        /// </summary>
        static public void InitCondition ()
        {
            // テキスト読み込み
            UnityEngine.TextAsset textAsset = DataLoader.GetAsset<UnityEngine.TextAsset>("ai/AIQuests");
            // If the asset is missing, the list from an earlier load is kept.
            if ( textAsset == null )
                return;

            // A null parse result, such as for text that is not valid JSON, leaves the list
            // unchanged.
            System.Collections.IDictionary json = (System.Collections.IDictionary)Json.Deserialize (textAsset.text);
            if ( json == null )
                return;

            //--------------------------------------------
            // タイムライン条件
            //--------------------------------------------
            if ( json.Contains ("questTimelineCondition") )
            {
                // The list is cleared only when the key is present, so a load without
                // "questTimelineCondition" keeps the old conditions.
                g_timelineCondInfoList.Clear ();

                // Expected shape: an object that maps each quest ID to an array of condition
                // objects, each with optional "eventType", "paramType" and "paramValue".
                foreach ( KeyValuePair<string, object> kv in json["questTimelineCondition"] as Dictionary<string, object> )
                {
                    string questID = kv.Key;
                    foreach ( object obj in (kv.Value as System.Collections.IList) )
                    {
                        var list = obj as Dictionary<string, object>;

                        // Keys missing from an entry leave it at None or an empty string; a
                        // paramType of None later means "any entry with this event type".
                        TimelineEventType eventType = TimelineEventType.None;
                        TimelineParamType paramType = TimelineParamType.None;
                        string            paramValue = string.Empty;
                        if ( list.ContainsKey ("eventType") ) { Util.TryParseEnum<TimelineEventType> (list["eventType"].ToString (), true, out eventType); }
                        if ( list.ContainsKey ("paramType") ) { Util.TryParseEnum<TimelineParamType> (list["paramType"].ToString (), true, out paramType); }
                        if ( list.ContainsKey ("paramValue") ) { paramValue = list["paramValue"].ToString (); }

                        // One entry is added per condition object, so an array of three conditions
                        // gives three entries with the same questID.
                        g_timelineCondInfoList.Add (new TimelineCondInfo (questID, eventType, paramType, paramValue));
                    }
                }
            }
        }

        /// <summary>
        /// クエスト完了済みリストにアイテムクエストを設定
        /// </summary>
        static public void SetupCompletedQuestsForItemDetail (TimelineItemDisplay itemDisp)
        {
            if ( itemDisp == null )
                return;

            // 表示されていない場合は、処理を行わない
            if ( !itemDisp.IsDisp() )
                return;

            //--------------------------------------------
            // 装備データ
            //--------------------------------------------
            EquipmentData eData = itemDisp.GetEquipmentData();
            if ( eData == null )
                return;

            //--------------------------------------------
            // プレイヤーデータ取得
            //--------------------------------------------
            PlayerData player = PlayerMng.GetInstance().MyPlayer;
            // The player is only checked for null; the quest calls below work through
            // PlayerDataHelper's methods for the player's own data.
            if ( player == null )
                return;

            //--------------------------------------------
            // "預かりもの"
            //--------------------------------------------
            const string QUEST_ID = "quest_Acquisition_01";

            // 現在実行中のクエストおよび完了済みでないクエストをチェック
            if ( PlayerDataHelper.IsContainedInMyCurrentQuests (QUEST_ID) && !PlayerDataHelper.IsContainedInMyCompletedQuests (QUEST_ID) )
            {
                // クエスト完了済みリストに追加
                if ( IngredientItemData.IsValidID (eData.EquipmentID) )
                {
                    // The quest is completed only when the displayed item's ID passes
                    // IngredientItemData.IsValidID; any other item leaves it open.
                    PlayerDataHelper.AddCompletedQuestToMyPlayer (QUEST_ID);
                    // The quest is added to the completed list before its event flag is uploaded.
                    UploadQuestEventFlag (QUEST_ID);

                    Debug.Print ("<color=yellow>Quest ID:" + QUEST_ID + " completed</color>");

                    // DirtyQuestをオン
                    TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance ().GetCurrentSequence ();
                    // Assumes the current sequence is a TownSeqObj; if it is not, the cast throws
                    // InvalidCastException.
                    townSeqObj.NotifyRefreshQuest ();
                }
            }
        }

        /// <summary>
        /// クエスト完了済みリストにエネミークエストを設定
        /// </summary>
        static public void SetupCompletedQuestsForEnemyDetail (TimelineEnemyDisplay enemyDisp)
        {
            if ( enemyDisp == null )
                return;

            // 表示されていない場合は、処理を行わない
            if ( !enemyDisp.IsDisp () )
                return;

            //--------------------------------------------
            // エネミーデータ
            //--------------------------------------------
            EnemyData eData = enemyDisp.GetEnemyData ();
            if ( eData == null )
                return;

            //--------------------------------------------
            // プレイヤーデータ取得
            //--------------------------------------------
            PlayerData player = PlayerMng.GetInstance ().MyPlayer;
            if ( player == null )
                return;

            //--------------------------------------------
            // "更なる試練"
            //--------------------------------------------
            const string QUEST_ID = "quest_Defeat_01";
            // Only this exact enemy ID completes the quest; other enemies are ignored.
            const string ENEMY_ID = "enemy_Fishman";

            // 現在実行中のクエストおよび完了済みでないクエストをチェック
            if ( PlayerDataHelper.IsContainedInMyCurrentQuests (QUEST_ID) && !PlayerDataHelper.IsContainedInMyCompletedQuests (QUEST_ID) )
            {
                // クエスト完了済みリストに追加
                if ( eData.EnemyID == ENEMY_ID )
                {
                    PlayerDataHelper.AddCompletedQuestToMyPlayer (QUEST_ID);
                    UploadQuestEventFlag (QUEST_ID);

                    Debug.Print ("<color=yellow>Quest ID:" + QUEST_ID + " completed</color>");

                    // DirtyQuestをオン
                    TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance ().GetCurrentSequence ();
                    townSeqObj.NotifyRefreshQuest ();
                }
            }
        }

        /// <summary>
        /// クエスト完了済みリストにタイムラインクエストを設定
        /// </summary>
        static public void SetupCompletedQuestsForTimeline (TimelineData tl)
        {
            if ( tl == null )
                return;

            //--------------------------------------------
            // プレイヤーデータ取得
            //--------------------------------------------
            PlayerData player = PlayerMng.GetInstance().MyPlayer;
            if ( player == null )
                return;

            // Timeline entries made by the player themselves never complete these quests.
            if ( tl.PlayerID == player.PlayerID )
                return;

            //--------------------------------------------
            // "試練をもとめて"
            //--------------------------------------------
            foreach ( TimelineCondInfo condInfo in g_timelineCondInfoList )
            {
                // Every condition is checked in order, so one timeline entry can complete several
                // different quests.
                string questID = condInfo.questID;

                // 現在実行中のクエストおよび完了済みでないクエストをチェック
                if ( PlayerDataHelper.IsContainedInMyCurrentQuests (questID) && !PlayerDataHelper.IsContainedInMyCompletedQuests (questID) )
                {
                    // タイムラインの条件が合致しているかどうか
                    bool isValid = false;
                    // The event type must match exactly. With paramType None any such entry
                    // matches; otherwise one of the first ParamNum parameters must have the same
                    // type and a string value equal to paramValue, compared with ==, which is
                    // case-sensitive.
                    if ( tl.EventType == condInfo.eventType )
                    {
                        // フィルタなし or フィルタあり
                        if ( condInfo.paramType == TimelineParamType.None )
                        {
                            isValid = true;
                        }
                        else
                        {
                            for ( int i=0; i<tl.ParamNum; ++i )
                            {
                                if ( tl.Params[i].ParamType == condInfo.paramType && tl.Params[i].Value == condInfo.paramValue )
                                {
                                    isValid = true;
                                    break;
                                }
                            }
                        }
                    }

                    // クエスト完了済みリストに追加
                    if ( isValid )
                    {
                        // Same completion steps as the other handlers: add to the completed list,
                        // upload the flag, then refresh.
                        PlayerDataHelper.AddCompletedQuestToMyPlayer (questID);
                        UploadQuestEventFlag (questID);

                        Debug.Print ("<color=yellow>Quest ID:" + questID + " completed</color>");

                        // DirtyQuestをオン
                        TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance ().GetCurrentSequence ();
                        townSeqObj.NotifyRefreshQuest ();
                    }
                }
            }
        }

        /// <summary>
        /// クエスト完了済みリストに"フォローの輪"を設定
        /// </summary>
        static public void SetupCompletedQuestsForFollowList (FollowStockList followList, string playerID)
        {
            if ( followList == null )
                return;

            // 表示されていない場合は、処理を行わない
            if ( !followList.IsDisp () )
                return;

            // The target player ID is compared with the player's own ID below, so an empty ID is
            // rejected early.
            if ( string.IsNullOrEmpty (playerID) )
                return;

            //--------------------------------------------
            // プレイヤーデータ取得
            //--------------------------------------------
            PlayerData player = PlayerMng.GetInstance ().MyPlayer;
            if ( player == null )
                return;

            //--------------------------------------------
            // "フォローの輪"
            //--------------------------------------------
            const string QUEST_ID = "quest_TimeLine_01";

            // 現在実行中のクエストおよび完了済みでないクエストをチェック
            if ( PlayerDataHelper.IsContainedInMyCurrentQuests (QUEST_ID) && !PlayerDataHelper.IsContainedInMyCompletedQuests (QUEST_ID) )
            {
                // クエスト完了済みリストに追加
                if ( playerID != player.PlayerID )    // 自プレイヤー以外に対し操作アイテムやお気に入りをしたら
                {
                    // Any action aimed at a player other than oneself completes the quest.
                    PlayerDataHelper.AddCompletedQuestToMyPlayer (QUEST_ID);
                    UploadQuestEventFlag (QUEST_ID);

                    Debug.Print ("<color=yellow>Quest ID:" + QUEST_ID + " completed</color>");

                    // DirtyQuestをオン
                    TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                    townSeqObj.NotifyRefreshQuest();
                }
            }
        }

        /// <summary>
        /// 指定されたクエストのイベントフラグをオンし、サーバにアップロード
        /// </summary>
        static private void UploadQuestEventFlag (string questID)
        {
            // Quests without quest data do not touch the event flags.
            QuestData qData = BattleUty.GetQuestData (questID);
            if ( qData == null )
                return;

            // Only quests with the EventFlag condition and a non-empty ConditionId set a flag, and
            // each completion uploads it straight away.
            if ( qData.Condition == QuestCondition.EventFlag && !string.IsNullOrEmpty (qData.ConditionId) )
            {
                EventFlag.Set (qData.ConditionId, true);
                EventFlag.Upload ();
            }
        }

        /// <summary>
        /// 指定プレーヤー、指定クエストの達成条件データを取得
        /// </summary>
        static public int GetQuestProgressValue (PlayerData player, QuestData quest)
        {
            if ( quest == null )
                return 0;

            // A null player means the player's own data.
            if ( player == null )
                player = PlayerMng.GetInstance().MyPlayer;
            if ( player == null )
                return 0;

            // A completed quest reports full progress: 1 for the yes/no conditions and
            // ConditionQuantity for the others, so its progress reads full whatever the current
            // counters say.
            if( PlayerDataHelper.IsContainedInCompletedQuests (quest.ID, player) )
            {
                switch ( quest.Condition )
                {
                case QuestCondition.EventFlag:
                case QuestCondition.LimitedPartyChallenge:
                    return 1;
                default:
                    return quest.ConditionQuantity;
                }
            }

            //--------------------------------------------
            // プレイヤーの現在の状態で条件を満たしているか確認
            //--------------------------------------------
            int value = 0;
            // Conditions not listed below give 0.
            switch ( quest.Condition )
            {
            case QuestCondition.LoginDays:
                value = player.LoginDays;
                break;

            case QuestCondition.ReachLevel:
                // The highest level over all entries in Levels is used; an empty Levels gives 0.
                foreach ( var kv in player.Levels )
                {
                    int level = kv.Value;

                    // 一番高いLvを取得
                    if ( value < level )
                        value = level;
                }
                break;

            case QuestCondition.KillMonster:
                if ( player.DefeatedEnemies.ContainsKey (quest.ConditionId) )
                {
                    value = player.DefeatedEnemies[quest.ConditionId];
                }
                break;

            case QuestCondition.Synthesize:
                // Enum.Parse ignores case here and throws ArgumentException when ConditionId is
                // not a SynthesisType name.
                var synType = (SynthesisType)Enum.Parse (typeof (SynthesisType), quest.ConditionId, true);
                if ( player.SynthesisCount.ContainsKey (synType) )
                {
                    value = player.SynthesisCount[synType];
                }
                break;

            case QuestCondition.GetItem:
                // Reads the global inventory, not the player that was passed in.
                value = InventoryData.Inventory.GetPossessNum (quest.ConditionId);
                break;

            case QuestCondition.FollowCount:
                // Reads the global follow data, not the player that was passed in.
                value = FollowData.Follow.GetMyFollowingNum ();
                break;

            case QuestCondition.FriendshipLevel:
                // Counts the friendships at or above the required level, comparing by enum value:
                // with levels worth 1, 2 and 3 and a requirement worth 2, the value is 2.
                var friLevel = (FriendshipLevel)Enum.Parse (typeof (FriendshipLevel), quest.ConditionId, true);
                foreach ( var kv in player.FriendshipLevels )
                {
                    FriendshipLevel playerFriLevel = kv.Value;
                    if ( playerFriLevel >= friLevel )
                        value++;
                }
                break;

            case QuestCondition.EventFlag:
                // 1 if the flag is set and 0 otherwise, matching the 1 reported for a completed
                // EventFlag quest.
                value = player.eventFlag.GetFlag (quest.ConditionId) ? 1 : 0;
                break;

            case QuestCondition.OfferExchangeItem:
                value = player.ExchangeOffers;
                break;

            case QuestCondition.BuyExchangeItem:
                value = player.ExchangePurchases;
                break;

            case QuestCondition.EarnExchangeGold:
                value = player.GoldEarnedAtExchange;
                break;

            case QuestCondition.SpendExchangeGold:
                value = player.GoldSpentAtExchange;
                break;

			case QuestCondition.ParticipateArenaBattle:
				value = player.GetParticipateBattleLeague ();
				break;
			
			case QuestCondition.WinArenaBattle:
				value = player.GetWinBattleLeague ();
				break;

            case QuestCondition.LimitedPartyChallenge:
                // The condition is met (value 1) when the recorded party size for the ConditionId
                // enemy is at most ConditionQuantity: a size of 2 against a limit of 3 gives 1.
                // Only the first matching key is checked.
                foreach ( var kv in player.DefeatedEnemyPartySizes )
                {
                    if ( kv.Key == quest.ConditionId )
                    {
                        if ( kv.Value <= quest.ConditionQuantity )
                            value = 1;
                        break;
                    }
                }
                break;
            }

            return value;
        }

        /// <summary>
        /// 指定プレーヤー、指定クエストの達成条件データを取得
        /// </summary>
        static public int GetQuestProgressValue (PlayerData player, string questID)
        {
            // An unknown quest ID gives 0 instead of throwing.
            QuestData quest = BattleUty.GetQuestData (questID);
            if ( quest == null )
                return 0;

            return GetQuestProgressValue (player, quest);
        }

        /// <summary>
        /// 指定クエストに有効期限が設定されているか
        /// </summary>
        static public bool IsQuestExpirationDateExist (string questID)
        {
            //--------------------------------------------
            // 指定クエスト
            //--------------------------------------------
            if ( string.IsNullOrEmpty (questID) )
                return false;

            //--------------------------------------------
            // 指定クエストが属するクエストチェインユニットのID
            //--------------------------------------------
            string questChainUnitID = BattleUty.GetQuestChainIDByQuestID (questID);
            // The end time belongs to the quest chain, so a quest that is not in a chain has no
            // expiry.
            if ( string.IsNullOrEmpty (questChainUnitID) )
                return false;

            //--------------------------------------------
            // クエストチェインデータ
            //--------------------------------------------
            QuestChainData qcData = BattleUty.GetQuestChainData (questChainUnitID);
            if ( qcData == null )
                return false;

            //--------------------------------------------
            // 有効期限が設定されているか確認
            //--------------------------------------------
            if ( string.IsNullOrEmpty (qcData.EndTime) )
                return false;

            return true;
        }

        /// <summary>
        /// 指定クエストの有効期限を取得
        /// </summary>
        static public DateTime GetQuestExpirationDate (string questID)
        {
            // The chain lookups are done again here; the check above guarantees that both succeed.
            if ( IsQuestExpirationDateExist (questID) )
            {
                //--------------------------------------------
                // 指定クエストが属するクエストチェインユニットのID
                //--------------------------------------------
                string questChainUnitID = BattleUty.GetQuestChainIDByQuestID (questID);

                //--------------------------------------------
                // クエストチェインデータ
                //--------------------------------------------
                QuestChainData qcData = BattleUty.GetQuestChainData (questChainUnitID);

                //--------------------------------------------
                // 有効期限
                //--------------------------------------------
                return TimelineDataHelper.GetDateTimeByNetString (qcData.EndTime);
            }

            // new DateTime() equals DateTime.MinValue, which callers get when there is no expiry.
            return new DateTime ();
        }
    }
}
