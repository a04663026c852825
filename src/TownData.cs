/*
 * Keeps the one shared TownData instance, created by the static constructor, that describes the
 * current town's shops, dungeons and exchange slots. SetupTown rebuilds that state from a parsed
 * dictionary. As a side effect, it marks each spot in the town's SpotSetData as sealed unless a
 * dungeon of the same name is listed.
 */
using System.Collections.Generic;
using Pelrania;

public class TownData
{
	private TownData()
	{
		Shops = new List<string>();
		
		Dungeons = new Dictionary<string, DungeonSizeData>();
		
		CurrentLocation = null;
		
		ExchangeSlots = 0;
	}
	
	public static TownData Town;
	
	static TownData()
	{
		Town = new TownData();
	}
	
	public List<string> Shops
	{
		get;
		private set;
	}
	
	public Dictionary<string, DungeonSizeData> Dungeons
	{
		get;
		private set;
	}

	/// <summary>
	/// SetupTown never writes this property; it stays null until a caller sets it.
	/// </summary>
	public string CurrentLocation
	{
		get;
		set;
	}
	
	/// <summary>
	/// 新しく追加可能な交換所の枠数
	/// </summary>
	public int ExchangeSlots
	{
		get;
		private set;
	}
	
	public void SetupTown(IDictionary<string, object> townDic)
	{
		if(townDic == null)
		{
			return;
		}
	
		// Shops and Dungeons are cleared on every call, while ExchangeSlots is overwritten only
		// when its key is present and otherwise keeps the previous town's value.
		Shops.Clear();
		
		if(townDic.ContainsKey("shops") && townDic["shops"] != null)
		{
			List<object> shops = (List<object>)townDic["shops"];
			
			foreach(object shop in shops)
			{
				Shops.Add(shop.ToString());
			}
		}
		
		Dungeons.Clear();
		
		if(townDic.ContainsKey("dungeons") && townDic["dungeons"] != null)
		{
			Dictionary<string, object> dungeons = (Dictionary<string, object>)townDic["dungeons"];
			
			// The spot set key is the town id with town_ removed, so town_Canah becomes Canah;
			// this step needs an id entry whenever dungeons is present.
			SpotSetData townSpotData = SpotMng.GetSpotSetData(townDic["id"].ToString().Replace("town_", string.Empty));
			
			if(townSpotData != null)
			{
				for(int i=0; i < townSpotData.Spots.Length; ++i)
				{
					if(townSpotData.Spots[i] != null && townSpotData.Spots[i].SpotName != null)
					{
						// A spot is open only when its name is also a key in dungeons; when
						// dungeons is absent, the town's spots keep their earlier sealed state.
						if(!dungeons.ContainsKey(townSpotData.Spots[i].SpotName))
						{
							townSpotData.Spots[i].IsSealed = true;
						}else{
							townSpotData.Spots[i].IsSealed = false;	
						}
					}
				}
			}
			
			foreach(KeyValuePair<string, object> dungeon in dungeons)
			{
				Dictionary<string, object> dungeonInfo =  dungeon.Value as Dictionary<string, object>;
				
				// Defaults used when a field is missing: zero floors, zero floor time, and
				// multipliers of 1.
				int numFloors = 0;
				float floorTime = 0f;
				float dropRateMultiplier = 1f;
				float expMultiplier = 1f;
				
				if(dungeonInfo.ContainsKey("numFloors") && dungeonInfo["numFloors"] != null)
				{
					numFloors = int.Parse(dungeonInfo["numFloors"].ToString());
				}
				
				if(dungeonInfo.ContainsKey("floorTime") && dungeonInfo["floorTime"] != null)
				{
					floorTime = float.Parse(dungeonInfo["floorTime"].ToString());
				}
				
				if(dungeonInfo.ContainsKey("dropRateMultiplier") && dungeonInfo["dropRateMultiplier"] != null)
				{
					dropRateMultiplier = float.Parse(dungeonInfo["dropRateMultiplier"].ToString());
				}
				
				if(dungeonInfo.ContainsKey("expMultiplier") && dungeonInfo["expMultiplier"] != null)
				{
					expMultiplier = float.Parse(dungeonInfo["expMultiplier"].ToString());
				}
				
				// Keys come from a Dictionary and Dungeons was cleared above, so Add never meets a
				// duplicate key here.
				Dungeons.Add(dungeon.Key, new DungeonSizeData(numFloors, floorTime, dropRateMultiplier, expMultiplier));
			}
		}
		
		if(townDic.ContainsKey("exchangeSlots") && townDic["exchangeSlots"] != null)
		{
			ExchangeSlots = int.Parse(townDic["exchangeSlots"].ToString());
		}
	}
}
