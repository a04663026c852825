using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// デバッグ表示用の計測値 (値を保持するのみ)
	/// </summary>
	public class DebugFpsCounter
	{
		static private DebugFpsCounter instance_;

		private float   cpuTime_;
		private Vector2 resolution_;
		private float   dpi_;
		private int     usedMemorySize_;

		static public DebugFpsCounter GetInstance()
		{
			if (instance_ == null) { instance_ = new DebugFpsCounter(); }
			return instance_;
		}

		public void SetCpuTime(float cpuTime)           { cpuTime_ = cpuTime; }
		public void SetResolution(Vector2 resolution)   { resolution_ = resolution; }
		public void SetDpi(float dpi)                   { dpi_ = dpi; }
		public void SetUsedMemorySize(int size)         { usedMemorySize_ = size; }

		public void ManualUpdate() {}
	}
}
