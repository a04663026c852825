/*
 * Holds the state of one dungeon run as a single shared instance. Create builds it and runs Init,
 * and SetupBattleData turns a dungeon dictionary into a flat list of DungeonBattleData tagged with
 * floors. The floor, timing and overdue helpers all read that list through battleNum_ and
 * battleIndex_, and derive end times from the start time, minutes per floor and spent stamina. For
 * the battle league, setup also sends a snapshot request whose callback fills opponent players and
 * then sends an avatar request; two flags record these, and IsBattleLeagueLoaded combines them.
 * Destroy runs Term, which unloads the list and clears both recorders.
 */
#define DEBUG_LOG_ON

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using solritor;
using MiniJSON;

using Debug = solritor.Debug;

namespace Pelrania
{
  public class DungeonMng
  {
    /// <summary>
    /// Public, so instances can be built outside Create, but only one built by Create gets Init run
    /// and is returned by GetInstance.
    /// </summary>
    public DungeonMng() {}

    /// <summary>
    /// The one shared instance; null before Create and again after Destroy.
    /// </summary>
    private static DungeonMng instance_ = null;

    public static DungeonMng Create()
    {
      // A second Create logs an error and returns the existing instance without running Init
      // again, so its state is kept.
      if (instance_ != null) {
        Debug.Error("シングルトンオブジェクトDungeonMngを多重生成");
        return instance_;
      }

      instance_ = new DungeonMng();
      // Init creates both recorders; without it Recorder is null and SetupBattleData would throw
      // at Recorder.Clear.
      instance_.Init();
      return instance_;
    }

    public static void Destroy()
    {
      // With nothing created, Destroy returns at once, so a second call does nothing.
      if (instance_ == null) return;

      // Term unloads battle data first so that each battle's PreDestroy runs before the reference
      // is dropped.
      instance_.Term();
      instance_ = null;
    }
    
    public static DungeonMng GetInstance()
    {
      // Returns null before Create or after Destroy, with no error for that case.
      return instance_;
    }
    
    private void Init()
    {
      battleNum_      = 0;
      battleIndex_    = 0;
      turnIndex_      = 0;
      highestFloor_   = 0;
      targetFloor_    = 0;
      autoPilotFloor_ = 0;
      exitedFloor_    = 0;
      spentStamina_   = 0;
      enemyTactics_   = 0;
      // Multipliers start at 1.0 so products such as GetTotalExpMultiplier leave values unchanged
      // until they are set.
      dropRateMultiplier_ = 1.0f;
      expMultiplier_      = 1.0f;
      continueFee_    = 0;
      
      isAuto_          = false;
      isFinish_        = false;
      isWin_           = false;
      isBonusDone_     = false;
      timelineKey_     = null;
      dungeonID_       = null;
      battleDataList_  = null;
      dungeon_         = null;
      
      // The two recorders get opposite settings: Recorder skips recording and keeps partial
      // status, LocalRecorder records full status. Setup, unload and reinitialize clear both.
      Recorder = new DungeonRecorder();
      Recorder.SetSkipRecord(true);
      Recorder.SetFullStatus(false);
      LocalRecorder = new DungeonRecorder ();
      LocalRecorder.SetSkipRecord(false);
      LocalRecorder.SetFullStatus(true);
    }

    private void Term()
    {
      UnloadBattleData();
    }

    // 実アクセサ郡。
    // 自由にアクセスしないでください。改修できなくなります。

    public void SetBattleNum(int battleNum)
    {
      battleNum_ = battleNum;
    }
    
    public int GetBattleNum()
    {
      return battleNum_;
    }
    
    public void SetCurrentBattleIndex(int battleIndex)
    {
      battleIndex_ = battleIndex;
    }
    
    public int GetCurrentBattleIndex()
    {
      return battleIndex_;
    }
    
    public void SetCurrentTurnIndex(int turnIndex)
    {
      turnIndex_ = turnIndex;
    }
    
    public int GetCurrentTurnIndex()
    {
      return turnIndex_;
    }

    // 便利アクセサ郡。

