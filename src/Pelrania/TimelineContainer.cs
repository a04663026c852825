/*
 * An ordered, enumerable list of TimelineData with add, delete and key lookup. It also keeps an
 * optional count limit, which AddTimeline does not check; IsTimelineMax only reports against it.
 * PreDestroy destroys every entry and nulls the list, so any later call that touches the list
 * throws NullReferenceException.
 */
using System;

using Collections = System.Collections.Generic;
using System.Linq;

/// <summary>
/// タイムライン管理クラス
/// </summary>
namespace Pelrania
{
	/// <summary>
	/// TimelineContainer
	/// </summary>
	public class TimelineContainer
		: System.Collections.IEnumerable
		, Collections.IEnumerable<TimelineData>
	{
		/// <summary>
		/// タイムラインリスト
		/// </summary>
		private Collections.List<TimelineData> timelineList_;

		/// <summary>
		/// 最大タイムライン数
		/// </summary>
		private int maxTimeline_;

		public TimelineContainer()
		{
			Init();
		}

		/// <summary>
		/// The non-generic enumerator forwards to the generic one, so both foreach forms walk the
		/// same list.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// データ破棄処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			this.timelineList_ = new Collections.List<TimelineData>();
			solritor.Debug.Assert(this.timelineList_ != null);
			// -1 means no limit; IsTimelineMax treats any negative value as unlimited.
			this.maxTimeline_ = -1;
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void Term()
		{
			DeleteTimelineAll();
			this.timelineList_ = null;
		}

		/// <summary>
		/// タイムラインを全て破棄
		/// </summary>
		public void DeleteTimelineAll()
		{
			// Entries are destroyed from the front with PreDestroy and then removed; maxTimeline_
			// is left as it was.
			while (this.timelineList_.Count > 0)
			{
				if (this.timelineList_[0] != null)
				{
					this.timelineList_[0].PreDestroy();
					this.timelineList_[0] = null;
				}
				this.timelineList_.RemoveAt(0);
			}
			solritor.Debug.Assert(this.timelineList_.Count <= 0);
		}

		/// <summary>
		/// タイムラインを追加
		/// </summary>
		public void AddTimeline(TimelineData timeline, bool isOverwrite = false)
		{
			if (isOverwrite)
			{
				// With overwrite on, the first entry with an equal Key receives a copy of the
				// values. Objects that already hold that entry see the new data, and the passed
				// object itself is not stored.
				var index = this.timelineList_.FindIndex(tl => { return tl.Key == timeline.Key; });
				if (index >= 0)
				{
					this.timelineList_[index].CopyFrom(timeline);
				}
				else
				{
					// With no match, the passed reference itself is appended, not a copy.
					this.timelineList_.Add(timeline);
				}
			}
			else
			{
				// Without overwrite, several entries may share a Key.
				this.timelineList_.Add(timeline);
			}
		}

		/// <summary>
		/// タイムラインリストを追加
		/// </summary>
		public void AddTimelines(Collections.IList<TimelineData> timelines, bool isOverwrite = false)
		{
			// A null list is ignored. With overwrite on, later items overwrite earlier ones of the
			// same key: two items keyed "a" leave one entry holding the second item's values.
			if (timelines == null)
			{
				return;
			}
			foreach (TimelineData timeline in timelines)
			{
				AddTimeline(timeline, isOverwrite);
			}
		}

		/// <summary>
		/// タイムラインを削除
		/// </summary>
		public void DeleteTimeline(TimelineData timeline)
		{
			// Removes the first reference-equal entry, without calling PreDestroy; nothing happens
			// if it is absent.
			this.timelineList_.Remove(timeline);
		}

		/// <summary>
		/// タイムラインを削除
		/// </summary>
		public void DeleteTimelineAt(int index)
		{
			// An out-of-range index is silently ignored; the removed entry does not get
			// PreDestroy.
			if (index < 0 || index >= this.timelineList_.Count)
			{
				return;
			}
			this.timelineList_.RemoveAt(index);
		}

		/// <summary>
		/// タイムライン数を取得
		/// </summary>
		public int GetTimelineNum()
		{
			return this.timelineList_.Count;
		}

		/// <summary>
		/// 最大タイムライン数を設定
		/// </summary>
		public void SetMaxTimeline(int maxTimeline)
		{
			this.maxTimeline_ = maxTimeline;
		}

		/// <summary>
		/// 最大タイムライン数をリセット (制限なし)
		/// </summary>
		public void ResetMaxTimeline()
		{
			this.maxTimeline_ = -1;
		}

		/// <summary>
		/// 最大タイムライン数を取得
		/// </summary>
		public int GetMaxTimeline()
		{
			return this.maxTimeline_;
		}

		/// <summary>
		/// 最大タイムラインか
		/// </summary>
		public bool IsTimelineMax()
		{
			// With a limit of 3, a count of 3 is max and a count of 2 is not. A limit of 0 is max
			// even when empty, and a limit of -1 is never max.
			return (this.maxTimeline_ >= 0) && !(this.timelineList_.Count < this.maxTimeline_);
		}

		/// <summary>
		/// タイムラインを取得
		/// </summary>
		public TimelineData GetTimeline(int index)
		{
			solritor.Debug.Assert(index >= 0 && index < this.timelineList_.Count);
			// Past the assert, the List indexer still throws ArgumentOutOfRangeException for a bad
			// index.
			return this.timelineList_[index];
		}

		/// <summary>
		/// タイムラインを取得
		/// </summary>
		public Collections.List<TimelineData> GetTimelineList()
		{
			// Returns the live list, so changes made through it change the container.
			return this.timelineList_;
		}

		/// <summary>
		/// TimelineDataを列挙する為のインターフェース取得
		/// </summary>
		public Collections.IEnumerator<TimelineData> GetEnumerator()
		{
			// Adding or removing entries during this enumeration makes the List enumerator throw
			// InvalidOperationException.
			return this.timelineList_.GetEnumerator();
		}

		/// <summary>
		/// keyから検索
		/// </summary>
		public TimelineData SearchTimelineByKey(string key)
		{
			// Returns the first entry whose Key equals key, or null when none matches.
			var index = this.timelineList_.FindIndex(tl => { return tl.Key == key; });
			if (index >= 0)
			{
				return this.timelineList_[index];
			}
			return null;
		}
	}
}
