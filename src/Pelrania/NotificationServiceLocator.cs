using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// ローカル通知サービス (端末の通知予約を保持する)
	/// </summary>
	public class NotificationService
	{
		public class Notification
		{
			public string   kind;
			public string   key;
			public string[] args;
			public DateTime? fireTime;	// null: 時刻はサーバー側で決まる
		}

		const string ENABLED_KEY = "notificationsEnabled";

		private List<Notification> notifications_ = new List<Notification>();
		private bool isStarted_;

		public bool   IsEnabled   { get; private set; }
		public string DeviceToken { get; private set; }

		public NotificationService()
		{
			DeviceToken = string.Empty;
		}

		public void Startup()
		{
			isStarted_ = true;
			IsEnabled = PlayerPrefs.GetInt(ENABLED_KEY, 1) != 0;
		}

		public void Enable(bool isEnable)
		{
			IsEnabled = isEnable;
			PlayerPrefs.SetInt(ENABLED_KEY, isEnable ? 1 : 0);
			if (!isEnable) {
				notifications_.Clear();
			}
		}

		public IList<Notification> GetNotifications() { return notifications_; }

		public void SynthesisComplete(string townID, SynthesisType type, string resultID, DateTime endTime)
		{
			Schedule("SynthesisComplete", townID + "_" + type, endTime, townID, type.ToString(), resultID);
		}

		public void DungeonAutoFinish(string dungeonID)
		{
			Schedule("DungeonAutoFinish", dungeonID, null, dungeonID);
		}

		public void ReachTown(string townID)
		{
			Schedule("ReachTown", townID, null, townID);
		}

		// 同じ種類・キーの予約は置き換える
		private void Schedule(string kind, string key, DateTime? fireTime, params string[] args)
		{
			if (!isStarted_ || !IsEnabled) { return; }
			notifications_.RemoveAll(n => n.kind == kind && n.key == key);
			Notification notification = new Notification();
			notification.kind = kind;
			notification.key = key;
			notification.args = args;
			notification.fireTime = fireTime;
			notifications_.Add(notification);
		}
	}

	public class NotificationServiceLocator
	{
		private static NotificationService Service = new NotificationService();

		public static NotificationService GetService() { return Service; }

		public static void Startup() { Service.Startup(); }
	}
}
