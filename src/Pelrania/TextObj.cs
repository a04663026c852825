/*
 * Stores one message as an ordered list of page strings and returns pages by index, giving an
 * empty string for any index outside the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using solritor;

namespace Pelrania
{
	/// <summary>
	/// テキストクラス.
	/// </summary>
	public class TextObj
	{
		//==========================================================================
		private List<string> textList_;

		//==========================================================================
		//!< 共通メソッド.

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public TextObj()
		{
			textList_ = new List<string>();
		}

		public void InitFromList(IEnumerable<string> messages)
		{
			// Appends rather than replaces, so calling this twice concatenates the pages.
			textList_.AddRange(messages);
		}
		
		
		/// <summary>
		/// テキストページ数の取得
		/// </summary>
		/// <returns>テキストページ数</returns>
		public int GetPageNum()
		{
			return (textList_.Count);
		}

		/// <summary>
		/// 表示テキストの取得
		/// </summary>
		/// <param name="pageNo">ページ番号</param>
		/// <returns>表示テキスト</returns>
		public string GetDispText(int pageNo)
		{
			// Out-of-range pages, including negative ones, give string.Empty; e.g. with 2 pages,
			// indices 0 and 1 return text and 2 returns empty.
			return (pageNo >= 0 && pageNo < textList_.Count ? textList_[pageNo] : string.Empty);
		}

		/// <summary>
		/// 表示テキストの取得（ページ0）
		/// </summary>
		public string GetDispText()
		{
			return GetDispText(0);
		}

		/// <summary>
		/// 表示テキストの取得（ページ0。テキスト表は言語ごとに読み込まれるので言語は選ばない）
		/// </summary>
		public string GetDispText(GameConst.LANGUAGE_ID languageID)
		{
			// Ignores languageID and returns page 0.
			return GetDispText(0);
		}
	}
}
