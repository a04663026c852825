/// <summary>
/// Five friendship tiers in ascending order, None = 0 to Platinum = 4.
/// </summary>
public enum FriendshipLevel
{
	None,
	Bronze,
	Silver,
	Gold,
	Platinum
}
