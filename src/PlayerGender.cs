/// <summary>
/// Two player genders: Male = 0, which is the default, and Female = 1.
/// </summary>
public enum PlayerGender
{
	Male,
	Female
}
