/// <summary>
/// Four player jobs numbered 0 to 3; Warrior, 0, is the default.
/// </summary>
public enum PlayerJob
{
	Warrior,
	Mage,
	Priest,
	Thief
}
