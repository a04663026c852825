// Stand-in for UnityEngine.UI InputField and Text: the field takes typed text (Input.inputString) while focused and shows it on its Text.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = "";
	}

	public class InputField : MonoBehaviour
	{
		public class SubmitEvent : UnityEvent<string> { }

		string text_ = "", original_ = "";
		bool focused_;
		public Text textComponent;
		public SubmitEvent onEndEdit = new SubmitEvent();
		public bool wasCanceled { get; private set; }

		public string text
		{
			get { return text_; }
			set { text_ = value ?? ""; if (Shown) Shown.text = text_; }
		}

		// A prefab file cannot hold the reference, so an unset textComponent is the Text on a child (as the prefab wires it).
		Text Shown
		{
			get
			{
				if (!textComponent) {
					foreach (Transform c in transform) { textComponent = c.GetComponent<Text>(); if (textComponent) break; }
				}
				return textComponent;
			}
		}

		public void ActivateInputField() { focused_ = true; wasCanceled = false; original_ = text_; }
		// The caret is not modelled: nothing is drawn.
		public void MoveTextEnd(bool shift) { }

		// While focused, typed text goes in ('\b' erases); Enter ends the edit, Escape cancels it and restores the text.
		void Update()
		{
			if (!focused_) return;
			if (Input.GetKeyDown(KeyCode.Escape)) { End(true); return; }
			foreach (char ch in Input.inputString) {
				if (ch == '\n' || ch == '\r') { End(false); return; }
				text = ch == '\b' ? text_.Substring(0, System.Math.Max(0, text_.Length - 1)) : text_ + ch;
			}
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) End(false);
		}

		void End(bool canceled)
		{
			focused_ = false;
			wasCanceled = canceled;
			if (canceled) text = original_;
			onEndEdit.Invoke(text_);
		}
	}
}
