using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 呼び出しパラメータ (YesNo型)
	/// </summary>
	public class DialogYesNoParam
	{
		// Yes/Noの表示テキスト
		public string yesText = null;
		/// <summary>
		/// Null by default; the two-argument constructor sets both texts.
		/// </summary>
		public string noText = null;

		// Yes/Noのボタン形状
		public GameConst.CommonButtonType yesButtonType;
		/// <summary>
		/// Only the two-argument constructor sets the buttons to Affirmative and Negative; the
		/// empty constructor leaves the enum defaults.
		/// </summary>
		public GameConst.CommonButtonType noButtonType;

		// Yes/No の選択出力を行わない
		public bool isYesOperateInvalid = false;
		/// <summary>
		/// Setting either flag stops that choice from giving a selection result.
		/// </summary>
		public bool isNoOperateInvalid = false;

		/// <summary>
		/// コンストラクタ (デフォルトおよび指定値)
		/// </summary>
		public DialogYesNoParam()
		{
		}
		/// <summary>
		/// Applies the standard dialog setup, so callers only pass the two texts.
		/// </summary>
		public DialogYesNoParam(string _yesText, string _noText)
		{
			// ダイアログ標準設定を適用
			yesText = _yesText;
			noText = _noText;
			yesButtonType = GameConst.CommonButtonType.Affirmative;
			noButtonType = GameConst.CommonButtonType.Negative;
			isYesOperateInvalid = false;
			isNoOperateInvalid = false;
		}
		/// <summary>
		/// Yes の文字だけを指定 (No は標準の文字)
		/// </summary>
		public DialogYesNoParam(string _yesText) : this(_yesText, null)
		{
		}
	}
}
