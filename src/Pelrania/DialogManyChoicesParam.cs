/*
 * Carries the input for a many-choice dialog: a list of ChoiceInfo entries, each with display
 * text, button look, output suppression and fit-to-widest-tab settings.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// 呼び出しパラメータ (多岐選択型)
	/// </summary>
	public class DialogManyChoicesParam
	{
		/// <summary>
		/// 選択情報
		/// </summary>
		public class ChoiceInfo
		{
			public string text = null;											// 表示テキスト
			public GameConst.CommonButtonType buttonType;						// ボタン見た目
			public bool isOperateInvalid = false;	  							// 選択出力を行わない
			public bool isFitToMax = false;										// 最大タブに合わせる
			public Message.AlignH fitTextAlignH;								// タブに合わせる際のH方向の配置情報

			// コンストラクタ (デフォルトおよび指定値)
			public ChoiceInfo()
			{
			}
			/// <summary>
			/// The empty constructor leaves buttonType and fitTextAlignH at their enum defaults,
			/// while this one applies an affirmative button and centered alignment.
			/// </summary>
			public ChoiceInfo(string _text)
			{
				// ダイアログ標準設定を適用
				text = _text;
				buttonType = GameConst.CommonButtonType.Affirmative;
				isOperateInvalid = false;
				isFitToMax = false;
				fitTextAlignH = Message.AlignH.Center;
			}
		}
		/// <summary>
		/// Stays null until the caller assigns a list.
		/// </summary>
		public List<ChoiceInfo> choiceInfoes = null;						// 選択肢テキスト
	}
}