    public int GetBattleIndexInFloor(int battleIndex)
    {
      // Gives the battle's zero-based position within its floor by counting earlier battles on the
      // same floor. Example: floors [1,1,2,2,2] and battleIndex 3 give floor 2, and only index 2
      // counts, so the result is 1. An out-of-range index gives floor 0, which no battle has, so
      // the result is 0.
      int targetFloor = GetBattleFloor(battleIndex);
      int battleCount = 0;
      
      if (battleDataList_ != null) {
        for (int idx = 0; idx < battleNum_; idx++) {
          // Stopping at the battle itself means only battles before it are counted.
          if (idx == battleIndex) break;
          if (battleDataList_[idx].Floor == targetFloor) battleCount++;
        }
      }

      return battleCount;
    }

    public int GetCurrentBattleIndexInFloor()
    {
      return GetBattleIndexInFloor(GetCurrentBattleIndex());
    }
    
    /// <summary>
    /// Counts battles on the given floor within the first battleNum_ entries; 0 when nothing is
    /// loaded or the floor has no battles.
    /// </summary>
    public int GetBattleNumInFloor(int floor)
    {
      int battleCount = 0;
      
      if (battleDataList_ != null) {
        for (int idx = 0; idx < battleNum_; idx++) {
          if (battleDataList_[idx].Floor == floor) battleCount++;
        }
      }

      return battleCount;
    }

    public int GetBattleNumInCurrentFloor()
    {
      return GetBattleNumInFloor(GetCurrentFloor());
    }
    
    public int GetBattleFloor(int battleIndex)
    {
      // Floors are numbered from 1 at setup, so 0 here means an invalid index or no loaded data.
      DungeonBattleData data = GetBattleData(battleIndex);
      if (data != null) return data.Floor;
      return 0;
    }

    public int GetCurrentFloor()
    {
      return GetBattleFloor(GetCurrentBattleIndex());
    }

    /// <summary>
    /// The floor count is the highest Floor among loaded battles; 0 when none are loaded.
    /// </summary>
    public int GetFloorNum()
    {
      int floorNum = 0;
      
      if (battleDataList_ != null) {
        for (int battleIndex = 0; battleIndex < battleNum_; battleIndex++) {
          int num = battleDataList_[battleIndex].Floor;
          if (num > floorNum) floorNum = num;
        }
      }

      return floorNum;
    }

    // 実アクセサ郡。
    // 自由にアクセスしないでください。改修できなくなります。

    public void SetHighestFloor(int highestFloor)
    {
      highestFloor_ = highestFloor;
    }
    
    public int GetHighestFloor()
    {
      return highestFloor_;
    }

    public void SetTargetFloor(int targetFloor)
    {
      targetFloor_ = targetFloor;
    }
    
    public int GetTargetFloor()
    {
      return targetFloor_;
    }

    public void SetAutoPilotFloor(int autoPilotFloor)
    {
      autoPilotFloor_ = autoPilotFloor;
    }
    
    public int GetAutoPilotFloor()
    {
      return autoPilotFloor_;
    }

    public void SetExitedFloor(int exitedFloor)
    {
      exitedFloor_ = exitedFloor;
    }
    
    public int GetExitedFloor()
    {
      return exitedFloor_;
    }

    public void SetSpentStamina(int spentStamina)
    {
      spentStamina_ = spentStamina;
    }
    
    public int GetSpentStamina()
    {
      return spentStamina_;
    }
    
    public void SetEnemyTactics(int enemyTactics)
    {
      enemyTactics_ = enemyTactics;
    }
    
    public int GetEnemyTactics()
    {
      return enemyTactics_;
    }
    
    public void SetDropRateMultiplier(float dropRateMultiplier)
    {
      dropRateMultiplier_ = dropRateMultiplier;
    }
    
    public float GetDropRateMultiplier()
    {
      return dropRateMultiplier_;
    }
    
    public void SetExpMultiplier(float expMultiplier)
    {
      expMultiplier_ = expMultiplier;
    }
    
    public float GetExpMultiplier()
    {
      return expMultiplier_;
    }

    public void SetContinueFee(int continueFee)
    {
      continueFee_ = continueFee;
    }
    
    public int GetContinueFee()
    {
      return continueFee_;
    }
    
    public void SetAuto(bool isAuto)
    {
      isAuto_ = isAuto;
    }
    
    public bool IsAuto()
    {
      return isAuto_;
    }
    
    public void SetFinish(bool isFinish)
    {
      isFinish_ = isFinish;
    }
    
    public bool IsFinish()
    {
      return isFinish_;
    }

    public void SetWin(bool isWin)
    {
      isWin_ = isWin;
    }
    
    public bool IsWin()
    {
      return isWin_;
    }

    public void SetBonusDone(bool isBonusDone)
    {
      isBonusDone_ = isBonusDone;
    }
    
