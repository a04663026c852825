/*
 * Keeps the one battle manager: the turn counter, the current phase, and separate ally and enemy
 * actor lists for the current battle. Create builds the instance and fills those lists from the
 * party and from the dungeon's current battle data, so the dungeon and player managers must
 * already hold that data. Destroy releases the lists and clears the instance. In between, the
 * getters expose actors by index. Turn and phase are only stored here and are never advanced by
 * this class.
 */
namespace Pelrania
{
    /// <summary>
    /// バトル管理クラス
    /// </summary>
    public class BattleMng
    {
        /// <summary>
        /// Num counts the phases and is not a phase itself; SetPhase stores any value without
        /// checking it.
        /// </summary>
        public enum Phase
        {
            Start = 0,  // ターン開始
            Select,     // 入力待ち状態
            Action,     // 行動中
            End,        // ターン終了

            Num,        // 行動段階の総数
        }

        /// <summary>
        /// Shared by Create, Destroy and GetInstance; it is null before Create and after Destroy.
        /// </summary>
        private static BattleMng    instance_;              // バトル
        private int                 turn_;                  // ターン
        private Phase               phase_;                 // フェーズ
        private System.Collections.Generic.List<IBattleActor> allyPartyActors_;     // 味方のキャラクター
        private System.Collections.Generic.List<IBattleActor> enemyPartyActors_;    // 敵のキャラクター
        /// <summary>
        /// Set once in Init from party size plus opponent count, and not updated afterwards.
        /// </summary>
        private int                 characterNum_;          // キャラクターの数

        public BattleMng()
        {
        }

        /// <summary>
        /// バトル管理の作成
        /// </summary>
        public static BattleMng Create()
        {
            // A second Create logs an error and returns the existing instance without running Init
            // again, so its actors still describe the earlier battle.
            if (instance_ != null)
            {
                solritor.Debug.Error("シングルトンオブジェクトBattleMngを多重生成");
                return instance_;
            }

            instance_ = new BattleMng();
            instance_.Init();
            return instance_;
        }

        /// <summary>
        /// バトル管理の破棄
        /// </summary>
        public static void Destroy()
        {
            // With no instance this returns at once, so calling Destroy twice is harmless.
            if (instance_ == null)
            {
                return;
            }

            // Term runs before the instance is cleared; any reference still held to the old object
            // keeps null actor lists.
            instance_.Term();
            instance_ = null;
        }

