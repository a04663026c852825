/*
 * Builds battle timeline log entries and hands them to the battle log. Each Setup method returns
 * early when log_ is null. Otherwise it fills the TimelineData returned by
 * log_.GetLogTimelineData() with the player ID from GameSave, an event type, a UTC timestamp and a
 * count of typed parameters, then calls RegisterLog. Per-actor events go through a dispatcher that
 * chooses an ally or enemy builder by whether the actor is PlayerData. Ally builders then split
 * party 0, which gets Ally event types and Player parameter types, from any other party, which
 * gets the Opponent types. RegisterLog uses the importance flag and BattleUty.BattleLogSpeed to
 * decide whether an entry is registered and at what speed. Two helpers at the end copy enemy skill
 * countdowns to the status display and cancel a skill selection that has not run.
 */
using System;
using UnityEngine;
using System.Linq;

namespace Pelrania {
public partial class BattleScene {
    /// <summary>
    /// Records a delay of turnNum turns for a PlayerData actor, or an evade of that delay when
    /// isEvade is set. Slots 0 to 2 hold the turn count, the actor's name and the actor's ID. A
    /// fourth skill slot is added only when skillID is non-empty.
    /// </summary>
    private void SetupAllyDelayLog(int partyIndex, int charaIndex, int turnNum, string skillID, bool isEvade)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        // Party 0 uses the Ally event family and every other party index uses the Opponent family.
        // Within each family, isEvade is checked before the turn count.
        if (partyIndex == 0)
        {
            // An evade ignores turnNum when choosing the event type, though slot 0 below still
            // records it. Otherwise the 255 threshold chooses the Full variant for larger counts.
            // For example, turnNum 3 gives AllyDelay, 255 still gives AllyDelay, and 256 gives
            // AllyDelayFull.
            if (isEvade)
                log.EventType   = TimelineEventType.AllyDelayEvade;
            else
                log.EventType = (turnNum <= 255) ? TimelineEventType.AllyDelay : TimelineEventType.AllyDelayFull;
        }
        else
        {
            // Same precedence as the party 0 branch, with the Opponent event types: evade first,
            // then turnNum 255 or less for OpponentDelay and 256 or more for OpponentDelayFull.
            if (isEvade)
                log.EventType   = TimelineEventType.OpponentDelayEvade;
            else
                log.EventType = (turnNum <= 255) ? TimelineEventType.OpponentDelay : TimelineEventType.OpponentDelayFull;
        }
        // Every builder in this file stamps DateTime.UtcNow at build time, not local time, so
        // entries share one time base.
        log.Date            = DateTime.UtcNow;
        
        // Three slots are always written here. ParamNum must be set before the optional skill
        // block, because that block raises it to 4. Skipping this line would leave the count from
        // whatever the TimelineData held before.
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        // Slot 0 is the raw turn count as a decimal string, so 300 is stored as "300" even though
        // the event type already says Full.
        log.Params[0].Value = turnNum.ToString();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        // The name and ID come from two separate GetActorByIndex lookups of the same party and
        // slot pair. Both indices therefore have to address an existing actor when this runs.
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[2].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        // A null or empty skillID both skip the skill slot, which leaves ParamNum at 3.
        if (!string.IsNullOrEmpty(skillID))
        {
            // The skill record is fetched through BattleUty.GetSkillData, and slot 3 stores its ID
            // field under the SkillName parameter type.
            SkillData skill = BattleUty.GetSkillData(skillID);
            log.ParamNum = 4;
            log.Params[3].ParamType = TimelineParamType.SkillName;
            log.Params[3].Value = skill.ID;
        }
        // Passed as non-important, so when the log speed setting is None this entry is built but
        // never registered.
        RegisterLog();
    }

