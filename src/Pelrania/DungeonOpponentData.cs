/*
 * Wraps one battle opponent as either a PlayerData or an EnemyData, chosen by constructor; Init
 * sets drop and steal to None and boss to false, and DungeonMng overwrites them after
 * construction.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
  public class DungeonOpponentData
  {
    public DungeonOpponentData(PlayerData player)
    {
      Init(player, null);
    }
  
    public DungeonOpponentData(EnemyData enemy)
    {
      Init(null, enemy);
    }

    // safe destroy
    public void PreDestroy()
    {
      Term();
    }

    public PlayerData Player {
      get; set;
    }

    public EnemyData Enemy {
      get; set;
    }

    public BattleDropType DropType
    {
      get;
      set;
    }

    public BattleDropType StealType
    {
      get;
      set;
    }
   
    public bool IsBoss {
      get; set;
    }

    // 現在の相手データが、プレイヤー用データかどうかを判定
    public bool IsPlayer()
    {
      // Player and Enemy are settable, so the two checks are independent of each other.
      return (Player != null);
    }

    // 現在の相手データが、ザコキャラ用データかどうかを判定
    public bool IsEnemy()
    {
      return (Enemy != null);
    }

    private void Init(PlayerData player, EnemyData enemy)
    {
      Player = player;
      Enemy  = enemy;
      DropType = BattleDropType.None;
      StealType = BattleDropType.None;
      IsBoss = false;
    }

    private void Term()
    {
    }
  }
}
