using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 街マップ.
	/// </summary>
	public class TownBg : SceneBg
	{
		/// <summary>
		/// 街の種別.
		/// </summary>
		private TownType		townType_;


		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public	TownBg( TownType townType )
		{
			Init( townType );
		}

		/// <summary>
		/// 事前破棄
		/// </summary>
		public override void	PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void	Init( TownType townType )
		{
			isDisp_			= true;

			townType_		= townType;

			TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType( townType_ );

			// Background and building paths are under the town ID folder. The collision grid is
			// loaded by map name.
			CreateScrollBg( townInfo.townID + "/bg/" + townInfo.bgName );
			CreateBuildings( townInfo.mapName, townInfo.townID + "/building/" );
			CreateAtari( townInfo.mapName );
		}

		/// <summary>
		/// 終了.
		/// </summary>
		private void	Term()
		{
			// Teardown runs in the reverse order of Init. UnloadUnusedAssets runs last so the
			// assets released above can be freed.
			DestroyAtari();
			DestroyBuildings();
			DestroyScrollBg();
			Resources.UnloadUnusedAssets();
		}
	}
}
