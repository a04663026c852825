using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 呼び出しパラメータ (スキルマニュアル型)
	/// </summary>
	public class DialogSkillManualParam
	{
		public string skillID = null;						// スキルID
		/// <summary>
		/// Remaining turns; stays 0 unless the caller sets it.
		/// </summary>
		public int restTurnNum = 0;							// 残りターン
		/// <summary>
		/// Marks a skill that cannot be gained automatically.
		/// </summary>
		public bool isUndecidable = false;					// 自動取得不能な属性である

		/// <summary>
		/// コンストラクタ (デフォルトおよび指定値)
		/// </summary>
		public DialogSkillManualParam()
		{
		}
	}
}
