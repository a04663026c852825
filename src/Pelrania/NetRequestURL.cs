/*
 * Fixed set of server endpoint paths held as instances of a sealed class. The constructor is
 * private, so the static readonly fields are the only values, and each converts implicitly to its
 * path string wherever a string is expected. The paths are relative with no leading slash and are
 * appended to the active service's UrlBase. Equals and GetHashCode are not overridden, so
 * instances compare by reference, which is how they serve as keys in NetService.Callbacks.
 */
namespace Pelrania
{
    /// <summary>
    /// ネットサービスのリクエスト先を列挙したクラス
    /// </summary>
    public sealed class NetRequestURL
    {

        /// <summary>
        /// ゲームサーバー側とのセッション接続の確認を行う
        /// </summary>
        public static readonly NetRequestURL CheckConnection = new NetRequestURL("session/checkconnection");

        /// <summary>
        /// トークンの再取得
        /// </summary>
        public static readonly NetRequestURL RefreshToken = new NetRequestURL("session/refreshtoken");

        /// <summary>
        /// サーバー側の現在時刻を取得する
        /// </summary>
        public static readonly NetRequestURL GetTime = new NetRequestURL("session/gettime");

        /// <summary>
        /// プレイヤーデータのダウンロード
        /// </summary>
        public static readonly NetRequestURL Login = new NetRequestURL("player/login");

        /// <summary>
        /// Logout and check-in sit under player/ next to Login, while the connection, token and
        /// time calls above use session/.
        /// </summary>
        public static readonly NetRequestURL Logout = new NetRequestURL("player/logout");

        public static readonly NetRequestURL Checkin = new NetRequestURL("player/checkin");

        /// <summary>
        /// タイムラインを取得する
        /// </summary>
        public static readonly NetRequestURL GetTimeline = new NetRequestURL("timeline/gettimeline");

        /// <summary>
        /// Both timeline calls share the timeline/ prefix with GetTimeline.
        /// </summary>
        public static readonly NetRequestURL GetSubEvents = new NetRequestURL("timeline/getsubevents");

        public static readonly NetRequestURL RegisterEvent = new NetRequestURL("timeline/registerevent");

        /// <summary>
        /// プレイヤーの生成
        /// </summary>
        public static readonly NetRequestURL CreatePlayer = new NetRequestURL("player/createplayer");

        /// <summary>
        /// Only the path literal reaches the server; the field name is just the handle callers use,
        /// and where the two differ the literal decides.
        /// </summary>
        public static readonly NetRequestURL GetPlayerData = new NetRequestURL("player/getplayerdata");
        public static readonly NetRequestURL GetAvatar = new NetRequestURL("player/getavatar");
        public static readonly NetRequestURL SetAvatar = new NetRequestURL("player/setavatar");
        public static readonly NetRequestURL GetSnapshot = new NetRequestURL("player/getsnapshot");

        /// <summary>
        /// The follow calls and both list reads all go under player/.
        /// </summary>
        public static readonly NetRequestURL UpdateEventFlags = new NetRequestURL("player/updateeventflags");
        public static readonly NetRequestURL FollowPlayer = new NetRequestURL("player/followplayer");
        public static readonly NetRequestURL UnfollowPlayer = new NetRequestURL("player/unfollowplayer");
        public static readonly NetRequestURL GetFollowingList = new NetRequestURL("player/getfollowinglist");
        public static readonly NetRequestURL GetFollowerList = new NetRequestURL("player/getfollowerlist");
        //---------------- パーティ関連
        public static readonly NetRequestURL SetParty = new NetRequestURL("player/setparty");
        public static readonly NetRequestURL GetParty = new NetRequestURL("player/getparty");
        public static readonly NetRequestURL GetPlayerByName = new NetRequestURL("player/getplayerbyname");
        public static readonly NetRequestURL GetPlayerBySearchID = new NetRequestURL("player/getplayerbysearchid");
        public static readonly NetRequestURL SetSelectedConsumables = new NetRequestURL("player/setselectedconsumables");
        public static readonly NetRequestURL GetSelectedConsumables = new NetRequestURL("player/getselectedconsumables");
        //---------------- インベントリ関連
        /// <summary>
        /// アイテム一覧。
        /// </summary>
        public static readonly NetRequestURL GetInventory = new NetRequestURL("player/getinventory");
        public static readonly NetRequestURL AddItems = new NetRequestURL("player/additems");
        public static readonly NetRequestURL RemoveItems = new NetRequestURL("player/removeitems");
        public static readonly NetRequestURL AddInventorySlots = new NetRequestURL("player/addinventoryslots");
        public static readonly NetRequestURL AddFollowSlots = new NetRequestURL("player/addfollowslots");
        public static readonly NetRequestURL AddGold = new NetRequestURL("player/addgold");
		/// <summary>
		/// The synthesis calls say synthesis in their paths, while GetFusionPreview says fusion.
		/// </summary>
		public static readonly NetRequestURL SynthesizeItems = new NetRequestURL("player/synthesizeitems");
        public static readonly NetRequestURL GetSynthesisResult = new NetRequestURL("player/getsynthesisresult");
        public static readonly NetRequestURL GetFusionPreview = new NetRequestURL("player/getfusionpreview");
        public static readonly NetRequestURL ReduceSynthesisTime = new NetRequestURL("player/reducesynthesistime");
        public static readonly NetRequestURL SetEquippedItems = new NetRequestURL("player/setequippeditems");
        public static readonly NetRequestURL SetEquippedAccessories = new NetRequestURL("player/setequippedaccessories");
        public static readonly NetRequestURL GetCurrentDungeon = new NetRequestURL("player/getcurrentdungeon");
        public static readonly NetRequestURL GetCurrentBattleLeague = new NetRequestURL("player/getcurrentbattleleague");
	
