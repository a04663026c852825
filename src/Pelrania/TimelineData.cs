/*
 * TimelineData is one timeline event: player, key, event type, date, snapshot key, a parameter
 * array and nested sub-events of the same type. TimelineParam pairs a parameter type with a stored
 * object. CopyFrom and Clone deep-copy the parameters and sub-events at every depth, and
 * PreDestroy tears them down the same way. The ParamNum and SubEventNum counts, not the array
 * lengths, drive the copy and teardown loops. Each count must therefore not exceed its array's
 * length, and elements within the count must be non-null when copied.
 */
using System;
using Collections = System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// TimelineData
	/// </summary>
	public class TimelineData
	{
		/// <summary>
		/// レベルの最大値
		/// </summary>
		public const int LEVEL_MAX = 3;
		
		/// <summary>
		/// PlayerID列
		/// </summary>
		private string playerID_;

		/// <summary>
		/// キー
		/// </summary>
		private string key_;

		/// <summary>
		/// Event種別
		/// </summary>
		private TimelineEventType? eventType_;

		/// <summary>
		/// 発行日時
		/// </summary>
		private DateTime date_;

		/// <summary>
		/// パラメータ数
		/// </summary>
		private int paramNum_;

		/// <summary>
		/// パラメータリスト
		/// </summary>
		private TimelineParam[] params_;

		/// <summary>
		/// サブイベント数
		/// </summary>
		private int subEventNum_;

		/// <summary>
		/// サブイベントリスト
		/// </summary>
		private TimelineData[] subEvents_;
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TimelineData()
		{
			Init();
		}

		/// <summary>
		/// クローンを作成
		/// </summary>
		public TimelineData Clone()
		{
			// The clone gets its own arrays, parameter objects and sub-events through CopyFrom.
			TimelineData timelineData = new TimelineData();
			solritor.Debug.Assert(timelineData != null);

			timelineData.CopyFrom(this);
			return timelineData;
		}

		/// <summary>
		/// コピー
		/// </summary>
		public void CopyFrom(TimelineData tlData)
		{
			if(tlData.playerID_ != null)
			{
				this.playerID_ = string.Copy(tlData.playerID_);
			}
			else
			{
				this.playerID_ = null;
			}

			this.key_ = tlData.key_;

			// The nullable field is copied directly, so the stored value is kept as it is rather
			// than read back through the EventType getter.
			this.eventType_ = tlData.eventType_;

			this.date_ = tlData.date_;

			this.SnapshotKey = tlData.SnapshotKey;

			this.paramNum_ = tlData.paramNum_;
			if(tlData.params_ != null)
			{
				// The array is sized from the count, not the source length. With a count of 2 and
				// a 3-element source, only the first two are copied.
				this.params_ = new TimelineParam[tlData.paramNum_];
				solritor.Debug.Assert(this.params_ != null);
				for (int i = 0; i < tlData.paramNum_; i++)
				{
					this.params_[i] = new TimelineParam();
					solritor.Debug.Assert(this.params_[i] != null);
					this.params_[i].CopyFrom(tlData.params_[i]);
				}
			}
			else
			{
				this.params_ = null;
			}

			this.subEventNum_ = tlData.subEventNum_;
			if(tlData.subEvents_ != null)
			{
				this.subEvents_ = new TimelineData[tlData.subEventNum_];
				solritor.Debug.Assert(this.subEvents_ != null);
				for (int i = 0; i < tlData.subEventNum_; i++)
				{
					// Each sub-event is copied through CopyFrom on a new instance, so nested
					// levels are copied recursively.
					this.subEvents_[i] = new TimelineData();
					solritor.Debug.Assert(this.subEvents_[i] != null);
					this.subEvents_[i].CopyFrom(tlData.subEvents_[i]);
				}
			}
			else
			{
				this.subEvents_ = null;
			}
		}

		/// <summary>
		/// データ破棄処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// イベントの起こしたプレイヤー
		/// </summary>
		public string PlayerID
		{
			set { playerID_ = value; }
			get { return playerID_; }
		}

		/// <summary>
		/// キー
		/// </summary>
		public string Key
		{
			set { key_ = value; }
			get { return key_; }
		}

		/// <summary>
		/// イベントの種類
		/// </summary>
		public TimelineEventType EventType
		{
			set { eventType_ = value; }
			// When the field is null, the getter returns the enum's zero value.
			get { return eventType_.GetValueOrDefault(); }
		}

		/// <summary>
		/// 日時
		/// </summary>
		public DateTime Date
		{
			set { date_ = value; }
			get { return date_; }
		}

		/// <summary>
		/// Snapshot時のキー
		/// </summary>
		public string SnapshotKey { set; get; }

		/// <summary>
		/// パラメータ数
		/// </summary>
		public int ParamNum
		{
			set { paramNum_ = value; }
			get { return paramNum_; }
		}

		/// <summary>
		/// パラメータリスト
		/// </summary>
		public TimelineParam[] Params
		{
			set { params_ = value; }
			get { return params_; }
		}

		/// <summary>
		/// 指定タイプのパラメータを探す
		/// </summary>
		public TimelineParam SearchParam(Pelrania.TimelineParamType paramType)
		{
			if(params_ != null)
			{
				// The loop is bounded by both the count and the array length. With a count of 5
				// and a length of 3, three slots are checked; null slots are skipped and the first
				// match is returned.
				for(int i = 0; i < paramNum_; i++)
				{
					if(i >= params_.Length)
					{
						break;
					}
					if(params_[i] != null && params_[i].ParamType == paramType)
					{
						return params_[i];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// サブイベント数
		/// </summary>
		public int SubEventNum
		{
			set { subEventNum_ = value; }
			get { return subEventNum_; }
		}

		/// <summary>
		/// サブイベントリスト
		/// </summary>
		public TimelineData[] SubEvents
		{
			set { subEvents_ = value; }
			get { return subEvents_; }
		}

		private void Init()
		{
			this.playerID_ = null;
			this.key_ = null;
			this.eventType_ = TimelineEventType.None;
			// Zero ticks, which equals DateTime.MinValue.
			this.date_ = new DateTime(0);
			this.paramNum_ = 0;
			this.params_ = null;
			this.subEventNum_ = 0;
			this.subEvents_ = null;
		}

		private void Term()
		{
			if (this.params_ != null)
			{
				// Teardown runs from the last counted slot to the first; sub-events below recurse
				// through their own PreDestroy.
				for (int i = this.paramNum_ - 1; i >= 0; i--)
				{
					if (this.params_[i] != null)
					{
						this.params_[i].PreDestroy();
						this.params_[i] = null;
					}
				}
				this.params_ = null;
			}

			if (this.subEvents_ != null)
			{
				for (int i = this.subEventNum_ - 1; i >= 0; i--)
				{
					if (this.subEvents_[i] != null)
					{
						this.subEvents_[i].PreDestroy();
						this.subEvents_[i] = null;
					}
				}
				this.subEvents_ = null;
			}
		}
	}

	/// <summary>
	/// TimelineParam
	/// </summary>
	public class TimelineParam
	{
		/// <summary>
		/// パラメータの種類
		/// </summary>
		private TimelineParamType paramType_;

		/// <summary>
		/// パラメータ
		/// </summary>
		private object value_;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TimelineParam()
		{
			Init();
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TimelineParam(TimelineParamType type, string value)
		{
			// Both typed constructors call Init first, so the default type is set and then
			// overwritten.
			Init();
			this.paramType_ = type;
			this.value_ = value;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TimelineParam(TimelineParamType type, int value)
		{
			Init();
			this.paramType_ = type;
			// The int is boxed into value_; Value then returns its ToString form, so 42 reads back
			// as "42".
			this.value_ = value;
		}

		/// <summary>
		/// コピー
		/// </summary>
		public void CopyFrom(TimelineParam tlParam)
		{
			this.paramType_ = tlParam.paramType_;
			// value_ is copied by reference, so any mutable object stored through ValueObject is
			// shared by both parameters.
			this.value_ = tlParam.value_;
		}

		/// <summary>
		/// データ破棄処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// パラメータの種類
		/// </summary>
		public TimelineParamType ParamType
		{
			set { paramType_ = value; }
			get { return paramType_; }
		}

		/// <summary>
		/// パラメータ
		/// </summary>
		public string Value
		{
			set { value_ = value; }
			get
			{
				// Returns null when nothing is stored; otherwise the stored object's ToString
				// result.
				return value_ != null ? value_.ToString() : null;
			}
		}

		/// <summary>
		/// パラメータ (オブジェクト)
		/// </summary>
		public object ValueObject
		{
			get
			{
				return value_;
			}
			set
			{
				value_ = value;
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			// TownName is the default type for a parameter built without a type.
			this.paramType_ = TimelineParamType.TownName;
			this.value_ = null;
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void Term()
		{
			// Teardown only drops the stored reference.
			value_ = null;
		}
	}
}
