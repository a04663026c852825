/*
 * Sorts TimelineEventType values by which side acts in the event, and flags the event types shown
 * for other players or carrying sub-events. Each method is a switch that returns true for a fixed
 * set of cases and false for everything else. IsActorAlly also calls IsActorOpponent, so
 * opposing-player events count as ally-side too. A new enum value is false in every method until
 * it is added to the matching switch.
 */
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// タイムラインイベント分類拡張メソッド
    /// </summary>
    public static class TimelineExtensions
    {
        /// <summary>
        /// アクターがプレイヤーキャラか
        /// </summary>
        public static bool IsActorAlly(this TimelineEventType type)
        {
            // Ally-side event types, including BattleStartStatus, return true straight from this
            // switch; any other value falls through to the opponent check below.
            switch (type)
            {
                case TimelineEventType.BattleStartStatus:
                case TimelineEventType.AllyUseSkill:
                case TimelineEventType.AllyInvalidSkill:
                case TimelineEventType.AllyDamage:
                case TimelineEventType.AllyAttack:
                case TimelineEventType.AllyMiss:
                case TimelineEventType.AllyHeal:
                case TimelineEventType.AllySacrifice:
                case TimelineEventType.AllyStatus:
                case TimelineEventType.AllyRecover:
                case TimelineEventType.AllyRevive:
                case TimelineEventType.AllyEnhance:
                case TimelineEventType.AllyHaste:
                case TimelineEventType.AllyHasteFull:
                case TimelineEventType.AllyHasteEvade:
                case TimelineEventType.AllyDelay:
                case TimelineEventType.AllyDelayFull:
                case TimelineEventType.AllyDelayEvade:
                case TimelineEventType.AllyDecStatusDuration:
                case TimelineEventType.AllyIncStatusDuration:
                case TimelineEventType.AllyCollect:
                case TimelineEventType.AllyCollectMiss:
                case TimelineEventType.AllyCollectNone:
                case TimelineEventType.AllyCollectOrb:
                case TimelineEventType.AllyCollectExp:
                case TimelineEventType.AllyCollectAddExp:
                case TimelineEventType.AllyFlee:
                case TimelineEventType.AllyFleeMiss:
                case TimelineEventType.AllyCutOff:
                case TimelineEventType.AllyDefeat:
                case TimelineEventType.AllyStealOrb:
                case TimelineEventType.AllyGetOrb:
                    return true;
            }

            // Because of this fallback, every type that IsActorOpponent accepts, such as
            // MeetOpponent or OpponentDamage, also makes IsActorAlly true, so telling the local
            // party from the opposing player means testing IsActorOpponent first.
            if (IsActorOpponent(type))
            {
                // アクターが対戦プレイヤーの場合
                return true;
            }

            // Enemy-side events and any value missing from both switches, for example
            // ItemPurchased, return false.
            return false;
        }

        /// <summary>
        /// アクターがエネミーキャラか
        /// </summary>
        public static bool IsActorEnemy(this TimelineEventType type)
        {
            // Besides the Enemy-prefixed actions, the battle-opening events StartBattle, MeetEnemy
            // and MeetEnemyMulti count as enemy-acted; none of these cases appear in the ally or
            // opponent switches of this class.
            switch (type)
            {
                case TimelineEventType.EnemyUseSkill:
                case TimelineEventType.EnemyInvalidSkill:
                case TimelineEventType.EnemyDamage:
                case TimelineEventType.EnemyAttack:
                case TimelineEventType.EnemyMiss:
                case TimelineEventType.EnemyHeal:
                case TimelineEventType.EnemySacrifice:
                case TimelineEventType.EnemyStatus:
                case TimelineEventType.EnemyRecover:
                case TimelineEventType.EnemyRevive:
                case TimelineEventType.EnemyEnhance:
                case TimelineEventType.EnemyHaste:
                case TimelineEventType.EnemyHasteFull:
                case TimelineEventType.EnemyHasteEvade:
                case TimelineEventType.EnemyDelay:
                case TimelineEventType.EnemyDelayFull:
                case TimelineEventType.EnemyDelayEvade:
                case TimelineEventType.EnemyDecStatusDuration:
                case TimelineEventType.EnemyIncStatusDuration:
                case TimelineEventType.EnemyCollect:
                case TimelineEventType.EnemyCollectMiss:
                case TimelineEventType.EnemyCollectNone:
                case TimelineEventType.EnemyCollectOrb:
                case TimelineEventType.EnemyCollectExp:
                case TimelineEventType.EnemyCollectAddExp:
                case TimelineEventType.EnemyFlee:
                case TimelineEventType.EnemyFleeMiss:
                case TimelineEventType.EnemyCutOff:
                case TimelineEventType.EnemyDefeat:
                case TimelineEventType.StartBattle:
                case TimelineEventType.MeetEnemy:
                case TimelineEventType.MeetEnemyMulti:
                    return true;
            }

            // There is no fallback here, unlike IsActorAlly: an opponent event returns false.
            return false;
        }

        /// <summary>
        /// アクターが対戦相手プレイヤーキャラか
        /// </summary>
        public static bool IsActorOpponent(this TimelineEventType type)
        {
            // The set covers the league-battle start and the encounter with the opponent, the
            // Opponent-prefixed actions, and DefendedBattleLeague, which HasSubEvents also
            // accepts.
            switch (type)
            {
                case TimelineEventType.StartBattleLeagueBattle:	// 参加中のバトルリーグ対戦が開始した
                case TimelineEventType.MeetOpponent:			// 対戦相手と遭遇した
                case TimelineEventType.OpponentUseSkill:
                case TimelineEventType.OpponentInvalidSkill:
                case TimelineEventType.OpponentDamage:
                case TimelineEventType.OpponentMiss:
                case TimelineEventType.OpponentHeal:
                case TimelineEventType.OpponentSacrifice:
                case TimelineEventType.OpponentStatus:
                case TimelineEventType.OpponentRecover:
                case TimelineEventType.OpponentRevive:
                case TimelineEventType.OpponentHaste:
                case TimelineEventType.OpponentHasteFull:
                case TimelineEventType.OpponentHasteEvade:
                case TimelineEventType.OpponentDelay:
                case TimelineEventType.OpponentDelayFull:
                case TimelineEventType.OpponentDelayEvade:
                case TimelineEventType.OpponentDecStatusDuration:
                case TimelineEventType.OpponentIncStatusDuration:
                case TimelineEventType.OpponentCollect:
                case TimelineEventType.OpponentCollectMiss:
                case TimelineEventType.OpponentCollectNone:
                case TimelineEventType.OpponentCollectOrb:
                case TimelineEventType.OpponentCollectExp:
                case TimelineEventType.OpponentCollectAddExp:
                case TimelineEventType.OpponentFlee:
                case TimelineEventType.OpponentFleeMiss:
                case TimelineEventType.OpponentCutOff:
                case TimelineEventType.OpponentDefeat:
                case TimelineEventType.OpponentStealOrb:
                case TimelineEventType.OpponentGetOrb:
                case TimelineEventType.DefendedBattleLeague:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only for the two item-purchase event types; every other type returns false.
        /// </summary>
        public static bool IsDispOtherPlayer(this TimelineEventType type)
        {
            switch (type)
            {
                case TimelineEventType.ItemPurchased:
                case TimelineEventType.ItemPurchasedPrice:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// サブイベント(追加情報)を含むイベントかどうか
        /// </summary>
        public static bool HasSubEvents(this TimelineEventType type)
        {
            // Group invitations, dungeon and league departures, shop use and DefendedBattleLeague
            // are flagged as carrying extra entries; a new type with sub-events must be added here
            // or it reads as false.
            switch (type)
            {
                case TimelineEventType.GoToBattleLeague:
                case TimelineEventType.InvitedToBattleLeagueGroup:
                case TimelineEventType.DefendedBattleLeague:
                case TimelineEventType.GoToDungeon:
                case TimelineEventType.GoToDungeonGroup:
                case TimelineEventType.UseShop:
                case TimelineEventType.InvitedToDungeonGroup:
                    return true;
            }

            return false;
        }
    }
}