    public bool IsBonusDone()
    {
      return isBonusDone_;
    }
    
    public void SetTimelineKey(string timelineKey)
    {
      timelineKey_ = timelineKey;
    }
    
    public string GetTimelineKey()
    {
      return timelineKey_;
    }
    
    public string GetDungeonID()
    {
      return dungeonID_;
    }

    public bool IsBattleLeague()
    {
      // League mode is decided only by the dungeon ID. Setup uses it to read floorList instead of
      // battles and to skip drops, steals and bosses.
      return GetDungeonID() == GameConst.BATTLE_LEAGUE_DUNGEON_ID;
    }

    public float GetTravelTime()
    {
      return travelTime_;
    }
    
    public float GetFloorTime()
    {
      return floorTime_;
    }

    public DateTime GetStartDateTime()
    {
      return startDateTime_;
    }

    // 挑戦時間(DTで扱いやすく)
    public DateTime GetEndDateTime(bool isWithinAutoPilot)
    {
      // Floor time counts as minutes per floor: the span is floorTime times the target floor (or
      // the auto-pilot floor) minus spent stamina, one minute per point. Example: floorTime 5,
      // target 3 and stamina 4 give 11 minutes after start. A zero or negative span returns the
      // start time.
      DateTime ret;

      DateTime start = GetStartDateTime();
      float floorTime = GetFloorTime();
      int target = isWithinAutoPilot ? GetAutoPilotFloor() : GetTargetFloor();
      // Dividing by 1.0f only turns the int into a float.
      float spentStamina = GetSpentStamina() / 1.0f;
      float difTime = floorTime * target - spentStamina;
      if (difTime > 0)
      {
        // Whole minutes fill the minutes field and the fraction becomes seconds: 11.5 gives 11
        // minutes 30 seconds, and parts of a second are dropped.
        TimeSpan time = new TimeSpan(0, (int)difTime, (int)((difTime - (int)difTime) * 60));
        ret = start.Add(time);
      } else {
        ret = start;
      }

      return ret;
    }

    public float GetUserExpMultiplier()
    {
      return userExpMultiplier_;
    }

    public float GetTotalExpMultiplier()
    {
      // Combines the multiplier set through SetExpMultiplier with the per-dungeon expMultiplier
      // read at setup.
      return GetExpMultiplier() * GetUserExpMultiplier();
    }

    public DungeonBattleData GetBattleData(int battleIndex)
    {    
      // The index must lie in 0..battleNum_-1. Otherwise the result is null, which GetBattleFloor
      // turns into 0.
      if ((battleDataList_ != null)
      && (battleIndex >= 0) && (battleIndex < battleNum_)) {
        return battleDataList_[battleIndex];
      }

      return null;
    }

    public DungeonBattleData GetCurrentBattleData()
    {
      return GetBattleData(GetCurrentBattleIndex());
    }

    public void SetupBattleDataToPartyMirror(int battleIndex)
    {
      // Replaces the battle's opponents with battle clones of the current party players, in party
      // order. An out-of-range index does nothing.
      DungeonBattleData data = GetBattleData(battleIndex);
      if (data != null) {
        // Clearing first makes repeated calls rebuild the list instead of appending duplicates.
        data.Opponents.Clear();

        int num = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
        for (int idx = 0; idx < num; idx++) {
          PlayerData player      = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(idx);
          PlayerData enemyPlayer = player.CloneForBattle();
          Debug.Assert(enemyPlayer != null);
          DungeonOpponentData opponent = new DungeonOpponentData(enemyPlayer);
          Debug.Assert(opponent != null);
          data.Opponents.Add(opponent);
        }
      }
    }

    public void SetupCurrentBattleDataToPartyMirror()
    {
      SetupBattleDataToPartyMirror(GetCurrentBattleIndex());
    }

    // 現在のバトルが、リアル時間上での最後のバトルかどうかを判定する
    // (AP情報は含まれない)
    public bool IsCurrentBattleLastBattle()
    {
      // True when this is the last loaded battle or the next battle lies above the target floor.
      // Example: target 2 with floors [1,2,2,3] makes index 2 the last, because battle 3 is on
      // floor 3.
      if (battleDataList_ == null) return false;

      int battleIndex = GetCurrentBattleIndex();
      int battleNum   = GetBattleNum();
      int targetFloor = GetTargetFloor();
      // The || short-circuits, so the next battle is looked up only when index+1 is below the
      // count.
      return (battleIndex >= battleNum - 1)
          || (GetBattleData(battleIndex + 1).Floor > targetFloor);
    }

