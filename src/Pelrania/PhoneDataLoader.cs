/*
 * Resolves game assets on the device and keeps a local cache of asset bundles in step with a
 * server-side hash list. Asset requests try built-in Resources first, then bundles already held in
 * AssetBundles, then bundle files cached under persistentDataPath/assets, and finally a network
 * download. A sync pass works out which bundles to fetch now and which to defer, deletes cached
 * bundles the server no longer lists, and checks free disk space. It then runs capped batches of
 * downloads and records each written file's hash in hashes.json. The download dictionaries are
 * keyed by URL and act as shared state: a null value means queued, a WWW means started, and a
 * removed entry means finished, so asset requests can wait on a bundle that is still downloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace Pelrania {
	public class PhoneDataLoader : DataLoader {
		/// <summary>
		/// Cap on started (non-null) entries, counted separately within Downloads and within
		/// DeferredDownloads.
		/// </summary>
		static readonly int MaxConcurrentDownloads = 5;
		/// <summary>
		/// Number of deferred-loop iterations between hashes.json writes. A priority start counts
		/// twice.
		/// </summary>
		static readonly int HashWriteInterval = 10;
		/// <summary>
		/// Seconds waited between files in VerifyBundleHashes, so hashing is spread out over time.
		/// </summary>
		static readonly float HashCheckInterval = 3f;

		static string assetFolder = Path.Combine(Application.persistentDataPath, "assets");
		/// <summary>
		/// JSON object that maps bundle file names to the server hash recorded when each file was
		/// last written.
		/// </summary>
		static string checksumFilePath = Path.Combine(assetFolder, "hashes.json");

		/// <summary>
		/// assetContainer is a one-element array that acts as the result slot, because an iterator
		/// method cannot take out or ref parameters.
		/// </summary>
		protected override Coroutine GetAsset2<T>(string path, T[] assetContainer) {
			return StartCoroutine (GetAsset3 (path, assetContainer));
		}

		private IEnumerator GetAsset3<T>(string path, T[] assetContainer) where T: UnityEngine.Object {
			yield return StartCoroutine (GetAssetImpl (path, assetContainer));
		}

		/// <summary>
		/// Lookup order is Resources, then waiting on any queued download for the bundle, then a
		/// bundle already in AssetBundles, then the cached file, then a fresh download. Bundles
		/// opened here are unloaded after the single asset is read.
		/// </summary>
		private IEnumerator GetAssetImpl<T>(string path, T[] assetContainer) where T: UnityEngine.Object {

			assetContainer[0] = Resources.Load<T>(path);
			if(assetContainer[0] != null) {
				yield break;
			}

			// Example: "chars/hero" gives bundleID "chars", file "chars.unity3d" and assetID
			// "hero". With no slash, splitIndex is -1, so the bundle and asset IDs are both the
			// whole path. A leading slash (index 0) also keeps the whole path as bundleID.
			int splitIndex = path.IndexOf('/');
			string bundleID = splitIndex > 0 ? path.Substring(0, splitIndex) : path;
			string bundleFileName = bundleID + (bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".unity3d");
			string assetID = path.Substring(splitIndex + 1);
			string url = GetAssetBundleURL(bundleFileName);

			AssetBundle bundle = null;

			// A null entry means the download is queued but not yet started, so the loop polls
			// each frame until a WWW is assigned and then waits for that request.
			if(Downloads.ContainsKey(url)) {
				while(Downloads[url] == null) {
					yield return null;
				}
				yield return Downloads[url];
			}
			else if(DeferredDownloads.ContainsKey(url)) {

				// A deferred download that hasn't started is pushed into PriorityDownloads, so the
				// batch loop starts it ahead of the remaining deferred files.
				if(DeferredDownloads[url] == null) {
					PriorityDownloads.Add(url);
				}				
				while(DeferredDownloads[url] == null) {
					yield return null;
				}
				yield return DeferredDownloads[url];
			}

			// A resident bundle is used without unloading, because its owner keeps it in
			// AssetBundles. A null entry leaves the slot empty and trips the assertion.
			if(AssetBundles.ContainsKey(bundleID)) {

				if(AssetBundles[bundleID] != null) {
					assetContainer[0] = AssetBundles[bundleID].Load(assetID) as T;
				}

				solritor.Debug.AssertMsg(assetContainer[0] != null, bundleID + ": " + assetID + " was null");
				yield break;
			}

			if(bundle == null) {

				string filePath = Path.Combine(assetFolder, bundleFileName);
				if(File.Exists(filePath)) {
					// The whole file is read into memory before the bundle is created from it.
					AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(File.ReadAllBytes(filePath));
					yield return request;
					bundle = request.assetBundle;
				}
				else {
					url = GetAssetBundleURL(bundleFileName);
					// A download error throws and ends this coroutine, so the result slot keeps
					// whatever Resources returned.
					using(WWW www = new WWW(url)) {
						yield return www;
						if(www.error != null) {
							throw new Exception("WWW download (" + www.url + "):" + www.error);
						}

						// The folder may not exist yet on first run. This path is the same as
						// assetFolder.
						Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "assets"));
						File.WriteAllBytes(filePath, www.bytes);
						bundle = www.assetBundle;
					}
				}
			}

			if(bundle != null) {
				assetContainer[0] = bundle.Load(assetID, typeof(T)) as T;
				solritor.Debug.AssertMsg(assetContainer[0] != null, bundleID + ": " + assetID + " was null");
				// Unload(false) frees the bundle data but keeps the asset already loaded from it
				// alive.
				bundle.Unload(false);
			}
			else {
				UnityEngine.Debug.LogError("Bundle not loaded: " + bundleID);				
			}
		}

		protected override Coroutine GetAllAssets2<T>(string path, IList<T>[] assetContainer) {
			return StartCoroutine (GetAllAssets3 (path, assetContainer));
		}

		private IEnumerator GetAllAssets3<T>(string path, IList<T>[] assetContainer) where T: UnityEngine.Object {
			yield return StartCoroutine (GetAllAssetsImpl (path, assetContainer));
		}

		/// <summary>
		/// Unlike GetAssetImpl, this checks AssetBundles before waiting on downloads. A bundle
		/// opened from disk is registered in AssetBundles and AssetBundleCounters and stays
		/// resident, while a freshly downloaded bundle is unloaded after use.
		/// </summary>
		private IEnumerator GetAllAssetsImpl<T>(string path, IList<T>[] assetContainer) where T: UnityEngine.Object {
			
			// ToList never yields null, so an empty list is the case that falls through to the
			// bundles.
			assetContainer[0] = Resources.LoadAll<T>(path).ToList();
			if(assetContainer[0] != null && assetContainer[0].Count > 0) {
				yield break;
			}

			// Only the bundle part of the path matters here, because every object of type T in the
			// bundle is returned.
			int splitIndex = path.IndexOf('/');
			string bundleID = splitIndex > 0 ? path.Substring(0, splitIndex) : path;
			string bundleFileName = bundleID + (bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".unity3d");

			if(AssetBundles.ContainsKey(bundleID)) {
				if(AssetBundles[bundleID] != null) {
					assetContainer[0] = AssetBundles[bundleID].LoadAll(typeof(T)).Cast<T>().ToList();
				}

				solritor.Debug.AssertMsg(assetContainer[0] != null, bundleID + "contents were null");
				yield break;
			}

			string url = GetAssetBundleURL(bundleFileName);
			if(Downloads.ContainsKey(GetAssetBundleURL(bundleFileName))) {				
				while(Downloads[url] == null) {
					yield return null;
				}
				yield return Downloads[url];
			}
			else if(DeferredDownloads.ContainsKey(GetAssetBundleURL(bundleFileName))) {

				if(DeferredDownloads[url] == null) {
					PriorityDownloads.Add(url);
				}
				while(DeferredDownloads[url] == null) {
					yield return null;
				}
				yield return DeferredDownloads[url];
			}

			string filePath = Path.Combine(Path.Combine(Application.persistentDataPath, "assets"), bundleFileName);
			if(File.Exists(filePath)) {
				AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(File.ReadAllBytes(filePath));
				yield return request;
				AssetBundle bundle = request.assetBundle;
				if(!AssetBundles.ContainsKey(bundleID)) {
					AssetBundles.Add(bundleID, bundle);
				}
				AssetBundleCounters.Add(bundleID);
				assetContainer[0] = bundle.LoadAll(typeof(T)).Cast<T>().ToList();
				solritor.Debug.AssertMsg(assetContainer[0] != null, bundleID + "contents were null");
				if(AssetBundles[bundleID] != bundle) {
					bundle.Unload(false);
				}
				yield return null;
			}
			else {
				url = GetAssetBundleURL(bundleFileName);
				using(WWW www = new WWW(url)) {
					yield return www;
					if(www.error != null) {
						throw new Exception("WWW download (" + www.url + "):" + www.error);
					}

					Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "assets"));
					File.WriteAllBytes(filePath, www.bytes);

					// Downloaded bytes are written to disk first, so the next request for this
					// bundle takes the cached-file branch.
					assetContainer[0] = www.assetBundle.LoadAll(typeof(T)).Cast<T>().ToList();
					solritor.Debug.AssertMsg(assetContainer[0] != null, bundleID + "contents were null");
					www.assetBundle.Unload(false);
				}				
			}
		}

		/// <summary>
		/// Loads a bundle into AssetBundles and keeps it there, using LoadingAssetBundles to stop
		/// two coroutines loading the same ID. If the bundle is already resident on entry, nothing
		/// is loaded or counted and only the callback runs.
		/// </summary>
		protected override IEnumerator LoadAssetBundleIntoMemoryImpl(string bundleID, Action callback = null) {

			if(!AssetBundles.ContainsKey(bundleID) && !LoadingAssetBundles.Contains(bundleID)) {

				string bundleFileName = bundleID + (bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".unity3d");
				string url = GetAssetBundleURL(bundleFileName);

				if(Downloads.ContainsKey(url)) {
					while(Downloads[url] == null) {
						yield return null;
					}
					yield return Downloads[url];
				}
				else if(DeferredDownloads.ContainsKey(url)) {

					if(DeferredDownloads[url] == null) {
						PriorityDownloads.Add(url);
					}
					while(DeferredDownloads[url] == null) {
						yield return null;
					}
					yield return DeferredDownloads[url];
				}

				// This is re-checked after waiting, because another coroutine may have loaded the
				// bundle or started loading it meanwhile. That case goes to the else branch, which
				// only adds a counter entry.
				if(!AssetBundles.ContainsKey(bundleID) && !LoadingAssetBundles.Contains(bundleID)) {

					LoadingAssetBundles.Add(bundleID);

					string filepath = Path.Combine(assetFolder, bundleFileName);
					if(File.Exists(filepath)) {
						
						AssetBundleCreateRequest request = AssetBundle.CreateFromMemory(File.ReadAllBytes(filepath));
						yield return request;
						AssetBundle bundle = request.assetBundle;
						if(!AssetBundles.ContainsKey(bundleID) && bundle != null) {					
							AssetBundles.Add(bundleID, bundle);
						}
						AssetBundleCounters.Add(bundleID);

						if(LoadingAssetBundles.Contains(bundleID)) {
							LoadingAssetBundles.Remove(bundleID);
						}
						yield return null;
					}
					else {
						
						using(WWW www = new WWW(url)) {
							yield return www;
							if(www.error != null) {
								LoadingAssetBundles.Remove(bundleID);
								throw new Exception("WWW download (" + www.url + "):" + www.error);
							}

							if(!AssetBundles.ContainsKey(bundleID)) {
								// On this branch the bundle is kept in memory only. Nothing is
								// written to the cache folder.
								AssetBundles.Add(bundleID, www.assetBundle);
							}
							AssetBundleCounters.Add(bundleID);

							if(LoadingAssetBundles.Contains(bundleID)) {
								LoadingAssetBundles.Remove(bundleID);
							}
						}
					}
				}
				else {
					AssetBundleCounters.Add(bundleID);
				}
			}

			// Callers that skipped loading because another coroutine was mid-load wait here until
			// it finishes. The callback then runs on every path that does not throw.
			while(!AssetBundles.ContainsKey(bundleID) && LoadingAssetBundles.Contains(bundleID)) {
				yield return null;
			}

			if(callback != null) {
				callback();
			}
		}

		/// <summary>
		/// Server files that also appear in ServerChecksumDictionary download first, and the rest
		/// are deferred. Names that resolve outside the cache folder are dropped from both sets.
		/// </summary>
		protected override void DownloadLatestAssetFilesImpl() {
			Dictionary<string, string> filesToDownload = ServerHashDictionary.Where(pair => ServerChecksumDictionary.ContainsKey(pair.Key) && IsInsideAssetFolder(Path.Combine(assetFolder, pair.Key))).ToDictionary(pair => pair.Key, pair => pair.Value);
			Dictionary<string, string> filesToDefer = ServerHashDictionary.Where(pair => !ServerChecksumDictionary.ContainsKey(pair.Key) && IsInsideAssetFolder(Path.Combine(assetFolder, pair.Key))).ToDictionary(pair => pair.Key, pair => pair.Value);

			// The folder must exist before listing, and any cached .unity3d not listed by the
			// server is marked obsolete.
			Directory.CreateDirectory(assetFolder);
			List<string> obsoleteFiles = new DirectoryInfo(assetFolder).GetFiles("*.unity3d").Select(x => x.Name).Where(x => !filesToDownload.ContainsKey(x) && !filesToDefer.ContainsKey(x)).ToList();			

			// The dictionary is rebuilt from hashes.json on every sync, and later duplicate keys
			// overwrite earlier ones.
			LocalHashDictionary = new Dictionary<string, string>();
			if(File.Exists(checksumFilePath)) {
				IDictionary localHashDictionary = MiniJSON.Json.Deserialize(File.ReadAllText(checksumFilePath)) as IDictionary;
				foreach(var key in localHashDictionary.Keys) {
					if(!LocalHashDictionary.ContainsKey(key.ToString())) {
						LocalHashDictionary.Add(key.ToString(), localHashDictionary[key].ToString());
					}
					else {
						LocalHashDictionary[key.ToString()] = localHashDictionary[key].ToString();
					}
				}
			}

			long totalDownloadBytes = 0;
			foreach(var filename in ServerHashDictionary.Keys) {

				string bundleFileName = filename.ToString();
				string serverHash = ServerHashDictionary[filename].ToString();

				if(!IsInsideAssetFolder(Path.Combine(assetFolder, bundleFileName))) {
					continue;
				}

				// A file whose recorded hash matches the server hash is left out of both download
				// sets. For a mismatched file, the estimate adds the size difference: a 12 MB
				// server bundle over a 10 MB local copy adds 2 MB. A missing file adds its full
				// size.
				if(File.Exists(Path.Combine(assetFolder, bundleFileName))) {
					
					string localHash = LocalHashDictionary.ContainsKey(bundleFileName) ? LocalHashDictionary[bundleFileName] : string.Empty;					
					if(localHash.Equals(serverHash, StringComparison.OrdinalIgnoreCase)) {
						filesToDownload.Remove(bundleFileName);
						filesToDefer.Remove(bundleFileName);
					}
					else if(BundleSizeDictionary.ContainsKey(bundleFileName)) {
						totalDownloadBytes += BundleSizeDictionary[bundleFileName] - new FileInfo(Path.Combine(assetFolder, bundleFileName)).Length; 
					}
				}
				else if(BundleSizeDictionary.ContainsKey(bundleFileName)) {
					totalDownloadBytes += BundleSizeDictionary[bundleFileName];
				}
			}

			// Obsolete files are deleted and their hashes forgotten, so they stop counting as
			// available.
			foreach(string obsoleteFileName in obsoleteFiles) {
				string filePath = Path.Combine(assetFolder, obsoleteFileName);
				if(File.Exists(filePath)) {
					File.Delete(filePath);
				}
				if(LocalHashDictionary.ContainsKey(obsoleteFileName)) {
					LocalHashDictionary.Remove(obsoleteFileName);
				}
			}

			decimal availableSpaceInBytes = CheckDriveSpace.getAvailableSpaceInBytes(assetFolder);
			
			// The check runs only when bytes are needed. The dialog takes over, Decide quits the
			// application, and the method returns without starting any downloads.
			if(totalDownloadBytes > 0 && availableSpaceInBytes < (decimal) totalDownloadBytes) {
				GameMain.SetOperate(false);
				DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow ((int)DialogWindowMng.DlgId.NET_SERVICE, "NetService");
				failureDialog.Async = true;
				failureDialog.SetFullWidth(false);

				// Both figures become whole megabytes by truncation. For example, 52,428,800 bytes
				// shows as 50.
				availableSpaceInBytes /= (1024 * 1024);
				totalDownloadBytes /= (1024 * 1024);
				List<string> messageFormat = new string[]{ ((long) availableSpaceInBytes).ToString(), totalDownloadBytes.ToString() }.ToList();

				failureDialog.StartDialog (DialogWindow.DlgType.OK, NetErrorMessage.InsufficientDiskSpace.TextName, null, null, messageFormat, string.Empty, string.Empty, 0, 0, true, true);	
				failureDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) => {
					DialogWindowMng.GetInstance().DestroyDialogWindow (failureDialog);
					if (result == DialogWindow.DlgResult.Decide) {
						Application.Quit();
					}
				};
				failureDialog.SetPos (Vector3.zero);
				failureDialog.SetTailAlign (DialogWindow.TailAlign.Center);
				failureDialog.SetTailDisp (false);
				failureDialog.SetForefront (true);
				failureDialog.SetTransparent (false);
				failureDialog.SetEnterType (DialogWindow.EnterType.None);

				return;					
			}
						
			StartCoroutine(BatchAssetBundleDownloads(filesToDownload, filesToDefer));			
		}

		/// <summary>
		/// Runs in three phases: immediate downloads capped at MaxConcurrentDownloads, then
		/// deferred downloads (serving PriorityDownloads first), then hash verification.
		/// hashes.json is rewritten between steps, so finished downloads stay recorded if the app
		/// stops.
		/// </summary>
		IEnumerator BatchAssetBundleDownloads(Dictionary<string, string> filesToDownload, Dictionary<string, string> filesToDefer) {

			Dictionary<string, string> filenameMap = new Dictionary<string, string>();

			// Prepare dictionaries for initial downloads
			foreach(string filename in filesToDownload.Keys) {				
				// Replace strips every ".unity3d", so "town.unity3d" gives "town". Bundles already
				// resident are not queued.
				string bundleID = filename.Replace(".unity3d", string.Empty);
				string url = GetAssetBundleURL(filename);
				if(!Downloads.ContainsKey(url) && !AssetBundles.ContainsKey(bundleID)) {
					if(!filenameMap.ContainsKey(url)) {
						filenameMap.Add(url, filename);
					}
					// The null placeholder marks the URL as queued, which makes asset requests
					// wait instead of loading a stale file.
					Downloads.Add(url, null);
				}
			}
			foreach(string filename in filesToDefer.Keys) {				
				string bundleID = filename.Replace(".unity3d", string.Empty);
				string url = GetAssetBundleURL(filename);
				if(!DeferredDownloads.ContainsKey(url) && !AssetBundles.ContainsKey(bundleID)) {
					if(!filenameMap.ContainsKey(url)) {
						filenameMap.Add(url, filename);
					}
					DeferredDownloads.Add(url, null);
				}
			}

			// Start background downloads
			foreach(string url in Downloads.Where(pair => pair.Value == null).Select(pair => pair.Key).ToList()) {

				// Finished downloads remove their entry in DownloadAssetBundleToDisk, which frees
				// a slot here.
				while(Downloads.Values.Count(value => value != null) >= MaxConcurrentDownloads) {
					yield return null;
				}

				// Skips URLs this run did not queue or that were started elsewhere.
				if(!filenameMap.ContainsKey(url) || !Downloads.ContainsKey(url) || Downloads[url] != null) {
					continue;
				}

				// Saves hashes recorded by downloads finished so far before starting another.
				File.WriteAllText(checksumFilePath, MiniJSON.Json.Serialize(LocalHashDictionary, false));

				string filename = filenameMap[url];
				Downloads[url] = new WWW(url);
				StartCoroutine(DownloadAssetBundleToDisk(Downloads[url], Path.Combine(assetFolder, filename), filesToDownload[filename], filename));
			}		

			// Waits until every immediate download, including those from other runs, has finished
			// and been removed.
			while(Downloads.Count > 0) {
				yield return null;
			}

			File.WriteAllText(checksumFilePath, MiniJSON.Json.Serialize(LocalHashDictionary, false));

			// Defer remaining downloads
			int started = 0;		
			foreach(string url in DeferredDownloads.Where(pair => pair.Value == null).Select(pair => pair.Key).ToList()) {

				while(DeferredDownloads.Values.Count(value => value != null) >= MaxConcurrentDownloads) {
					yield return null;
				}

				started++;

				// A priority download is awaited to completion before the loop moves on. It stays
				// in PriorityDownloads until then, so DownloadAssetBundleToDisk can count it in
				// CompletedPriorityDownloads.
				if(PriorityDownloads.Count > 0) {
					string priorityUrl = PriorityDownloads.First();
					if(filenameMap.ContainsKey(priorityUrl) && DeferredDownloads.ContainsKey(priorityUrl) && DeferredDownloads[priorityUrl] == null) {
						started++;
						string priorityFilename = filenameMap[priorityUrl];
						DeferredDownloads[priorityUrl] = new WWW(priorityUrl);
						yield return StartCoroutine(DownloadAssetBundleToDisk(DeferredDownloads[priorityUrl], Path.Combine(assetFolder, priorityFilename), filesToDefer[priorityFilename], priorityFilename));
					}
					PriorityDownloads.Remove(priorityUrl);
				}

				// Example: ten plain iterations, or four plain iterations and three priority
				// starts, reach the interval and trigger a save.
				if(started >= HashWriteInterval) {
					File.WriteAllText(checksumFilePath, MiniJSON.Json.Serialize(LocalHashDictionary, false));					
					started = 0;
				} 

				if(!filenameMap.ContainsKey(url) || !DeferredDownloads.ContainsKey(url) || DeferredDownloads[url] != null) {
					continue;
				}

				string filename = filenameMap[url];
				DeferredDownloads[url] = new WWW(url);
				StartCoroutine(DownloadAssetBundleToDisk(DeferredDownloads[url], Path.Combine(assetFolder, filename), filesToDefer[filename], filename));
			}

			while(DeferredDownloads.Count > 0) {
				yield return null;
			}

			File.WriteAllText(checksumFilePath, MiniJSON.Json.Serialize(LocalHashDictionary, false));
			// Verification runs only after all deferred downloads have finished. Both hash
			// dictionaries are then cleared for the next sync.
			yield return StartCoroutine(VerifyBundleHashes());

			ServerHashDictionary.Clear();
			LocalHashDictionary.Clear();
		}

		/// <summary>
		/// The trailing separator stops a sibling such as "assets2/x" from matching the "assets"
		/// root. Inputs like "../x" resolve outside the root and return false.
		/// </summary>
		private static bool IsInsideAssetFolder(string filePath) {
			string root = Path.GetFullPath(assetFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(filePath).StartsWith(root, StringComparison.Ordinal);
		}

		/// <summary>
		/// A failed request is replaced by a fresh one on the same URL and retried recursively
		/// until one succeeds. The dictionary entry keeps the first WWW, but removal at the end
		/// uses the URL, which still matches.
		/// </summary>
		IEnumerator DownloadAssetBundleToDisk(WWW www, string localFilePath, string serverHash, string bundleFileName) {
			
			yield return www;
							
			if(www.error != null) {
				UnityEngine.Debug.Log("Retrying download: " + www.url);

				WWW retry = new WWW(www.url);
				www.Dispose();
				yield return StartCoroutine(DownloadAssetBundleToDisk(retry, localFilePath, serverHash, bundleFileName));
				yield break;
			}

			// A hash check happens only when a file already exists. A first download is written
			// as-is with the server hash recorded, while a mismatch leaves the old file and its
			// recorded hash in place.
			bool hashMatch = true;
			if(File.Exists(localFilePath)) {
				
				var md5 = MD5.Create();
				string computedHash = string.Empty;
				if(md5 != null) {
					// MD5 bytes become uppercase hex without dashes, which is compared with the
					// server hash ignoring case.
					computedHash = BitConverter.ToString(md5.ComputeHash(www.bytes)).ToUpper().Replace("-", string.Empty);
				}

				hashMatch = serverHash.Equals(computedHash, StringComparison.OrdinalIgnoreCase);
			}

			if(hashMatch) {
				File.WriteAllBytes(localFilePath, www.bytes);

				if(LocalHashDictionary.ContainsKey(bundleFileName)) {
					LocalHashDictionary[bundleFileName] = serverHash;
				}
				else {
					LocalHashDictionary.Add(bundleFileName, serverHash);
				}
			}
			else {
				UnityEngine.Debug.Log("Hash check fail for: " + bundleFileName);
			}

			if(www.assetBundle != null) {
				www.assetBundle.Unload(false);
			}
			// Removing the entry frees a concurrency slot and lets the batch wait loops finish.
			if(Downloads.ContainsKey(www.url)) {
				Downloads.Remove(www.url);
				CompletedDownloads++;
			}
			else if(DeferredDownloads.ContainsKey(www.url)) {
				DeferredDownloads.Remove(www.url);
				if(PriorityDownloads.Contains(www.url)) {
					CompletedPriorityDownloads++;
				}
			}
			www.Dispose();
		}

		/// <summary>
		/// Queues only a deferred download that hasn't started. Immediate downloads and URLs
		/// already queued are ignored.
		/// </summary>
		protected override void RequestPriorityDownloadImpl(string bundleID) {
			
			string url = DataLoader.GetAssetBundleURL(bundleID);
			if(Downloads.ContainsKey(url) || PriorityDownloads.Contains(url)) {
				return;
			}

			if(DeferredDownloads.ContainsKey(url) && DeferredDownloads[url] == null) {
				PriorityDownloads.Add(url);
			}
		}

		/// <summary>
		/// Hashes each cached bundle once across runs, tracked in checked.json, and waits
		/// HashCheckInterval between files. A file whose hash disagrees with hashes.json loses its
		/// entry, so it reports unavailable and counts as mismatched at the next sync.
		/// </summary>
		private IEnumerator VerifyBundleHashes() {

			var md5 = MD5.Create();
			if(md5 == null) {
				yield break;
			}

			HashSet<string> computedFiles = new HashSet<string>();
			string fileListPath = Path.Combine(assetFolder, "checked.json");
			if(File.Exists(fileListPath)) {
				IList computedFileList = MiniJSON.Json.Deserialize(File.ReadAllText(fileListPath)) as IList;
				foreach(var file in computedFileList) {
					computedFiles.Add(file.ToString());
				}
			}

			FileInfo[] files = new DirectoryInfo(assetFolder).GetFiles("*.unity3d");
			int count = 0;
			foreach(var file in files) {

				if(computedFiles.Contains(file.Name)) {
					continue;
				}

				string computedHash = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file.FullName))).ToUpper().Replace("-", string.Empty);
				
				// File may have been deleted in-between loading the data and this coroutine
				if(LocalHashDictionary.ContainsKey(file.Name) && !computedHash.Equals(LocalHashDictionary[file.Name], StringComparison.OrdinalIgnoreCase)) {
					LocalHashDictionary.Remove(file.Name);
					File.WriteAllText(checksumFilePath, MiniJSON.Json.Serialize(LocalHashDictionary, false));
					UnityEngine.Debug.Log("Hash fail: " + file.Name);
				}

				// The checked list is saved after each file, so an interrupted pass resumes where
				// it stopped.
				computedFiles.Add(file.Name);
				File.WriteAllText(fileListPath, MiniJSON.Json.Serialize(computedFiles, false));

				count++;
				yield return new WaitForSeconds(HashCheckInterval);
			}

			yield return null;
		}

		/// <summary>
		/// Availability means having a recorded hash in hashes.json, not just having the file on
		/// disk.
		/// </summary>
		protected override bool IsAssetBundleAvailableImpl(string bundleID) {
			if(File.Exists(checksumFilePath)) {
				IDictionary localHashDictionary = MiniJSON.Json.Deserialize(File.ReadAllText(checksumFilePath)) as IDictionary;
				return localHashDictionary.Contains(bundleID + ".unity3d");
			}			
			return false;
		}

		/// <summary>
		/// Data tables are loaded only when dataLists_ is null, one type after another, and then
		/// the messages bundle is loaded. Loaded stays false until all of this completes.
		/// </summary>
		private IEnumerator Load() {

			Loaded = false;

			if(dataLists_ == null) {
				dataLists_ = new Dictionary<Type, IList<GameData>>();
				yield return StartCoroutine(LoadGameData<EquipmentItemData>());
				yield return StartCoroutine(LoadGameData<ConsumableItemData>());
				yield return StartCoroutine(LoadGameData<IngredientItemData>());
				yield return StartCoroutine(LoadGameData<MonsterData>());
				yield return StartCoroutine(LoadGameData<SkillData>());
				yield return StartCoroutine(LoadGameData<QuestData>());
				yield return StartCoroutine(LoadGameData<QuestChainData>());				
				yield return StartCoroutine(LoadGameData<AccessoryItemData>());
			}

			yield return StartCoroutine(LoadAssetBundleIntoMemoryImpl("messages", null));

			Loaded = true;
		}

		/// <summary>
		/// For example, MonsterData uses "data_MonsterData". The bundle is made resident first, so
		/// GetAllAssetsImpl reads it from AssetBundles, and it is unloaded afterwards.
		/// Dictionary.Add throws if the type is already present.
		/// </summary>
		private IEnumerator LoadGameData<T>() where T: GameData {

			string path = "data_" + typeof(T).Name;
			IList<T>[] assetContainer = new IList<T>[1];						
			yield return StartCoroutine(LoadAssetBundleIntoMemoryImpl(path, null));
			yield return StartCoroutine(GetAllAssetsImpl(path, assetContainer));
			dataLists_.Add(typeof(T), assetContainer[0].Cast<GameData>().ToList());
			UnloadAssetBundleFromMemory(path, false);
		}
	}
}
