/*
 * Holds one player's profile and progress (ID, face, name, job, per-job levels and experience,
 * equipment and accessory slots, per-town and per-dungeon tallies, quests, messages and
 * battle-league records) and derives the battle status the BattleActor base reads. The
 * constructor's Init fills every per-job and per-slot dictionary with defaults. InitStatus then
 * creates the BattlePower parts and the action, battle, display and damage objects that later
 * updates reuse. SetEquip and the Setup*Status methods rebuild those objects from equipped slots,
 * consumables and helper-provided base and friendship power, and FixStatus clamps HP.
 * GetReplicaData/ParseReplicaData and GetProgressData/ParseProgressData move appearance and status
 * into and out of string-keyed dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using solritor;
using String = System.String;

namespace Pelrania {
// プレイヤーデータクラス
public class PlayerData: BattleActor {

	// コンストラクタ
	public PlayerData() {
		// Init must run here: SetEquip, the per-job getters and every status update assume the
		// dictionaries and battle objects it creates already exist.
		Init();
	}

	// クローンの作成：戦闘用にステータスのみコピーする
	public PlayerData CloneForBattle() {
		// Builds a fresh default player and then overwrites only identity, appearance, job,
		// gender, levels, equipment, accessories and the body-display flag. Experience, quests,
		// messages, tallies and league data stay at their defaults in the clone.
		PlayerData clone = new PlayerData();
		Debug.Assert(clone != null);
		clone.CopyFromForBattle(this);
		return clone;
	}

	// コピー：戦闘用にステータスのみコピーする
	public void CopyFromForBattle(PlayerData player) {
		// IDはコピーしておく
		PlayerID = player.PlayerID;
		FaceData = player.FaceData;
		Name = player.Name;
		
		// ステータスをコピーする
		Job = player.Job;
		Gender = player.Gender;
		// Levels are copied after the job and before the equipment loop, so each SetEquip call
		// below recalculates status with the copied job and levels already in place. Every
		// SetEquip runs a full UpdateEquipStatus, so there is one rebuild per slot.
		foreach (KeyValuePair<PlayerJob, int> entry in player.Levels) {
			SetLevel(entry.Key, entry.Value);
		}
		foreach (KeyValuePair<PlayerEquipSlot, EquipmentData> entry in player.Equips) {
			SetEquip(entry.Key, entry.Value);
		}
		// SetAccessory only stores the string and triggers no status update.
		foreach (KeyValuePair<PlayerAccessorySlot, string> entry in player.Accessories) {
			SetAccessory(entry.Key, entry.Value);
		}
		BodyEquipDisp = player.BodyEquipDisp;
	}
	
	// 不要になる前の呼び出し
	public void PreDestroy() {
		// Term nulls the identity fields and most dictionaries. Afterwards GetLevel, SetEquip,
		// GetReplicaData and other members that read them throw NullReferenceException, so call
		// this only when the object will no longer be used.
		Term();
	}

	// プレイヤーのID
	public string PlayerID {
		get { return playerID_; }
		set { playerID_ = value; }
	}

	// 検索ID
	public string SearchID {
		get ;
		set ;
	}

	// AaFaceデータ
	public AFLFaceData FaceData {
		get { return faceData_; }
		set { faceData_ = value; }
	}

	// 名前
	public string Name {
		get { return name_; }
		set { name_ = value; }
	}

	// 職業
	public PlayerJob Job {
		get { return job_; }
		set { job_ = value; }
	}

	// 性別
	public PlayerGender Gender {
		get ;
		set ;
	}

	// FacebookID
	public string FacebookID {
		get ;
		set ;
	}

	// スナップショットのセーブキー
	public string SnapshotKey {
		get ;
		set ;
	}
	
	/// <summary>
	/// Element type of Badges. As a struct, reading an element from the list gives a copy, so
	/// changing its fields needs the element written back into the list.
	/// </summary>
	public struct Badge {
		public string name;
		public int ranking;
		
		public Badge(string _name, int _ranking) {
			name    = _name;
			ranking = _ranking;
		}
	}
	
	
	// プレイヤー全体の経験値
	public Dictionary<PlayerJob, int> Exps {
		// Exps, ExpsTNL, TotalExps and Levels return the live fields rather than new dictionaries,
		// so callers that change them change this player. Init gives each one an entry for every
		// PlayerJob value.
		get { return exps_; }
	}

	// プレイヤー全体の次のレベルまでに必要な経験値
	public Dictionary<PlayerJob, int> ExpsTNL {
		get { return expsTNL_; }
	}

	// プレイヤー全体の到達経験値
	public Dictionary<PlayerJob, long> TotalExps {
		get { return totalExps_; }
	}

	// プレイヤー全体のレベル
	public Dictionary<PlayerJob, int> Levels {
		get { return levels_; }
	}

	// プレイヤー全体の信頼度
	public int Reliability {
		get { return reliability_; }
		set { reliability_ = value; }
	}

	// プレイヤー全体の装備
	public Dictionary<PlayerEquipSlot, EquipmentData> Equips {
		// Returns the live slot table. Writing through it skips the UpdateEquipStatus call that
		// SetEquip makes.
		get { return equips_; }
	}

	// 各街ごとのライセンスの所持数
	public Dictionary<string, int> OfferSlots {
		// Keyed by town ID and empty after Init, unlike the per-job tables. Reads should go
		// through GetOfferSlots, which returns 0 for a missing town instead of throwing.
		get { return offerSlots_; }
	}

	// プレイヤー全体のダンジョンのクリア回数
	public Dictionary<string, int> DungeonClears {
		get { return dungeonClears_; }
	}

	// プレイヤー全体のダンジョンの最高到達階
	public Dictionary<string, int> HighestFloors {
		get { return highestFloors_; }
	}
	
	// プレイヤー全体の友好度
	public Dictionary<string, FriendshipLevel> FriendshipLevels {
		get { return friendshipLevels_; }
	}
	
	// プレイヤー全体の一番の親友
	public string BestFriendID {
		get { return bestFriendID_; }
		set { bestFriendID_ = value; }
	}
	public FriendshipLevel BestFriendLevel {
		get { return bestFriendLevel_; }
		set { bestFriendLevel_ = value; }
	}

	// プレイヤーの顔データを受信したかどうか
	public bool FaceDataReceived {
		get { return faceDataRecv_; }
		set { faceDataRecv_ = value; }
	}

	// プレイヤーのスナップショットデータを受信したかどうか
	public bool SnapshotReceived {
		get { return snapshotRecv_; }
		set { snapshotRecv_ = value; }
	}

	// プレイヤーの各レベルを受信したかどうか
	public bool LevelsReceived {
		get { return levelsRecv_; }
		set { levelsRecv_ = value; }
	}
	
	// プレイヤーの各次の経験値を受信したかどうか
	public bool ExpsTNLReceived {
		get { return expsTNLRecv_; }
		set { expsTNLRecv_ = value; }
	}

	// 指定の職のレベルをセットする
	public void SetLevel(PlayerJob job, int level) {
		// The indexer assignment adds or replaces, so any key is accepted. The per-job getters
		// index directly and throw KeyNotFoundException for a key never stored. Init stores every
		// defined PlayerJob, so only an undefined cast value can miss.
		levels_[job] = level;
	}
	// 指定の職のレベルを取得する
	public int GetLevel(PlayerJob job) {
		return levels_[job];
	}

	// 指定の職の経験値をセットする
	public void SetExp(PlayerJob job, int exp) {
		exps_[job] = exp;
	}
	// 指定の職の経験値を取得する
	public int GetExp(PlayerJob job) {
		return exps_[job];
	}

	// 指定の職の次のレベルまでに必要な経験値をセットする
	public void SetExpToNextLevel(PlayerJob job, int expTNL) {
		expsTNL_[job] = expTNL;
	}
	// 指定の職の次のレベルまでに必要な経験値を取得する
	public int GetExpToNextLevel(PlayerJob job) {
		return expsTNL_[job];
	}

	// 指定の職の到達経験値をセットする
	public void SetTotalExp(PlayerJob job, long totalExp) {
		totalExps_[job] = totalExp;
	}
	// 指定の職の到達経験値を取得する
	public long GetTotalExp(PlayerJob job) {
		return totalExps_[job];
	}

	// 現在の職のレベルをセットする
	public void SetCurrentJobLevel(int level) {
		// The current-job helpers read job_ at call time, so setting Job first redirects them. For
		// example, after Job is changed, SetCurrentJobLevel(5) writes the level of the new job.
		SetLevel(job_, level);
	}
	// 現在の職のレベルを取得する
	public int GetCurrentJobLevel() {
		return GetLevel(job_);
	}

	// 現在の職の経験値をセットする
	public void SetCurrentJobExp(int exp) {
		SetExp(job_, exp);
	}
	// 現在の職の経験値を取得する
	public int GetCurrentJobExp() {
		return GetExp(job_);
	}

	// 現在の職の次のレベルまでに必要な経験値をセットする
	public void SetCurrentJobExpToNextLevel(int expTNL) {
		SetExpToNextLevel(job_, expTNL);
	}
	// 現在の職の次のレベルまでに必要な経験値を取得する
	public int GetCurrentJobExpToNextLevel() {
		return GetExpToNextLevel(job_);
	}

	// 現在の職の到達経験値をセットする
	public void SetCurrentJobTotalExp(long totalExp) {
		SetTotalExp(job_, totalExp);
	}
	// 現在の職の到達経験値を取得する
	public long GetCurrentJobTotalExp() {
		return GetTotalExp(job_);
	}

	//
	// フラグ関連
	//

	// プレゼントフラグリスト
	// 参照のみ
	public List<string> PresentFlags {
		// These collections come from field initializers, not Init, so Term leaves them untouched.
		// Callers change them in place through the returned reference.
		get { return presentFlags_; }
		private set { presentFlags_ = value; }
	}

	// クリアしたクエストの辞書
	public Dictionary<string, List<string>> ClearedQuests {
		get { return clearedQuests_; }
		private set { clearedQuests_ = value; }
	}

	// 現在受けているクエストの辞書
	public Dictionary<string, string> CurrentQuests {
		get { return currentQuests_; }
		private set { currentQuests_ = value; }
	}

	// 完了したクエストリスト
	// 参照のみ
	public List<string> CompletedQuests {
		get { return completedQuests_; }
		private set { completedQuests_ = value; }
	}

	// ログインした日数：新規ログインキャンペーンで使用する
	public int LoginDays {
		get { return loginDays_; }
		set { loginDays_ = value; }
	}

	// 倒した敵のデータ
	// 参照のみ
	public Dictionary<string, int> DefeatedEnemies {
		get { return defeatedEnemies_; }
		private set { defeatedEnemies_ = value; }
	}

	// 倒した敵の編成人数のデータ
	// 参照のみ
	public Dictionary<string, int> DefeatedEnemyPartySizes {
		get { return defeatedEnemyPartySizes_; }
		private set { defeatedEnemyPartySizes_ = value; }
	}

	// 合成した回数のデータ
	// 参照のみ
	public Dictionary<SynthesisType, int> SynthesisCount {
		get { return synthesisCount_; }
		private set { synthesisCount_ = value; }
	}

	// 交換市で、オファーを出した出来事の数
	public int ExchangeOffers {
		get { return exchangeOffers_; }
		set { exchangeOffers_ = value; }
	}

	// 交換市で、購入した出来事の数
	public int ExchangePurchases {
		get { return exchangePurchases_; }
		set { exchangePurchases_ = value; }
	}

	// 交換市で、稼いだG
	public int GoldEarnedAtExchange {
		get { return goldEarnedAtExchange_; }
		set { goldEarnedAtExchange_ = value; }
	}

	// 交換市で、使ったG
	public int GoldSpentAtExchange {
		get { return goldSpentAtExchange_; }
		set { goldSpentAtExchange_ = value; }
	}

	// メッセージセットの辞書
	public Dictionary<string, MessageStatus> Messages {
		get { return messages_; }
		private set { messages_ = value; }
	}

	// 新着メッセージの件数
	public int NewArrivalMessages {
		get { return newArrivalMessages_; }
		set { newArrivalMessages_ = value; }
	}

	// メッセージのステータスをセットする
	public void SetMessageStatus(string messageID, MessageStatus msgStatus) {
		// Null or empty IDs are ignored and the count is left alone. Otherwise the status is
		// inserted or replaced, and the new-arrival count is recomputed over every stored message,
		// so each call costs time in proportion to the table size.
		if (!String.IsNullOrEmpty(messageID)) {
			if (Messages.ContainsKey(messageID)) {
				Messages[messageID] = msgStatus;
			} else {
				Messages.Add(messageID, msgStatus);
			}
			SetupNewArrivalMessages();
		}
	}

	// メッセージのステータスを取得する
	public MessageStatus GetMessageStatus(string messageID) {
		// Unknown, null or empty IDs report Unreceived. Such IDs are not counted by
		// SetupNewArrivalMessages, which only walks stored entries.
		MessageStatus msgStatus = MessageStatus.Unreceived;
		if (!String.IsNullOrEmpty(messageID) && Messages.ContainsKey(messageID)) {
			msgStatus = Messages[messageID];
		}
		return msgStatus;
	}

	// 新着メッセージの件数を計算する
	public void SetupNewArrivalMessages() {
		// Counts stored messages whose status is Unreceived, Unread or Unclaimed and skips every
		// other status. For example, entries Unread, Unclaimed and one with a status outside those
		// three give 2.
		int newArrival = 0;
		foreach (KeyValuePair<string, MessageStatus> entry in Messages) {
			switch (entry.Value) {
			case MessageStatus.Unreceived:
			case MessageStatus.Unread:
			case MessageStatus.Unclaimed:
				newArrival++;
				break;
			}
		}
		// The cached count is written straight to the field. The public NewArrivalMessages setter
		// can overwrite it until the next recount.
		newArrivalMessages_ = newArrival;
	}

	//
	// 装備
	//

	// 装備をセットする
	public void SetEquip(PlayerEquipSlot slot, EquipmentData equip) {
		// Each call runs UpdateEquipStatus(true), which refetches base and friendship power and
		// takes HP from the recombined power rather than keeping current HP. FixStatus is not
		// called here, so HP is clamped only when a Setup*Status method runs.
		equips_[slot] = equip;
		
		// 装備状態を更新
		UpdateEquipStatus(true);
	}

	// 装備を取得する
	public EquipmentData GetEquip(PlayerEquipSlot slot) {
		// Init puts an EquipmentData with an empty ID in every slot, and the status loops and
		// GetReplicaData treat an empty EquipmentID as an empty slot.
		return equips_[slot];
	}
	
	// バッジリスト
	// 参照のみ
	public List<Badge> Badges {
		get { return badges_; }
		private set { badges_ = value; }
	}

	// イベントフラグ
	public EventFlag eventFlag {
		get { return eventFlag_; }
		set { eventFlag_ = value; }
	}




	//
	// アクセサリー
	//

	// アクセサリーの辞書
	public Dictionary<PlayerAccessorySlot, string> Accessories {
		get { return accessories_; }
	}

	// アクセサリーを設定する
	public void SetAccessory(PlayerAccessorySlot slot, string accessory) {
		// An empty string means the slot holds no accessory, matching what Init stores.
		accessories_[slot] = accessory;
	}

	// アクセサリーを取得する
	public string GetAccessory(PlayerAccessorySlot slot) {
		return accessories_[slot];
	}




	// 各街の貴石の所持数のデータをクリアします。
	public void ClearOfferSlots() {
		offerSlots_.Clear();
	}

	// 指定した街の貴石の所持数をセットします。
	public void SetOfferSlots(string townID, int slots) {
		// Null or empty town IDs are dropped without error; otherwise the count is inserted or
		// overwritten. The dungeon setters below follow the same rule.
		if (!String.IsNullOrEmpty(townID)) {
			if (offerSlots_.ContainsKey(townID)) {
				offerSlots_[townID] = slots;
			} else {
				offerSlots_.Add(townID, slots);
			}
		}
	}

	// 指定した街の貴石の所持数を取得します。
	public int GetOfferSlots(string townID) {
		if (!String.IsNullOrEmpty(townID) && offerSlots_.ContainsKey(townID)) {
			return offerSlots_[townID];
		}
		return 0;
	}
	
	// ダンジョンのクリア回数のデータを全クリアします。
	public void ClearDungeonClearTimes() {
		dungeonClears_.Clear();
	}

	// クリアしたダンジョンのクリア回数をセットします。
	public void SetDungeonClearTimes(string dungeonID, int clearTimes) {
		if (!String.IsNullOrEmpty(dungeonID)) {
			if (dungeonClears_.ContainsKey(dungeonID)) {
				dungeonClears_[dungeonID] = clearTimes;
			} else {
				dungeonClears_.Add(dungeonID, clearTimes);
			}
		}
	}

	// クリアしたダンジョンのクリア回数を取得します。
	// 一回もクリアしていない場合は 0 を返します。
	public int GetDungeonClearTimes(string dungeonID) {
		if (!String.IsNullOrEmpty(dungeonID) && dungeonClears_.ContainsKey(dungeonID)) {
			return dungeonClears_[dungeonID];
		}
		return 0;
	}

	// ダンジョンの最高到達階のデータを全クリアします。
	public void ClearDungeonHighestFloor() {
		highestFloors_.Clear();
	}

	// 指定したダンジョンの最高到達階をセットします。
	public void SetDungeonHighestFloor(string dungeonID, int highestFloor) {
		if (!String.IsNullOrEmpty(dungeonID)) {
			if (highestFloors_.ContainsKey(dungeonID)) {
				highestFloors_[dungeonID] = highestFloor;
			} else {
				highestFloors_.Add(dungeonID, highestFloor);
			}
		}
	}

	// 指定したダンジョンの最高到達階を取得します。
	// 最高到達階のデータがない場合は 0 を返します。
	public int GetDungeonHighestFloor(string dungeonID) {
		if (!String.IsNullOrEmpty(dungeonID) && highestFloors_.ContainsKey(dungeonID)) {
			return highestFloors_[dungeonID];
		}
		return 0;
	}

	
	// 胴装備を表示するかどうか
	public bool BodyEquipDisp { get; set; }

	
	// 装備の設定
	public void SetupEquipStatus(bool initializeAll = true) {
		// The equipment rebuild comes first and FixStatus last, so HP is clamped into 0..MaxHp
		// after the new MaxHp is known. With initializeAll false, friendship power is kept and the
		// pre-rebuild HP is restored before clamping.
		UpdateEquipStatus(initializeAll);
		FixStatus();
	}

	// 消耗品の設定
	public void SetupConsumableStatus(bool initializeAll = true) {
		// Applies consumables on top of the current battleStatus_ without rebuilding it first, so
		// the HP and MaxHp scaling starts from whatever the last equipment rebuild left.
		UpdateConsumableStatus(initializeAll);
		FixStatus();
	}

	// 装備品と消耗品の設定
	public void SetupEquipAndConsumableStatus(bool initializeAll = true) {
		// The order matters. UpdateEquipStatus reinitializes battleStatus_ and resets
		// battlePower_, then consumables add their statuses and scale HP, then FixStatus clamps
		// the result.
		UpdateEquipStatus(initializeAll);
		UpdateConsumableStatus(initializeAll);
		FixStatus();
	}
	
	// 装備品と消耗品の設定(消耗品指定)
	public void SetupEquipAndConsumableStatus(List<string> consList, bool initializeAll = true) {
		// Uses the given consumable IDs instead of the inventory selection. Passing null falls
		// back to that selection inside UpdateConsumableStatus.
		UpdateEquipStatus(initializeAll);
		UpdateConsumableStatus(initializeAll, consList);
		FixStatus();
	}

	public override string GetActorName() {
		return name_;
	}

	public override string GetActorID() {
		return playerID_;
	}

	public bool IsValidID() {
		return IsValidID(playerID_);
	}

	public static bool IsValidID(string id) {
		// Null or empty fails at once. Otherwise the whole string must be exactly 16 characters
		// matched by \d, which in .NET also accepts non-ASCII decimal digits. For example,
		// "0123456789012345" passes, while a 15-digit or dashed string fails.
		if (String.IsNullOrEmpty(id)) {
			return false;
		}
		// 正規表現で番号のフォーマットチェック
		return Regex.IsMatch(id, @"^\d{16}$");
	}

	public IDictionary GetProgressData() {
		// These keys must match the ones ParseProgressData reads. Each value is whatever the
		// status object's own GetProgressData returns, and total battle power is not included.
		IDictionary data = new Dictionary<string, object>();
		data.Add("actionStatus", GetActionStatus().GetProgressData());
		data.Add("battleStatus", GetBattleStatus().GetProgressData());
		data.Add("battlePower", GetBattlePower().GetProgressData());
		data.Add("baseBattlePower", GetBaseBattlePower().GetProgressData());
		data.Add("friendshipBattlePower", GetFriendshipBattlePower().GetProgressData());
		data.Add("equipBattlePower", GetEquipBattlePower().GetProgressData());
		return data;
	}

	public void ParseProgressData(IDictionary data) {
		// A missing key leaves that status untouched. A present key whose value is not an
		// IDictionary passes null on to the matching ParseProgressData. Data is parsed into the
		// existing objects, so references held elsewhere see the change.
		if (data == null) { return; }
		if (data.Contains("actionStatus")) { GetActionStatus().ParseProgressData(data["actionStatus"] as IDictionary); }
		if (data.Contains("battleStatus")) { GetBattleStatus().ParseProgressData(data["battleStatus"] as IDictionary); }
		if (data.Contains("battlePower")) { GetBattlePower().ParseProgressData(data["battlePower"] as IDictionary); }
		if (data.Contains("baseBattlePower")) { GetBaseBattlePower().ParseProgressData(data["baseBattlePower"] as IDictionary); }
		if (data.Contains("friendshipBattlePower")) { GetFriendshipBattlePower().ParseProgressData(data["friendshipBattlePower"] as IDictionary); }
		if (data.Contains("equipBattlePower")) { GetEquipBattlePower().ParseProgressData(data["equipBattlePower"] as IDictionary); }
	}

	public IDictionary GetReplicaData() {
		// Every key is always written: empty or missing slots become empty strings and false. So a
		// reader gets the face parts, three equipment slots, five accessory slots, name, job,
		// per-job levels, gender and body-display flag regardless of what is equipped.
		IDictionary resultData = new Dictionary<string, object>();

		// [Experimental] 顔
		IDictionary faceData = new Dictionary<string, object>();
		PlayerDataHelper.SerializeFace(faceData, faceData_);
		resultData.Add("avatarParts", faceData);

		
		// [Experimental] 装備
		IDictionary equips = new Dictionary<string, object>();
		string bodyID = string.Empty;
		string bodyKey = string.Empty;
		string bodyResource = string.Empty;
		string leftHandID = string.Empty;
		string leftHandKey = string.Empty;
		string leftHandResource = string.Empty;
		string rightHandID = string.Empty;
		string rightHandKey = string.Empty;
		string rightHandResource = string.Empty;

		// 両手持ちかどうか
		bool bodyTwoHanded = false;
		bool leftTwoHanded = false;
		bool rightTwoHanded = false;

		// Only Body, LeftHand and RightHand are written. A slot counts as filled only when
		// EquipmentID is non-empty, so an entry with a key but no ID is sent as all empty values
		// and false.
		EquipmentData eq = GetEquip(PlayerEquipSlot.Body);
		if (eq != null && !String.IsNullOrEmpty(eq.EquipmentID)) {
			bodyID = eq.EquipmentID;
			bodyKey = eq.EquipmentKey;
			bodyResource = eq.ResourceName;
			bodyTwoHanded = eq.TwoHanded;
		}
		eq = GetEquip(PlayerEquipSlot.LeftHand);
		if (eq != null && !String.IsNullOrEmpty(eq.EquipmentID)) {
			leftHandID = eq.EquipmentID;
			leftHandKey = eq.EquipmentKey;
			leftHandResource = eq.ResourceName;
			leftTwoHanded = eq.TwoHanded;
		}
		eq = GetEquip(PlayerEquipSlot.RightHand);
		if (eq != null && !String.IsNullOrEmpty(eq.EquipmentID)) {
			rightHandID = eq.EquipmentID;
			rightHandKey = eq.EquipmentKey;
			rightHandResource = eq.ResourceName;
			rightTwoHanded = eq.TwoHanded;
		}
		equips.Add("bodyID", bodyID);
		equips.Add("bodyKey", bodyKey);
		equips.Add("bodyResourceName", bodyResource);
		equips.Add("bodyTwoHanded", bodyTwoHanded);
		equips.Add("leftHandID", leftHandID);
		equips.Add("leftHandKey", leftHandKey);
		equips.Add("leftHandResourceName", leftHandResource);
		equips.Add("leftHandTwoHanded", leftTwoHanded);
		equips.Add("rightHandID", rightHandID);
		equips.Add("rightHandKey", rightHandKey);
		equips.Add("rightHandResourceName", rightHandResource);
		equips.Add("rightHandTwoHanded", rightTwoHanded);
		resultData.Add("equipments", equips);
		
		
		// [Experimental] アクセサリ
		IDictionary accessories = new Dictionary<string, string>();
		// Empty accessory slots are sent as empty strings, so all five slot keys are always
		// present.
		string acHead = string.Empty;
		string acFace = string.Empty;
		string acBack = string.Empty;
		string acNeck = string.Empty;
		string acInner = string.Empty;
		string acc = GetAccessory(PlayerAccessorySlot.Head);
		if (acc != null && !string.IsNullOrEmpty(acc)) {
			acHead = acc;
		}
		acc = GetAccessory(PlayerAccessorySlot.Face);
		if (acc != null && !string.IsNullOrEmpty(acc)) {
			acFace = acc;
		}
		acc = GetAccessory(PlayerAccessorySlot.Back);
		if (acc != null && !string.IsNullOrEmpty(acc)) {
			acBack = acc;
		}
		acc = GetAccessory(PlayerAccessorySlot.Neck);
		if (acc != null && !string.IsNullOrEmpty(acc)) {
			acNeck = acc;
		}
		acc = GetAccessory(PlayerAccessorySlot.Inner);
		if (acc != null && !string.IsNullOrEmpty(acc)) {
			acInner = acc;
		}
		accessories.Add("Head", acHead);
		accessories.Add("Face", acFace);
		accessories.Add("Back", acBack);
		accessories.Add("Neck", acNeck);
		accessories.Add("Inner", acInner);
		resultData.Add("accessories", accessories);
		
		// [Experimental] 名前
		resultData.Add("name", name_);

		// [Experimental] 職業
		resultData.Add("job", job_.ToString());
		
		// [Experimental] レベル
		IDictionary levels = new Dictionary<string, object>();
		// Job and level keys use enum names so that ParseReplicaData can turn them back with
		// Enum.Parse. Gender goes in as the boxed enum value, and its ToString form is what the
		// parser reads.
		foreach (KeyValuePair<PlayerJob, int> entry in levels_) {
			levels.Add(entry.Key.ToString(), entry.Value);
		}
		resultData.Add("levels", levels);
		
		// [Experimental] 性別
		resultData.Add("gender", Gender);
		
		// [Experimental] 装備非表示
		resultData.Add("isBodyEquipDisp", BodyEquipDisp);

		return resultData;
	}
	
	public void ParseReplicaData(IDictionary data) {
		// Null data does nothing. Each section is applied only when its key is present, so a
		// partial payload updates only those parts.
		if (data == null) { return; }

		// 顔
		if (data.Contains("avatarParts")) {
			// The face is parsed into the existing faceData_ object rather than a new one.
			PlayerDataHelper.ParseFace(faceData_, data["avatarParts"] as IDictionary);
		}

		// 装備
		if (data.Contains("equipments")) {
			// Once "equipments" is present, all three slots are replaced. A missing or null field
			// becomes an empty string or false, and a value that is not a Dictionary<string,
			// object> empties every slot. Two-handed flags use bool.Parse on ToString, which
			// accepts "true"/"false" in any case and throws FormatException otherwise.
			Dictionary<string, object> equips = data["equipments"] as Dictionary<string, object>;
			string bodyId = string.Empty;
			string bodyKey = string.Empty;
			string bodyResource = string.Empty;
			string leftHandId = string.Empty;
			string leftHandKey = string.Empty;
			string leftHandResource = string.Empty;
			string rightHandId = string.Empty;
			string rightHandKey = string.Empty;
			string rightHandResource = string.Empty;
			bool bodyTwoHanded = false;
			bool leftTwoHanded = false;
			bool rightTwoHanded = false;
			if (equips != null) {
				if (equips.ContainsKey("bodyID") && equips["bodyID"] != null) {
					bodyId = equips["bodyID"].ToString();
				}
				if (equips.ContainsKey("bodyKey") && equips["bodyKey"] != null) {
					bodyKey = equips["bodyKey"].ToString();
				}
				if (equips.ContainsKey("bodyResourceName") && equips["bodyResourceName"] != null) {
					bodyResource = equips["bodyResourceName"].ToString();
				}
				if (equips.ContainsKey("bodyTwoHanded") && equips["bodyTwoHanded"] != null) {
					bodyTwoHanded = bool.Parse(equips["bodyTwoHanded"].ToString());
				}
				if (equips.ContainsKey("leftHandID") && equips["leftHandID"] != null) {
					leftHandId = equips["leftHandID"].ToString();
				}
				if (equips.ContainsKey("leftHandKey") && equips["leftHandKey"] != null) {
					leftHandKey = equips["leftHandKey"].ToString();
				}
				if (equips.ContainsKey("leftHandResourceName") && equips["leftHandResourceName"] != null) {
					leftHandResource = equips["leftHandResourceName"].ToString();
				}
				if (equips.ContainsKey("leftHandTwoHanded") && equips["leftHandTwoHanded"] != null) {
					leftTwoHanded = bool.Parse(equips["leftHandTwoHanded"].ToString());
				}
				if (equips.ContainsKey("rightHandID") && equips["rightHandID"] != null) {
					rightHandId = equips["rightHandID"].ToString();
				}
				if (equips.ContainsKey("rightHandKey") && equips["rightHandKey"] != null) {
					rightHandKey = equips["rightHandKey"].ToString();
				}
				if (equips.ContainsKey("rightHandResourceName") && equips["rightHandResourceName"] != null) {
					rightHandResource = equips["rightHandResourceName"].ToString();
				}
				if (equips.ContainsKey("rightHandTwoHanded") && equips["rightHandTwoHanded"] != null) {
					rightTwoHanded = bool.Parse(equips["rightHandTwoHanded"].ToString());
				}
			}
			// ResourceName is set only when non-empty, so an empty value keeps what the
			// EquipmentData constructor gave. Each SetEquip below triggers a full status rebuild
			// with initializeAll true, three in total.
			EquipmentData bodyData = new EquipmentData(bodyId, bodyKey);
			if (!String.IsNullOrEmpty(bodyResource)) {
				bodyData.ResourceName = bodyResource;
			}
			bodyData.TwoHanded = bodyTwoHanded;
			SetEquip(PlayerEquipSlot.Body, bodyData);
			EquipmentData leftHandData = new EquipmentData(leftHandId, leftHandKey);
			if (!String.IsNullOrEmpty(leftHandResource)) {
				leftHandData.ResourceName = leftHandResource;
			}
			leftHandData.TwoHanded = leftTwoHanded;
			SetEquip(PlayerEquipSlot.LeftHand, leftHandData);
			EquipmentData rightHandData = new EquipmentData(rightHandId, rightHandKey);
			if (!String.IsNullOrEmpty(rightHandResource)) {
				rightHandData.ResourceName = rightHandResource;
			}
			rightHandData.TwoHanded = rightTwoHanded;
			SetEquip(PlayerEquipSlot.RightHand, rightHandData);
		}
		
		// アクセサリ
		if (data.Contains("accessories")) {
			// Unlike equipment, only accessory keys that are present and non-null are written, so
			// absent slots keep their current value.
			Dictionary<string, object> accessories = data["accessories"] as Dictionary<string, object>;
			string headAc = string.Empty;
			string faceAc = string.Empty;
			string backAc = string.Empty;
			string neckAc = string.Empty;
			string innerAc = string.Empty;
			if (accessories != null) {
				if (accessories.ContainsKey("Head") && accessories["Head"] != null) {
					headAc = accessories["Head"].ToString();
					SetAccessory(PlayerAccessorySlot.Head, headAc);
				}
				if (accessories.ContainsKey("Face") && accessories["Face"] != null) {
					faceAc = accessories["Face"].ToString();
					SetAccessory(PlayerAccessorySlot.Face, faceAc);
				}
				if (accessories.ContainsKey("Back") && accessories["Back"] != null) {
					backAc = accessories["Back"].ToString();
					SetAccessory(PlayerAccessorySlot.Back, backAc);
				}
				if (accessories.ContainsKey("Neck") && accessories["Neck"] != null) {
					neckAc = accessories["Neck"].ToString();
					SetAccessory(PlayerAccessorySlot.Neck, neckAc);
				}
				if (accessories.ContainsKey("Inner") && accessories["Inner"] != null) {
					innerAc = accessories["Inner"].ToString();
					SetAccessory(PlayerAccessorySlot.Inner, innerAc);
				}
			}
		}
		
		// 名前
		if (data.Contains("name")) {
			name_ = data["name"].ToString();
		}
		
		// 職業
		if (data.Contains("job")) {
			// The job must arrive as a string holding an enum name or number, and Enum.Parse here
			// is case-sensitive. job_ is set directly, so no status rebuild follows.
			job_ = (PlayerJob)Enum.Parse(typeof(PlayerJob), data["job"] as string);
		}
		
		// レベル
		if (data.Contains("levels")) {
			// Each key is parsed to a PlayerJob and each value with int.Parse(ToString()); a null
			// value sets level 0. levelsRecv_ is set after the loop, marking that a levels payload
			// was applied.
			Dictionary<string, object> levels = data["levels"] as Dictionary<string, object>;
			foreach (KeyValuePair<string, object> entry in levels) {
				SetLevel((PlayerJob)Enum.Parse(typeof(PlayerJob), entry.Key), entry.Value == null ? 0 : int.Parse(entry.Value.ToString()));
			}
			levelsRecv_ = true;
		}
		
		// 性別
		if (data.Contains("gender")) {
			// Enum.Parse accepts either the enum name or its numeric text, so both a name and a
			// number sent for gender parse back.
			Gender = (PlayerGender)Enum.Parse(typeof(PlayerGender), data["gender"].ToString());
		}
		
		// 装備非表示
		if (data.Contains("isBodyEquipDisp")) {
			// bool.Parse accepts "true"/"false" in any case; anything else throws FormatException.
			BodyEquipDisp = bool.Parse(data["isBodyEquipDisp"].ToString());
		}
	}

	// 初期化
	void Init() {
		playerID_ = string.Empty;
		
		faceData_ = new AFLFaceData();
		Debug.Assert(faceData_ != null);

		name_ = String.Empty;

		job_ = PlayerJob.Warrior;

		// Every PlayerJob starts at level 1 with zero in all three experience tables, so the
		// per-job getters never miss for a defined job.
		levels_ = new Dictionary<PlayerJob, int>();
		Debug.Assert(levels_ != null);
		// 各職のレベルを1に設定
		foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob))) {
			levels_.Add(job, 1);
		}
		
		exps_ = new Dictionary<PlayerJob, int>();
		Debug.Assert(exps_ != null);
		// 各職の経験値を0に設定
		foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob))) {
			exps_.Add(job, 0);
		}

		expsTNL_ = new Dictionary<PlayerJob, int>();
		Debug.Assert(expsTNL_ != null);
		// 各職の次のレベルまでに必要な経験値に0に設定
		foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob))) {
			expsTNL_.Add(job, 0);
		}
		
		totalExps_ = new Dictionary<PlayerJob, long>();
		Debug.Assert(totalExps_ != null);
		// 各職の到達経験値に0に設定
		foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob))) {
			totalExps_.Add(job, 0L);
		}
		
		reliability_ = 0;

		// A fresh player has an empty-ID EquipmentData in every slot. The status loops skip empty
		// IDs, so a new player contributes no equipment power, skills or resistances.
		equips_ = new Dictionary<PlayerEquipSlot, EquipmentData>();
		Debug.Assert(equips_ != null);
		// 全ての装備スロットに「装備なし」を設定
		foreach (PlayerEquipSlot slot in Enum.GetValues(typeof(PlayerEquipSlot))) {
			equips_.Add(slot, new EquipmentData(String.Empty, String.Empty));
		}

		accessories_ = new Dictionary<PlayerAccessorySlot, string>();
		Debug.Assert(accessories_ != null);
		// 全てのアクセサリースロットに「アクセサリーなし」を設定
		foreach (PlayerAccessorySlot slot in Enum.GetValues(typeof(PlayerAccessorySlot))) {
			accessories_.Add(slot, String.Empty);
		}

		// The per-town, per-dungeon and per-NPC tables start empty. The town and dungeon getters
		// return 0 for missing keys.
		offerSlots_ = new Dictionary<string, int>();
		Debug.Assert(offerSlots_ != null);

		dungeonClears_ = new Dictionary<string, int>();
		Debug.Assert(dungeonClears_ != null);

		highestFloors_ = new Dictionary<string, int>();
		Debug.Assert(highestFloors_ != null);
		
		friendshipLevels_ = new Dictionary<string, FriendshipLevel>();
		Debug.Assert(friendshipLevels_ != null);
		
		bestFriendID_ = string.Empty;
		bestFriendLevel_ = FriendshipLevel.None;

		faceDataRecv_ = false;
		snapshotRecv_ = false;
		levelsRecv_ = false;
		expsTNLRecv_ = false;

		BodyEquipDisp = true;

		// InitStatus runs last because its slot loop reads equips_ and it passes this to
		// PlayerDataHelper once the other fields are set.
		InitStatus();
	}

	// 終了
	void Term() {
		// Term leaves the quest, message and flag collections and the battle objects from
		// InitStatus as they are; only the fields below are nulled.
		playerID_ = null;
		faceData_ = null;
		name_ = null;
		levels_ = null;
		exps_ = null;
		expsTNL_ = null;
		totalExps_ = null;
		equips_ = null;
		offerSlots_ = null;
		dungeonClears_ = null;
		highestFloors_ = null;
		friendshipLevels_ = null;
		accessories_ = null;
	}

	// アクション用ステータスの取得
	public override CharacterActionStatus GetActionStatus() {
		return actionStatus_;
	}

	// バトル用ステータスの取得
	public override CharacterBattleStatus GetBattleStatus() {
		return battleStatus_;
	}

	// バトル表示用ステータスの取得
	public override CharacterStatusDisplay GetStatusDisplay() {
		return statusDisplay_;
	}

	// ダメージ表示用パラメータの取得
	public override BattleDamage GetBattleDamage() {
		return battleDamage_;
	}

	// 戦力の取得
	public override BattlePower GetBattlePower() {
		return battlePower_;
	}
	/// <summary>
	/// Base, friendship and equipment power are the three parts combined into battlePower_. Total
	/// power is a separate snapshot that only SetupTotalBattlePower fills.
	/// </summary>
	public BattlePower GetBaseBattlePower() {
		return baseBattlePower_;
	}
	public BattlePower GetFriendshipBattlePower() {
		return friendshipBattlePower_;
	}
	public BattlePower GetEquipBattlePower() {
		return equipBattlePower_;
	}
	public BattlePower GetTotalBattlePower() {
		return totalBattlePower_;
	}
	// 総攻撃力、総防御力、総魔法力、総速度などを更新する
	public void SetupTotalBattlePower() {
		// Copies current values from the inherited HP and parameter getters into
		// totalBattlePower_, with Agility taken from Parameter.Speed. Nothing else refreshes this
		// snapshot, so call it after any change whose totals should be seen.
		totalBattlePower_.Hp = GetHp();
		totalBattlePower_.MaxHp = GetTotalMaxHp();
		totalBattlePower_.Attack = GetTotalParameterValue(Parameter.Attack);
		totalBattlePower_.Defense = GetTotalParameterValue(Parameter.Defense);
		totalBattlePower_.Magic = GetTotalParameterValue(Parameter.Magic);
		totalBattlePower_.Agility = GetTotalParameterValue(Parameter.Speed);
	}

	// ステータスの初期化
	void InitStatus() {
		// アクションスキル
		IList<string> actionSkillList = new List<string>();
		// Creates each battle object once. Later rebuilds in UpdateEquipStatus call Reinitialize
		// or CopyFrom on these same instances instead of replacing them. Friendship power is
		// fetched from the helper here, while base power starts empty and is filled only by
		// UpdateEquipStatus.
		IList<int> actionSlotIndexList = new List<int>();
		// 属性耐性
		IDictionary<SkillElement, int> resistances = new Dictionary<SkillElement, int>();
		// 戦力
		baseBattlePower_ = new BattlePower();
		friendshipBattlePower_ = new BattlePower();
		friendshipBattlePower_.CopyFrom(PlayerDataHelper.GetPlayerFriendshipPower(this));
		equipBattlePower_ = new BattlePower();
		totalBattlePower_ = new BattlePower();
		// エッセンス
		bool setEssence = false;
		bool singleEssence = true;
		Essence essence = Essence.None;

		// 各装備のデータをもとにステータスを更新する
		for (int i = 0; i < equips_.Count && i < Enum.GetNames(typeof(PlayerEquipSlot)).Length; i++) {
			// Casting i to PlayerEquipSlot relies on the slot values being 0, 1, 2 and so on in
			// order. i stops at the smaller of the table size and the enum count. When this runs
			// from Init, every slot still has an empty ID, so the loop body is always skipped.
			EquipmentData e = GetEquip((PlayerEquipSlot)i);
			if (e == null) {
				continue;
			}
			if (string.IsNullOrEmpty(e.EquipmentID)) {
				continue;
			}
			
			// 属性耐性
			for (int j = 0; j < e.Resistances.Count && j < 4; j++) {
				// Only the first four resistances per item are counted, each once per item. For
				// example, two items that both list the same element give that element a count of
				// 2.
				SkillElement element = e.Resistances[j];
				if (resistances.ContainsKey(element)) {
					resistances[element]++;
				} else {
					resistances.Add(element, 1);
				}
			}

			// アクションスキル
			for (int j = 0; j < e.Skills.Count && j < 4; j++) {
				// The slot index packs the equipment slot and skill position as i * 4 + j; for
				// example, slot 1, skill 2 gives 6. Only four skills per item fit this scheme.
				// Empty names are skipped, and an unknown skill only logs a warning and gets no
				// index.
				if (string.IsNullOrEmpty(e.Skills[j]) == false) {
					SkillData skill = BattleUty.GetSkillData(e.Skills[j]);
					if (skill != null) {
						actionSkillList.Add(skill.ID);
						actionSlotIndexList.Add(i * 4 + j);
					} else {
						Debug.Warning("PlayerData: no data for skill \"" + e.Skills[j] + "\"");
					}
				}
			}
			
			// 各所持品の戦力を計算して加算
			equipBattlePower_.Add(e.BasePower);

			// 1つ目のエッセンスをセットしておく
			if (!setEssence && e.Essence != Essence.None) {
				essence = e.Essence;
				setEssence = true;
			}
			// 1つ目と同じエッセンスか調べる
			if (e.Essence == Essence.None || e.Essence != essence) {
				// essence holds the first non-None essence met, and singleEssence stays true only
				// if every filled slot carries that same essence. For example, Fire then Fire
				// gives true, while Fire then None gives false. With no filled slots the loop
				// never runs, leaving None and true.
				singleEssence = false;
			}
		}

		battlePower_ = new BattlePower();
		// battlePower_ is built by copying base power and then calling Add with friendship power
		// and then equipment power.
		battlePower_.CopyFrom(baseBattlePower_);
		battlePower_.Add(friendshipBattlePower_);
		battlePower_.Add(equipBattlePower_);

		// アクションステータスを作成
		actionStatus_ = new CharacterActionStatus(actionSkillList, actionSlotIndexList);

		// バトルステータスを作成
		battleStatus_ = new CharacterBattleStatus(resistances, essence, singleEssence, null);

		// ステータスハンドラを作成
		statusDisplay_ = new PlayerStatusDisplay(this);

		// ダメージハンドラを作成
		battleDamage_ = new BattleDamage();
	}
	// 戦力を再計算する
	public void UpdateBattlePower() {
		// Replaces battlePower_ with a new object, unlike UpdateEquipStatus, which writes into the
		// existing one. A BattlePower reference obtained earlier from GetBattlePower will not show
		// this result. It does not refetch base or friendship power, apply consumables or clamp
		// HP.
		battlePower_ = new BattlePower();
		battlePower_.CopyFrom(baseBattlePower_);
		battlePower_.Add(friendshipBattlePower_);
		battlePower_.Add(equipBattlePower_);
	}

	// 装備状態を更新する
	void UpdateEquipStatus(bool initializeAll) {
		// アクションスキル
		IList<string> actionSkillList = new List<string>();
		IList<int> actionSlotIndexList = new List<int>();
		// 属性耐性
		IDictionary<SkillElement, int> resistances = new Dictionary<SkillElement, int>();
		// 戦力
		int startHp = battlePower_.Hp; // 最初のHPをとっておく
		// Base power is refetched on every rebuild; friendship power is refetched only when
		// initializeAll is true.
		baseBattlePower_.CopyFrom(PlayerDataHelper.GetPlayerBasePower(this));
		if (initializeAll) {
			friendshipBattlePower_.CopyFrom(PlayerDataHelper.GetPlayerFriendshipPower(this));
		}
		// Equipment power is cleared and re-accumulated, so items no longer equipped stop
		// contributing.
		equipBattlePower_.Clear();
		// エッセンス
		bool setEssence = false;
		bool singleEssence = true;
		Essence essence = Essence.None;

		// 各装備のデータをもとにステータスを更新する
		for (int i = 0; i < equips_.Count && i < Enum.GetNames(typeof(PlayerEquipSlot)).Length; i++) {
			EquipmentData e = GetEquip((PlayerEquipSlot)i);
			if (e == null) {
				continue;
			}
			if (string.IsNullOrEmpty(e.EquipmentID)) {
				continue;
			}
			
			// 属性耐性
			for (int j = 0; j < e.Resistances.Count && j < 4; j++) {
				SkillElement element = e.Resistances[j];
				if (resistances.ContainsKey(element)) {
					resistances[element]++;
				} else {
					resistances.Add(element, 1);
				}
			}

			// アクションスキル
			for (int j = 0; j < e.Skills.Count && j < 4; j++) {
				if (string.IsNullOrEmpty(e.Skills[j]) == false) {
					SkillData skill = BattleUty.GetSkillData(e.Skills[j]);
					if (skill != null) {
						actionSkillList.Add(skill.ID);
						actionSlotIndexList.Add(i * 4 + j);
					} else {
						Debug.Warning("PlayerData: no data for skill \"" + e.Skills[j] + "\"");
					}
				}
			}
			
			// 各所持品の戦力を計算して加算
			equipBattlePower_.Add(e.BasePower);

			// 1つ目のエッセンスをセットしておく
			if (!setEssence && e.Essence != Essence.None) {
				essence = e.Essence;
				setEssence = true;
			}
			// 1つ目と同じエッセンスか調べる
			if (e.Essence == Essence.None || e.Essence != essence) {
				singleEssence = false;
			}
		}

		battlePower_.CopyFrom(baseBattlePower_);
		battlePower_.Add(friendshipBattlePower_);
		battlePower_.Add(equipBattlePower_);
		if (!initializeAll) {
			// The restored HP can exceed a lowered MaxHp until FixStatus runs.
			battlePower_.Hp = startHp; // HPを復帰
		}

		// アクションステータスを更新
		actionStatus_.Reinitialize(actionSkillList, actionSlotIndexList, initializeAll);

		// バトルステータスを更新
		battleStatus_.Reinitialize(resistances, essence, singleEssence, null);

		// ステータス表示ハンドラを更新
		statusDisplay_.Reinitialize(this);

		// ダメージ表示ハンドラを更新
		battleDamage_.Reinitialize();
	}
	
	// 消耗品の効果を反映させる
	// (initAllはSetupEquipStatusの同引数に合わせて用意したもの)
	void UpdateConsumableStatus(bool initializeAll, List<string> consList = null) {
		// A null consList means the inventory's selected consumables. IDs rejected by
		// ConsumableItemData.IsValidID are skipped. Even an empty list still rescales HP and MaxHp
		// from the combined values already in battleStatus_.
		List<string> consumableIDS = (consList == null) ? InventoryData.Inventory.SelectedConsumableItemList : consList;
		foreach (string id in consumableIDS) {
			if (ConsumableItemData.IsValidID(id)) {
				ConsumableItemData cons = DataLoader.GetData<ConsumableItemData>(id);
				IList<StatusInfo> statusInfo = cons.CreateStatusInfo();
				// 各項目をバトルステータスに加える
				if (statusInfo != null) {
					foreach (StatusInfo info in statusInfo) {
						battleStatus_.AddStatus(info);
					}
				}
			}
		}
		// HPの増加分を反映する
		int addHpPercent = battleStatus_.GetCombinedPercent(StatusEffect.ParamUp, Parameter.Hp);
		// The boosts come from every ParamUp/Hp status now in battleStatus_, not only the ones
		// just added. The flat bonus is added first, then the percentage is applied and truncated:
		// HP 100 with +20 flat and +10% gives (120 * 110) / 100 = 132.
		int addHp = battleStatus_.GetCombinedValue(StatusEffect.ParamUp, Parameter.Hp);
		if (initializeAll) {
			// MaxHp is always rescaled but HP only when initializeAll is true, so a partial update
			// keeps current HP and leaves the clamp to FixStatus.
			battlePower_.Hp = (int)((battlePower_.Hp + addHp) * (100f + addHpPercent) / 100f);
		}
		battlePower_.MaxHp = (int)((battlePower_.MaxHp + addHp) * (100f + addHpPercent) / 100f);
	}

	// ステータスを調整する
	void FixStatus() {
		// Keeps HP in 0..MaxHp. For example, HP 150 with MaxHp 132 becomes 132, and -5 becomes 0.
		if (battlePower_.Hp < 0) {
			battlePower_.Hp = 0;
		} else if (battlePower_.Hp > battlePower_.MaxHp) {
			battlePower_.Hp = battlePower_.MaxHp;
		}
	}

	// ランクの取得
	public BattleLeagueData.Rank GetRank() {
		return rank_;
	}

	// ランクの設定
	public void SetRank(BattleLeagueData.Rank rank) {
		rank_ = rank;
	}

	// バトルポイントの設定
	public void SetBattlePoint(BattleLeagueData.BPKind kind, int value) {
		// (int)kind indexes a three-element array, so only kinds with values 0 to 2 work; any
		// other value throws IndexOutOfRangeException. The same holds for ranking_.
		battlePoint_[(int)kind] = value;
	}

	// バトルポイントの取得
	public int GetBattlePoint(BattleLeagueData.BPKind kind) {
		return battlePoint_[(int)kind];
	}

	// ランキングの設定
	public void SetRanking(BattleLeagueData.BPKind kind, int value) {
		ranking_[(int)kind] = value;
	}

	// ランキングの取得
	public int GetRanking(BattleLeagueData.BPKind kind) {
		return ranking_[(int)kind];
	}

	// 出場回数の設定
	public void SetParticipateBattleLeague(int value) {
		participateBattleLeague_ = value;
	}

	// 出場回数の取得
	public int GetParticipateBattleLeague() {
		return participateBattleLeague_;
	}

	// 勝利回数の設定
	public void SetWinBattleLeague(int value) {
		winBattleLeague_ = value;
	}

	// 勝利回数の取得
	public int GetWinBattleLeague() {
		return winBattleLeague_;
	}

	// PlayerID
	string playerID_;

	// AaFaceデータ
	AFLFaceData faceData_;
	
	// 名前
	string name_;

	// 「今」向上させている職
	PlayerJob job_;

	// 各「職」のレベル
	Dictionary<PlayerJob, int> levels_;

	// 各「職」の経験値
	Dictionary<PlayerJob, int> exps_;

	// 各「職」の次のレベルまでに必要な経験値
	Dictionary<PlayerJob, int> expsTNL_;

	// 各「職」の到達経験値
	Dictionary<PlayerJob, long> totalExps_;

	// 信頼度
	int reliability_;

	// 装備
	Dictionary<PlayerEquipSlot, EquipmentData> equips_;

	// 各街に対する貴石数のディクショナリ
	Dictionary<string, int> offerSlots_;

	// 各ダンジョンに対するクリア回数のディクショナリ
	Dictionary<string, int> dungeonClears_;

	// 各ダンジョンに対する最高到達階のディクショナリ
	Dictionary<string, int> highestFloors_;
	
	// 各NPCに対する友好度のディクショナリ
	Dictionary<string, FriendshipLevel> friendshipLevels_;
	
	// 一番の親友のNPCのデータ
	string bestFriendID_;
	/// <summary>
	/// Paired with bestFriendID_; Init sets it to None and the ID to an empty string.
	/// </summary>
	FriendshipLevel bestFriendLevel_;
	
	// プレイヤーのフラグ
	List<string> presentFlags_ = new List<string>(); // 持っているプレゼントフラグの配列
	EventFlag eventFlag_ = new EventFlag();
	Dictionary<string, List<string>> clearedQuests_ = new Dictionary<string, List<string>>(); // クリアしたクエストのディクショナリ
	Dictionary<string, string> currentQuests_ = new Dictionary<string, string>(); // 現在受けているクエストのディクショナリ
	List<string> completedQuests_ = new List<string>(); // 完了したクエストのリスト
	Dictionary<string, int> defeatedEnemies_ = new Dictionary<string, int>(); // 倒した敵のディクショナリ
	Dictionary<string, int> defeatedEnemyPartySizes_ = new Dictionary<string, int>(); // 倒した敵の編成人数のディクショナリ
	int loginDays_; // ログインした日数
	Dictionary<SynthesisType, int> synthesisCount_ = new Dictionary<SynthesisType, int>(); // 合成をした回数
	int exchangeOffers_;
	int exchangePurchases_;
	int goldEarnedAtExchange_;
	int goldSpentAtExchange_;

	// プレイヤー管理のメッセージ（伝言板メッセージ、郵便メッセージ、フレンドメッセージのIDとステータスをセットにしたもの）
	Dictionary<string, MessageStatus> messages_ = new Dictionary<string, MessageStatus>();
	/// <summary>
	/// Cached count recomputed by SetupNewArrivalMessages. It goes stale if Messages is edited
	/// directly through the returned dictionary.
	/// </summary>
	int newArrivalMessages_;

	// データ受信済みフラグ
	bool faceDataRecv_;
	/// <summary>
	/// Cleared by Init. ParseReplicaData sets levelsRecv_; the other flags change only through
	/// their properties.
	/// </summary>
	bool snapshotRecv_;
	bool levelsRecv_;
	bool expsTNLRecv_;
	
	//
	// バトル
	//
	BattleDamage battleDamage_;
	/// <summary>
	/// Created in InitStatus and reinitialized in place by UpdateEquipStatus. The Get*Status
	/// overrides and the progress-data methods hand out these same instances.
	/// </summary>
	CharacterActionStatus actionStatus_;
	CharacterBattleStatus battleStatus_;
	// 戦力
	BattlePower battlePower_;
	BattlePower baseBattlePower_;
	BattlePower friendshipBattlePower_;
	BattlePower equipBattlePower_;
	BattlePower totalBattlePower_;
	/// <summary>
	/// Holds the PlayerStatusDisplay created in InitStatus for this player, and is reinitialized
	/// with this player on every equipment rebuild.
	/// </summary>
	CharacterStatusDisplay statusDisplay_;

	//
	// バトルリーグ
	//
	// ランク
	BattleLeagueData.Rank rank_;
	// バトルポイント
	int[] battlePoint_ = new int[3];
	// ランキング
	int[] ranking_ = new int[3];
	// 出場回数
	int participateBattleLeague_;
	// 勝利回数
	int winBattleLeague_;

	// バッジリスト
	List<Badge> badges_ = new List<Badge>();

	//
	// アクセサリー
	//
	Dictionary<PlayerAccessorySlot, string> accessories_;
}

} // namespace Pelrania
