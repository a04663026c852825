// Stand-in for UnityEngine.MonoBehaviour and coroutines: life-cycle messages are found by reflection (private ones too), coroutines step once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> all_ = new List<MonoBehaviour>();	// creation order
		static readonly Dictionary<string, MethodInfo> methods_ = new Dictionary<string, MethodInfo>();
		internal bool awoken_, started_;

		// Becoming active: Awake once, then OnEnable. Becoming inactive: OnDisable, and the coroutines stop.
		internal void Activate(bool on)
		{
			if (on) {
				if (!awoken_) {
					awoken_ = true;
					Send(this, "Awake");
				}
				if (enabled && !destroyed_ && go_.activeInHierarchy) Send(this, "OnEnable");
			}
			else {
				if (awoken_ && enabled) Send(this, "OnDisable");
				Coroutine.StopAll(this);
			}
		}

		internal bool Live { get { return !destroyed_ && enabled && go_.activeInHierarchy; } }

		internal static MethodInfo Find(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo m;
			if (methods_.TryGetValue(key, out m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) {
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (mi.Name == name && mi.GetParameters().Length <= 1) { m = mi; break; }
				}
			}
			methods_[key] = m;
			return m;
		}

		// Calls a message if the object has it; an exception is logged and the frame goes on, as in Unity.
		internal static object Send(object target, string name, object arg = null)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null) return null;
			try {
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!go_.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			Coroutine.running_.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Find(GetType(), methodName);
			// When no method has the given name this returns null without a message, whereas Unity
			// logs that the coroutine couldn't be started.
			return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null));
		}

		public void StopAllCoroutines() { Coroutine.StopAll(this); }

		public static void print(object message) { Debug.Log(message); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;
		public WaitForSeconds(float seconds) { seconds_ = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// A running coroutine. A yielded IEnumerator runs nested in it; a yielded Coroutine resumes this one when it ends.
	public sealed class Coroutine : YieldInstruction
	{
		internal static readonly List<Coroutine> running_ = new List<Coroutine>();
		readonly MonoBehaviour owner_;
		readonly Stack<IEnumerator> outer_ = new Stack<IEnumerator>();
		IEnumerator cur_;
		object wait_;
		float until_;
		int frame_ = -1;
		internal bool done_;
		Coroutine waiter_;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { owner_ = owner; cur_ = routine; }

		internal void Step()
		{
			frame_ = Time.frameCount;
			while (!done_) {
				bool more;
				try {
					more = cur_.MoveNext();
				}
				catch (Exception e) {
					Debug.LogException(e);
					outer_.Clear();
					more = false;
				}
				if (!more) {
					if (outer_.Count > 0) { cur_ = outer_.Pop(); continue; }
					done_ = true;
					if (waiter_ != null && !waiter_.done_) waiter_.Step();
					return;
				}
				wait_ = cur_.Current;
				if (wait_ is IEnumerator) {
					outer_.Push(cur_);
					cur_ = (IEnumerator)wait_;
					continue;
				}
				Coroutine inner = wait_ as Coroutine;
				if (inner != null) {
					if (inner.done_) continue;
					inner.waiter_ = this;
				}
				if (wait_ is WaitForSeconds) until_ = Time.time + ((WaitForSeconds)wait_).seconds_;
				return;
			}
		}

		bool Ready()
		{
			if (wait_ is WaitForSeconds) return Time.time >= until_ - 1e-4f;
			if (wait_ is WWW) return ((WWW)wait_).isDone;
			if (wait_ is AsyncOperation) return ((AsyncOperation)wait_).isDone;
			return !(wait_ is Coroutine);
		}

		// Once a frame after Update (endOfFrame false), and again after LateUpdate for WaitForEndOfFrame.
		internal static void StepAll(bool endOfFrame)
		{
			foreach (Coroutine c in running_.ToArray()) {
				if (c.done_ || (c.wait_ is WaitForEndOfFrame) != endOfFrame || (!endOfFrame && c.frame_ == Time.frameCount)) continue;
				if (c.Ready()) c.Step();
			}
			running_.RemoveAll(c => c.done_);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running_) {
				if (ReferenceEquals(c.owner_, owner)) c.done_ = true;
			}
		}
	}
}
