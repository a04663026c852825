/*
 * Classifies SkillTarget values with stateless extension predicates, each a switch that returns
 * true for a fixed set of values and false for any other value. The sets overlap, so one target
 * can pass several checks at once: AllAlliesEnemies passes IsForAll, IsForAlly, IsForEnemy and
 * IsForWhole. Callers can combine the predicates in any order.
 */
namespace Pelrania
{
	internal static class SkillTargetExtensions
	{
		/// <summary>
		/// True for the group targets on either side, including the light, dark, dead and same-job
		/// groups; Self, OneAlly, OneEnemy and the fled or one-dead targets return false.
		/// </summary>
		public static bool IsForAll(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.AllEnemies:
			case SkillTarget.LightEnemies:
			case SkillTarget.DarkEnemies:
			case SkillTarget.AllDeadEnemies:
			case SkillTarget.AllAllies:
			case SkillTarget.LightAllies:
			case SkillTarget.DarkAllies:
			case SkillTarget.AllDeadAllies:
			case SkillTarget.AllAlliesEnemies:
			case SkillTarget.AllDeadAlliesEnemies:
			case SkillTarget.SameJobAllies:
			case SkillTarget.SameJobEnemies:
				return true;
			}
			return false;
		}

		/// <summary>
		/// Self and FledAlly count as ally targets here. The two mixed targets, AllAlliesEnemies
		/// and AllDeadAlliesEnemies, return true both here and in IsForEnemy.
		/// </summary>
		public static bool IsForAlly(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.Self:
			case SkillTarget.OneAlly:
			case SkillTarget.AllAllies:
			case SkillTarget.LightAllies:
			case SkillTarget.DarkAllies:
			case SkillTarget.OneDeadAlly:
			case SkillTarget.AllDeadAllies:
			case SkillTarget.AllAlliesEnemies:
			case SkillTarget.AllDeadAlliesEnemies:
			case SkillTarget.FledAlly:
			case SkillTarget.SameJobAllies:
				return true;
			}
			return false;
		}

		public static bool IsForEnemy(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.OneEnemy:
			case SkillTarget.AllEnemies:
			case SkillTarget.LightEnemies:
			case SkillTarget.DarkEnemies:
			case SkillTarget.FledEnemy:
			case SkillTarget.OneDeadEnemy:
			case SkillTarget.AllDeadEnemies:
			case SkillTarget.AllAlliesEnemies:
			case SkillTarget.AllDeadAlliesEnemies:
			case SkillTarget.SameJobEnemies:
				return true;
			}
			return false;
		}

		/// <summary>
		/// True only for the two targets that cover both sides at once.
		/// </summary>
		public static bool IsForWhole(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.AllAlliesEnemies:
			case SkillTarget.AllDeadAlliesEnemies:
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fled targets are not counted as dead; only the three dead-ally and dead-enemy groups and
		/// the two one-dead targets pass.
		/// </summary>
		public static bool IsForDead(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.OneDeadEnemy:
			case SkillTarget.AllDeadEnemies:
			case SkillTarget.OneDeadAlly:
			case SkillTarget.AllDeadAllies:
			case SkillTarget.AllDeadAlliesEnemies:
				return true;
			}
			return false;
		}

		public static bool IsForLight(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.LightEnemies:
			case SkillTarget.LightAllies:
				return true;
			}
			return false;
		}

		public static bool IsForDark(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.DarkEnemies:
			case SkillTarget.DarkAllies:
				return true;
			}
			return false;
		}

		public static bool IsForSameJob(this SkillTarget target)
		{
			switch (target)
			{
			case SkillTarget.SameJobAllies:
			case SkillTarget.SameJobEnemies:
				return true;
			}
			return false;
		}
	}
}
