using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Pelrania;
using UnityEngine;
using Xunit;

public class SocialTests
{
	// What the Player's dump prints (active objects and their texts), and what the server logged meanwhile.
	static StringWriter printed_;
	static string Printed(Action a)
	{
		TextWriter o = Console.Out;
		StringWriter prev = printed_, w = printed_ = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(w));
		try { a(); } finally { Console.SetOut(o); printed_ = prev; }
		return w.ToString();
	}
	static string Screen() { return Printed(Player.Dump); }
	internal static bool Shows(string text) { return GameRun.Until(() => Screen().Contains(text)); }
	// A returning player taps Start and waits in the town.
	static TownSeqObj InTown(string playerId)
	{
		GameRun.StartReturning(playerId);
		TownTests.Tap("WinTMSta");
		Assert.True(GameRun.Until(() => SequenceMng.GetInstance().GetCurrentSequence() is TownSeqObj && GameObject.Find("WinAtari_GoodsShop") != null));
		return (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
	}
	static bool Waiting() { DialogWindow d = NetServiceLocator.GetService().GetNetDialog(); return d != null && !d.IsDialogEnd(); }
	// The newest dialog's first button; tapped as a person does, again while the dialog still fades in.
	static string Button() { MatchCollection m = Regex.Matches(Screen(), @"(BtnDlg\d+_0) \["); return m.Count == 0 ? null : m[m.Count - 1].Groups[1].Value; }
	static string ButtonAt() { MatchCollection m = Regex.Matches(Screen(), @"BtnDlg\d+_0 \[[^\]]*\]"); return m.Count == 0 ? null : m[m.Count - 1].Value; }
	static void TapOK()
	{
		string b = null, at = null;
		Assert.True(GameRun.Until(() => { string p = at; at = ButtonAt(); return at != null && at == p; }));	// settled where it ends up
		b = Button();
		TownTests.Tap(b);		// once: a second tap on a button fading out falls through to what lies under it
		Assert.True(GameRun.Until(() => Button() != b));
	}
	static bool AtMenu() { return GameObject.Find("WinTMSta") != null; }

	// ---- 3. network layer

	[Fact]
	public void AServerErrorOffersARetryThatResends()
	{
		GameRun.Start();
		GameRun.Answer("session/checkconnection", 500);
		Assert.True(Shows("\"A network error occurred.\""));
		Assert.False(AtMenu());
		TapOK();
		Assert.True(GameRun.Until(AtMenu));		// the resent check answered canLogin
	}

	[Fact]
	public void UnauthorizedReturnsToTheTitle()
	{
		GameRun.Start();
		GameRun.Answer("session/checkconnection", 401);
		Assert.True(Shows("another device"));
		SequenceObj first = SequenceMng.GetInstance().GetCurrentSequence();
		TapOK();
		Assert.True(GameRun.Until(AtMenu));
		Assert.IsType<TitleSeqObj>(SequenceMng.GetInstance().GetCurrentSequence());
		Assert.NotSame(first, SequenceMng.GetInstance().GetCurrentSequence());	// a new title
	}

	[Fact]
	public void AnErrorCodeShowsItsMessageAndCallsTheErrorCallback()
	{
		InTown("1000000000000024");
		GameRun.Answer("player/followplayer", 400, "error_MaxFollowingSizeExceeded");
		FollowData.Follow.FollowPlayer("1000000000000002");
		Assert.True(FollowData.Follow.IsContainedInMyFollowSubjects("1000000000000002"));
		Assert.True(GameRun.Until(() => !FollowData.Follow.IsContainedInMyFollowSubjects("1000000000000002")));
		Assert.True(Shows("You cannot follow more players"));
		Assert.False(FollowData.Follow.IsContainedInMyFollowings("1000000000000002"));
		TapOK();
	}

	[Fact]
	public void RequestsGoSignedAndPostsRunOneAtATimeBehindTheWaitDialog()
	{
		GameRun.Start();
		Assert.True(GameRun.Until(AtMenu));
		GameSave.PlayerID = "1000000000000001";
		List<string> order = new List<string>();
		string log = Printed(() => {
			foreach (string id in new[] { "1000000000000002", "1000000000000003" }) {
				NetRequest r = NetRequestFactory.BuildFollowPlayerRequest(GameSave.PlayerID, id);
				r.Block = true;
				r.Callback += d => order.Add(id);
				NetServiceLocator.GetService().SendRequest(r);
			}
			NetRequest g = NetRequestFactory.BuildGetFollowingListRequest(GameSave.PlayerID);
			g.Callback += d => order.Add("get");
			NetServiceLocator.GetService().SendRequest(g);
			Assert.True(Waiting());		// the wait dialog opens with the first blocking request
			Assert.True(GameRun.Until(() => order.Count == 3));
			Assert.False(Waiting());
		});
		Assert.True(order.IndexOf("1000000000000002") < order.IndexOf("1000000000000003"));
		Assert.Contains("POST player/followplayer", log);
		Assert.DoesNotContain("(bad hash)", log);
	}

	// ---- 4. billing, sign-in, analytics

	[Fact]
	public void TheStoreListsTheServersProductsAndPaysOnlyWhenATestSaysSo()
	{
		InTown("1000000000000021");
		Assert.Equal(new[] { "coins_100", "coins_500", "key_1" }, BillingServiceLocator.GetService().GetProductList());	// social.json's list
		int gold = InventoryData.Inventory.Gold;
		AndroidInAppPurchaseManager.instance.Paid = true;	// this run's store pays: the server credits the product, the store consumes it
		BillingServiceLocator.GetService().Purchase("coins_100");
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == gold + 100));
		Assert.Equal(gold + 100, (int)GameRun.Stored("1000000000000021")["inv"]["gold"]);
		Assert.True(GameRun.Until(() => AndroidInAppPurchaseManager.instance.inventory.purchases.Count == 0));
	}

	[Fact]
	public void UnlinkingFacebookFromTheOptionsEndsTheSessionAndTellsTheServer()
	{
		// a session that the stand-in holds (a test's own sign-in)
		InTown("1000000000000022");
		SA_Singleton<SPFacebook>.instance.IsLoggedIn = true;
		GameRun.Run("tap 576 1081");		// the MISC tab
		Printed(() => {
			TownTests.Tap("WinMMOption");
			Assert.True(GameRun.Until(() => { GameRun.Run("tap WinMMFbLogInOut", "wait 5"); return !FacebookServiceLocator.GetService().IsLoggedIn; }, 600));	// again while the menu slides in
			Assert.True(GameRun.Until(() => printed_.ToString().Contains("POST player/facebooklogout")));
		});
		Assert.False(FacebookServiceLocator.GetService().IsLoggedIn);
	}

	[Fact]
	public void AnEventFlagChangeSendsAnAnalyticsView()
	{
		InTown("1000000000000023");
		string log = Printed(() => {
			EventFlag.Set("SocialTestFlag");
			EventFlag.Set("SocialTestFlag");	// unchanged: no view
		});
		Assert.Single(Regex.Matches(log, "Analytics: view PELRANIA-ANDROID EventFlag.SocialTestFlag=True"));
	}

	// ---- 1. own timeline, 2. follow

	const string Aria = "1000000000000002", Borin = "1000000000000003";	// players of stubs/GameServer/social.json

	// A request to the stand-in server as another player's client would send it.
	static JObject Server(string path, string form)
	{
		using (WebClient c = new WebClient()) {
			c.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
			return JObject.Parse(c.UploadString(Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") + path, form));
		}
	}

	[Fact]
	public void PullingTheOwnTimelineDownReloadsItWithNewEvents()
	{
		TownSeqObj t = InTown("1000000000000031");
		Server("player/sendstamp", "id=" + Aria + "&recipientid=1000000000000031&stampid=stamp_03");
		GameRun.Run("tap 192 1081");		// the TIMELINE tab
		Assert.True(GameRun.Until(() => t.GetHomeMode() == HomeScene.MODE.TIMELINE));
		Func<bool> stamped = () => TimelineMng.GetInstance().ReceiveTimelines.GetTimelineList().Exists(e => e.EventType == TimelineEventType.StampReceived);
		Assert.False(stamped());
		Assert.True(GameRun.Until(() => { GameRun.Run("drag 320 900 320 200 30"); return stamped(); }, 600));
	}

	[Fact]
	public void FollowingWaitsForTheServerAndUnfollowingDropsAtOnce()
	{
		InTown("1000000000000032");
		FollowData f = FollowData.Follow;
		int slots = f.MaxFollowingSlots, before = f.GetMyFollowingNum();
		f.FollowPlayer(Aria);
		Assert.True(f.IsContainedInMyFollowSubjects(Aria));		// in flight: not yet followed, but holds a slot
		Assert.False(f.IsContainedInMyFollowings(Aria));
		Assert.True(GameRun.Until(() => f.IsContainedInMyFollowings(Aria)));
		Assert.False(f.IsContainedInMyFollowSubjects(Aria));
		Assert.Equal(before + 1, f.GetMyFollowingNum());
		Assert.Contains(Aria, GameRun.Stored("1000000000000032")["following"].Select(x => (string)x));
		Assert.Contains("1000000000000032", GameRun.Stored(Aria)["followers"].Select(x => (string)x));
		f.MaxFollowingSlots = f.GetMyFollowingNum();
		Assert.True(f.IsMyFollowingSlotFull());
		f.UnfollowPlayer(Aria);
		Assert.False(f.IsContainedInMyFollowings(Aria));
		Assert.False(f.IsMyFollowingSlotFull());
		Assert.True(GameRun.Until(() => !GameRun.Stored("1000000000000032")["following"].Any(x => (string)x == Aria)));
		f.MaxFollowingSlots = slots;
	}

	[Fact]
	public void OpeningARunMergesItsLocalRecordInsteadOfAskingTheServer()
	{
		const string me = "1000000000000033";
		// a dungeon run from the town, won to its end: the battle code saves the run's record
		TownTests.EnterFloor1Manually(TownTests.StartInTown(me));
		string key = DungeonMng.GetInstance().GetTimelineKey();
		BattleTests.WinRun();
		BattleTests.Through(() => GameSave.IsDungeonEventExistByKey(key) && ((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).IsInTown());
		int subEvents = ((System.Collections.IList)GameSave.SearchDungeonEventByKey(key)["subEvents"]).Count;
		Assert.True(subEvents > 1);
		// the program starts again on the same device: the server's timeline gives the run without its sub-events
		GameRun.Start(GameRun.Data);
		Assert.True(GameRun.Until(AtMenu));
		TownTests.Tap("WinTMSta");
		Assert.True(GameRun.Until(() => SequenceMng.GetInstance().GetCurrentSequence() is TownSeqObj && GameObject.Find("WinAtari_GoodsShop") != null));
		TownSeqObj t = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		GameRun.Run("tap 192 1081");
		Assert.True(GameRun.Until(() => t.GetHomeMode() == HomeScene.MODE.TIMELINE));
		TimelineContainer tl = TimelineMng.GetInstance().ReceiveTimelines;
		Assert.True(GameRun.Until(() => { GameRun.Run("drag 320 900 320 200 30"); return tl.SearchTimelineByKey(key) != null; }, 600));
		Assert.Equal(1, tl.SearchTimelineByKey(key).SubEventNum);		// a placeholder until it is opened
		string log = Printed(() => Assert.True(GameRun.Until(() => { GameRun.Run("tap 320 133", "wait 30"); return tl.SearchTimelineByKey(key).SubEventNum == subEvents; }, 20)));
		Assert.DoesNotContain("timeline/getsubevents", log);
		Assert.True(GameRun.Until(() => GameObject.Find("TimelineList_1") != null));		// the next level's list
	}

	// The follow tab's list row or button on screen whose text holds the given text (null if none).
	static string Row(string text)
	{
		Match m = Regex.Match(Screen(), @"(Win\w+_\d+) \[[^\n]*\n\s*Msg\w+ ""[^""]*" + Regex.Escape(text));
		return m.Success ? m.Groups[1].Value : null;
	}
	// Drags the list up until the add plate at its end shows, and taps it until the tap has done its work.
	static void TapAddPlate(Func<bool> done)
	{
		Assert.True(GameRun.Until(() => { GameRun.Run("drag 320 900 320 200 30"); return Row("more slots") != null; }, 600));
		TapUntil(Row("more slots"), done);
	}
	// Taps again (a list or dialog still sliding in takes no taps) until the tap has done its work.
	static void TapUntil(string what, Func<bool> done) { Assert.True(GameRun.Until(() => { GameRun.Run("tap " + what, "wait 5"); return done(); }, 600), what); }
	static FollowScene FollowTab(TownSeqObj t)
	{
		GameRun.Run("tap 320 1081");		// the FOLLOW tab
		Assert.True(GameRun.Until(() => t.GetHomeMode() == HomeScene.MODE.FOLLOW));
		return t.GetFollowScene();
	}

	[Fact]
	public void APlayerFoundByNameIsFollowedAndStampedFromTheirTimeline()
	{
		const string me = "1000000000000034";
		FollowScene fs = FollowTab(InTown(me));
		TapUntil("320 243", fs.IsSearchViewing);		// the first slot, empty, opens the search
		Assert.True(GameRun.Until(() => { GameRun.Run("tap 384 128", "wait 5"); return typeof(FollowScene).GetField("keyboard_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fs) != null; }, 300));
		GameRun.Run("type Aria", "key Return");
		Assert.True(GameRun.Until(() => Row("Aria\\n") != null));
		TapUntil(Row("Aria\\n"), fs.IsTimelineListViewing);	// the result opens her timeline
		TownTests.Tap("WinNFol");
		TapOK();
		Assert.True(GameRun.Until(() => FollowData.Follow.IsContainedInMyFollowings(Aria)));
		Assert.True(GameRun.Until(() => Row("Send a stamp") != null));
		TapUntil(Row("Send a stamp"), fs.IsStampListViewing);
		TapUntil("211 190", () => Button() != null);	// the first stamp
		TapOK();
		Assert.True(GameRun.Until(() => GameRun.Stored(Aria)["timeline"].Any(e => (string)e["type"] == "StampReceived" && e["parameters"].Any(x => (string)x["value"] == me))));
		Assert.Contains("stamp_01", GameRun.Stored(Aria)["timeline"][0]["parameters"].Select(x => (string)x["value"]));
		Assert.True(Shows("\"Wait 1"));		// the next stamp waits 15 s
		Assert.False(DateTimeManager.IsSendableStamp());
	}

	[Fact]
	public void ASixteenDigitSearchFindsAPlayerByIdWhoIsFollowedFromHisSnapshot()
	{
		FollowScene fs = FollowTab(InTown("1000000000000036"));
		TapUntil("320 243", fs.IsSearchViewing);
		Assert.True(GameRun.Until(() => { GameRun.Run("tap 384 128", "wait 5"); return typeof(FollowScene).GetField("keyboard_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fs) != null; }, 300));
		string log = Printed(() => { GameRun.Run("type " + Borin, "key Return"); Assert.True(GameRun.Until(() => Row("Borin\\n") != null)); });
		Assert.Contains("player/getplayerbysearchid", log);
		Assert.DoesNotContain("player/getplayerbyname", log);
		// the face icon of his row opens his snapshot, whose FOLLOW follows him
		Match m = Regex.Match(Screen(), Row("Borin\\n") + @" \[0 (-?\d+) ");
		TapUntil("66 " + (int.Parse(m.Groups[1].Value) + 60), fs.IsSnapshotViewing);
		TownTests.Tap("WinNFol");
		TapOK();
		Assert.True(GameRun.Until(() => FollowData.Follow.IsContainedInMyFollowings(Borin)));
	}

	[Fact]
	public void FollowSlotsAreBoughtWithGoldOnTheServer()
	{
		const string me = "1000000000000035";
		FollowTab(InTown(me));
		int gold = InventoryData.Inventory.Gold;
		TapAddPlate(() => Button() != null);
		TapOK();		// "5 more slots for 100 gold"
		Assert.True(GameRun.Until(() => FollowData.Follow.MaxFollowingSlots == 15));
		Assert.Equal(gold - 100, InventoryData.Inventory.Gold);
		Assert.Equal(gold - 100, (int)GameRun.Stored(me)["inv"]["gold"]);
		Assert.Equal(15, (int)GameRun.Stored(me)["followingListMax"]);
	}

	// The left icon of the settled timeline row whose text holds the given text (null if none).
	static string Icon(string text)
	{
		Match m = Regex.Match(Screen(), @"WinTLIB_\d+ \[0 (-?\d+) [^\n]*\n\s*Msg\w+ ""[^""]*" + Regex.Escape(text));
		return m.Success ? "66 " + (int.Parse(m.Groups[1].Value) + 60) : null;
	}

	[Fact]
	public void TheOwnTimelineOpensARunsSubEventsTheDetailsOfItsIconsASnapshotAndOlderPages()
	{
		TownSeqObj t = InTown("1000000000000040");		// Cato of social.json: 22 events
		GameRun.Run("tap 192 1081");
		Assert.True(GameRun.Until(() => t.GetHomeMode() == HomeScene.MODE.TIMELINE));
		TimelineScene ts = t.GetTimelineScene();
		TimelineContainer tl = TimelineMng.GetInstance().ReceiveTimelines;
		Assert.True(GameRun.Until(() => Row("Seabirds Roost") != null));
		string log = Printed(() => {
			TapUntil(Row("Seabirds Roost"), () => !ts.IsTopLevel());
			Assert.True(GameRun.Until(() => Icon("Met Slime") != null));		// the run's sub-events, from the server
		});
		Assert.Contains("GET timeline/getsubevents", log);
		Assert.Equal(2, tl.SearchTimelineByKey("c21").SubEventNum);
		TapUntil(Icon("Met Slime"), ts.IsEnemyDetailViewing);
		Assert.True(Shows("\"Slime\\nNone\\nBattle power\\nHP: 20"));
		TapUntil("WinNRet", ts.IsTimelineViewing);
		TapUntil(Icon("Got Potion"), ts.IsItemDetailViewing);
		Assert.True(Shows("\"Potion\\n*\\nEffect\\nRestores some HP"));
		TapUntil("WinNRet", ts.IsTimelineViewing);
		TapUntil("WinNRet", ts.IsTopLevel);
		Assert.True(GameRun.Until(() => Icon("sent you a stamp") != null));
		TapUntil(Icon("sent you a stamp"), ts.IsSnapshotViewing);		// Aria's snapshot at the time of her stamp
		Assert.True(Shows("\"Aria\\nMage Lv 4"));
		TapUntil("WinNRet", ts.IsTimelineViewing);
		Assert.Null(tl.SearchTimelineByKey("c1"));
		Assert.True(GameRun.Until(() => { GameRun.Run("drag 320 200 320 900 30"); return tl.SearchTimelineByKey("c1") != null; }, 600));		// the next page
	}

	[Fact]
	public void AFailedReloadOfAFollowedPlayersTimelineLetsTheNextPullReloadIt()
	{
		FollowScene fs = FollowTab(InTown("1000000000000037"));
		TapUntil("320 243", fs.IsSearchViewing);
		Assert.True(GameRun.Until(() => { GameRun.Run("tap 384 128", "wait 5"); return typeof(FollowScene).GetField("keyboard_", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fs) != null; }, 300));
		GameRun.Run("type Aria", "key Return");
		Assert.True(GameRun.Until(() => Row("Aria\\n") != null));
		TapUntil(Row("Aria\\n"), fs.IsTimelineListViewing);
		GameRun.Answer("timeline/gettimeline", 400, "error_PlayerDataNotFound");
		Assert.True(GameRun.Until(() => { GameRun.Run("drag 320 900 320 200 30"); return Button() != null; }, 600));	// the reload fails
		TapOK();
		Printed(() => Assert.True(GameRun.Until(() => { GameRun.Run("drag 320 900 320 200 30"); return printed_.ToString().Contains("GET timeline/gettimeline"); }, 600)));
	}

	[Fact]
	public void ALeagueRunsRecordKeepsAnOpponentWhoseEntryHasNoSnapshotKey()
	{
		InTown("1000000000000038");
		var records = new List<object> { new List<object> { new List<object>() } };	// one floor, one battle
		var opponents = new List<object> {
			new Dictionary<string, object> { ["id"] = Aria, ["name"] = "Aria" },
			new Dictionary<string, object> { ["id"] = Borin, ["snapshotKey"] = "s3", ["name"] = "Borin" },
		};
		var dungeon = new Dictionary<string, object> { ["id"] = "battle_league", ["floorList"] = new List<object> { new List<object> { opponents } } };
		TimelineData tl = new TimelineData();
		TimelineDataHelper.ParseRecordsToTimeline(tl, records, true, dungeon, null, "k1", DateTime.UtcNow);
		TimelineData battle = tl.SubEvents.First(e => e.EventType == TimelineEventType.StartBattleLeagueBattle);
		Assert.Equal(new[] { Aria, Borin }, battle.SubEvents.Select(e => e.SearchParam(TimelineParamType.OpponentId).Value));
		Assert.Equal("s3", battle.SubEvents[1].SnapshotKey);
	}
}
