using Pelrania;
using Xunit;

public class TownTests
{
	// A returning player (a new id for each test: the server's state lasts the test run) at the title taps Start and waits
	// for the town.
	public static TownSeqObj StartInTown(string playerId = "1000000000000001", string sceneLine = null)
	{
		GameRun.StartReturning(playerId);
		if (sceneLine != null) GameRun.Run(sceneLine);
		Tap("WinTMSta");
		Assert.True(GameRun.Until(() => SequenceMng.GetInstance().GetCurrentSequence() is TownSeqObj && Tappable("WinAtari_GoodsShop")));
		// the attendant greets in its balloon once the town's event starts; a tap on the balloon reads it to the end
		MessageWindow mw = null;
		Assert.True(GameRun.Until(() => {
			mw = GameRun.Get<MessageWindow>(AvatarController.myAttendant.GetComponent<BuBuTips>(), "mw_");
			return mw && mw.isDisp && !mw.isEnd;
		}));
		Read(mw);
		return (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
	}

	// Taps a balloon until its message is read to the end.
	static void Read(MessageWindow mw)
	{
		Assert.True(GameRun.Until(() => {
			if (!mw.isDisp || mw.isEnd) return true;
			Tap("Win" + DlgName(mw.dialogWindow));
			return false;
		}, 60));
	}

	// Taps the object once it is active with an enabled collider.
	public static void Tap(string name)
	{
		Assert.True(GameRun.Until(() => Tappable(name)), name);
		GameRun.Run("tap " + name);
	}

	// Active with an enabled collider laid out (a control just opened has an empty one for a frame), and for a UI control shown with input on.
	static bool Tappable(string name)
	{
		UICtrl u = UIMng.GetInstance() == null ? null : UIMng.GetInstance().SearchControlByName(name);
		if (u != null && !(u.IsDisp() && u.IsInput())) return false;
		UnityEngine.GameObject g = UnityEngine.GameObject.Find(name);
		UnityEngine.Collider c = g == null ? null : g.GetComponent<UnityEngine.Collider>();
		return c != null && c.enabled && c.bounds.size.x > 0;
	}

	static UnityEngine.Vector2 MyAvatarPos() { return UnityEngine.GameObject.FindGameObjectWithTag("MyAvatar").transform.localPosition; }

	// The home tab bar's buttons (tap points: five equal tabs along the bottom of the 640x1136 screen).
	static string TabTap(HomeTab.BTN_ID id) { return "tap " + (64 + 128 * (int)id) + " 1081"; }

	[Fact]
	public void HomeTabsSwitchScenesAndTheTownKeepsItsState()
	{
		TownSeqObj t = StartInTown("1000000000000601");
		UnityEngine.GameObject bg = UnityEngine.GameObject.Find("ScrollBg_");
		UnityEngine.Vector2 pos = MyAvatarPos();
		GameRun.Run(TabTap(HomeTab.BTN_ID.TIMELINE));
		Assert.True(GameRun.Until(() => t.GetHomeMode() == HomeScene.MODE.TIMELINE && !Tappable("WinAtari_GoodsShop")));
		GameRun.Run(TabTap(HomeTab.BTN_ID.ADVENTURE));
		Assert.True(GameRun.Until(() => t.GetHomeMode() == HomeScene.MODE.ADVENTURE && Tappable("WinAtari_GoodsShop")));
		Assert.True(t.IsInTown());
		Assert.Same(bg, UnityEngine.GameObject.Find("ScrollBg_"));
		Assert.Equal(pos, MyAvatarPos());
	}

	// A world point as the screen point a script taps (y from the top).
	static string At(float x, float y)
	{
		UnityEngine.Vector3 p = GameConst.worldCamera.WorldToScreenPoint(new UnityEngine.Vector3(x, y, 0));
		return ((int)p.x) + " " + ((int)(UnityEngine.Screen.height - p.y));
	}

	// Holds a finger on the ground at a world point until the condition holds.
	static bool HoldAt(float x, float y, System.Func<bool> until)
	{
		UnityEngine.Vector3 p = GameConst.worldCamera.WorldToScreenPoint(new UnityEngine.Vector3(x, y, 0));
		UnityEngine.EngineHost.PointerDown(p.x, p.y);
		bool ok = GameRun.Until(until, 600);
		UnityEngine.EngineHost.PointerUp(p.x, p.y);
		GameRun.Run("wait 1");
		return ok;
	}

	[Fact]
	public void HoldingTheGroundWalksTheAvatarAroundABuilding()
	{
		StartInTown("1000000000000602");
		// the Church's square (64x64 at (0,115)) stands between the avatar at (0,0) and the goal (0,158); the path's
		// 16-unit steps may cut a corner, not the middle
		bool crossed = false;
		Assert.True(HoldAt(0, 158, () => {
			UnityEngine.Vector2 p = MyAvatarPos();
			crossed |= UnityEngine.Mathf.Abs(p.x) < 16 && UnityEngine.Mathf.Abs(p.y - 115) < 32;
			return (p - new UnityEngine.Vector2(0, 158)).magnitude < 16;
		}));
		Assert.False(crossed);
	}

	// A dialog's name; its window is "Win" + the name, its n-th choice button "Btn" + the name + "_" + n.
	static string DlgName(DialogWindow d)
	{
		return GameRun.Get<string>(d, "name_");
	}

	static string DlgButton(DialogWindow d, int n) { return "Btn" + DlgName(d) + "_" + n; }

	[Fact]
	public void TappingAShopSpotAndEnteringOpensThatShop()
	{
		TownSeqObj t = StartInTown("1000000000000603");
		Tap("WinAtari_GoodsShop");
		DialogWindow d = t.GetTownScene().GetDlgWin();
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot && Tappable(DlgButton(d, 0))));
		Tap(DlgButton(d, 0));
		Assert.True(GameRun.Until(() => t.IsInShop()));
		Assert.Equal("GoodsShop", EventFlag.Get<string>("EnterSpotType"));
	}

	// Taps another player's avatar (until its touch box is built) and waits for the player dialog.
	// The town walks its players at random, also in front of doors, and the camera need not follow the own avatar: the test
	// stands this one at the screen's centre on the side away from the own avatar, and the attendant and the other players
	// (every test's player stays in the first town) off screen, since one in front takes the tap.
	static DialogWindow TapPlayer(TownSeqObj t, string playerId)
	{
		DialogWindow d = t.GetTownScene().GetDlgWin();
		Assert.True(GameRun.Until(() => {
			UnityEngine.Vector3 c = GameConst.worldCamera.transform.position;	// the screen's centre
			float x = c.x + (MyAvatarPos().x <= c.x ? 120 : -120);
			foreach (AvatarController a in AvatarController.avatarControllers)
				if (a.tag != "MyAvatar")
					a.transform.localPosition = new UnityEngine.Vector3(a.playerID == playerId ? x : c.x - 2000, c.y, a.transform.localPosition.z);
			GameRun.Run("tap " + At(x, c.y + 30), "wait 10");
			return t.GetTownScene().IsDialogSelecting() && d.GetDialogType() == DialogWindow.DlgType.Town_Player
				&& GameRun.Get<string>(t.GetTownScene(), "dlgAtariID_") == playerId;
		}, 200));
		Assert.True(GameRun.Until(() => Tappable(DlgButton(d, 1))));
		return d;
	}

	[Fact]
	public void TappingAnotherPlayerAddsThemToTheSavedPartyAndRemovesThem()
	{
		const string mira = "2000000000000001";	// town.json's player in the first town
		TownSeqObj t = StartInTown("1000000000000604");
		Assert.True(GameRun.Until(() => AvatarController.FindWithPlayerID(mira) != null));
		Tap(DlgButton(TapPlayer(t, mira), 1));
		Assert.True(GameRun.Until(() => PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(mira)));
		Assert.True(((System.Collections.IDictionary)GameSave.GetReplica("partyList")).Contains(mira));
		Tap(DlgButton(TapPlayer(t, mira), 1));
		Assert.True(GameRun.Until(() => !PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(mira)));
		Assert.False(((System.Collections.IDictionary)GameSave.GetReplica("partyList")).Contains(mira));
		Tap(DlgButton(TapPlayer(t, mira), 0));
		Assert.True(GameRun.Until(() => t.GetTownSubScene().IsSnapshotViewing()));
	}

	// Taps a shown dialog's n-th choice.
	static void Choose(DialogWindow d, int n)
	{
		Tap(DlgButton(d, n));
	}

	// The floor list's n-th row (under its title row), as the 640x1136 screen lays it out.
	static string FloorRow(int n) { return "tap 320 " + (353 + 121 * n); }

	// From the town to the floor list of the first town's first dungeon (its three floors reached, town.json).
	static DialogWindow OpenFloorList(TownSeqObj t)
	{
		Tap("WinAtari_dungeon_Nappar_SeasideGrotto");
		DialogWindow d = t.GetTownScene().GetDlgWin();
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot && Tappable(DlgButton(d, 0))));
		Choose(d, 0);
		Assert.True(GameRun.Until(() => t.GetTownSubScene().IsFloorListFloorSelectViewing()));
		GameRun.Run("wait 30");
		return d;
	}

	[Fact]
	public void AnAutoRunShortOfStaminaBuysJustEnoughWithGoldAndKeepsGoingInTown()
	{
		TownSeqObj t = StartInTown("1000000000000605");
		DialogWindow d = OpenFloorList(t);
		GameRun.Run(FloorRow(2));	// floor 3, auto-piloted: 3 floors x 10 minutes = 30 stamina, 20 at hand (town.json)
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.YesNo && Tappable(DlgButton(d, 0))));
		Choose(d, 0);
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.ManyChoices && Tappable(DlgButton(d, 0))));
		Choose(d, 0);	// just enough: 10 stamina, one step of 10 gold
		Assert.True(GameRun.Until(() => DungeonMng.GetInstance().IsDungeonLoaded && t.IsInTown() && t.GetTownScene().GetOpeMode() == TownScene.OpeMode.Attendant, 3000));
		Assert.True(DungeonMng.GetInstance().IsAuto());
		Assert.Equal(490, InventoryData.Inventory.Gold);
		Assert.Equal("dungeon_Nappar_SeasideGrotto", DungeonMng.GetInstance().GetDungeonID());
	}

	[Fact]
	public void AManualRunWithTheAutoPilotReleasedGoesToBattle()
	{
		TownSeqObj t = StartInTown("1000000000000606");
		EnterFloor1Manually(t);
		Assert.False(DungeonMng.GetInstance().IsAuto());
	}

	// From the town into the battle of the first dungeon's floor 1, with the auto-pilot released.
	internal static void EnterFloor1Manually(TownSeqObj t)
	{
		DialogWindow d = OpenFloorList(t);
		GameRun.Run(FloorRow(0));
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.YesNo && Tappable(DlgButton(d, 1))));
		Choose(d, 1);	// not auto: the auto-pilot list, whose first row releases it
		Assert.True(GameRun.Until(() => t.GetTownSubScene().IsFloorListFloorSelectViewing() && !t.GetTownScene().IsDialogSelecting()));
		GameRun.Run("wait 30", FloorRow(0));
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.YesNo && Tappable(DlgButton(d, 0))));
		Choose(d, 0);
		Assert.True(GameRun.Until(() => t.IsInBattle(), 3000));
	}

	// "townsman Sailor" and "send EventNappar UseShip" stand for the scene's sailor and its script's Send (Unity data, not written).
	// The sailor's two talks, Canah picked and its fare accepted; with a path given, the server answers it an error (400) once.
	static TownSeqObj ShipToCanah(string id, string failingPath = null)
	{
		TownSeqObj t = StartInTown(id, "townsman Sailor");
		MessageWindow mw = UnityEngine.GameObject.Find("Townsman_Sailor").GetComponent<Townsman>().mw;
		for (int talk = 0; talk < 2; talk++) {	// the first talk opens the ship, the second offers it
			GameRun.Run("send EventNappar UseShip");
			Assert.True(GameRun.Until(() => mw.isDisp && !mw.isEnd));
			Read(mw);
			Assert.True(EventFlag.Get("TutoShip"));
		}
		DialogWindow d = t.GetTownScene().GetDlgWin();
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.Selector && Tappable(DlgButton(d, 0))));
		Assert.False(Tappable(DlgButton(d, 1)));	// Canah alone: the other towns are not welcomed yet (town.json)
		Choose(d, 0);
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.YesNo && Tappable(DlgButton(d, 0))));
		if (failingPath != null) GameRun.Answer(failingPath, 400, "error_Unknown");
		Choose(d, 0);
		return t;
	}

	[Fact]
	public void TheSailorShipsThePlayerToAnotherTownForItsFare()
	{
		const string id = "1000000000000612";
		TownSeqObj t = ShipToCanah(id);
		Assert.True(GameRun.Until(() => t.IsInTown() && TownData.Town.CurrentLocation == "town_Canah" && GameRun.Get<DialogWindow>(t.GetTownScene(), "dlg_") != null, 3000));
		Assert.Equal(450, InventoryData.Inventory.Gold);	// 500 less Canah's fare (town.json)
		Assert.Contains("\"currentLocation\":\"town_Canah\"", GameRun.Server("player/getplayerdata?id=" + id));
	}

	// Until the condition holds, the error's OK is tapped when shown.
	static bool UntilPastError(System.Func<bool> condition)
	{
		return GameRun.Until(() => {
			foreach (DialogWindow w in GameRun.Get<System.Collections.Generic.List<DialogWindow>>(DialogWindowMng.GetInstance(), "windows_").ToArray())
				if (w.GetDialogType() == DialogWindow.DlgType.OK && Tappable(DlgButton(w, 0))) GameRun.Run("tap " + DlgButton(w, 0));
			return condition();
		}, 3000);
	}

	[Fact]
	public void AFailedPlayerListAfterThePaidShipMoveStillBringsThePlayerToTheTown()
	{
		TownSeqObj t = ShipToCanah("1000000000000615", "world/getplayersinlocation");
		Assert.True(UntilPastError(() => t.IsInTown() && TownData.Town.CurrentLocation == "town_Canah" && GameRun.Get<DialogWindow>(t.GetTownScene(), "dlg_") != null));
		Assert.Equal(450, InventoryData.Inventory.Gold);
	}

	[Fact]
	public void AFailedTownRequestAfterTheShipMoveGivesBackTheScreenAndControl()
	{
		TownSeqObj t = ShipToCanah("1000000000000616", "world/gettown");
		Assert.True(UntilPastError(() => TownData.Town.CurrentLocation == "town_Canah" && (string)GameRun.World["status"]["world/gettown"]["times"] == "0"
			&& !GameRun.Get<bool>(t.GetTownScene(), "isForbidOperate_") && FadeMng.GetInstance().GetFadeRatio() == 0));
	}

	[Fact]
	public void BackInTownAfterClearingADungeonItsPresentIsClaimed()
	{
		const string id = "1000000000000613";
		Newtonsoft.Json.Linq.JObject p = MadeOnServer(id);
		p["dungeonClears"] = new Newtonsoft.Json.Linq.JObject { ["dungeon_Nappar_SeasideGrotto"] = 1 };
		p["eventFlags"]["NeverReview"] = true;	// no review question
		GameRun.StartReturning(id);
		GameRun.Run("marker bubu_pos10 -80 -40");	// stands for the scene's marker (not written) the attendant walks to
		Tap("WinTMSta");
		// the town's event: its clear scene's messages, the present's OK, no to sharing
		EventTown ev = null;
		Assert.True(GameRun.Until(() => {
			ev = ev ?? (UnityEngine.GameObject.Find("EventNappar") == null ? null : UnityEngine.GameObject.Find("EventNappar").GetComponent<EventTown>());
			MessageWindow mw = ev == null ? null : GameRun.Get<MessageWindow>(ev, "mw_");
			if (mw && mw.isDisp && !mw.isEnd && Tappable("Win" + DlgName(mw.dialogWindow))) GameRun.Run("tap Win" + DlgName(mw.dialogWindow));
			foreach (DialogWindow d in GameRun.Get<System.Collections.Generic.List<DialogWindow>>(DialogWindowMng.GetInstance(), "windows_").ToArray()) {
				string b = DlgButton(d, d.GetDialogType() == DialogWindow.DlgType.YesNo ? 1 : 0);
				if (Tappable(b)) GameRun.Run("tap " + b);
			}
			return EventFlag.Get("ClearSeasideGrotto");
		}));
		Assert.Contains("bonus_dungeon_Nappar_SeasideGrotto", PlayerMng.GetInstance().MyPlayer.PresentFlags);
		Assert.Equal(3, (int)p["inv"]["consumables"]["consumable_Potion"]);	// the present (town.json)
	}

	// A player whom the server makes on first sight, before the program starts over his save.
	static Newtonsoft.Json.Linq.JObject MadeOnServer(string id)
	{
		GameRun.Start();
		GameRun.Server("player/getplayerdata?id=" + id);
		return GameRun.Stored(id);
	}

	// A balloon shown and not read yet is tapped; true when one was.
	static bool TapUnread(MessageWindow mw)
	{
		if (!mw || !mw.isDisp || mw.isEnd || !Tappable("Win" + DlgName(mw.dialogWindow))) return false;
		GameRun.Run("tap Win" + DlgName(mw.dialogWindow));
		return true;
	}

	[Fact]
	public void TheWorldMapsFirstVisitTakesAWishAndSavesItsFlag()
	{
		const string id = "1000000000000614";
		Newtonsoft.Json.Linq.JObject p = MadeOnServer(id);
		// the returning player (town.json) who has not seen the world map; logged in before, so the login adds no defaults
		p.Merge(((Newtonsoft.Json.Linq.JObject)typeof(GameServer).GetMethod("TownSeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null))["returningPlayer"]);
		((Newtonsoft.Json.Linq.JObject)p["eventFlags"]).Remove("FirstWorldMap");
		p["deviceID"] = "";
		GameRun.StartReturning(id);
		Tap("WinTMSta");
		// the town's attendant points to the map (read), then the navi bar's map button
		Assert.True(GameRun.Until(() => {
			TownSeqObj t = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
			if (t != null && t.IsInWorldMap()) return true;
			UnityEngine.GameObject town = UnityEngine.GameObject.Find("EventNappar");
			if (town != null && !TapUnread(GameRun.Get<MessageWindow>(town.GetComponent<EventTown>(), "mw_")) && Tappable("WinNMap")) GameRun.Run("tap WinNMap");
			return false;
		}));
		// the tour's balloons, the first wish's button, then Darban tapped once the map takes taps again
		Assert.True(GameRun.Until(() => {
			UnityEngine.GameObject map = UnityEngine.GameObject.Find("EventWorldMap");
			MessageWindow mw = map == null ? null : GameRun.Get<MessageWindow>(map.GetComponent<EventWorldMap>(), "mw_");
			if (EventFlag.Get("FirstWorldMap") || !mw) return EventFlag.Get("FirstWorldMap");	// done, or the scene has not started
			if (mw.isDisp && mw.dialogWindow.GetDialogType() == DialogWindow.DlgType.Selector && !mw.isEnd) {
				if (Tappable(DlgButton(mw.dialogWindow, 2))) Choose(mw.dialogWindow, 0);	// three wishes, one a page of the choice text
			}
			else if (!TapUnread(mw) && Tappable("WinAtari_town_Darban")) GameRun.Run("tap WinAtari_town_Darban");
			return false;
		}));
		Assert.True(GameRun.Until(() => (bool?)p["eventFlags"]["FirstWorldMap"] == true));
		Assert.Equal("equipment", (string)p["eventFlags"]["YourWish"]);
	}

	[Fact]
	public void TheQuestButtonListsTheCurrentQuestsAndARowShowsItsProgress()
	{
		TownSubScene s = StartInTown("1000000000000611").GetTownSubScene();
		Assert.True(GameRun.Until(() => { GameRun.Run("tap guild", "wait 10"); return s.IsFloorListQuestSelectViewing(); }, 30));	// once open, the button lies under the third row
		TimelineQuestDisplay q = GameRun.Get<TimelineQuestDisplay>(s, "questDisp_");
		// town.json: q1 gathers 3 herbs (1 at hand), q2 hunts a slime, q3 looks at an ingredient's detail; rows of 121 pixels under the title
		string[] ids = { "quest_Gather_01", "quest_Defeat_01", "quest_Acquisition_01" };
		for (int i = 0; i < 3; i++) {
			GameRun.Run("wait 30", "tap 320 " + (193 + 121 * i));
			Assert.True(GameRun.Until(() => s.IsFloorListQuestDetailViewing()));
			Assert.Equal(ids[i], q.GetQuestData().ID);
			Assert.Equal(i == 0 ? 1 : 0, q.GetProgressValue());
			Assert.False(q.IsCleared());
			Tap("WinNRet");
			Assert.True(GameRun.Until(() => s.IsFloorListQuestSelectViewing()));
		}
	}

	[Fact]
	public void TheDailyCheckInShowsANoticeAndReturnsToTheTitle()
	{
		TownSeqObj t = StartInTown("1000000000000800");	// an ID that checks in right at the UTC day's start
		// the server's clock three seconds before the next UTC day; the player brings the program back to the front
		System.DateTime now = System.DateTime.UtcNow;
		Newtonsoft.Json.Linq.JObject server = GameRun.State;
		server["world"]["clockDays"] = (now.Date.AddDays(1) - now).TotalDays - 3.0 / 86400;
		try {
			UnityEngine.EngineHost.Focus(true);
			DialogWindow d = t.GetTownScene().GetDlgWin();
			Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.OK && Tappable(DlgButton(d, 0)), 3000));
			Choose(d, 0);
			Assert.True(GameRun.Until(() => SequenceMng.GetInstance().GetCurrentSequence() is TitleSeqObj));
		}
		finally { server["world"]["clockDays"] = 0; }
	}

	// Past ClearSouthernShoreline without the job's armor, the attendant's greeting names its missing ingredients (a Thief's
	// Cloak: Cocoon and Life Stone), and its second page tells where one is found
	[Fact]
	public void TheArmorHintsSecondPageTellsWhereAMissingIngredientIsFound()
	{
		const string id = "1000000000000620";
		Newtonsoft.Json.Linq.JObject p = MadeOnServer(id);
		p["job"] = "Thief";
		foreach (string f in new[] { "ClearSeasideGrotto", "ClearSeasideGrotto1", "ClearSeasideGrotto2", "ClearSeasideGrotto3", "ClearSouthernShoreline_Captain", "ClearSouthernShoreline" })
			p["eventFlags"][f] = true;
		StartInTown(id);	// reads the greeting to its last page
		MessageWindow mw = GameRun.Get<MessageWindow>(AvatarController.myAttendant.GetComponent<BuBuTips>(), "mw_");
		Assert.Equal(TextMng.GetTextObj("MES_SecondaryArmor_ingredient_Cocoon").GetDispText(), GameRun.Get<string>(mw.dialogWindow, "text_"));
		Assert.Equal("MES_SecondaryArmor_needIngre2", mw.GetMessage());
	}

	// ---- rules the jobs rest on

	[Fact]
	public void PathPointsLeftOfTheCentreKeepTheirCoordinates()
	{
		StartInTown("1000000000000609");
		TownPathMng path = TownPathMng.CreateInstance();
		Assert.True(path.FindPath(-100, -100, -150, -132));
		int x, y;
		Assert.True(path.GetPathCoord(0, out x, out y));
		Assert.Equal(-100, x);
		Assert.Equal(-100, y);	// a negative x packed with y must not take one off y
		Assert.True(path.GetPathCoord(path.GetPathLength() - 1, out x, out y));
		Assert.InRange(x, -165, -135);
		Assert.InRange(y, -147, -117);
	}

}