    // 現在のバトルが、ダンジョンの最後のバトルかどうかを判定する
    public bool IsCurrentBattleDungeonLastBattle()
    {
      if (battleDataList_ == null) return false;

      int battleIndex = GetCurrentBattleIndex();
      int battleNum   = GetBattleNum();
      int targetFloor = GetTargetFloor();
      int floorNum    = GetFloorNum();
      // Both conditions must hold: the last loaded battle, and a target floor at or past the
      // highest floor. A run targeting a lower floor never counts as the dungeon's last battle.
      bool isLastFloor = (targetFloor >= floorNum);
      return (battleIndex >= battleNum - 1) && (isLastFloor == true);
    }

    // 現在のバトルにボスキャラが含まれるかどうかを判定する
    public bool IsCurrentBattleBossBattle()
    {
      if (battleDataList_ == null) return false;

      // Only the dungeon's last battle is checked, so boss flags on earlier battles are ignored;
      // one boss opponent is enough to return true.
      if (IsCurrentBattleDungeonLastBattle() == true) {
        DungeonBattleData battleData = GetCurrentBattleData();
        if (battleData != null) {
          int opponentNum = battleData.Opponents.Count;
          for (int idx = 0; idx < opponentNum; idx++) {
            DungeonOpponentData opponent = battleData.Opponents[idx];
            if (opponent.IsBoss == true) return true;
          }
        }
      }

      return false;
    }

    public IDictionary GetDungeonData()
    {
      // This is the deep copy made at setup, not the dictionary the caller passed in.
      return dungeon_;
    }
    
    public DateTime GetBattleEndDateTime(int battleIndex)
    {
      // Each early exit returns a default DateTime (year 1), meaning no end time.
      if (battleDataList_ == null) return (new DateTime());
      if (IsFinish())               return (new DateTime()); // ダンジョン終了なら完了済み
      if (battleIndex < 0 || battleIndex >= GetBattleNum()) return (new DateTime()); // 範囲外
      
      // Start is converted to UTC before adding, and IsBattleOverdue converts the result back to
      // local time before comparing.
      DateTime start  = GetStartDateTime().ToUniversalTime();
      int      floor  = GetBattleFloor(battleIndex);
      int      sub    = GetBattleIndexInFloor(battleIndex);
      int      subNum = GetBattleNumInFloor(floor);
      // Guards the division below. For a valid index the battle counts itself, so subNum is
      // already at least 1.
      if (subNum < 1) subNum = 1;
      float floorTime = GetFloorTime();
      float spentStamina = GetSpentStamina() / 1.0f;
      // A floor's minutes are split evenly among its battles: (floor-1) whole floors plus
      // (sub+1)/subNum of the current one, minus stamina. Example: floorTime 6, floor 2 and the
      // second of three battles give 6*(1+2/3) = 10 minutes before stamina.
      float difTime      = floorTime * ((floor - 1) + (float)(sub + 1) / subNum) - spentStamina;
      DateTime ret;
      if (difTime > 0)
      {
        TimeSpan time = new TimeSpan(0, (int)difTime, (int)((difTime - (int)difTime) * 60));
        ret = start.Add(time);
      } else {
        ret = start;
      }

      return ret;
    }
    
    public DateTime GetCurrentBattleEndDateTime()
    {
      return GetBattleEndDateTime(GetCurrentBattleIndex());
    }

    public bool IsBattleOverdue(int battleIndex)
    {
      // Overdue means the current time from DateTimeManager has reached the battle's scheduled
      // end; these guards return false for no data, a finished run or a bad index.
      if (battleDataList_ == null) return false;
      if (IsFinish())               return false; // 既に終了済み
      if (battleIndex < 0 || battleIndex >= GetBattleNum()) return false; // 範囲外
      
      // Both sides are converted to local time so the comparison uses the same kind of time.
      DateTime localNow  = DateTimeManager.GetNowDateTime().ToLocalTime();
      DateTime localEnd  = GetBattleEndDateTime(battleIndex).ToLocalTime();
      
      return (localNow >= localEnd);
    }
    
    public bool IsCurrentBattleOverdue()
    {
      return IsBattleOverdue(GetCurrentBattleIndex());
    }

