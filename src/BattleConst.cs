/*
 * Holds fixed battle tuning values as public constants, mostly as paired maximum and minimum
 * bounds on ratios and rates.
 */
using UnityEngine;

public class BattleConst {

	// 攻撃力 上下 補正値
	//	最大 攻撃力 +-
	public const float ATTACK_ACCURACY_MAX = 1.0f;
	//	最小 攻撃力 +- .3f			
	public const float ATTACK_ACCURACY_MIN = 0.3f;
	// 素早さ依存 下限上限
	public const float AGILITY_RATIO_FOR_ATTACK_ACCURACY_MAX = 1.0f;
	public const float AGILITY_RATIO_FOR_ATTACK_ACCURACY_MIN = 0.3f;

	// 属性率
	public const float SUPERIOR_ESSENCE_DAMAGE_MAGNIFY_RATIO	= 1.25f;
	/// <summary>
	/// Superior and inferior ratios sit 0.25 above and below 1.0, while the weakpoint and
	/// resistance values below are signed, one positive and one negative.
	/// </summary>
	public const float INFERIOR_ESSENCE_DAMAGE_MAGNIFY_RATIO	= 0.75f; 
	//弱点率
	public const float WEAKPOINT_DAMAGE_MAGNIFY_RATIO = 0.5f;
	//耐性率
	public const float RESISTANCE_DAMAGE_MAGNIFY_RATIO = -0.25f;

	//	状態成功率
	public const float STATUS_SUCCESS_RATE_MAX = 1.00f;
	public const float STATUS_SUCCESS_RATE_MIN = 0.00f;
	// 	獲得成功率
	public const float COLLECT_SUCCESS_RATE_MAX = 1.00f;
	/// <summary>
	/// Unlike the status range of 0 to 1, the collection range starts at 0.80.
	/// </summary>
	public const float COLLECT_SUCCESS_RATE_MIN = 0.80f;
	//  盗む判定
	public const float MUG_SUCCESS_RATE_MAX = 0.25f;
	public const float MUG_SUCCESS_RATE_MIN = 0.001f;
	public const float MUG_SUCCESS_RATE_BY_AGILITY_MAX = 0.4f;
	/// <summary>
	/// This agility range is symmetric around zero, spanning negative values as well as positive
	/// ones.
	/// </summary>
	public const float MUG_SUCCESS_RATE_BY_AGILITY_MIN = -0.4f;
	public const float MUG_SUCCESS_RATE_CO_BY_DROP_RATE = 0.25f;
	public const float MUG_SUCCESS_RATE_CO_BY_AGILITY = 0.004f;

	
	public const float MUG_PLAYER_DROP_RATE  = 0.1f;


	// 逃げる判定係数
	public const float ESCAPE_SUCCESS_RATE_MAX = 0.8f;
	public const float ESCAPE_SUCCESS_RATE_MIN = 0.2f;

	//コンフューズのターンでの行動判定値
	public const float IN_CONFUSION_ACTION_RATE = 0.7f;

}
