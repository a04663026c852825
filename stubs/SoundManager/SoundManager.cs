// Stand-in for the sound manager plug-in (SoundManager, SoundHandle, SoundFiles): it keeps which sounds play and at what volume; no audio is output.
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public static class SoundFiles
	{
		public enum SE
		{
			CANCEL01, DMG01, KET01, KET02, SP01, count01, fire01, hit01, hit02, ken01, knife01, punch01, win01,
			SD_BGM01, SD_BGM03, SD_BGM04, SD_BGM05, SD_BGM06, SD_BGM07b, SD_BGM08, SD_BGM09, SD_BGM11, SD_BGM12, SD_BGM13,
			SD_CLEAR01, SD_CLEAR02, SD_COLLECT01, SD_CURSE01, SD_E_DEATH01, SD_E_DEATH02, SD_FOOTSTEP01, SD_FOOTSTEP02,
			SD_FOOTSTEP03, SD_FOOTSTEP04, SD_FOOTSTEP05, SD_HEAL01, SD_HEAL02, SD_ICE01, SD_ITEM01, SD_KACHI01, SD_KNOCK01,
			SD_KNOCK03, SD_LVUP01, SD_MAGIC01, SD_MAGIC02, SD_MENTAL01, SD_POISON01, SD_POWERDOWN01, SD_POWERUP01,
			SD_ROCK01, SD_STMNUP01, SD_TBDR01,
		}
	}

	public class SoundHandle
	{
		readonly int startFrame_ = Time.frameCount;
		bool stopped_;

		internal SoundHandle(string name, bool stopped) { this.name = name; stopped_ = stopped; }

		public string name { get; private set; }
		public bool loop { get; private set; }
		public float volume { get; private set; } = 1f;
		// With no clip length here, a one-shot plays for the frame it starts in; a loop plays until stopped.
		public bool isPlaying { get { return !stopped_ && (loop || Time.frameCount == startFrame_); } }

		public SoundHandle Loop(bool isLoop = true) { loop = isLoop; return this; }
		public SoundHandle Volume(float v) { volume = v; return this; }
		public void Stop() { stopped_ = true; }

		public static implicit operator bool(SoundHandle h) { return h != null && h.isPlaying; }
	}

	public static class SoundManager
	{
		const int MaxVolume = 10;
		static readonly List<SoundHandle> handles_ = new List<SoundHandle>();
		static int volume_ = MaxVolume;

		public static bool IsBGMOn { get; private set; } = true;

		static bool IsBGM(string name) { return name.StartsWith("SD_BGM"); }

		// The sounds are not loaded: there is no audio output.
		public static void LoadSoundFiles() { }

		// target (the sound's source object) and delay do not change what is kept. A BGM started while BGM is off stays silent.
		public static SoundHandle Play(string name, GameObject target = null, float delay = 0f)
		{
			handles_.RemoveAll(h => !h.isPlaying);
			var handle = new SoundHandle(name, IsBGM(name) && !IsBGMOn);
			handles_.Add(handle);
			return handle;
		}

		// Solo: an instance of the same sound that is still playing is stopped first.
		public static SoundHandle PlaySolo(string name, GameObject target = null, float delay = 0f)
		{
			Stop(name, 0f);
			return Play(name, target, delay);
		}

		public static SoundHandle GetSoundHandle(string name)
		{
			SoundHandle h = handles_.FindLast(x => x.name == name && x.isPlaying);
			return h ?? new SoundHandle(name, true);
		}

		public static bool IsPlaying(string name) { return handles_.Exists(h => h.name == name && h.isPlaying); }

		// Stops at once: there is no audio to fade.
		public static void Stop(string name, float fadeSec)
		{
			foreach (SoundHandle h in handles_) if (h.name == name) h.Stop();
		}

		public static void StopAll(float fadeSec)
		{
			foreach (SoundHandle h in handles_) h.Stop();
		}

		public static void ToggleBGM()
		{
			IsBGMOn = !IsBGMOn;
			if (!IsBGMOn) foreach (SoundHandle h in handles_) if (IsBGM(h.name)) h.Stop();
		}

		public static int GetVolume() { return volume_; }
		public static void IncreaseVolume() { volume_ = Mathf.Min(volume_ + 1, MaxVolume); }
		public static void DecreaseVolume() { volume_ = Mathf.Max(volume_ - 1, 0); }
	}
}
