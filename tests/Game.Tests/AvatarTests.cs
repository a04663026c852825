/*
 * Drives the whole game from outside, as a player would: each test starts it through GameRun, taps
 * named objects or screen points, types keys, and waits with GameRun.Until before checking the
 * current sequence, the in-game player data and the server's stored JSON in GameRun.State. The
 * helpers build on each other. Tap waits for an enabled collider, TapSprite turns a sprite
 * button's touch node into screen coordinates, and AnswerDialog, Editor and Confirm chain into the
 * avatar editor's decide-and-confirm path. Private fields are read by name through GameRun.Field
 * and GameRun.Get, so renaming such a field in the game breaks these tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Pelrania;
using Xunit;

public class AvatarTests
{
	/// <summary>
	/// Reaches non-public and static members; used to call GameServer's NewPlayer, which is not
	/// public.
	/// </summary>
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;


	/// <summary>
	/// Read afresh on every access, so a waiting lambda sees each change of sequence.
	/// </summary>
	static SequenceObj Seq { get { return SequenceMng.GetInstance().GetCurrentSequence(); } }

	static void Tap(string name)
	{
		// A tap sent before the object exists with an enabled Collider would hit nothing, so this
		// waits first; the name is the failure message, so a timed-out wait says which object was
		// missing.
		Assert.True(GameRun.Until(() => { UnityEngine.GameObject g = UnityEngine.GameObject.Find(name); UnityEngine.Collider c = g == null ? null : g.GetComponent<UnityEngine.Collider>(); return c != null && c.enabled; }), name);
		GameRun.Run("tap " + name);
	}

	// A sprite button's objects carry its sheet's node names: it is tapped where its touch node is on the screen.
	static void TapSprite(string name)
	{
		UnityEngine.GameObject g = null;
		Assert.True(GameRun.Until(() => {
			UICtrl c = UIMng.GetInstance().SearchControlByName(name);
			// The control's sprite and its input node's name are private fields; the touch node's
			// GameObject is what gets tapped.
			g = c == null ? null : ((solritor.Sprite)GameRun.Field(c, "spr_")).FindGameObject((string)GameRun.Field(c, "nodeNameInput_"));
			// The node must be active and the control must accept input, or the tap would be
			// ignored.
			return g != null && g.activeInHierarchy && c.IsInput();
		}), name);
		// Each layer has its own camera. The tap command counts y from the top, so the bottom-up
		// screen y is flipped: with a screen height of 1136, a point at y 100 is tapped at 1036.
		UnityEngine.Vector3 p = GameConst.GetCamera(g.layer).WorldToScreenPoint(g.transform.position);
		GameRun.Run("tap " + p.x + " " + (UnityEngine.Screen.height - p.y));
	}

	// Answers the open dialog with its first button (OK / Yes).
	static void AnswerDialog(DialogWindow w)
	{
		// Waits until the dialog is open and its fade has ended, then taps button index 0, named
		// "Btn" + the window's name_ + "_0".
		Assert.True(GameRun.Until(() => !w.IsDialogEnd() && w.IsDialogFadeEnd()));
		Tap("Btn" + GameRun.Field(w, "name_") + "_0");
		Assert.True(GameRun.Until(() => w.IsDialogEnd()));
	}

	static AvatarEditSeqObj Editor(AvatarEditSeqObj.MODE mode)
	{
		// Waits for both the sequence type and the mode, since the editor passes through several
		// modes (PROFILE, EDIT, CONFIRM).
		Assert.True(GameRun.Until(() => Seq is AvatarEditSeqObj && ((AvatarEditSeqObj)Seq).GetMode() == mode));
		return (AvatarEditSeqObj)Seq;
	}

	/// <summary>
	/// The edit scene's own copy of the player. MyPlayer keeps the old values until the edit is
	/// confirmed, which the re-edit test checks.
	/// </summary>
	static PlayerData Working(AvatarEditSeqObj s) { return (PlayerData)GameRun.Field(GameRun.Field(s, "editScene_"), "player_"); }

	// Decides the edit, answers Yes on the confirm screen and waits for the next sequence.
	static void Confirm(AvatarEditSeqObj s, Func<bool> next)
	{
		// "WinNDec" decides the edit and leads to the CONFIRM mode, whose dialog sits on the
		// confirm scene.
		Tap("WinNDec");
		Editor(AvatarEditSeqObj.MODE.CONFIRM);
		AnswerDialog((DialogWindow)GameRun.Field(GameRun.Field(s, "confScene_"), "dlgWin_"));
		Assert.True(GameRun.Until(next));
	}

	// A returning player (optionally owning an accessory) in the town opens the editor from the misc tab's button.
	static AvatarEditSeqObj EditFromTown(string id, string button, string ownedAccessory = null)
	{
		GameRun.Start();
		// The server's new-player record is changed before the game loads it, so the accessory is
		// owned from the start.
		JObject p = (JObject)typeof(GameServer).GetMethod("NewPlayer", Any).Invoke(null, new object[] { id, "Bob", "Warrior", "Male" });
		if (ownedAccessory != null) p["inv"]["accessoriesMap"][ownedAccessory] = 1;
		TownTests.StartInTown(id);
		// The misc tab is tapped by a fixed screen point, not by name.
		GameRun.Run("tap 576 1081");	// the misc tab
		TownTests.Tap(button);
		return Editor(AvatarEditSeqObj.MODE.EDIT);
	}

	[Fact]
	public void ANewPlayerMakesAnAvatarAndTheServerKeepsIt()
	{
		GameRun.Start();
		Tap("WinTMSta");
		AvatarEditSeqObj s = Editor(AvatarEditSeqObj.MODE.PROFILE);
		AvatarProfileScene prof = (AvatarProfileScene)GameRun.Field(s, "profScene_");

		// An empty name is refused with a message.
		Tap("WinNNex");
		DialogWindow dlg = (DialogWindow)GameRun.Field(prof, "dlgWin_");
		Assert.True(GameRun.Until(() => !dlg.IsDialogEnd()));
		Assert.Equal("MES_AvatarEdit_Confirm_NoName", dlg.GetDialogMessageID());
		AnswerDialog(dlg);
		Assert.True(GameRun.Until(() => prof.IsProfileViewing()));

		Tap("BtnNFrm");
		Assert.True(GameRun.Until(() => GameRun.Field(prof, "keyboard_") != null));
		GameRun.Run("type Alicx", "key Backspace", "type e", "key Return");	// a typo erased
		Assert.True(GameRun.Until(() => GameRun.Field(prof, "keyboard_") == null));
		Tap("BtnG01");
		Assert.True(GameRun.Until(() => prof.GetPlayerGender() == PlayerGender.Female));
		Tap("BtnJ01");
		Assert.True(GameRun.Until(() => prof.GetPlayerJob() == PlayerJob.Mage));
		Tap("WinNNex");
		s = Editor(AvatarEditSeqObj.MODE.EDIT);

		// Another hair part of the page shown, and another colour.
		AFLFaceData face = Working(s).FaceData;
		// Picks values that differ from the current ones, so the waits below can only pass after a
		// real change. For example, HairType 11 gives 11 % 8 == 3, so part 4 is chosen; colour 2
		// is chosen unless it is already 2, then 6.
		int part = face.HairType % 8 == 3 ? 4 : 3, color = face.HairColor == 2 ? 6 : 2;
		Tap("BtnMHai");
		TapSprite("BtnFS0" + part);
		// HairType % 8 is the part's position on the page shown.
		Assert.True(GameRun.Until(() => face.HairType % 8 == part));
		TapSprite("BtnFC0" + color);
		Assert.True(GameRun.Until(() => face.HairColor == color));
		Confirm(s, () => Seq is TitleSeqObj);

		Assert.True(GameSave.IsPlayerIDValid());
		// The server's stored record after the confirm; the name typed as "Alicx", Backspace, "e"
		// must arrive as "Alice".
		JObject p = (JObject)GameRun.State["players"][GameSave.PlayerID];
		Assert.Equal("Alice", (string)p["name"]);
		Assert.Equal("Mage", (string)p["job"]);
		Assert.Equal("Female", (string)p["gender"]);
		Assert.Equal(AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_F, face.HairType), (string)p["avatarParts"]["hairFront"]);
		Assert.Equal(color, (int)p["avatarParts"]["hairColor"]);
		Assert.Equal("town_Nappar", (string)p["location"]);

		Tap("WinTMSta");
		Assert.True(GameRun.Until(() => Seq is TownSeqObj && PlayerMng.GetInstance().MyPlayer != null));
		Assert.Equal("Alice", PlayerMng.GetInstance().MyPlayer.Name);

		// The opening: the attendant's lines are read, she asks to be walked up to, and taps on her bring the
		// avatar to her, which her next line answers.
		UnityEngine.GameObject nappar = null;
		// The assignment inside the lambda keeps the object once it has been found.
		Assert.True(GameRun.Until(() => (nappar = UnityEngine.GameObject.Find("EventNappar")) != null));
		EventNappar ev = nappar.GetComponent<EventNappar>();
		Read(ev, "MES_Opening_BuBu01");
		Read(ev, "MES_Opening_BuBu02");
		WalkUp(ev, "MES_Opening_BuBu03");
		// the second walk-up, to where she shows the town, ends the first part of the opening, which the server keeps
		Read(ev, "MES_Opening_BuBu03");
		WalkUp(ev, "MES_Opening_BuBu04");
		Read(ev, "MES_Opening_BuBu04");
		// p is the same server record read above, so this waits until the server has stored the
		// flag.
		Assert.True(GameRun.Until(() => (bool?)p["eventFlags"]["Opening1"] == true));
	}

	[Fact]
	public void ANewPlayerAndItsPartyOfTownsfolkWearTheirJobsFirstPieces()
	{
		// A returning player whose record comes from NewMageInNappar; its "id" is the key it
		// starts with.
		GameRun.StartReturning((string)GameRun.NewMageInNappar("2000000000000004")["id"]);	// with Ilsa the Warrior
		Tap("WinTMSta");
		// The party is complete only once both members have loaded.
		Assert.True(GameRun.Until(() => PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() == 2));
		PlayerData me = PlayerMng.GetInstance().MyPlayer, ilsa = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(1);
		Assert.Equal(new[] { "armor_ApprenticesArmor", "", "weapon_ApprenticesStaff" }, Worn(me));
		Assert.Equal(new[] { "armor_AdventurersArmor", "shield_WoodenShield", "weapon_BronzeSword" }, Worn(ilsa));
	}

	static string[] Worn(PlayerData p)
	{
		// An empty slot, or an equipment with a null ID, reads as "", so the arrays compare slot
		// by slot.
		return new[] { PlayerEquipSlot.Body, PlayerEquipSlot.LeftHand, PlayerEquipSlot.RightHand }.Select(s => p.GetEquip(s) == null ? "" : p.GetEquip(s).EquipmentID ?? "").ToArray();
	}

	// Taps the attendant until the avatar reaches her and her next line shows.
	static void WalkUp(EventTown ev, string id)
	{
		Assert.True(GameRun.Until(() => {
			// Every other avatar except the attendant is moved 2000 units left of the camera on
			// each try, so the tap on World/root reaches her.
			foreach (AvatarController a in AvatarController.avatarControllers)	// every test's player stays in the first town: the others off screen
				if (a.tag != "MyAvatar" && a != AvatarController.myAttendant)
					a.transform.localPosition = new UnityEngine.Vector3(GameConst.worldCamera.transform.position.x - 2000, a.transform.localPosition.y, a.transform.localPosition.z);
			GameRun.Run("tap World/root");	// the attendant
			// Up to 600 tries, each one a new tap.
			return Line(ev) == id;
		}, 600), id);
	}

	// The line that the town event's attendant shows (null when none).
	static string Line(EventTown ev)
	{
		MessageWindow mw = GameRun.Get<MessageWindow>(ev, "mw_");
		// An ended window counts as no line, so Read can tell when a line is finished.
		return mw == null || mw.isEnd ? null : mw.GetMessage();
	}

	// Waits for the attendant's line and taps her window through its pages.
	static void Read(EventTown ev, string id)
	{
		Assert.True(GameRun.Until(() => Line(ev) == id), id);
		Assert.True(GameRun.Until(() => {
			// Taps the window, named "Win" + its DialogWindow's name_, and waits 20 frames before
			// checking again, for at most 100 rounds, until the line changes.
			if (Line(ev) == id) GameRun.Run("tap Win" + GameRun.Field(GameRun.Get<MessageWindow>(ev, "mw_").dw, "name_"), "wait 20");
			return Line(ev) != id;
		}, 100), id);
	}

	[Fact]
	public void ReEditingFromTheTownSendsTheNewFace()
	{
		AvatarEditSeqObj s = EditFromTown("1000000000000501", "WinMMAvatarReedit");
		Tap("BtnMHai");
		TapSprite("BtnFC05");
		Assert.True(GameRun.Until(() => Working(s).FaceData.HairColor == 5));
		Assert.NotEqual(5, PlayerMng.GetInstance().MyPlayer.FaceData.HairColor);
		Confirm(s, () => Seq is TownSeqObj && ((TownSeqObj)Seq).IsInTown());

		Assert.Equal(5, (int)GameRun.State["players"]["1000000000000501"]["avatarParts"]["hairColor"]);
		Assert.Equal(5, PlayerMng.GetInstance().MyPlayer.FaceData.HairColor);
	}

	[Fact]
	public void AccessorySettingWearsAnOwnedAccessory()
	{
		AvatarEditSeqObj s = EditFromTown("1000000000000502", "WinMMAccessorySet", "accessory_Cape");
		Tap("BtnAMEyb");	// back
		TapSprite("BtnACS00");
		Assert.True(GameRun.Until(() => Working(s).GetAccessory(PlayerAccessorySlot.Back) == "accessory_Cape"));
		Tap("BtnAMBD");		// body equipment hidden
		Assert.True(GameRun.Until(() => !Working(s).BodyEquipDisp));
		Confirm(s, () => Seq is TownSeqObj && ((TownSeqObj)Seq).IsInTown());

		JObject p = (JObject)GameRun.State["players"]["1000000000000502"];
		Assert.Equal("accessory_Cape", (string)p["accessories"]["Back"]);
		Assert.False((bool)p["isBodyEquipDisp"]);
		Assert.Equal("accessory_Cape", PlayerMng.GetInstance().MyPlayer.GetAccessory(PlayerAccessorySlot.Back));
		Assert.False(PlayerMng.GetInstance().MyPlayer.BodyEquipDisp);
	}

	[Fact]
	public void TheMiscMenusLinksOpenTheirPages()
	{
		TownTests.StartInTown("1000000000000503");
		GameRun.Run("tap 576 1081");	// the misc tab
		// Console output is captured so that the game's "OpenURL: <url>" log lines can be counted;
		// the original writer is put back in finally even when an assertion throws.
		System.IO.TextWriter o = Console.Out;
		System.IO.StringWriter w = new System.IO.StringWriter();
		Console.SetOut(System.IO.TextWriter.Synchronized(w));
		try {
			foreach (string b in new[] { "WinMMPlayingGuide", "WinMMOfficialPage", "WinMMPolicy", "WinMMUserPolicy", "WinMMPrivacyPolicy", "WinMMFund", "WinMMTrading" }) {
				// The count before the tap; each link must add one line.
				int n = Regex.Matches(w.ToString(), "OpenURL").Count;
				// Checked here because Policy is the last button on the top menu. The buttons
				// after it are on its sub-menu, and tapping Policy opens that sub-menu without
				// logging a URL.
				if (b == "WinMMPolicy") {	// on the top menu: no accessory setting for a player who owns none, re-edit offered
					Assert.False(UIMng.GetInstance().SearchControlByName("WinMMAccessorySet").IsInput());
					Assert.True(UIMng.GetInstance().SearchControlByName("WinMMAvatarReedit").IsInput());
				}
				TownTests.Tap(b);
				if (b != "WinMMPolicy") Assert.True(GameRun.Until(() => Regex.Matches(w.ToString(), "OpenURL").Count > n), b);	// Policy opens the sub-menu
			}
		}
		finally { Console.SetOut(o); }
		// Six URLs in tap order, one for each button except Policy.
		Assert.Equal(new[] { GameConst.PLAYING_GUIDE_URL, GameConst.OFFICIAL_PAGE_URL, GameConst.USER_POLICY_URL, GameConst.PRIVACY_POLICY_URL, GameConst.FUND_URL, GameConst.TRADING_URL },
			Regex.Matches(w.ToString(), "OpenURL: (.*)").Cast<Match>().Select(m => m.Groups[1].Value.Trim()));
	}

	// A new player's profile, with the name typed in its form and the keyboard closed.
	static AvatarProfileScene TypeName(string name, out AvatarEditSeqObj s)
	{
		GameRun.Start();
		Tap("WinTMSta");
		s = Editor(AvatarEditSeqObj.MODE.PROFILE);
		AvatarProfileScene prof = (AvatarProfileScene)GameRun.Field(s, "profScene_");
		Tap("BtnNFrm");
		Assert.True(GameRun.Until(() => GameRun.Field(prof, "keyboard_") != null));
		// Return ends the edit, which must close the keyboard.
		GameRun.Run("type " + name, "key Return");
		Assert.True(GameRun.Until(() => GameRun.Field(prof, "keyboard_") == null));
		return prof;
	}

	[Fact]
	public void ForbiddenNamesMatchAnyCaseAnywhere()
	{
		AvatarEditSeqObj s;
		// The check must ignore case and find the word inside a longer name.
		AvatarProfileScene prof = TypeName("MrIDIOT", out s);	// the shipped list's "idiot", in another case, inside the name
		Tap("WinNNex");
		DialogWindow dlg = (DialogWindow)GameRun.Field(prof, "dlgWin_");
		Assert.True(GameRun.Until(() => !dlg.IsDialogEnd()));
		Assert.Equal("MES_AvatarEdit_Confirm_ForbiddenName", dlg.GetDialogMessageID());
		AnswerDialog(dlg);
		Assert.True(GameRun.Until(() => prof.IsProfileViewing()));
		Assert.Equal(AvatarEditSeqObj.MODE.PROFILE, s.GetMode());
	}

	[Fact]
	public void ANameWithAnUnclosedAngleBracketIsTypedAndShown()
	{
		AvatarEditSeqObj s;
		// The name must come back unchanged, with no markup stripping.
		AvatarProfileScene prof = TypeName("Al<ice", out s);	// a '<' that no '>' closes, shown as it is typed
		Assert.Equal("Al<ice", GameRun.Get<AvatarProfileName>(prof, "name_").GetPlayerName());
	}

	[Fact]
	public void AFaceSurvivesTheServersFormat()
	{
		AFLFaceData a = new AFLFaceData();
		// Values chosen across the fields' ranges, including 0 and 127, so that each field is
		// checked through the round trip.
		a.FacelineType = 5; a.FacelineColor = 7; a.HairType = 31; a.HairColor = 6;
		a.EyebrowType = 11; a.EyeType = 19; a.NoseType = 13; a.MouthType = 19;
		a.EyebrowX = 0; a.EyebrowY = 10; a.EyebrowRotate = 3; a.EyebrowScale = 9;
		a.EyeX = 1; a.EyeY = 9; a.EyeRotate = 7; a.EyeScale = 2;
		a.NoseY = 4; a.NoseScale = 6; a.MouthY = 8; a.MouthScale = 1;
		a.BodyHeight = 0; a.BodyBuild = 127;
		a.AccessoryTypes.Add(0);
		a.AccessoryTypes.Add(12);
		Dictionary<string, object> d = new Dictionary<string, object>();
		PlayerDataHelper.SerializeFace(d, a);
		Assert.Equal("hair_00_front", d["hairFront"]);

		AFLFaceData b = new AFLFaceData();
		// The face passes through real JSON text, as a server reply would, before it is parsed
		// into a fresh AFLFaceData.
		PlayerDataHelper.ParseFace(b, (System.Collections.IDictionary)MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(d)));
		Assert.True(a.IsParamEqual(b));
	}

	[Fact]
	public void EquipmentFromTheServerTakesItsMasterData()
	{
		GameRun.Start();
		Tap("WinTMSta");
		// ParseEquipment looks up master data, so the data has to be loaded first.
		Assert.True(GameRun.Until(() => DataLoader.IsLoaded()));
		EquipmentData e = EquipmentData.ParseEquipment((IDictionary<string, object>)MiniJSON.Json.Deserialize(
			"{\"id\":\"weapon_ApprenticesStaff\",\"key\":\"k7\",\"level\":3,\"essence\":\"light\",\"skills\":[\"skill_Slash\"]}"), false);
		Assert.Equal("k7", e.EquipmentKey);
		Assert.True(e.IsWeapon() && e.TwoHanded);
		Assert.Equal(EquipmentItemType.Staff, e.Type);
		Assert.Equal(3, e.Level);
		Assert.Equal(Essence.Light, e.Essence);
		Assert.Equal(new[] { "skill_Slash" }, e.Skills);
		Assert.Equal("weapon_ApprenticesStaff", e.ResourceName);

		// An entry with only an id still gets its price and resource name, while IsValidID is
		// false for it.
		EquipmentData a = EquipmentData.ParseEquipment(new Dictionary<string, object> { { "id", "accessory_Cape" } }, false);
		Assert.False(a.IsValidID());
		Assert.Equal(50, a.Price);
		Assert.Equal("accessory_Cape", a.ResourceName);
	}
}
