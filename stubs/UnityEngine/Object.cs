// Stand-in for UnityEngine.Object and ScriptableObject: a destroyed object compares equal to null; Destroy takes effect at the end of the frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string name_ = string.Empty;
		internal bool destroyed_;
		internal static readonly List<Object> pendingDestroy_ = new List<Object>();

		public string name
		{
			get { Component c = this as Component; return c != null && c.go_ != null ? c.go_.name : name_; }
			set { Component c = this as Component; if (c != null && c.go_ != null) c.go_.name = value; else name_ = value; }
		}

		static bool IsNull(Object o) { return (object)o == null || o.destroyed_; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o)
		{
			if (o != null && !(o is Object)) return false;
			return this == (Object)o;
		}
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Marked now, removed at the end of the frame (EngineHost.RunFrame).
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj) && !pendingDestroy_.Contains(obj)) pendingDestroy_.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			// A Transform passed here is neither removed nor marked destroyed, so it still
			// compares unequal to null; Unity refuses to destroy a Transform and logs an error
			// instead.
			if (go != null) go.DestroyNow();
			else if (c != null && !(c is Transform)) c.go_.RemoveComponent(c);
			else if (c == null) obj.destroyed_ = true;
		}

		internal static void FlushDestroyed()
		{
			while (pendingDestroy_.Count > 0) {
				Object o = pendingDestroy_[0];
				pendingDestroy_.RemoveAt(0);
				DestroyImmediate(o);
			}
		}

		// A GameObject is cloned with its children and components (fields copied, references inside the copy remapped),
		// then the clone's behaviours wake up. Other objects are shallow copies.
		public static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (comp != null) go = comp.gameObject;
			if (go == null) {
				// This is a shallow copy, so arrays and lists are shared with the original,
				// whereas Unity's Instantiate copies serialized fields into new arrays and lists.
				Object o = (Object)original.MemberwiseClone();
				o.name = original.name + "(Clone)";
				return o;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject clone = go.CloneTree(null, map);
			foreach (KeyValuePair<object, object> p in map) {
				if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map);
			}
			clone.name = go.name + "(Clone)";
			clone.EnterScene();
			return comp != null ? (Object)map[comp] : clone;
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				// Every instance field is copied, private unserialized ones included, and only
				// direct references are remapped, not those held inside arrays or lists; Unity
				// copies only serialized fields and leaves the rest at their initial values.
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object v = f.GetValue(src);
					object m;
					if (v != null && map.TryGetValue(v, out m)) v = m;
					f.SetValue(dst, v);
				}
			}
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type t)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(t, true);
			MonoBehaviour.Send(o, "Awake");
			MonoBehaviour.Send(o, "OnEnable");
			return o;
		}
	}

	public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
}
