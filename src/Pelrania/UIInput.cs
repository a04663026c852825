/*
 * Collects typed text each frame. Update forces IME composition on, records the composition
 * string, appends printable characters from Input.inputString to a buffer and removes the last
 * character on backspace. Enter sets done, and Escape sets both done and canceled; nothing shown
 * clears these flags again, so each entry needs a fresh component.
 */
using System.Text;
using UnityEngine;

namespace Pelrania
{
	//	投げっぱなしMono
	public class UIInput : MonoBehaviour
	{
		private StringBuilder builder_ = new StringBuilder();
		private string ime_ = string.Empty;
		private bool done_;
		private bool wasCanceled_;

		public UIInput()
		{
		}

		void Awake()
		{
			done_ = false;
		}

		void Start()
		{
		}

		void Update()
		{
			Input.imeCompositionMode = UnityEngine.IMECompositionMode.On;
			Input.compositionCursorPos = Vector2.zero;
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				done_ = true;
			}
			else if (Input.GetKeyDown(KeyCode.Escape))
			{
				done_ = true;
				wasCanceled_ = true;
			}

			this.ime_ = Input.compositionString;
			if (!string.IsNullOrEmpty(Input.inputString))
			{
				foreach (char c in Input.inputString)
				{
					if (c == '\b')
					{
						if (this.builder_.Length > 0)
						{
							this.builder_.Remove(builder_.Length-1,1);
						}
					}
					else if (c < ' ' || c == '\uf700' || c == '\uf701' || c == '\uf702' || c == '\uf703')
					{
						continue;
					}
					else
					{
						this.builder_.Append(c);
					}
				}
			}
		}

		public string text
		{
			get
			{
				return this.builder_.ToString();
			}
			set
			{
				this.builder_.Remove(0, builder_.Length);
				foreach (char c in value)
				{
					this.builder_.Append(c);
				}
			}
		}

		public string ime
		{
			get
			{
				return this.ime_;
			}
		}

		public bool done
		{
			get
			{
				return this.done_;
			}
		}

		public bool wasCanceled
		{
			get
			{
				return this.wasCanceled_;
			}
		}
	}
}
