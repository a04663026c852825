/*
 * Serialized definition of one quest: a completion condition with its quantity and condition ID, a
 * reward item and count, and an active switch. The two display methods build a text key from the
 * condition, fetch that text from TextMng and run it through a TextTagParser. SetupPresetText
 * fills the parser's numbered preset slots from the same condition. IsValidID checks for the
 * quest_ prefix, ignoring case.
 */
using UnityEngine;

namespace Pelrania
{
  public class QuestData : GameData
  {
    [SerializeField] private QuestCondition _Condition;

    [SerializeField] private int _ConditionQuantity;

    [SerializeField] private string _ConditionId;

    [SerializeField] private int _RewardQuantity;

    [SerializeField] private string _RewardItem;
    /// <summary>有効か？</summary>
    [SerializeField] private bool _Active;

    /// <summary>達成条件</summary>
    public QuestCondition Condition
    {
      get
      {
        return _Condition;
      }
      set
      {
        _Condition = value;
      }
    }

    /// <summary>達成条件の値</summary>
    public int ConditionQuantity
    {
      get
      {
        return _ConditionQuantity;
      }
      set
      {
        _ConditionQuantity = value;
      }
    }

    /// <summary>達成条件用のマスターデータ※達成条件に依存</summary>
    public string ConditionId
    {
      get
      {
        return _ConditionId;
      }
      set
      {
        _ConditionId = value;
      }
    }

    /// <summary>報酬個数</summary>
    public int RewardQuantity
    {
      get
      {
        return _RewardQuantity;
      }
      set
      {
        _RewardQuantity = value;
      }
    }

    /// <summary>報酬アイテム</summary>
    public string RewardItem
    {
      get
      {
        return _RewardItem;
      }
      set
      {
        _RewardItem = value;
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

    public bool IsValidID()
    {
      return IsValidID(ID);
    }

    public static bool IsValidID(string id)
    {
      if (string.IsNullOrEmpty(id))
      {
        return false;
      }
      return id.StartsWith("quest_", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// クエストタイトルのテキスト
    /// </summary>
    public string GetTitleDispString()
    {
      // SetupPresetText must run before ParseText so the preset slots are filled when the tags in
      // the text are replaced.
      TextTagParser textTagParser = new TextTagParser();
      SetupPresetText(textTagParser);
      string text;
      // An EventFlag quest appends the condition ID directly, as in MES_Quest_Title_ plus the ID.
      // A Synthesize quest appends the condition name, an underscore and the capitalized condition
      // ID. Any other condition appends only the condition name, so all quests with that condition
      // share one title text.
      if (_Condition == QuestCondition.EventFlag)
      {
        text = "MES_Quest_Title_" + _ConditionId;
      }
      else if (_Condition == QuestCondition.Synthesize)
      {
        text = "MES_Quest_Title_" + _Condition + "_" + _ConditionId.Capitalize();
      }
      else
      {
        text = "MES_Quest_Title_" + _Condition;
      }
      return textTagParser.ParseText(TextMng.GetTextObj(text).GetDispText(0));
    }

    /// <summary>
    /// クエスト条件のテキスト
    /// </summary>
    public string GetConditionDispString()
    {
      TextTagParser textTagParser = new TextTagParser();
      SetupPresetText(textTagParser);
      string text;
      // Uses the same key scheme as the title, with the MES_Quest_Condition_ prefix.
      if (_Condition == QuestCondition.EventFlag)
      {
        text = "MES_Quest_Condition_" + _ConditionId;
      }
      else if (_Condition == QuestCondition.Synthesize)
      {
        text = "MES_Quest_Condition_" + _Condition + "_" + _ConditionId.Capitalize();
      }
      else
      {
        text = "MES_Quest_Condition_" + _Condition;
      }
      return textTagParser.ParseText(TextMng.GetTextObj(text).GetDispText(0));
    }

    private void SetupPresetText(TextTagParser parser)
    {
      // Slot numbering differs by condition. Count-only conditions put the quantity in slot 0,
      // while KillMonster, FriendshipLevel and LimitedPartyChallenge put a name in slot 0 and the
      // quantity in slot 1. Conditions not listed here, such as EventFlag, set no slots.
      switch (_Condition)
      {
        case QuestCondition.LoginDays:
        case QuestCondition.ReachLevel:
        case QuestCondition.Synthesize:
        case QuestCondition.FollowCount:
        case QuestCondition.OfferExchangeItem:
        case QuestCondition.BuyExchangeItem:
        case QuestCondition.SpendExchangeGold:
        case QuestCondition.EarnExchangeGold:
        case QuestCondition.ParticipateArenaBattle:
        case QuestCondition.WinArenaBattle:
          parser.SetPresetText(0, _ConditionQuantity.ToString());
          break;

        case QuestCondition.KillMonster:
          // The plural enemy name is requested when the quantity is above 1; for example, 3 kills
          // asks for the plural and 1 kill for the singular.
          parser.SetPresetText(0, EnemyData.GetDispName(_ConditionId, (_ConditionQuantity > 1)));
          parser.SetPresetText(1, _ConditionQuantity.ToString());
          break;

        case QuestCondition.GetItem:
          // Only the item name is set; the quantity is not placed in any slot.
          parser.SetPresetText(0, EquipmentData.GetDispName(_ConditionId, false));
          break;

        case QuestCondition.FriendshipLevel:
          parser.SetPresetText(0, TextMng.GetTextObj("MES_FriendshipLevel_" + _ConditionId.Capitalize()).GetDispText(0));
          parser.SetPresetText(1, _ConditionQuantity.ToString());
          break;
        case QuestCondition.LimitedPartyChallenge:
          parser.SetPresetText(0, EnemyData.GetDispName(_ConditionId, false));
          parser.SetPresetText(1, _ConditionQuantity.ToString());
          break;
      }
    }
  }
}
