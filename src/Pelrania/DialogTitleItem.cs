using UnityEngine;
using Debug = solritor.Debug;
using Font = solritor.Font;

namespace Pelrania
{
	/// <summary>
	/// ダイアログ表示内容アイテム (タイトル)
	/// </summary>
	public class DialogTitleItem : CommonPartsBase
	{
		// 定数
		private const float MSG_OFS_Z = -0.02f;				// 表示物のz軸オフセット
		public const float MSG_RES_SIZE_Y = 48f;			// リソース上のメッセージ高さ (サイズをこれに合わせることをスキンの標準とする)
		private const float MSG_PITCH_Y = 40f;				// メッセージのピッチ (リソースに依存する)

		// 状態管理変数
		private string msgModifiedName_;					// メッセージ生成名
		private UIMessageCtrl msgCtrl_;						// メッセージ表示管理クラスへの参照
		private TextTagParser parser_;						// テキストタグ解釈クラスへの参照
		private Vector3 baseDispPos_;						// 計算用表示位置
		private Vector2 baseDispSize_;						// 計算用表示サイズ
		private Color dispColor_;							// 表示色
		private string titleName_;							// 表示タイトル
		private int lineNum_;								// 表示行数
		private Vector2 msgCanvasSize_;						// メッセージ表示用キャンバスのサイズ (指定値をピッチ値で除したもの)
		private string msgTitleName_;						// メッセージ表示したタイトル
		private int msgLineNum_;							// メッセージ表示した行数

		// 固定値変数 (ここに定義することで各インスタンス内で共通になる)
		private static Color g_msgColor = Color.black;
		private static UIMessageBuildInfo[] g_msgInfoList =
		{
			new UIMessageBuildInfo("MsgDlTI", Vector3.zero, Vector2.one),
		};

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="shareItem"></param>
		public DialogTitleItem(DialogTitleItem shareItem) : base()
		{
			Init(shareItem);
		}

		// 生成カウンタ (各オブジェクト・部品型等を一意化するもの)
		private static int totalIndex_ = 0;

		/// <summary>
		/// 破棄の前に呼ばれる処理
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 毎フレーム処理
		/// </summary>
		public void Update()
		{
			SetupMessageDisp();
		}

		/// <summary>
		/// UI処理の有効設定
		/// </summary>
		/// <param name="isUIEnable"></param>
		public void SetUIEnable(bool isUIEnable)
		{
			if (msgCtrl_ != null) msgCtrl_.SetEnable(isUIEnable);
		}

		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="isDisp"></param>
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示状態の設定
		/// </summary>
		/// <param name="isDisp"></param>
		/// <param name="isImmediately"></param>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if (msgCtrl_ != null) msgCtrl_.SetDisp(isDisp_, isImmediately);
		}

		/// <summary>
		/// 親オブジェクトの設定
		/// </summary>
		/// <param name="parentObj"></param>
		public void SetParentGameObject(GameObject parentObj)
		{
			if (msgCtrl_ != null) msgCtrl_.SetParentGameObject(parentObj);
		}

		/// <summary>
		/// メッセージ親オブジェクトの設定
		/// </summary>
		/// <param name="parentObj"></param>
		public void SetMessageParentGameObject(GameObject parentObj)
		{
			if (msgCtrl_ != null && msgCtrl_.GetMessage() != null) msgCtrl_.GetMessage().SetParentGameObject(parentObj);
		}


