// Stand-in for UnityEngine.Application, SystemInfo, Time, Screen, Random, Handheld and the platform enums: values come from EngineHost (a desktop player, 1/60 s a frame).
using System;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { English = 10, Japanese = 22 }

	public static class Application
	{
		internal static string persistentDataPath_ = string.Empty;
		internal static bool quit_;

		public static string persistentDataPath { get { return persistentDataPath_; } }
		/// <summary>
		/// This stub always reports WindowsPlayer; Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		internal static SystemLanguage language_ = SystemLanguage.Japanese;
		public static SystemLanguage systemLanguage { get { return language_; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; }
		public static void Quit() { quit_ = true; }
		/// <summary>
		/// This stub only logs the url; Unity opens it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
	}

	public static class SystemInfo
	{
		// Like a desktop player's: a SHA-1 hex string, here of the machine's name, so it stays the same between runs.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] h = System.Security.Cryptography.SHA1.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName));
				return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
			}
		}
	}

	public static class Time
	{
		internal const float frame_ = 1f / 60f;
		static float scale_ = 1f;

		public static int frameCount { get; internal set; }
		public static float time { get; internal set; }
		/// <summary>
		/// This stub counts simulated 1/60 s frames; Unity reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return frameCount * frame_; } }
		public static float timeScale { get { return scale_; } set { scale_ = value; } }
		public static float deltaTime { get { return frame_ * scale_; } }
	}

	public static class Screen
	{
		public static int width { get; internal set; }
		public static int height { get; internal set; }
		public static float dpi { get { return 326f; } }
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Handheld
	{
		public static void ClearShaderCache() { }
	}

	// Seeded afresh at each start (EngineHost.Init).
	public static class Random
	{
		static System.Random rnd_ = new System.Random(0);

		public static int seed { set { rnd_ = new System.Random(value); } }
		public static float value { get { return (float)rnd_.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : rnd_.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)rnd_.NextDouble() * (max - min); }
	}
}
