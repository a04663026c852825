/// <summary>
/// Fifteen equipment kinds with implicit values 0 through 14, from Armor to Spear.
/// </summary>
public enum EquipmentItemType
{
	Armor,
	Robe,
	Gown,
	Cloak,
	Shield,
	Gauntlets,
	Sword,
	Greatsword,
	Knife,
	Rod,
	Staff,
	Wand,
	Mace,
	Scepter,
	Spear,
}
