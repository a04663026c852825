/*
 * Serialized game data for a chain of quests: an optional event flag, the list of quest strings,
 * an active switch and an end time kept as a string. IsValidID accepts an ID only when it starts
 * with the questchain_ prefix, ignoring case.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
  public class QuestChainData : GameData
  {
    [SerializeField] private string _EventFlag;

    [SerializeField] private List<string> _Quests;

    [SerializeField] private bool _Active;

    [SerializeField] private string _EndTime;

    /// <summary>イベント識別子（option）</summary>
    public string EventFlag
    {
      get
      {
        return _EventFlag;
      }
      set
      {
        _EventFlag = value;
      }
    }

    /// <summary>クエストの中身</summary>
    public List<string> Quests
    {
      get
      {
        return _Quests;
      }
      set
      {
        _Quests = value;
      }
    }

    /// <summary>有効か？</summary>
    public bool Active
    {
      get
      {
        return _Active;
      }
      set
      {
        _Active = value;
      }
    }

    /// <summary>イベント終了時間、nullなら無効</summary>
    public string EndTime
    {
      get
      {
        return _EndTime;
      }
      set
      {
        _EndTime = value;
      }
    }


    public bool IsValidID()
    {
      return IsValidID(ID);
    }

    public static bool IsValidID(string id)
    {
      // Null or empty IDs are rejected before the prefix test, so StartsWith never receives null.
      // For example, QuestChain_A passes and quest_A fails.
      if (string.IsNullOrEmpty(id))
      {
        return false;
      }
      return id.StartsWith("questchain_", System.StringComparison.OrdinalIgnoreCase);
    }
  }
}
