/*
 * Drives the running game through its town shops, mailbox, options and inventory the way a player
 * would, by tapping named controls and answering dialogs, and checks both the client's inventory
 * and the server's stored record of the player. Each test gives a player a stored record through
 * InTown, which starts that player in town, sets the shops' unlock flags, merges the given JSON
 * into the stored inventory and waits for a getinventory round trip so the client holds the same
 * data. Enter then walks into a spot. The helpers Tap, Row, Shown, Dialog and At each wait through
 * GameRun.Until for the control or step they need, reading private fields such as step_, items_
 * and name_ by name. The last two tests call the inventory and bazaar rules directly, with no UI.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Pelrania;
using Xunit;

public class ShopTests
{
	// ---- helpers: the shop's own fields, taps that wait for the control
	static TownSeqObj Town { get { return (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence(); } }

	// A returning player in town whose stored inventory gets the given additions; the client reads it back by getinventory.
	static void InTown(string id, string inv)
	{
		// Several tests edit the stored record and then call InTown again, which is how those
		// edits reach the client.
		TownTests.StartInTown(id);
		foreach (string f in new[] { "TutoAlchemist", "OpenGuild", "OpenBazaar", "OpenBattleLeague", "OpenHidingShop" }) EventFlag.Set(f, true);	// the shops' story unlocks
		((JObject)GameRun.Stored(id)["inv"]).Merge(JObject.Parse(inv));
		// The request's callback sets the flag, and Until keeps running the game until the flag is
		// true. If it never becomes true, Until returns false and the assertion fails the test.
		bool done = false;
		NetRequest r = NetRequestFactory.BuildGetInventoryRequest(id);
		r.Callback += x => done = true;
		NetServiceLocator.GetService().SendRequest(r);
		Assert.True(GameRun.Until(() => done));
	}

	// Taps the spot in town and Enter in its dialog, as a person does.
	static ShopSceneBase Enter(SpotType spot)
	{
		// Spot controls are named WinAtari_ followed by the SpotType member's name, for example
		// WinAtari_GoodsShop.
		TownTests.Tap("WinAtari_" + spot);
		DialogWindow d = Town.GetTownScene().GetDlgWin();
		Assert.True(GameRun.Until(() => d.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot));
		// The Enter button's name is built from the dialog's private name_ field, with _0 added
		// for its first button.
		TownTests.Tap("Btn" + GameRun.Field(d, "name_") + "_0");
		// The shop only counts as entered once GetShopScene returns a type derived from
		// ShopSceneBase, not the base type itself, and its state_ reads Main.
		Assert.True(GameRun.Until(() => Town.GetShopScene().GetType() != typeof(ShopSceneBase) && GameRun.Field(Town.GetShopScene(), "state_").ToString() == "Main"));
		return Town.GetShopScene();
	}

	// From the top menu: a craft slot's menu, pay to hurry its craft (gold falls to goldAfter), then claim it when done.
	static void HurryAndClaim(ShopSceneBase shop, string slot, int goldAfter)
	{
		// goldAfter is compared exactly, so the caller passes the balance left after the hurry
		// fee; the alchemist test passes 40, which is 90 minus 50.
		At(shop, "TopMenu");
		Tap(slot);
		// WinSSMDec is the slot menu's decide button, and the first dialog after it confirms the
		// hurry.
		Tap(Shown("WinSSMDec"));
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == goldAfter), "hurried");
		// A second dialog follows once the gold has been taken, and it is answered with button 0
		// as well.
		Dialog(0);
		// After the hurry the shop may go back to TopMenu or go straight to Make_Processed. From
		// TopMenu the slot has to be tapped again before the decide button claims the item.
		Assert.True(GameRun.Until(() => GameRun.Field(shop, "step_").ToString() == "TopMenu" || GameRun.Field(shop, "step_").ToString() == "Make_Processed"), "done");
		if (GameRun.Field(shop, "step_").ToString() == "TopMenu") Tap(slot);
		Tap(Shown("WinSSMDec"));
	}

	/// <summary>
	/// Compares the ToString of step_, which is the member's name when step_ is an enum. The step
	/// also serves as the failure message.
	/// </summary>
	static void At(ShopSceneBase shop, string step) { Assert.True(GameRun.Until(() => GameRun.Field(shop, "step_").ToString() == step), step); }

	static void Tap(string name)
	{
		// Every tap is followed by the script command wait 2, so the next check sees what the tap
		// caused.
		TownTests.Tap(name);
		GameRun.Run("wait 2");
	}
	/// <summary>
	/// Taps a screen point through the same script runner instead of a control name.
	/// </summary>
	static void TapPoint(int x, int y) { GameRun.Run("tap " + x + " " + y, "wait 2"); }

	// The list row of the item (with that quantity in a quantity list), or of the job in the church's list.
	static string Row(object list, string itemID, int quantity = 0)
	{
		// Polls the list's items_ array until a row matches. A row matches on its item ID, or,
		// when its item ID is empty, on its job's name, which is how the church rows are found.
		// The first match wins.
		string name = null;
		Assert.True(GameRun.Until(() => {
			foreach (ShopStockItem i in (ShopStockItem[])GameRun.Field(list, "items_")) {
				// A quantity of 0 accepts any row. Otherwise only the row holding that quantity
				// matches; Row(list, "consumable_Potion", 2) picks the row for two in a quantity
				// picker. The name returned is winModifiedName_, the control to tap.
				if ((i.GetItemID() == itemID || i.GetItemID() == "" && i.GetJob().ToString() == itemID) && (quantity == 0 || i.GetItemQuantity() == quantity)) { name = (string)GameRun.Field(i, "winModifiedName_"); return true; }
			}
			return false;
		}), itemID);
		return name;
	}

	// The shown control whose name starts so.
	static string Shown(string prefix)
	{
		// Scans every control that UIMng holds and keeps the last one whose name starts with the
		// prefix and that is both displayed and taking input. So, unlike Row, a later match
		// replaces an earlier one.
		string name = null;
		Assert.True(GameRun.Until(() => {
			foreach (UICtrl c in (IEnumerable<UICtrl>)GameRun.Field(UIMng.GetInstance(), "ctrls_")) {
				string nm = (string)GameRun.Field(c, "name_");
				if (nm.StartsWith(prefix) && c.IsDisp() && c.IsInput()) name = nm;
			}
			return name != null;
		}), prefix);
		return name;
	}

	// The newest dialog's button n (0 = Yes/OK, 1 = No); its text.
	static string Dialog(int n = -1)
	{
		string btn = null;
		Assert.True(GameRun.Until(() => {
			foreach (UICtrl c in (IEnumerable<UICtrl>)GameRun.Field(UIMng.GetInstance(), "ctrls_")) {
				string nm = (string)GameRun.Field(c, "name_");
				if (nm.StartsWith("BtnDlg") && nm.EndsWith("_" + System.Math.Max(n, 0)) && c.IsDisp() && c.IsInput()) btn = nm;
			}
			return btn != null;
		}), "dialog");
		// The text comes from the shop scene's dlgWin_ and is read before the tap, so it belongs
		// to the dialog being answered. When dlgWin_ is null the text is null, and the mailbox
		// tests ignore it.
		DialogWindow d = (DialogWindow)GameRun.Field(Town.GetShopScene(), "dlgWin_");
		string text = d == null ? null : (string)GameRun.Field(d, "text_");
		if (n >= 0) Tap(btn);
		return text;
	}

	// ---- jobs

	[Fact]
	public void GoodsShopBuyTakesThePriceAndSellPaysHalf()
	{
		// Starts with 100 gold; Holy Water's price of 30 leaves 70 after the purchase.
		InTown("1000000000000701", @"{""gold"":100,""consumables"":{""consumable_Potion"":3}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		// WinSMSel00 is the first entry of the shop's top menu, and WinSMSel01, used below, is the
		// second.
		Tap("WinSMSel00");
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_HolyWater"));
		Dialog(0);
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(70, InventoryData.Inventory.Gold);
		// The server's stored record must show the purchase too, not only the client's copy.
		Assert.Equal(1, (int)GameRun.Stored("1000000000000701")["inv"]["consumables"]["consumable_HolyWater"]);
		// back to the menu, then sell two potions at half their price of 10
		Tap("WinNRet");
		Tap("WinSMSel01");
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_Potion"));
		// The second Row call finds the row for a quantity of two in the picker. Two potions at
		// half of 10 pay 5 each, so gold goes from 70 to 80 and one potion of three is left.
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_Potion", 2));
		Dialog(0);
		At(shop, "GoodsShop_ItemSellSelect");
		Assert.Equal(80, InventoryData.Inventory.Gold);
		Assert.Equal(1, InventoryData.Inventory.GetPossessNum("consumable_Potion"));
	}

	[Fact]
	public void BuyingIntoAFullBagOffersFiveSlotsForHundredGoldAndShortGoldIsRefused()
	{
		// With a size of 2, the potion and the herb already fill the bag, so buying a Bomb
		// triggers the slot offer.
		InTown("1000000000000702", @"{""gold"":130,""size"":2,""consumables"":{""consumable_Potion"":1}}");	// and town.json's herb
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		Tap("WinSMSel00");
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_Bomb"));
		// The two dialogs accepted here grow the bag by five slots, from 2 to 7, and take 100
		// gold, from 130 down to 30.
		Dialog(0);
		Dialog(0);
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(7, InventoryData.Inventory.SlotNum);
		Assert.Equal(30, InventoryData.Inventory.Gold);
		// The new size is written to the server's stored record as well as to the client's
		// SlotNum.
		Assert.Equal(7, (int)GameRun.Stored("1000000000000702")["inv"]["size"]);
		// Holy Water costs 30: the first takes the last gold, the second is refused
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_HolyWater"));
		Dialog(0);
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(0, InventoryData.Inventory.Gold);
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_HolyWater"));
		// The second Holy Water is refused with the gold-shortage text, which Dialog returns while
		// it taps OK.
		Assert.Equal(TextMng.GetTextObj("MES_GoodsShop_Confirm_Buy_GoldShortage").GetDispText(0), Dialog(0));
		At(shop, "GoodsShop_ItemBuySelect");
		// Only one Holy Water was stored, so the refused purchase changed nothing on the server.
		Assert.Equal(1, (int)GameRun.Stored("1000000000000702")["inv"]["consumables"]["consumable_HolyWater"]);
	}

	[Fact]
	public void BundleSellPaysHalfOfEveryChosenStack()
	{
		string id = "1000000000000709";
		InTown(id, @"{""gold"":0,""consumables"":{""consumable_Potion"":3},""ingredients"":{""ingredient_Herb"":4}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		Tap("WinSMSel01");
		// WinNBnSe switches the sell list to choosing several stacks, and WinNBnSeE ends that
		// choice.
		Tap("WinNBnSe");
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_Potion"));
		Tap(Row(GameRun.Field(shop, "stockList_"), "ingredient_Herb"));
		Tap("WinNBnSeE");
		Dialog(0);
		// 3 x ceil(10 / 2) + 4 x ceil(4 / 2)
		Assert.True(GameRun.Until(() => (int)GameRun.Stored(id)["inv"]["gold"] == 23), "gold " + GameRun.Stored(id)["inv"]["gold"]);
		// The stored record is checked first, then the client; both must reach 23, which is 15 for
		// the potions plus 8 for the herbs.
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 23));
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_Herb"));
	}

	[Fact]
	public void TheAlchemistMakesAPotionFromItsRecipeHurriesItForGoldAndHandsItOver()
	{
		string id = "1000000000000710";
		// Two herbs, as the potion recipe asks, and 100 gold for a fee of 10.
		InTown(id, @"{""gold"":100,""consumables"":{},""ingredients"":{""ingredient_Herb"":2}}");
		ShopSceneBase shop = Enter(SpotType.Alchemist);
		Tap("WinSMSel00");
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_Potion"));
		// The first tap opens the potion's row, and the second picks a quantity of 1.
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_Potion", 1));
		Dialog(0);
		// the fee is the price; the two herbs of the recipe are used up
		Assert.True(GameRun.Until(() => GameRun.Stored(id)["inv"]["synthesisResults"].HasValues), "started");
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 90), "fee");
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_Herb"));
		// The hurry costs 50, so the gold expected afterwards is 90 minus 50, which is 40.
		HurryAndClaim(shop, "WinSMSel00", 40);
		Assert.True(GameRun.Until(() => (int?)GameRun.Stored(id)["inv"]["consumables"]["consumable_Potion"] == 1), "claimed");
		// After the claim, the craft's entry is gone from synthesisResults.
		Assert.False(GameRun.Stored(id)["inv"]["synthesisResults"].HasValues);
	}

	// TutoAlchemist gathers a Holy Extract and an Ocean Droplet for Holy Water: the alchemist's recipe step lists the two, and
	// its craft uses them up
	[Fact]
	public void TheAlchemistMakesHolyWaterOfAHolyExtractAndAnOceanDroplet()
	{
		string id = "1000000000000621";
		InTown(id, @"{""ingredients"":{""ingredient_HolyExtract"":1,""ingredient_OceanDroplet"":1}}");
		ShopSceneBase shop = Enter(SpotType.Alchemist);
		Tap("WinSMSel00");
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_HolyWater"));
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_HolyWater", 1));
		// The quantity tap leads to Make_ItemRecipe, whose list rows are the recipe's ingredients
		// and not the shop's stock.
		At(shop, "Make_ItemRecipe");
		ShopStockItem[] rows = (ShopStockItem[])GameRun.Field(GameRun.Field(shop, "stockList_"), "items_");
		// The first two rows must be the Holy Extract and then the Ocean Droplet, in that order.
		Assert.Equal(new[] { "ingredient_HolyExtract", "ingredient_OceanDroplet" }, new[] { rows[0].GetItemID(), rows[1].GetItemID() });
		Dialog(0);
		Assert.True(GameRun.Until(() => GameRun.Stored(id)["inv"]["synthesisResults"].HasValues), "started");
		// Used-up ingredients are removed from the stored record as keys (null), not left at 0.
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_HolyExtract"]);
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_OceanDroplet"]);
	}

	// The list's n-th row (a fusion's two material slots).
	static string RowAt(object list, int n)
	{
		// Waits until items_ is long enough and the entry at n is not null, since the fusion slots
		// may fill after the step begins.
		Assert.True(GameRun.Until(() => ((ShopStockItem[])GameRun.Field(list, "items_")).Length > n && ((ShopStockItem[])GameRun.Field(list, "items_"))[n] != null));
		return (string)GameRun.Field(((ShopStockItem[])GameRun.Field(list, "items_"))[n], "winModifiedName_");
	}

	[Fact]
	public void TheBlacksmithMakesStrengthensDowngradesAndFusesAndHandsOverTheStrengthenedPiece()
	{
		string id = "1000000000000713";
		InTown(id, @"{""gold"":100,""ingredients"":{""ingredient_IronOre"":3,""ingredient_Coal"":1,""ingredient_PhilosStone_2"":1},""equipment"":{""k1"":{""id"":""weapon_BronzeSword"",""key"":""k1""},
			""k2"":{""id"":""weapon_BronzeKnife"",""key"":""k2""},""k3"":{""id"":""shield_WoodenShield"",""key"":""k3""},""k4"":{""id"":""shield_WoodenShield"",""key"":""k4""}}}");
		ShopSceneBase shop = Enter(SpotType.Blacksmith);
		object list = GameRun.Field(shop, "stockList_");
		// Each craft started adds an entry here: 1 after making, 2 after strengthening, 3 after
		// downgrading and 4 after fusing. The claim at the end takes one away, back to 3.
		JObject slots = (JObject)GameRun.Stored(id)["inv"]["synthesisResults"];
		// make a sword of its recipe (iron ore, coal) for its price of 10
		Tap("WinSMSel00");
		Tap(Row(list, "weapon_BronzeSword"));
		Dialog(0);
		// The sword costs 10, so the gold goes from 100 to 90. It uses one of the three iron ores
		// and the only coal.
		Assert.True(GameRun.Until(() => slots.Count == 1 && InventoryData.Inventory.Gold == 90), "made");
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_Coal"]);
		// strengthen the sword two levels: 10% of 2 x 10, one iron ore a level
		At(shop, "TopMenu");
		Tap("WinSMSel01");
		Tap(Row(list, "weapon_BronzeSword"));
		Tap(Row(list, "weapon_BronzeSword", 2));
		Dialog(0);
		// Strengthening by two levels costs 10% of 2 x 10, which is 2, leaving 88. It uses the two
		// remaining iron ores, so the key goes away.
		Assert.True(GameRun.Until(() => slots.Count == 2 && InventoryData.Inventory.Gold == 88), "strengthened");
		// The sword leaves the stored equipment while it is being strengthened.
		Assert.Null(GameRun.Stored(id)["inv"]["equipment"]["k1"]);
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_IronOre"]);
		// a piece of the lowest rarity cannot be downgraded; the rarer knife can, for half its price
		At(shop, "TopMenu");
		Tap("WinSMSel02");
		Tap(Row(list, "shield_WoodenShield"));
		// Dialog returns the refusal text shown for the wooden shield and taps OK; the knife below
		// is then accepted.
		Assert.Equal(TextMng.GetTextObj("MES_Blacksmith_Confirm_Decline_Unable").GetDispText(0), Dialog(0));
		Tap(Row(list, "weapon_BronzeKnife"));
		Dialog(0);
		// The knife's downgrade costs half of 10, which is 5, so the gold goes from 88 to 83.
		Assert.True(GameRun.Until(() => slots.Count == 3 && InventoryData.Inventory.Gold == 83), "downgraded");
		// fuse two shields (the second is one of the first's kind, not itself) for both prices and the stone of their rarities (1 + 1):
		// the preview, then the craft
		At(shop, "TopMenu");
		Tap("WinSMSel03");
		// Fusion slot 0 is opened and filled with a wooden shield. Slot 1 is then tapped twice
		// before the decide button opens the preview.
		Tap(RowAt(list, 0));
		Tap(Row(list, "shield_WoodenShield"));
		Tap(RowAt(list, 1));
		Tap(RowAt(list, 1));
		Tap(Shown("WinSSMDec"));
		At(shop, "Synthesis_ItemPreview");
		Tap(Shown("WinSSMDec"));
		Dialog(0);
		// The fusion costs both shields' prices, 10 + 10, so the gold goes from 83 to 63.
		Assert.True(GameRun.Until(() => slots.Count == 4 && InventoryData.Inventory.Gold == 63), "fused");
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_PhilosStone_2"]);
		// hurry the strengthening for 50 gold and take the sword back two levels up
		HurryAndClaim(shop, "WinSMSel01", 13);
		Assert.True(GameRun.Until(() => GameRun.Stored(id)["inv"]["equipment"]["k1"] != null), "claimed");
		// The claimed sword is back under its key k1 at level 2.
		Assert.Equal(2, (int)GameRun.Stored(id)["inv"]["equipment"]["k1"]["level"]);
		Assert.Equal(3, slots.Count);
	}

	[Fact]
	public void NapparsWorkshopMakesTheBucklerOfCoalAndIronOre()
	{
		string id = "1000000000000720";
		InTown(id, @"{""gold"":80,""ingredients"":{""ingredient_Coal"":1,""ingredient_IronOre"":1}}");
		ShopSceneBase shop = Enter(SpotType.Blacksmith);
		Tap("WinSMSel00");
		Tap(Row(GameRun.Field(shop, "stockList_"), "shield_Buckler"));	// the Warrior's piece that TutoWorkShop asks for
		Dialog(0);
		// The Buckler's price of 30 takes the gold from 80 to 50.
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 50), "made");	// its price of 30
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_Coal"]);
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_IronOre"]);
		// The hurry's 50 leaves 0, which is why goldAfter is 0.
		HurryAndClaim(shop, "WinSMSel00", 0);
		// Equipment keys are made when the item is granted, so the Buckler is found by its id
		// across all equipment entries.
		Assert.True(GameRun.Until(() => ((JObject)GameRun.Stored(id)["inv"]["equipment"]).Properties().Any(x => (string)x.Value["id"] == "shield_Buckler")), "claimed");
	}

	[Fact]
	public void WhileTheBucklerIsMadeTheAttendantsPresentGivesTheFiftyGoldOfAHurry()
	{
		string id = "1000000000000721";
		InTown(id, @"{""gold"":0}");
		// the story up to TutoWorkShop, and the Buckler in the workshop's first slot for an hour
		foreach (string f in new[] { "TutoWorkShopMaking", "TutoWorkShopComplete", "TutoEquip" }) ((JObject)GameRun.Stored(id)["eventFlags"]).Remove(f);
		// (its end time as text: a parsed date loses its milliseconds' trailing 0s, and the client reads a time not of 24 characters as none, a finished Buckler)
		GameRun.Stored(id)["inv"]["synthesisResults"]["shop_Nappar_WorkShop_Synthesis_1"] = new JObject { ["resultID"] = "shield_Buckler", ["quantity"] = 1, ["equipment"] = new JArray(),
			["endTime"] = System.DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") };
		// The record was edited behind the client, so the player is started again to read it
		// before WinTMSta is tapped.
		GameRun.StartReturning(id);
		TownTests.Tap("WinTMSta");
		// her lines, "I want it now", the present's OK
		string now = TextMng.GetTextObj("MES_Tuto_WorkShop_choice").GetDispText(1), got = TextMng.GetTextObj("MES_ReceiveGold").GetDispText(0).Split('$')[0];
		Assert.True(GameRun.Until(() => {
			// Each round answers the choice with button 1, the gold message with OK, and otherwise
			// taps the dialog window to move the lines on. The loop runs until TutoWorkShopMaking
			// is set, with 600 as Until's limit.
			GameRun.Run("when \"" + now + "\" tap BtnDlg*_1", "when \"" + got + "\" tap BtnDlg*_0", "unless \"" + now + "\" tap MessageWindow/DialogWindow/WinDlg*", "wait 10");
			return EventFlag.Get("TutoWorkShopMaking");
		}, 600), "scene");
		// The gold goes from 0 to 50 on both the client and the stored record, and the present is
		// marked as given.
		Assert.Equal(50, InventoryData.Inventory.Gold);
		Assert.Equal(50, (int)GameRun.Stored(id)["inv"]["gold"]);
		Assert.Contains("present_TutoReduction", PlayerMng.GetInstance().MyPlayer.PresentFlags);
	}

	[Fact]
	public void TheBazaarListsAnItemWithdrawsItBuysAnotherPlayersListingAndASlot()
	{
		string id = "1000000000000714";
		// Starts with 500 gold and three potions, with no listing slot in this town.
		InTown(id, @"{""gold"":500,""consumables"":{""consumable_Potion"":3}}");
		ShopSceneBase shop = Enter(SpotType.Bazaar);
		object list = GameRun.Field(shop, "stockList_");
		Tap("WinSMSel01");
		At(shop, "Bazaar_ItemOfferList");
		// no slot yet in this town: the first costs 50 (shop.json)
		Tap(Shown("WinSSIBDec_"));
		Dialog(0);
		// The slot costs 50, taking the gold from 500 to 450, and the stored count for town_Nappar
		// becomes 1.
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 450), "slot");
		Assert.Equal(1, (int)GameRun.Stored(id)["exchangeSlotMap"]["town_Nappar"]);
		Dialog(0);
		At(shop, "Bazaar_ItemOfferList");
		// list the three potions at the opening price (their price of 10 each), then withdraw them
		Tap(RowAt(list, 0));
		Tap(Row(list, "consumable_Potion"));
		Tap(Shown("WinSSMDec"));
		Dialog(0);
		// Listing the potions removes their key from the stored inventory.
		Assert.True(GameRun.Until(() => GameRun.Stored(id)["inv"]["consumables"]["consumable_Potion"] == null), "listed");
		// GameRun.State["exchange"] is the server's listing table, keyed by listing id. This finds
		// the one whose sellerID is this player.
		JProperty mine = ((JObject)GameRun.State["exchange"]).Properties().First(x => (string)x.Value["sellerID"] == id);
		// Three potions at 10 each give an opening price of 30.
		Assert.Equal(30, (int)mine.Value["price"]);
		At(shop, "Bazaar_ItemOfferList");
		Tap(Row(list, "consumable_Potion"));
		Dialog(0);
		Assert.True(GameRun.Until(() => (int?)GameRun.Stored(id)["inv"]["consumables"]["consumable_Potion"] == 3), "withdrawn");
		// Withdrawing gives back all three potions and deletes the listing from the table.
		Assert.Null(GameRun.State["exchange"][mine.Name]);
		// another player's two listings (his sword a +3, listed through the server): sorted by attack (the sword's, the shield's none) down and up,
		// then the sword bought for its price
		GameRun.Stored("1000000000000002")["inv"]["equipment"]["ks1"] = JObject.Parse(@"{""id"":""weapon_BronzeSword"",""key"":""ks1"",""level"":3}");
		GameRun.Server("world/offerexchangeitem?id=1000000000000002&townname=town_Nappar&itemid=weapon_BronzeSword&key=ks1&quantity=1&price=100");
		// The shield's listing is written straight into the table, with a price of 20 and sold set
		// to false.
		GameRun.State["exchange"]["xs2"] = JObject.Parse(@"{""id"":""shield_WoodenShield"",""key"":""ks2"",""quantity"":1,""price"":20,""sellerID"":""2000000000000001"",""town"":""town_Nappar"",""sold"":false}");
		At(shop, "Bazaar_ItemOfferList");
		Tap("WinNRet");
		Tap("WinSMSel00");
		At(shop, "Bazaar_ItemBidSelect");
		foreach (string order in new[] { "WinNAsc", "WinNDes" }) {	// descending at first
			Tap("WinNSor");
			Tap(Row(list, "Attack"));
			Tap(order);
			Tap("WinNRet");
			At(shop, "Bazaar_ItemBidSelect");
			// After each sort, the top row must be the sword when descending and the shield when
			// ascending.
			Assert.True(GameRun.Until(() => ((ShopStockItem[])GameRun.Field(list, "items_"))[0].GetItemID() == (order == "WinNDes" ? "weapon_BronzeSword" : "shield_WoodenShield")), order);
		}
		GameRun.State["exchange"]["xs3"] = JObject.Parse(@"{""id"":""armor_AdventurersArmor"",""key"":""ks3"",""quantity"":1,""price"":1000,""sellerID"":""2000000000000001"",""town"":""town_Nappar"",""sold"":false}");
		Tap(Row(list, "weapon_BronzeSword"));
		Dialog(0);
		// The sword's price of 100 takes the gold from 450 to 350.
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 350), "bought");
		// The bought sword keeps its key ks1 and its level 3 in the buyer's stored equipment.
		Assert.Equal("weapon_BronzeSword", (string)GameRun.Stored(id)["inv"]["equipment"]["ks1"]["id"]);
		Assert.Equal(3, (int)GameRun.Stored(id)["inv"]["equipment"]["ks1"]["level"]);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.SearchEquipmentData("weapon_BronzeSword", "ks1")?.Level == 3), "+3");
		// Single fails unless exactly one listing has key ks1. That listing stays in the table,
		// marked sold.
		Assert.True((bool)((JObject)GameRun.State["exchange"]).Properties().Single(x => (string)x.Value["key"] == "ks1").Value["sold"]);
		At(shop, "Bazaar_ItemBidSelect");
		// a listing of mine that another player bought (marked sold, as buyexchangeitem leaves it): its claim button pays its price
		GameRun.State["exchange"]["xm"] = JObject.Parse(@"{""id"":""consumable_Potion"",""key"":"""",""quantity"":2,""price"":40,""sellerID"":""" + id + @""",""town"":""town_Nappar"",""sold"":true}");
		Tap("WinNRet");
		Tap("WinSMSel01");
		At(shop, "Bazaar_ItemOfferList");
		Tap(RowButton(list, "consumable_Potion"));
		// Claiming it adds 40 to the 350 gold, which makes 390, and the listing is removed.
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 390), "claimed");
		Assert.Equal(390, (int)GameRun.Stored(id)["inv"]["gold"]);
		Assert.Null(GameRun.State["exchange"]["xm"]);
	}

	// The button on the list row of the item (a listing's claim).
	static string RowButton(object list, string itemID)
	{
		// Finds the row, then the first entry of its button_'s btnInfoes_ array, whose btnCtrl is
		// the claim button. The button's name is returned once it is displayed and taking input.
		string row = Row(list, itemID);
		ShopStockItem i = ((ShopStockItem[])GameRun.Field(list, "items_")).First(x => x != null && (string)GameRun.Field(x, "winModifiedName_") == row);
		UICtrl b = (UICtrl)GameRun.Field(((System.Array)GameRun.Field(GameRun.Field(i, "button_"), "btnInfoes_")).GetValue(0), "btnCtrl");
		Assert.True(GameRun.Until(() => b.IsDisp() && b.IsInput()), "button");
		return (string)GameRun.Field(b, "name_");
	}

	[Fact]
	public void DarbansBlacksmithPolishesOnlyAFourSkillPieceAndTakesAStone()
	{
		string id = "1000000000000719";
		InTown(id, "{}");
		// Moving the stored location before the second InTown makes the player start in Darban.
		GameRun.Stored(id)["location"] = "town_Darban";
		foreach (string f in new[] { "WelcomeDarban", "WelcomeDarban2", "Feedtown_Darban" }) GameRun.Stored(id)["eventFlags"][f] = true;	// its arrival story and share prompt seen
		// The second InTown starts the player again with the Darban location and flags, and also
		// merges the inventory.
		InTown(id, @"{""gold"":100,""ingredients"":{""ingredient_PolishingStone"":1},""equipment"":{""k1"":{""id"":""weapon_BronzeSword"",""key"":""k1"",
			""skills"":[""skill_Slash"",""skill_HeavySlash"",""skill_FlameSlash"",""skill_Guard""]},""k2"":{""id"":""shield_WoodenShield"",""key"":""k2""}}}");
		ShopSceneBase shop = Enter(SpotType.Blacksmith);
		object list = GameRun.Field(shop, "stockList_");
		// WinSMSel04 is the fifth entry of the top menu.
		Tap("WinSMSel04");
		Tap(Row(list, "shield_WoodenShield"));
		// The wooden shield is refused with the skill-shortage text.
		Assert.Equal(TextMng.GetTextObj("MES_Blacksmith_Confirm_SkillShortage").GetDispText(0), Dialog(0));
		// the sword's fourth skill is the one polished; the fee is its price of 10
		Tap(Row(list, "weapon_BronzeSword"));
		// The confirm text names Guard, the sword's fourth skill, and Dialog accepts it.
		Assert.Contains("Guard", Dialog(0));
		// The fee of 10 takes the gold from 100 to 90. The stone is used up on both sides, and the
		// sword leaves the stored equipment while it is polished.
		Assert.True(GameRun.Until(() => GameRun.Stored(id)["inv"]["synthesisResults"].HasValues && InventoryData.Inventory.Gold == 90), "polished");
		Assert.Null(GameRun.Stored(id)["inv"]["ingredients"]["ingredient_PolishingStone"]);
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_PolishingStone"));
		Assert.Null(GameRun.Stored(id)["inv"]["equipment"]["k1"]);
	}

	[Fact]
	public void TheBankListsTheGoldProductsAndAnUnpaidPurchaseGrantsNothing()
	{
		string id = "1000000000000715";
		InTown(id, @"{""gold"":10}");
		ShopSceneBase shop = Enter(SpotType.Bank);
		object list = GameRun.Field(shop, "stockList_");
		// Row is used here only for its assertion that the coins_500 row appears.
		Row(list, "coins_500");	// social.json's products
		Tap(Row(list, "coins_100"));
		Dialog(0);
		At(shop, "Bank_GoldQuantity");
		Dialog(0);	// the store's answer: the purchase failed
		// The failed store purchase leaves the 10 gold as it was on both sides and stores no
		// purchase token.
		Assert.Equal(10, InventoryData.Inventory.Gold);
		Assert.Equal(10, (int)GameRun.Stored(id)["inv"]["gold"]);
		Assert.Null(GameRun.Stored(id)["purchaseTokens"]);
	}

	[Fact]
	public void TheGuildShowsTheQuestsAndPaysACompletedQuestsReward()
	{
		string id = "1000000000000716";
		InTown(id, "{}");
		// town.json's current quests, each done as its data says: 3 herbs, a slime defeated, the ingredient-detail flag; the login answers them
		GameRun.Stored(id)["defeatedEnemies"] = JObject.Parse(@"{""enemy_Slime"":1}");
		GameRun.Stored(id)["eventFlags"]["QuestIngredientDetail"] = true;
		GameRun.Stored(id)["inv"]["ingredients"]["ingredient_Herb"] = 3;
		InTown(id, "{}");
		ShopSceneBase shop = Enter(SpotType.Guild);
		object list = GameRun.Field(shop, "stockList_");
		// For each quest, the test opens its detail and taps the claim button, then waits until
		// the quest leaves CurrentQuests before going back to the list.
		foreach (string q in new[] { "quest_Gather_01", "quest_Defeat_01", "quest_Acquisition_01" }) {
			Tap(Row(list, q));
			At(shop, "Common_QuestDetail");
			Tap(Shown("WinTQDCR_"));
			Assert.True(GameRun.Until(() => !PlayerMng.GetInstance().MyPlayer.CurrentQuests.ContainsValue(q)), q);
			At(shop, "Common_QuestDetail");
			Tap("WinNRet");
		}
		// After all three claims, the stored rewards total two potions and one Holy Water.
		Assert.Equal(2, (int)GameRun.Stored(id)["inv"]["consumables"]["consumable_Potion"]);	// the quests' rewards
		Assert.Equal(1, (int)GameRun.Stored(id)["inv"]["consumables"]["consumable_HolyWater"]);
		Assert.Empty((JArray)GameRun.Stored(id)["completedQuests"]);
		// After WinNClQ, the list must still show quest_Acquisition_01.
		Tap("WinNClQ");
		Row(list, "quest_Acquisition_01");
	}

	[Fact]
	public void TheBoardShowsRankingsAndRewardsAndEntersTheBattleLeagueOnlyWithATicket()
	{
		string id = "1000000000000718";
		InTown(id, "{}");
		ShopSceneBase shop = Enter(SpotType.BulletinBoard);
		object list = GameRun.Field(shop, "stockList_");
		// this week's ranking holds the players the server knows
		At(shop, "Board_WeeklyWorldRanking");
		// The ranking must hold a row for the other player the server knows.
		Row(list, "2000000000000001");
		// the league: the guide's pages on the first entry, then the status page; with no ticket the entry is refused
		Tap("WinBBSel00");
		At(shop, "Board_BattleLeagueGuide");
		// Taps WinBBNext while it is displayed and taking input, and WinBBOK when it is not, until
		// the step leaves the guide.
		Assert.True(GameRun.Until(() => {
			if (GameRun.Field(shop, "step_").ToString() != "Board_BattleLeagueGuide") return true;
			UICtrl c = UIMng.GetInstance().SearchControlByName("WinBBNext");
			GameRun.Run(c != null && c.IsDisp() && c.IsInput() ? "tap WinBBNext" : "tap WinBBOK", "wait 2");
			return false;
		}), "guide");
		At(shop, "Board_BattleLeagueStatus");
		Tap("WinBBStart");
		// Entering with no ticket gives the ticket-shortage text.
		Assert.Equal(TextMng.GetTextObj("MES_Board_Battle_League_TicketShortage").GetDispText(0), Dialog(0));
		// the pages on to the rewards list (shop.json's)
		Tap("WinNRet");
		foreach (string page in new[] { "WinNWeFR_R", "WinNLWeWR_R", "WinNLWeFR_R", "WinNReL" }) Tap(page);
		At(shop, "Board_RewardsList");
		Row(list, "consumable_HolyWater");
		// three tickets (the server's store, read at the next login): the entry matches and takes one
		GameRun.Stored(id)["battleTickets"] = 3;
		GameRun.Stored(id)["battleTicketsUseTime"] = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
		InTown(id, "{}");
		shop = Enter(SpotType.BulletinBoard);
		Tap("WinBBSel00");
		At(shop, "Board_BattleLeagueStatus");
		Tap("WinBBStart");
		// Button 1 answers No.
		Dialog(1);	// no items
		Assert.True(GameRun.Until(() => BattleLeagueData.IsBattleLeagueJoin), "matched");
		Assert.Equal(1, (int)GameRun.Stored(id)["participateBattleLeague"]);
		// Entering sets participateBattleLeague to 1 and takes one ticket, from 3 down to 2.
		Assert.Equal(2, (int)GameRun.Stored(id)["battleTickets"]);
	}

	[Fact]
	public void ARefusedSnapshotReturnsToTheRankingAndASecondTapOpensIt()
	{
		string id = "1000000000000731";
		InTown(id, "{}");
		ShopSceneBase shop = Enter(SpotType.BulletinBoard);
		object list = GameRun.Field(shop, "stockList_");
		At(shop, "Board_WeeklyWorldRanking");
		Row(list, "2000000000000001");
		ShopStockItem row = ((ShopStockItem[])GameRun.Field(list, "items_")).First(i => i.GetItemID() == "2000000000000001");
		// The icon is only tapped once the row has its player data and that data's face has been
		// received.
		Assert.True(GameRun.Until(() => row.GetPlayerData() != null && row.GetPlayerData().FaceDataReceived), "face");
		string icon = (string)GameRun.Field(GameRun.Field(GameRun.Field(row, "icon_"), "btnCtrl_"), "name_");
		// The next getsnapshot request answers 400. The second tap below opens the snapshot, so
		// the refusal affects only the first request.
		GameRun.Answer("player/getsnapshot", 400, "error_UnknownError");
		Tap(icon);
		Dialog(0);	// the error's OK
		// After the error's OK, the board goes back to the ranking step instead of staying in
		// between.
		At(shop, "Board_WeeklyWorldRanking");
		Tap(icon);
		At(shop, "Common_Snapshot");
	}

	[Fact]
	public void BattleCoinsAreExchangedForAnItem()
	{
		string id = "1000000000000711";
		InTown(id, @"{""battleCoin"":20}");
		ShopSceneBase shop = Enter(SpotType.BattleCoinShop);
		Tap(Row(GameRun.Field(shop, "stockList_"), "consumable_HolyWater"));
		Dialog(0);
		// The Holy Water costs 5 battle coins, which takes the coins from 20 to 15 on both sides.
		Assert.True(GameRun.Until(() => InventoryData.Inventory.BattleCoin == 15), "coins");
		Assert.Equal(15, (int)GameRun.Stored(id)["inv"]["battleCoin"]);
		Assert.Equal(1, (int)GameRun.Stored(id)["inv"]["consumables"]["consumable_HolyWater"]);
	}

	[Fact]
	public void AChestOfTheHidingShopOpensWithAKey()
	{
		string id = "1000000000000712";
		InTown(id, @"{""chestKey"":1}");
		ShopSceneBase shop = Enter(SpotType.HidingShop);
		// Shown waits until the first chest button is displayed.
		Shown("BtnSHSC00");
		At(shop, "HidingShop_ChestSelect");
		// a chest's touch box ("box") takes taps once the chests have settled
		Assert.True(GameRun.Until(() => { GameRun.Run("tap box", "wait 2"); return GameRun.Field(shop, "step_").ToString() == "HidingShop_OpenConfirm"; }, 300));
		Dialog(0);
		Assert.True(GameRun.Until(() => (int)GameRun.Stored(id)["inv"]["chestKey"] == 0), "key");
		// The key goes from 1 to 0, and the first entry of accessoriesMap holds 1.
		Assert.Equal(1, (int)GameRun.Stored(id)["inv"]["accessoriesMap"].First.First);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.ChestKey == 0));
	}

	[Fact]
	public void WithNoKeyAChestOffersTheKeyPurchaseWhichTheStoreLeavesUnpaid()
	{
		string id = "1000000000000717";
		InTown(id, @"{""chestKey"":0}");
		ShopSceneBase shop = Enter(SpotType.HidingShop);
		At(shop, "HidingShop_ChestSelect");
		Assert.True(GameRun.Until(() => { GameRun.Run("tap box", "wait 2"); return GameRun.Field(shop, "step_").ToString() == "HidingShop_OpenConfirm"; }, 300));
		Dialog(0);
		// Confirming with no key leads to the key purchase step instead of opening the chest.
		At(shop, "Common_KeyBuy");
		Dialog(0);	// a key product
		Dialog(0);	// the store's answer: the purchase failed
		// The failed purchase returns to chest selection with no key given and no accessory
		// stored.
		At(shop, "HidingShop_ChestSelect");
		Assert.Equal(0, InventoryData.Inventory.ChestKey);
		Assert.Equal(0, (int)GameRun.Stored(id)["inv"]["chestKey"]);
		Assert.False(GameRun.Stored(id)["inv"]["accessoriesMap"].HasValues);
	}

	[Fact]
	public void AnOverfullBagOpensTheShopToSellOnlyAndHoldsBackUntilItFits()
	{
		// A potion and a herb take two slots in a bag of size 1, so the bag is over its size.
		InTown("1000000000000708", @"{""size"":1,""consumables"":{""consumable_Potion"":1},""ingredients"":{""ingredient_Herb"":1}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		At(shop, "GoodsShop_ItemSellSelect");
		// While the bag is over its size, leaving is held back, and state_ is still Main after the
		// wait.
		Tap("WinNRet");
		GameRun.Run("wait 30");
		Assert.Equal("Main", GameRun.Field(shop, "state_").ToString());
		// Selling the herb brings the bag down to one used slot, which fits.
		Tap(Row(GameRun.Field(shop, "stockList_"), "ingredient_Herb"));
		Dialog(0);
		Assert.True(GameRun.Until(() => !InventoryData.Inventory.IsUsedSlotOver()), "fits");
		At(shop, "GoodsShop_ItemSellSelect");
		Tap("WinNRet");
		// Once the bag fits, WinNRet leaves the shop: the scene is gone or no longer in Main.
		Assert.True(GameRun.Until(() => Town.GetShopScene() == null || GameRun.Field(Town.GetShopScene(), "state_").ToString() != "Main"), "left");
	}

	[Fact]
	public void TheMusicOptionIsKeptInTheSave()
	{
		InTown("1000000000000703", "{}");
		TapPoint(576, 1080);
		Tap("WinMMOption");
		Tap("WinMMBGMOnOff");
		Assert.True(GameRun.Until(() => !SoundManager.IsBGMOn));
		// a fresh read of the save folder keeps it
		GameSave.Load();
		Assert.True(GameSave.GetOption("BGM_OFF"));
		Tap("WinMMBGMOnOff");
		Assert.True(GameRun.Until(() => SoundManager.IsBGMOn));
		GameSave.Load();
		Assert.False(GameSave.GetOption("BGM_OFF"));
	}

	[Fact]
	public void MailIsReadClaimedAndDeleted()
	{
		// GameRun.Start comes before the world mail is seeded, so the mail exists before InTown
		// logs the player in.
		GameRun.Start();
		GameRun.State["world"]["mail"] = JObject.Parse(@"{""m7"":{""name"":""Staff"",""gold"":50,""titles"":{""en"":""Welcome""},""bodies"":{""en"":""A gift.""}}}");
		InTown("1000000000000704", "{}");
		// Gold is read after login, so the check below looks only at the mail's 50.
		int gold = InventoryData.Inventory.Gold;
		TapPoint(576, 1080);
		Tap("WinMMMailbox");
		Assert.True(GameRun.Until(() => MailData.Mail.GetMailMessage("m7") != null));
		Tap(Row(GameRun.Field(GameRun.Field(Town, "mailboxScene_"), "mailList_"), "m7"));
		// Opening the mail marks it Unclaimed in the stored messages.
		Assert.True(GameRun.Until(() => (string)GameRun.Stored("1000000000000704")["messages"]["m7"] == "Unclaimed"));
		Tap(Shown("WinTMDCR_"));
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == gold + 50), "gold " + InventoryData.Inventory.Gold);
		Assert.Equal("Claimed", (string)GameRun.Stored("1000000000000704")["messages"]["m7"]);
		Tap(Shown("WinTMDDe_"));
		Dialog(0);
		// Deleting moves the stored state from Claimed to Deleted.
		Assert.True(GameRun.Until(() => (string)GameRun.Stored("1000000000000704")["messages"]["m7"] == "Deleted"), "deleted");
	}

	[Fact]
	public void ARefusedClaimEndsTheClaimAndASecondClaimPays()
	{
		GameRun.Start();
		GameRun.State["world"]["mail"] = JObject.Parse(@"{""m9"":{""name"":""Staff"",""gold"":50,""titles"":{""en"":""Welcome""},""bodies"":{""en"":""A gift.""}}}");
		string id = "1000000000000732";
		InTown(id, "{}");
		int gold = InventoryData.Inventory.Gold;
		TapPoint(576, 1080);
		Tap("WinMMMailbox");
		Assert.True(GameRun.Until(() => MailData.Mail.GetMailMessage("m9") != null));
		Tap(Row(GameRun.Field(GameRun.Field(Town, "mailboxScene_"), "mailList_"), "m9"));
		Assert.True(GameRun.Until(() => (string)GameRun.Stored(id)["messages"]["m9"] == "Unclaimed"));
		// The next updatemessages request answers 400.
		GameRun.Answer("player/updatemessages", 400, "error_UnknownError");
		Tap(Shown("WinTMDCR_"));
		Dialog(0);
		// Waits until the status's times for updatemessages reads 0, which the test treats as the
		// refusal having been given. The mail then stays Unclaimed, so the second claim pays the
		// 50.
		Assert.True(GameRun.Until(() => (int)GameRun.World["status"]["player/updatemessages"]["times"] == 0), "refused");
		Assert.Equal("Unclaimed", (string)GameRun.Stored(id)["messages"]["m9"]);
		Tap(Shown("WinTMDCR_"));
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == gold + 50), "gold " + InventoryData.Inventory.Gold);
		Assert.Equal("Claimed", (string)GameRun.Stored(id)["messages"]["m9"]);
	}

	[Fact]
	public void TheChurchChangesJobAndKeepsTheOldJobsEquipmentInTheSave()
	{
		GameRun.Start();
		string id = "1000000000000705";
		InTown(id, @"{""equipment"":{""k1"":{""id"":""weapon_BronzeSword"",""key"":""k1""}}}");
		// The sword is equipped in the stored record, and the InTown below starts the player again
		// so the client reads it.
		GameRun.Stored(id)["equip"]["rightHand"] = JObject.Parse(@"{""id"":""weapon_BronzeSword"",""key"":""k1""}");
		InTown(id, "{}");
		ShopSceneBase shop = Enter(SpotType.Church);
		// Church rows have an empty item ID, so Row matches them by job name.
		Tap(Row(GameRun.Field(shop, "stockList_"), "Mage"));
		Dialog(0);
		Assert.True(GameRun.Until(() => (string)GameRun.Stored(id)["job"] == "Mage"), "job");
		At(shop, "Church_JobSelect");
		Assert.Equal(PlayerJob.Mage, PlayerMng.GetInstance().MyPlayer.Job);
		GameSave.Load();
		// After reloading the save, the Warrior's equipped rightHandKey is still k1 under the old
		// job.
		Assert.Equal("k1", ((IDictionary<string, object>)GameSave.GetEquippedEquipments(PlayerJob.Warrior))["rightHandKey"]);
	}

	[Fact]
	public void TheInventoryChangesEquipment()
	{
		string id = "1000000000000707";
		GameRun.Start();
		InTown(id, @"{""equipment"":{""k1"":{""id"":""weapon_BronzeSword"",""key"":""k1""},""k2"":{""id"":""shield_WoodenShield"",""key"":""k2""}}}");
		TapPoint(448, 1080);
		Tap("WinNEqu");
		Tap(Shown("WinTSSLH_"));
		// The wooden shield is picked from the inventory scene's equipList_, and the stored
		// leftHand then holds key k2.
		Tap(Row(GameRun.Field(GameRun.Field(Town, "inventoryScene_"), "equipList_"), "shield_WoodenShield"));
		Assert.True(GameRun.Until(() => (string)GameRun.Stored(id)["equip"]["leftHand"]?["key"] == "k2"), "equipped");
	}

	// ---- rules

	// The inventory as getinventory sends it (MiniJSON shapes).
	static void Inventory(int size, int maxStack, Dictionary<string, object> consumables)
	{
		// Sets up the client's inventory directly from dictionaries with gold 0 and no ingredients
		// or equipment, without a server round trip.
		InventoryData.SetupInventory(new Dictionary<string, object> {
			{ "size", size }, { "maxStack", maxStack }, { "gold", 0 }, { "consumables", consumables },
			{ "ingredients", new Dictionary<string, object>() }, { "equipment", new Dictionary<string, object>() } });
	}

	[Fact]
	public void StacksTakeOneSlotPerMaxStackAndAFullBagIsNotOver()
	{
		// 25 potions with a maxStack of 10 take 3 slots (10 + 10 + 5), which fills a bag of size 3
		// without going over it.
		Inventory(3, 10, new Dictionary<string, object> { { "consumable_Potion", 25 } });
		InventoryData inv = InventoryData.Inventory;
		Assert.Equal(3, inv.GetUsedSlotNum());
		Assert.True(inv.IsUsedSlotFull());
		Assert.False(inv.IsUsedSlotOver());
		// 5 more fill the third stack; 6 more need a fourth slot. The trial leaves the bag as it was.
		Assert.False(inv.IsUsedSlotOverWithItems("consumable_Potion", 5));
		Assert.True(inv.IsUsedSlotOverWithItems("consumable_Potion", 6));
		Assert.True(inv.IsUsedSlotOverWithItems("consumable_Bomb", 1));
		// The count and the used slots are unchanged after the checks.
		Assert.Equal(25, inv.GetPossessNum("consumable_Potion"));
		Assert.Equal(3, inv.GetUsedSlotNum());
	}

	[Fact]
	public void ListingSlotsAreChargedPerSlotByTheirTierAndFeesRoundUp()
	{
		// Tier keys are slot numbers. The asserts fit charging each slot after the first argument
		// up to the second at the first tier whose key is not below that slot, and at the last
		// tier beyond it.
		BazaarData.SetupOfferingSlotPriceTable(new Dictionary<string, object> { { "5", 100 }, { "10", 200 } });
		Assert.Equal(100, BazaarData.GetOfferingSlotTotalPrice(3, 4));
		// From 4 to 7 charges slots 5, 6 and 7: 100 for slot 5, then 200 for each of the other
		// two.
		Assert.Equal(100 + 200 + 200, BazaarData.GetOfferingSlotTotalPrice(4, 7));
		Assert.Equal(200, BazaarData.GetOfferingSlotTotalPrice(11, 12));
		// Equal bounds charge no slots, so the price is 0.
		Assert.Equal(0, BazaarData.GetOfferingSlotTotalPrice(6, 6));
		// 101 x 1.05 is 106.05, which rounds up to 107.
		Assert.Equal(107, BazaarData.Bazaar.GetFeeAddedPrice(101, 0.05f));
	}
}
