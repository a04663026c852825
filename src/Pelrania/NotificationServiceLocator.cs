/*
 * Provides a process-wide notification service that only records an on/off switch and an empty
 * device token; its scheduling methods do nothing. NotificationServiceLocator holds the single
 * static instance, created together with the class, and hands it out to callers.
 */
using System;

namespace Pelrania
{
	/// <summary>
	/// ローカル通知サービス (端末の通知の代わり: オン・オフだけを保持する)
	/// </summary>
	public class NotificationService
	{
		public bool   IsEnabled   { get; private set; }
		public string DeviceToken { get; private set; }

		public NotificationService()
		{
			IsEnabled = true;
			DeviceToken = string.Empty;
		}

		public void Startup() {}

		public void Enable(bool isEnable) { IsEnabled = isEnable; }

		// 端末の通知予約は行わない
		public void SynthesisComplete(string townID, SynthesisType type, string resultID, DateTime endTime) {}
		public void DungeonAutoFinish(string dungeonID) {}
		public void ReachTown(string townID) {}
	}

	public class NotificationServiceLocator
	{
		private static NotificationService Service = new NotificationService();

		public static NotificationService GetService() { return Service; }

		public static void Startup() { Service.Startup(); }
	}
}
