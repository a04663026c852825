/*
 * Defines a battle actor whose status is set up once at construction: an empty element table,
 * Essence.None, and a display object bound to this actor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class BonusActor : BattleActor
	{
		private CharacterBattleStatus	battleStatus_;
		private CharacterStatusDisplay statusDisplay_;


		public BonusActor() : base()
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
			// Created once from the constructor; both getters return these same objects on every
			// call.
			battleStatus_ = new CharacterBattleStatus(new Dictionary<SkillElement, int>(),
														Essence.None, false, null);
			statusDisplay_ = new BonusStatusDisplay(this);
		}
	}
}
