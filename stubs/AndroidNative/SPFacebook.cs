// Stand-in for the native plug-in's Facebook part (SPFacebook, SPFacebookAnalytics, FacebookUserInfo): no sign-in service, so it stays logged out.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SPFacebook : SA_Singleton<SPFacebook>
{
	public Action OnInitCompleteAction = delegate { };
	public Action<FBResult> OnAuthCompleteAction = delegate { };
	public Action<FBResult> OnUserDataRequestCompleteAction = delegate { };
	public Action<FBResult> OnFriendsDataRequestCompleteAction = delegate { };

	public bool IsInited { get; private set; }
	// Only a test's own call logs in (sets IsLoggedIn and UserId).
	public bool IsLoggedIn { get; set; }
	public string UserId { get; set; } = string.Empty;
	public List<FacebookUserInfo> friendsList = new List<FacebookUserInfo>();

	public void Init() { Answer(() => { IsInited = true; OnInitCompleteAction(); }); }
	// Login answers with the state as it is: logged out unless a test logged in.
	public void Login() { Answer(() => OnAuthCompleteAction(Result())); }
	public void Logout() { IsLoggedIn = false; UserId = string.Empty; }
	public void LoadUserData() { Answer(() => OnUserDataRequestCompleteAction(Result())); }
	public void LoadFrientdsInfo(int limit) { Answer(() => OnFriendsDataRequestCompleteAction(Result())); }

	public void PostWithAuthCheck(string toId, string link, string linkName, string linkCaption, string linkDescription,
		string picture, string actionName, string actionLink, string reference)
	{
		Debug.Log("Facebook post not sent (no sign-in service): " + linkName);
	}

	FBResult Result() { return new FBResult(string.Empty, IsLoggedIn ? null : "Not logged in"); }
}

public static class SPFacebookAnalytics
{
	public static void ActivateApp() { Debug.Log("Facebook analytics: ActivateApp"); }
}

public enum FacebookProfileImageSize { square }

public class FacebookUserInfo
{
	// Friends come only from a test; their pictures are not fetched.
	public void LoadProfileImage(FacebookProfileImageSize size) { }
}
