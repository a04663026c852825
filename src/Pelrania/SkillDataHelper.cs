/*
 * Builds the three animation names for a skill category icon from the category's enum name, so
 * each category needs matching "_on", "_off" and "_disable" entries.
 */
namespace Pelrania
{
	/// <summary>
	/// スキル：データ補助 (カテゴリアイコンのアニメ名、"common_battle/common_battle.uss" 内)
	/// </summary>
	public class SkillDataHelper
	{
		public struct SkillCategoryAnimInfo
		{
			public SkillCategory category;
			public string onAnimName;		// 選択中
			public string offAnimName;		// 通常
			public string disableAnimName;	// 使用不可
		}

		// アニメ名は "skillcategory_<カテゴリ名>_on/_off/_disable"
		public static SkillCategoryAnimInfo SearchSkillCategoryAnimInfoBySkillCategory(SkillCategory category)
		{
			SkillCategoryAnimInfo info;
			string name = "skillcategory_" + category.ToString();
			info.category = category;
			info.onAnimName = name + "_on";
			info.offAnimName = name + "_off";
			info.disableAnimName = name + "_disable";
			return info;
		}
	}
}
