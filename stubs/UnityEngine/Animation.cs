// Stand-in for UnityEngine's animation, audio, GUI and Canvas parts: they keep their state and simulate, play or draw nothing.
namespace UnityEngine
{
	public class Animation : Behaviour
	{
		string playing_;

		// Marks the clip playing (stopping the others, as PlayMode.StopSameLayer does); no clip advances.
		public bool Play(string animation) { playing_ = animation; return true; }
		public bool IsPlaying(string name) { return name != null && playing_ == name; }
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
	}

	public class Canvas : Behaviour
	{
		public Camera worldCamera;
	}

	public static class GUI
	{
		public static Color backgroundColor = Color.white;

		// No GUI is drawn, so no button is ever clicked.
		public static bool Button(Rect position, string text) { return false; }
	}
}