    public bool IsBattleWithinAutoPilot(int battleIndex)
    {
      if (battleDataList_ == null) return false;
      if (IsFinish())               return false; // 既に終了済み
      if (battleIndex < 0 || battleIndex >= GetBattleNum()) return false; // 範囲外
      
      // A battle is within auto-pilot when its floor is at or below the auto-pilot floor; with the
      // initial value 0, no battle is.
      int floor = GetBattleFloor(battleIndex);
      int defeatedFloor = GetAutoPilotFloor();

      return (floor <= defeatedFloor);
    }
    
    public bool IsCurrentBattleWithinAutoPilot()
    {
      return IsBattleWithinAutoPilot(GetCurrentBattleIndex());
    }

    public void SetupBattleData(IDictionary dungeon)
    {
      // Only progress fields are reset. Highest, target and auto-pilot floors, stamina,
      // multipliers, continue fee, isAuto_ and timelineKey_ keep the values set earlier.
      battleNum_         = 0;
      battleIndex_       = 0;
      turnIndex_         = 0;
      exitedFloor_       = 0;
      enemyTactics_      = 0;
      isFinish_          = false;
      isWin_             = false;
      isBonusDone_       = false;
      
      #region Dungon情報のセット
      
      Debug.Assert(dungeon != null);
      // A MiniJSON serialize-then-deserialize round trip makes a deep copy, so later changes to
      // the caller's dictionary do not reach dungeon_.
      dungeon_ = Json.Deserialize(Json.Serialize(dungeon, false)) as IDictionary;
      Debug.Assert(dungeon_ != null);

      battleDataList_ = new List<DungeonBattleData>();
      Debug.Assert(battleDataList_ != null);
      
      // These keys are read without checks, so a missing or unparsable id, travelTime, floorTime,
      // startTime or currentFloor makes setup throw.
      dungeonID_      = dungeon["id"].ToString();
      travelTime_     = float.Parse(dungeon["travelTime"].ToString());
      floorTime_      = float.Parse(dungeon["floorTime"].ToString());
      startDateTime_  = TimelineDataHelper.GetDateTimeByNetString(dungeon["startTime"].ToString());
      userExpMultiplier_ = 1.0f;
      if (dungeon.Contains("expMultiplier") && (dungeon["expMultiplier"] != null)) {
        userExpMultiplier_ = float.Parse(dungeon["expMultiplier"].ToString());
      }
      exitedFloor_    = int.Parse(dungeon["currentFloor"].ToString()) - 1; // 現在の階数から-1して出場済み階数を得る
      // Example: currentFloor 1 gives 0 exited floors, and currentFloor 0 or less is clamped to 0.
      if (exitedFloor_ < 0) exitedFloor_ = 0;
      
      // Items stay usable when isUseItem is absent or null.
      IsUseItem = true;
      if (dungeon.Contains("isUseItem") && (dungeon["isUseItem"] != null)) {
        IsUseItem = bool.Parse(dungeon["isUseItem"].ToString());
      }
      
      // Each inner list of item IDs becomes one entry. It is copied before itemList is cleared for
      // reuse, and SetupEnemyPlayerStatus later pairs entry i with battle i.
      if (dungeon.Contains("consumableItemList") && (dungeon["consumableItemList"] != null)) {
        List<List<string>> consumableItemList = new List<List<string>>();
        List<string> itemList = new List<string>();
        IList list = dungeon["consumableItemList"] as IList;
        foreach (IList hoge in list) {
          foreach (var itemID in hoge) {
            itemList.Add(itemID as string);
          }
          consumableItemList.Add(new List<string>(itemList));
          itemList.Clear();
        }
        BattleLeagueData.BattleLeague.EnemyConsumableItemList = consumableItemList;
      }
      #endregion
      #region Battle情報のセット
      enemyPlayerList_ = new List<List<PlayerData>>();
      IList battles = null;
      // Both sources have the same shape: a list of floors, each a list of battles, each a list of
      // enemy dictionaries.
      if (IsBattleLeague() == false) {
        battles = dungeon["battles"] as IList;
      }
      else {
        battles = dungeon["floorList"] as IList;
      }

      // バトル一つ一つの情報をラップし、情報を構築する
      int floor = 1; // 何Fかの情報は、battlesのインデックスから取れる
      foreach (IList battle in battles) {
        foreach (IList battleInFloor in battle) {
          List<PlayerData> enemyPlayerInFloor = new List<PlayerData>();
          // バトルそのものを表す、バトルデータの生成
          DungeonBattleData battleData = new DungeonBattleData();
          Debug.Assert(battleData != null);
          // The battle is added before its opponents are built; the opponents list assigned below
          // is the one filled in the loop.
          battleDataList_.Add(battleData);

          // バトルに登場する敵キャラデータをラップするための情報を格納するバッファ
          List<DungeonOpponentData> opponents = new List<DungeonOpponentData>();
          Debug.Assert(opponents != null);
          
          // 構築・設定
          battleData.Floor     = floor;    // 何F
          // Every battle gets the same fixed turn limit here.
          battleData.TurnLimit = 100;
          battleData.Opponents = opponents;

          foreach (IDictionary enemy in battleInFloor)
          {
            string enemyID   = enemy["id"].ToString();
            string drop      = null; // バトルリーグでは設定値が入っていないため追加していない。
            string steal     = null; // バトルリーグでは設定値が入っていないため追加していない。
            if (dungeonID_ != GameConst.BATTLE_LEAGUE_DUNGEON_ID) {
              // Outside the league, drop and steal are required keys on each enemy.
              drop = enemy["drop"].ToString();
              steal = enemy["steal"].ToString();
            }
            DungeonOpponentData opponent = null;
            if (dungeonID_ != GameConst.BATTLE_LEAGUE_DUNGEON_ID) {
              EnemyData enemyData = new EnemyData(enemyID);
              Debug.Assert(enemyData != null);
              opponent = new DungeonOpponentData(enemyData);
            } else {
              // In the league, SetupPlayerData returns null when "snapshotKey" is missing. Such
              // an enemy is skipped and not added to the battle.
              PlayerData enemyData = SetupPlayerData(enemy, enemyID);
              if (enemyData == null) continue;
              Debug.Assert(enemyData != null);
              enemyPlayerInFloor.Add(enemyData);
              opponent = new DungeonOpponentData(enemyData);
            }
            Debug.Assert(opponent != null);
            opponents.Add(opponent);
            
          if (IsBattleLeague() == false) {
            // Drop and steal names are matched to BattleDropType ignoring case, and an unknown
            // name makes Enum.Parse throw. A boss needs the boss key present and parsing as true.
            opponent.DropType = (BattleDropType)Enum.Parse(typeof(BattleDropType), drop, true);
            opponent.StealType = (BattleDropType)Enum.Parse(typeof(BattleDropType), steal, true);
            opponent.IsBoss  = (enemy.Contains("boss") && bool.Parse(enemy["boss"].ToString()));
          }
          else {
            opponent.DropType = BattleDropType.None;
            opponent.StealType = BattleDropType.None;
            opponent.IsBoss  = false;
          }
          }
          // One entry per battle, empty outside the league, so its order matches battleDataList_.
          enemyPlayerList_.Add(enemyPlayerInFloor);
          // battleNum_ counts battles across all floors and bounds every index lookup above.
          battleNum_++;
        }

        // The floor number goes up once per outer entry, so a floor with no battles still takes a
        // number.
        floor++;
      }
      
      if (IsBattleLeague() == true) {
        // League runs target floor 1, then load opponent data through two chained requests; setup
        // returns before either response arrives.
        SetTargetFloor(1);

        // 対戦相手のスナップショット情報を、IDリストを使ってリクエストする
        var enemyPlayerIDList = new List<string>();
        var enemySnapshotKeyList = new List<string>();
        foreach (List<PlayerData> enemyPlayerInFloor in enemyPlayerList_)
        {
          foreach (PlayerData enemyPlayer in enemyPlayerInFloor)
          {
            // IDs and snapshot keys are gathered in the same order, one pair per league enemy.
            enemyPlayerIDList.Add(enemyPlayer.PlayerID);
            enemySnapshotKeyList.Add(enemyPlayer.SnapshotKey);
          }
        }
        //スナップショット
        NetRequest request = NetRequestFactory.BuildGetSnapshotsRequest(enemySnapshotKeyList, enemyPlayerIDList);
        request.Callback += delegate (IDictionary<string, object> snapshotResponse) {
          IDictionary enemySnapShots = snapshotResponse["snapshots"] as IDictionary;

          // プレイヤー毎の顔ID, スキルLv情報を取得するために、IDをキーにしたコレクションを生成
          var avatarKeyList = new List<string>();
          foreach (string playerID in enemySnapShots.Keys)
          {
            List<object> playerSnapShotList = enemySnapShots[playerID] as List<object>;
            foreach (object playerSnapShot in playerSnapShotList)
            {
              IDictionary<string, object> res = playerSnapShot as IDictionary<string, object>;
              PlayerData enemyData = null;
              // A snapshot is applied only when its key matches the key stored for that player in
              // MatchingPlayerDataDic; others are skipped.
              if (res["key"].ToString().Equals(BattleLeagueData.BattleLeague.MatchingPlayerDataDic[playerID].SnapshotKey) == false) continue;
              enemyData = BattleLeagueData.BattleLeague.MatchingPlayerDataDic[playerID];
              PlayerDataHelper.ParseToPlayer(res, enemyData);
              enemyData.SnapshotKey = res["key"].ToString();
              enemyData.SnapshotReceived = true;
              // 敵リストをdungeonBattleDataに再度セット
              // snapshotや顔情報を受け取る毎に、情報の詰め替えを行う
              foreach (DungeonBattleData dungeonBattleData in battleDataList_) 
              {
                foreach (DungeonOpponentData opponent in dungeonBattleData.Opponents)
                {
                  if (opponent.Player.PlayerID == playerID)
                  {
                    // Every opponent with this player ID, on any floor, gets a fresh battle clone
                    // of the updated data.
                    opponent.Player = enemyData.CloneForBattle();
                  }
                }
              }
            }
            // Each player ID in the response is queued for avatars, even if none of its snapshots
            // matched.
            avatarKeyList.Add(playerID);
          }

          // プレイヤー顔情報
          IsBattleLeagueSnapshotLoaded = true;
          
          // The snapshot flag is set first, but IsBattleLeagueLoaded stays false until the avatar
          // callback sets the second flag.
          NetRequest avatarRequest = NetRequestFactory.BuildGetAvatarsRequest(avatarKeyList, false);
          avatarRequest.Callback += delegate (IDictionary<string, object> avatarsResponse) {
            var avatarList = avatarsResponse["avatars"] as IDictionary;
            foreach (string playerID in avatarList.Keys)
            {
              PlayerData playerData = BattleLeagueData.BattleLeague.MatchingPlayerDataDic[playerID];
              PlayerDataHelper.ParseFace(playerData.FaceData, avatarList[playerID] as IDictionary);
              playerData.FaceDataReceived = true;
            }
            // Equipment and item stats are recalculated only after faces arrive; the avatar flag
            // is set after that.
            SetupEnemyPlayerStatus();
            IsBattleLeagueAvatarLoaded = true;
          };
          NetServiceLocator.GetService().SendRequest(avatarRequest);
        };
        NetServiceLocator.GetService().SendRequest(request);

      }
      
      // Recorders are cleared and IsDungeonLoaded is set right away, without waiting for league
      // responses.
      Recorder.Clear();
      LocalRecorder.Clear();
      IsDungeonLoaded = true;

      #endregion
    } // end SetupBattleData

