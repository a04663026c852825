// Stand-in for the Unity player loop: the host program (stubs/Player) drives the engine through this class.
//
//   EngineHost.Init(resourcesPath, persistentDataPath, screenW, screenH)   before creating the scene's objects (again = a fresh start)
//   loop: feed input (PointerDown/Move/Up, Scroll, Type, Key) for the next frame, then RunFrame(); stop when QuitRequested
//   EngineHost.Shutdown()   OnApplicationQuit to every behaviour, then every object is destroyed
//   EngineHost.Focus(bool) OnApplicationFocus to every behaviour
//   EngineHost.Language    Application.systemLanguage (Japanese by default)
//
// AddComponent on an active object calls Awake and OnEnable at once. To set a behaviour's serialized fields before its
// Awake (as a scene does), add it to an inactive object, set the fields, then SetActive(true).
//
// Screen points are Unity's: pixels, origin at the bottom-left, y up. A tap is PointerDown(x, y) before frame n and
// PointerUp(x, y) before frame n+1. The pointer is the mouse's button 0 and also touch 0.
// RunFrame: Start (behaviours not yet started) -> 2D trigger messages -> Update -> coroutines -> LateUpdate -> WaitForEndOfFrame coroutines ->
// objects destroyed during the frame go -> per-frame input is cleared -> Time advances 1/60 s (scaled by timeScale).
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static void Init(string resourcesPath, string persistentDataPath, int screenW = 640, int screenH = 1136)
		{
			Resources.root_ = resourcesPath;
			Application.persistentDataPath_ = persistentDataPath;
			System.IO.Directory.CreateDirectory(persistentDataPath);
			Screen.width = screenW;
			Screen.height = screenH;
			// A new start: the objects and state of an earlier run in this process are dropped.
			GameObject.scene_.Clear();
			MonoBehaviour.all_.Clear();
			Coroutine.running_.Clear();
			Object.pendingDestroy_.Clear();
			BoxCollider2D.all_.Clear();
			BoxCollider2D.touching_.Clear();
			Time.frameCount = 0;
			Random.seed = System.Guid.NewGuid().GetHashCode();	// seeded afresh at each start, as the engine does
			Time.time = 0f;
			Application.quit_ = false;
			PlayerPrefs.prefs_ = null;
			Input.held_ = false;
			Input.EndFrame();
		}

		public static SystemLanguage Language { set { Application.language_ = value; } }
		public static bool QuitRequested { get { return Application.quit_; } }

		public static void PointerDown(float x, float y)
		{
			Input.mouse_ = new Vector3(x, y, 0f);
			Input.lastTouch_ = new Vector2(x, y);
			Input.held_ = Input.down_ = true;
		}

		public static void PointerMove(float x, float y) { Input.mouse_ = new Vector3(x, y, 0f); }

		public static void PointerUp(float x, float y)
		{
			Input.mouse_ = new Vector3(x, y, 0f);
			Input.held_ = false;
			Input.up_ = true;
		}

		public static void Scroll(float delta) { Input.scroll_ += delta; }

		// Text for Input.inputString ('\b' erases, '\n' ends a line).
		public static void Type(string text) { Input.typed_ += text; }

		// Key down for one frame; Backspace also puts its '\b' in Input.inputString, as Unity does.
		public static void Key(KeyCode key)
		{
			Input.keysDown_.Add(key);
			if (key == KeyCode.Backspace) Input.typed_ += "\b";
		}

		public static void RunFrame()
		{
			Time.frameCount++;
			MonoBehaviour[] list = MonoBehaviour.all_.ToArray();
			foreach (MonoBehaviour mb in list) {
				if (mb.Live && !mb.started_) {
					mb.started_ = true;
					System.Collections.IEnumerator r = MonoBehaviour.Send(mb, "Start") as System.Collections.IEnumerator;
					if (r != null) mb.StartCoroutine(r);
				}
			}
			BoxCollider2D.Step();
			foreach (MonoBehaviour mb in list) {
				if (mb.Live && mb.started_) MonoBehaviour.Send(mb, "Update");
			}
			Coroutine.StepAll(false);
			foreach (MonoBehaviour mb in list) {
				if (mb.Live && mb.started_) MonoBehaviour.Send(mb, "LateUpdate");
			}
			Coroutine.StepAll(true);
			Object.FlushDestroyed();
			MonoBehaviour.all_.RemoveAll(mb => mb.destroyed_);
			Input.EndFrame();
			Time.time += Time.deltaTime;
		}

		public static void Focus(bool focus) { SendAll("OnApplicationFocus", focus); }

		public static void Shutdown()
		{
			SendAll("OnApplicationQuit", null);
			foreach (GameObject go in GameObject.scene_.Where(g => g.transform.parent == null).ToArray()) Object.DestroyImmediate(go);
		}

		static void SendAll(string message, object arg)
		{
			foreach (MonoBehaviour mb in MonoBehaviour.all_.ToArray()) {
				if (mb.Live) MonoBehaviour.Send(mb, message, arg);
			}
		}
	}
}
