/*
 * A battle actor for timeline entries. At construction it creates an empty battle status and a
 * TimelineStatusDisplay bound to itself. Each getter returns those same instances on every call.
 */
using Collections = System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/*
	 *	TimelineActor
	 */
	public class TimelineActor : BattleActor
	{
		/*
		 *	function
		 */
		public TimelineActor()
			: base()
		{
			Init();
		}

		private void Init()
		{
			InitStatus();
		}

		private void Term()
		{
		}

		public override CharacterBattleStatus GetBattleStatus()
		{
			return battleStatus_;
		}

		public override CharacterStatusDisplay GetStatusDisplay()
		{
			return statusDisplay_;
		}

		private void InitStatus()
		{
			battleStatus_ = new CharacterBattleStatus(new Collections.Dictionary<SkillElement, int>(), Essence.None, false, null);
			statusDisplay_ = new TimelineStatusDisplay(this);
		}

		/*
		 *	class member
		 */
		private CharacterBattleStatus battleStatus_;
		private CharacterStatusDisplay statusDisplay_;
	}
}
