/// <summary>
/// スポットの種別. Spot.bin holds it as an int and event flags hold its name.
/// </summary>
public enum SpotType
{
	None,
	GoodsShop,
	Alchemist,
	HidingShop,
	Blacksmith,
	Bazaar,
	Bank,
	Guild,
	Church,
	BulletinBoard,
	BattleLeague,
	Dungeon,
	Town,
	BattleCoinShop,
	Player,
	Ship,
}
