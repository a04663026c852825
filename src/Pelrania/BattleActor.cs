/*
 * Computes a battle actor's effective stats and HP limits from data that derived classes supply
 * through the virtual accessors. The accessors here return null, and each calculation falls back
 * to a neutral result when they do. GetTotalParameterValue combines raw stats from GetBattlePower
 * with status effects from GetBattleStatus. Every stat lookup first goes through
 * GetReferenceParameter, so a Change status swaps Attack and Defense.
 */
using UnityEngine;

namespace Pelrania {
public class BattleActor : IBattleActor {
	public BattleActor () {
	
	}

	/// <summary>
	/// Each accessor returns null here, and every calculation below checks for null before using
	/// what the accessors return.
	/// </summary>
	public virtual CharacterActionStatus GetActionStatus () {
		// virtual関数なので、
		// 派生したクラスで処理します。
		return null;
	}

	public virtual CharacterBattleStatus GetBattleStatus () {
		// virtual関数なので、
		// 派生したクラスで処理します。
		return null;
	}

	public virtual BattleDamage GetBattleDamage () {
		// virtual関数なので、
		// 派生したクラスで処理します。
		return null;
	}

	public virtual BattlePower GetBattlePower () {
		// virtual関数なので、
		// 派生したクラスで処理します。
		return null;
	}

	public virtual CharacterStatusDisplay GetStatusDisplay () {
		// virtual関数なので、
		// 派生したクラスで処理します。
		return null;
	}

	/// <summary>
	/// Percent effects multiply together. For example, a 30% ParamDown gives 0.7, and a following
	/// 20% ParamUp gives 0.7 × 1.2 = 0.84. A down of 100% or more sets the ratio to 0, and the
	/// later multiplication keeps it at 0.
	/// </summary>
	public virtual float GetStatusParameterMagnifyRatio (Parameter parameter) {
		Parameter reference_param = GetReferenceParameter(parameter);

        float magnify_ratio = 1f;
		CharacterBattleStatus battle_status = GetBattleStatus();
        if (battle_status != null) {
            // ステータス（DOWN）
            int down_percent = battle_status.GetCombinedPercent<Parameter>(StatusEffect.ParamDown, reference_param);
            if (down_percent > 0) {
                if (down_percent >= 100) {
                    magnify_ratio = 0;
                }
                else {
                    magnify_ratio *= (100-down_percent) / 100f;
                }
            }

            // ステータス（＋）
            int up_percent = battle_status.GetCombinedPercent<Parameter>(StatusEffect.ParamUp, reference_param);
            if (up_percent > 0) {
                if (up_percent <= -100) {
                    magnify_ratio = 0;
                }
                else {
                    magnify_ratio *= (100+up_percent) / 100f;
                }
            }
        }
		return magnify_ratio;
	}

	/// <summary>
	/// Flat adjustment: ParamDown values are subtracted and ParamUp values are added. For example,
	/// down 5 and up 12 give +7.
	/// </summary>
	public virtual int GetStatusParameterBonus (Parameter parameter)
	{
		Parameter reference_param = GetReferenceParameter(parameter);
        int bonus_val = 0;
        CharacterBattleStatus battle_status = GetBattleStatus();
        if (battle_status != null) {
            // ステータス（DOWN,UP）
            int down_val = battle_status.GetCombinedValue<Parameter>(StatusEffect.ParamDown, reference_param);
            bonus_val -= down_val;
            int up_val = battle_status.GetCombinedValue<Parameter>(StatusEffect.ParamUp, reference_param);
            bonus_val += up_val;
        }
		return bonus_val;
	}

	/// <summary>
	/// This returns 0 when there is no battle status, so callers check HasStatus for ParamFixed
	/// before using the value.
	/// </summary>
	public virtual int GetStatusParameterFixedValue (Parameter parameter)
	{
		Parameter reference_param = GetReferenceParameter(parameter);
		int val = 0;
		CharacterBattleStatus battle_status = GetBattleStatus();
		if (battle_status != null) {
			// ステータス（固定）
			val = battle_status.GetLastValue<Parameter>(StatusEffect.ParamFixed, reference_param);;
		}
		return val;
	}

	/// <summary>
	/// isMagic chooses the magic or physical pair of effects. ProtectionUp lowers the ratio of
	/// damage taken and ProtectionDown raises it. For example, up 50 and down 20 give 0.5 × 1.2 =
	/// 0.6.
	/// </summary>
	public virtual float GetStatusDamageTakenMagnifyRatio (bool isMagic)
	{
		float magnify_ratio = 1f;
		CharacterBattleStatus battle_status = GetBattleStatus();
		if (battle_status != null) {
			// 一時打撃耐性UP/DOWN
			int down_percent = battle_status.GetCombinedPercent((isMagic) ? StatusEffect.MagicProtectionUp : StatusEffect.PhysicalProtectionUp);
            if (down_percent > 0) {
                if (down_percent >= 100) {
                    magnify_ratio = 0;
                }
                else {
                    magnify_ratio *= (100-down_percent) / 100f;
                }
            }
			int up_percent = battle_status.GetCombinedPercent((isMagic) ? StatusEffect.MagicProtectionDown : StatusEffect.PhysicalProtectionDown);
            if (up_percent > 0) {
                if (up_percent <= -100) {
                    magnify_ratio = 0;
                }
                else {
                    magnify_ratio *= (100+up_percent) / 100f;
                }
            }
		}
		return magnify_ratio;
	}