    /// <summary>
    /// Looks up a player by both ID and snapshot key. If there is none, it registers a bare
    /// PlayerData holding only those two values in the timeline players, to be filled when the
    /// snapshot arrives. Either way the player is added to the league's matching data.
    /// </summary>
    public PlayerData SetupPlayerData(IDictionary enemyDic, string enemyID)
    {
      if (enemyDic.Contains("snapshotKey") == false) return null;
      if (enemyDic["snapshotKey"] == null) return null;
      
      string snapshotKey = enemyDic["snapshotKey"].ToString();
      PlayerData old = PlayerMng.GetInstance().SearchPlayerByPlayerID(enemyID, snapshotKey, false, false);

      if (old == null) {
        old = new PlayerData();
        old.PlayerID = enemyID;
        old.SnapshotKey = snapshotKey;
        PlayerMng.GetInstance().TimelinePlayers.AddPlayer(old, false);
      }
      BattleLeagueData.AddMatchingPlayerData(old);
      return old;
    }

    // バトルスナップショット取得時に～
    // スキルLV、サポートLV等を敵の持つ装備、消費アイテム情報を元に再計算する
    public void SetupEnemyPlayerStatus()
    {
      if (BattleLeagueData.BattleLeague.EnemyConsumableItemList != null && BattleLeagueData.BattleLeague.EnemyConsumableItemList.Count > 0) {
        // i goes up once per battle, so every opponent in battle i uses item list i, and battles
        // past the list's end are skipped.
        int i = 0;
        foreach (DungeonBattleData battle in battleDataList_) {
          foreach (var enemy in battle.Opponents) {
            if (BattleLeagueData.BattleLeague.EnemyConsumableItemList.Count > i && BattleLeagueData.BattleLeague.EnemyConsumableItemList[i] != null) {
              enemy.Player.SetupEquipAndConsumableStatus(BattleLeagueData.BattleLeague.EnemyConsumableItemList[i], true);
              // Each opponent's battle power goes to the league after its status is recalculated.
              BattleLeagueData.BattleLeague.AddCorrectBattlePower(enemy.Player);
            }
          }
          ++i;
        }
      }
    }

