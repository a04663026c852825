using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// ワールドマップ背景. Each spot is a town (name = townID).
	/// </summary>
	public class WorldMapBg : SceneBg
	{
		private const string MAP_NAME = "WorldMap";

		public WorldMapBg()
		{
			isDisp_ = true;
			CreateScrollBg("worldmap/bg/worldmap_bg");
			CreateBuildings(MAP_NAME, "worldmap/building/");
			CreateAtari(MAP_NAME);
		}

		public override void PreDestroy()
		{
			DestroyAtari();
			DestroyBuildings();
			DestroyScrollBg();
			Resources.UnloadUnusedAssets();
		}
	}
}
