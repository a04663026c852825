// Stand-in for the Unity player: builds the scene's objects that the game looks up, runs the frame loop and feeds input from a script.
// Usage: mono Player.exe [--resources DIR (src/Resources)] [--data DIR (~/.game_player)] [--server URL] [--script FILE]
//                        [--frames N] [--lang en|ja (the system's)] [--fast (no 60 fps pacing)]
// Script, one command a line ('#' starts a comment; points are screen pixels, y from the top):
//   wait N | tap X Y | tap NAME (where no other collider covers it; or a path A/B, * any characters; the first collider under it, a marker's place) | drag X1 Y1 X2 Y2 N | type TEXT | key NAME | dump | quit
//   repeat N COMMAND; COMMAND...: runs the commands, separated by ';', N times
//   when "TEXT" COMMAND, unless "TEXT" COMMAND: runs the command only while an active object shows TEXT (its lines joined by spaces), or none does
//   townsman NAME: stands for a townsman of the scene, Townsman_NAME in each town's event scene (no script: its commands are Unity data, not written)
//   send OBJECT MESSAGE [ARG]: stands for a townsman's Send command (the active OBJECT gets the message, as Townsman.ProcCommand sends it)
//   marker NAME X Y: stands for a position marker of the scene (not written), an empty object NAME at world X Y that the story scenes walk to
// The game's types are looked up by name in the Game assembly, so the Player builds while parts of the game do not.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;

