/*
 * Android identifiers: the primary one is derived from a fixed string through EncryptStr, and the
 * secondary one is the device's android_id. Both get the "android_" header when requested with a
 * header.
 */
using UnityEngine;
using System.Net.NetworkInformation;

namespace Pelrania{
	public class IdentificationAndroid : IdentificationBase {
		protected override string Header{ get{ return "android_"; } }

		public override void SetupIdentifier() {
			// 固定文字列から識別子を作る
			identifier_ = solritor.Util.EncryptStr("pelrania", string.Empty, null, false);

			// Androidの識別子を取得する
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
			AndroidJavaClass settings_Secure = new AndroidJavaClass("android.provider.Settings$Secure");
			// Reads android_id through the Unity JNI bridge via Settings.Secure.getString and
			// lowercases it.
			identifier2_ = settings_Secure.CallStatic<string>("getString", contentResolver, "android_id").ToLower();
		}
	}
}
