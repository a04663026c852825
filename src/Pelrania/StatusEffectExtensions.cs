/*
 * Sorts StatusEffect values into overlapping categories through stateless extension predicates,
 * each returning true for a fixed set of values and false for every other value. The cover checks
 * nest: the single value of IsCoverStatus lies in IsCoverAll, which lies in IsCover, and all four
 * cover effects also pass IsGood. The Per* predicates group the resist, param and essence effects.
 */
namespace Pelrania
{
	internal static class StatusEffectExtensions
	{
		/// <summary>
		/// Toxin and Rob count as good here, while ParamFixed, ParamDown and ResistDown do not.
		/// </summary>
		public static bool IsGood(this StatusEffect effect)
		{
			switch (effect)
			{
			case StatusEffect.ParamUp:
			case StatusEffect.ResistUp:
			case StatusEffect.Regen:
			case StatusEffect.Reraise:
			case StatusEffect.Essence:
			case StatusEffect.Cover:
			case StatusEffect.FireCover:
			case StatusEffect.Counter:
			case StatusEffect.Rage:
			case StatusEffect.Stealth:
			case StatusEffect.Change:
			case StatusEffect.Toxin:
			case StatusEffect.CoverAll:
			case StatusEffect.Bounce:
			case StatusEffect.Truce:
			case StatusEffect.SwapDefHP:
			case StatusEffect.Rob:
			case StatusEffect.CoverAllBadStatus:
			case StatusEffect.IceAura:
			case StatusEffect.SkillFixed:
			case StatusEffect.PhysicalProtectionUp:
			case StatusEffect.MagicProtectionUp:
				return true;
			}
			return false;
		}

		public static bool IsCover(this StatusEffect effect)
		{
			switch (effect)
			{
			case StatusEffect.Cover:
			case StatusEffect.FireCover:
			case StatusEffect.CoverAll:
			case StatusEffect.CoverAllBadStatus:
				return true;
			}
			return false;
		}

		public static bool IsCoverAll(this StatusEffect effect)
		{
			switch (effect)
			{
			case StatusEffect.CoverAll:
			case StatusEffect.CoverAllBadStatus:
				return true;
			}
			return false;
		}

		public static bool IsCoverStatus(this StatusEffect effect)
		{
			StatusEffect statusEffect = effect;
			if (statusEffect != StatusEffect.CoverAllBadStatus)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Truce also passes IsGood; ParamFixed does not.
		/// </summary>
		public static bool IsObservable(this StatusEffect effect)
		{
			switch (effect)
			{
			case StatusEffect.Truce:
			case StatusEffect.ParamFixed:
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only Note passes, the same single value that IsStubborn accepts.
		/// </summary>
		public static bool IsPseudoPermanent(this StatusEffect effect)
		{
			StatusEffect statusEffect = effect;
			if (statusEffect != StatusEffect.Note)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Matches IsPseudoPermanent exactly; each is a separate check, so changing one does not
		/// change the other.
		/// </summary>
		public static bool IsStubborn(this StatusEffect effect)
		{
			StatusEffect statusEffect = effect;
			if (statusEffect != StatusEffect.Note)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only Sentence passes.
		/// </summary>
		public static bool IsIncurable(this StatusEffect effect)
		{
			StatusEffect statusEffect = effect;
			if (statusEffect != StatusEffect.Sentence)
			{
				return false;
			}
			return true;
		}

		public static bool IsPerElement(this StatusEffect effect)
		{
			switch (effect)
			{
			case StatusEffect.ResistUp:
			case StatusEffect.ResistDown:
				return true;
			}
			return false;
		}

		/// <summary>
		/// ParamFixed is grouped with the up and down variants here, although IsGood excludes it.
		/// </summary>
		public static bool IsPerStat(this StatusEffect effect)
		{
			switch (effect)
			{
			case StatusEffect.ParamUp:
			case StatusEffect.ParamDown:
			case StatusEffect.ParamFixed:
				return true;
			}
			return false;
		}

		public static bool IsPerEssence(this StatusEffect effect)
		{
			StatusEffect statusEffect = effect;
			if (statusEffect != StatusEffect.Essence)
			{
				return false;
			}
			return true;
		}
	}
}
