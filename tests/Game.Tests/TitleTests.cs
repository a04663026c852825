/*
 * Drives the game's title flow end to end through GameRun, which starts the client against a
 * server world (GameRun.World) that tests edit before starting and clean up in finally blocks so
 * later tests see its defaults. Private members of the game's managers are reached by reflection
 * with the Private flags. Helpers poll with GameRun.Until for shown objects, open dialogs or the
 * current sequence. Dialog buttons are named from each window's private name_ field, so a button
 * is looked up by message ID only once its dialog exists. Save tests write files into GameRun.Data
 * and start a second run from that folder to read them back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Pelrania;
using Xunit;

public class TitleTests
{
	/// <summary>
	/// Covers static and instance non-public members, so one flag set serves both the static
	/// NewPlayer call and the private fields read from manager instances.
	/// </summary>
	const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

	/// <summary>
	/// Builds a player record through GameServer's private NewPlayer, always as Female, and returns
	/// the live JObject so callers can change stamina, inv, currentDungeon or deviceID before the
	/// client logs in and reads them.
	/// </summary>
	static JObject ServerPlayer(string id, string name, string job)
	{
		Assert.NotNull(GameRun.World);	// the server has started
		JObject p = (JObject)typeof(GameServer).GetMethod("NewPlayer", Private).Invoke(null, new object[] { id, name, job, "Female" });
		p["deviceID"] = "";	// logged in before: the town seed's returning-player defaults stay off
		return p;
	}

	/// <summary>
	/// Read again on every access, so Until lambdas see each sequence change as it happens.
	/// </summary>
	static SequenceObj Seq { get { return SequenceMng.GetInstance().GetCurrentSequence(); } }

	static void NewStart()
	{
		GameRun.Start();
	}

	static bool Shown(string name) { return UnityEngine.GameObject.Find(name) != null; }

	/// <summary>
	/// Reads the manager's private windows_ collection, and yields nothing while no manager exists
	/// so that polls can begin right after startup.
	/// </summary>
	static IEnumerable<DialogWindow> Windows()
	{
		DialogWindowMng m = DialogWindowMng.GetInstance();
		var l = m == null ? new DialogWindow[0] : (IEnumerable)typeof(DialogWindowMng).GetField("windows_", Private).GetValue(m);
		return l.Cast<DialogWindow>();
	}

	static IEnumerable<string> Dialogs() { return Windows().Select(w => w.GetDialogMessageID()); }

	// The first button of the dialog showing the text (dialogs are numbered through the process).
	static string DialogButton(string textId)
	{
		DialogWindow w = Windows().FirstOrDefault(x => x.GetDialogMessageID() == textId);
		// The button name joins "Btn", the window's name_ value and "_0", so a window whose name_
		// is 3 gives Btn3_0.
		return w == null ? "" : "Btn" + typeof(DialogWindow).GetField("name_", Private).GetValue(w) + "_0";
	}

	// A returning player at the title, logged in from the server's stored player; Start goes on to TOWN.
	static TownSeqObj StartTown(string id)
	{
		GameRun.StartReturning(id);
		GameRun.Run("tap WinTMSta");
		// Fails the test if the login never reaches TOWN.
		Assert.True(GameRun.Until(() => Seq is TownSeqObj));
		return (TownSeqObj)Seq;
	}

	// ---- 1. connection check
	[Fact]
	public void TheConnectionCheckStoresTheTokenAndStartsBilling()
	{
		NewStart();
		Assert.True(GameRun.Until(() => Shown("WinTMSta")));
		// The first login must store a token that expires more than 20 hours from now.
		Assert.True(NetServiceLocator.GetService().TokenExpiration > DateTime.UtcNow.AddHours(20));
		// Any billing service other than NullBillingService counts as billing having started.
		Assert.IsNotType<NullBillingService>(BillingServiceLocator.GetService());
	}

	[Fact]
	public void MaintenanceWithAnEndTimeBlocksTheTitleWithThatTime()
	{
		// Refuses login for maintenance with an end time; the expected message ID is the WithTime
		// variant.
		GameRun.World["checkconnection"] = new JObject { ["canLogin"] = false, ["reason"] = "error_ServerMaintenance", ["maintenanceEndTime"] = "2099-01-01T10:00:00.000Z" };
		try {
			NewStart();
			Assert.True(GameRun.Until(() => Dialogs().Contains("MES_error_ServerMaintenanceWithTime")));
			// With a limit of 300, Until returns false when Start never shows, which proves the
			// title stays blocked.
			Assert.False(GameRun.Until(() => Shown("WinTMSta"), 300));
		}
		finally { GameRun.World.Remove("checkconnection"); }
	}

	[Fact]
	public void AfterUpdateRequiredTheTitleChecksTheConnectionAgain()
	{
		// The override is removed before OK is tapped, so the second connection check gets the
		// default answer and lets the title through.
		GameRun.World["checkconnection"] = new JObject { ["canLogin"] = false, ["reason"] = "error_UpdateRequired_Android" };
		try {
			NewStart();
			Assert.True(GameRun.Until(() => Shown(DialogButton("MES_error_UpdateRequired_Android"))));
		}
		finally { GameRun.World.Remove("checkconnection"); }
		// OK opens the store page and the connection is checked again (the dialog takes taps once it has opened)
		string ok = DialogButton("MES_error_UpdateRequired_Android");
		// Taps on every poll while the button shows, because the dialog ignores taps until it has
		// opened; ends once the Start button appears.
		Assert.True(GameRun.Until(() => { if (Shown(ok)) GameRun.Run("tap " + ok); return Shown("WinTMSta"); }));
	}

	[Fact]
	public void WithoutANetworkTheTitleOffersARetry()
	{
		NewStart();
		// the device is offline until the dialog shows (the engine stand-in is always online)
		MethodInfo offline = typeof(NetServiceLocator).GetProperty("NetReachability").GetSetMethod(true);
		Assert.True(GameRun.Until(() => {
			// Set again on every poll until the dialog shows, so the connection check sees no
			// network whenever it runs.
			offline.Invoke(null, new object[] { UnityEngine.NetworkReachability.NotReachable });
			return Shown(DialogButton("MES_error_NoNetConnection"));
		}));
		string ok = DialogButton("MES_error_NoNetConnection");
		Assert.True(GameRun.Until(() => { if (Shown(ok)) GameRun.Run("tap " + ok); return Shown("WinTMSta"); }));
	}

	// ---- 2. new player
	[Fact]
	public void ANewPlayerSeesThePrologueThenCreatesAnAvatar()
	{
		NewStart();
		Assert.True(GameRun.Until(() => Shown("WinTMSta")));
		GameRun.Run("tap WinTMSta");
		Assert.True(GameRun.Until(() => Seq is PrologueSeqObj));
		// The prologue moves on to avatar editing by itself, so this wait gets a longer limit of
		// 12000.
		Assert.True(GameRun.Until(() => Seq is AvatarEditSeqObj, 12000));
		// The private isReedit_ flag must be false here, and no valid player ID has been saved
		// yet.
		Assert.False((bool)typeof(AvatarEditSeqObj).GetField("isReedit_", Private).GetValue(Seq));
		Assert.False(GameSave.IsPlayerIDValid());
	}

	// ---- 3. returning player
	[Fact]
	public void AReturningPlayerIsRebuiltFromTheLoginAndGoesToTown()
	{
		// Stamina set on the server record must come through the login as the current stamina.
		ServerPlayer("1000000000000301", "Ruth", "Mage")["stamina"] = 42;
		TownSeqObj town = StartTown("1000000000000301");
		PlayerData me = PlayerMng.GetInstance().MyPlayer;
		Assert.Equal("Ruth", me.Name);
		Assert.Equal(PlayerJob.Mage, me.Job);
		Assert.Equal(PlayerGender.Female, me.Gender);
		Assert.Equal(42, StaminaData.GetCurrentStamina());
		Assert.True(town.IsInTown());
	}

	[Fact]
	public void AnAccountInUseOnAnotherDeviceIsTakenOverAfterYes()
	{
		// Giving deviceID another value makes the login report the account as in use on a
		// different device.
		ServerPlayer("1000000000000304", "Dan", "Priest")["deviceID"] = "another-device";
		GameRun.Start();
		// The first run only saves this player ID; the second start reads it from GameRun.Data and
		// logs in as Dan.
		GameSave.PlayerID = "1000000000000304";
		Assert.True(GameSave.Save());
		GameRun.Start(GameRun.Data);
		Assert.True(GameRun.Until(() => Shown(DialogButton("MES_error_LoggedInOnDifferentDevice"))));
		string yes = DialogButton("MES_error_LoggedInOnDifferentDevice");
		Assert.True(GameRun.Until(() => { if (Shown(yes)) GameRun.Run("tap " + yes); return Shown("WinTMSta"); }));
		Assert.Equal("Dan", PlayerMng.GetInstance().MyPlayer.Name);
		GameRun.Run("tap WinTMSta");
		Assert.True(GameRun.Until(() => Seq is TownSeqObj));
	}

	[Fact]
	public void ABagOverItsSlotsRoutesToTheGoodsShop()
	{
		JObject inv = (JObject)ServerPlayer("1000000000000302", "Bea", "Warrior")["inv"];
		// A bag of size 1 holding two different consumables is over its slots, which sends the
		// login to the shop.
		inv["size"] = 1;
		inv["consumables"] = new JObject { ["consumable_Potion"] = 1, ["consumable_Bomb"] = 1 };
		Assert.True(StartTown("1000000000000302").IsInShop());
	}

	[Fact]
	public void ASavedManualDungeonRoutesToTheBattle()
	{
		// A saved currentDungeon on the server record sends the returning player to the battle
		// instead of town.
		ServerPlayer("1000000000000303", "Cid", "Warrior")["currentDungeon"] = JObject.Parse(
			@"{""id"":""dungeon_test"",""startTime"":""2026-01-01T00:00:00.000Z"",""travelTime"":0,""floorTime"":1,""currentFloor"":1,""battles"":[[[]]]}");
		Assert.True(StartTown("1000000000000303").IsInBattle());
	}

	// ---- 4. Facebook at the title
	[Fact]
	public void TheFacebookButtonLeavesTheTitleUsable()
	{
		NewStart();
		Assert.True(GameRun.Until(() => Shown("WinTMSta")));
		GameRun.Run("tap WinTMFac");
		Assert.True(GameRun.Until(() => !FacebookServiceLocator.GetService().IsLoggingIn));
		// the menu takes Start again once the login has ended
		Assert.True(GameRun.Until(() => { GameRun.Run("tap WinTMSta"); return Seq is PrologueSeqObj; }, 600));
		Assert.False(GameSave.IsPlayerIDValid());
	}

	// ---- 5. save data
	[Fact]
	public void ASecondRunReadsTheEncryptedSaveOfTheFirst()
	{
		NewStart();
		GameSave.PlayerID = "1000000000000501";
		GameSave.SetOption("BGM_OFF", true);
		GameSave.SetCounter("battles", 3);
		Assert.True(GameSave.Save());
		string file = File.ReadAllText(Path.Combine(GameRun.Data, "PelraniaPrefs.bin"));
		// The save must begin with the header and must not show option names as plain text.
		Assert.StartsWith("$1$pelrania$", file);
		Assert.DoesNotContain("BGM_OFF", file);

		GameRun.Start(GameRun.Data);
		Assert.True(GameRun.Until(() => Shown("WinTMSta")));
		Assert.Equal("1000000000000501", GameSave.PlayerID);
		Assert.True(GameSave.GetOption("BGM_OFF"));
		Assert.Equal(3, GameSave.GetCounter("battles"));
	}

	[Fact]
	public void EverySectionOfTheSaveComesBackFromItsFiles()
	{
		NewStart();
		GameSave.PlayerID = "1000000000000502";
		GameSave.SetDungeonProgress("dungeon", new Dictionary<string, object> { { "startTime", "2026-01-01T00:00:00.000Z" } });
		GameSave.SetReplica("partyList", new Dictionary<string, object> { { "1000000000000503", "s1" } });
		GameSave.SetEquippedEquipments(PlayerJob.Mage, new Dictionary<string, object> { { "rightHandID", "weapon_Staff" } });
		// Adds twelve events; only the last ten are kept, so e0 and e1 drop out while e11 stays.
		for (int i = 0; i < 12; i++) GameSave.AddDungeonEvent(new Dictionary<string, object> { { "key", "e" + i }, { "type", "Battle" } });
		Assert.True(GameSave.Save(true));
		// Dungeon events are written to their own file, which also begins with the header.
		Assert.StartsWith("$1$pelrania$", File.ReadAllText(Path.Combine(GameRun.Data, "PelraniaPrefs_Event.bin")));

		// Clearing first means every value checked below has to come back from the files.
		GameSave.Clear();
		Assert.True(GameSave.Load());
		Assert.Equal("1000000000000502", GameSave.PlayerID);
		Assert.Equal("2026-01-01T00:00:00.000Z", ((IDictionary)GameSave.GetDungeonProgress("dungeon"))["startTime"]);
		Assert.Equal("s1", ((IDictionary)GameSave.GetReplica("partyList"))["1000000000000503"]);
		Assert.Equal("weapon_Staff", ((IDictionary)GameSave.GetEquippedEquipments(PlayerJob.Mage))["rightHandID"]);
		// A job that was never given equipment comes back as null.
		Assert.Null(GameSave.GetEquippedEquipments(PlayerJob.Thief));
		Assert.False(GameSave.IsDungeonEventExistByKey("e1"));	// only the last ten are kept
		Assert.Equal("Battle", GameSave.SearchDungeonEventByKey("e11")["type"]);
	}

	[Fact]
	public void ASaveUnderTheSecondaryIdentifierLoadsAndOneUnderAnotherKeyGivesANewPlayer()
	{
		NewStart();
		string json = "{\"id\":\"1000000000000504\"}";
		// Load takes the save and event texts directly; a body encrypted under the secondary
		// identifier yields its player ID.
		Assert.True(GameSave.Load("$1$pelrania$" + solritor.Util.EncryptStr(json, IdentificationManager.GetSecondaryIdentifierWithHeader(), "pelrania", true), "{}"));
		Assert.Equal("1000000000000504", GameSave.PlayerID);
		// The same body under another key is not read as that player, so the client is left with
		// no valid player ID.
		GameSave.Load("$1$pelrania$" + solritor.Util.EncryptStr(json, "android_another", "pelrania", true), "{}");
		Assert.False(GameSave.IsPlayerIDValid());
	}

	// ---- 7. token refresh
	[Fact]
	public void TheTokenIsRefreshedFourHoursBeforeItExpires()
	{
		// A lifetime of four hours and five seconds puts the refresh point, four hours before
		// expiry, about five seconds after login.
		GameRun.World["tokenSeconds"] = 4 * 3600 + 5;
		try {
			GameRun.StartReturning("1000000000000701");
			string first = NetServiceLocator.GetService().Token;
			Assert.True(GameRun.Until(() => NetServiceLocator.GetService().Token != first));
			// The refreshed token must carry a new expiry more than four hours ahead.
			Assert.True(NetServiceLocator.GetService().TokenExpiration > DateTime.UtcNow.AddHours(4));
		}
		finally { GameRun.World.Remove("tokenSeconds"); }
	}
}
