using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Pelrania;
using Xunit;

public class ShopTests
{
	// ---- helpers: the stand-in server's stored state, the shop's own fields, taps that wait for the control
	static JObject Server { get { return (JObject)typeof(GameServer).GetField("S", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); } }
	static JObject Me(string id) { return (JObject)Server["players"][id]; }
	static object Field(object o, string name)
	{
		for (System.Type t = o.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (f != null) return f.GetValue(o);
		}
		return null;
	}
	static TownSeqObj Town { get { return (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence(); } }

	// A returning player in town whose stored inventory gets the given additions; the client reads it back by getinventory.
	static void InTown(string id, string inv)
	{
		TownTests.StartInTown(id);
		((JObject)Me(id)["inv"]).Merge(JObject.Parse(inv));
		bool done = false;
		NetRequest r = NetRequestFactory.BuildGetInventoryRequest(id);
		r.Callback += x => done = true;
		NetServiceLocator.GetService().SendRequest(r);
		Assert.True(GameRun.Until(() => done));
	}

	// Enters the shop of the spot as the town's spot dialog does.
	static ShopSceneBase Enter(SpotType spot)
	{
		Assert.True(GameRun.Until(() => Town.GetShopScene() != null));
		Town.ChangeToShop(TownType.Nappar, spot);
		Assert.True(GameRun.Until(() => Town.GetShopScene().GetType() != typeof(ShopSceneBase) && Field(Town.GetShopScene(), "state_").ToString() == "Main"));
		return Town.GetShopScene();
	}

	static void At(ShopSceneBase shop, string step) { Assert.True(GameRun.Until(() => Field(shop, "step_").ToString() == step), step); }

	static void Tap(string name)
	{
		Assert.True(GameRun.Until(() => { UICtrl c = UIMng.GetInstance().SearchControlByName(name); return c != null && c.IsDisp() && c.IsInput(); }), name);
		GameRun.Run("tap " + name, "wait 2");
	}
	static void TapPoint(int x, int y) { GameRun.Run("tap " + x + " " + y, "wait 2"); }

	// The list row of the item (with that quantity in a quantity list), or of the job in the church's list.
	static string Row(object list, string itemID, int quantity = 0)
	{
		string name = null;
		Assert.True(GameRun.Until(() => {
			foreach (ShopStockItem i in (ShopStockItem[])Field(list, "items_")) {
				if ((i.GetItemID() == itemID || i.GetItemID() == "" && i.GetJob().ToString() == itemID) && (quantity == 0 || i.GetItemQuantity() == quantity)) { name = (string)Field(i, "winModifiedName_"); return true; }
			}
			return false;
		}), itemID);
		return name;
	}

	// The shown control whose name starts so.
	static string Shown(string prefix)
	{
		string name = null;
		Assert.True(GameRun.Until(() => {
			foreach (UICtrl c in (IEnumerable<UICtrl>)Field(UIMng.GetInstance(), "ctrls_")) {
				string nm = (string)Field(c, "name_");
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
			foreach (UICtrl c in (IEnumerable<UICtrl>)Field(UIMng.GetInstance(), "ctrls_")) {
				string nm = (string)Field(c, "name_");
				if (nm.StartsWith("BtnDlg") && nm.EndsWith("_" + System.Math.Max(n, 0)) && c.IsDisp() && c.IsInput()) btn = nm;
			}
			return btn != null;
		}), "dialog");
		DialogWindow d = (DialogWindow)Field(Town.GetShopScene(), "dlgWin_");
		string text = d == null ? null : (string)Field(d, "text_");
		if (n >= 0) Tap(btn);
		return text;
	}

	// ---- jobs

	[Fact]
	public void GoodsShopBuyTakesThePriceAndSellPaysHalf()
	{
		InTown("1000000000000701", @"{""gold"":100,""consumables"":{""consumable_Potion"":3}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		Tap("WinSMSel00");
		Tap(Row(Field(shop, "stockList_"), "consumable_HolyWater"));
		Dialog(0);
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(70, InventoryData.Inventory.Gold);
		Assert.Equal(1, (int)Me("1000000000000701")["inv"]["consumables"]["consumable_HolyWater"]);
		// back to the menu, then sell two potions at half their price of 10
		Tap("WinNRet");
		Tap("WinSMSel01");
		Tap(Row(Field(shop, "stockList_"), "consumable_Potion"));
		Tap(Row(Field(shop, "stockList_"), "consumable_Potion", 2));
		Dialog(0);
		At(shop, "GoodsShop_ItemSellSelect");
		Assert.Equal(80, InventoryData.Inventory.Gold);
		Assert.Equal(1, InventoryData.Inventory.GetPossessNum("consumable_Potion"));
	}

	[Fact]
	public void BuyingIntoAFullBagOffersFiveSlotsForHundredGoldAndShortGoldIsRefused()
	{
		InTown("1000000000000702", @"{""gold"":130,""size"":1,""consumables"":{""consumable_Potion"":1}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		Tap("WinSMSel00");
		Tap(Row(Field(shop, "stockList_"), "consumable_Bomb"));
		Dialog(0);
		Dialog(0);
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(6, InventoryData.Inventory.SlotNum);
		Assert.Equal(30, InventoryData.Inventory.Gold);
		Assert.Equal(6, (int)Me("1000000000000702")["inv"]["size"]);
		// Holy Water costs 30: the first takes the last gold, the second is refused
		Tap(Row(Field(shop, "stockList_"), "consumable_HolyWater"));
		Dialog(0);
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(0, InventoryData.Inventory.Gold);
		Tap(Row(Field(shop, "stockList_"), "consumable_HolyWater"));
		Assert.Equal(TextMng.GetTextObj("MES_GoodsShop_Confirm_Buy_GoldShortage").GetDispText(0), Dialog(0));
		At(shop, "GoodsShop_ItemBuySelect");
		Assert.Equal(1, (int)Me("1000000000000702")["inv"]["consumables"]["consumable_HolyWater"]);
	}

	[Fact]
	public void BundleSellPaysHalfOfEveryChosenStack()
	{
		string id = "1000000000000709";
		InTown(id, @"{""gold"":0,""consumables"":{""consumable_Potion"":3},""ingredients"":{""ingredient_Herb"":4}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		Tap("WinSMSel01");
		Tap("WinNBnSe");
		Tap(Row(Field(shop, "stockList_"), "consumable_Potion"));
		Tap(Row(Field(shop, "stockList_"), "ingredient_Herb"));
		Tap("WinNBnSeE");
		Dialog(0);
		// 3 x ceil(10 / 2) + 4 x ceil(4 / 2)
		Assert.True(GameRun.Until(() => (int)Me(id)["inv"]["gold"] == 23), "gold " + Me(id)["inv"]["gold"]);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 23));
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_Herb"));
	}

	[Fact]
	public void TheAlchemistMakesAPotionFromItsRecipeHurriesItForGoldAndHandsItOver()
	{
		string id = "1000000000000710";
		InTown(id, @"{""gold"":100,""consumables"":{},""ingredients"":{""ingredient_Herb"":2}}");
		ShopSceneBase shop = Enter(SpotType.Alchemist);
		Tap("WinSMSel00");
		Tap(Row(Field(shop, "stockList_"), "consumable_Potion"));
		Tap(Row(Field(shop, "stockList_"), "consumable_Potion", 1));
		Dialog(0);
		// the fee is the price; the two herbs of the recipe are used up
		Assert.True(GameRun.Until(() => Me(id)["inv"]["synthesisResults"].HasValues), "started");
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 90), "fee");
		Assert.Equal(0, InventoryData.Inventory.GetPossessNum("ingredient_Herb"));
		At(shop, "TopMenu");
		Tap("WinSMSel00");
		Tap(Shown("WinSSMDec"));
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == 40), "hurried");
		Dialog(0);
		Assert.True(GameRun.Until(() => Field(shop, "step_").ToString() == "TopMenu" || Field(shop, "step_").ToString() == "Make_Processed"), "done");
		if (Field(shop, "step_").ToString() == "TopMenu") Tap("WinSMSel00");
		Tap(Shown("WinSSMDec"));
		Assert.True(GameRun.Until(() => (int?)Me(id)["inv"]["consumables"]["consumable_Potion"] == 1), "claimed");
		Assert.False(Me(id)["inv"]["synthesisResults"].HasValues);
	}

	[Fact]
	public void BattleCoinsAreExchangedForAnItem()
	{
		string id = "1000000000000711";
		InTown(id, @"{""battleCoin"":20}");
		ShopSceneBase shop = Enter(SpotType.BattleCoinShop);
		Tap(Row(Field(shop, "stockList_"), "consumable_HolyWater"));
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.BattleCoin == 15), "coins");
		Assert.Equal(15, (int)Me(id)["inv"]["battleCoin"]);
		Assert.Equal(1, (int)Me(id)["inv"]["consumables"]["consumable_HolyWater"]);
	}

	[Fact]
	public void AChestOfTheHidingShopOpensWithAKey()
	{
		string id = "1000000000000712";
		InTown(id, @"{""chestKey"":1}");
		ShopSceneBase shop = Enter(SpotType.HidingShop);
		Shown("BtnSHSC00");
		At(shop, "HidingShop_ChestSelect");
		// a chest's touch box ("box") takes taps once the chests have settled
		Assert.True(GameRun.Until(() => { GameRun.Run("tap box", "wait 2"); return Field(shop, "step_").ToString() == "HidingShop_OpenConfirm"; }, 300));
		Dialog(0);
		Assert.True(GameRun.Until(() => (int)Me(id)["inv"]["chestKey"] == 0), "key");
		Assert.Equal(1, (int)Me(id)["inv"]["accessoriesMap"].First.First);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.ChestKey == 0));
	}

	[Fact]
	public void AnOverfullBagOpensTheShopToSellOnlyAndHoldsBackUntilItFits()
	{
		InTown("1000000000000708", @"{""size"":1,""consumables"":{""consumable_Potion"":1},""ingredients"":{""ingredient_Herb"":1}}");
		ShopSceneBase shop = Enter(SpotType.GoodsShop);
		At(shop, "GoodsShop_ItemSellSelect");
		Tap("WinNRet");
		GameRun.Run("wait 30");
		Assert.Equal("Main", Field(shop, "state_").ToString());
		Tap(Row(Field(shop, "stockList_"), "ingredient_Herb"));
		Dialog(0);
		Assert.True(GameRun.Until(() => !InventoryData.Inventory.IsUsedSlotOver()), "fits");
		At(shop, "GoodsShop_ItemSellSelect");
		Tap("WinNRet");
		Assert.True(GameRun.Until(() => Town.GetShopScene() == null || Field(Town.GetShopScene(), "state_").ToString() != "Main"), "left");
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
		GameRun.Start();
		Server["world"]["mail"] = JObject.Parse(@"{""m7"":{""name"":""Staff"",""gold"":50,""titles"":{""en"":""Welcome""},""bodies"":{""en"":""A gift.""}}}");
		InTown("1000000000000704", "{}");
		int gold = InventoryData.Inventory.Gold;
		TapPoint(576, 1080);
		Tap("WinMMMailbox");
		Assert.True(GameRun.Until(() => MailData.Mail.GetMailMessage("m7") != null));
		Tap(Row(Field(Field(Town, "mailboxScene_"), "mailList_"), "m7"));
		Assert.True(GameRun.Until(() => (string)Me("1000000000000704")["messages"]["m7"] == "Unclaimed"));
		Tap(Shown("WinTMDCR_"));
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.Gold == gold + 50), "gold " + InventoryData.Inventory.Gold);
		Assert.Equal("Claimed", (string)Me("1000000000000704")["messages"]["m7"]);
		Tap(Shown("WinTMDDe_"));
		Dialog(0);
		Assert.True(GameRun.Until(() => (string)Me("1000000000000704")["messages"]["m7"] == "Deleted"), "deleted");
	}

	[Fact]
	public void TheChurchChangesJobAndKeepsTheOldJobsEquipmentInTheSave()
	{
		GameRun.Start();
		string id = "1000000000000705";
		InTown(id, @"{""equipment"":{""k1"":{""id"":""weapon_BronzeSword"",""key"":""k1""}}}");
		Me(id)["equip"]["rightHand"] = JObject.Parse(@"{""id"":""weapon_BronzeSword"",""key"":""k1""}");
		InTown(id, "{}");
		ShopSceneBase shop = Enter(SpotType.Church);
		Tap(Row(Field(shop, "stockList_"), "Mage"));
		Dialog(0);
		Assert.True(GameRun.Until(() => (string)Me(id)["job"] == "Mage"), "job");
		At(shop, "Church_JobSelect");
		Assert.Equal(PlayerJob.Mage, PlayerMng.GetInstance().MyPlayer.Job);
		GameSave.Load();
		Assert.Equal("k1", ((IDictionary<string, object>)GameSave.GetEquippedEquipments(PlayerJob.Warrior))["rightHandKey"]);
	}

	[Fact]
	public void TheInventoryAddsFiveSlotsForHundredGold()
	{
		string id = "1000000000000706";
		InTown(id, @"{""gold"":150}");
		int size = InventoryData.Inventory.SlotNum;
		TapPoint(448, 1080);
		Tap(Shown("WinSSIBDec_"));
		Dialog(0);
		Dialog(0);
		Assert.True(GameRun.Until(() => InventoryData.Inventory.SlotNum == size + 5), "size");
		Assert.Equal(50, InventoryData.Inventory.Gold);
		Assert.Equal(50, (int)Me(id)["inv"]["gold"]);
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
		Tap(Row(Field(Field(Town, "inventoryScene_"), "equipList_"), "shield_WoodenShield"));
		Assert.True(GameRun.Until(() => (string)Me(id)["equip"]["leftHand"]?["key"] == "k2"), "equipped");
	}

	// ---- rules

	// The inventory as getinventory sends it (MiniJSON shapes).
	static void Inventory(int size, int maxStack, Dictionary<string, object> consumables)
	{
		InventoryData.SetupInventory(new Dictionary<string, object> {
			{ "size", size }, { "maxStack", maxStack }, { "gold", 0 }, { "consumables", consumables },
			{ "ingredients", new Dictionary<string, object>() }, { "equipment", new Dictionary<string, object>() } });
	}

	[Fact]
	public void StacksTakeOneSlotPerMaxStackAndAFullBagIsNotOver()
	{
		Inventory(3, 10, new Dictionary<string, object> { { "consumable_Potion", 25 } });
		InventoryData inv = InventoryData.Inventory;
		Assert.Equal(3, inv.GetUsedSlotNum());
		Assert.True(inv.IsUsedSlotFull());
		Assert.False(inv.IsUsedSlotOver());
		// 5 more fill the third stack; 6 more need a fourth slot. The trial leaves the bag as it was.
		Assert.False(inv.IsUsedSlotOverWithItems("consumable_Potion", 5));
		Assert.True(inv.IsUsedSlotOverWithItems("consumable_Potion", 6));
		Assert.True(inv.IsUsedSlotOverWithItems("consumable_Bomb", 1));
		Assert.Equal(25, inv.GetPossessNum("consumable_Potion"));
		Assert.Equal(3, inv.GetUsedSlotNum());
	}

	[Fact]
	public void ListingSlotsAreChargedPerSlotByTheirTierAndFeesRoundUp()
	{
		BazaarData.SetupOfferingSlotPriceTable(new Dictionary<string, object> { { "5", 100 }, { "10", 200 } });
		Assert.Equal(100, BazaarData.GetOfferingSlotTotalPrice(3, 4));
		Assert.Equal(100 + 200 + 200, BazaarData.GetOfferingSlotTotalPrice(4, 7));
		Assert.Equal(200, BazaarData.GetOfferingSlotTotalPrice(11, 12));
		Assert.Equal(0, BazaarData.GetOfferingSlotTotalPrice(6, 6));
		Assert.Equal(107, BazaarData.Bazaar.GetFeeAddedPrice(101, 0.05f));
	}
}
