/*
 * Wraps the SPFacebook singleton to drive login, setup, friend loading, posting and logout,
 * keeping the IsLoggingIn, IsLoggingOut, IsSetupFinished and FriendInfoLoaded flags that callers
 * can poll. Init subscribes to the singleton's completion events and then either finishes setup at
 * once or starts initialisation. OnInit and OnAuth then go through FinishSetup, which requests
 * user data and marks setup finished. After a successful login with a valid player ID, a link
 * request goes to the game server, and a reply saying the account is already linked triggers
 * Logout. DungeonClear and ReachTown fill localized templates and publish them through Post.
 */
namespace Pelrania
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using solritor;

    public class DefaultFacebookService : FacebookService
    {
        /// <summary>
        /// All three flags start false, so callers see no pending login or logout and no finished
        /// setup until Init's chain of callbacks runs.
        /// </summary>
        private DefaultFacebookService()
        {
            this.IsLoggingIn = false;
            this.IsLoggingOut = false;
            this.IsSetupFinished = false;
        }

        public override void Init()
        {
            // Handlers are attached before the IsInited check and before Init is called, so the
            // init, auth and user-data completion events reach this object.
            SA_Singleton<SPFacebook>.instance.OnInitCompleteAction += this.OnInit;
            SA_Singleton<SPFacebook>.instance.OnAuthCompleteAction += this.OnAuth;
            SA_Singleton<SPFacebook>.instance.OnUserDataRequestCompleteAction += this.OnUserDataLoaded;

            // If the SDK is already initialised, no init event is awaited, so setup finishes here
            // directly.
            if (SA_Singleton<SPFacebook>.instance.IsInited)
            {
                this.FinishSetup();
                return;
            }

            SA_Singleton<SPFacebook>.instance.Init();
        }

        protected override void OnInit()
        {
            base.OnInit();

            // An existing session skips login and loads user data. Without one, setup is still
            // marked finished with no user logged in, and Login can then be called.
            if (SA_Singleton<SPFacebook>.instance.IsLoggedIn)
            {
                this.FinishSetup();
            }
            else
            {
                this.IsSetupFinished = true;
            }
        }

        public override void Login()
        {
            // IsLoggingIn stays true until OnAuth clears it, directly on failure or through
            // FinishSetup on success.
            this.IsLoggingIn = true;
            SA_Singleton<SPFacebook>.instance.Login();
        }

        protected override void OnAuth(FBResult result)
        {
            base.OnAuth(result);

            if (SA_Singleton<SPFacebook>.instance.IsLoggedIn)
            {
                // The Facebook account is linked on the server only for a player with a valid
                // saved ID. Setup finishes either way.
                if (GameSave.IsPlayerIDValid())
                {
                    NetRequest linkRequest = NetRequestFactory.BuildFacebookLoginRequest();
                    linkRequest.ErrorCallback += (response) =>
                    {
                        // Expects response["error"] to be a string-keyed dictionary holding msgID.
                        // The ID is mapped to a known NetErrorMessage, and an unknown ID gives
                        // null and is ignored.
                        Dictionary<string, object> error = (Dictionary<string, object>)response["error"];
                        NetErrorMessage errorMessage = NetErrorMessage.GetError(error["msgID"].ToString());
                        if (errorMessage != null)
                        {
                            // If this Facebook account is already tied to another character or
                            // device, the local session is undone through Logout, which also
                            // notifies the server.
                            if (errorMessage.Equals(NetErrorMessage.FacebookAlreadyLinkedCharacter) ||
                                errorMessage.Equals(NetErrorMessage.FacebookAlreadyLinkedDevice))
                            {
                                Logout();
                            }
                        }
                    };
                    NetServiceLocator.GetService().SendRequest(linkRequest);
                }

                this.FinishSetup();
            }
            else
            {
                // A failed auth clears IsLoggingIn and still sets IsSetupFinished, so setup counts
                // as finished with no user logged in.
                AndroidMessage.Create("Error authenticating FB account", result.Error);
                this.IsLoggingIn = false;
                this.IsSetupFinished = true;
            }
        }

        /// <summary>
        /// This is the shared end of a successful init or auth. OnUserDataLoaded sets
        /// IsSetupFinished again when the user-data event fires, whatever error the result carries.
        /// </summary>
        private void FinishSetup()
        {
            this.IsLoggingIn = false;
            SA_Singleton<SPFacebook>.instance.LoadUserData();
            SPFacebookAnalytics.ActivateApp();
            this.IsSetupFinished = true;
        }

        protected override void OnUserDataLoaded(FBResult result)
        {
            this.IsSetupFinished = true;
        }

        public override void LoadFriendList()
        {
            // Without a session the call does nothing, and FriendInfoLoaded keeps its previous
            // value.
            if (!SA_Singleton<SPFacebook>.instance.IsLoggedIn)
            {
                return;
            }

            // The handler is subscribed on each call and removed again in OnFriendDataLoaded, so a
            // subscription is held only while a request is pending.
            SA_Singleton<SPFacebook>.instance.OnFriendsDataRequestCompleteAction += OnFriendDataLoaded;
            int numOfFriends = 10; // Loading 10 friends;
            SA_Singleton<SPFacebook>.instance.LoadFrientdsInfo(numOfFriends);
            this.FriendInfoLoaded = false;
        }

        private void OnFriendDataLoaded(FBResult result)
        {
            // Unsubscribes first, so later friend-data events do not run this handler.
            SA_Singleton<SPFacebook>.instance.OnFriendsDataRequestCompleteAction -= OnFriendDataLoaded;

            if (result.Error == null)
            {
                // On success, each friend in the singleton's list starts loading a square profile
                // image and FriendInfoLoaded becomes true. On error the flag stays false and a
                // message is shown.
                foreach (FacebookUserInfo friend in SA_Singleton<SPFacebook>.instance.friendsList)
                {
                    friend.LoadProfileImage(FacebookProfileImageSize.square);
                }
                this.FriendInfoLoaded = true;
            }
            else
            {
                AndroidMessage.Create("Error loading friend data", result.Error);
            }
        }

        /// <summary>
        /// toId defaults to empty. The fixed link, title, text and image URL are passed on, with
        /// empty strings for the remaining PostWithAuthCheck arguments.
        /// </summary>
        protected override void Post(string title, string text, string imageURL, string toId = "")
        {
            string link = "http://game.example/";
            SA_Singleton<SPFacebook>.instance.PostWithAuthCheck(toId, link, title, string.Empty, text, imageURL, string.Empty, string.Empty, string.Empty);
        }

        public override void DungeonClear(string dungeonId)
        {
            StringBuilder builder = new StringBuilder();
            // The name comes from text key "MES_" plus the dungeon ID, and it replaces
            // {DungeonName} in both the title and body templates.
            string dungeonName = TextMng.GetTextObj("MES_" + dungeonId).GetDispText(0);
            string postTitle =
                builder.Append(TextMng.GetTextObj("MES_Facebook_DungeonClear_Title").GetDispText(0))
                    .Replace("{DungeonName}", dungeonName).ToString();

            // Setting Length to 0 empties the builder, so the same instance can build the next
            // string.
            builder.Length = 0;
            string postText =
                builder.Append(TextMng.GetTextObj("MES_Facebook_DungeonClear_Text").GetDispText(0))
                    .Replace("{DungeonName}", dungeonName).Replace("{PlayerName}", PlayerMng.GetInstance().MyPlayer.Name).ToString();

            builder.Length = 0;
            // For dungeonId "D01" this yields StaticImageURL followed by "facebook_D01.png".
            string imageURL =
                builder.Append(StaticImageURL).Append("facebook_").Append(dungeonId).Append(".png").ToString();

            this.Post(postTitle, postText, imageURL);
        }

        /// <summary>
        /// Mirrors DungeonClear, using the {TownName} placeholder, the town text keys and an image
        /// named after townId.
        /// </summary>
        public override void ReachTown(string townId)
        {
            StringBuilder builder = new StringBuilder();
            string townName = TextMng.GetTextObj("MES_" + townId).GetDispText(0);
            string postTitle =
                builder.Append(TextMng.GetTextObj("MES_Facebook_ReachTown_Title").GetDispText(0))
                    .Replace("{TownName}", townName).ToString();

            builder.Length = 0;
            string postText =
                builder.Append(TextMng.GetTextObj("MES_Facebook_ReachTown_Text").GetDispText(0))
                    .Replace("{TownName}", townName).Replace("{PlayerName}", PlayerMng.GetInstance().MyPlayer.Name).ToString();

            builder.Length = 0;
            string imageURL =
                builder.Append(StaticImageURL).Append("facebook_").Append(townId).Append(".png").ToString();

            this.Post(postTitle, postText, imageURL);
        }

        public override void Logout()
        {
            // The SDK session ends immediately. IsLoggingOut only tracks the server-side logout
            // request.
            SA_Singleton<SPFacebook>.instance.Logout();

            this.IsLoggingOut = true;
            NetRequest request = NetRequestFactory.BuildFacebookLogoutRequest();
            // The same handler is used for success and error, so IsLoggingOut is cleared whatever
            // the server answers.
            NetRequest.NetCallback callback =
                delegate(IDictionary<string, object> obj)
                {
                    this.IsLoggingOut = false;
                };
            request.Callback += callback;
            request.ErrorCallback += callback;
            NetServiceLocator.GetService().SendRequest(request);
        }
    }
}