public static class Player
{
	static Assembly game_;
	static int frames_, maxFrames_ = -1;
	public static bool fast_;
	static readonly Stopwatch clock_ = Stopwatch.StartNew();
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	static int Main(string[] args)
	{
		Dictionary<string, string> o = new Dictionary<string, string>();
		for (int i = 0; i < args.Length; i++) {
			if (args[i] == "--fast") fast_ = true;
			else if (args[i].StartsWith("--") && i + 1 < args.Length) o[args[i].Substring(2)] = args[++i];
			else { Console.Error.WriteLine("Player: unknown argument " + args[i] + " (see the head of stubs/Player/Player.cs)"); return 2; }
		}
		string res = Path.GetFullPath(Opt(o, "resources", Directory.Exists("src/Resources") ? "src/Resources" : "Resources"));
		string data = Path.GetFullPath(Opt(o, "data", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game_player")));
		if (o.ContainsKey("server") && Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") == null) Environment.SetEnvironmentVariable("PELRANIA_SERVER_URL", o["server"]);
		if (Environment.GetEnvironmentVariable("ASSET_BUNDLE_URL") == null) Environment.SetEnvironmentVariable("ASSET_BUNDLE_URL", new Uri(Path.Combine(res, "bundles") + "/").AbsoluteUri);
		maxFrames_ = int.Parse(Opt(o, "frames", "-1"));

		if (!Setup(res, data, Opt(o, "lang", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName))) return 1;

		IEnumerator<string> script = o.ContainsKey("script") ? File.ReadLines(o["script"]).GetEnumerator() : null;
		while (!Stop()) {
			if (script == null) Frame();
			else if (!script.MoveNext() || !Run(script.Current.Trim())) break;
		}
		EngineHost.Shutdown();
		Console.WriteLine("Player: stopped after " + frames_ + " frames");
		return 0;
	}

	// A fresh engine and the scene's objects (the tests call it too).
	public static bool Setup(string res, string data, string lang)
	{
		game_ = Assembly.Load("Game");
		Type main = T("GameMain");
		if (main == null) {
			Console.Error.WriteLine("Player: the Game assembly has no type Pelrania.GameMain (it does not compile yet); nothing to run.");
			return false;
		}
		frames_ = 0;
		EngineHost.Init(res, data);
		// a start in the same process (the tests) drops the pad of the start before, as a new process would
		T("solritor.Pad").GetField("instance_", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		EngineHost.Language = lang == "ja" ? SystemLanguage.Japanese : SystemLanguage.English;
		Console.WriteLine("Player: resources " + res + ", data " + data + ", server " + Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL"));

		// The scene: World, the scene behaviours, EffectManager, EventManager with its (inactive) event scenes (each with its event script on an object below it,
		// each town's script with its trigger collider, and StartPosition; Nappar's with the opening's positions, Hojhogg's with its river effect), and GameMain.
		Add(new GameObject("World"), "WorldController");
		Add(new GameObject("DateTimeManager"), "DateTimeManager");
		Add(new GameObject("Sleep"), "solritor.Sleep");
		Add(new GameObject("EventScenario"), "EventScenario");
		Add(new GameObject("EffectManager"), "EffectManager");
		GameObject em = new GameObject("EventManager");
		em.SetActive(false);
		foreach (string s in new[] { "Nappar", "Canah", "Darban", "Appeldam", "Hojhogg", "WorldMap", "Battle" }) {
			GameObject c = new GameObject(s);
			c.SetActive(false);
			c.transform.parent = em.transform;
			GameObject e = new GameObject(s == "Battle" ? "EventDungeon" : "Event" + s);	// the scene's behaviour sits below it: hiding the scene ends its story (OnDisable)
			e.transform.parent = c.transform;
			Add(e, e.name);
			if (s == "WorldMap" || s == "Battle") continue;
			BoxCollider2D box = e.AddComponent<BoxCollider2D>();	// the trigger that a story scene moves onto where the avatar must walk (a placeholder size)
			box.isTrigger = true;
			box.size = new Vector2(100, 100);
			if (s == "Nappar" && T("EventNappar") != null) {	// the opening's positions, at walkable places of the plaza (placeholders: the scene's own are not written)
				Component ev = e.GetComponent(T("EventNappar"));
				Set(ev, "myAvatarPos_", new[] { Pos(e, "myAvatarPos0", -60, -130) });
				Set(ev, "myAttendantPos_", new[] { Pos(e, "myAttendantPos0", 0, -130), Pos(e, "myAttendantPos1", 0, -60), Pos(e, "myAttendantPos2", 160, 20), Pos(e, "myAttendantPos3", -100, 0), Pos(e, "myAttendantPos4", -180, 0) });
				Set(ev, "grottoPos_", Pos(e, "grottoPos", -100, -100));
			}
			GameObject sp = new GameObject("StartPosition");	// the town's start position (its position markers are not written)
			sp.transform.parent = c.transform;
			Add(sp, "StartPosition");
			if (s != "Hojhogg") continue;
			GameObject river = new GameObject("effect_iceriver_01");	// Hojhogg's glacier river, whose material the event scrolls
			river.transform.parent = c.transform;
			river.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
		}
		Add(em, "EventManager");
		em.SetActive(true);
		new GameObject("GameMain").AddComponent(main);
		return true;
	}

	// A plain position object beside the event script's object (which a story scene moves onto such a place), at world X Y.
	static GameObject Pos(GameObject scene, string name, float x, float y)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = scene.transform.parent;
		g.transform.localPosition = new Vector3(x, y, 0);
		return g;
	}

	static void Set(object o, string field, object value) { o.GetType().GetField(field, All).SetValue(o, value); }

	static string Opt(Dictionary<string, string> o, string k, string d) { return o.ContainsKey(k) ? o[k] : d; }

	static Type T(string name) { return game_.GetType(name) ?? game_.GetType("Pelrania." + name); }

	static void Add(GameObject go, string type)
	{
		Type t = T(type);
		if (t == null) Console.WriteLine("Player: no type " + type + " in the Game assembly; " + go.name + " goes without it");
		else go.AddComponent(t);
	}

	static bool Stop() { return EngineHost.QuitRequested || (maxFrames_ >= 0 && frames_ >= maxFrames_); }

	// One frame, paced to 60 a second unless --fast.
	static void Frame()
	{
		EngineHost.RunFrame();
		if (++frames_ == 1) EngineHost.Focus(true);	// as a player does once it has started
		long wait = frames_ * 1000L / 60 - clock_.ElapsedMilliseconds;
		if (!fast_ && wait > 0) Thread.Sleep((int)wait);
	}

	static void Wait(int n) { for (int i = 0; i < n && !Stop(); i++) Frame(); }

	public static bool Run(string line)
	{
		if (line.Length == 0 || line[0] == '#') return true;
		string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(a[0].Length).Trim();
		float[] n = a.Skip(1).Select(s => { float f; return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : float.NaN; }).ToArray();
		switch (a[0]) {
		case "wait": Wait((int)n[0]); break;
		case "tap": {
			Vector2 p;
			if (n.Length == 2 && !float.IsNaN(n[0] + n[1])) p = Flip(n[0], n[1]);
			else if (!Find(rest, out p)) { Console.WriteLine("Player: tap: no active object " + rest + " with a collider"); break; }
			EngineHost.PointerDown(p.x, p.y); Wait(1);
			EngineHost.PointerUp(p.x, p.y); Wait(1);
			break;
		}
		case "drag": {
			Vector2 s = Flip(n[0], n[1]), e = Flip(n[2], n[3]);
			int k = Math.Max(1, (int)n[4]);
			EngineHost.PointerDown(s.x, s.y); Wait(1);
			for (int i = 1; i <= k; i++) { Vector2 q = Vector2.Lerp(s, e, (float)i / k); EngineHost.PointerMove(q.x, q.y); Wait(1); }
			EngineHost.PointerUp(e.x, e.y); Wait(1);
			break;
		}
		case "type": EngineHost.Type(rest); Wait(1); break;
		case "key": {
			KeyCode k;
			if (Enum.TryParse(rest, true, out k)) { EngineHost.Key(k); Wait(1); }
			else Console.WriteLine("Player: unknown key " + rest);
			break;
		}
		case "dump": Dump(); break;
		case "townsman":
			foreach (Transform town in GameObject.Find("EventManager").transform) {
				if (town.Find("StartPosition") == null) continue;	// the towns' event scenes
				GameObject g = new GameObject("Townsman_" + rest);
				g.transform.parent = town;
				g.transform.localPosition = new Vector3(100, 0, 0);
				Add(g, "Townsman");
			}
			break;
		case "marker": new GameObject(a[1]).transform.localPosition = new Vector3(n[1], n[2], 0); break;
		case "send": {
			GameObject g = GameObject.Find(a[1]);
			if (g == null) Console.WriteLine("Player: send: no active object " + a[1]);
			else g.SendMessage(a[2], a.Length > 3 ? a[3] : null);
			Wait(1);
			break;
		}
		case "when":
		case "unless": {	// when/unless "TEXT" COMMAND: the command only while an active object shows TEXT, or none does
			int q = rest.IndexOf('"', 1);
			string text = rest.Substring(1, q - 1);
			if (Texts().Any(t => t.Key.activeInHierarchy && t.Value.Replace("\n", " ").Contains(text)) == (a[0] == "when")) return Run(rest.Substring(q + 1).Trim());
			break;
		}
		case "repeat": for (int i = 0; i < (int)n[0] && !Stop(); i++) foreach (string c in rest.Substring(a[1].Length).Split(';')) Run(c.Trim()); break;
		case "quit": return false;
		default: Console.WriteLine("Player: unknown command: " + line); break;
		}
		return true;
	}

	static Vector2 Flip(float x, float y) { return new Vector2(x, Screen.height - y); }

	// The engine keeps its scene list to itself; the host reads it.
	static List<GameObject> Scene()
	{
		return ((IEnumerable)typeof(GameObject).GetField("scene_", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Cast<GameObject>().ToList();
	}

	// The enabled camera of the highest depth that draws the layer.
	static Camera Cam(int layer)
	{
		return Scene().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>())
			.Where(c => c != null && c.enabled && (c.cullingMask & (1 << layer)) != 0).OrderByDescending(c => c.depth).FirstOrDefault();
	}

	// A collider's bounds on screen (Unity's points: y up); false when no camera draws it.
	static bool OnScreen(Collider c, out Vector2 min, out Vector2 max)
	{
		min = new Vector2(float.MaxValue, float.MaxValue);
		max = -min;
		Camera cam = Cam(c.gameObject.layer);
		if (cam == null) return false;
		Bounds b = c.bounds;
		for (int i = 0; i < 8; i++) {
			Vector3 p = cam.WorldToScreenPoint(b.center + Vector3.Scale(b.extents, new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1)));
			min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
			max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
		}
		return true;
	}

	// NAME may be a path (World/root: an object root right under World), '*' any run of characters (BtnDlg*_1); an object without a collider of
	// its own stands for the first active one under it, and an empty one (a position marker) for its place as the world camera draws it.
	static bool Find(string name, out Vector2 p)
	{
		p = Vector2.zero;
		string[] path = name.Split('/');
		for (int pass = 0; pass < 3; pass++) {	// an object's own collider, else the first under it, else a marker's place
			foreach (GameObject g in Scene()) {
				if (!g.activeInHierarchy || !Named(g.transform, path, path.Length - 1)) continue;
				Collider c = pass == 0 ? g.GetComponent<Collider>() : pass == 1 ? Under(g.transform) : null;
				Vector2 min, max;
				if (c != null && c.enabled && OnScreen(c, out min, out max)) { p = Uncovered(c, min, max); return true; }
				Camera w = pass == 2 && g.GetComponent<Collider>() == null && g.transform.childCount == 0 ? Cam((int)T("GameConst").GetField("WORLD_LAYER").GetValue(null)) : null;
				if (w != null) { p = w.WorldToScreenPoint(g.transform.position); return true; }
			}
		}
		return false;
	}

	// A point of the collider's rectangle that no other collider on screen covers (a town's walkers pass in front of doors and of each other),
	// else its centre.
	static Vector2 Uncovered(Collider c, Vector2 min, Vector2 max)
	{
		List<Rect> others = new List<Rect>();
		foreach (GameObject g in Scene()) {
			Collider o = g.activeInHierarchy ? g.GetComponent<Collider>() : null;
			Vector2 a, b;
			if (o != null && o != c && o.enabled && OnScreen(o, out a, out b)) others.Add(Rect.MinMaxRect(a.x, a.y, b.x, b.y));
		}
		float[] f = { 0.5f, 0.4f, 0.6f, 0.3f, 0.7f, 0.2f, 0.8f, 0.1f, 0.9f, 0.03f, 0.97f };
		foreach (float fy in f) foreach (float fx in f) {
			Vector2 q = new Vector2(Mathf.Lerp(min.x, max.x, fx), Mathf.Lerp(min.y, max.y, fy));
			if (!others.Any(r => r.Contains(q))) return q;
		}
		return (min + max) * 0.5f;
	}

	static Collider Under(Transform t)
	{
		foreach (Transform ch in t) {
			Collider c = ch.gameObject.activeInHierarchy ? ch.GetComponent<Collider>() : null;
			if (c != null && c.enabled || (c = Under(ch)) != null) return c;
		}
		return null;
	}

	static bool Named(Transform t, string[] path, int i)
	{
		return t != null && Regex.IsMatch(t.name, "^" + Regex.Escape(path[i]).Replace("\\*", ".*") + "$") && (i == 0 || Named(t.parent, path, i - 1));
	}

	static object Call(object o, string name)
	{
		MethodInfo m = o == null ? null : o.GetType().GetMethod(name, All, null, Type.EmptyTypes, null);
		return m == null ? null : m.Invoke(o, null);
	}

	// The strings of the messages that MessageMng holds, by their font's object.
	static Dictionary<GameObject, string> Texts()
	{
		Dictionary<GameObject, string> d = new Dictionary<GameObject, string>();
		Type mm = T("MessageMng");
		object inst = mm == null ? null : mm.GetMethod("GetInstance").Invoke(null, null);
		if (inst == null) return d;
		foreach (FieldInfo f in mm.GetFields(All)) {
			IEnumerable l = f.GetValue(inst) as IEnumerable;
			if (l == null || l is string) continue;
			foreach (object m in l) {
				GameObject go = Call(Call(m, "GetFont"), "GetGameObject") as GameObject;
				string s = Call(m, "GetMessageString") as string;
				if (string.IsNullOrEmpty(s)) s = Drawn(Call(m, "GetFont"));
				if (go != null && !string.IsNullOrEmpty(s)) d[go] = s;
			}
		}
		return d;
	}

	// Text a font drew glyph by glyph (no message string behind it): each glyph's cell read back through the font's cell table.
	static string Drawn(object font)
	{
		if (font == null) return null;
		object mb = Get(font, "meshBuf_"), ci = Get(mb, "charInfoes");
		byte[] cells = (byte[])Get(Get(font, "pfcp_"), "bytes_");
		if (ci == null || cells == null || !(bool)Get(mb, "isCharCached")) return null;
		Dictionary<Vector2, char> code = new Dictionary<Vector2, char>();
		for (int i = 0; i + 10 <= cells.Length; i += 10) {	// a cell's code is Shift-JIS: one byte below 0x80, else two
			ushort c = BitConverter.ToUInt16(cells, i);
			code[new Vector2(BitConverter.ToUInt16(cells, i + 2), BitConverter.ToUInt16(cells, i + 4))] = c < 0x80 ? (char)c : Encoding.GetEncoding(932).GetString(new[] { (byte)(c >> 8), (byte)c })[0];
		}
		StringBuilder sb = new StringBuilder();
		Vector2 end = new Vector2(float.NaN, float.NaN);	// where the glyph before ended
		for (int i = 0; i < (int)Get(mb, "charNum"); i++) {
			object c = ((Array)ci).GetValue(i);
			Vector2 at = (Vector2)Get(c, "dstPos");
			char ch;
			if (sb.Length > 0 && Mathf.Abs(at.y - end.y) > 1) sb.Append('\n');
			else if (at.x > end.x + 1) sb.Append(' ');	// a space moves the pen without a glyph
			end = new Vector2(at.x + ((Vector2)Get(c, "dstSize")).x, at.y);
			if (code.TryGetValue((Vector2)Get(c, "srcPos"), out ch)) sb.Append(ch);
		}
		return sb.ToString();
	}

	static object Get(object o, string field) { return o == null ? null : o.GetType().GetField(field, All).GetValue(o); }

	// The active objects as a tree: name, the collider's screen rectangle [x y w h] (y from the top), "text".
	public static void Dump()
	{
		Dictionary<GameObject, string> texts = Texts();
		Console.WriteLine("--- dump at frame " + frames_);
		foreach (GameObject g in Scene()) {
			if (g.transform.parent == null && g.activeInHierarchy) Dump(g, "", texts);
		}
		Console.WriteLine("---");
	}

	static void Dump(GameObject g, string indent, Dictionary<GameObject, string> texts)
	{
		StringBuilder sb = new StringBuilder(indent + g.name);
		Collider c = g.GetComponent<Collider>();
		Vector2 min, max;
		string t;
		if (c != null && c.enabled && OnScreen(c, out min, out max)) {
			sb.AppendFormat(CultureInfo.InvariantCulture, " [{0:0} {1:0} {2:0} {3:0}]", min.x, Screen.height - max.y, max.x - min.x, max.y - min.y);
		}
		if (texts.TryGetValue(g, out t)) sb.Append(" \"" + t.Replace("\n", "\\n") + "\"");
		Console.WriteLine(sb);
		foreach (Transform ch in g.transform) {
			if (ch.gameObject.activeInHierarchy) Dump(ch.gameObject, indent + "  ", texts);
		}
	}
}
