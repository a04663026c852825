// Stand-in for eeafPlugin (the ad/attribution plug-in): each report is logged, nothing is sent.
using UnityEngine;

public static class eeafPlugin
{
	public static void ADINIT() { Debug.Log("eeaf ADINIT"); }
	public static void CPI(string appId, string a, string b, string userId) { Debug.Log("eeaf CPI " + appId + " " + a + " " + b + " " + userId); }
	public static void DAU(string appId) { Debug.Log("eeaf DAU " + appId); }
	public static void CPA(string appId, string action, string userId, string value) { Debug.Log("eeaf CPA " + appId + " " + action + " " + userId + " " + value); }
}