        /// <summary>
        /// バトル管理の取得
        /// </summary>
        public static BattleMng GetInstance()
        {
            return instance_;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init()
        {
            turn_       = 0;
            phase_      = Phase.Start;

            // 現在のバトルIDから現在のバトルデータを参照
            int currentBattleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
            // Must be non-null, because GetOpponentNum and Opponents are read from it immediately
            // after.
            DungeonBattleData currentBattleData = DungeonMng.GetInstance().GetCurrentBattleData();
            solritor.Debug.Assert(currentBattleData != null);

            // キャラクター数
            int partyNum    = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();    // パーティー人数
            int enemyNum    = currentBattleData.GetOpponentNum();                     // 敵の人数
            // Example: 3 party members and 2 opponents give 5, with loop indexes 0–2 filling
            // allies and 3–4 filling enemies.
            characterNum_   = partyNum + enemyNum;                                   // 総合人数
            allyPartyActors_= new System.Collections.Generic.List<IBattleActor>(partyNum);   // プレイヤー側
            enemyPartyActors_ = new System.Collections.Generic.List<IBattleActor>(enemyNum);    // 敵側

            // 出現するキャラクター検索
            for (int i = 0; i < characterNum_; i++)
            {
                // プレイヤー情報取得
                if (i < partyNum)
                {
                    PlayerData playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
                    allyPartyActors_.Add(playerData);
                    // Allies get a random starting action charge only in a battle league whose
                    // regulation asks for Random. Otherwise their charge is left as it is.
                    if (DungeonMng.GetInstance().IsBattleLeague() &&
                        BattleUty.GetBattleLeagueRegulation().initialCharge_ == BattleUty.ActionInitialCharge.Random)
                    {
                        // 行動バーをランダム値に設定
                        allyPartyActors_[allyPartyActors_.Count - 1].GetActionStatus().SetActionChargeByRandomForBattleLeagueAll(
                            true,
                            currentBattleIndex
                            );
                    }
                }
                // 敵情報取得
                else
                {
                    // Maps the combined loop index back to the opponent array; with partyNum 3, i
                    // = 4 gives opponent 1.
                    int enemyIndex = i - partyNum;
                    // An opponent can be player data or enemy data. Only enemy opponents get drop,
                    // steal and boss settings copied from the battle data.
                    if (currentBattleData.Opponents[enemyIndex].IsPlayer())
                    {
                        enemyPartyActors_.Add(currentBattleData.Opponents[enemyIndex].Player);
                    }
                    else
                    {
                        enemyPartyActors_.Add(currentBattleData.Opponents[enemyIndex].Enemy);
                        // Written through the last list element, which is the actor added on the
                        // line above.
                        enemyPartyActors_[enemyPartyActors_.Count - 1].DropType     = currentBattleData.Opponents[enemyIndex].DropType;
                        enemyPartyActors_[enemyPartyActors_.Count - 1].StealType    = currentBattleData.Opponents[enemyIndex].StealType;
                        enemyPartyActors_[enemyPartyActors_.Count - 1].Boss         = currentBattleData.Opponents[enemyIndex].IsBoss;
                    }
                    // Outside the league every enemy gets a random charge. Inside it, enemies are
                    // randomized only under the Random regulation, passing false where allies pass
                    // true.
                    if (DungeonMng.GetInstance().IsBattleLeague())
                    {
                        if (BattleUty.GetBattleLeagueRegulation().initialCharge_ == BattleUty.ActionInitialCharge.Random)
                        {
                            // 行動バーをランダム値に設定
                            enemyPartyActors_[enemyPartyActors_.Count - 1].GetActionStatus().SetActionChargeByRandomForBattleLeagueAll(
                                false,
                                currentBattleIndex
                                );
                        }
                    }
                    else
                    {
                        // 行動バーをランダム値に設定
                        enemyPartyActors_[enemyPartyActors_.Count - 1].GetActionStatus().SetActionChargeByRandomAll();
                    }
                }
            }
        }

        /// <summary>
        /// 終了
        /// </summary>
        private void Term()
        {
            // Only the lists are released; turn, phase and character count keep their last values.
            allyPartyActors_    = null;
            enemyPartyActors_   = null;
        }

        /// <summary>
        /// ターンを設定
        /// </summary>
        public void SetTurn(int turn)
        {
            turn_ = turn;
        }

        /// <summary>
        /// ターンを取得
        /// </summary>
        public int GetTurn()
        {
            return turn_;
        }

        /// <summary>
        /// フェーズを設置
        /// </summary>
        public void SetPhase(Phase phase)
        {
            phase_ = phase;
        }

        /// <summary>
        /// フェーズを取得
        /// </summary>
        public Phase GetPhase()
        {
            return phase_;
        }

        /// <summary>
        /// キャラクターの数を取得
        /// </summary>
        public int GetCharacterNum()
        {
            return characterNum_;
        }

        /// <summary>
        /// 味方キャラクターの数を取得
        /// </summary>
        public int GetAllyPartyCharacterNum()
        {
            return allyPartyActors_.Count;
        }

        /// <summary>
        /// 指定した味方キャラクターを取得
        /// </summary>
        public IBattleActor GetAllyPartyActor(int index)
        {
            // An index at or past the count yields null instead of an exception.
            if (index < allyPartyActors_.Count)
            {
                return allyPartyActors_[index];
            }
            return null;
        }

        /// <summary>
        /// 敵キャラクターの数を取得
        /// </summary>
        public int GetEnemyPartyCharacterNum()
        {
            return enemyPartyActors_.Count;
        }

        /// <summary>
        /// 指定した敵キャラクターを取得
        /// </summary>
        public IBattleActor GetEnemyPartyActor(int index)
        {
            if (index < enemyPartyActors_.Count)
            {
                return enemyPartyActors_[index];
            }
            return null;
        }
    }
}
