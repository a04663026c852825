// Stand-in for UnityEngine.Input and its types: the mouse, one touch, keys and typed text as EngineHost feeds them for the current frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum IMECompositionMode { Auto, On, Off }
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271 }
	public enum TouchScreenKeyboardType { Default = 0, NumberPad = 4 }

	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		internal static bool held_, down_, up_;
		internal static Vector3 mouse_;
		internal static Vector2 lastTouch_;
		internal static float scroll_;
		internal static string typed_ = string.Empty;
		internal static readonly List<KeyCode> keysDown_ = new List<KeyCode>();

		public static Vector3 mousePosition { get { return mouse_; } }
		public static bool GetMouseButton(int button) { return button == 0 && held_; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down_; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up_; }
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scroll_ : 0f; }
		public static bool GetKeyDown(KeyCode key) { return keysDown_.Contains(key); }
		public static string inputString { get { return typed_; } }
		public static string compositionString { get { return string.Empty; } }
		public static Vector2 compositionCursorPos { get; set; }
		public static IMECompositionMode imeCompositionMode { get; set; }

		// The pointer is also one touch: Began on the press frame, Ended on the release frame.
		public static int touchCount { get { return held_ || up_ ? 1 : 0; } }
		public static Touch[] touches
		{
			get
			{
				if (touchCount == 0) return new Touch[0];
				Vector2 p = new Vector2(mouse_.x, mouse_.y);
				Touch t = new Touch();
				t.position = p;
				t.deltaPosition = p - lastTouch_;
				t.phase = down_ ? TouchPhase.Began : up_ ? TouchPhase.Ended : t.deltaPosition == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
				return new Touch[] { t };
			}
		}

		internal static void EndFrame()
		{
			down_ = up_ = false;
			scroll_ = 0f;
			typed_ = string.Empty;
			keysDown_.Clear();
			lastTouch_ = new Vector2(mouse_.x, mouse_.y);
		}
	}

	// On a desktop player the game takes its own text input (UIInput); this keeps what it is given.
	public class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool done { get; internal set; }
		public bool wasCanceled { get; internal set; }
		public bool active { get; set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text;
			k.active = true;
			return k;
		}
	}
}
