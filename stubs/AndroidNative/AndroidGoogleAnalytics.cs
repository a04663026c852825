// Stand-in for the native plug-in's AndroidGoogleAnalytics and AndroidMessage: they log what they would send or show.
using UnityEngine;

public class AndroidGoogleAnalytics : SA_Singleton<AndroidGoogleAnalytics>
{
	public void StartTracking() { Debug.Log("Analytics: start tracking"); }
	public void SendView() { Debug.Log("Analytics: view"); }
	public void SendView(string view) { Debug.Log("Analytics: view " + view); }
}

public static class AndroidMessage
{
	public static void Create(string title, string message) { Debug.Log(title + ": " + message); }
}