    public void UnloadBattleData()
    {
      if (battleDataList_ != null) {
        // Each battle gets PreDestroy before it is removed; null entries are just removed.
        while (battleDataList_.Count > 0) {
          if (battleDataList_[0] != null) {
            battleDataList_[0].PreDestroy();
            battleDataList_[0] = null;
          }
          
          battleDataList_.RemoveAt(0);
        }
        
        battleDataList_ = null;
      }

      if (enemyPlayerList_ != null) {
        enemyPlayerList_.Clear();
        enemyPlayerList_ = null;
      }
      
      // isAuto_ and timelineKey_ are cleared here but not by SetupBattleData.
      isAuto_         = false;
      timelineKey_    = null;
      dungeon_        = null;
      
      Recorder.Clear();
      LocalRecorder.Clear();
      // All three loaded flags drop to false, so IsBattleLeagueLoaded also reads false.
      IsDungeonLoaded = false;
      IsBattleLeagueSnapshotLoaded = false;
      IsBattleLeagueAvatarLoaded = false;
    }

    public void ReinitializeProgress()
    {
      // Restarts progress on the loaded battles, leaving the list, battleNum_ and enemy tactics
      // untouched.
      battleIndex_    = 0;
      turnIndex_      = 0;
      exitedFloor_    = 0;
      isFinish_       = false;
      isWin_          = false;
      isBonusDone_    = false;
      
      Recorder.Clear();
      LocalRecorder.Clear();
    }

