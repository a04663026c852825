/*
 * Holds a single text manager for the whole process. The abstract TextMng class exposes static
 * entry points, and each one forwards to a virtual or abstract member of the object stored in
 * Instance. TextMngImpl2 is the implementation that Create installs. Create must run before any
 * other static call, because every forwarding method dereferences Instance. When it is
 * constructed, the implementation loads the Core message table for the current locale from
 * Resources and turns its JSON into a dictionary from message ID to TextObj, which lookups then
 * read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using solritor;

using Debug = solritor.Debug;

namespace Pelrania
{
	/// <summary>
	/// テキストマネージャのインターフェイスクラス.
	/// </summary>
	public abstract class TextMng
	{
		//! テキストセットＩＤ.
		public enum TextSetID
		{
			None,

			//非オンデマンド.
			Game,
			//非オンデマンド.

			Num,
		}

		//==========================================================================
		//!< インスタンスのスタティックメソッド.
		public static TextMng Instance { get; private set; }


		//==========================================================================
		//!< スタティックメソッド.
		/// <summary>
		/// インスタンスの生成
		/// </summary>
		public static void Create()
		{
			// A second Create while an instance exists logs an error and keeps the existing
			// instance instead of replacing it.
			if (TextMng.Instance != null)
			{
				Debug.Error("シングルトンオブジェクトTextMngImplを多重生成");
				return;
			}

			//インスタンス設定.
			Instance = new TextMngImpl2();
			Debug.Assert(Instance != null);
		}

		/// <summary>
		/// インスタンスの消去
		/// </summary>
		public static void Destroy()
		{
			// Destroy before Create, or a second Destroy, returns without effect; otherwise
			// PreDestroy runs before Instance is cleared, so a later Create builds a fresh
			// instance.
			if (Instance == null)
				return;

			//後始末.
			Instance.PreDestroy();

			//インスタンス消去.
			Instance = null;
		}

		/// <summary>
		/// 消滅時処理
		/// </summary>
		public virtual void PreDestroy()
		{
		}

		/// <summary>
		/// 実装インスタンスの取得
		/// </summary>
		/// <returns>実装インスタンス</returns>
		public static TextMng GetImplement()
		{
			return (Instance);
		}

		//==========================================================================
		//!< 共通メソッド.
		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		private void Term()
		{
		}

		//==========================================================================
		//!< デフォルトのテキストセットを扱う.
		/// <summary>
		/// スタティックな前処理
		/// </summary>
		public static void SetDefaultTextSet(TextMng.TextSetID textSetID)
		{
			// Forwards to the instance; with no instance this throws NullReferenceException, as do
			// the other static wrappers below.
			Instance.SetDefaultTextSetImpl(textSetID);
		}

		/// <summary>
		/// 前処理
		/// </summary>
		public virtual void SetDefaultTextSetImpl(TextMng.TextSetID textSetID)
		{
		}

		/// <summary>
		/// スタティックなデフォルトテキストセット取得
		/// </summary>
		public static TextMng.TextSetID GetDefaultTextSet()
		{
			return (Instance.GetDefaultTextSetImpl());
		}

		/// <summary>
		/// デフォルトテキストセット取得
		/// </summary>
		public virtual TextMng.TextSetID GetDefaultTextSetImpl()
		{
			// The base default set is Game, and TextMngImpl2 does not override this, so the
			// one-argument GetTextObj passes Game.
			return (TextMng.TextSetID.Game);
		}

		/// <summary>
		/// スタティックなデフォルトテキストセットの退避
		/// </summary>
		public static void PushDefaultTextSet(TextMng.TextSetID textSetID)
		{
			Instance.PushDefaultTextSetImpl(textSetID);
		}

		/// <summary>
		/// デフォルトテキストセットの退避
		/// </summary>
		public virtual void PushDefaultTextSetImpl(TextMng.TextSetID textSetID)
		{
		}

		/// <summary>
		/// スタティックなデフォルトテキストセットの復旧
		/// </summary>
		public static void PopDefaultTextSet()
		{
			Instance.PopDefaultTextSetImpl();
		}

		/// <summary>
		/// デフォルトテキストセットの復旧
		/// </summary>
		public virtual void PopDefaultTextSetImpl()
		{
		}

		//==========================================================================
		//!< テキストセットを扱う.
		/// <summary>
		/// スタティックなテキストセットの読み込み
		/// </summary>
		public static void LoadTextSet(TextMng.TextSetID textSetID)
		{
			Instance.LoadTextSetImpl(textSetID);
		}

		/// <summary>
		/// テキストセットの読み込み
		/// </summary>
		public virtual void LoadTextSetImpl(TextMng.TextSetID textSetID)
		{
		}

		/// <summary>
		/// テキストの読み込み
		/// </summary>
		public virtual void LoadTextAsset(TextAsset asset, bool checkLocale = true)
		{
		}

		/// <summary>
		/// スタティックなテキストセットのアンロード
		/// </summary>
		public static void UnloadTextSet(TextMng.TextSetID textSetID)
		{
			Instance.UnloadTextSetImpl(textSetID);
		}

		/// <summary>
		/// テキストセットのアンロード
		/// </summary>
		public virtual void UnloadTextSetImpl(TextMng.TextSetID textSetID)
		{
		}

		/// <summary>
		/// スタティックな全てのテキストセットのアンロード
		/// </summary>
		public static void UnloadTextSetAll()
		{
			Instance.UnloadTextSetAllImpl();
		}

		/// <summary>
		/// 全てのテキストセットのアンロード
		/// </summary>
		public virtual void UnloadTextSetAllImpl()
		{
		}

		/// <summary>
		/// スタティックなテキストセットのロード状態確認
		/// </summary>
		public static bool IsTextSetLoaded(TextMng.TextSetID textSetID)
		{
			return (Instance.IsTextSetLoadedImpl(textSetID));
		}

		/// <summary>
		/// テキストセットのロード状態確認
		/// </summary>
		public virtual bool IsTextSetLoadedImpl(TextMng.TextSetID textSetID)
		{
			// The base answer is false for every set; TextMngImpl2 does not override it, so this
			// reports false even after Init has loaded the Core table.
			return (false);
		}

		/// <summary>
		/// テキストを取得
		/// </summary>
		public static TextObj GetTextObj(string messageID)
		{
			// Resolves the default set first, then takes the two-argument path.
			return GetTextObj(messageID, GetDefaultTextSet());
		}

		/// <summary>
		/// テキストを取得
		/// </summary>
		public static TextObj GetTextObj(string messageID, TextMng.TextSetID textSetID)
		{
			return Instance.GetTextObjImpl(messageID, textSetID);
		}

		/// <summary>
		/// テキストを取得
		/// </summary>
		/// <param name="messageID">メッセージID</param>
		/// <param name="textSetID">テキストセットID</param>
		/// <returns>テキスト</returns>
		public abstract TextObj GetTextObjImpl(string messageID, TextMng.TextSetID textSetID);
	}


	/// <summary>
	/// テキストマネージャｒの実装クラス.
	/// </summary>
	public class TextMngImpl2 : TextMng
	{
		/// <summary>
		/// Maps each message ID to its paged text; LoadTextAsset fills it and GetTextObjImpl reads
		/// it.
		/// </summary>
		private Dictionary<string, TextObj> messages = new Dictionary<string, TextObj>();

		public TextMngImpl2()
		{
			// Loading happens in the constructor, so the table is already filled when Create
			// assigns Instance.
			Init();
		}
		
		private static readonly string CoreMessageFolder = "message";
		private static readonly string CoreMessageFileName = "Core";

		/// <summary>
		/// Term is empty, so teardown does nothing to the loaded dictionary; Destroy then drops the
		/// whole instance.
		/// </summary>
		public override void PreDestroy()
		{
			Term();
		}


		//==========================================================================
		//!< 共通メソッド.
		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			// Builds the path as folder/locale/file, e.g. a locale of "en" gives
			// "message/en/Core", which Resources.Load resolves without a file extension.
			var ta = Resources.Load<TextAsset>(CoreMessageFolder + "/"+  LocaleManager.GetLocale() + "/" + CoreMessageFileName);
			Debug.Assert(ta != null);
			LoadTextAsset(ta, false);
			
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		private void Term()
		{
		}

		/// <summary>
		/// テキストの読み込み
		/// </summary>
		public override void LoadTextAsset(TextAsset asset, bool checkLocale = false)
		{
			// A null asset adds nothing and leaves any entries already loaded as they are.
			if (asset == null)
				return;
			
			var text = asset.text;
			
			
			// The text must be a JSON object whose values are arrays of strings, e.g.
			// {"greet":["Hello","Bye"]} yields ID "greet" with two pages.
			IDictionary temp = MiniJSON.Json.Deserialize(text) as IDictionary;
			foreach (object key in temp.Keys)
			{
				TextObj textObj = new TextObj();
				
				// Each array element becomes one page, in array order.
				textObj.InitFromList((temp[key] as IList).Cast<string>());
				// Keys are stored by their string form, and every loaded asset adds to this same
				// dictionary.
				messages.Put(key.ToString(), textObj);
			}
		}

		//==========================================================================
		//!< システムメッセージを扱う.
		/// <summary>
		/// テキストを取得
		/// </summary>
		public override TextObj GetTextObjImpl(string messageID, TextMng.TextSetID textSetID)
		{
			// An unknown ID yields a new empty TextObj rather than null, so callers get zero pages
			// and empty display text; the set ID is not consulted, since all messages share one
			// dictionary.
			return messages.ContainsKey(messageID) ? messages[messageID] : new TextObj();
		}
	}
}
