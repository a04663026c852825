/*
 * Keeps a list of player records keyed by player ID plus snapshot key, in insertion order, and a
 * separate set of the non-empty snapshot keys added. Add and delete calls keep both collections in
 * step, and a delete that removes anything rebuilds the dictionary so that enumeration order still
 * matches insertion order. The index-based getters and GetIndex rely on that order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
	public class PlayerContainer
	{
		public PlayerContainer()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		private void Init()
		{
			// The composite key lets one player ID hold several entries that differ only by
			// snapshot key.
			playerList_ = new Dictionary<KeyValuePair<string, string>, PlayerData>();
			snapshotSet = new HashSet<string>();
			solritor.Debug.Assert(playerList_ != null);
		}

		private void Term()
		{
			DeletePlayerAll();
			playerList_ = null;
		}

		public void DeletePlayerAll()
		{
			playerList_.Clear();
		}

		public void AddPlayer(PlayerData player, bool isIgnoreSnapshotKey = false)
		{
			if(player != null)
			{
				KeyValuePair<string, string> key = new KeyValuePair<string, string>(player.PlayerID, player.SnapshotKey);
				// With the flag set, every entry for this player ID is dropped first, so (A,"s1")
				// and (A,"s2") become just (A,"s3") after adding A with "s3".
				if(isIgnoreSnapshotKey)
				{
					DeletePlayer(player, true);
					playerList_.Add(key, player);
				}
				else
				{
					// Without the flag, an exact (ID, snapshot key) duplicate is ignored, and the
					// first record stays.
					if(!playerList_.ContainsKey(key))
					{
						playerList_.Add(key, player);
					}
				}

				if(!string.IsNullOrEmpty(player.SnapshotKey))
				{
					snapshotSet.Add(player.SnapshotKey);
				}
			}
		}

		public void DeletePlayer(PlayerData player, bool isIgnoreSnapshotKey = false)
		{
			if (player != null)
			{
				
				bool isChanges = false;
				if (isIgnoreSnapshotKey)
				{
					// Each pass removes one match and then rescans a fresh copy of the keys, until
					// a pass finds none, so all entries for the ID are removed.
					while (true)
					{
						bool isChange = false;
						foreach (var key in playerList_.Keys.ToList())
						{
							if (key.Key == player.PlayerID)
							{
								playerList_.Remove(key);
								isChanges = true;
								isChange = true;
								if (!string.IsNullOrEmpty(key.Value))
								{
									snapshotSet.Remove(key.Value);
								}
								break;
							}
						}
						if (!isChange)
						{
							break;
						}
					}
				}
				else
				{
					KeyValuePair<string, string> key = new KeyValuePair<string, string>(player.PlayerID, player.SnapshotKey);
					if (playerList_.ContainsKey(key))
					{
						playerList_.Remove(key);
						isChanges = true;
						if (!string.IsNullOrEmpty(key.Value))
						{
							snapshotSet.Remove(key.Value);
						}
					}
				}

				if (isChanges)
				{
					//keyが削除されると一番うしろに持っていかれる
					Dictionary<KeyValuePair<string, string>, PlayerData> list = new Dictionary<KeyValuePair<string, string>, PlayerData>();
					// Copying out and re-adding makes the entries contiguous again, so a later Add
					// appends at the end of enumeration rather than filling a freed slot.
					foreach (var pair in playerList_)
					{
						list.Add(pair.Key, pair.Value);
					}

					playerList_.Clear();

					foreach (var pair in list)
					{
						playerList_.Add(pair.Key, pair.Value);
					}
				}
			}
		}

		public bool ContainsSnapshotKey(string snapshotKey)
		{
			// An empty or null key is never reported as present, matching AddPlayer, which never
			// stores one.
			return !string.IsNullOrEmpty(snapshotKey) && snapshotSet.Contains(snapshotKey);
		}

		public int GetPlayerNum()
		{
			return playerList_.Count;
		}

		public string GetPlayerIDByIndex(int index)
		{
			// Out-of-range indexes give null rather than throwing, and the position follows the
			// dictionary's enumeration order.
			if(index >= 0 && index < playerList_.Count)
			{
				int idx = 0;
				foreach(var key in playerList_.Keys.ToList())
				{
					if(idx == index)
					{
						return key.Key;
					}

					++idx;
				}
			}

			return null;
		}

		public PlayerData GetPlayerByIndex(int index)
		{
			if(index >= 0 && index < playerList_.Count)
			{
				return playerList_.Values.ToList()[index];
			}

			return null;
		}

		public List<string> GetPlayerIDList()
		{
			List<string> list = new List<string>();
			foreach(var key in playerList_.Keys.ToList())
			{
				list.Add(key.Key);
			}

			return list;
		}

		public List<PlayerData> GetPlayerList()
		{
			return playerList_.Values.ToList();
		}

		public bool ContainsPlayer(string playerID)
		{
			foreach (var key in playerList_.Keys.ToList())
			{
				if(key.Key == playerID)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the position of the first entry with this ID, or -1, so for
		/// (A,"s1"),(B,""),(A,"s2") the index of A is 0.
		/// </summary>
		public int GetIndex(string playerID)
		{
			int index = 0;
			foreach (var key in playerList_.Keys.ToList())
			{
				if (key.Key == playerID)
				{
					return index;
				}

				++index;
			}

			return -1;
		}

		public PlayerData SearchPlayerByPlayerID(string playerID, string snapshotKey = "", bool hasSnapshot = false, bool hasFaceData = false)
		{
			foreach (var key in playerList_.Keys.ToList())
			{
				// An empty snapshot key matches any entry for the ID. An entry failing a requested
				// received flag is skipped, and the search goes on to later entries for the same
				// ID.
				if (string.IsNullOrEmpty(snapshotKey))
				{
					if (key.Key == playerID)
					{
						if(hasSnapshot && !playerList_[key].SnapshotReceived)
						{
							continue;
						}

						if (hasFaceData && !playerList_[key].FaceDataReceived)
						{
							continue;
						}

						return playerList_[key];
					}
				}
				else
				{
					if (key.Key == playerID && key.Value == snapshotKey)
					{
						if(hasSnapshot && !playerList_[key].SnapshotReceived)
						{
							continue;
						}

						if (hasFaceData && !playerList_[key].FaceDataReceived)
						{
							continue;
						}

						return playerList_[key];
					}
				}
			}

			return null;
		}

		private Dictionary<KeyValuePair<string, string>, PlayerData> playerList_;
		private HashSet<string> snapshotSet;
	}
}
