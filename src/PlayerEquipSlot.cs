/// <summary>
/// Three equip slots numbered 0 to 2; Num is 3, the slot count.
/// </summary>
public enum PlayerEquipSlot
{
	Body,
	LeftHand,
	RightHand,
	Num
}