	/// <summary>
	/// Speed reads Agility. Any other parameter, or a missing BattlePower, yields 0.
	/// </summary>
	public virtual int GetParameterValue (Parameter parameter)
	{
		Parameter reference_param = GetReferenceParameter(parameter);
		int val = 0;
		BattlePower bp = GetBattlePower();
		if (bp != null) {
			switch (reference_param) {
			case Parameter.Hp:
				val = bp.MaxHp;
				break;
			case Parameter.Attack:
				val = bp.Attack;
				break;
			case Parameter.Defense:
				val = bp.Defense;
				break;
			case Parameter.Magic:
				val = bp.Magic;
				break;
			case Parameter.Speed:
				val = bp.Agility;
				break;
			}
		}
		return val;
	}

	/// <summary>
	/// The order matters: (raw + bonus) × ratio, then a ParamFixed override, then a clamp at 0. For
	/// example, Attack 100 with bonus 10 and ratio 0.84 gives 92.4, which becomes 92. The original
	/// parameter is passed to the helpers because each helper remaps it itself; passing
	/// reference_param would swap Attack and Defense twice.
	/// </summary>
	public virtual int GetTotalParameterValue (Parameter parameter) {
		Parameter reference_param = GetReferenceParameter(parameter);
		int total_val = GetParameterValue(parameter);
		if (reference_param == Parameter.Hp) {
			// For a PlayerData, max HP is rebuilt from base, friendship and equipment power. For
			// an EnemyData it is copied from the current power. Any other actor keeps a fresh
			// BattlePower's MaxHp.
			BattlePower bp = new BattlePower();
			if (this is PlayerData) {
				PlayerData player_data = this as PlayerData;
				bp.CopyFrom(player_data.GetBaseBattlePower());
				bp.Add(player_data.GetFriendshipBattlePower());
				bp.Add(player_data.GetEquipBattlePower());
			} else if (this is EnemyData) {
				bp.CopyFrom(GetBattlePower());
			}
			total_val = bp.MaxHp;
		}
		float magnify_ratio = GetStatusParameterMagnifyRatio(parameter);
		int bonus_val = GetStatusParameterBonus(parameter);
		// The cast truncates toward zero.
		total_val = (int)((total_val + bonus_val)* magnify_ratio);
		if (GetBattleStatus() != null && GetBattleStatus().HasStatus<Parameter>(StatusEffect.ParamFixed, reference_param)) {
			total_val = GetStatusParameterFixedValue(parameter);
		}
		if (total_val < 0) {
			total_val = 0;
		}

		return total_val;
	}

	/// <summary>
	/// Under a Change status, Attack and Defense read each other's values and effects. Other
	/// parameters pass through unchanged.
	/// </summary>
	private Parameter GetReferenceParameter(Parameter parameter) {
		CharacterBattleStatus battle_status = GetBattleStatus();
		if (battle_status != null && battle_status.HasStatus(StatusEffect.Change)) {
			if (parameter == Parameter.Attack) {
				parameter = Parameter.Defense;
			} else if (parameter == Parameter.Defense) {
				parameter = Parameter.Attack;
			}
		}

		return parameter;
	}

	public virtual int GetTotalMaxHp () {
		return GetTotalParameterValue(Parameter.Hp);
	}

	/// <summary>
	/// Returns 0 when there is no BattlePower.
	/// </summary>
	public virtual int GetHp () {
		BattlePower bp = GetBattlePower();
		if (bp != null) {
			return bp.Hp;
		}
		return 0;
	}

	/// <summary>
	/// HP above the total max HP is always cut down to it. A negative HP is set to 0 only when
	/// fixNegative is true.
	/// </summary>
	public virtual void FixHp (bool fixNegative = false) {
		BattlePower bp = GetBattlePower();
		if (bp != null) {
			// 負数の確認
			if (fixNegative && (bp.Hp < 0)) {
				bp.Hp = 0;
			}
			// 上限の確認
			int max_val = GetTotalParameterValue(Parameter.Hp);
			if (bp.Hp > max_val) {
				bp.Hp = max_val;
			}
		}
	}

	#region IBattleActor implementation

	/// <summary>
	/// These defaults return empty strings, None or false, and their setters discard the value. A
	/// derived class must override both accessors to store anything.
	/// </summary>
	public virtual string GetActorName () {
		return string.Empty;
	}

	public virtual string GetActorID () {
		return string.Empty;
	}

	public virtual string GetDropID(bool overkill, bool rare) {
		return string.Empty;
	}

    public virtual BattleDropType DropType {
        set {}
        get {return BattleDropType.None;}
    }

    public virtual BattleDropType StealType {
        set {}
        get {return BattleDropType.None;}
    }

	public virtual bool Boss {
		set {}
		get {return false;}
	}

	public virtual bool CanDrop {
		set {}
		get {return false;}
	}

	public virtual bool Collected {
		set {}
		get {return false;}
	}

	public virtual bool Overkill {
		set {}
		get {return false;}
	}

	public virtual bool Finished {
		set {}
		get {return false;}
	}

	#endregion
}
}
