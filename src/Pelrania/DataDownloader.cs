/*
 * Reports whether the "title" assets can be used, either as a bundle already in memory or found in
 * Resources, and asks DataLoader to load that bundle into memory.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 起動時に必要なアセット(タイトル)の取得
	/// </summary>
	public class DataDownloader : MonoBehaviour
	{
		const string BUNDLE_ID = "title";

		// 組み込み済み、またはメモリに読み込み済み
		public bool IsAssetsAvailable()
		{
			return DataLoader.IsAssetBundleLoaded(BUNDLE_ID) || Resources.LoadAll<Object>(BUNDLE_ID).Length > 0;
		}

		public void DownloadAssets()
		{
			DataLoader.LoadAssetBundleIntoMemory(BUNDLE_ID, null);
		}
	}
}