		// ==============================================================================
		// 初期化・終了メソッド
		// ------------------------------------------------------------------------------

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init(DialogTitleItem shareItem)
		{
			// Each instance takes the next counter value so its message control name is unique,
			// e.g. the third item created gets "MsgDlTI_2"; the counter is never reset, so names
			// are never reused.
			int modifiedIndex = totalIndex_++;

			// メッセージ管理クラスの生成
			isDisp_ = false;	// 先にやっとかないと下記でのポインタ生成が失敗する
			// The name built here is also the key for the SearchControlByName lookup just below,
			// so both must use the same string.
			msgModifiedName_ = g_msgInfoList[0].name_ + "_" + modifiedIndex;
			UIMessageBuildInfo msgInfo = g_msgInfoList[0].Clone();
			msgInfo.name_ = msgModifiedName_;
			UIMng.GetInstance().AddMessage(msgInfo);
			// The lookup can return null; every later use of msgCtrl_ checks for null, and the
			// item then does nothing visible.
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
			if (msgCtrl_ != null)
			{
				msgCtrl_.SetColor(g_msgColor);
				// Pitch is set explicitly because CalcTitleNameLineNum and the scaling both assume
				// a line pitch of MSG_PITCH_Y.
				msgCtrl_.SetPitch(new Vector2(0f, MSG_PITCH_Y));	// 問題起こしそうなので指定が必要
			}

			// タグ解析の生成
			CreateTagParser();

			// 状態管理変数の取得 (無指定時)
			{
				baseDispPos_ = Vector3.zero;
				baseDispSize_ = Vector2.zero;
				dispColor_ = Color.white;
				titleName_ = string.Empty;
				lineNum_ = 0;
				msgTitleName_ = string.Empty;
				msgCanvasSize_ = Vector2.zero;
				msgLineNum_ = 0;
			}
		}

		/// <summary>
		/// 終了
		/// </summary>
		private void Term()
		{
			DestroyTagParser();
			if (msgCtrl_ != null)
			{
				// Pitch is reset before the control is deleted, the reverse of Init, which set it
				// after creation.
				msgCtrl_.SetPitch(Vector2.zero);
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				// Cleared so later calls see null and skip the deleted control; a second Term does
				// nothing.
				msgCtrl_ = null;
			}
		}

		// ==============================================================================
		// 処理メソッド
		// ------------------------------------------------------------------------------

		/// <summary>
		/// 表示位置の設定
		/// </summary>
		/// <param name="dispPos"></param>
		public void SetDispPos(Vector3 dispPos)
		{
			baseDispPos_ = dispPos;
		}

		/// <summary>
		/// 表示サイズの設定
		/// </summary>
		/// <param name="dispSize"></param>
		public void SetDispSize(Vector2 dispSize)
		{
			baseDispSize_ = dispSize;
		}

		/// <summary>
		/// 表示色の設定
		/// </summary>
		/// <param name="dispColor"></param>
		public void SetDispColor(Color dispColor)
		{
			dispColor_ = dispColor;
		}

		/// <summary>
		/// タイトル名の設定
		/// </summary>
		/// <param name="titleName"></param>
		public void SetTitleName(string titleName)
		{
			titleName_ = titleName;
		}

		/// <summary>
		/// 表示行数の設定 (1行以上なら自動改行状態になる)
		/// </summary>
		/// <param name="lineNum"></param>
		public void SetLineNum(int lineNum)
		{
			lineNum_ = lineNum;
		}

		/// <summary>
		/// アライメントの設定
		/// </summary>
		/// <param name="alignH"></param>
		/// <param name="alignV"></param>
		public void SetAlign(Message.AlignH alignH, Message.AlignV alignV)
		{
			if (msgCtrl_ != null)
			{
				msgCtrl_.SetAlign(alignH, alignV);
			}
		}

		/// <summary>
		/// タイトル名の表示幅を算出する
		/// </summary>
		/// <param name="titleName"></param>
		/// <param name="stdSize"></param>
		/// <returns></returns>
		public Vector2 CalcTitleNameDispSize(string titleName, Vector2 stdSize)
		{
			UIMessageCtrl message = msgCtrl_;
			if (message == null) return Vector2.zero;

			Vector2 dispSize = Vector2.zero;

			// ピッチ・サイズ情報の取得
			Font messageFont = message.GetMessage().GetFont();
			Vector2 nameDispSize = messageFont.GetStringDrawSize(titleName);

			// 表示幅の算出 (文字を数える分を加味して横幅を少し抑える)
			dispSize.x = (nameDispSize.x / 32f) * stdSize.y * (2f / 3f);
			// Height counts lines by pitch; e.g. drawn height 80 with stdSize.y 30 gives 2 * 30 =
			// 60.
			dispSize.y = (nameDispSize.y / MSG_PITCH_Y) * stdSize.y;

			return dispSize;
		}

