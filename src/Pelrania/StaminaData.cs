/*
 * Keeps the player's stamina, recovery pricing and experience figures in one instance that the
 * static constructor builds, read and written through static accessors. Each accessor first checks
 * for a null instance and then does nothing or returns zero, so callers get defaults instead of
 * exceptions. Incoming dates are converted to local time before they are stored. A date of zero
 * ticks marks the reference point or the deferment as unset, which IsValid and
 * IsRecoverDefermentValid test. Experience thresholds sit in a key-sorted table that
 * GetRequiredExperience scans.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class StaminaData
	{
		private int maxStamina_;

		private int referenceStamina_;

		/// <summary>
		/// Zero ticks means no reference has been set; IsValid compares against that value.
		/// </summary>
		private DateTime referenceDate_;

		/// <summary>
		/// Zero ticks means no recovery deferment; ClearRecoverDeferment restores that value.
		/// </summary>
		private DateTime recoverDeferDate_;

		private int recoveryStep_;

		private float recoveryPrice_;

		private float recoveryDiscount_;

		private int exp_;

		private int expTNL_;

		private long totalExp_;

		public static StaminaData instance_;

		/// <summary>
		/// Maps a total-experience threshold to a required-experience value. SortedList keeps the
		/// thresholds ascending, so GetRequiredExperience can stop at the first one reached.
		/// </summary>
		private SortedList<long, int> expTNLs_;

		private StaminaData()
		{
			this.maxStamina_ = 0;
			this.referenceStamina_ = 0;
			this.referenceDate_ = new DateTime(0L);
			this.recoverDeferDate_ = new DateTime(0L);
			this.recoveryStep_ = 1;
			this.recoveryPrice_ = 0f;
			this.recoveryDiscount_ = 0f;
			this.exp_ = 0;
			this.expTNL_ = 0;
			this.totalExp_ = 0L;
			this.expTNLs_ = new SortedList<long, int>();
		}

		static StaminaData()
		{
			StaminaData.instance_ = new StaminaData();
		}

		public static int GetMaxStamina()
		{
			if (StaminaData.instance_ == null)
			{
				return 0;
			}
			return StaminaData.instance_.maxStamina_;
		}

		public static void SetMaxStamina(int maxStamina)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.maxStamina_ = maxStamina;
		}

		public static void SetupReferenceStamina(int referenceStamina, DateTime referenceDate)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.referenceStamina_ = referenceStamina;
			// ToLocalTime leaves a Local value as is and treats an Unspecified value as UTC.
			StaminaData.instance_.referenceDate_ = referenceDate.ToLocalTime();
		}

		public static bool IsValid()
		{
			// False until a reference date other than zero ticks has been stored.
			return StaminaData.instance_ != null && StaminaData.instance_.referenceDate_.CompareTo(new DateTime(0L)) != 0;
		}

		public static void ClearRecoverDeferment()
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.recoverDeferDate_ = new DateTime(0L);
		}

		public static void SetupRecoverDeferment(DateTime deferDate)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.recoverDeferDate_ = deferDate.ToLocalTime();
		}

		public static bool IsRecoverDefermentValid()
		{
			return StaminaData.instance_ != null && StaminaData.instance_.recoverDeferDate_.CompareTo(new DateTime(0L)) != 0;
		}

		public static int GetCurrentStamina()
		{
			int result;
			TimeSpan timeSpan;
			// Returns 0 when GetCurrentStaminaAndTimeLeft reports failure; the time left is
			// discarded.
			if (StaminaData.GetCurrentStaminaAndTimeLeft(out result, out timeSpan))
			{
				return result;
			}
			return 0;
		}

		public static int GetRecoveryStep()
		{
			if (StaminaData.instance_ == null)
			{
				return 0;
			}
			return StaminaData.instance_.recoveryStep_;
		}

		public static void SetRecoveryStep(int recoveryStep)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.recoveryStep_ = recoveryStep;
		}

		public static float GetRecoveryPrice()
		{
			if (StaminaData.instance_ == null)
			{
				return 0f;
			}
			return StaminaData.instance_.recoveryPrice_;
		}

		public static void SetRecoveryPrice(float recoveryPrice)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.recoveryPrice_ = recoveryPrice;
		}

		public static float GetRecoveryDiscount()
		{
			if (StaminaData.instance_ == null)
			{
				return 0f;
			}
			return StaminaData.instance_.recoveryDiscount_;
		}

		public static void SetRecoveryDiscount(float recoveryDiscount)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.recoveryDiscount_ = recoveryDiscount;
		}

		public static int GetExp()
		{
			if (StaminaData.instance_ == null)
			{
				return 0;
			}
			return StaminaData.instance_.exp_;
		}

		public static void SetExp(int exp)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.exp_ = exp;
		}

		public static int GetExpToNextLevel()
		{
			if (StaminaData.instance_ == null)
			{
				return 0;
			}
			return StaminaData.instance_.expTNL_;
		}

		public static void SetExpToNextLevel(int expTNL)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.expTNL_ = expTNL;
		}

		public static long GetTotalExp()
		{
			if (StaminaData.instance_ == null)
			{
				return 0L;
			}
			return StaminaData.instance_.totalExp_;
		}

		public static void SetTotalExp(long totalExp)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			StaminaData.instance_.totalExp_ = totalExp;
		}

		public static void SetupExpToNextLevelTable(IDictionary<string, object> expTNLs)
		{
			if (StaminaData.instance_ == null)
			{
				return;
			}
			// The old table is cleared first, so a null argument leaves it empty. If parsing or
			// Add throws partway through, the entries added so far remain.
			StaminaData.instance_.expTNLs_.Clear();
			if (expTNLs != null)
			{
				foreach (KeyValuePair<string, object> current in expTNLs)
				{
					// Keys and values are parsed from their string forms. A non-numeric entry
					// throws FormatException, and a repeated key throws ArgumentException from
					// SortedList.Add.
					StaminaData.instance_.expTNLs_.Add(long.Parse(current.Key.ToString()), int.Parse(current.Value.ToString()));
				}
			}
		}

		public static int GetRequiredExperience(long totalExp)
		{
			if (StaminaData.instance_ == null)
			{
				return 0;
			}
			// Returns the value of the first threshold at or above totalExp, or the last value
			// when totalExp exceeds every key. With {100:50, 300:80}, 150 gives 80, 100 gives 50
			// and 500 gives 80. An empty table gives 0.
			int result = 0;
			foreach (KeyValuePair<long, int> current in StaminaData.instance_.expTNLs_)
			{
				result = current.Value;
				if (totalExp <= current.Key)
				{
					break;
				}
			}
			return result;
		}
	}
}
