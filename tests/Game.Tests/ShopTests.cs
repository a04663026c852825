using System.Collections.Generic;
using Pelrania;
using Xunit;

public class ShopTests
{
	// The inventory as the server's getinventory sends it (MiniJSON shapes).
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
	public void ListingSlotsAreChargedPerSlotByTheirTier()
	{
		BazaarData.SetupOfferingSlotPriceTable(new Dictionary<string, object> { { "5", 100 }, { "10", 200 } });
		Assert.Equal(100, BazaarData.GetOfferingSlotTotalPrice(3, 4));
		Assert.Equal(100 + 200 + 200, BazaarData.GetOfferingSlotTotalPrice(4, 7));
		Assert.Equal(200, BazaarData.GetOfferingSlotTotalPrice(11, 12));
		Assert.Equal(0, BazaarData.GetOfferingSlotTotalPrice(6, 6));
		// the fee is rounded up and added
		Assert.Equal(107, BazaarData.Bazaar.GetFeeAddedPrice(101, 0.05f));
	}
}
