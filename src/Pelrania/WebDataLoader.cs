/*
 * Loads assets from Resources first and falls back to asset bundles fetched through Unity's WWW
 * cache, using a per-bundle version number stored in PlayerPrefs. The part of a path before the
 * first slash names the bundle and the rest names the asset. Single-asset loads wait on entries in
 * Downloads and DeferredDownloads that the batch downloader fills in. DownloadLatestAssetFilesImpl
 * raises the version of each bundle whose server hash changed, then queues downloads. Results come
 * back through slot 0 of a caller-supplied array, because iterator methods cannot have out
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Pelrania
{
    public class WebDataLoader : DataLoader
    {
        /// <summary>
        /// Cap on non-null Downloads entries. BatchAssetBundleDownloads waits a frame whenever this
        /// many downloads are running.
        /// </summary>
        private static readonly int MaxConcurrentDownloads = 5;

        /// <summary>
        /// Nests two coroutines so that the returned Coroutine finishes only once GetAssetImpl has
        /// filled assetContainer[0].
        /// </summary>
        protected override Coroutine GetAsset2<T> (string path, T[] assetContainer)
        {
            return base.StartCoroutine( GetAsset3<T> (path, assetContainer));
        }

        private IEnumerator GetAsset3<T> (string path, T[] assetContainer) where T : UnityEngine.Object
        {
            yield return base.StartCoroutine (GetAssetImpl<T> (path, assetContainer));
        }
        
        private IEnumerator GetAssetImpl<T> (string path, T[] assetContainer) where T : UnityEngine.Object
        {
            // If Resources has the asset, the load ends here with no network access.
            assetContainer [0] = Resources.Load<T> (path);
            if (assetContainer [0] != null) {
                yield break;
            }
            // Example: "chara/face01" gives bundleID "chara", file name "chara.unity3d" and
            // assetID "face01". With no slash, IndexOf returns -1, so both bundleID and assetID
            // become the whole path.
            int splitIndex = path.IndexOf('/');
            string bundleID = splitIndex > 0 ? path.Substring (0, splitIndex) : path;
            string bundleFileName = new StringBuilder ().Append (bundleID).Append (bundleID.EndsWith (".unity3d", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".unity3d").ToString ();
            string assetID = path.Substring (splitIndex + 1);
            string url = GetAssetBundleURL (bundleFileName);
            // A null entry means the URL is reserved but its WWW has not been created yet. The
            // loop polls each frame until the batch downloader stores the WWW, then waits for that
            // WWW to finish. For a deferred URL that is still null, the URL is also added to
            // PriorityDownloads.
            if (Downloads.ContainsKey (url)) {
                while (Downloads [url] == null) {
                    yield return null;
                }
                yield return Downloads [url];
            } else if (DeferredDownloads.ContainsKey (url)) {
                if (DeferredDownloads [url] == null) {
                    PriorityDownloads.Add (url);
                }
                while (DeferredDownloads [url] == null) {
                    yield return null;
                }
                yield return DeferredDownloads [url];
            }
            // A bundle already held in AssetBundles is used directly. If its entry is null, the
            // asset stays null and only the assertion reports it.
            if (AssetBundles.ContainsKey (bundleID)) {
                if (AssetBundles [bundleID] != null) {
                    (assetContainer)[0] = AssetBundles [bundleID].Load (assetID) as T;
                }
                solritor.Debug.AssertMsg (assetContainer [0] != null, bundleID + ": " + assetID + " was null");
                yield break;
            }
            url = GetAssetBundleURL (bundleFileName);
            // Unity uses the saved version, or -1 when none is saved, to choose the cached copy. A
            // raised version number makes Unity fetch the bundle again.
            using (WWW www = WWW.LoadFromCacheOrDownload (url, PlayerPrefs.GetInt (bundleFileName + "_version", -1))) {
                yield return www;
                if (www.error != null) {
                    // Throwing ends this coroutine, which leaves assetContainer[0] null.
                    throw new Exception ("WWW download (" + www.url + "):" + www.error);
                }
                // AssetBundles is checked again after the wait, because another load may have put
                // the bundle into memory during it. That in-memory copy is preferred.
                if (AssetBundles.ContainsKey (bundleID)) {
                    if (AssetBundles [bundleID] != null) {
                        (assetContainer)[0] = AssetBundles [bundleID].Load (assetID) as T;
                    }
                    solritor.Debug.AssertMsg (assetContainer [0] != null, bundleID + ": " + assetID + " was null");
                    yield break;
                }
                assetContainer [0] = www.assetBundle.Load (assetID, typeof(T)) as T;
                solritor.Debug.AssertMsg (assetContainer [0] != null, bundleID + ": " + assetID + " was null");
                // Unload(false) frees the bundle but keeps the loaded asset alive, so the object
                // returned to the caller stays usable.
                www.assetBundle.Unload (false);
            }
        }
        
        /// <summary>
        /// Uses the same double-coroutine wrapping as GetAsset2, so completion means
        /// assetContainer[0] has been filled.
        /// </summary>
        protected override Coroutine GetAllAssets2<T> (string path, IList<T>[] assetContainer)
        {
            return base.StartCoroutine (GetAllAssets3<T> (path, assetContainer));
        }

        private IEnumerator GetAllAssets3<T> (string path, IList<T>[] assetContainer) where T : UnityEngine.Object
        {
            yield return base.StartCoroutine (GetAllAssetsImpl<T> (path, assetContainer));
        }
        
        private IEnumerator GetAllAssetsImpl<T> (string path, IList<T>[] assetContainer) where T : UnityEngine.Object
        {
            (assetContainer)[0] = Resources.LoadAll<T> (path).ToList ();
            // Resources.LoadAll gives an empty array when nothing matches, so only a non-empty
            // result skips the bundle lookup.
            if ((assetContainer)[0] != null && (assetContainer)[0].Count > 0) {
                yield break;
            }
            // Unlike GetAssetImpl, this path never waits on Downloads and ignores the part after
            // the slash. It returns every asset of type T in the bundle.
            int splitIndex = path.IndexOf('/');
            string bundleID = splitIndex > 0 ? path.Substring (0, splitIndex) : path;
            string bundleFileName = new StringBuilder ().Append (bundleID).Append (bundleID.EndsWith (".unity3d", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".unity3d").ToString ();
            if (AssetBundles.ContainsKey (bundleID)) {
                if (AssetBundles [bundleID] != null) {
                    (assetContainer)[0] = AssetBundles [bundleID].LoadAll (typeof(T)).Cast<T> ().ToList ();
                }
                solritor.Debug.AssertMsg (assetContainer [0] != null, bundleID + "contents were null");
                yield break;
            }
            string url = GetAssetBundleURL (bundleFileName);
            using (WWW www = WWW.LoadFromCacheOrDownload (url, PlayerPrefs.GetInt (bundleFileName + "_version", -1))) {
                yield return www;
                if (www.error != null) {
                    throw new Exception ("WWW download (" + www.url + "):" + www.error);
                }
                (assetContainer)[0] = www.assetBundle.LoadAll (typeof(T)).Cast<T> ().ToList ();
                solritor.Debug.AssertMsg (assetContainer [0] != null, bundleID + "contents were null");
                www.assetBundle.Unload (false);
            }
        }

        protected override IEnumerator LoadAssetBundleIntoMemoryImpl(string bundleID, System.Action callback = null)
        {
            // A download starts only when the bundle is neither loaded nor listed in
            // LoadingAssetBundles. Otherwise the coroutine just waits in the loop below.
            if (!AssetBundles.ContainsKey(bundleID) && !LoadingAssetBundles.Contains(bundleID))
            {
                string bundleFileName = new StringBuilder().Append(bundleID).Append(bundleID.EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase) ? string.Empty : ".unity3d").ToString();
                string url = GetAssetBundleURL(bundleFileName);
                using (WWW www = WWW.LoadFromCacheOrDownload(url, PlayerPrefs.GetInt(bundleFileName + "_version", -1)))
                {
                    yield return www;

                    // This is checked after the wait. If another caller added the bundle in the
                    // meantime, this result is logged and dropped, because Dictionary.Add would
                    // reject a duplicate key.
                    if (!AssetBundles.ContainsKey(bundleID))
                    {
                        if (www.error != null)
                        {
                            throw new Exception("WWW download (" + www.url + "):" + www.error);
                        }
                        AssetBundles.Add(bundleID, www.assetBundle);
						
                    }
                    else
                    {
                        Debug.Log("Skipping bundle: " + bundleID + ", error: " + (www.error != null));
                    }

                    AssetBundleCounters.Add(bundleID);
                }
            }

            // Polls each frame, so the callback runs only once the bundle is present in
            // AssetBundles.
            while (!AssetBundles.ContainsKey(bundleID))
            {
                yield return null;
            }

            if (callback != null)
            {
                callback();
            }
        }

        protected override void DownloadLatestAssetFilesImpl ()
        {
            // Every bundle name in ServerHashDictionary is queued, not only the changed ones. The
            // hash values are carried along, but BatchAssetBundleDownloads reads only the keys.
            Dictionary<string, string> bundlesToDownload = (new HashSet<string>((ServerHashDictionary.Keys).Cast<string>())).ToDictionary((bundle) => bundle, (bundle) => (ServerHashDictionary)[bundle]);
            foreach (var bundle in ServerHashDictionary.Keys)
            {
                // A changed hash raises the saved version by one, for example 3 to 4, or 0 to 1
                // when nothing was saved. Versions are updated before the batch starts because
                // every WWW request reads them.
                if (PlayerPrefs.GetString(bundle + "_hash") != (ServerHashDictionary)[bundle])
                {
                    PlayerPrefs.SetString (bundle + "_hash", (ServerHashDictionary)[bundle]);
                    PlayerPrefs.SetInt (bundle + "_version", PlayerPrefs.GetInt (bundle + "_version") + 1);
                }
            }
            base.StartCoroutine (BatchAssetBundleDownloads (bundlesToDownload));
        }

        private IEnumerator BatchAssetBundleDownloads (Dictionary<string, string> filesToDownload)
        {
            // Maps each URL reserved by this batch back to its file name, so later steps touch
            // only this batch's null entries.
            Dictionary<string, string> filenameMap = new Dictionary<string, string> ();
            foreach (string filename in filesToDownload.Keys) {
                string bundleID = filename.Replace (".unity3d", string.Empty);
                string url = GetAssetBundleURL (filename);
                // Adding a null value reserves the URL, and GetAssetImpl waits on that null.
                // Removing ".unity3d" makes bundleID match the keys used in AssetBundles.
                if (!Downloads.ContainsKey (url) && !AssetBundles.ContainsKey (bundleID)) {
                    if (!filenameMap.ContainsKey (url)) {
                        filenameMap.Add (url, filename);
                    }
                    Downloads.Add (url, null);
                }
            }
            // The pending URLs are copied with ToList because Downloads changes during the loop,
            // both here and when downloads finish.
            foreach (string url in (
                from pair in (Downloads).Where (delegate(KeyValuePair<string, WWW> pair) {
                    return pair.Value == null && filenameMap.ContainsKey (pair.Key);
                })
                select pair.Key).ToList ()) {
                // Counts running downloads, meaning non-null values, and yields a frame while the
                // count is at or above the cap.
                while ((Downloads.Values).Count (delegate(WWW value) {
                    return value != null;
                }) >= MaxConcurrentDownloads) {
                    yield return null;
                }
                string filename = filenameMap [url];
                uint crc = 0u;
                if (ServerChecksumDictionary.ContainsKey (filename) && ServerChecksumDictionary [filename] != null) {
                    // The server checksum is parsed as a hexadecimal string. When there is no
                    // checksum, crc stays 0, which tells Unity to skip the CRC check.
                    crc = Convert.ToUInt32 (ServerChecksumDictionary [filename], 16);
                }
                // Storing the WWW replaces the null reservation, which lets any GetAssetImpl
                // waiting on this URL continue.
                Downloads [url] = WWW.LoadFromCacheOrDownload (url, PlayerPrefs.GetInt (filename + "_version"), crc);
                base.StartCoroutine (DownloadAssetBundleToDisk (Downloads [url], filename, crc));
            }
            yield break;
        }

        private IEnumerator DownloadAssetBundleToDisk (WWW www, string filename, uint crc)
        {
            yield return www;
            // A failed download starts a fresh WWW and runs this method again on it, repeating
            // until one attempt succeeds.
            if (www.error != null) {
                Debug.Log ("Retrying download: " + www.url);
                WWW retry = WWW.LoadFromCacheOrDownload (www.url, PlayerPrefs.GetInt (filename + "_version"), crc);
                www.Dispose ();
                yield return base.StartCoroutine (DownloadAssetBundleToDisk (retry, filename, crc));
                yield break;
            }
            // This download only fills the cache. The bundle is unloaded straight away so nothing
            // stays in memory.
            if (www.assetBundle != null) {
                www.assetBundle.Unload (false);
            }
            // Only entries from Downloads add to CompletedDownloads. Deferred entries are removed
            // without being counted.
            if (Downloads.ContainsKey (www.url)) {
                Downloads.Remove (www.url);
                CompletedDownloads++;
            } else if (DeferredDownloads.ContainsKey (www.url)) {
                DeferredDownloads.Remove (www.url);
            }
            www.Dispose ();
            // Once no downloads remain, the completed count stays visible for a tenth of a second
            // and is then reset to 0.
            if (Downloads.Count == 0) {
                yield return new WaitForSeconds (0.1f);
                CompletedDownloads = 0;
            }
            yield break;
        }

        protected override void RequestPriorityDownloadImpl(string bundleID)
        {

        }

        /// <summary>
        /// A bundle counts as available when the server checksum list contains its ".unity3d" file
        /// name, whether or not it has been downloaded yet.
        /// </summary>
        protected override bool IsAssetBundleAvailableImpl(string bundleID)
        {
            return ServerChecksumDictionary.ContainsKey(bundleID + ".unity3d");
        }

        
    }
}