		/// <summary>
		/// ExitDungeon and the progress saves are under player/, while GetDungeonInstance is under
		/// world/.
		/// </summary>
		public static readonly NetRequestURL ExitDungeon = new NetRequestURL("player/exitdungeon");
		public static readonly NetRequestURL SaveBattleLeagueProgress = new NetRequestURL("player/savebattleleagueprogress");
        public static readonly NetRequestURL SaveDungeonProgress = new NetRequestURL("player/savedungeonprogress");

        public static readonly NetRequestURL SetLocation = new NetRequestURL("player/setlocation");
        public static readonly NetRequestURL ChangeJob = new NetRequestURL("player/changejob");
        public static readonly NetRequestURL ClaimStaminaExp = new NetRequestURL("player/claimstaminaexp");
        public static readonly NetRequestURL RecoverStamina = new NetRequestURL("player/recoverstamina");
        public static readonly NetRequestURL GetMessages = new NetRequestURL("player/getmessages");

        public static readonly NetRequestURL UpdateMessages = new NetRequestURL("player/updatemessages");

        public static readonly NetRequestURL UpdateBattlePoint = new NetRequestURL("player/updatebattlepoint");

        /// <summary>
        /// ClaimBattlePoint, declared next, sends claiminvitedbattlepoint rather than a path
        /// matching its name.
        /// </summary>
        public static readonly NetRequestURL GetBattleLeagueData = new NetRequestURL("player/getbattleleaguedata");

        /// <summary>
        /// バトルポイント受け渡し、引き出し系。
        /// </summary>
        public static readonly NetRequestURL ClaimBattlePoint = new NetRequestURL("player/claiminvitedbattlepoint");
        /// <summary>
        /// Instances, shops, towns, rankings and matching use the world/ prefix.
        /// </summary>
        public static readonly NetRequestURL GetDungeonInstance = new NetRequestURL("world/getdungeoninstance");
        public static readonly NetRequestURL GetTownTravelInstance = new NetRequestURL("world/gettowntravelinstance");

        public static readonly NetRequestURL GetShop = new NetRequestURL("world/getshop");

        public static readonly NetRequestURL GetTown = new NetRequestURL("world/gettown");

        public static readonly NetRequestURL GetPlayersInLocation = new NetRequestURL("world/getplayersinlocation");

        public static readonly NetRequestURL GetBattleLeagueRanking = new NetRequestURL("world/getbattleleagueranking");
        public static readonly NetRequestURL GetRankingRewards = new NetRequestURL("world/getrankingrewards");
        public static readonly NetRequestURL MatchingForBattleLeague = new NetRequestURL("world/matchingforbattleleague");

        /// <summary>
        /// 交易掲示板
        /// </summary>
        public static readonly NetRequestURL SearchExchange = new NetRequestURL("world/searchexchange");
        /// <summary>
        /// The exchange board's offer, list, buy, cancel and claim calls all sit under world/ with
        /// SearchExchange.
        /// </summary>
        public static readonly NetRequestURL OfferExchangeItem = new NetRequestURL("world/offerexchangeitem");
        public static readonly NetRequestURL GetExchangeItems = new NetRequestURL("world/getexchangeitems");
        public static readonly NetRequestURL BuyExchangeItem = new NetRequestURL("world/buyexchangeitem");
        public static readonly NetRequestURL CancelExchangeItem = new NetRequestURL("world/cancelexchangeitem");
        public static readonly NetRequestURL ClaimExchangeItem = new NetRequestURL("world/claimexchangeitem");

