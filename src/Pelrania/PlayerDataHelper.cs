/*
 * Static helper that turns server and save dictionaries into PlayerData objects and back, and
 * keeps small lookup tables for equipment slots, face parts, battle animations and friendship
 * bonuses. Incoming snapshots, avatars and player lists are parsed by ParseToPlayer and ParseFace,
 * then stored in the PlayerMng town, timeline or replica containers. Party state is written into
 * GameSave as dungeon progress or replica data and read back by the matching restore and load
 * methods. The only mutable shared state is the forbidden-word set, which stays empty until
 * InitData loads it, so IsForbiddenName matches nothing before then.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{

	// プレイヤーデータ便利機能
	//   Usage: PlayerDataHelper.メソッド名(...);

	public class PlayerDataHelper
	{
		#region 定数
		
		/// <summary>
		/// Maps each equipment slot to a name string. SearchEquipSlotInfoByEquipSlot falls back to
		/// the first entry, Body, when a slot is not listed here.
		/// </summary>
		private static EquipSlotInfo[] g_equipSlotInfoList = 
		{
			new EquipSlotInfo(PlayerEquipSlot.Body, "Body"),
			new EquipSlotInfo(PlayerEquipSlot.LeftHand, "LeftHand"),
			new EquipSlotInfo(PlayerEquipSlot.RightHand, "RightHand"),
		};
	
		/// <summary>
		/// One entry per face or body part, pairing the enum value with the key used in avatar
		/// dictionaries. SerializeFace and ParseFace loop over this array by index and cast the
		/// index to AFLPartsType. The entry count therefore sets how many enum values they visit,
		/// while the order of entries here does not matter.
		/// </summary>
		private static FacePartsInfo[] g_facePartsInfoList = 
		{
			new FacePartsInfo(AFLPartsType.FacelineType, "face"),
			new FacePartsInfo(AFLPartsType.FacelineColor, "faceColor"),
			new FacePartsInfo(AFLPartsType.HairType, "hairFront"),
			new FacePartsInfo(AFLPartsType.HairColor, "hairColor"),
			new FacePartsInfo(AFLPartsType.EyebrowType, "eyebrow"),
			new FacePartsInfo(AFLPartsType.EyebrowScale, "eyebrowScale"),
			new FacePartsInfo(AFLPartsType.EyebrowRotate, "eyebrowRotate"),
			new FacePartsInfo(AFLPartsType.EyebrowX, "eyebrowX"),
			new FacePartsInfo(AFLPartsType.EyebrowY, "eyebrowY"),
			new FacePartsInfo(AFLPartsType.EyeType, "eye"),
			new FacePartsInfo(AFLPartsType.EyeScale, "eyeScale"),
			new FacePartsInfo(AFLPartsType.EyeRotate, "eyeRotate"),
			new FacePartsInfo(AFLPartsType.EyeX, "eyeX"),
			new FacePartsInfo(AFLPartsType.EyeY, "eyeY"),
			new FacePartsInfo(AFLPartsType.NoseType, "nose"),
			new FacePartsInfo(AFLPartsType.NoseScale, "noseScale"),
			new FacePartsInfo(AFLPartsType.NoseY, "noseY"),
			new FacePartsInfo(AFLPartsType.MouthType, "mouth"),
			new FacePartsInfo(AFLPartsType.MouthScale, "mouthScale"),
			new FacePartsInfo(AFLPartsType.MouthY, "mouthY"),
			new FacePartsInfo(AFLPartsType.BodyHeight, "bodyHeight"),
			new FacePartsInfo(AFLPartsType.BodyBuild, "bodyBuild"),
			new FacePartsInfo(AFLPartsType.AccessoryTypes, "accessories"),
		};
	
		/// <summary>
		/// Pairs each battle animation type with a clip name, a clip name for two-handed use, and a
		/// loop flag. The two names differ only for BattleWait and Attack; the _BH entries use the
		/// same clip in both columns.
		/// </summary>
		private static ModelAnimInfo[] g_modelAnimInfoList = 
		{
			new ModelAnimInfo(BattleModel.AnimType.Wait, "wait_001", "wait_001", true),
			new ModelAnimInfo(BattleModel.AnimType.Run, "run_001", "run_001", true),
			new ModelAnimInfo(BattleModel.AnimType.BattleWait, "battle_wait_001", "bothhands_battle_wait_001", true),
			new ModelAnimInfo(BattleModel.AnimType.Attack, "attack_001", "bothhands_attack_001", false),
			new ModelAnimInfo(BattleModel.AnimType.ChantBegin, "chant_001", "chant_001", false),
			new ModelAnimInfo(BattleModel.AnimType.ChantMain, "chant_002", "chant_002", true),
			new ModelAnimInfo(BattleModel.AnimType.ChantEnd, "chant_003", "chant_003", false),
			new ModelAnimInfo(BattleModel.AnimType.Damage, "damage_001", "damage_001", false),
			new ModelAnimInfo(BattleModel.AnimType.Down, "down_001", "down_001", false),

			new ModelAnimInfo(BattleModel.AnimType.Wait_BH, "bothhands_wait_001", "bothhands_wait_001", true),
			new ModelAnimInfo(BattleModel.AnimType.Run_BH, "bothhands_run_001", "bothhands_run_001", true),
			new ModelAnimInfo(BattleModel.AnimType.BattleWait_BH, "bothhands_battle_wait_001", "bothhands_battle_wait_001", true),
			new ModelAnimInfo(BattleModel.AnimType.Attack_BH, "bothhands_attack_001", "bothhands_attack_001", false),
			new ModelAnimInfo(BattleModel.AnimType.Damage_BH, "bothhands_damage_001", "bothhands_damage_001", false),
			new ModelAnimInfo(BattleModel.AnimType.Down_BH, "bothhands_down_001", "bothhands_down_001", false),
		};

		/// <summary>
		/// bonusPowerLevel is the number of levels added above level 1 when
		/// GetPlayerFriendshipPower looks up friendship power. None gives 0, so it adds no bonus.
		/// </summary>
		private static FriendshipInfo[] g_friendshipInfoList =
		{
			new FriendshipInfo(FriendshipLevel.None, 0),
			new FriendshipInfo(FriendshipLevel.Bronze, 1),
			new FriendshipInfo(FriendshipLevel.Silver, 5),
			new FriendshipInfo(FriendshipLevel.Gold, 10),
			new FriendshipInfo(FriendshipLevel.Platinum, 15),
		};

		#endregion

		// MARK: 禁止ワード
		private static HashSet<string> g_forbiddenWordList = new HashSet<string>();
		/// <summary>
		/// Reads the forbidden-word list from the "ai/AIPlayers" JSON asset. A missing asset or a
		/// document that does not parse leaves the current set untouched.
		/// </summary>
		public static void InitData()
		{
			var file = DataLoader.GetAsset<TextAsset>("ai/AIPlayers");
			if (file == null)
			{
				return;
			}

			var dict = (IDictionary)MiniJSON.Json.Deserialize(file.text);
			if (dict == null)
			{
				return;
			}

			// The set is cleared only when the key is present, so a document without
			// "forbiddenWordList" keeps any words loaded earlier. UnionWith also drops duplicate
			// entries.
			if(dict.Contains("forbiddenWordList")){
				g_forbiddenWordList.Clear();
				g_forbiddenWordList.UnionWith((dict["forbiddenWordList"] as IList).Cast<string>());
			}
		}

		// MARK: 名前に禁止ワードが含まれているかどうか調べる
		public static bool IsForbiddenName(string name)
		{
			// Each stored word is used as a regular expression, matched case-insensitively
			// anywhere in the name. For example, the pattern "ab+c" matches "xABBCy". A null or
			// empty name returns false without checking any pattern.
			if (g_forbiddenWordList != null && !string.IsNullOrEmpty(name))
			{
				foreach (var rex in g_forbiddenWordList)
				{
					// Empty patterns are skipped, because an empty regex would match every name. A
					// new Regex is built on every call, and an invalid pattern makes the Regex
					// constructor throw ArgumentException.
					if (!string.IsNullOrEmpty(rex))
					{
						var regex = new Regex(rex, RegexOptions.IgnoreCase);
						if (regex.IsMatch(name))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		// MARK: 装備スロットから、装備スロット情報を検索

		public static EquipSlotInfo SearchEquipSlotInfoByEquipSlot(PlayerEquipSlot equipSlot)
		{
			// Linear scan over a three-entry table. An unknown slot returns entry 0 (Body) rather
			// than null, because these are structs and the method has no "not found" value.
			for (int i = 0; i < g_equipSlotInfoList.Length; i++)
			{
				if (g_equipSlotInfoList[i].equipSlot == equipSlot)
				{
					return g_equipSlotInfoList[i];
				}
			}
			return g_equipSlotInfoList[0];
		}

		// MARK: パーツタイプから、顔パーツ情報を検索

		public static FacePartsInfo SearchFacePartsInfoByPartsType(AFLPartsType partsType)
		{
			// An unknown parts type returns the FacelineType entry. Callers that cast an index
			// beyond the enum range therefore get FacelineType back.
			for (int i = 0; i < g_facePartsInfoList.Length; i++)
			{
				if (g_facePartsInfoList[i].partsType == partsType)
				{
					return g_facePartsInfoList[i];
				}
			}
			return g_facePartsInfoList[0];
		}

		// MARK: 動作タイプから、モデル動作情報を検索
		
		public static ModelAnimInfo SearchModelAnimInfoByAnimType(BattleModel.AnimType animType)
		{
			// An unmatched animation type returns the Wait entry. Use
			// IsModelAnimInfoExistByAnimType first when a silent fallback to Wait is not wanted.
			for (int i = 0; i < g_modelAnimInfoList.Length; i++)
			{
				if (g_modelAnimInfoList[i].animType == animType)
				{
					return g_modelAnimInfoList[i];
				}
			}
			return g_modelAnimInfoList[0];
		}

		// MARK: 動作タイプから、モデル動作情報の有無を調べる
		
		public static bool IsModelAnimInfoExistByAnimType(BattleModel.AnimType animType)
		{
			// Same scan as SearchModelAnimInfoByAnimType, but it reports whether a match exists
			// instead of falling back to the first entry.
			for (int i = 0; i < g_modelAnimInfoList.Length; i++)
			{
				if (g_modelAnimInfoList[i].animType == animType)
				{
					return true;
				}
			}
			return false;
		}
		
		// MARK: 仲良し度から、仲良し度情報を検索
		
		public static FriendshipInfo SearchFriendshipInfoByFriendshipLevel(FriendshipLevel friendshipLevel)
		{
			// Unlisted levels fall back to the None entry, which has a bonus of 0.
			for (int i = 0; i < g_friendshipInfoList.Length; i++)
			{
				if (g_friendshipInfoList[i].friendshipLevel == friendshipLevel)
				{
					return g_friendshipInfoList[i];
				}
			}
			return g_friendshipInfoList[0];
		}

		// MARK: 元素リストを取得
		
		public static List<Essence> GetEssenceList()
		{
			// Builds the list from every value declared in the Essence enum, in declaration order.
			// Each call returns a new list, so callers can change it freely.
			return System.Enum.GetValues(typeof(Essence)).Cast<Essence>().ToList();
		}
		
		// MARK: プレイヤー基礎戦闘力を取得
		
		public static BattlePower GetPlayerBasePower(PlayerData player)
		{
			// プレイヤー基礎戦闘力
			BattlePower playerBasePower = new BattlePower();
			Debug.Assert(playerBasePower != null);
			// A null player, or a job and level with no power data, returns a freshly constructed
			// BattlePower holding its default values.
			if (player != null)
			{
				// The level used is the level of the player's current job, not a combined or
				// highest level.
				int level = player.GetLevel(player.Job);
				PlayerPowerData playerPower = PlayerPowerMng.GetPowerData(player.Job, level);
				if (playerPower != null)
				{
					playerBasePower.CopyFrom(playerPower.BasePower);
				}
			}
			return playerBasePower;
		}

		// MARK: プレイヤー友情戦闘力を取得
		
		public static BattlePower GetPlayerFriendshipPower(PlayerData player)
		{
			// プレイヤー基礎戦闘力
			BattlePower playerBasePower = new BattlePower();
			Debug.Assert(playerBasePower != null);

			if (player != null)
			{
				// プレイヤー友情レベルから、プレイヤー友情戦闘力Levを取得
				FriendshipLevel friendshipLevel = FriendshipLevel.None;
				
				PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
				// Friendship is read from the local player's table, keyed by the other player's
				// ID. The local player itself, or any player when MyPlayer is null, keeps level
				// None and gets a zero bonus.
				if (myPlayer != null && player.PlayerID != myPlayer.PlayerID) // player could be in town
				{
					if (myPlayer.FriendshipLevels.ContainsKey(player.PlayerID))
					{
						friendshipLevel = myPlayer.FriendshipLevels[player.PlayerID];
					}
				}

				// Example: Silver has a bonus of 5, so the result is the job's base power at level
				// 6 minus its base power at level 1. None gives level 1 minus level 1, which is an
				// all-zero difference.
				FriendshipInfo friendshipInfo = SearchFriendshipInfoByFriendshipLevel(friendshipLevel);

				// プレイヤー基礎戦闘力Lv1
				PlayerPowerData playerPower1 = PlayerPowerMng.GetPowerData(player.Job, 1);

				// プレイヤー基礎戦闘力Lv2
				PlayerPowerData playerPower2 = PlayerPowerMng.GetPowerData(player.Job, 1 + friendshipInfo.bonusPowerLevel);
				
				//------------------------------
				// 友情基礎戦闘力
				//------------------------------
				
				playerBasePower.CopyFrom(playerPower2.BasePower);
				// Both level lookups are used without a null check, so power data must exist for
				// the job at level 1 and at level 1 plus the bonus.
				playerBasePower.Sub(playerPower1.BasePower);
			}

			return playerBasePower;
		}

		// MARK: ジョブから、アイテムを見につける

		public static void SetupInitialEquipmentByJob(PlayerData player, bool isEmptyHanded)
		{
			// アイテム登録
			if (player != null)
			{
				// 体
				player.SetEquip(PlayerEquipSlot.Body, new EquipmentData(
					GetInitialEquipmentIDByJob(player.Job, PlayerEquipSlot.Body), string.Empty));
				// 左手
				if (isEmptyHanded)
				{
					// Empty-handed setup clears both hands with empty ID and key strings. The body
					// slot is still given the job's initial armor in every case.
					player.SetEquip(PlayerEquipSlot.LeftHand, new EquipmentData(string.Empty, string.Empty));
				}
				else
				{
					player.SetEquip(PlayerEquipSlot.LeftHand, new EquipmentData(
						GetInitialEquipmentIDByJob(player.Job, PlayerEquipSlot.LeftHand), string.Empty));
				}
				// 右手
				if (isEmptyHanded)
				{
					player.SetEquip(PlayerEquipSlot.RightHand, new EquipmentData(string.Empty, string.Empty));
				}
				else
				{
					player.SetEquip(PlayerEquipSlot.RightHand, new EquipmentData(
						GetInitialEquipmentIDByJob(player.Job, PlayerEquipSlot.RightHand), string.Empty));
				}
			}
		}
		
		/// <summary>
		/// Looks up each slot's initial item for the job in the inventory and builds the
		/// save-format equipped-equipment dictionary from their IDs and keys. Passing null as the
		/// second argument searches by ID alone.
		/// </summary>
		public static IDictionary<string, object> MakeInitialEquippedEquipments(PlayerJob job)
		{
			// 体
			string body = string.Empty;
			string body_key = string.Empty;
			// 左手
			string leftHand = string.Empty;
			string leftHand_key = string.Empty;
			// 右手
			string rightHand = string.Empty;
			string rightHand_key = string.Empty;

			EquipmentData equipment = null;

			// 体
			equipment = InventoryData.Inventory.SearchEquipmentData
				(GetInitialEquipmentIDByJob(job, PlayerEquipSlot.Body), null);
			// A slot whose item is not in the inventory keeps empty ID and key strings. For a Mage
			// the left-hand ID is already empty, so the search for that slot uses an empty ID.
			if (equipment != null)
			{
				body = equipment.EquipmentID;
				body_key = equipment.EquipmentKey;
			}

			// 左手
			equipment = InventoryData.Inventory.SearchEquipmentData
				(GetInitialEquipmentIDByJob(job, PlayerEquipSlot.LeftHand), null);
			if (equipment != null)
			{
				leftHand = equipment.EquipmentID;
				leftHand_key = equipment.EquipmentKey;
			}

			// 右手
			equipment = InventoryData.Inventory.SearchEquipmentData
				(GetInitialEquipmentIDByJob(job, PlayerEquipSlot.RightHand), null);
			if (equipment != null)
			{
				rightHand = equipment.EquipmentID;
				rightHand_key = equipment.EquipmentKey;
			}

			return InventoryData.Inventory.MakeEquippedEquipmentsForSave
				(body, body_key, leftHand, leftHand_key, rightHand, rightHand_key);
		}
		
		// MARK: ジョブ初期化装備を取得
		
		public static string GetInitialEquipmentIDByJob(PlayerJob job, PlayerEquipSlot slot)
		{
			// Returns the item ID that each job starts with in a slot. Mage, Priest and Thief have
			// no left-hand item. A job or slot not covered by a case falls through its break to
			// the final empty-string return.
			switch (job)
			{
			// 戦士
			case PlayerJob.Warrior:
				switch (slot)
				{
				case PlayerEquipSlot.Body:
					return "armor_AdventurersArmor";
				case PlayerEquipSlot.LeftHand:
					return "shield_WoodenShield";
				case PlayerEquipSlot.RightHand:
					return "weapon_BronzeSword";
				}
				break;
			// 魔法使い
			case PlayerJob.Mage:
				switch (slot)
				{
				case PlayerEquipSlot.Body:
					return "armor_ApprenticesArmor";
				case PlayerEquipSlot.LeftHand:
					return string.Empty;
				case PlayerEquipSlot.RightHand:
					return "weapon_ApprenticesStaff";
				}
				break;
			// 神官
			case PlayerJob.Priest:
				switch (slot)
				{
				case PlayerEquipSlot.Body:
					return "armor_MonksArmor";
				case PlayerEquipSlot.LeftHand:
					return string.Empty;
				case PlayerEquipSlot.RightHand:
					return "weapon_BronzeStaff";
				}
				break;
			// 盗賊
			case PlayerJob.Thief:
				switch (slot)
				{
				case PlayerEquipSlot.Body:
					return "armor_DashingCloak";
				case PlayerEquipSlot.LeftHand:
					return string.Empty;
				case PlayerEquipSlot.RightHand:
					return "weapon_BronzeKnife";
				}
				break;
			}
			
			return string.Empty;
		}

		// MARK: パーティーのスナップショットを作成
		
		public static IDictionary<string, string> MakePartySnapshots()
		{
			// パーティー
			Dictionary<string, string> party = new Dictionary<string, string>();
			// Maps each party member's ID to its snapshot key. Members are expected to have a
			// received snapshot. Dictionary.Add throws if two members share an ID.
			Debug.Assert(party != null);

			// パーティーの人数
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();

			// パーティーの人数
			for (int i = 0; i < playerNum; i++)
			{
				// プレイヤーデータを取得
				string playerID = PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(i);
				PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				Debug.Assert(player != null && player.SnapshotReceived);
				
				// プレイヤーデータをパーティーリストに登録する
				party.Add(playerID, player.SnapshotKey);
			}
			
			return party;
		}

		/// <summary>
		/// Same mapping as the parameterless overload, but for a given list, and it uses GetActorID
		/// for the dictionary key instead of the container's ID lookup.
		/// </summary>
		public static IDictionary<string, string> MakePartySnapshots(List<PlayerData> party)
		{
			// パーティー
			Dictionary<string, string> returnParty = new Dictionary<string, string>();
			Debug.Assert(returnParty != null);
			
			foreach (PlayerData player in party)
			{
				// プレイヤーデータを取得
				string playerID = player.GetActorID();
				Debug.Assert(player != null && player.SnapshotReceived);
				
				returnParty.Add(playerID, player.SnapshotKey);
			}
			
			return returnParty;
		}

		

		// MARK: ダンジョン進行状況保存データから、パーティーのステータスを復元
		
		public static void RestorePartyStatusBySaveDataDungeonProgress()
		{
			// Restores per-player progress saved by SetupInitialDungeonProgress. Party members
			// with no entry under their ID keep their current state.
			IDictionary partyList = GameSave.GetDungeonProgress("partyList") as IDictionary;
			
			// 復元のしようがないのでそのまま抜ける
			if (partyList == null)
			{
				return;
			}
			
			// パーティーの人数
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			
			// パーティーの人数
			for (int i = 0; i < playerNum; i++)
			{
				//--------------------------
				// プレイヤーデータ取得
				//--------------------------
				
				PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				Debug.Assert(player != null);
				
				//--------------------------
				// 復元データの取得・生成
				//--------------------------

				// 進行状況にデータがあれば復元
				if (partyList.Contains(player.PlayerID))
				{
					// The entry is the dictionary that GetProgressData produced when the dungeon
					// started, so the parse side must stay in step with that format.
					player.ParseProgressData(partyList[player.PlayerID] as IDictionary);
				}
			}
		}

		#region リプレイス処理
		
		// MARK: リプレイス
		
		public static void SetupReplicaParty()
		{
			GameSave.SetReplica("partyList", MakeReplicaPartyList());
		}

		/// <summary>
		/// Stores the current party as replica data and then writes the save. The false argument is
		/// passed through to GameSave.Save unchanged.
		/// </summary>
		public static void SaveReplicaParty()
		{
			SetupReplicaParty();
			GameSave.Save(false);
		}
		
		
		// MARK: リプレイス(+リロード)
		
		public static void SetupAndSetupReplicaParty()
		{
			// Overwrites the replica entry in memory and rebuilds ReplicaPlayers from it without
			// saving. SaveAndSetupReplicaParty below does the same but saves first.
			SetupReplicaParty();
			LoadReplicaPartyFromSaveData();
		}
		public static void SaveAndSetupReplicaParty()
		{
			SaveReplicaParty();
			LoadReplicaPartyFromSaveData();
		}
		
		// MARK: リプレイスデータ生成
		
		public static IDictionary<string, object> MakeReplicaPartyList()
		{
			// Keyed by player ID, each value is whatever GetReplicaData returns for that party
			// member. Add throws on duplicate IDs.
			Dictionary<string, object> replicaDict = new Dictionary<string, object>();

			// パーティーの人数
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();

			// リプレイス用のパーティーリストのプレイヤーに見せかけるプレイヤーデータを作成する
			for (int i = 0; i < playerNum; i++)
			{
				// プレイヤーデータを取得
				PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);

				// Each party member is expected to be non-null here. Unlike the snapshot methods,
				// this loop has no assert for it.
				replicaDict.Add(player.PlayerID, player.GetReplicaData());
			}

			return replicaDict;
		}

		// MARK: リプレイスセーブデータからリプレイスパーティーを復元
		
		public static void LoadReplicaPartyFromSaveData()
		{
			// Reads back the dictionary written by SetupReplicaParty. The cast to the concrete
			// Dictionary type gives null if the stored value is any other IDictionary.
			Dictionary<string, object> replicaDict = GameSave.GetReplica("partyList") as Dictionary<string, object>;
			// ReplicaPlayers is emptied before the null check, so a missing replica entry leaves
			// the container empty rather than stale.
			PlayerMng.GetInstance().ReplicaPlayers.DeletePlayerAll();
			
			if (replicaDict != null)
			{
				foreach (KeyValuePair<string, object> pair in replicaDict)
				{
					// Each replica player is a new PlayerData. Its ID comes from the dictionary
					// key, because the ID is not read from the parsed data.
					PlayerData player = new PlayerData();
						
					player.PlayerID = pair.Key;
					player.ParseReplicaData(pair.Value as IDictionary);

					PlayerMng.GetInstance().ReplicaPlayers.AddPlayer(player, false);
				}
			}
		}
		#endregion

		#region そのた便利メソッド
		
		// MARK: 初期ダンジョン進行状況を作成
		
		public static void SetupInitialDungeonProgress()
		{
			// ダンジョン進行状況の中身を空にする
			GameSave.DungeonProgress.Clear();

			// ダンジョン情報を登録
			GameSave.SetDungeonProgress("dungeon", DungeonMng.GetInstance().GetDungeonData());

			// パーティー
			Dictionary<string, System.Collections.IDictionary> party = new Dictionary<string, System.Collections.IDictionary>();

			// パーティーの人数
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();

			// パーティーの人数
			for (int i = 0; i < playerNum; i++)
			{
				// プレイヤーデータを取得
				PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				
				// Equipment and consumable status is set up before GetProgressData is called
				// below, so the saved progress already includes it.
				player.SetupEquipAndConsumableStatus(true);

				// Battle-league adjustments run only when a dungeon manager exists and reports a
				// league battle. They also run before the progress snapshot, so the corrected
				// power and any random action charge are saved.
				if (DungeonMng.GetInstance() != null && DungeonMng.GetInstance().IsBattleLeague())
				{
					BattleLeagueData.BattleLeague.AddCorrectBattlePower(player);
					if (BattleUty.GetBattleLeagueRegulation().initialCharge_ == BattleUty.ActionInitialCharge.Random)
					{
						// Action charges are randomized only when the league regulation asks for a
						// random initial charge. Otherwise the player's current charges are saved
						// unchanged.
						player.GetActionStatus().SetActionChargeByRandomForBattleLeagueAll(true, 0);
					}
				}
				
				// プレイヤーデータをパーティーリストに登録する
				party.Add(player.PlayerID, player.GetProgressData());
			}

			// パーティーリスト情報を登録
			GameSave.SetDungeonProgress("partyList", party);

			// 行き止まり階登録
			GameSave.SetDungeonProgress("highestFloor", DungeonMng.GetInstance().GetHighestFloor());
			// 目的地階登録
			GameSave.SetDungeonProgress("targetFloor", DungeonMng.GetInstance().GetTargetFloor());
			// 自動操縦上限階登録
			GameSave.SetDungeonProgress("autoPilotFloor", DungeonMng.GetInstance().GetAutoPilotFloor());
			// スタミナ消費量登録
			GameSave.SetDungeonProgress("spentStamina", DungeonMng.GetInstance().GetSpentStamina());
			// ドロップ率登録
			GameSave.SetDungeonProgress("dropRateMultiplier", DungeonMng.GetInstance().GetDropRateMultiplier());
			// 獲得経験値登録
			GameSave.SetDungeonProgress("expMultiplier", DungeonMng.GetInstance().GetExpMultiplier());
			
			// 自動登録
			GameSave.SetDungeonProgress("auto", DungeonMng.GetInstance().IsAuto());

			// 「Timeline_XXX_(ID)」登録
			GameSave.SetDungeonProgress("timelineKey", DungeonMng.GetInstance().GetTimelineKey());
		}

		// MARK: 初期ダンジョン進行状況を作成＋セーブ
		
		public static void SaveInitialDungeonProgress()
		{
			// ダンジョン進行状況を作成
			SetupInitialDungeonProgress();

			// セーブ
			GameSave.Save(false);
		}

		// MARK: ダンジョン進行状況削除

		public static void DeleteDungeonProgress()
		{
			//--------------------------
			// セーブデータ：ダンジョン進行状況
			//--------------------------

			// ダンジョン進行状況の中身を空にする
			GameSave.DungeonProgress.Clear();

			// セーブ
			GameSave.Save(false);
		}

		#endregion

		#region 通信結果解析

		// MARK: 通信解析(エイリアス：スナップショット)
		
		public static void ParseAvatar(IDictionary<string, object> data)
		{
			// Expects the caller to put the target PlayerData under "player" and the avatar
			// dictionaries, keyed by player ID, under "avatars". If either cast fails, nothing is
			// parsed and FaceDataReceived stays as it was.
			PlayerData player = data["player"] as PlayerData;
			IDictionary avatars = data["avatars"] as IDictionary;
			
			// パースして顔データを登録します
			if (player != null && avatars != null)
			{
				IDictionary avatar = avatars[player.PlayerID] as IDictionary;
				// ParseFace rewrites every face field from this avatar dictionary.
				// FaceDataReceived is set only after it returns.
				ParseFace(player.FaceData, avatar);
				
				player.FaceDataReceived = true;
			}
		}

		// MARK: 通信解析

		public static void SerializeFace(IDictionary faceDic, AFLFaceData faceData)
		{
			// Writes the face data as net-name keys, the reverse of ParseFace. Type fields become
			// part net names, and numeric fields are written as they are. The dictionary must not
			// already hold these keys, because Add throws on duplicates.
			for (int i = 0; i < g_facePartsInfoList.Length; i++)
			{
				// The index is cast to the parts type and then looked up, so each enum value from
				// 0 up to the table length minus one is visited once.
				FacePartsInfo info = SearchFacePartsInfoByPartsType((AFLPartsType)i);

				switch (info.partsType)
				{
				case AFLPartsType.FacelineType:
					faceDic.Add(info.netName, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.FACELINE, faceData.FacelineType));
					break;
				case AFLPartsType.HairType:
					// Both hair keys are derived from the same HairType number. ParseFace reads
					// back only "hairFront".
					faceDic.Add("hairFront", AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_F, faceData.HairType));
					faceDic.Add("hairBack", AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_B, faceData.HairType));
					break;
				case AFLPartsType.EyebrowType:
					faceDic.Add(info.netName, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYEBROW_L, faceData.EyebrowType));
					break;
				case AFLPartsType.EyeType:
					faceDic.Add(info.netName, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYE_L, faceData.EyeType));
					break;
				case AFLPartsType.NoseType:
					faceDic.Add(info.netName, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.NOSE, faceData.NoseType));
					break;
				case AFLPartsType.MouthType:
					faceDic.Add(info.netName, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.MOUTH, faceData.MouthType));
					break;
				case AFLPartsType.FacelineColor:
					faceDic.Add(info.netName, faceData.FacelineColor); 
					break;
				case AFLPartsType.HairColor:
					faceDic.Add(info.netName, faceData.HairColor);
					break;
				case AFLPartsType.EyebrowX:
					faceDic.Add(info.netName, faceData.EyebrowX);
					break;
				case AFLPartsType.EyebrowY:
					faceDic.Add(info.netName, faceData.EyebrowY);
					break;
				case AFLPartsType.EyebrowRotate:
					faceDic.Add(info.netName, faceData.EyebrowRotate);
					break;
				case AFLPartsType.EyebrowScale:
					faceDic.Add(info.netName, faceData.EyebrowScale);
					break;
				case AFLPartsType.EyeX:
					faceDic.Add(info.netName, faceData.EyeX);
					break;
				case AFLPartsType.EyeY:
					faceDic.Add(info.netName, faceData.EyeY);
					break;
				case AFLPartsType.EyeRotate:
					faceDic.Add(info.netName, faceData.EyeRotate);
					break;
				case AFLPartsType.EyeScale:
					faceDic.Add(info.netName, faceData.EyeScale);
					break;
				case AFLPartsType.NoseY:
					faceDic.Add(info.netName, faceData.NoseY);
					break;
				case AFLPartsType.NoseScale:
					faceDic.Add(info.netName, faceData.NoseScale);
					break;
				case AFLPartsType.MouthY:
					faceDic.Add(info.netName, faceData.MouthY);
					break;
				case AFLPartsType.MouthScale:
					faceDic.Add(info.netName, faceData.MouthScale);
					break;
				case AFLPartsType.BodyHeight:
					faceDic.Add(info.netName, faceData.BodyHeight);
					break;
				case AFLPartsType.BodyBuild:
					faceDic.Add(info.netName, faceData.BodyBuild);
					break;
				case AFLPartsType.AccessoryTypes:
					// Accessories are written as "accessory_1", "accessory_2" and so on, numbered
					// from 1 in list order. An empty list adds no accessory keys.
					for (int j = 0; j < faceData.AccessoryTypes.Count; j++)
					{
						string acc = "accessory_" + (1 + j);
						faceDic.Add(acc, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.ACCESSORY, faceData.AccessoryTypes[j]));
					}
					break;
				}
			}
		}
		
		// MARK: 通信解析
		
		public static void ParseFace(AFLFaceData faceData, IDictionary faceDic)
		{
			//--------------------
			// 仮ランダム
			//--------------------
			
			faceData.FacelineType = UnityEngine.Random.Range(0, 6);
			// These seeded values are overwritten by the loop below for every parts type it
			// visits. A key that is absent sets its field to the clamped value of 0, not to the
			// seeded value.
			faceData.HairType = UnityEngine.Random.Range(0, 32);
			faceData.EyebrowType = UnityEngine.Random.Range(0, 12);
			faceData.EyeType = UnityEngine.Random.Range(0, 20);
			faceData.NoseType = UnityEngine.Random.Range(0, 14);
			faceData.MouthType = UnityEngine.Random.Range(0, 20);
			
			// Fixed defaults: 5 sits in the middle of the 0 to 10 range used for the position,
			// rotation and scale fields, and 63 in the 0 to 127 range used for body height and
			// build.
			faceData.FacelineColor = 0;
			faceData.HairColor = UnityEngine.Random.Range(0, 8);
			faceData.EyebrowX = 5;
			faceData.EyebrowY = 5;
			faceData.EyebrowRotate = 5;
			faceData.EyebrowScale = 5;
			faceData.EyeX = 5;
			faceData.EyeY = 5;
			faceData.EyeRotate = 5;
			faceData.EyeScale = 5;
			faceData.NoseY = 5;
			faceData.NoseScale = 5;
			faceData.MouthY = 5;
			faceData.MouthScale = 5;
			
			faceData.BodyHeight = 63;
			faceData.BodyBuild = 63;
			
			// Accessories are rebuilt from scratch on every parse, so none carry over from a
			// previous avatar.
			faceData.AccessoryTypes.Clear();
			
			//------------------------------------

			for (int i = 0; i < g_facePartsInfoList.Length; i++)
			{
				// str and num are reset for each parts type, so a key that is missing leaves num
				// at 0 and str empty for the second switch.
				string str = string.Empty;
				int num = 0;

				// Same index-to-enum lookup as SerializeFace. An index with no table entry would
				// resolve to the FacelineType entry.
				FacePartsInfo info = SearchFacePartsInfoByPartsType((AFLPartsType)i);

				//--------------------
				// 値を読み取る
				//--------------------

				switch (info.partsType)
				{
				// 文字列
				case AFLPartsType.FacelineType:
				case AFLPartsType.HairType:
				case AFLPartsType.EyebrowType:
				case AFLPartsType.EyeType:
				case AFLPartsType.NoseType:
				case AFLPartsType.MouthType:
					// Type fields arrive as part net names, for example "hairFront", and are
					// converted to part numbers in the second switch. A key that is present but
					// null is treated as missing.
					if (faceDic.Contains(info.netName) && faceDic[info.netName] != null)
						str = System.Convert.ToString(faceDic[info.netName]);
					break;
				// 数値
				case AFLPartsType.FacelineColor:
				case AFLPartsType.HairColor:
				case AFLPartsType.EyebrowScale:
				case AFLPartsType.EyebrowRotate:
				case AFLPartsType.EyebrowX:
				case AFLPartsType.EyebrowY:
				case AFLPartsType.EyeScale:
				case AFLPartsType.EyeRotate:
				case AFLPartsType.EyeX:
				case AFLPartsType.EyeY:
				case AFLPartsType.NoseScale:
				case AFLPartsType.NoseY:
				case AFLPartsType.MouthScale:
				case AFLPartsType.MouthY:
				case AFLPartsType.BodyHeight:
				case AFLPartsType.BodyBuild:
					if (faceDic.Contains(info.netName) && faceDic[info.netName] != null)
					{
						// Values go through double.Parse and are truncated toward zero, so "4.7"
						// becomes 4 and "-0.5" becomes 0. A non-numeric string throws
						// FormatException.
						num = (int)double.Parse(faceDic[info.netName].ToString());
					}
					break;
				}

				//--------------------
				// 値を設定する
				//--------------------

				switch (info.partsType)
				{
				case AFLPartsType.FacelineType:
					// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
					num = 0;
					// An empty or missing name gives part 0, not a default face. The looked-up
					// number is then clamped, so a value above the range, such as 9, becomes 5 for
					// faceline types.
					if (!string.IsNullOrEmpty(str))
						num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.FACELINE, str);
					// The clamp ranges match the seeded Random.Range bounds above: Range(0, 6) can
					// give 0 to 5, and the clamp allows the same 0 to 5.
					faceData.FacelineType = ClampNumber(num, 0, 5);
					break;
				case AFLPartsType.HairType:
					// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
					num = 0;
					if (!string.IsNullOrEmpty(str))
						num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.HAIR_F, str);
					faceData.HairType = ClampNumber(num, 0, 31);
					break;
				case AFLPartsType.EyebrowType:
					// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
					num = 0;
					if (!string.IsNullOrEmpty(str))
						num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.EYEBROW_L, str);
					faceData.EyebrowType = ClampNumber(num, 0, 11);
					break;
				case AFLPartsType.EyeType:
					// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
					num = 0;
					if (!string.IsNullOrEmpty(str))
						num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.EYE_L, str);
					faceData.EyeType = ClampNumber(num, 0, 19);
					break;
				case AFLPartsType.NoseType:
					// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
					num = 0;
					if (!string.IsNullOrEmpty(str))
						num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.NOSE, str);
					faceData.NoseType = ClampNumber(num, 0, 13);
					break;
				case AFLPartsType.MouthType:
					// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
					num = 0;
					if (!string.IsNullOrEmpty(str))
						num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.MOUTH, str);
					faceData.MouthType = ClampNumber(num, 0, 19);
					break;
				case AFLPartsType.FacelineColor:
					faceData.FacelineColor = ClampNumber(num, 0, 7);
					break;
				case AFLPartsType.HairColor:
					faceData.HairColor = ClampNumber(num, 0, 7);
					break;
				case AFLPartsType.EyebrowX:
					faceData.EyebrowX = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyebrowY:
					faceData.EyebrowY = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyebrowRotate:
					faceData.EyebrowRotate = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyebrowScale:
					faceData.EyebrowScale = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyeX:
					faceData.EyeX = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyeY:
					faceData.EyeY = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyeRotate:
					faceData.EyeRotate = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.EyeScale:
					faceData.EyeScale = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.NoseY:
					faceData.NoseY = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.NoseScale:
					faceData.NoseScale = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.MouthY:
					faceData.MouthY = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.MouthScale:
					faceData.MouthScale = ClampNumber(num, 0, 10);
					break;
				case AFLPartsType.BodyHeight:
					faceData.BodyHeight = ClampNumber(num, 0, 127);
					break;
				case AFLPartsType.BodyBuild:
					faceData.BodyBuild = ClampNumber(num, 0, 127);
					break;
				case AFLPartsType.AccessoryTypes:
					// Reads at most eight keys, "accessory_1" through "accessory_8". Keys that are
					// absent or null are skipped, and any keys above eight are ignored.
					for (int j = 0; j < 8; j++)
					{
						string acc = "accessory_" + (1 + j);
						if (faceDic.Contains(acc) && faceDic[acc] != null)
						{
							// 設定値を空にすると、デフォルトの顔が表示される問題の致し方ない回避策
							num = 0;
							str = System.Convert.ToString(faceDic[acc]);
							if (!string.IsNullOrEmpty(str))
								num = AvatarFaceParts.GetPartsNoByNetName(AvatarFaceParts.PARTS_TYPE.ACCESSORY, str);
							// Duplicate part numbers are dropped, so two keys that resolve to the
							// same accessory give a single list entry. This includes two empty
							// values, which both become 0.
							if (!faceData.AccessoryTypes.Contains(num))
								faceData.AccessoryTypes.Add(num);
						}
					}
					break;
				}
			}
		}
		
		// MARK: 文字列から数値へ変換
		
		private static int ParseFaceStringToNumber(string str, int top, int size)
		{
			// Reads up to size characters from top as a decimal number. Example: str "0473", top
			// 1, size 2 gives 4 and then 4*10+7, which is 47. Reading stops at the end of the
			// string, and a non-digit character adds its offset from '0'.
			int result = 0;
			for (int i = 0; i < size; i++)
			{
				// 範囲外
				if (top + i >= str.Length) break;
				result *= 10;
				result += str[top + i] - '0';
			}
			return result;
		}
		
		// MARK: 数値リミット
		
		private static int ClampNumber(int x, int low, int high)
		{
			// Example: ClampNumber(12, 0, 10) returns 10 and ClampNumber(-3, 0, 10) returns 0. It
			// assumes low is not greater than high.
			if (x < low) return low;
			if (x > high) return high;
			return x;
		}
		
		// MARK: 通信解析(エイリアス：スナップショット)
		
		public static void ParseSnapshot(IDictionary<string, object> data)
		{
			// Same contract as ParseAvatar: "player" holds the target PlayerData and "snapshots"
			// is keyed by that player's ID.
			PlayerData player = data["player"] as PlayerData;
			IDictionary snapshots = data["snapshots"] as IDictionary;
			
			// パースしてプレイヤーデータを登録します
			if (player != null && snapshots != null)
			{
				IDictionary<string, object> snapshot = snapshots[player.PlayerID] as IDictionary<string, object>;
				ParseToPlayer(snapshot, player);
				
				player.SnapshotReceived = true;
			}
		}
		
		// MARK: 通信解析
		
		public static void ParseToPlayer(IDictionary<string, object> playerDic, PlayerData player)
		{
			// Copies snapshot fields into the player. Each key is applied only when it is present
			// and not null, so fields that are left out keep their old values. Exceptions are ID
			// and key, which are always overwritten, and the quest lists, which are replaced
			// whenever they are sent. UpdateBattlePower runs at the end so derived power reflects
			// the parsed stats and equipment.
			if (player == null)
			{
				return;
			}

			// プレイヤー情報を解析したり、プレイヤー情報を空にしてパースしたり
			// 変なことするものだから、あらかじめ解析する情報が IDからのスナップショットかどうか判定しておく
			string id = string.Empty;
			string key = string.Empty;
			// ID and key are read first so the skip test below can compare them with what the
			// player already holds.
			if (playerDic.ContainsKey("id") && playerDic["id"] != null)
			{
				id = playerDic["id"].ToString();
			}
			if (playerDic.ContainsKey("key") && playerDic["key"] != null)
			{
				key = playerDic["key"].ToString();
			}

			// IDからのスナップショットで、すでにスナップショットが受信済みならば、スナップショットの解析をしない
			if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(key)
			&& id == player.PlayerID && key == player.SnapshotKey && player.SnapshotReceived)
			{
				return;
			}

			// Both fields are assigned even when they are empty, so a snapshot without "id" or
			// "key" clears any existing values.
			player.PlayerID = id;
			player.SnapshotKey = key;
			if (playerDic.ContainsKey("name") && playerDic["name"] != null)
			{
				player.Name = playerDic["name"].ToString();
			}
			if (playerDic.ContainsKey("gender") && playerDic["gender"] != null)
			{
				// Enum names are matched ignoring case, so "warrior" and "Warrior" both parse. An
				// unknown name makes Enum.Parse throw ArgumentException, which aborts the rest of
				// this parse.
				player.Gender = (PlayerGender)System.Enum.Parse(typeof(PlayerGender), playerDic["gender"].ToString(), /*ignoreCase*/true);
			}
			if (playerDic.ContainsKey("facebookID") && playerDic["facebookID"] != null)
			{
				player.FacebookID = playerDic["facebookID"].ToString();
			}
			if (playerDic.ContainsKey("job") && playerDic["job"] != null)
			{
				player.Job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), playerDic["job"].ToString(), /*ignoreCase*/true);
			}
			if (playerDic.ContainsKey("experience") && playerDic["experience"] != null)
			{
				// Experience is a dictionary from job name to a number, so several jobs can be
				// updated from one snapshot. Jobs that are not listed keep their current
				// experience.
				var expDic = playerDic["experience"] as IDictionary<string, object>;
				if (expDic != null)
				{
					foreach (var expPair in expDic)
					{
						var job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), expPair.Key.ToString(), /*ignoreCase*/true);
						var experience = int.Parse(expPair.Value.ToString());
						player.SetExp(job, experience);
					}
				}
			}
			
			if (playerDic.ContainsKey("expToNextLevel") && playerDic["expToNextLevel"] != null)
			{
				var expNextDic = playerDic["expToNextLevel"] as IDictionary<string, object>;
				if (expNextDic != null)
				{
					foreach (var expPair in expNextDic)
					{
						var job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), expPair.Key.ToString(), /*ignoreCase*/true);
						var experience = int.Parse(expPair.Value.ToString());
						player.SetExpToNextLevel(job, experience);
					}
					// The received flag is set whenever the dictionary is present, even if it is
					// empty.
					player.ExpsTNLReceived = true;
				}
			}
			
			if (playerDic.ContainsKey("levels") && playerDic["levels"] != null)
			{
				var lvDictionary = playerDic["levels"] as IDictionary<string, object>;
				if (lvDictionary != null)
				{
					foreach (var levelPair in lvDictionary)
					{
						var job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), levelPair.Key.ToString(), /*ignoreCase*/true);
						var level = int.Parse(levelPair.Value.ToString());
						player.SetLevel(job, level);
					}
					player.LevelsReceived = true;
				}
			}
			
			if (playerDic.ContainsKey("reliability") && playerDic["reliability"] != null)
			{
				player.Reliability = int.Parse(playerDic["reliability"].ToString());
			}

			if (playerDic.ContainsKey("maxHitPoints") && playerDic["maxHitPoints"] != null)
			{
				player.GetBaseBattlePower().MaxHp = int.Parse(playerDic["maxHitPoints"].ToString());
			}
			// "HP" takes priority, and "hitPoints" is read only when "HP" is absent or null. Max
			// HP is set first, independently of both.
			if (playerDic.ContainsKey("HP") && playerDic["HP"] != null)
			{
				player.GetBaseBattlePower().Hp = int.Parse(playerDic["HP"].ToString());
			}
			else if (playerDic.ContainsKey("hitPoints") && playerDic["hitPoints"] != null)
			{
				player.GetBaseBattlePower().Hp = int.Parse(playerDic["hitPoints"].ToString());
			}
			if (playerDic.ContainsKey("attack") && playerDic["attack"] != null)
			{
				player.GetBaseBattlePower().Attack = int.Parse(playerDic["attack"].ToString());
			}
			if (playerDic.ContainsKey("defense") && playerDic["defense"] != null)
			{
				player.GetBaseBattlePower().Defense = int.Parse(playerDic["defense"].ToString());
			}
			if (playerDic.ContainsKey("magic") && playerDic["magic"] != null)
			{
				player.GetBaseBattlePower().Magic = int.Parse(playerDic["magic"].ToString());
			}
			if (playerDic.ContainsKey("speed") && playerDic["speed"] != null)
			{
				// The "speed" key is stored in the Agility field.
				player.GetBaseBattlePower().Agility = int.Parse(playerDic["speed"].ToString());
			}

			if (playerDic.ContainsKey("equipment") && playerDic["equipment"] != null)
			{
				var equipDic = playerDic["equipment"] as IDictionary<string, object>;
				if (equipDic != null)
				{
					if (equipDic.ContainsKey("body") && equipDic["body"] != null)
					{
						var equip = equipDic["body"] as IDictionary<string, object>;
						if (equip != null)
						{
							ParseEquipmentToPlayer(equip, PlayerEquipSlot.Body, player);
						}
					}
					if (equipDic.ContainsKey("leftHand") && equipDic["leftHand"] != null)
					{
						var equip = equipDic["leftHand"] as IDictionary<string, object>;
						if (equip != null)
						{
							ParseEquipmentToPlayer(equip, PlayerEquipSlot.LeftHand, player);
						}
					}
					// Unlike body and left hand, this only checks that the key exists. A null
					// value then fails the cast and is skipped in the same way.
					if (equipDic.ContainsKey("rightHand"))
					{
						var equip = equipDic["rightHand"] as IDictionary<string, object>;
						if ( equip != null)
						{
							ParseEquipmentToPlayer(equip, PlayerEquipSlot.RightHand, player);
						}
					}

					// アクセサリー
					if (equipDic.ContainsKey("accessories")) // 空アクセサリーは空辞書で届く
					{
						// Per the existing note, an empty accessory set arrives as an empty
						// dictionary, which sets no slots.
						var acceDic = equipDic["accessories"] as IDictionary<string, object>;
						if (acceDic != null)
						{
							ParseAccessoryToPlayer(acceDic, player);
						}
					}
				}
			}
			
			//--------------------
			// スナップショットで来るのは、１つ or 空 の情報。上登録済み以外の情報を付け加える。
			//--------------------
			
			if (playerDic.ContainsKey("bestFriend") && playerDic["bestFriend"] != null)
			{
				// The literal text "null", in any case, is treated as no best friend and leaves
				// the current ID in place rather than clearing it.
				string str = playerDic["bestFriend"].ToString(); //BestFriendIDの値
				if (!str.Equals("null", System.StringComparison.OrdinalIgnoreCase))
				{
					player.BestFriendID = str;
				}
			}
			if (playerDic.ContainsKey("bestFriendLevel") && playerDic["bestFriendLevel"] != null)
			{
				player.BestFriendLevel = (FriendshipLevel)System.Enum.Parse(typeof(FriendshipLevel), playerDic["bestFriendLevel"].ToString(), /*ignoreCase*/true);
			}

			// セーブデータで得られるものと、スナップショットで得られるもの、どっちもパース可能だから、かぶったら怖いので注意
			if (playerDic.ContainsKey("clearedQuests") && playerDic["clearedQuests"] != null)
			{
				// The note above warns that save data and snapshots can both carry these quest
				// lists. Whichever is parsed last replaces the whole list.
				player.ClearedQuests.Clear();
				var dict = playerDic["clearedQuests"] as IDictionary<string, object>;
				// Each value is expected to be a list of quest IDs. A value that is not an
				// IList<object> makes the inner foreach throw.
				foreach (var pair in dict)
				{
					var k = pair.Key;
					List<string> v = new List<string>();
					foreach (var o in (pair.Value as IList<object>))
					{
							v.Add(o.ToString());
					}
					player.ClearedQuests.Add(k, v);
				}
			}
			if (playerDic.ContainsKey("currentQuests") && playerDic["currentQuests"] != null)
			{
				player.CurrentQuests.Clear();
				var dict = playerDic["currentQuests"] as IDictionary<string, object>;
				foreach (var pair in dict)
				{
					// Keys are kept as sent, and values are stored as strings.
					// IsContainedInCurrentQuests searches these values as quest IDs.
					player.CurrentQuests.Add(pair.Key, pair.Value.ToString());
				}
			}
			if (playerDic.ContainsKey("completedQuests") && playerDic["completedQuests"] != null)
			{
				player.CompletedQuests.Clear();
				var list = playerDic["completedQuests"] as IList<object>;
				foreach (var o in list)
				{
					player.CompletedQuests.Add(o.ToString());
				}
			}

			//--------------------------
			// 対戦ランク情報
			//--------------------------
			if (playerDic.ContainsKey("battleLeagueRank") && playerDic["battleLeagueRank"] != null)
			{
				// Rank and the per-kind battle points use the same ignore-case enum parsing as the
				// rest of this method.
				player.SetRank((BattleLeagueData.Rank)System.Enum.Parse(typeof(BattleLeagueData.Rank), playerDic["battleLeagueRank"].ToString(), /*ignoreCase*/true));
			}
			if (playerDic.ContainsKey("battlePoints") && playerDic["battlePoints"] != null)
			{
				var bp = playerDic["battlePoints"] as IDictionary<string, object>;
				foreach (var pair in bp)
				{
					player.SetBattlePoint((BattleLeagueData.BPKind)System.Enum.Parse(typeof(BattleLeagueData.BPKind), pair.Key.ToString(), /*ignoreCase*/true), int.Parse(pair.Value.ToString()));
				}
			}
			if (playerDic.ContainsKey("battleLeagueRanking") && playerDic["battleLeagueRanking"] != null)
			{
				// The three ranking keys map to ThisWeek, LastWeek and Total respectively.
				player.SetRanking(BattleLeagueData.BPKind.ThisWeek, int.Parse(playerDic["battleLeagueRanking"].ToString()));
			}
			if (playerDic.ContainsKey("battleLeagueRanking_lastWeek") && playerDic["battleLeagueRanking_lastWeek"] != null)
			{
				player.SetRanking(BattleLeagueData.BPKind.LastWeek, int.Parse(playerDic["battleLeagueRanking_lastWeek"].ToString()));
			}
			if (playerDic.ContainsKey("battleLeagueRanking_total") && playerDic["battleLeagueRanking_total"] != null)
			{
				player.SetRanking(BattleLeagueData.BPKind.Total, int.Parse(playerDic["battleLeagueRanking_total"].ToString()));
			}

			//--------------------
			// プレイヤーのバッジ
			//--------------------
			if (playerDic.ContainsKey("badges") && playerDic["badges"] != null)
			{
				// Badges are appended. Nothing in this method clears Badges first, so parsing
				// twice into the same player adds the entries again.
				var badges = playerDic["badges"] as IDictionary<string, object>;
				foreach (var pair in badges)
				{
					player.Badges.Add(new PlayerData.Badge(pair.Key.ToString(), int.Parse(pair.Value.ToString())));
				}
			}

			if (playerDic.ContainsKey("isBodyEquipDisp") && playerDic["isBodyEquipDisp"] != null)
			{
				// bool.Parse accepts "True" or "False" in any case and throws on other text.
				player.BodyEquipDisp = bool.Parse(playerDic["isBodyEquipDisp"].ToString());
			}

			// 戦闘力再計算
			player.UpdateBattlePower();
		}
		
		private static void ParseEquipmentToPlayer(IDictionary<string, object> equipDic, PlayerEquipSlot slot, PlayerData player)
		{

			// An equipment entry with no key is ignored and leaves the current equipment in that
			// slot. It does not clear the slot.
			EquipmentData equipment = EquipmentData.ParseEquipment(equipDic, false);
			string key = equipment.EquipmentKey;

			if (string.IsNullOrEmpty(key))
			{
				return;
			}
			
			if (player != null)
			{
				player.SetEquip(slot, equipment);
			}
		}

		// アクセサリー情報をプレイヤーへパースする
		private static void ParseAccessoryToPlayer(IDictionary<string, object> acceDic, PlayerData player)
		{
			if (player == null)
			{
				return;
			}

			foreach (var pair in acceDic)
			{
				// Slot names are parsed case-sensitively here, unlike the ignore-case parsing in
				// ParseToPlayer, so they must match the PlayerAccessorySlot names exactly.
				player.SetAccessory((PlayerAccessorySlot)System.Enum.Parse(typeof(PlayerAccessorySlot), pair.Key.ToString()), pair.Value.ToString());
			}
		}
		
		// MARK: 通信解析

		public static bool IsContainedInMyClearedQuests(string questID)
		{
			return IsContainedInClearedQuests(questID, PlayerMng.GetInstance().MyPlayer);
		}
		
		/// <summary>
		/// Cleared quests are grouped into lists under arbitrary keys, so every list is searched. A
		/// null player or an empty ID returns false.
		/// </summary>
		public static bool IsContainedInClearedQuests(string questID, PlayerData player)
		{
			if (player != null)
			{
				if (!string.IsNullOrEmpty(questID))
				{
					foreach (var pair in player.ClearedQuests)
					{
						if (pair.Value.Contains(questID))
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		public static bool IsContainedInMyCurrentQuests(string questID)
		{
			return IsContainedInCurrentQuests(questID, PlayerMng.GetInstance().MyPlayer);
		}

		public static bool IsContainedInCurrentQuests(string questID, PlayerData player)
		{
			if (player != null)
			{
				if (!string.IsNullOrEmpty(questID))
				{
					// Matches against the dictionary values, which hold quest IDs, not against the
					// keys.
					return player.CurrentQuests.ContainsValue(questID);
				}
			}
			
			return false;
		}
		
		public static bool IsContainedInMyCompletedQuests(string questID)
		{
			return IsContainedInCompletedQuests(questID, PlayerMng.GetInstance().MyPlayer);
		}

		public static bool IsContainedInCompletedQuests(string questID, PlayerData player)
		{
			if (player != null)
			{
				if (!string.IsNullOrEmpty(questID))
				{
					// Plain list lookup. A null player or an empty ID returns false.
					return player.CompletedQuests.Contains(questID);
				}
			}
			
			return false;
		}
		
		public static void ParseCompletedQuestsToMyPlayer(IList completedQuests)
		{
			ParseCompletedQuestsToPlayer(completedQuests, PlayerMng.GetInstance().MyPlayer);
		}

		public static void ParseCompletedQuestsToPlayer(IList completedQuests, PlayerData player)
		{
			if (player != null)
			{
				// The list is cleared even when completedQuests is null, so a null input leaves
				// the player with no completed quests.
				player.CompletedQuests.Clear();
				if (completedQuests != null)
				{
					foreach (object quest in completedQuests)
					{
						player.CompletedQuests.Add(quest.ToString());
					}
				}
			}
		}

		public static void AddCompletedQuestToMyPlayer(string questID)
		{
			AddCompletedQuestToPlayer(questID, PlayerMng.GetInstance().MyPlayer);
		}
		
		public static void AddCompletedQuestToPlayer(string questID, PlayerData player)
		{
			if (player != null)
			{
				// Adding an ID that is already present does nothing, so repeated calls never
				// duplicate an entry.
				if (!player.CompletedQuests.Contains(questID))
				{
					player.CompletedQuests.Add(questID);
				}
			}
		}
		
		public static void SetupCompletedQuestsToMyPlayer()
		{
			SetupCompletedQuestsToPlayer(PlayerMng.GetInstance().MyPlayer);
		}

		// 自分が受けているクエストの中で、報酬獲得条件を満たしたクエストを、完了済みリストへ移す
		public static void SetupCompletedQuestsToPlayer(PlayerData player)
		{
			if (player != null)
			{
				// Completed quests are rebuilt entirely from the current quests. A quest marked
				// completed earlier drops out if it is no longer current or no longer meets its
				// condition.
				player.CompletedQuests.Clear(); // 完了済みリストをクリア

				// 進行中のクエスト
				foreach (KeyValuePair<string, string> pair in player.CurrentQuests)
				{
					// 進行中のクエスト ID
					string questID = pair.Value;

					// 進行中のクエスト データ
					QuestData questData = BattleUty.GetQuestData(questID);
					if (questData != null)
					{
						// クエストの進行状況の達成値
						int progressValue = QuestDataHelper.GetQuestProgressValue(player, questData);
						// クエストの条件
						bool val;
						// Event-flag quests complete once any progress exists. Other quests need
						// progress of at least the required quantity, so quantity 10 with progress
						// 10 completes, and progress 9 does not.
						if (questData.Condition == QuestCondition.EventFlag)
						{
							val = progressValue > 0;
						}
						else
						{
							val = progressValue >= questData.ConditionQuantity;
						}
						if (val)
						{
							// 完了リストへ移す
							AddCompletedQuestToPlayer(questID, player);
						}
					}
				}
			}
		}

		public static int GetCurrentTownMyOfferingSlots()
		{
			return GetCurrentTownOfferingSlots(PlayerMng.GetInstance().MyPlayer);
		}

		public static int GetCurrentTownOfferingSlots(PlayerData player)
		{
			// Returns 0 slots when there is no player, without consulting the town's current
			// location.
			int slots = 0;

			// プレイヤーデータ
			if (player != null)
			{
				// プレイヤーデータと町データの現在地から捧げものができる枠数を取得
				slots = player.GetOfferSlots(TownData.Town.CurrentLocation);
			}

			return slots;
		}
		
		public static int GetDungeonMyHighestFloor(string dungeonID)
		{
			return GetDungeonHighestFloor(dungeonID, PlayerMng.GetInstance().MyPlayer);
		}

		public static int GetDungeonHighestFloor(string dungeonID, PlayerData player)
		{
			// Returns the stored highest floor, or 0 for a null player.
			int floor = 0;

			// プレイヤーデータ
			if (player != null)
			{
				// プレイヤーデータから、指定したクエストのダンジョンの踏破階数を取得
				floor = player.GetDungeonHighestFloor(dungeonID);

				// プレイヤーデータの指定したクエストのダンジョン踏破回数と町マスターデータをチェックし、
				// クリアしているのにセーブデータの中身が空だった時にデフォールトを設定
				if (player.GetDungeonClearTimes(dungeonID) > 0 && TownData.Town.Dungeons.ContainsKey(dungeonID))
				{
					// Once the dungeon has been cleared at least once and the town master data
					// knows it, the full floor count is returned instead of the stored value.
					// Example: stored floor 3, one clear, NumFloors 10 gives 10.
					floor = TownData.Town.Dungeons[dungeonID].NumFloors;
				}
			}

			return floor;
		}

		#endregion
		
		#region 通信結果解析

		public static void ParseRegisterPlayer(IDictionary<string, object> data)
		{
			IDictionary player = data["player"] as IDictionary;
			// Stores the registered player's ID in the save data. The data must contain a "player"
			// dictionary with an "id" entry.
			GameSave.PlayerID = player["id"].ToString() ?? string.Empty;
		}
		
		// MARK: 通信解析
		
		public static void ParseGetInventory(IDictionary<string, object> data)
		{
			// The true flag makes SetupInventory also register the inventory into the save data,
			// as the note below says.
			IDictionary<string, object> inventory = data["inventory"] as IDictionary<string, object>;

			// 持ち物：セーブデータにも登録する
			InventoryData.SetupInventory(inventory, /*saveFlag = */true);
		}

		// 町にいる人情報読み取り
		public static void ParseGetPlayersInLocation(IDictionary<string, object> data)
		{
			if (data == null)
			{
				return;
			}

			// 自分のプレイヤー
			PlayerData MyplayerData = PlayerMng.GetInstance().MyPlayer;

			//--------------
			// 解析
			//--------------

			// プレイヤーリスト削除＋自分登録
			PlayerMng.GetInstance().TownPlayers.DeletePlayerAll();
			// The town list is rebuilt on every call: it is emptied, the local player is added
			// first, and then every player in the response is added.
			if (MyplayerData != null)
			{
				PlayerMng.GetInstance().TownPlayers.AddPlayer(MyplayerData, false);
			}
			
			// プレイヤーリスト登録
			if (data.ContainsKey("players") && data["players"] != null)
			{
				// Best-friend IDs are collected without duplicates and requested only once the
				// whole list is parsed. Empty IDs are never collected.
				List<string> bestFriendIDs = new List<string>();

				// プレイヤー読み込み
				foreach (KeyValuePair<string, object> pair in (data["players"] as IDictionary<string, object>))
				{
					PlayerData player = new PlayerData();
					Debug.Assert(player != null);

					player.PlayerID = pair.Key;

					IDictionary<string, object> playerData = pair.Value as IDictionary<string, object>;

					// 顔解析
					if (playerData.ContainsKey("avatar") && playerData["avatar"] != null)
					{
						// Face and snapshot are parsed only when present. A player without them is
						// still added, with the matching received flag left false.
						ParseFace(player.FaceData, playerData["avatar"] as IDictionary);
						player.FaceDataReceived = true;
					}
					
					// snapshot解析
					if (playerData.ContainsKey("snapshot") && playerData["snapshot"] != null)
					{
						ParseToPlayer(playerData["snapshot"] as IDictionary<string, object>, player);
						player.SnapshotReceived = true;
					}

					// The same PlayerData object goes into both the town and timeline containers,
					// so changes made through one are visible through the other.
					PlayerMng.GetInstance().TownPlayers.AddPlayer(player, false);
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, false);

					// ベストフレンドの情報を後で情報を取りにいく用のリストを作る
					if (!string.IsNullOrEmpty(player.BestFriendID) && !bestFriendIDs.Contains(player.BestFriendID))
					{
						bestFriendIDs.Add(player.BestFriendID);
					}
				}
				// ベストフレンドのデータ取りに行く。
				if (bestFriendIDs.Count > 0)
				{
					// パースのあとに続ける。
					TimelineDataHelper.RegisterAndRequestPlayersForBestFriend(bestFriendIDs);
				}
			}
		}

		// MARK: クエストのステータスを解析＋データ更新

		public static void ParseUpdateQuestStatus(IDictionary<string, object> data)
		{
			if (data == null)
			{
				return;
			}

			//----------
			// 解析
			//----------

			// クリア済みクエスト
			if (data.ContainsKey("completedQuests") && data["completedQuests"] != null)
			{
				// Completed quests are replaced by the list sent from the server, including
				// emptying the list when an empty list arrives.
				ParseCompletedQuestsToMyPlayer(data["completedQuests"] as IList);
			}
			// 受けているクエスト
			if (data.ContainsKey("currentQuests") && data["currentQuests"] != null)
			{
				PlayerData player = PlayerMng.GetInstance().MyPlayer;
				if (player != null)
				{
					// Current quests are replaced only when the key is present. Keys are kept and
					// values stored as strings, as in ParseToPlayer.
					player.CurrentQuests.Clear();
					IDictionary<string, object> quests = data["currentQuests"] as IDictionary<string, object>;
					foreach (KeyValuePair<string, object> pair in quests)
					{
						player.CurrentQuests.Add(pair.Key, pair.Value.ToString());
					}
				}
			}
		}

		// プレイヤー情報・受取確認情報をパースしてスナップショットコンテナへ格納

		// IDスナップショット
		public static void ParsePlayerAndStoreToContainer(string playerID, IDictionary<string, object> data)
		{
			if (string.IsNullOrEmpty(playerID))
			{
				return;
			}

			if (data == null)
			{
				return;
			}

			// A new PlayerData is built for every call. An existing container entry is never
			// updated in place by this method.
			PlayerData player = new PlayerData();
			player.PlayerID = playerID;
			
			//--------------------
			// 解析・既読取り
			//--------------------
			
			// 顔
			if (data.ContainsKey("avatar") && data["avatar"] != null)
			{
				ParseFace(player.FaceData, data["avatar"] as IDictionary);
				player.FaceDataReceived = true;
			}
			
			// snapshot解析
			if (data.ContainsKey("snapshot") && data["snapshot"] != null)
			{
				ParseToPlayer(data["snapshot"] as IDictionary<string, object>, player);
				player.SnapshotReceived = true;
			}
			
			// スナップショットコンテナへ登録
			if (player.SnapshotReceived && player.FaceDataReceived)
			{
				// A fully received player is added with true only if the container has no match
				// for this ID and snapshot key, so a repeated snapshot is not stored twice.
				if (PlayerMng.GetInstance().TimelinePlayers.SearchPlayerByPlayerID(player.PlayerID, player.SnapshotKey, true, true) == null)
				{
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, true);
				}
			}
			else
			{
				// A player missing its face or snapshot is added with false on every call, without
				// the duplicate check used above.
				PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, false);
			}
		}

		// プレイヤー情報をパースしてスナップショットコンテナへ格納

		// IDスナップショット
		public static void ParsePlayersAndStoreToContainer(IDictionary<string, object> data)
		{
			if (data == null)
			{
				return;
			}
			
			// 解析
			foreach (KeyValuePair<string, object> pair in data) // プレイヤー読み込み
			{
				// Each entry maps a player ID to that player's data dictionary. A value that is
				// not a dictionary becomes null and is skipped by the null check in
				// ParsePlayerAndStoreToContainer.
				ParsePlayerAndStoreToContainer(pair.Key, pair.Value as IDictionary<string, object>);
			}
		}
		
		#endregion

		#region 構造体
		
		// MARK: 装備スロット情報構造体
		
		public struct EquipSlotInfo
		{
			public PlayerEquipSlot equipSlot;
			/// <summary>
			/// Name string stored with the slot. Nothing in this class reads it.
			/// </summary>
			public string msgName;

			public EquipSlotInfo(PlayerEquipSlot _equipSlot, string _msgName)
			{
				equipSlot = _equipSlot;
				msgName = _msgName;
			}
		};
			
		// MARK: 顔パーツ情報構造体

		public struct FacePartsInfo
		{
			public AFLPartsType partsType;
			/// <summary>
			/// Key used for this part in avatar dictionaries, read by ParseFace and written by
			/// SerializeFace. Accessories and back hair use other keys.
			/// </summary>
			public string netName;

			public FacePartsInfo(AFLPartsType _partsType, string _netName)
			{
				partsType = _partsType;
				netName = _netName;
			}
		};

		// MARK: モデル動作情報
		
		public struct ModelAnimInfo
		{
			public BattleModel.AnimType animType;
			public string animName;
			/// <summary>
			/// Clip used for the two-handed form of the animation. The _BH entries repeat their
			/// two-handed clip in both name fields.
			/// </summary>
			public string twoHandedAnimName;
			public bool isLoop;
			
			public ModelAnimInfo(BattleModel.AnimType _animType, string _animName, string _twoHandedAnimName, bool _isLoop)
			{
				animType = _animType;
				animName = _animName;
				twoHandedAnimName = _twoHandedAnimName;
				isLoop = _isLoop;
			}
		};

		// MARK: 仲良し度情報

		public struct FriendshipInfo
		{
			public FriendshipLevel friendshipLevel;
			/// <summary>
			/// Number of levels added on top of level 1 when friendship power is calculated.
			/// Example: Gold's 10 compares level 11 against level 1.
			/// </summary>
			public int bonusPowerLevel;

			public FriendshipInfo(FriendshipLevel _friendshipLevel, int _bonusPowerLevel)
			{
				friendshipLevel = _friendshipLevel;
				bonusPowerLevel = _bonusPowerLevel;
			}
		};
		#endregion
		
	}

}
