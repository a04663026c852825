/*
 * Maps each SpotType to a message name, an optional shop network name and a banner name through a
 * fixed table searched linearly. Lookup returns the first row whose type matches. Any type absent
 * from the table falls back to the first row, the None entry, so an unknown type yields defaults
 * instead of an exception.
 */
using Pelrania;

public class SpotDataHelper
{
	/// <summary>
	/// One table row. An empty string marks a spot with no shop network name or no banner.
	/// </summary>
	public struct SpotInfo
	{
		public SpotType spotType;

		public string msgName;

		public string shopNetName;

		public string shopBannerName;

		public SpotInfo(SpotType _spotType, string _msgName, string _shopNetName, string _shopBannerName)
		{
			this.spotType = _spotType;
			this.msgName = _msgName;
			this.shopNetName = _shopNetName;
			this.shopBannerName = _shopBannerName;
		}
	}

	/// <summary>
	/// Row 0 doubles as the not-found result, so it must stay the None entry. BulletinBoard and
	/// BattleLeague share one banner name.
	/// </summary>
	private static SpotDataHelper.SpotInfo[] g_spotInfoList = new SpotDataHelper.SpotInfo[]
	{
		new SpotDataHelper.SpotInfo(SpotType.None, "None", string.Empty, string.Empty),
		new SpotDataHelper.SpotInfo(SpotType.GoodsShop, "GoodsShop", "ItemShop", "town_Common_banner_itemstore"),
		new SpotDataHelper.SpotInfo(SpotType.Alchemist, "Alchemist", "Alchemist", "town_Common_banner_alchemist"),
		new SpotDataHelper.SpotInfo(SpotType.HidingShop, "HidingShop", string.Empty, "town_Common_banner_hidingshop1_01"),
		new SpotDataHelper.SpotInfo(SpotType.Blacksmith, "Blacksmith", "WorkShop", "town_Common_banner_workshop"),
		new SpotDataHelper.SpotInfo(SpotType.Bazaar, "Bazaar", string.Empty, "town_Common_banner_itemexchange"),
		new SpotDataHelper.SpotInfo(SpotType.Bank, "Bank", string.Empty, "town_Common_banner_bank"),
		new SpotDataHelper.SpotInfo(SpotType.Guild, "Guild", string.Empty, "town_Common_banner_guild"),
		new SpotDataHelper.SpotInfo(SpotType.Church, "Church", string.Empty, "town_Common_banner_church"),
		new SpotDataHelper.SpotInfo(SpotType.BulletinBoard, "BulletinBoard", string.Empty, "town_Common_banner_battleLeague"),
		new SpotDataHelper.SpotInfo(SpotType.BattleLeague, "BattleLeague", string.Empty, "town_Common_banner_battleLeague"),
		new SpotDataHelper.SpotInfo(SpotType.Dungeon, "Dungeon", string.Empty, string.Empty),
		new SpotDataHelper.SpotInfo(SpotType.Town, "Town", string.Empty, string.Empty),
		new SpotDataHelper.SpotInfo(SpotType.BattleCoinShop, "BattleCoinShop", string.Empty, "town_Common_banner_ExchangeOffice")
	};

	/// <summary>
	/// If two rows held the same type, only the earlier one would be returned. SpotInfo is a
	/// struct, so the caller gets a copy and cannot change the table through it.
	/// </summary>
	public static SpotDataHelper.SpotInfo SearchSpotInfoBySpotType(SpotType spotType)
	{
		for (int i = 0; i < SpotDataHelper.g_spotInfoList.Length; i++)
		{
			if (SpotDataHelper.g_spotInfoList[i].spotType == spotType)
			{
				return SpotDataHelper.g_spotInfoList[i];
			}
		}
		return SpotDataHelper.g_spotInfoList[0];
	}
}