		/// <summary>
		/// サイズ減衰処理したタイトル名を取得する
		/// </summary>
		/// <param name="orgTitleName"></param>
		/// <param name="stdSize"></param>
		/// <param name="limitLength"></param>
		/// <returns></returns>
		public string GetTitleNameSizeReducedString(string orgTitleName, Vector2 stdSize, float limitLength)
		{
			// 本来の表示サイズを取得
			if (string.IsNullOrEmpty(orgTitleName)) return string.Empty;
			// Only the width of the measured size is passed on to limit the string.
			Vector2 namedDispSize = CalcTitleNameDispSize(orgTitleName, stdSize);

			// 長さに合わせて減衰させる
			return TimelineDataHelper.GetSizeReducedString(orgTitleName, namedDispSize.x, limitLength);
		}

		/// <summary>
		/// タイトル名の行数を算出する
		/// </summary>
		/// <param name="titleName"></param>
		/// <returns></returns>
		public int CalcTitleNameLineNum(string titleName)
		{
			UIMessageCtrl message = msgCtrl_;
			if (message == null) return 0;

			int lineNum;

			// ピッチ・サイズ情報の取得
			Font messageFont = message.GetMessage().GetFont();
			Vector2 nameDispSize = messageFont.GetStringDrawSize(titleName);

			// 表示幅の算出
			lineNum = (int)(nameDispSize.y / MSG_PITCH_Y);
			// An empty title measures 0 high and so gives 0 lines.
			if ((nameDispSize.y - MSG_PITCH_Y * lineNum) > 0f) lineNum++;

			return lineNum;
		}

		/// <summary>
		/// メッセージ表示を行うためのセットアップ
		/// </summary>
		private void SetupMessageDisp()
		{
			// バッファ処理処理
			UIMessageCtrl message = msgCtrl_;
			if (message == null) return;

			// Y軸スケーリングによるサイズ調整 (基準を合わせてからX軸をずらす方が簡単)
			float scale = (baseDispSize_.y / MSG_RES_SIZE_Y);
			// A line count of 0 or less means no split, so the full height goes to one line.
			if (lineNum_ > 0) scale /= lineNum_;

			// 補正情報の適用
			Vector3 msgPos = new Vector3(baseDispPos_.x, baseDispPos_.y, baseDispPos_.z + MSG_OFS_Z);
			Vector3 msgScale = new Vector3(scale, scale, 1f);
			// Only the alpha of dispColor_ is used; the RGB always comes from g_msgColor, so the
			// title fades but keeps its colour.
			Color msgColor = new Color(g_msgColor.r, g_msgColor.g, g_msgColor.b, g_msgColor.a * dispColor_.a);

			// 設定変更
			message.SetEnable(true);
			message.SetDisp(isDisp_);
			message.SetPos(msgPos);
			message.SetScale(msgScale);
			message.SetColor(msgColor);

			// キャンバスサイズの算出 (比率による表示サイズなので倍する)
			Vector2 canvasSize = baseDispSize_ / scale;

			// 表示変更
			if (canvasSize != msgCanvasSize_ || titleName_ != msgTitleName_ || lineNum_ != msgLineNum_)
			{
				message.StartMessage(titleName_);

				// 更新した情報を覚えておく
				msgCanvasSize_ = canvasSize;
				msgTitleName_ = titleName_;
				msgLineNum_ = lineNum_;
			}
		}

		// ==============================================================================
		// パーサー関連
		// ------------------------------------------------------------------------------

		/// <summary>
		/// テキストタグ解釈クラスの生成
		/// </summary>
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			// Checks that the parser was created; it is released again in Term.
			Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// テキストタグ解釈クラスの破棄
		/// </summary>
		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
