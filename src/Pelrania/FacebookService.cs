/*
 * Abstract base for Facebook integration components. The user ID, login state and friend list are
 * read live from the SPFacebook singleton. Progress flags such as IsLoggingIn and FriendInfoLoaded
 * are stored here and can only be set by subclasses. Each action and callback is an empty virtual
 * for subclasses to fill in, and Init only marks setup as finished.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public abstract class FacebookService : MonoBehaviour
	{
		protected FacebookService()
		{
			
		}

		public string FacebookID
		{
			get { return SA_Singleton<SPFacebook>.instance.UserId; }
		}

		public bool IsLoggedIn
		{
			get { return SA_Singleton<SPFacebook>.instance.IsLoggedIn; }
		}

		public bool FriendInfoLoaded
		{
			get; protected set;
		}

		public bool IsLoggingIn
		{
			get; protected set;
		}

		public bool IsLoggingOut
		{
			get; protected set;
		}

		public bool IsSetupFinished
		{
			get; protected set;
		}

		public List<FacebookUserInfo> FriendList
		{
			get { return SA_Singleton<SPFacebook>.instance.friendsList; }
		}

		public virtual void Init()
		{
			IsSetupFinished = true;
		}

		public virtual void Activate()
		{
			
		}

		public virtual void Login()
		{
			
		}

		public virtual void Logout()
		{
			
		}

		public virtual void LoadFriendList()
		{
			
		}

		public virtual void DungeonClear(string dungeonId)
		{
			
		}

		public virtual void ReachTown(string townId)
		{

		}

		public string Locale
		{
			get; protected set;
		}

		/// <summary>
		/// Base address kept for subclasses; nothing in this class reads it.
		/// </summary>
		protected readonly string StaticImageURL = "https://www.studio.example/contents/pelrania/fb_img/";

		protected virtual void OnInit()
		{
			
		}

		protected virtual void OnAuth(FBResult result)
		{
			
		}

		protected virtual void OnUserDataLoaded(FBResult result)
		{
			
		}

		protected virtual void Post(string title, string text, string imageURL, string toID = "")
		{
			
		}


	}
}
