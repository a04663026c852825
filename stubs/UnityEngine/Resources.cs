// Stand-in for UnityEngine.Resources, AssetBundle and TextAsset: assets are plain files under the resources folder or in a bundle file.
// An asset is found by its path without the file's last extension ("title/title_map.uss" is title/title_map.uss.bytes).
// The file's kind and the type asked for decide the asset: .png -> Texture2D (its size) or Sprite, .prefab -> GameObject (JSON:
// name, active, layer, tag, position/rotation(euler)/scale [x,y,z], components [{"type": name, field: value...}], children [...]),
// any other file -> TextAsset; asked as another Object class (master data such as a GameData subclass), a .json/.asset
// file is that object with its serialized fields filled from the keys of the same names (a JSON array gives one per element).
// A bundle "<name>.unity3d" is a plain (ustar) tar archive of such files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] bytes_;
		internal TextAsset(byte[] bytes) { bytes_ = bytes; }
		public byte[] bytes { get { return bytes_; } }
		public string text { get { return Assets.Text(bytes_); } }
		public override string ToString() { return text; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public static class Resources
	{
		internal static string root_ = string.Empty;
		static readonly Dictionary<string, List<Object>> cache_ = new Dictionary<string, List<Object>>();

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string dir = Path.Combine(root_, Path.GetDirectoryName(path));
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal)) {
				if (!Assets.Matches(Path.GetFileName(f), Path.GetFileName(path))) continue;
				List<Object> l = Cached(f, type);
				if (l.Count > 0) return l[0];
			}
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(root_, path);
			List<Object> all = new List<Object>();
			if (Directory.Exists(dir)) {
				foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)) all.AddRange(Cached(f, type));
			}
			else {
				Object o = Load(path, type);
				if (o != null) all.Add(o);
			}
			return all.ToArray();
		}

		// A file gives the same object again until it is unloaded.
		static List<Object> Cached(string file, Type type)
		{
			return Assets.Cached(cache_, file, type, () => File.ReadAllBytes(file));
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (List<Object> l in cache_.Values) l.Remove(assetToUnload);
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, byte[]>> files_;
		readonly Dictionary<string, List<Object>> loaded_ = new Dictionary<string, List<Object>>();
		bool unloaded_;

		AssetBundle(List<KeyValuePair<string, byte[]>> files) { files_ = files; }

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.assetBundle = FromBytes(binary);
			return r;
		}

		// Reads a ustar archive (regular files only); null when the data is not one.
		internal static AssetBundle FromBytes(byte[] b)
		{
			if (b == null || b.Length < 512 || Encoding.ASCII.GetString(b, 257, 5) != "ustar") {
				Debug.LogError("The asset bundle data is not a bundle (a tar archive)");
				return null;
			}
			List<KeyValuePair<string, byte[]>> files = new List<KeyValuePair<string, byte[]>>();
			for (int p = 0; p + 512 <= b.Length && b[p] != 0; ) {
				string name = Encoding.UTF8.GetString(b, p, 100).TrimEnd('\0');
				string prefix = Encoding.UTF8.GetString(b, p + 345, 155).TrimEnd('\0');
				int size = Convert.ToInt32(Encoding.ASCII.GetString(b, p + 124, 12).Trim('\0', ' '), 8);
				char type = (char)b[p + 156];
				if (type == '0' || type == '\0') {
					byte[] data = new byte[size];
					Buffer.BlockCopy(b, p + 512, data, 0, size);
					string full = (prefix.Length > 0 ? prefix + "/" : "") + name;
					files.Add(new KeyValuePair<string, byte[]>(full.StartsWith("./") ? full.Substring(2) : full, data));
				}
				p += 512 + (size + 511) / 512 * 512;
			}
			return new AssetBundle(files);
		}

		public bool Contains(string name) { return files_.Any(f => Assets.Matches(f.Key, name)); }

		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type)
		{
			foreach (KeyValuePair<string, byte[]> f in files_) {
				if (!Assets.Matches(f.Key, name)) continue;
				List<Object> l = Make(f, type);
				if (l.Count > 0) return l[0];
			}
			return null;
		}

		public Object[] LoadAll() { return LoadAll(typeof(Object)); }
		public Object[] LoadAll(Type type) { return files_.SelectMany(f => Make(f, type)).ToArray(); }

		List<Object> Make(KeyValuePair<string, byte[]> f, Type type)
		{
			if (unloaded_) {
				Debug.LogError("The asset bundle has been unloaded: " + f.Key);
				return new List<Object>();
			}
			List<Object> l = Assets.Cached(loaded_, f.Key, type, () => f.Value);
			// a sprite in a sub-folder of the bundle carries that path in its name, as a sliced sheet's sprite names do
			foreach (Object o in l) if (o is Sprite && f.Key.Contains("/")) o.name = Path.ChangeExtension(f.Key, null);
			return l;
		}

		// Unload(true) also destroys the assets loaded from it.
		public void Unload(bool unloadAllLoadedObjects)
		{
			unloaded_ = true;
			if (unloadAllLoadedObjects) {
				foreach (Object o in loaded_.Values.SelectMany(l => l)) DestroyImmediate(o);
			}
			loaded_.Clear();
		}
	}

	internal static class Assets
	{
		static readonly JsonSerializer json_ = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new SerializedFieldResolver() });

		// A file "a/b.c.ext" answers to "a/b.c", "b.c" and its full name (case is ignored).
		internal static bool Matches(string file, string name)
		{
			string noExt = Path.ChangeExtension(file, null);
			return string.Equals(file, name, StringComparison.OrdinalIgnoreCase) || string.Equals(noExt, name, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.GetFileName(noExt), name, StringComparison.OrdinalIgnoreCase);
		}

		internal static string Text(byte[] b)
		{
			int bom = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(b, bom, b.Length - bom);
		}

		// The objects already made from a file that are of the type asked, else new ones.
		internal static List<Object> Cached(Dictionary<string, List<Object>> cache, string file, Type want, Func<byte[]> data)
		{
			List<Object> l;
			if (!cache.TryGetValue(file, out l)) cache[file] = l = new List<Object>();
			l.RemoveAll(o => !o);
			List<Object> found = l.Where(o => want.IsInstanceOfType(o)).ToList();
			if (found.Count > 0) return found;
			found = Make(Path.GetFileName(file), data(), want);
			l.AddRange(found);
			return found;
		}

		internal static List<Object> Make(string fileName, byte[] data, Type want)
		{
			string ext = Path.GetExtension(fileName).ToLowerInvariant();
			List<Object> l = new List<Object>();
			if (ext == ".png") {
				if (want.IsAssignableFrom(typeof(Texture2D)) && data.Length >= 24) l.Add(new Texture2D(BigEndian(data, 16), BigEndian(data, 20)));
				else if (want.IsAssignableFrom(typeof(Sprite))) l.Add(new Sprite());
			}
			else if (ext == ".prefab") {
				if (want.IsAssignableFrom(typeof(GameObject))) l.Add(Prefab(JObject.Parse(Text(data)), null));
			}
			else if (want.IsAssignableFrom(typeof(TextAsset))) {
				l.Add(new TextAsset(data));
			}
			else if ((ext == ".json" || ext == ".asset") && typeof(Object).IsAssignableFrom(want) && !want.IsAbstract && !typeof(Component).IsAssignableFrom(want) && want != typeof(GameObject)) {
				JToken j = JToken.Parse(Text(data));
				foreach (JToken e in j is JArray ? (IEnumerable<JToken>)j : new JToken[] { j }) {
					Object o = (Object)Activator.CreateInstance(want, true);
					Populate(o, e);
					MonoBehaviour.Send(o, "OnEnable");
					l.Add(o);
				}
			}
			foreach (Object o in l) {
				if (string.IsNullOrEmpty(o.name)) o.name = Path.GetFileNameWithoutExtension(fileName);
			}
			return l;
		}

		static int BigEndian(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }

		// Fills the serialized fields from JSON keys of the same names; lists and arrays left out start empty.
		internal static void Populate(object o, JToken j)
		{
			using (JsonReader r = j.CreateReader()) json_.Populate(r, o);
			FillEmpty(o);
		}

		// Unity's serializer leaves no serialized array or list null.
		internal static void FillEmpty(object o)
		{
			foreach (FieldInfo f in SerializedFieldResolver.Fields(o.GetType())) {
				if (f.GetValue(o) != null) continue;
				if (f.FieldType.IsArray) f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(f.FieldType));
			}
		}

		static GameObject Prefab(JObject j, Transform parent)
		{
			GameObject go = new GameObject((string)j["name"] ?? string.Empty, true);
			go.active_ = (bool?)j["active"] ?? true;
			go.layer = (int?)j["layer"] ?? 0;
			go.tag = (string)j["tag"] ?? "Untagged";
			Transform t = go.transform;
			t.CopyLocal(t, parent);
			t.localPosition = Vec(j["position"], Vector3.zero);
			t.localEulerAngles = Vec(j["rotation"], Vector3.zero);
			t.localScale = Vec(j["scale"], Vector3.one);
			foreach (JObject c in j["components"] ?? new JArray()) {
				Type type = FindType((string)c["type"]);
				if (type == null) Debug.LogError("Prefab component not found: " + c["type"]);
				else Populate(go.AddComponent(type), c);
			}
			foreach (JObject c in j["children"] ?? new JArray()) Prefab(c, t);
			return go;
		}

		static Vector3 Vec(JToken v, Vector3 d) { return v == null ? d : new Vector3((float)v[0], (float)v[1], (float)v[2]); }

		static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types) {
					if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t)) return t;
				}
			}
			return null;
		}

		// Unity's rule: instance fields that are public or [SerializeField], not [NonSerialized] or readonly.
		class SerializedFieldResolver : DefaultContractResolver
		{
			internal static IEnumerable<FieldInfo> Fields(Type type)
			{
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) yield return f;
					}
				}
			}

			protected override List<MemberInfo> GetSerializableMembers(Type type) { return Fields(type).Cast<MemberInfo>().ToList(); }

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}
	}
}
