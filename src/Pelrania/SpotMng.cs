/*
 * Static facade over a single SpotMngImpl. Create must run before LoadData, UnloadData,
 * IsDataLoaded or GetSpotSetData, because these forward to the instance without a null check.
 */
namespace Pelrania
{
	public class SpotMng
	{
		private static SpotMngImpl impl_;

		public static void Create()
		{
			// A second Create logs an error and keeps the first instance.
			if (SpotMng.impl_ != null)
			{
				solritor.Debug.Error("シングルトンオブジェクトSpotMngImplを多重生成");
				return;
			}
			SpotMng.impl_ = new SpotMngImpl();
		}

		public static void Destroy()
		{
			if (SpotMng.impl_ == null)
			{
				return;
			}
			SpotMng.impl_ = null;
		}

		public static SpotMngImpl GetImplement()
		{
			return SpotMng.impl_;
		}

		private void Init()
		{
		}

		private void Term()
		{
		}

		public static void LoadData()
		{
			SpotMng.impl_.LoadData();
		}

		public static void UnloadData()
		{
			SpotMng.impl_.UnloadData();
		}

		public static bool IsDataLoaded()
		{
			return SpotMng.impl_.IsDataLoaded();
		}

		public static SpotSetData GetSpotSetData(string mapName)
		{
			return SpotMng.impl_.GetSpotSetData(mapName);
		}
	}
}