    public bool IsBattleLeagueLoaded()
    {
      // True only after both league callbacks have run.
      return IsBattleLeagueSnapshotLoaded && IsBattleLeagueAvatarLoaded;
    }
    
    /// <summary>
    /// Created once in Init and reused across setups; this class only clears them.
    /// </summary>
    public DungeonRecorder Recorder {
      private set;
      get;
    }
    
    public DungeonRecorder LocalRecorder {
      private set;
      get;
    }

    public bool IsDungeonLoaded {
      private set; 
      get;
    }
    
    public bool IsBattleLeagueSnapshotLoaded {
      private set;
      get;
    }
    
    public bool IsBattleLeagueAvatarLoaded {
      private set;
      get;
    }

    /// <summary>
    /// Set only by SetupBattleData, true unless the dungeon says otherwise.
    /// </summary>
    public bool IsUseItem {
      private set;
      get;
    }
    
    /// <summary>
    /// Count of valid entries in battleDataList_, used as the bound for every lookup.
    /// </summary>
    private int         battleNum_;
    private int         battleIndex_;
    private int         turnIndex_;
    private int         highestFloor_;
    /// <summary>
    /// Floor where the real-time run ends, used by GetEndDateTime and IsCurrentBattleLastBattle.
    /// </summary>
    private int         targetFloor_;
    private int         autoPilotFloor_;
    private int         exitedFloor_;
    /// <summary>
    /// Stamina counted as minutes and subtracted from every computed end time.
    /// </summary>
    private int         spentStamina_;
    private int         enemyTactics_;
    private float       dropRateMultiplier_;
    private float       expMultiplier_;
    private int         continueFee_;

    private bool        isAuto_;
    private bool        isFinish_;
    private bool        isWin_;
    private bool        isBonusDone_;
    private string      timelineKey_;
    private string      dungeonID_;
    private float       travelTime_;
    /// <summary>
    /// Minutes per floor used by the end-time calculations.
    /// </summary>
    private float       floorTime_;
    private DateTime    startDateTime_;
    private float       userExpMultiplier_;

    private List<DungeonBattleData>         battleDataList_;
    private IDictionary                     dungeon_;
    /// <summary>
    /// League player data per battle, in the same order as battleDataList_.
    /// </summary>
    private List<List<PlayerData>>          enemyPlayerList_;
  }
}
