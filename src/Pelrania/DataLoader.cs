/*
 * Static front for one loader component. Init creates it by adding PhoneDataLoader to a new
 * GameObject, and Term unloads its bundles and destroys it. Every other static member goes through
 * instance_, so Init must run first. Asset lookup, bundle loading and downloading go to abstract
 * coroutine members, while this class holds the shared state: the download tables, the server
 * hash, checksum and size maps, and the per-request bundle counters. Unloading frees a bundle only
 * after its last counter entry is gone. Master data is read from dataLists_, keyed by type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// アセット・マスターデータの読み込み
	/// パス "bundle/asset" は Resources を先に、次にアセットバンドルを探す
	/// </summary>
	public abstract class DataLoader : MonoBehaviour
	{
		/// <summary>
		/// Set by Init and cleared by Term; Term returns early when it is null.
		/// </summary>
		static private DataLoader instance_;
		/// <summary>
		/// Built by GetAssetBundleURL on its first call and reused after that.
		/// </summary>
		static private string assetBundleURL_;

		protected Dictionary<string, WWW>         Downloads           = new Dictionary<string, WWW>();		// URL → 取得中 (null: 待ち)
		protected Dictionary<string, WWW>         DeferredDownloads   = new Dictionary<string, WWW>();
		protected List<string>                    PriorityDownloads   = new List<string>();
		protected Dictionary<string, AssetBundle> AssetBundles        = new Dictionary<string, AssetBundle>();	// バンドルID → メモリ上のバンドル
		protected List<string>                    AssetBundleCounters = new List<string>();		// 読み込み要求ごとに1つ
		protected List<string>                    LoadingAssetBundles = new List<string>();
		protected Dictionary<string, string>      ServerHashDictionary     = new Dictionary<string, string>();	// ファイル名 → ハッシュ
		protected Dictionary<string, string>      ServerChecksumDictionary = new Dictionary<string, string>();
		protected Dictionary<string, long>        BundleSizeDictionary     = new Dictionary<string, long>();
		protected Dictionary<string, string>      LocalHashDictionary      = new Dictionary<string, string>();
		/// <summary>
		/// GetDownloadProgress adds CompletedDownloads to the size of Downloads to get its total.
		/// </summary>
		protected int  CompletedDownloads;
		protected int  CompletedPriorityDownloads;
		protected bool Loaded;
		protected Dictionary<Type, IList<GameData>> dataLists_;

		protected abstract Coroutine GetAsset2<T>(string path, T[] assetContainer) where T : UnityEngine.Object;
		protected abstract Coroutine GetAllAssets2<T>(string path, IList<T>[] assetContainer) where T : UnityEngine.Object;
		protected abstract IEnumerator LoadAssetBundleIntoMemoryImpl(string bundleID, Action callback = null);
		protected abstract void DownloadLatestAssetFilesImpl();
		protected abstract void RequestPriorityDownloadImpl(string bundleID);
		protected abstract bool IsAssetBundleAvailableImpl(string bundleID);

		static public void Init()
		{
			GameObject go = new GameObject("DataLoader");
			instance_ = go.AddComponent<PhoneDataLoader>();
		}

		static public void Term()
		{
			if (instance_ == null) { return; }
			foreach (AssetBundle bundle in instance_.AssetBundles.Values) {
				// Unload(false) frees the bundle data but keeps the assets already loaded from it.
				if (bundle != null) { bundle.Unload(false); }
			}
			Destroy(instance_.gameObject);
			instance_ = null;
		}

		//-------------------------------------------------------------------------
		// アセット (Resources かメモリ上のバンドルにあればすぐに返る)
		//-------------------------------------------------------------------------
		static public T GetAsset<T>(string path) where T : UnityEngine.Object
		{
			T[] container = new T[1];
			// The container is read right after the call, without waiting for the coroutine, so a
			// value appears only when the implementation fills container[0] synchronously;
			// otherwise null is returned.
			instance_.GetAsset2(path, container);
			return container[0];
		}

		static public IList<T> GetAllAssets<T>(string path) where T : UnityEngine.Object
		{
			IList<T>[] container = new IList<T>[1];
			instance_.GetAllAssets2(path, container);
			// An unfilled slot becomes an empty list, so callers can enumerate the result without
			// a null check.
			return container[0] ?? new List<T>();
		}

		static public string GetAssetBundleURL(string fileName)
		{
			if (assetBundleURL_ == null) {
				assetBundleURL_ = Environment.GetEnvironmentVariable("ASSET_BUNDLE_URL") ?? new Uri(Path.GetFullPath(Path.Combine("Resources", "bundles"))).AbsoluteUri;
				// The trailing slash is added so that the file name can be appended directly.
				if (!assetBundleURL_.EndsWith("/", StringComparison.Ordinal)) { assetBundleURL_ += "/"; }
			}
			return assetBundleURL_ + fileName;
		}

		//-------------------------------------------------------------------------
		// ダウンロード
		//-------------------------------------------------------------------------
		static public void DownloadLatestAssetFiles(IDictionary hashes, IDictionary checksums, IDictionary sizes)
		{
			// All three server tables are replaced before DownloadLatestAssetFilesImpl runs, so it
			// sees only the newly passed tables.
			instance_.ServerHashDictionary = ToDictionary(hashes, v => v.ToString());
			instance_.ServerChecksumDictionary = ToDictionary(checksums, v => v.ToString());
			instance_.BundleSizeDictionary = ToDictionary(sizes, v => Convert.ToInt64(v));
			instance_.DownloadLatestAssetFilesImpl();
		}

		static private Dictionary<string, V> ToDictionary<V>(IDictionary src, Func<object, V> conv)
		{
			Dictionary<string, V> dst = new Dictionary<string, V>();
			if (src != null) {
				foreach (DictionaryEntry e in src) {
					// Entries with null values are skipped and keys are turned into strings; when
					// two keys have the same string form, the later one overwrites the earlier.
					// Convert.ToInt64 throws for a size it cannot convert.
					if (e.Value != null) { dst[e.Key.ToString()] = conv(e.Value); }
				}
			}
			return dst;
		}

		static public bool IsDownloading(bool includeDeferred = false)
		{
			// Deferred downloads count as busy only when includeDeferred is passed as true.
			return instance_.Downloads.Count > 0 || (includeDeferred && instance_.DeferredDownloads.Count > 0);
		}

		// 最初のダウンロードの進み (0～1)、件数、合計サイズ(KiB)
		static public float GetDownloadProgress(out int completed, out int total, out int sumDlSizeKiB)
		{
			DataLoader dl = instance_;
			completed = dl.CompletedDownloads;
			// Entries still waiting with a null WWW are included in total but add nothing to
			// progress below.
			total = dl.CompletedDownloads + dl.Downloads.Count;
			long size = 0;
			// Only files listed in the checksum table that also have a size entry are summed, in
			// bytes; integer division then gives KiB, so 3000 bytes becomes 2.
			foreach (string file in dl.ServerChecksumDictionary.Keys) {
				long s;
				if (dl.BundleSizeDictionary.TryGetValue(file, out s)) { size += s; }
			}
			sumDlSizeKiB = (int)(size / 1024);
			// When nothing is done and nothing is pending, progress reads as complete.
			if (total == 0) { return 1.0f; }
			float progress = completed;
			foreach (WWW www in dl.Downloads.Values) {
				// Each active download adds its own fraction: with 3 done, one at 0.5 and one
				// waiting, the result is (3 + 0.5) / 5 = 0.7.
				if (www != null) { progress += www.progress; }
			}
			return progress / total;
		}

		static public void RequestPriorityDownload(string bundleID) { instance_.RequestPriorityDownloadImpl(bundleID); }

		static public bool IsAssetBundleAvailable(string bundleID) { return instance_.IsAssetBundleAvailableImpl(bundleID); }

		static public List<string> GetDownloadedAssetFileNames()
		{
			// Returns only the file names of the .unity3d files under persistentDataPath/assets; a
			// missing folder gives an empty list.
			string folder = Path.Combine(Application.persistentDataPath, "assets");
			if (!Directory.Exists(folder)) { return new List<string>(); }
			return new DirectoryInfo(folder).GetFiles("*.unity3d").Select(f => f.Name).ToList();
		}

		//-------------------------------------------------------------------------
		// メモリ上のバンドル (要求ごとに数え、すべて解放されたら破棄)
		//-------------------------------------------------------------------------
		static public void LoadAssetBundleIntoMemory(string bundleID, Action callback = null)
		{
			instance_.StartCoroutine(instance_.CountedLoad(bundleID, callback));
		}

		static public void LoadAssetBundlesIntoMemory(IEnumerable<string> bundleIDs, Action callback = null)
		{
			// The IDs are copied with ToList before the coroutine starts, so later changes to the
			// caller's sequence do not affect this load.
			instance_.StartCoroutine(instance_.LoadAssetBundles(bundleIDs.ToList(), callback));
		}

		private IEnumerator LoadAssetBundles(List<string> bundleIDs, Action callback)
		{
			foreach (string bundleID in bundleIDs) {
				// Each load is awaited before the next one starts, so bundles load one at a time
				// and the callback runs after the last one.
				yield return StartCoroutine(CountedLoad(bundleID, null));
			}
			if (callback != null) {
				callback();
			}
		}

		// 読み込み済み・読み込み中のバンドルは Impl が数えないので、ここで数える
		private IEnumerator CountedLoad(string bundleID, Action callback)
		{
			// Each request for a bundle that is already in memory or in LoadingAssetBundles adds
			// one entry here, and each UnloadAssetBundleFromMemory call removes one.
			if (AssetBundles.ContainsKey(bundleID) || LoadingAssetBundles.Contains(bundleID)) { AssetBundleCounters.Add(bundleID); }
			// The implementation's iterator is returned unstarted; the caller's StartCoroutine
			// runs it.
			return LoadAssetBundleIntoMemoryImpl(bundleID, callback);
		}

		static public void UnloadAssetBundleFromMemory(string bundleID, bool unloadAllLoadedObjects = false)
		{
			DataLoader dl = instance_;
			// List.Remove drops only one occurrence, so the bundle stays in memory while other
			// requests still hold entries; for an ID that is not loaded, the call just removes a
			// stray counter.
			dl.AssetBundleCounters.Remove(bundleID);
			if (dl.AssetBundleCounters.Contains(bundleID) || !dl.AssetBundles.ContainsKey(bundleID)) { return; }
			// An entry whose bundle is null is still removed from the table.
			if (dl.AssetBundles[bundleID] != null) {
				dl.AssetBundles[bundleID].Unload(unloadAllLoadedObjects);
			}
			dl.AssetBundles.Remove(bundleID);
		}

		static public void UnloadAssetBundlesFromMemory(IEnumerable<string> bundleIDs, bool unloadAllLoadedObjects = false)
		{
			// The IDs are copied first, and an ID that appears twice is unloaded twice.
			foreach (string bundleID in bundleIDs.ToList()) {
				UnloadAssetBundleFromMemory(bundleID, unloadAllLoadedObjects);
			}
		}

		static public bool IsAssetBundleLoaded(string bundleID) { return instance_.AssetBundles.ContainsKey(bundleID); }

		static public bool IsAssetBundleLoadedAndAssetValid(string bundleID, string assetPath)
		{
			AssetBundle bundle;
			// True only when the bundle is in memory, is not null, and contains the given asset
			// path.
			return instance_.AssetBundles.TryGetValue(bundleID, out bundle) && bundle != null && bundle.Contains(assetPath);
		}

		//-------------------------------------------------------------------------
		// マスターデータ
		//-------------------------------------------------------------------------
		static public void LoadData() { instance_.StartCoroutine("Load"); }

		static public bool IsLoaded() { return instance_.Loaded; }

		static private IEnumerable<T> Data<T>() where T : GameData
		{
			IList<GameData> list;
			// Before the data tables exist, or for a type with no table, this returns an empty
			// sequence instead of throwing.
			if (instance_.dataLists_ == null || !instance_.dataLists_.TryGetValue(typeof(T), out list)) { return Enumerable.Empty<T>(); }
			// Cast throws when a stored entry is not a T.
			return list.Cast<T>();
		}

		static public T GetData<T>(string id) where T : GameData
		{
			// Linear search that returns the first entry with a matching ID, or null when none
			// matches.
			return Data<T>().FirstOrDefault(d => d.ID == id);
		}

		static public IList<T> GetDataAll<T>() where T : GameData { return Data<T>().ToList(); }

		static public List<string> GetIDList<T>() where T : GameData { return Data<T>().Select(d => d.ID).ToList(); }
	}
}
