/*
 * Keeps the game's global save state (player ID, dungeon progress, equipment, replicas, options,
 * counters, play time and last save date) in one static instance, and writes it to and reads it
 * from two files under Application.persistentDataPath. The public static members all forward to
 * private ...Impl methods on currentSave. The main file holds one JSON object. A separate event
 * file holds up to ten recent timeline events, kept in memory as UTF-8 JSON bytes. Save writes the
 * main file and, on request, the event file. Load reads both, and each Load section clears its
 * in-memory data before filling it. When an identifier is available, both files are encrypted
 * behind a "$1$key$payload" header.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;
using MiniJSON;

namespace Pelrania{
	// ゲームでセーブしておきたい情報
	//	ゲーム内のグローバルスコープで扱う状態を保持すれば良い。
	public class GameSave {
		/// <summary>
		/// An empty string means no player ID; IsPlayerIDValid tests for it, and ClearImpl and
		/// LoadMain reset to it.
		/// </summary>
		private string playerID_ = string.Empty;

		// ゲーム進行状況
		//	ゲーム中に新規に発生するデータ
		//		バトル途中経過
		//		必要に応じては、バトル前の開始状態、バトル終了
		private Dictionary<string, object> dungeonProgress_ = new Dictionary<string, object>();	// ダンジョン内進行状況

		// 装備状態
		private Dictionary<string, object> equippedEquipments_ = new Dictionary<string, object>();	// 装備状態

		// 模写機能
		//	ArenaMenu/Offense/Replica
		//	ArenaMenu/Defense/Replica/Slot#/Data, Time
		//		キー：スロット（1-5）
		//		値：施設データまたは装備データ
		//	スロットの数字は、HintSlotsのSlotIdxと対応している
		//		時間に関しては、ロード時に、ReplicaからHintSlotsに変換して処理する
		private Dictionary<string, object> replicas_ = new Dictionary<string, object>();		// 模写状態

		// オプション設定
		private Dictionary<string, object> options_ = new Dictionary<string, object>();

		// カウンター
		private Dictionary<string, int> counters_ = new Dictionary<string, int>();

		// プレイタイム（ゲーム進行時間のこと）
		private TimeSpan playTime_ = new TimeSpan(0);

		// 最終セーブ時
		private DateTime lastSavedDate_ = new DateTime(0);

		//----------------------------------------------------------------------
		//Public GameSave周り
		//----------------------------------------------------------------------
		public static string PlayerID {
			// Every static accessor and method in this class works on the single instance in
			// currentSave, declared at the end of the class.
			get { return currentSave.playerID_; }
			set { currentSave.playerID_ = value; }
		}

		public static bool IsPlayerIDValid() {
			return !string.IsNullOrEmpty(currentSave.playerID_);
		}

		//----------------------------------------------------------------------
		// ゲーム進行状況
		//----------------------------------------------------------------------
		public static Dictionary<string, object> DungeonProgress {
			// Hands out the live dictionary, so changes a caller makes through it are written by
			// the next SaveMain without calling SetDungeonProgress.
			get { return currentSave.dungeonProgress_; }
			private set { currentSave.dungeonProgress_ = value; }
		}

		public static void SetDungeonProgress(string key, object value) {
			currentSave.SetDungeonProgressImpl(key, value);
		}
		/// <summary>
		/// Inserts or overwrites. An empty or null key is ignored, so it can never become a stored
		/// entry.
		/// </summary>
		private void SetDungeonProgressImpl(string key, object value) {
			if(string.IsNullOrEmpty(key)) return;
			if(this.dungeonProgress_ == null) return;

			if(this.dungeonProgress_.ContainsKey(key)) {
				this.dungeonProgress_[key] = value;
			}
			else {
				this.dungeonProgress_.Add(key, value);
			}
		}

		public static object GetDungeonProgress(string key) {
			return currentSave.GetDungeonProgressImpl(key);
		}
		/// <summary>
		/// Returns null both for a missing key and for a key stored with a null value, and callers
		/// cannot tell the two apart.
		/// </summary>
		private object GetDungeonProgressImpl(string key) {
			if(string.IsNullOrEmpty(key)) return null;
			if(this.dungeonProgress_ == null) return null;

			if(this.dungeonProgress_.ContainsKey(key)) {
				return this.dungeonProgress_[key];
			}

			return null;
		}

		public static void DeleteDungeonProgress(string key) {
			currentSave.DeleteDungeonProgressImpl(key);
		}
		private void DeleteDungeonProgressImpl(string key) {
			if(string.IsNullOrEmpty(key)) return;
			if(this.dungeonProgress_ == null) return;

			if(this.dungeonProgress_.ContainsKey(key)) {
				this.dungeonProgress_.Remove(key);
			}
		}

		public static int CompareDungeonProgressTo(IDictionary dic) {
			return currentSave.CompareDungeonProgressToImpl(dic);
		}
		/// <summary>
		/// Returns a positive value when the current progress is newer than dic, a negative value
		/// when dic is newer, and 0 when they count as equal. If only one side has entries, that
		/// side wins: current only gives 1, dic only gives -1, and both empty gives 0. When both
		/// have entries, the start time decides first, then battleIndex, then turnIndex.
		/// </summary>
		private int CompareDungeonProgressToImpl(IDictionary dic) {
			// 進行状況と比較して新しい規定
			if (this.dungeonProgress_ != null && this.dungeonProgress_.Count > 0) {
				if(dic != null && dic.Count > 0) {
					// この関数が呼ばれるのはダンジョン開始時点の１回のみを想定している
					// 最小構成を記録
					IDictionary curDungeon = GameSave.GetDungeonProgress("dungeon") as IDictionary;
					// Reads the current side through the static GetDungeonProgress, which looks at
					// currentSave, while dic is read directly.
					IDictionary dicDungeon = (dic.Contains("dungeon")) ? dic["dungeon"] as IDictionary : null;
					DateTime startTimeCur = new DateTime(0);
					DateTime startTimeDic = new DateTime(0);
					// A side without a startTime keeps DateTime(0), so any side that has a start
					// time counts as newer. Both times are parsed by TimelineDataHelper and
					// converted to local time before they are compared.
					if(curDungeon != null && curDungeon.Contains("startTime")) startTimeCur = TimelineDataHelper.GetDateTimeByNetString(curDungeon["startTime"].ToString()).ToLocalTime();
					if(dicDungeon != null && dicDungeon.Contains("startTime")) startTimeDic = TimelineDataHelper.GetDateTimeByNetString(dicDungeon["startTime"].ToString()).ToLocalTime();

					// 開始時間
					// （開始時間が違えばそれらしいけれど、本当に.NETの方にしたほうが良いのかなあ
					if(startTimeCur != startTimeDic) return DateTime.Compare(startTimeCur, startTimeDic);

					// バトル中のみ内容を比較
					// バトル進行度
					// （バトル進行度が違えばそれらしいか）
					object curObj = GameSave.GetDungeonProgress("battleIndex");
					object dicObj = (dic.Contains("battleIndex")) ? dic["battleIndex"] : null;
					// A missing battleIndex counts as 0. A value whose text is not an integer
					// makes int.Parse throw FormatException.
					int curInt = (curObj != null) ? int.Parse(curObj.ToString()) : 0;
					int dicInt = (dicObj != null) ? int.Parse(dicObj.ToString()) : 0;
					// Example: current battleIndex 4 and dic battleIndex 2 return 2, so the
					// current progress counts as ahead. Equal values fall through to turnIndex.
					if(curInt != dicInt) return curInt - dicInt;

					// ターン進行度
					curObj = GameSave.GetDungeonProgress("turnIndex");
					dicObj = (dic.Contains("turnIndex")) ? dic["turnIndex"] : null;
					curInt = (curObj != null) ? int.Parse(curObj.ToString()) : 0;
					dicInt = (dicObj != null) ? int.Parse(dicObj.ToString()) : 0;
					if(curInt != dicInt) return curInt - dicInt;

					// あとは同じだから等しいという
					return 0;
				}
				// The current side has progress but dic is null or empty.
				return 1;
			}

			// The current side is null or empty: dic with entries wins with -1, otherwise both are
			// empty and the result is 0.
			if(dic != null && dic.Count > 0) return -1;
			return 0;
		}

		//----------------------------------------------------------------------
		// 装備状態
		//----------------------------------------------------------------------
		public static Dictionary<string, object> EquippedEquipments {
			get { return currentSave.equippedEquipments_; }
			private set { currentSave.equippedEquipments_ = value; }
		}
		public static void SetEquippedEquipments(PlayerJob job, object value) {
			currentSave.SetEquippedEquipmentsImpl(job, value);
		}
		/// <summary>
		/// The key is the enum member's name from ToString, so renaming a PlayerJob member means
		/// saved entries under the old name are no longer found.
		/// </summary>
		private void SetEquippedEquipmentsImpl(PlayerJob job, object value) {
			if(this.equippedEquipments_ == null) return;

			string key = job.ToString();
			if(this.equippedEquipments_.ContainsKey(key)) {
				this.equippedEquipments_[key] = value;
			}
			else {
				this.equippedEquipments_.Add(key, value);
			}
		}
		public static object GetEquippedEquipments(PlayerJob job) {
			return currentSave.GetEquippedEquipmentsImpl(job);
		}
		private object GetEquippedEquipmentsImpl(PlayerJob job) {
			if(this.equippedEquipments_ == null) return null;

			string key = job.ToString();
			if(this.equippedEquipments_.ContainsKey(key)) {
				return this.equippedEquipments_[key];
			}

			return null;
		}

		//----------------------------------------------------------------------
		// 模写機能
		//----------------------------------------------------------------------
		public static Dictionary<string, object> Replicas {
			get { return currentSave.replicas_; }
			private set { currentSave.replicas_ = value; }
		}

		public static void SetReplica(string key, object value) {
			currentSave.SetReplicaImpl(key, value);
		}
		/// <summary>
		/// Same insert-or-overwrite rule as dungeon progress. The key names a slot path and the
		/// value holds facility or equipment data.
		/// </summary>
		private void SetReplicaImpl(string key, object value) {
			if(string.IsNullOrEmpty(key)) return;
			if(this.replicas_ == null) return;

			if(this.replicas_.ContainsKey(key)) {
				this.replicas_[key] = value;
			}
			else {
				this.replicas_.Add(key, value);
			}
		}

		public static object GetReplica(string key) {
			return currentSave.GetReplicaImpl(key);
		}
		private object GetReplicaImpl(string key) {
			if(string.IsNullOrEmpty(key)) return null;
			if(this.replicas_ == null) return null;

			if(this.replicas_.ContainsKey(key)) {
				return this.replicas_[key];
			}

			return null;
		}

		//----------------------------------------------------------------------
		// オプション設定
		public static Dictionary<string, object> Options {
			get { return currentSave.options_; }
			private set { currentSave.options_ = value; }
		}

		public static void SetOption(string flagKey, bool flagValue) {
			currentSave.SetOptionImpl(flagKey, flagValue);
		}
		private void SetOptionImpl(string flagKey, bool flagValue) {
			if(string.IsNullOrEmpty(flagKey)) return;
			if(this.options_ == null) return;

			if(this.options_.ContainsKey(flagKey)) {
				this.options_[flagKey] = flagValue;
			}
			else {
				this.options_.Add(flagKey, flagValue);
			}
		}

		public static bool GetOption(string flagKey) {
			return currentSave.GetOptionImpl(flagKey);
		}
		/// <summary>
		/// Returns false for a missing key. A stored value that is not a bool makes the cast throw
		/// InvalidCastException.
		/// </summary>
		private bool GetOptionImpl(string flagKey) {
			if(string.IsNullOrEmpty(flagKey)) return false;
			if(this.options_ == null) return false;

			if(this.options_.ContainsKey(flagKey)) {
				return (bool)this.options_[flagKey];
			}

			return false;
		}

		//----------------------------------------------------------------------
		// カウンター
		public static void SetCounter(string flagKey, int num) {
			currentSave.SetCounterImpl(flagKey, num);
		}
		/// <summary>
		/// Unlike the other setters, there is no key check here: an empty key is stored, and a null
		/// key makes the dictionary throw ArgumentNullException.
		/// </summary>
		private void SetCounterImpl(string flagKey, int num) {
			if(counters_.ContainsKey(flagKey)) {
				counters_[flagKey] = num;
			}
			else {
				counters_.Add(flagKey, num);
			}
		}

		public static int GetCounter(string flagKey) {
			return currentSave.GetCounterImpl(flagKey);
		}
		/// <summary>
		/// A counter that was never set reads as 0.
		/// </summary>
		private int GetCounterImpl(string flagKey) {
			if(counters_.ContainsKey(flagKey)) {
				return counters_[flagKey];
			}

			return 0;
		}

		//----------------------------------------------------------------------
		// プレイタイム
		public TimeSpan GetPlayTime(bool addThisTime = false) {
			// With addThisTime set, the current session time from DateTimeManager is added.
			// Example: 90000 ms stored plus 30000 ms this session returns 120000 ms. playTime_
			// itself is not changed.
			TimeSpan time = currentSave.playTime_;
			if(addThisTime) time += DateTimeManager.GetPlayTime();
			return time;
		}
		public long GetPlayTimeMilliseconds(bool addThisTime = false) {
			return (long)GetPlayTime(addThisTime).TotalMilliseconds;
		}
		//----------------------------------------------------------------------
		// 最終セーブ時
		public DateTime GetLastSavedDate() {
			return currentSave.lastSavedDate_;
		}
		public bool IsLastSavedDateValid() {
			// DateTime(0) stands for "never saved". ClearImpl sets it, and LoadMain keeps it when
			// the file has no lastSavedDate.
			return currentSave.lastSavedDate_.CompareTo(new DateTime(0)) != 0;
		}

		public static void Clear() {
			currentSave.ClearImpl();
		}
		/// <summary>
		/// Resets only memory; the save files stay on disk until Delete removes them.
		/// </summary>
		private void ClearImpl() {
			//----
			playerID_ = string.Empty;

			//----
			dungeonProgress_.Clear();
			// The event history is cleared as well, so a later SaveEvent would write an empty
			// events list.
			dungeonEventBytes_.Clear();

			//----
			equippedEquipments_.Clear();

			//----
			replicas_.Clear();

			//----
			options_.Clear();

			//----
			counters_.Clear();

			//----
			playTime_ = new TimeSpan(0);
			lastSavedDate_ = new DateTime(0);
		}

		// セーブファイルを削除
		public static bool Delete() {
			return currentSave.DeleteImpl();
		}
		private bool DeleteImpl() {
			// Each file is deleted only if it exists. Exceptions from File.Delete are not caught
			// here.
			if(File.Exists(GetDataFilePath())) {
				File.Delete(GetDataFilePath());
				solritor.Debug.Print("Delete OK");
			}
			if(File.Exists(GetEventDataFilePath())) {
				File.Delete(GetEventDataFilePath());
				solritor.Debug.Print("Delete Event OK");
			}

			// Memory is reset after the files are removed, so the in-memory state matches the
			// now-absent files.
			Clear();
			return true;
		}

		//======================================================================
		// Privateゲーム進行状況
		//----------------------------------------------------------------------
		
		// 保存する際には、以下を済ませておくこと
		//	バトル開始時
		//		ダンジョン内進行状況 -> 上書き保存
		//		dungeon["startTime"]には、バトル開始時に新規の値を格納し、上書き保存

		private static readonly string g_eventHeaderString = "{\"events\":[";
		/// <summary>
		/// GetSaveEventJsonString places these three strings around the stored event blobs to build
		/// {"events":[a,b,...]}, the shape LoadEvent reads back.
		/// </summary>
		private static readonly string g_eventFooterString = "]}";
		private static readonly string g_eventSeparatorString = ",";

		//----------------------------------------------------------------------
		// 最新のバトルイベントのみ取得できるようになっている
		// 最大10件記録
		private List<KeyValuePair<string, byte[]>> dungeonEventBytes_ = new List<KeyValuePair<string, byte[]>>();

		private static List<KeyValuePair<string, byte[]>> DungeonEventBytes {
			get { return currentSave.dungeonEventBytes_; }
			set { currentSave.dungeonEventBytes_ = value; }
		}

		//
		public static void AddDungeonEvent(IDictionary timelineEvent) {
			currentSave.AddDungeonEventImpl(timelineEvent);
		}
		/// <summary>
		/// Stores the event as serialized UTF-8 JSON bytes, not as the dictionary, so later changes
		/// to timelineEvent do not alter the stored copy. Events without a usable "key" are
		/// dropped. Duplicate keys are allowed, and the list stays in insertion order, oldest
		/// first.
		/// </summary>
		private void AddDungeonEventImpl(IDictionary timelineEvent) {
			if(!timelineEvent.Contains("key")) return;
			if(timelineEvent["key"] == null) return;

			string key = timelineEvent["key"].ToString();
			if(this.dungeonEventBytes_ == null) return;
			if(string.IsNullOrEmpty(key)) return;

			this.dungeonEventBytes_.Add(new KeyValuePair<string, byte[]>(key, Encoding.UTF8.GetBytes(Json.Serialize(timelineEvent, false))));

			// 最大10件記録
			if(this.dungeonEventBytes_.Count > 10) {
				// Keeps the newest ten entries. Example: after an 11th Add, Count - 10 = 1, so the
				// oldest entry at index 0 is removed.
				this.dungeonEventBytes_.RemoveRange(0, this.dungeonEventBytes_.Count - 10);
			}
		}

		// 検索
		public static IDictionary SearchDungeonEventByKey (string timelineKey) {
			return currentSave.SearchDungeonEventByKeyImpl(timelineKey);
		}
		/// <summary>
		/// Returns the first entry in list order with that key, which is the oldest one if the key
		/// repeats. Each call deserializes a new dictionary, so changing the result does not change
		/// the stored event.
		/// </summary>
		private IDictionary SearchDungeonEventByKeyImpl(string timelineKey) {
			if(this.dungeonEventBytes_ == null) return null;
			if(string.IsNullOrEmpty(timelineKey)) return null;
			
			foreach (var item in this.dungeonEventBytes_) {
				if (item.Key == timelineKey) {
					return Json.Deserialize(Encoding.UTF8.GetString(item.Value)) as IDictionary;
				}
			}
			
			return null;
		}

		//
		public static bool IsDungeonEventExistByKey (string timelineKey) {
			return currentSave.IsDungeonEventExistByKeyImpl(timelineKey);
		}
		private bool IsDungeonEventExistByKeyImpl(string timelineKey) {
			if(this.dungeonEventBytes_ == null) return false;
			if(string.IsNullOrEmpty(timelineKey)) return false;

			foreach (var item in this.dungeonEventBytes_) {
				if (item.Key == timelineKey) {
					return true;
				}
			}
			
			return false;
		}

		//======================================================================
		// Saveボタン	// ゲームを丸ごとセーブ
		public static bool Save(bool isSaveEvent = false) {
			return currentSave.SaveImpl(isSaveEvent);
		}
		/// <summary>
		/// The &amp;= operator does not short-circuit, so SaveEvent is still attempted when
		/// SaveMain fails. The result is true only if every attempted write succeeded.
		/// </summary>
		private bool SaveImpl(bool isSaveEvent = false) {
			bool ret = true;
			ret &= SaveMain();

			if(isSaveEvent) {
				ret &= SaveEvent();
			}

			return ret;
		}

		// Saveボタン（メイン）	// ゲームを丸ごとセーブ
		private static bool SaveMain(){
			return currentSave.SaveMainImpl();
		}
		/// <summary>
		/// Only IOException is caught and turned into false. Other exceptions raised while building
		/// or writing the content reach the caller.
		/// </summary>
		private bool SaveMainImpl() {
			try {
				// キャッシュに保存しているものを作る
				string content = CreateSaveMainString();

				// Save in persistentDataPath
				File.WriteAllText(GetDataFilePath(), content);

				// ログには先頭だけ出力する
				if(content.Length > 123) content = content.Substring(0, 123) + "...";
				solritor.Debug.Print("Save OK : <color=green>" + content + "</color>");
				return true;
			}
			catch( IOException exception ) {
				solritor.Debug.Print("Save NG : <color=red>" + exception.Message + "</color>");
				return false;
			}
		}

		// Saveボタン（メイン）	// 中身
		private string CreateSaveMainString() {
			// モード有効化
			int mode = 1;

			//----
			// シリアライズ
			IDictionary dic = new Dictionary<string,object>();
			// LoadMain reads these keys by the same names: id, dungeonProgress,
			// equippedEquipments, replicas, options, counters, playTime and lastSavedDate.
			dic.Add("id", playerID_ ?? string.Empty);

			switch(mode) {
			case 0:
				string dungeonProgressStr = CompressObject(dungeonProgress_);
				dic.Add("dungeonProgress", dungeonProgressStr);
				break;

			case 1:
				dic.Add("dungeonProgress", dungeonProgress_ ?? null);
				break;
			}

			dic.Add("equippedEquipments", equippedEquipments_ ?? null);
			dic.Add("replicas", replicas_ ?? null);
			dic.Add("options", options_ ?? null);
			dic.Add("counters", counters_ ?? null);

			// ゲームプレイ時間
			dic.Add("playTime", GetPlayTimeMilliseconds(true).ToString());

			// セーブした時間
			lastSavedDate_ = DateTimeManager.GetNowDateTimeUtc();
			dic.Add("lastSavedDate", TimelineDataHelper.GetDateTimeNetString(lastSavedDate_));

			// JSON化
			string writeString = Json.Serialize(dic, false);

			switch(mode) {
			case 0:
				break;

			case 1:
				// With a non-empty identifier, the JSON becomes "$1$pelrania$" followed by the
				// output of EncryptStr. LoadMain's regex splits this into mode, key string and
				// payload. With an empty identifier, plain JSON is written.
				string id = IdentificationManager.GetIdentifierWithHeader();
				if(!string.IsNullOrEmpty(id)) {
					string securityKeyStr = "pelrania";
					writeString = "$1$" + securityKeyStr + "$" + solritor.Util.EncryptStr(writeString, id, securityKeyStr, true);
				}
				break;
			}

			return writeString;
		}

		// Saveボタン（イベント）	// ゲームを丸ごとセーブ
		private static bool SaveEvent() {
			return currentSave.SaveEventImpl();
		}
		private bool SaveEventImpl() {
			try {
				// キャッシュに保存しているものを作る
				string content = CreateSaveEventString();

				// Save in persistentDataPath
				File.WriteAllText(GetEventDataFilePath(), content);
				
				// ログには先頭だけ出力する
				if(content.Length > 123) content = content.Substring(0, 123) + "...";
				solritor.Debug.Print("Save Event OK : <color=green>" + content + "</color>");
				return true;
			}
			catch( IOException exception ) {
				solritor.Debug.Print("Save Event NG : <color=red>" + exception.Message + "</color>");
				return false;
			}
		}

		// Saveボタン（イベント）	// 中身
		private string CreateSaveEventString() {
			// The event list is first assembled as JSON text, then wrapped the same way as the
			// main file.
			string writeString = GetSaveEventJsonString();

			// モード有効化
			int mode = 1;

			switch(mode) {
			case 0:
				// 圧縮
				writeString = CompressObject(writeString);
				break;

			case 1:
				string id = IdentificationManager.GetIdentifierWithHeader();
				if(!string.IsNullOrEmpty(id)) {
					string securityKeyStr = "pelrania";
					writeString = "$1$" + securityKeyStr + "$" + solritor.Util.EncryptStr(writeString, id, securityKeyStr, true);
				}
				break;
			}
			
			return writeString;
		}

		// Saveボタン（イベント）	// 中身
		private string GetSaveEventJsonString() {
			// 結合したbyte配列を生成
			byte[] headerBytes = Encoding.UTF8.GetBytes(g_eventHeaderString);
			byte[] footerBytes = Encoding.UTF8.GetBytes(g_eventFooterString);
			byte[] separatorBytes = Encoding.UTF8.GetBytes(g_eventSeparatorString);
			
			if(this.dungeonEventBytes_ != null) {
				int listCount = this.dungeonEventBytes_.Count;
				// The exact byte length is computed before allocating. Example with two events of
				// 5 and 7 bytes: 11 (header) + 2 (footer) + 5 + 7 + 1 (one separator) = 26. No
				// separator follows the last event.
				int writeLength = headerBytes.Length + footerBytes.Length;
				for(int i=0; i<listCount; i++) {
					// 中身
					writeLength += this.dungeonEventBytes_[i].Value.Length;
					
					// セパレータ
					if(i<listCount-1) {
						writeLength += separatorBytes.Length;
					}
				}
				byte[] writeBytes = new byte[writeLength];
				solritor.Debug.Assert(writeBytes != null);
				
				int offset = 0;
				// The copy loop must follow the same order and separator rule as the length loop.
				// The assert after it checks that offset ends exactly at writeLength.
				headerBytes.CopyTo(writeBytes, offset);
				offset += headerBytes.Length;
				
				for(int i=0; i<listCount; i++) {
					this.dungeonEventBytes_[i].Value.CopyTo(writeBytes, offset);
					offset += this.dungeonEventBytes_[i].Value.Length;
					
					if(i<listCount-1) {
						separatorBytes.CopyTo(writeBytes, offset);
						offset += separatorBytes.Length;
					}
				}
				
				footerBytes.CopyTo(writeBytes, offset);
				offset += footerBytes.Length;
				
				solritor.Debug.Assert(offset == writeLength);
				
				// The pieces are all UTF-8, so joining their bytes and decoding once gives the
				// same text as joining the strings.
				return Encoding.UTF8.GetString(writeBytes);
			}

			// A null list is saved as an empty history, {"events":[]}.
			return g_eventHeaderString + g_eventFooterString;		// 中身のない履歴JSONを返す
		}

		//======================================================================
		// Loadボタン	// ゲームを丸ごとロード
		public static bool Load(string mainJsonStr = null, string eventJsonStr = null){
			return currentSave.LoadImpl(mainJsonStr, eventJsonStr);
		}
		/// <summary>
		/// Both parts are attempted because &amp;= does not short-circuit. A missing main or event
		/// file makes the overall result false, even if the other part loaded.
		/// </summary>
		private bool LoadImpl(string mainJsonStr = null, string eventJsonStr = null) {
			bool ret = true;
			ret &= LoadMain(mainJsonStr);
			ret &= LoadEvent(eventJsonStr);
			return ret;
		}

		// Loadボタン（メイン）	// ゲームを丸ごとロード
		private bool LoadMain(string jsonStr = null){
			try {
				// A non-empty string argument is used instead of reading the file, so callers can
				// load save data they got elsewhere.
				if(string.IsNullOrEmpty(jsonStr)) {
					// Check if file is exists
					if(!File.Exists(GetDataFilePath())) return false;

					jsonStr = File.ReadAllText(GetDataFilePath());
				}

				// 暗号化されている
				// モードをGroupを使って見ている
				Regex regex = new Regex("^\\$(?<group1>.*?)\\$(?<group2>.*?)\\$(?<group3>.*?)$");
				// The pattern splits "$mode$key$payload". The first two lazy groups stop at the
				// next '$', and the last group takes the rest of the line. Plain JSON does not
				// start with '$', so it skips decryption.
				Match match = regex.Match(jsonStr);
				if(match.Success && match.Groups["group1"] != null && match.Groups["group2"] != null && match.Groups["group3"] != null) {
					int mode = 0;
					// A mode that does not parse stays 0 and matches no case, so the text is left
					// as it is.
					int.TryParse(match.Groups["group1"].Value, out mode);

					string identifier = IdentificationManager.GetIdentifierWithHeader();
					string identifier2 = IdentificationManager.GetSecondaryIdentifierWithHeader();
					switch(mode) {
					case 1:
						string securityKeyStr = match.Groups["group2"].Value;
						string content = match.Groups["group3"].Value;
						
						jsonStr = solritor.Util.DecryptStr(content, identifier, securityKeyStr, true);
						// If decrypting with the primary identifier gives nothing, the secondary
						// identifier is tried, but only when the two differ.
						if(string.IsNullOrEmpty(jsonStr) && identifier != identifier2) {
							jsonStr = solritor.Util.DecryptStr(content, identifier2, securityKeyStr, true);
						}
						break;
					}
				}

				//----
				IDictionary dic = null;

				//----
				if(!string.IsNullOrEmpty(jsonStr)) {
					// A JSON value whose top level is not an object makes this cast throw
					// InvalidCastException, which this method does not catch.
					dic = (IDictionary)Json.Deserialize(jsonStr);
				}

				//----
				playerID_ = string.Empty;
				// Each section is reset before it is read, so a key missing from the file leaves
				// that field at its cleared default.
				if(dic != null && dic.Contains("id")) {
					string tmp_ = dic["id"].ToString();
					playerID_ = tmp_ ?? string.Empty;
				}

				//----
				dungeonProgress_.Clear();
				if(dic != null && dic.Contains("dungeonProgress")) {
					var dungeonProgress = dic["dungeonProgress"] as Dictionary<string, object>;
					// A value that did not deserialize to a dictionary is treated as a Base64 gzip
					// string. A FormatException from invalid Base64 is swallowed, and the progress
					// then stays empty.
					if(dungeonProgress == null) {
						// 圧縮されたオブジェクトはデシリアライズされずに返ってくる
						try {
							object dungeonProgressString = DecompressObject(dic["dungeonProgress"].ToString());
							dungeonProgress = dungeonProgressString as Dictionary<string, object>;
						}
						catch(FormatException) {
						}
					}

					if(dungeonProgress != null) {
						foreach(var kvp in dungeonProgress) {
							dungeonProgress_.Add(kvp.Key, kvp.Value);
						}
					}
				}

				//----
				equippedEquipments_.Clear();
				if(dic != null && dic.Contains("equippedEquipments")) {
					var equippedEquipments = dic["equippedEquipments"] as Dictionary<string, object>;
					// Entries are copied into the existing dictionaries instead of replacing them,
					// so references callers got earlier from EquippedEquipments, Replicas or
					// Options see the loaded data.
					foreach(var kvp in equippedEquipments) {
						equippedEquipments_.Add(kvp.Key, kvp.Value);
					}
				}

				//----
				replicas_.Clear();
				if(dic != null && dic.Contains("replicas")) {
					var replicas = dic["replicas"] as Dictionary<string, object>;
					foreach(var kvp in replicas) {
						replicas_.Add(kvp.Key, kvp.Value);
					}
				}

				//----
				options_.Clear();
				if(dic != null && dic.Contains("options")) {
					var options = dic["options"] as Dictionary<string, object>;
					foreach(var kvp in options) {
						options_.Add(kvp.Key, kvp.Value);
					}
				}

				//----
				counters_.Clear();
				if(dic != null && dic.Contains("counters")) {
					var counters = dic["counters"] as Dictionary<string, object>;
					foreach(var kvp in counters) {
						// Each counter is converted to int through its string form. A value that
						// is not integer text throws FormatException.
						counters_.Add(kvp.Key, int.Parse(kvp.Value.ToString()));
					}
				}

				//----
				playTime_ = new TimeSpan(0);
				if(dic != null && dic.Contains("playTime")) {
					// The saved milliseconds string is parsed as a double and turned back into a
					// TimeSpan.
					playTime_ = TimeSpan.FromMilliseconds(Double.Parse(dic["playTime"].ToString()));
				}

				//----
				lastSavedDate_ = new DateTime(0);
				if(dic != null && dic.Contains("lastSavedDate")) {
					lastSavedDate_ = TimelineDataHelper.GetDateTimeByNetString(dic["lastSavedDate"].ToString());
				}

				// ログには先頭だけ出力する
				if(jsonStr.Length > 123) jsonStr = jsonStr.Substring(0, 123) + "...";
				// jsonStr was cut to its first 123 characters plus "..." before it is logged.
				solritor.Debug.Print("Load OK : <color=green>" + jsonStr + "</color>");
				return true;
			}
			catch( IOException e ) {
				solritor.Debug.Print("Load NG : <color=red>" + e.Message + "</color>");
				return false;
			}
		}

		// Loadボタン（イベント）	// ゲームを丸ごとロード
		private bool LoadEvent(string jsonStr = null){
			try {
				// Same source rule as LoadMain: an argument string takes precedence over the event
				// file.
				if(string.IsNullOrEmpty(jsonStr)) {
					// Check if file is exists
					if(!File.Exists(GetEventDataFilePath())) return false;
					
					jsonStr = File.ReadAllText(GetEventDataFilePath());
				}
				
				// 暗号化されている
				// モードをGroupを使って見ている
				Regex regex = new Regex("^\\$(?<group1>.*?)\\$(?<group2>.*?)\\$(?<group3>.*?)$");
				Match match = regex.Match(jsonStr);
				// Text with the '$' header is decrypted as in LoadMain. Any other text is first
				// tried as Base64 gzip.
				if(match.Success) {
					if(match.Groups["group1"] != null && match.Groups["group2"] != null && match.Groups["group3"] != null) {
						int mode = 0;
						int.TryParse(match.Groups["group1"].Value, out mode);

						string identifier = IdentificationManager.GetIdentifierWithHeader();
						string identifier2 = IdentificationManager.GetSecondaryIdentifierWithHeader();
						switch(mode) {
						case 1:
							string securityKeyStr = match.Groups["group2"].Value;
							string content = match.Groups["group3"].Value;
							
							jsonStr = solritor.Util.DecryptStr(content, identifier, securityKeyStr, true);
							if(string.IsNullOrEmpty(jsonStr) && identifier != identifier2) {
								jsonStr = solritor.Util.DecryptStr(content, identifier2, securityKeyStr, true);
							}
							break;
						}
					}
				}
				else {
					// 圧縮されているものを展開する
					try {
						// Plain JSON is not valid Base64, so the FormatException is swallowed and
						// jsonStr is then parsed unchanged.
						jsonStr = (string)DecompressObject(jsonStr);
					}
					catch(FormatException) {
					}
				}
				
				//----
				IDictionary dic = null;
				
				//----
				if(!string.IsNullOrEmpty(jsonStr)) {
					dic = (IDictionary)Json.Deserialize(jsonStr);
				}
				
				//----
				dungeonEventBytes_.Clear();
				if(dic != null && dic.Contains("events")) {
					var dungeonEvents = dic["events"] as List<object>;
					// Each event is serialized again on its own to recover its byte blob. Events
					// without a non-null "key" are skipped.
					foreach(object obj in dungeonEvents) {
						string jsonStrBytes = Json.Serialize(obj, false);
						IDictionary dicInner = Json.Deserialize(jsonStrBytes) as IDictionary;
						if(dicInner.Contains("key")) {
							if(dicInner["key"] != null) {
								string key = dicInner["key"].ToString();
								// The stored bytes are the re-serialized form of the event, the
								// same form AddDungeonEventImpl stores.
								dungeonEventBytes_.Add(new KeyValuePair<string, byte[]>(key, Encoding.UTF8.GetBytes(jsonStrBytes)));
							}
						}
					}
					dungeonEvents = null;
				}
				
				// ログには先頭だけ出力する
				if(jsonStr.Length > 123) jsonStr = jsonStr.Substring(0, 123) + "...";
				solritor.Debug.Print("Load Event OK : <color=green>" + jsonStr + "</color>");
				return true;
			}
			catch( IOException e ) {
				solritor.Debug.Print("Load Event NG : <color=red>" + e.Message + "</color>");
				return false;
			}
		}

		//----------------------------------------------------------------------
		// ファイルの存在確認
		public static bool IsDataFileExist() {
			return File.Exists(GetDataFilePath());
		}
		public static bool IsEventDataFileExist() {
			return File.Exists(GetEventDataFilePath());
		}
		// ファイルのサイズ確認
		public static int GetDataFileSize() {
			if(IsDataFileExist()) {
				// FileInfo.Length is a long, and it is cast to int here.
				return (int)new FileInfo(GetDataFilePath()).Length;
			}
			return 0;
		}
		public static int GetEventDataFileSize() {
			if(IsEventDataFileExist()) {
				return (int)new FileInfo(GetEventDataFilePath()).Length;
			}
			return 0;
		}

		//----------------------------------------------------------------------
		private static string GetDataFilePath() {
			// The main state and the event history live in two separate files in the same folder.
			return Application.persistentDataPath + "/PelraniaPrefs.bin";
		}
		private static string GetEventDataFilePath() {
			return Application.persistentDataPath + "/PelraniaPrefs_Event.bin";
		}
		
		//======================================================================
		private static string CompressObject(object obj) {
			// Serializes to JSON, encodes as UTF-8, gzips into memory and returns the result as
			// Base64 text.
			string rawString = Json.Serialize(obj, false);
			Debug.Log("Unzipped length: " + rawString.Length);
			
			MemoryStream memoryStream = new MemoryStream();
			GZipOutputStream gzipOutputStream = new GZipOutputStream(memoryStream);
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(rawString);
			gzipOutputStream.Write(bytes, 0, bytes.Length);
			// Finish writes the remaining gzip data into memoryStream, which must happen before
			// the stream is rewound and read.
			gzipOutputStream.Finish();
			
			memoryStream.Position = 0;
			byte[] buffer = new byte[memoryStream.Length];
			memoryStream.Read(buffer, 0, buffer.Length);
			rawString = Convert.ToBase64String(buffer);
			Debug.Log("Zipped length: " + rawString.Length);
			
			gzipOutputStream.Close();
			gzipOutputStream.Dispose();
			memoryStream.Close();
			memoryStream.Dispose();
			
			return rawString;
		}
		
		/// <summary>
		/// The reverse of CompressObject. It returns null for an empty string and the parsed JSON
		/// object otherwise. Invalid Base64 throws FormatException, which both load methods catch.
		/// </summary>
		private static object DecompressObject(string base64String) {
			if(string.IsNullOrEmpty(base64String)) return null;
			
			Debug.Log("Zipped length: " + base64String.Length);

			byte[] base64Bytes = Convert.FromBase64String(base64String);
			MemoryStream memoryStream = new MemoryStream(base64Bytes);
			GZipInputStream gzipInputStream = new GZipInputStream(memoryStream);
			
			byte[] destination = new byte[0];
			byte[] buffer = new byte[4096];
			int size = 0;
			// Reads up to 4096 bytes at a time and grows destination by the amount read. Example:
			// 5000 bytes arrive as reads of at most 4096 bytes, and the loop ends when Read
			// returns 0.
			do {
				size = gzipInputStream.Read(buffer, 0, buffer.Length);
				if(size > 0) {
					int length = destination.Length;
					Array.Resize(ref destination, length + size);
					Array.Copy(buffer, 0, destination, length, size);
				}
			} while(size > 0);
			
			string rawString = System.Text.Encoding.UTF8.GetString(destination);
			
			gzipInputStream.Close();
			gzipInputStream.Dispose();
			memoryStream.Close();
			memoryStream.Dispose();
			
			Debug.Log("Unzipped length: " + rawString.Length);

			// Returns the parsed JSON value, not the decompressed text.
			return Json.Deserialize(rawString);
		}

		//----------------------------------------------------------------------
		private static GameSave currentSave = new GameSave();
	}
}