        /// <summary>
        /// Both present claims are under world/ rather than player/.
        /// </summary>
        public static readonly NetRequestURL ClaimPresent = new NetRequestURL("world/claimpresent");
        public static readonly NetRequestURL ClaimEventPresent = new NetRequestURL("world/claimeventpresent");

        /// <summary>
        /// The only two endpoints under data/.
        /// </summary>
        public static readonly NetRequestURL CheckDataHash = new NetRequestURL("data/checkdatahash");
        public static readonly NetRequestURL GetTypeData = new NetRequestURL("data/gettypedata");

        /// <summary>
        /// ビリング。
        /// </summary>
        public static readonly NetRequestURL GetProductList = new NetRequestURL("billing/getproductlist");
        /// <summary>
        /// Purchase processing and consumption carry an extra android/ segment, while
        /// GetProductList has none.
        /// </summary>
        public static readonly NetRequestURL ProcessPurchase = new NetRequestURL("billing/android/processpurchase");
        public static readonly NetRequestURL ConsumePurchase = new NetRequestURL("billing/android/consumepurchase");

        /// <summary>
        /// Push registration also carries the android/ segment, under notifications/.
        /// </summary>
        public static readonly NetRequestURL RegisterPush = new NetRequestURL("notifications/android/registerpush");
        public static readonly NetRequestURL UnregisterPush = new NetRequestURL("notifications/android/unregisterpush");
        /// <summary>
        /// The only endpoint under debug/.
        /// </summary>
        public static readonly NetRequestURL GetIDList = new NetRequestURL("debug/getidlist");

        /// <summary>
        /// Exchange slots are added under player/, while the exchange board itself is under world/.
        /// </summary>
        public static readonly NetRequestURL AddExchangeSlots = new NetRequestURL("player/addexchangeslots");

        public static readonly NetRequestURL ClaimQuestReward = new NetRequestURL("player/claimquestreward");
        
        /// <summary>
        /// Two of these paths shorten Facebook to fb: loginwithfbid and getfbfrienddata.
        /// </summary>
        public static readonly NetRequestURL LoginWithFacebookID = new NetRequestURL("player/loginwithfbid");
        public static readonly NetRequestURL FacebookLogin = new NetRequestURL("player/facebooklogin");
        public static readonly NetRequestURL FacebookLogout = new NetRequestURL("player/facebooklogout");
        public static readonly NetRequestURL GetFacebookFriendData = new NetRequestURL("player/getfbfrienddata");
        
        public static readonly NetRequestURL SendStamp = new NetRequestURL("player/sendstamp");

        public static readonly NetRequestURL ContinueDungeon = new NetRequestURL("player/continuedungeon");
        // バトルリーグを終了する
        public static readonly NetRequestURL ExitBattleLeague = new NetRequestURL("player/exitbattleleague");

        // シップムーブ関連
        public static readonly NetRequestURL UseShipMove = new NetRequestURL("player/useshipmove");
        /// <summary>
        /// Ship-move costs are read under world/, while UseShipMove is under player/.
        /// </summary>
        public static readonly NetRequestURL GetShipMoveCosts = new NetRequestURL("world/getshipmovecosts");

        /// <summary>
        /// The field says HidingShop but the path says accessoryshop; the request goes to the
        /// literal.
        /// </summary>
        public static readonly NetRequestURL GetHidingShopPrizes = new NetRequestURL("world/getaccessoryshopprizes");
        /// <summary>
        /// The buying call uses hidingshop in its path, unlike the list call above, and sits under
        /// player/.
        /// </summary>
        public static readonly NetRequestURL BuyHidingShopPrize = new NetRequestURL("player/buyhidingshopprize");

        /// <summary>
        /// Both battle-coin paths shorten exchange to exchg and sit under world/.
        /// </summary>
        public static readonly NetRequestURL GetBattleCoinExchangeItems = new NetRequestURL("world/getbattlecoinexchgitems");
        public static readonly NetRequestURL BuyBattleCoinExchangeItem = new NetRequestURL("world/buybattlecoinexchgitem");




        /// <summary>
        /// urlの文字列
        /// </summary>
        private readonly string url;

        /// <summary>
        /// アクセス権限のある部分を制限するー。
        /// </summary>
        /// <param name="url"></param>
        private NetRequestURL(string url)
        {
            // Reachable only from the static initializers above; the path is stored exactly as
            // given.
            this.url = url;
        }

        /// <summary>
        /// 文字列の照会演算子
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static implicit operator string(NetRequestURL url)
        {
            // Returns the stored path; a null NetRequestURL throws NullReferenceException here,
            // since the field is read without a check.
            return url.url;
        }
    }
}
