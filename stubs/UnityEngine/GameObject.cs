// Stand-in for UnityEngine.GameObject, Component and Behaviour: the scene's objects, their components and active state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> scene_ = new List<GameObject>();	// scene objects in creation order
		internal readonly List<Component> comps_ = new List<Component>();
		readonly Transform transform_;
		internal bool active_ = true;
		internal bool asset_;	// a loaded prefab: outside the scene until instantiated

		/// <summary>
		/// This stub accepts any string; Unity throws for a tag that is not defined.
		/// </summary>
		public string tag { get; set; }
		/// <summary>
		/// This stub takes any value; Unity accepts only 0 to 31 and logs an error otherwise.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			tag = "Untagged";
			asset_ = asset;
			transform_ = new Transform();
			Attach(transform_);
			if (!asset) scene_.Add(this);
		}

		public Transform transform { get { return transform_; } }
		public bool activeSelf { get { return active_; } }
		public bool activeInHierarchy { get { return !asset_ && active_ && (transform_.parent == null || transform_.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (active_ == value) return;
			bool was = activeInHierarchy;
			active_ = value;
			ActiveChanged(was);
		}

		// Wakes or disables the behaviours below this object when its active state in the hierarchy changed.
		internal void ActiveChanged(bool was)
		{
			bool now = activeInHierarchy;
			if (was != now) Propagate(now);
		}

		void Propagate(bool on)
		{
			foreach (Component c in comps_.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed_ && (!on || activeInHierarchy)) mb.Activate(on);
			}
			foreach (Transform t in transform_.children_.ToArray()) {
				if (t.gameObject.active_) t.gameObject.Propagate(on);
			}
		}

		void Attach(Component c)
		{
			c.go_ = this;
			comps_.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				Assets.FillEmpty(mb);
				if (!asset_) {
					MonoBehaviour.all_.Add(mb);
					if (activeInHierarchy) mb.Activate(true);
				}
			}
			return c;
		}

		internal void RemoveComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				if (activeInHierarchy) mb.Activate(false);
				if (mb.awoken_) MonoBehaviour.Send(mb, "OnDestroy");
			}
			comps_.Remove(c);
			c.destroyed_ = true;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in comps_) {
				if (c is T && !c.destroyed_) return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in comps_) {
				if (type.IsInstanceOfType(c) && !c.destroyed_) return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in comps_) {
				if (c.GetType().Name == type && !c.destroyed_) return c;
			}
			return null;
		}

		// Calls the named method on every behaviour of an active object (private methods too, as Unity does).
		public void SendMessage(string methodName, object value = null)
		{
			if (!activeInHierarchy) return;
			bool found = false;
			foreach (Component c in comps_.ToArray()) {
				if (c is MonoBehaviour && MonoBehaviour.Find(c.GetType(), methodName) != null) {
					found = true;
					MonoBehaviour.Send(c, methodName, value);
				}
			}
			if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Only active objects are found; "/a/b" is a path from a root object.
		public static GameObject Find(string name)
		{
			int slash = name.IndexOf('/');
			if (slash < 0) {
				foreach (GameObject go in scene_) {
					if (go.name == name && go.activeInHierarchy) return go;
				}
				return null;
			}
			string path = name.TrimStart('/');
			slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in scene_) {
				if (go.name != first || !go.activeInHierarchy || (name[0] == '/' && go.transform_.parent != null)) continue;
				if (slash < 0) return go;
				Transform t = go.transform_.Find(path.Substring(slash + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in scene_) {
				if (go.tag == tag && go.activeInHierarchy) return go;
			}
			return null;
		}

		// Removes this object and its children now: OnDisable, then OnDestroy for each behaviour that woke.
		internal void DestroyNow()
		{
			if (activeInHierarchy) Propagate(false);
			DestroyTree();
			if (transform_.parent != null) transform_.parent.children_.Remove(transform_);
		}

		void DestroyTree()
		{
			foreach (Component c in comps_.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null) {
					Coroutine.StopAll(mb);
					if (mb.awoken_ && !mb.destroyed_) MonoBehaviour.Send(mb, "OnDestroy");
				}
				c.destroyed_ = true;
			}
			foreach (Transform t in transform_.children_.ToArray()) t.gameObject.DestroyTree();
			scene_.Remove(this);
			destroyed_ = true;
		}

		// Copies this object and its children (outside the scene); map collects original -> copy.
		internal GameObject CloneTree(Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(name, true);
			map[this] = go;
			map[transform_] = go.transform_;
			go.active_ = active_;
			go.tag = tag;
			go.layer = layer;
			go.transform_.CopyLocal(transform_, parent);
			foreach (Component c in comps_) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				go.Attach(n);
				Behaviour b = c as Behaviour;
				if (b != null) ((Behaviour)n).enabled_ = b.enabled_;
				map[c] = n;
			}
			foreach (Transform t in transform_.children_) t.gameObject.CloneTree(go.transform_, map);
			return go;
		}

		// Puts a cloned tree into the scene and wakes its behaviours.
		internal void EnterScene()
		{
			Register();
			if (activeInHierarchy) Propagate(true);
		}

		void Register()
		{
			asset_ = false;
			scene_.Add(this);
			foreach (Component c in comps_) {
				if (c is MonoBehaviour) MonoBehaviour.all_.Add((MonoBehaviour)c);
			}
			foreach (Transform t in transform_.children_) t.gameObject.Register();
		}
	}

	public class Component : Object
	{
		internal GameObject go_;

		public GameObject gameObject { get { return go_; } }
		public Transform transform { get { return go_ != null ? go_.transform : null; } }
		public string tag { get { return go_.tag; } set { go_.tag = value; } }
		public bool CompareTag(string tag) { return go_.tag == tag; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T GetComponent<T>() { return go_.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go_.GetComponent(type); }
		public Component GetComponent(string type) { return go_.GetComponent(type); }
		public void SendMessage(string methodName, object value = null) { go_.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		internal bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && mb.awoken_ && !destroyed_ && go_.activeInHierarchy) MonoBehaviour.Send(mb, value ? "OnEnable" : "OnDisable");
			}
		}
	}
}