    /// <summary>
    /// Enemy counterpart of SetupAllyDelayLog. It uses one event family whatever the party index
    /// is, and it identifies the actor by its actor ID and its position instead of by a name and ID
    /// pair.
    /// </summary>
    private void SetupEnemyDelayLog(int partyIndex, int charaIndex, int turnNum, string skillID, bool isEvade)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        // Same precedence as the ally version: evade first, then the 255 threshold. For example,
        // turnNum 255 gives EnemyDelay and 1000 gives EnemyDelayFull.
        if (isEvade)
            log.EventType   = TimelineEventType.EnemyDelayEvade;
        else
            log.EventType = (turnNum <= 255) ? TimelineEventType.EnemyDelay : TimelineEventType.EnemyDelayFull;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = turnNum.ToString();
        log.Params[1].ParamType = TimelineParamType.EnemyName;
        // The EnemyName slot is filled from GetActorID(). Every enemy builder below follows the
        // same pattern.
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[2].ParamType = TimelineParamType.EnemyIndex;
        // The EnemyIndex slot holds charaIndex as a string, so two enemies with the same actor ID
        // still produce distinguishable entries.
        log.Params[2].Value = charaIndex.ToString();
        if (!string.IsNullOrEmpty(skillID))
        {
            // Same optional skill slot as the ally version: it raises ParamNum from 3 to 4 only
            // when skillID is non-empty.
            SkillData skill = BattleUty.GetSkillData(skillID);
            log.ParamNum = 4;
            log.Params[3].ParamType = TimelineParamType.SkillName;
            log.Params[3].Value = skill.ID;
        }
        RegisterLog();
    }

    /// <summary>
    /// Routes a signed change in status duration. A positive turnNum goes to the increase builders
    /// unchanged. A negative turnNum goes to the decrease builders as its magnitude, so -2 becomes
    /// a decrease log with turnNum 2. Zero logs nothing. statusID and statusParam pass through
    /// untouched.
    /// </summary>
    private void SetupChangeStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID = null, object statusParam = null)
    {
        if (turnNum > 0)
            SetupIncStatusDurationLog(partyIndex, charaIndex, turnNum, statusID, statusParam);
        else
        if (turnNum < 0)
            SetupDecStatusDurationLog(partyIndex, charaIndex, -turnNum, statusID, statusParam);
    }

    /// <summary>
    /// Chooses the builder by the runtime type of the actor at the given slot. Any actor that is
    /// not PlayerData, including any other IBattleActor type, takes the enemy path.
    /// </summary>
    private void SetupDecStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID = null, object statusParam = null)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyDecStatusDurationLog(partyIndex, charaIndex, turnNum, statusID, statusParam);
        else
            SetupEnemyDecStatusDurationLog(partyIndex, charaIndex, turnNum, statusID, statusParam);
    }

    /// <summary>
    /// Logs a shortened status duration. Slot 3, the status, and slot 4, its parameter, are
    /// optional and nested: statusParam is ignored whenever statusID is null. ParamNum therefore
    /// ends as 3, 4 or 5, never a value that would leave a gap.
    /// </summary>
    private void SetupAllyDecStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID, object statusParam)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyDecStatusDuration : TimelineEventType.OpponentDecStatusDuration;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        // When called through SetupChangeStatusDurationLog, turnNum is already positive, so slot 0
        // holds the size of the reduction rather than a signed delta.
        log.Params[0].Value = turnNum.ToString();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[2].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        if (statusID != null)
        {
            log.ParamNum        = 4;
            log.Params[3].ParamType = TimelineParamType.StatusName;
            // statusID and statusParam are object-typed and stored through ToString(). Whatever
            // type the caller passes, its ToString output is what ends up in the entry.
            log.Params[3].Value = statusID.ToString();
            if (statusParam != null)
            {
                log.ParamNum    = 5;
                log.Params[4].ParamType = TimelineParamType.StatusParameter;
                log.Params[4].Value = statusParam.ToString();
            }
        }
        RegisterLog();
    }

    /// <summary>
    /// Enemy form of the decrease log. It uses a single EnemyDecStatusDuration type whatever the
    /// party index is, the actor ID plus position in slots 1 and 2, and the same nested optional
    /// status slots.
    /// </summary>
    private void SetupEnemyDecStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID, object statusParam)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyDecStatusDuration;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = turnNum.ToString();
        log.Params[1].ParamType = TimelineParamType.EnemyName;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[2].ParamType = TimelineParamType.EnemyIndex;
        log.Params[2].Value = charaIndex.ToString();
        // Same nesting as the ally version: for example, statusID set and statusParam null gives
        // ParamNum 4, and both null gives 3.
        if (statusID != null)
        {
            log.ParamNum        = 4;
            log.Params[3].ParamType = TimelineParamType.StatusName;
            log.Params[3].Value = statusID.ToString();
            if (statusParam != null)
            {
                log.ParamNum    = 5;
                log.Params[4].ParamType = TimelineParamType.StatusParameter;
                log.Params[4].Value = statusParam.ToString();
            }
        }
        RegisterLog();
    }

    /// <summary>
    /// Mirror of SetupDecStatusDurationLog for positive changes. It makes the same PlayerData test
    /// to choose the ally or enemy builder.
    /// </summary>
    private void SetupIncStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID = null, object statusParam = null)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyIncStatusDurationLog(partyIndex, charaIndex, turnNum, statusID, statusParam);
        else
            SetupEnemyIncStatusDurationLog(partyIndex, charaIndex, turnNum, statusID, statusParam);
    }

    /// <summary>
    /// Same slot layout as SetupAllyDecStatusDurationLog and differs only in the Inc event types. A
    /// change to the parameter layout has to be repeated in all four status duration builders to
    /// keep readers of the entries consistent.
    /// </summary>
    private void SetupAllyIncStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID, object statusParam)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyIncStatusDuration : TimelineEventType.OpponentIncStatusDuration;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = turnNum.ToString();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[2].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        if (statusID != null)
        {
            log.ParamNum        = 4;
            log.Params[3].ParamType = TimelineParamType.StatusName;
            log.Params[3].Value = statusID.ToString();
            if (statusParam != null)
            {
                log.ParamNum    = 5;
                log.Params[4].ParamType = TimelineParamType.StatusParameter;
                log.Params[4].Value = statusParam.ToString();
            }
        }
        RegisterLog();
    }

    /// <summary>
    /// Enemy increase log, with the same slots as SetupEnemyDecStatusDurationLog and the
    /// EnemyIncStatusDuration type.
    /// </summary>
    private void SetupEnemyIncStatusDurationLog(int partyIndex, int charaIndex, int turnNum, object statusID, object statusParam)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyIncStatusDuration;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = turnNum.ToString();
        log.Params[1].ParamType = TimelineParamType.EnemyName;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[2].ParamType = TimelineParamType.EnemyIndex;
        log.Params[2].Value = charaIndex.ToString();
        if (statusID != null)
        {
            log.ParamNum        = 4;
            log.Params[3].ParamType = TimelineParamType.StatusName;
            log.Params[3].Value = statusID.ToString();
            if (statusParam != null)
            {
                log.ParamNum    = 5;
                log.Params[4].ParamType = TimelineParamType.StatusParameter;
                log.Params[4].Value = statusParam.ToString();
            }
        }
        RegisterLog();
    }

    /// <summary>
    /// Routes an experience gain by actor type. The additional flag is forwarded so the builders
    /// can choose the AddExp event variants over the plain CollectExp ones.
    /// </summary>
    private void SetupCollectExpLog(int partyIndex, int charaIndex, int experience, bool additional)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyCollectExpLog(partyIndex, charaIndex, experience, additional);
        else
            SetupEnemyCollectExpLog(partyIndex, charaIndex, experience, additional);
    }

    /// <summary>
    /// Always exactly three slots: the experience amount, the actor's name and the actor's ID. Only
    /// the event type records whether the gain was additional.
    /// </summary>
    private void SetupAllyCollectExpLog(int partyIndex, int charaIndex, int experience, bool additional)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        // Four possible types: party 0 gives AllyCollectAddExp or AllyCollectExp, and any other
        // party gives the Opponent equivalents, depending on additional.
        if (partyIndex == 0)
            log.EventType   = additional ? TimelineEventType.AllyCollectAddExp : TimelineEventType.AllyCollectExp;
        else
            log.EventType   = additional ? TimelineEventType.OpponentCollectAddExp : TimelineEventType.OpponentCollectExp;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = experience.ToString();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[2].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy version with one event family. Slot 0 holds the amount, and slots 1 and 2 hold the
    /// actor ID and position.
    /// </summary>
    private void SetupEnemyCollectExpLog(int partyIndex, int charaIndex, int experience, bool additional)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = additional ? TimelineEventType.EnemyCollectAddExp : TimelineEventType.EnemyCollectExp;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 3;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = experience.ToString();
        log.Params[1].ParamType = TimelineParamType.EnemyName;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[2].ParamType = TimelineParamType.EnemyIndex;
        log.Params[2].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes an item pickup by actor type. itemID is passed through unchanged to both builders.
    /// </summary>
    private void SetupCollectLog(int partyIndex, int charaIndex, string itemID)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyCollectLog(partyIndex, charaIndex, itemID);
        else
            SetupEnemyCollectLog(partyIndex, charaIndex, itemID);
    }

    /// <summary>
    /// Item pickups put the item first: the raw itemID in slot 0, then the standard resource name
    /// that EquipmentData derives from it, then the actor's name and ID. That makes four slots in
    /// all, one more than the other ally logs.
    /// </summary>
    private void SetupAllyCollectLog(int partyIndex, int charaIndex, string itemID)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyCollect : TimelineEventType.OpponentCollect;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 4;
        log.Params[0].ParamType = TimelineParamType.ItemName;
        log.Params[0].Value = itemID;
        log.Params[1].ParamType = TimelineParamType.ResourceName;
        // The resource name is derived here at log time from the itemID alone, so slots 0 and 1
        // always describe the same item.
        log.Params[1].Value = EquipmentData.GetStandardResourceName(itemID);
        log.Params[2].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[3].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[3].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy pickup, with the same two item slots first, then the actor ID and position in slots 2
    /// and 3.
    /// </summary>
    private void SetupEnemyCollectLog(int partyIndex, int charaIndex, string itemID)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyCollect;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 4;
        log.Params[0].ParamType = TimelineParamType.ItemName;
        log.Params[0].Value = itemID;
        log.Params[1].ParamType = TimelineParamType.ResourceName;
        log.Params[1].Value = EquipmentData.GetStandardResourceName(itemID);
        log.Params[2].ParamType = TimelineParamType.EnemyName;
        log.Params[2].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[3].ParamType = TimelineParamType.EnemyIndex;
        log.Params[3].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes a failed pickup by actor type. dropNone is forwarded so the builders choose a
    /// CollectNone type over a CollectMiss type.
    /// </summary>
    private void SetupCollectMissLog(int partyIndex, int charaIndex, bool dropNone)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyCollectMissLog(partyIndex, charaIndex, dropNone);
        else
            SetupEnemyCollectMissLog(partyIndex, charaIndex, dropNone);
    }

    /// <summary>
    /// Only two slots, the actor's name and ID. The outcome, miss or nothing dropped, is carried
    /// entirely by the event type.
    /// </summary>
    private void SetupAllyCollectMissLog(int partyIndex, int charaIndex, bool dropNone)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        if (partyIndex == 0)
            log.EventType   = dropNone ? TimelineEventType.AllyCollectNone : TimelineEventType.AllyCollectMiss;
        else
            log.EventType   = dropNone ? TimelineEventType.OpponentCollectNone : TimelineEventType.OpponentCollectMiss;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy failed pickup. dropNone picks EnemyCollectNone, otherwise EnemyCollectMiss, and the
    /// slots are the actor ID and position.
    /// </summary>
    private void SetupEnemyCollectMissLog(int partyIndex, int charaIndex, bool dropNone)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = dropNone ? TimelineEventType.EnemyCollectNone : TimelineEventType.EnemyCollectMiss;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.EnemyName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[1].ParamType = TimelineParamType.EnemyIndex;
        log.Params[1].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes an orb pickup by actor type. There is no payload beyond the actor, so both builders
    /// write two slots.
    /// </summary>
    private void SetupCollectOrbLog(int partyIndex, int charaIndex)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyCollectOrbLog(partyIndex, charaIndex);
        else
            SetupEnemyCollectOrbLog(partyIndex, charaIndex);
    }

    /// <summary>
    /// Party 0 gives AllyCollectOrb and any other party gives OpponentCollectOrb, with the matching
    /// Player or Opponent name and ID slots.
    /// </summary>
    private void SetupAllyCollectOrbLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyCollectOrb : TimelineEventType.OpponentCollectOrb;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy orb pickup: EnemyCollectOrb with the actor ID and position.
    /// </summary>
    private void SetupEnemyCollectOrbLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyCollectOrb;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.EnemyName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[1].ParamType = TimelineParamType.EnemyIndex;
        log.Params[1].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes a flee by actor type, using the same PlayerData test as the other dispatchers.
    /// </summary>
    private void SetupFleeLog(int partyIndex, int charaIndex)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyFleeLog(partyIndex, charaIndex);
        else
            SetupEnemyFleeLog(partyIndex, charaIndex);
    }

    /// <summary>
    /// Party 0 logs AllyFlee, and every other party logs OpponentFlee.
    /// </summary>
    private void SetupAllyFleeLog(int partyIndex, int charaIndex)
    {
        // Like every builder here, this does nothing at all when log_ is null, so no caller needs
        // its own null check.
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyFlee : TimelineEventType.OpponentFlee;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy flee: EnemyFlee with the actor ID and position.
    /// </summary>
    private void SetupEnemyFleeLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyFlee;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.EnemyName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[1].ParamType = TimelineParamType.EnemyIndex;
        log.Params[1].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes a failed flee by actor type.
    /// </summary>
    private void SetupFleeMissLog(int partyIndex, int charaIndex)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyFleeMissLog(partyIndex, charaIndex);
        else
            SetupEnemyFleeMissLog(partyIndex, charaIndex);
    }

    /// <summary>
    /// Party 0 gives AllyFleeMiss and any other party gives OpponentFleeMiss, with two actor slots.
    /// </summary>
    private void SetupAllyFleeMissLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyFleeMiss : TimelineEventType.OpponentFleeMiss;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy failed flee: EnemyFleeMiss with the actor ID and position.
    /// </summary>
    private void SetupEnemyFleeMissLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyFleeMiss;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.EnemyName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[1].ParamType = TimelineParamType.EnemyIndex;
        log.Params[1].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes a cut-off event by actor type.
    /// </summary>
    private void SetupCutOffLog(int partyIndex, int charaIndex)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyCutOffLog(partyIndex, charaIndex);
        else
            SetupEnemyCutOffLog(partyIndex, charaIndex);
    }

    /// <summary>
    /// Party 0 gives AllyCutOff and any other party gives OpponentCutOff. Name and ID are looked up
    /// separately through GetActorByIndex.
    /// </summary>
    private void SetupAllyCutOffLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyCutOff : TimelineEventType.OpponentCutOff;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy cut-off: EnemyCutOff with the actor ID and position.
    /// </summary>
    private void SetupEnemyCutOffLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyCutOff;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.EnemyName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[1].ParamType = TimelineParamType.EnemyIndex;
        log.Params[1].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Routes a defeat by actor type.
    /// </summary>
    private void SetupDefeatLog(int partyIndex, int charaIndex)
    {
        if (GetActorByIndex(partyIndex, charaIndex) is PlayerData)
            SetupAllyDefeatLog(partyIndex, charaIndex);
        else
            SetupEnemyDefeatLog(partyIndex, charaIndex);
    }

    /// <summary>
    /// Party 0 gives AllyDefeat and any other party gives OpponentDefeat. Like the other per-actor
    /// logs, it is non-important and subject to the log speed setting.
    /// </summary>
    private void SetupAllyDefeatLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = (partyIndex == 0) ? TimelineEventType.AllyDefeat : TimelineEventType.OpponentDefeat;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerName : TimelineParamType.OpponentName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorName();
        log.Params[1].ParamType = (partyIndex == 0) ? TimelineParamType.PlayerId : TimelineParamType.OpponentId;
        log.Params[1].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        RegisterLog();
    }

    /// <summary>
    /// Enemy defeat: EnemyDefeat with the actor ID and position.
    /// </summary>
    private void SetupEnemyDefeatLog(int partyIndex, int charaIndex)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.EnemyDefeat;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.EnemyName;
        log.Params[0].Value = GetActorByIndex(partyIndex, charaIndex).GetActorID();
        log.Params[1].ParamType = TimelineParamType.EnemyIndex;
        log.Params[1].Value = charaIndex.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Battle-end entries carry no parameters. They register as important, so they appear even when
    /// the log speed is None and are never shown in speedy mode.
    /// </summary>
    private void SetupWinBattleLog()
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.WinBattle;
        log.Date            = DateTime.UtcNow;
        
        // ParamNum 0 means no Params slot is written for this entry.
        log.ParamNum        = 0;
        RegisterLog(true);
    }

    /// <summary>
    /// Same shape as SetupWinBattleLog with the LoseBattle type.
    /// </summary>
    private void SetupLoseBattleLog()
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.LoseBattle;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 0;
        RegisterLog(true);
    }

    /// <summary>
    /// Same shape as SetupWinBattleLog with the FleeBattle type. This differs from SetupFleeLog,
    /// which records a single actor's flee as a routine entry.
    /// </summary>
    private void SetupFleeBattleLog()
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.FleeBattle;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 0;
        RegisterLog(true);
    }

    /// <summary>
    /// Turn-limit entry with no parameters. It is important, so it bypasses the speed setting like
    /// the battle-end logs.
    /// </summary>
    private void SetupExceedTurnLimitLog()
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.ExceedTurnLimit;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 0;
        RegisterLog(true);
    }

    /// <summary>
    /// Same as SetupExceedTurnLimitLog but with the AdvanceTurnToLimit type.
    /// </summary>
    private void SetupAdvanceTurnToLimitLog()
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.AdvanceTurnToLimit;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 0;
        RegisterLog(true);
    }

    /// <summary>
    /// Records an item gained with no actor attached: the item ID and its derived resource name. It
    /// is non-important, unlike the town and battle-end logs, so a speed setting of None suppresses
    /// it.
    /// </summary>
    private void SetupGetItemLog(string itemID)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.GetItem;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.ItemName;
        log.Params[0].Value = itemID;
        log.Params[1].ParamType = TimelineParamType.ResourceName;
        log.Params[1].Value = EquipmentData.GetStandardResourceName(itemID);
        RegisterLog();
    }

    /// <summary>
    /// One numeric slot with the experience amount and no actor slots. Compare SetupCollectExpLog,
    /// which ties the amount to a specific actor.
    /// </summary>
    private void SetupGetExpLog(int experience)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.GetExp;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 1;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = experience.ToString();
        RegisterLog();
    }

    /// <summary>
    /// One numeric slot with the new level as given by the caller. Nothing here checks whether it
    /// is higher than before.
    /// </summary>
    private void SetupLevelUpLog(int level)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.LevelUp;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 1;
        log.Params[0].ParamType = TimelineParamType.Num;
        log.Params[0].Value = level.ToString();
        RegisterLog();
    }

    /// <summary>
    /// Town entries store townID in a TownName slot and register as important, so they always show
    /// at normal speed whatever the log setting is.
    /// </summary>
    private void SetupReturnTownLog(string townID)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.ReturnTown;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 1;
        log.Params[0].ParamType = TimelineParamType.TownName;
        log.Params[0].Value = townID;
        RegisterLog(true);
    }

    /// <summary>
    /// Same as SetupReturnTownLog with the ArriveTown type.
    /// </summary>
    private void SetupArriveTownLog(string townID)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.ArriveTown;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 1;
        log.Params[0].ParamType = TimelineParamType.TownName;
        log.Params[0].Value = townID;
        RegisterLog(true);
    }

    /// <summary>
    /// Takes the actor object directly instead of party and slot indices, so it works for an actor
    /// that no longer has a battle slot. It always uses the Player parameter types, whatever the
    /// actor's side, and registers as important.
    /// </summary>
    private void SetupPartyLeaveLog(IBattleActor actor)
    {
        if (log_ == null) return;
        TimelineData log = log_.GetLogTimelineData();
        log.PlayerID        = GameSave.PlayerID;
        log.EventType       = TimelineEventType.PartyMemberLeave;
        log.Date            = DateTime.UtcNow;
        
        log.ParamNum        = 2;
        log.Params[0].ParamType = TimelineParamType.PlayerName;
        log.Params[0].Value = actor.GetActorName();
        log.Params[1].ParamType = TimelineParamType.PlayerId;
        log.Params[1].Value = actor.GetActorID();
        RegisterLog(true);
    }

    //========================================
    /** 行動ログ登録 */
    //========================================
    private void RegisterLog(bool important = false)
    {
        // Nothing is registered when log_ is null or IsLogSkip() returns true, whatever the
        // importance. In that case the TimelineData a builder filled is simply not submitted.
        if (log_ != null && !IsLogSkip())
        {
            // Important entries are always registered at this point, and speedy mode is switched
            // off. For example, WinBattle plays at normal speed even when the setting is Fast.
            if (important)
            {
                log_.RegisterLogTimeline();
                log_.SetLogSpeedy(false);
            }
            else
            if (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.None)
            {
                // Routine entries follow BattleUty.BattleLogSpeed. None drops them, Fast registers
                // them with speedy mode on, and any other value registers them with speedy mode
                // off.
                log_.RegisterLogTimeline();
                log_.SetLogSpeedy(BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.Fast);
            }
        }
    }

    //========================================
    /** 敵のスキル情報 → 戦闘メンバーステータスへ通知 */
    //========================================
    private void NotifyEnemySkillInfoToDisplay(IBattleActor actor)
    {
        // Only EnemyData actors have skill countdowns copied to the display, so a call with any
        // other actor does nothing.
        if (!(actor is EnemyData)) return;
        // The count is read once before the loop. The loop assumes ActionInfos does not change
        // size while it runs.
        int infoNum = actor.GetActionStatus().ActionInfos.Count;
        for (int i = 0; i < infoNum; i++)
        {
            // Keys are read by position through ElementAt, so display slot i follows the
            // enumeration order of the keys, not the key values. For example, with keys 7 and 12
            // enumerated in that order, key 7 fills slot 0 and key 12 fills slot 1.
            int skillInfoID         = actor.GetActionStatus().ActionInfos.Keys.ElementAt<int>(i);
            string skillID          = actor.GetActionStatus().ActionInfos[skillInfoID].SkillID;
            int turnNum             = actor.GetActionStatus().ActionInfos[skillInfoID].RestTurnNum;
            // Each slot gets the skill ID and the RestTurnNum countdown for that action.
            actor.GetStatusDisplay().SetSkillInfo(i, skillID, turnNum);
        }
    }

    //========================================
    /** スキル選択取り消し */
    //========================================
    private void CancelSkillSelect(IBattleActor actor)
    {
        // Cancels only a selection that exists and has not yet been carried out. An action already
        // marked ActionDone keeps its selection, and so does an actor with no selection.
        if (actor.GetActionStatus().IsActionSelect() && !actor.GetActionStatus().ActionDone)
        {
            actor.GetActionStatus().ResetActionSelect();
            // Only PlayerData actors have display slot 0 cleared after the reset. Enemy displays
            // are left as they were.
            if (actor is PlayerData)
                actor.GetStatusDisplay().ResetSkillInfo(0);
        }
    }
}

} // namespace Pelrania
