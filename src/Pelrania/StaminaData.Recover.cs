using System;

namespace Pelrania
{
	public partial class StaminaData
	{
		/// <summary>
		/// 1分で1回復 (ダンジョンでは体力1 = 1分, DungeonMng.GetEndDateTime).
		/// </summary>
		private static readonly TimeSpan RECOVER_TIME = TimeSpan.FromMinutes(1.0);

		/// <summary>
		/// Stamina now: the reference value plus one per whole minute since the reference time, counted from the
		/// deferment end when that is later, up to the maximum. timeLeft is the time until full. false while no
		/// reference is set.
		/// </summary>
		public static bool GetCurrentStaminaAndTimeLeft(out int stamina, out TimeSpan timeLeft)
		{
			stamina = 0;
			timeLeft = TimeSpan.Zero;
			if (!IsValid()) {
				return false;
			}
			StaminaData data = StaminaData.instance_;
			DateTime start = data.referenceDate_;
			if (IsRecoverDefermentValid() && data.recoverDeferDate_ > start) {
				start = data.recoverDeferDate_;
			}
			if (data.referenceStamina_ >= data.maxStamina_) {
				stamina = data.referenceStamina_;
				return true;
			}
			DateTime now = DateTimeManager.GetNowDateTime().ToLocalTime();
			long recovered = (now > start) ? (now - start).Ticks / RECOVER_TIME.Ticks : 0;
			long need = data.maxStamina_ - data.referenceStamina_;
			if (recovered >= need) {
				stamina = data.maxStamina_;
				return true;
			}
			stamina = data.referenceStamina_ + (int)recovered;
			DateTime full = start + TimeSpan.FromTicks(RECOVER_TIME.Ticks * need);
			timeLeft = full - ((now > start) ? now : start);
			return true;
		}
	}
}
