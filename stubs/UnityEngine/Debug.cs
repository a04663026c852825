// Stand-in for UnityEngine (the engine is not rebuilt): Debug prints to standard output.
namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { System.Console.WriteLine(message); }
		public static void LogWarning(object message) { System.Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { System.Console.WriteLine("Error: " + message); }
		public static void LogException(System.Exception exception) { System.Console.WriteLine("Exception: " + exception); }
	}
}
