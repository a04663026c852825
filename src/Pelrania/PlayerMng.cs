/*
 * Holds the local player's data and six player containers behind one static instance. Create
 * builds the instance and runs Init, which allocates every container but leaves the own player
 * null until MyPlayer is set. Destroy runs Term, which calls PreDestroy on each container and
 * drops it. Lookups by player ID check the own player first and then five of the containers in a
 * fixed order, returning the first match; the replica container is searched neither there nor in
 * HasSnapshotKey.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// プレイヤーデータマネージャ
	/// プレイヤーデータの生成、プレイヤーコンテナの管理を行う
	/// 
	/// ・プレイヤー個人データの生成
	/// ・プレイヤーコンテナの生成
	/// </summary>
	public class PlayerMng
	{
		//-------------------------------------------------------------
		//シングルトンオブジェクト制御
		//-------------------------------------------------------------
		private static PlayerMng instance_ = null;

		//自分のプレイヤー情報（必ず存在）
		private PlayerData myPlayer_;

		//パーティメンバーコンテナ
		private PlayerContainer partyPlayers_ = null;

		//一緒にいた人コンテナ
		private PlayerContainer leavePlayers_ = null;

		//街すれ違いコンテナ
		private PlayerContainer townPlayers_ = null;

		//追跡可能検索コンテナ
		private PlayerContainer followSearchPlayers_ = null;

		//タイムライン（友達含む）コンテナ
		private TimelinePlayerContainer timelinePlayers_ = null;

		//ライバル検索コンテナ
		private PlayerContainer replicaPlayers_ = null;

		/// <summary>
		/// 生成処理
		/// </summary>
		public PlayerMng()
		{
		}

		/// <summary>
		/// インスタンス生成
		/// </summary>
		public static PlayerMng Create()
		{
			// A second Create logs an error and returns the existing instance rather than
			// replacing it, so containers that are already filled are kept.
			if (instance_ != null)
			{
				solritor.Debug.Error("シングルトンオブジェクトPlayerMngを多重生成");
				return instance_;
			}

			instance_ = new PlayerMng();
			instance_.Init();

			return instance_;
		}

		/// <summary>
		/// インスタンス破棄
		/// </summary>
		public static void Destroy()
		{
			// Destroy with no instance does nothing, so it may be called more than once.
			if (instance_ == null)
			{
				return;
			}

			instance_.Term();
			instance_ = null;
		}

		/// <summary>
		/// インスタンス取得
		/// </summary>
		public static PlayerMng GetInstance()
		{
			// Returns null before Create and after Destroy, so callers need a null check there.
			return instance_;
		}

		//-------------------------------------------------------------
		//プロパティ定義
		//-------------------------------------------------------------
		//自プレイヤー情報

		public PlayerData MyPlayer
		{
			set
			{
				myPlayer_ = value;
			}
			get
			{
				return myPlayer_;
			}
		}

		//パーティメンバーコンテナ
		public PlayerContainer PartyPlayers
		{
			get
			{
				return partyPlayers_;
			}
		}

		//一緒にいた人コンテナ
		public PlayerContainer LeavePlayers
		{
			get
			{
				return leavePlayers_;
			}
		}

		//街すれ違いコンテナ
		public PlayerContainer TownPlayers
		{
			get
			{
				return townPlayers_;
			}
		}

		//追跡可能検索コンテナ
		public PlayerContainer FollowSearchPlayers
		{
			get
			{
				return followSearchPlayers_;
			}
		}

		//タイムラインコンテナ
		public TimelinePlayerContainer TimelinePlayers
		{
			get
			{
				return timelinePlayers_;
			}
		}

		//ライバル検索コンテナ
		public PlayerContainer ReplicaPlayers
		{
			get
			{
				return replicaPlayers_;
			}
		}

		/// <summary>
		/// プレイヤーIDからプレイヤーデータ検索
		/// </summary>
		/// <param name="playerID">検索対象プレイヤーID</param>
		/// <param name="hasSnapshot">スナップショットを持っているかどうか</param>
		/// <param name="hasFaceData">フェイスデータを持っているかどうか</param>
		/// <returns>プレイヤーデータ or null</returns>
		public PlayerData SearchPlayerByPlayerID(string playerID, string snapshotKey = "", bool hasSnapshot = false, bool hasFaceData = false)
		{
			// With no own player set, the search returns null at once without looking in any
			// container.
			if (MyPlayer == null)
			{
				return null;
			}

			// A null or empty snapshot key matches the own player by ID alone; otherwise both the
			// ID and the snapshot key must match. The hasSnapshot and hasFaceData flags are not
			// checked against the own player, only passed on to the containers.
			if (string.IsNullOrEmpty(snapshotKey))
			{
				if (MyPlayer.PlayerID == playerID)
				{
					return MyPlayer;
				}
			}
			else
			{
				if (MyPlayer.PlayerID == playerID && MyPlayer.SnapshotKey == snapshotKey)
				{
					return MyPlayer;
				}
			}

			// パーティメンバーを検索
			var playerData = PartyPlayers.SearchPlayerByPlayerID(playerID, snapshotKey, hasSnapshot, hasFaceData);

			// The search order is party, then people previously together, then town passes, then
			// follow search, then timeline. The first non-null result wins, so a player held in
			// several containers is returned from the earliest one.
			if (playerData != null)
			{
				return playerData;
			}

			// 一緒にいた人を検索
			playerData = LeavePlayers.SearchPlayerByPlayerID(playerID, snapshotKey, hasSnapshot, hasFaceData);

			if (playerData != null)
			{
				return playerData;
			}

			// 街すれ違い検索
			playerData = TownPlayers.SearchPlayerByPlayerID(playerID, snapshotKey, hasSnapshot, hasFaceData);

			if (playerData != null)
			{
				return playerData;
			}

			// 追跡可能の方を検索
			playerData = FollowSearchPlayers.SearchPlayerByPlayerID(playerID, snapshotKey, hasSnapshot, hasFaceData);

			if (playerData != null)
			{
				return playerData;
			}


			//タイムラインコンテナを検索
			playerData = TimelinePlayers.SearchPlayerByPlayerID(playerID, snapshotKey, hasSnapshot, hasFaceData);

			if (playerData != null)
			{
				return playerData;
			}

			return null;
		}

		public bool HasSnapshotKey(string snapshotKey)
		{
			// Checks the containers in a different order from the ID search, but the result is the
			// same boolean; the || chain stops at the first container that reports the key.
			return TimelinePlayers.ContainsSnapshotKey(snapshotKey)
				|| TownPlayers.ContainsSnapshotKey(snapshotKey)
				|| PartyPlayers.ContainsSnapshotKey(snapshotKey)
				|| LeavePlayers.ContainsSnapshotKey(snapshotKey)
				|| FollowSearchPlayers.ContainsSnapshotKey(snapshotKey);
		}

		//---------------------------------------------
		//private関数
		//---------------------------------------------
		private void Init()
		{
			// The own player starts as null, so SearchPlayerByPlayerID returns null for every ID
			// until MyPlayer is assigned.
			myPlayer_ = null;
			partyPlayers_ = new PlayerContainer();
			solritor.Debug.Assert(partyPlayers_ != null);
			leavePlayers_ = new PlayerContainer();
			solritor.Debug.Assert(leavePlayers_ != null);
			townPlayers_ = new PlayerContainer();
			solritor.Debug.Assert(townPlayers_ != null);
			followSearchPlayers_ = new PlayerContainer();
			solritor.Debug.Assert(followSearchPlayers_ != null);
			timelinePlayers_ = new TimelinePlayerContainer();
			solritor.Debug.Assert(timelinePlayers_ != null);
			replicaPlayers_ = new PlayerContainer();
			solritor.Debug.Assert(replicaPlayers_ != null);
		}

		private void Term()
		{
			// Each container is checked for null before PreDestroy, so Term tolerates fields that
			// are already cleared.
			if (partyPlayers_ != null)
			{
				partyPlayers_.PreDestroy();
				partyPlayers_ = null;
			}

			if (leavePlayers_ != null)
			{
				leavePlayers_.PreDestroy();
				leavePlayers_ = null;
			}

			if (townPlayers_ != null)
			{
				townPlayers_.PreDestroy();
				townPlayers_ = null;
			}

			if (followSearchPlayers_ != null)
			{
				followSearchPlayers_.PreDestroy();
				followSearchPlayers_ = null;
			}

			if (timelinePlayers_ != null)
			{
				timelinePlayers_.PreDestroy();
				timelinePlayers_ = null;
			}

			if (replicaPlayers_ != null)
			{
				replicaPlayers_.PreDestroy();
				replicaPlayers_ = null;
			}

			myPlayer_ = null;
		}
	}
}
