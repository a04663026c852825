/*
 * Keeps a reference count for each equipment asset bundle, keyed by equipment ID, through one
 * component that Init creates. Init must run before any other static method, because they all go
 * through instance_. A load request raises the ID's count. If the ID is not marked loaded, a
 * coroutine asks DataLoader to load the bundle, waits until it reports loaded, marks the ID and
 * runs the callback. An unload lowers the count, and once no count remains it clears the mark and
 * asks DataLoader to unload the bundle.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania {
public class AvatarEquipmentManager : MonoBehaviour {
	public static void Init() {
		if (instance_ == null) {
			// An existing scene object with this name is reused, and calls made after instance_ is
			// set do nothing.
			GameObject obj = GameObject.Find("AvatarEquipmentManager");
			if (obj == null) {
				obj = new GameObject("AvatarEquipmentManager");
			}
			instance_ = obj.AddComponent<AvatarEquipmentManager>();
		}
	}

	public static void LoadEquipmentAssetBundle(string equipID, Action callback = null) {
		solritor.Debug.Assert(string.IsNullOrEmpty(equipID) == false);

		// count up
		if (instance_.equipCounters_.ContainsKey(equipID)) {
			// Every request counts, even for a bundle that is already loaded, so each one needs
			// its own unload.
			++instance_.equipCounters_[equipID];
		} else {
			instance_.equipCounters_.Add(equipID, 1);
		}

		// An ID that is already loaded runs its callback at once, within this call.
		if (instance_.loadedEquips_.Contains(equipID)) {
			if (callback != null)
				callback();
			return;
		}

		instance_.StartCoroutine(instance_.LoadEquipmentAssetBundleImpl(equipID, callback));
	}

	public static void LoadEquipmentAssetBundles(IEnumerable<string> equipIDs, Action callback = null) {
		solritor.Debug.Assert(equipIDs != null);

		// Only IDs not yet loaded get a load call with the group callback; already loaded IDs in the
		// group only have their counters raised here.
		var ids = equipIDs.ToList();
		foreach (var loadedID in ids.Where((x) => instance_.loadedEquips_.Contains(x))) {
			LoadEquipmentAssetBundle(loadedID);
		}
		var loadList = (from id in ids
			where (instance_.loadedEquips_.Contains(id) == false)
			select id).ToList();
		if (loadList.Count <= 0) // already loaded
		{
			if (callback != null) {
				callback();
			}
			return;
		}

		// Each callback removes its own ID, so with three pending IDs the group callback runs only
		// after the third has finished.
		loadList.ForEach((id) => {
			LoadEquipmentAssetBundle(id, () => {
				loadList.Remove(id);
				if (loadList.Count <= 0) {
					if (callback != null) {
						callback();
					}
				}
			});
		});
	}

	private IEnumerator LoadEquipmentAssetBundleImpl(string equipID, Action callback = null) {
		if (instance_.loadedEquips_.Contains(equipID) == false) {
			yield return StartCoroutine(LoadEquipmentAssetBundleImpl2(equipID));

			// 連続でLoadした場合は、２回AssetBundleを読もうとしてしまうが、
			// 2回目読んだ時にはawaitしていないため、読めない
			// ここでLoadチェックするのは面倒なのでLoad済みかチェックで回避
			if (instance_.loadedEquips_.Contains(equipID) == false) {
				instance_.loadedEquips_.Add(equipID);
			}
		}

		if (callback != null) {
			callback();
		}
	}

	private IEnumerator LoadEquipmentAssetBundleImpl2(string equipID) {
		DataLoader.LoadAssetBundleIntoMemory(equipID, null);
		// Polls once per frame until DataLoader reports the bundle as loaded.
		while (!DataLoader.IsAssetBundleLoaded(equipID)) {
			yield return null;
		}
	}

	public static void UnloadEquipmentAssetBundle(string equipID) {
		if (instance_.equipCounters_.ContainsKey(equipID)) {
			// For example, after two loads the first unload leaves a count of 1 and keeps the
			// bundle.
			if ((--instance_.equipCounters_[equipID]) <= 0) {
				instance_.equipCounters_.Remove(equipID);
			}
		}

		// This is also reached for an ID that never had a count, which still triggers the
		// DataLoader unload.
		if (instance_.equipCounters_.ContainsKey(equipID) == false) {
			if (instance_.loadedEquips_.Contains(equipID)) {
				instance_.loadedEquips_.Remove(equipID);
			}
			DataLoader.UnloadAssetBundleFromMemory(equipID, false);
		}
	}

	public static void UnloadEquipmentAssetBundles(IEnumerable<string> equipIDs) {
		foreach (var id in equipIDs) {
			UnloadEquipmentAssetBundle(id);
		}
	}

	public static void DumpLoadedEquipments() {
		foreach (var key in instance_.loadedEquips_) {
			solritor.Debug.Print(key);
		}
		solritor.Debug.Print("loaded equipments: " + instance_.loadedEquips_.Count);
	}

	static AvatarEquipmentManager instance_ = null;
	/// <summary>
	/// Holds the IDs whose loading has finished, while equipCounters_ holds the requests still open
	/// for each ID.
	/// </summary>
	List<string> loadedEquips_ = new List<string>();
	Dictionary<string, int> equipCounters_ = new Dictionary<string, int>();

	public static void DumpEquipmentCounters() {
		foreach (var key in instance_.equipCounters_) {
			solritor.Debug.Print(key.Key + "=" + key.Value);
		}
		solritor.Debug.Print("equipment counters: " + instance_.equipCounters_.Count);
	}
}
}
