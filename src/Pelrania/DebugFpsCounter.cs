using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// The debug display's measures: the game hands them over; no display of this version shows them.
	/// </summary>
	public class DebugFpsCounter
	{
		static private DebugFpsCounter instance_;

		static public DebugFpsCounter GetInstance()
		{
			if (instance_ == null) { instance_ = new DebugFpsCounter(); }
			return instance_;
		}

		public void SetCpuTime(float cpuTime) {}
		public void SetResolution(Vector2 resolution) {}
		public void SetDpi(float dpi) {}
		public void SetUsedMemorySize(int size) {}

		public void ManualUpdate() {}
	}
}
