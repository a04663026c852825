/*
 * Offers one text entry interface over two back ends. On iPhone and Android players it opens the
 * system touch-screen keyboard; otherwise, or if opening returns null, it adds a UIInput component
 * to the game's main object. Each property asks the keyboard first, then the UIInput, and falls
 * back to a fixed value when neither exists. Terminate undoes the fixed-screen setting and
 * destroys the added component.
 */
using UnityEngine;
using System;

namespace Pelrania
{
	public class UIKeyboard
	{
		TouchScreenKeyboard keyboard_;
		UIInput input_;
		bool fixScreen_ = true;

		public UIKeyboard(string text = "", TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool fixScreen = true)
		{
			// エミュレータは非サポート対象.
			if (Application.platform == RuntimePlatform.IPhonePlayer || (Application.platform == RuntimePlatform.Android))
			{
				fixScreen_ = fixScreen;
				if(fixScreen_)
					GameMain.GetInstance().SetFixScreenInfo(true);					// 画面サイズゆらぎ防止.

				keyboard_ = TouchScreenKeyboard.Open(text, type);
			}

			if (keyboard_ == null)
			{
				input_ = GameMain.inst.gameObject.AddComponent<UIInput>();
				input_.text = text;
			}
		}

		public void Terminate()
		{
			if (keyboard_ != null && fixScreen_)
			{
				GameMain.GetInstance().SetFixScreenInfo(false);						// 画面サイズゆらぎ防止.
			}
			if (input_ != null)
			{
				UnityEngine.Object.Destroy(input_);
				input_ = null;
			}
		}

		public string text
		{
			get
			{
				if (keyboard_ != null)
				{
					return keyboard_.text;
				}
				if (input_ != null)
				{
					return input_.text;
				}
				return string.Empty;
			}
			set
			{
				if (keyboard_ != null)
				{
					keyboard_.text = value;
				}
				else if (input_ != null)
				{
					input_.text = value;
				}
			}
		}

		public string ime
		{
			get
			{
				if (input_ != null)
				{
					return input_.ime;
				}
				return string.Empty;
			}
		}

		public bool done
		{
			get
			{
				if (keyboard_ != null)
				{
					return keyboard_.done;
				}
				if (input_ != null)
				{
					return input_.done;
				}
				// With no back end the entry counts as finished, and wasCanceled below reports
				// canceled, so callers stop waiting.
				return true;
			}
		}

		public bool wasCanceled
		{
			get
			{
				if (keyboard_ != null)
				{
					return keyboard_.wasCanceled;
				}
				if (input_ != null)
				{
					return input_.wasCanceled;
				}
				return true;
			}
		}
	}									// end of UIKeyboard
}										// end of Pelrania
