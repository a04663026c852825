using UnityEngine;
using System;
using System.Collections.Generic;
using solritor;
#if UNITY_EDITOR
using UnityEditor;
#endif

/// イベントフラグ
namespace Pelrania {
    public class EventFlag {
		private Dictionary<string, object> eventFlags_ = new Dictionary<string, object>();

		#region static method
		public static void Set(string flagKey, object flagValue)
		{
			PlayerMng.GetInstance().MyPlayer.eventFlag.SetFlag(flagKey, flagValue);
		}

		public static void Set(string flagKey)
		{
			Set(flagKey, true);
		}

		public static bool Get(string flagKey)
		{
			return PlayerMng.GetInstance().MyPlayer.eventFlag.GetFlag(flagKey);
		}

		public static T Get<T>(string flagKey)
		{
			return PlayerMng.GetInstance().MyPlayer.eventFlag.GetFlag<T>(flagKey);
		}

		public static bool GetValue(string flagKey, out object value)
		{
			return PlayerMng.GetInstance().MyPlayer.eventFlag.GetFlagValue(flagKey, out value);
		}

		public static void Delete(string flagKey)
		{
			PlayerMng.GetInstance().MyPlayer.eventFlag.DeleteFlag(flagKey);
		}

		public static void ResetAll()
		{
			PlayerMng.GetInstance().MyPlayer.eventFlag.ResetAllFlags();
		}

		public static void Clear()
		{
			PlayerMng.GetInstance().MyPlayer.eventFlag.ClearFlags();
		}

		public static bool Upload()
		{
			return PlayerMng.GetInstance().MyPlayer.eventFlag.UploadFlags();
		}
		
		public static bool Upload(string flagKey)
		{
			return PlayerMng.GetInstance().MyPlayer.eventFlag.UploadFlag(flagKey);
		}
		
		public static bool Upload(List<string> flagKeys)
		{
			return PlayerMng.GetInstance().MyPlayer.eventFlag.UploadFlag(flagKeys);
		}
		#endregion

		public void InitFlag(string flagKey, object flagValue)
		{
			if(string.IsNullOrEmpty(flagKey) || eventFlags_ == null) return;

			if (eventFlags_.ContainsKey(flagKey))
			{
				eventFlags_[flagKey] = flagValue;
			}
			else {
				eventFlags_.Add(flagKey, flagValue);
			}
		}

		public void SetFlag(string flagKey, object flagValue)
		{
			if(string.IsNullOrEmpty(flagKey) || eventFlags_ == null) return;

			if (eventFlags_.ContainsKey(flagKey))
			{
				if (!object.Equals(eventFlags_[flagKey], flagValue)) {
					AnalyticsManager.SendViewWithHeader("EventFlag." + flagKey + "=" + flagValue.ToString());
				}
				eventFlags_[flagKey] = flagValue;
			}
			else {
				AnalyticsManager.SendViewWithHeader("EventFlag." + flagKey + "=" + flagValue.ToString());
				eventFlags_.Add(flagKey, flagValue);
			}
		}

		public bool GetFlag(string flagKey)
		{
			object value;
			if(this.GetFlagValue(flagKey, out value))
			{
				return bool.Parse(value.ToString());
			}

			return false;
		}

		public T GetFlag<T>(string flagKey)
		{
			object value;
			if(this.GetFlagValue(flagKey, out value))
			{
				Type t = typeof(T);
				if(typeof(T) == typeof(int) || typeof(T) == typeof(long))
				{
					return (T)Convert.ChangeType(Convert.ChangeType(value.ToString(), typeof(double)), t);
				}
				else
				{
					return (T)Convert.ChangeType(value.ToString(), t);
				}
			}
			return default(T);
		}

		public bool GetFlagValue(string flagKey, out object value)
		{
			if (string.IsNullOrEmpty(flagKey) || eventFlags_ == null) {
				value = string.Empty;
				return false;
			}

			if (eventFlags_.ContainsKey(flagKey)) {
				value = eventFlags_[flagKey];
				return true;
			}
			else {
				value = string.Empty;
				return false;
			}
		}

		public void DeleteFlag(string flagKey)
		{
			if(string.IsNullOrEmpty(flagKey)) return;

			if (eventFlags_ != null && eventFlags_.ContainsKey(flagKey)) eventFlags_.Remove(flagKey);
		}

		public void ResetAllFlags()
		{
			if (eventFlags_ == null) return;

			List<string> keys = new List<string>(eventFlags_.Keys);
			foreach (var key in keys)
			{
				object value = eventFlags_[key];
				bool boolResult;
				double doubleResult;
				if (Boolean.TryParse(value.ToString(), out boolResult))
				{
					eventFlags_[key] = false;
				}
				else if (Double.TryParse(value.ToString(), out doubleResult))
				{
					eventFlags_[key] = 0;
				}
				else {
					eventFlags_[key] = string.Empty;
				}
			}

			//毎回リセットするフラグ
			SetFlag("TrainingPeriod", true);
			SetFlag("TrainingPeriodDrop", true);
		}

		public void ClearFlags()
		{
			eventFlags_.Clear();
		}

		public bool UploadFlags() {
			NetRequest request = NetRequestFactory.BuildUpdateEventFlagsRequest(PlayerMng.GetInstance().MyPlayer.PlayerID, eventFlags_, null);
			request.Callback += (response) => {
				PlayerDataHelper.ParseUpdateQuestStatus(response);
			};
			NetServiceLocator.GetService().SendRequest(request);
			solritor.Debug.Print("EventFlag Upload : <color=green>evnetFlags</color>");
			return true;
		}

		public bool UploadFlag(string flagKey)
		{
			if (eventFlags_.ContainsKey(flagKey))
			{
				Dictionary<string, object> postObj = new Dictionary<string, object>();
				postObj.Add(flagKey, eventFlags_[flagKey]);
				NetRequest request = NetRequestFactory.BuildUpdateEventFlagsRequest(PlayerMng.GetInstance().MyPlayer.PlayerID, postObj, null);
				request.Callback += (response) => {
					PlayerDataHelper.ParseUpdateQuestStatus(response);
				};
				NetServiceLocator.GetService().SendRequest(request);
				solritor.Debug.Print("EventFlag Upload : <color=green>" + flagKey + ":" + eventFlags_[flagKey].ToString() + "</color>");
				return true;
			}
			else {
				return false;
			}
		}

		public bool UploadFlag(List<string> flagKeys)
		{
			Dictionary<string, object> postObj = new Dictionary<string, object>();
			foreach (var key in flagKeys)
			{
				if (eventFlags_.ContainsKey(key))
				{
					postObj.Add(key, eventFlags_[key]);
					solritor.Debug.Print("EventFlag Upload : <color=green>" + key + ":" + eventFlags_[key].ToString() + "</color>");
				}
			}

			if (postObj.Count > 0)
			{
				NetRequest request = NetRequestFactory.BuildUpdateEventFlagsRequest(PlayerMng.GetInstance().MyPlayer.PlayerID, postObj, null);
				request.Callback += (response) => {
					PlayerDataHelper.ParseUpdateQuestStatus(response);
				};
				NetServiceLocator.GetService().SendRequest(request);
				return true;
			}
			else {
				return false;
			}
		}

		public Dictionary<string, object> eventFlags
		{
			get { return eventFlags_; }
			private set { eventFlags_ = value; }
		}
	}

}
