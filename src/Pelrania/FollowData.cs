/*
 * Tracks through one shared instance the player's followings, followers and pending follow
 * requests, plus per-player caches of following, follower and timeline data. FollowPlayer marks
 * the target as pending and sends a request. On success it moves the target into followings and
 * drops the caches the change affects; on error it only clears the pending mark. UnfollowPlayer
 * updates local state at once and sends its request with no callbacks. The cache setters, when
 * given the player's own ID, also rebuild the own sets from the dictionary keys.
 */
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// フォロー情報 (自分のフォロー・フォロワー、プレイヤー毎のキャッシュ)
	/// subjects_ はフォロー要求の応答待ちのプレイヤー
	/// </summary>
	public class FollowData
	{
		public static readonly FollowData Follow = new FollowData();

		public int MaxFollowingSlots { get; set; }
		public Dictionary<string, object> MyFollowingData = new Dictionary<string, object>();
		public Dictionary<string, object> MyFollowerData = new Dictionary<string, object>();

		private HashSet<string> followings_ = new HashSet<string>();
		private HashSet<string> followers_ = new HashSet<string>();
		private HashSet<string> subjects_ = new HashSet<string>();
		private Dictionary<string, IDictionary<string, object>> followingCache_ = new Dictionary<string, IDictionary<string, object>>();
		private Dictionary<string, IDictionary<string, object>> followerCache_ = new Dictionary<string, IDictionary<string, object>>();
		private Dictionary<string, IList<TimelineData>> timelineCache_ = new Dictionary<string, IList<TimelineData>>();

		public HashSet<string> FollowingPlayerIDs { get { return followings_; } }

		/// <summary>
		/// Replaces the whole set, and duplicate IDs collapse into one entry.
		/// </summary>
		public void SetupFollowings(List<string> playerIDs) { followings_ = new HashSet<string>(playerIDs); }
		public void SetupFollowers(List<string> playerIDs) { followers_ = new HashSet<string>(playerIDs); }
		public bool IsContainedInFollowings(string playerID) { return followings_.Contains(playerID); }
		public bool IsContainedInMyFollowings(string playerID) { return followings_.Contains(playerID); }
		public bool IsContainedInMyFollowSubjects(string playerID) { return subjects_.Contains(playerID); }
		public int GetMyFollowingNum() { return followings_.Count; }
		/// <summary>
		/// Pending requests count against the slots: with 9 followings, 1 pending request and
		/// MaxFollowingSlots of 10, the slots are full.
		/// </summary>
		public bool IsMyFollowingSlotFull() { return followings_.Count + subjects_.Count >= MaxFollowingSlots; }

		public void FollowPlayer(string playerID)
		{
			subjects_.Add(playerID);
			NetRequest request = NetRequestFactory.BuildFollowPlayerRequest(GameSave.PlayerID, playerID);
			request.Callback += (IDictionary<string, object> response) => {
				// On success the pending entry becomes a following.
				subjects_.Remove(playerID);
				followings_.Add(playerID);
				MyFollowingData.Clear();	// 次に使う時に取り直させる
				// Both the player's own following list and the target's follower list have
				// changed, so both cached copies are dropped.
				followingCache_.Remove(GameSave.PlayerID);
				followerCache_.Remove(playerID);
			};
			request.ErrorCallback += (IDictionary<string, object> response) => { subjects_.Remove(playerID); };
			NetServiceLocator.GetService().SendRequest(request);
		}

		public void UnfollowPlayer(string playerID)
		{
			// Local state changes before the server replies, and no callbacks are attached, so the
			// reply never revisits it.
			followings_.Remove(playerID);
			MyFollowingData.Remove(playerID);
			followingCache_.Remove(GameSave.PlayerID);
			followerCache_.Remove(playerID);
			NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildUnfollowPlayerRequest(GameSave.PlayerID, playerID));
		}

		// 自分のキャッシュは自分のフォロー・フォロワーとしても持つ
		public void SetupPlayerFollowingCacheData(string playerID, IDictionary<string, object> data)
		{
			followingCache_[playerID] = data;
			// For the player's own ID, the keys of data are taken as the followed player IDs.
			if (playerID == GameSave.PlayerID) { SetupFollowings(new List<string>(data.Keys)); }
		}
		public void SetupPlayerFollowerCacheData(string playerID, IDictionary<string, object> data)
		{
			followerCache_[playerID] = data;
			if (playerID == GameSave.PlayerID) { SetupFollowers(new List<string>(data.Keys)); }
		}
		public void SetupPlayerTimelineCacheData(string playerID, IList<TimelineData> timelines) { timelineCache_[playerID] = timelines; }

		public bool ValidFollowingCacheDataExists(string playerID) { return followingCache_.ContainsKey(playerID); }
		public bool ValidFollowerCacheDataExists(string playerID) { return followerCache_.ContainsKey(playerID); }
		public bool ValidTimelineCacheDataExists(string playerID) { return timelineCache_.ContainsKey(playerID); }
		/// <summary>
		/// The indexer throws KeyNotFoundException when there is no entry, so check the matching
		/// Valid...Exists method first.
		/// </summary>
		public IDictionary<string, object> GetPlayerFollowingCacheData(string playerID) { return followingCache_[playerID]; }
		public IDictionary<string, object> GetPlayerFollowerCacheData(string playerID) { return followerCache_[playerID]; }
		public IList<TimelineData> GetPlayerTimelineCacheData(string playerID) { return timelineCache_[playerID]; }
		public void InvalidatePlayerFollowingCacheData(string playerID) { followingCache_.Remove(playerID); }
		public void InvalidatePlayerTimelineCacheData(string playerID) { timelineCache_.Remove(playerID); }
	}
}
