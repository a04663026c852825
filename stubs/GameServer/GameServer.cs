// Stand-in of the game's server: answers every request NetRequestFactory builds, on 127.0.0.1, by storing and returning what the client sent.
// Usage: mono GameServer.exe [port (default 8765)] [state.json (optional: read at start if present, written after every POST)]
//   The client finds it through PELRANIA_SERVER_URL=http://127.0.0.1:<port>/ . The state file's "world" object may hold content the
//   server returns as stored: towns{id:{shops,dungeons}}, townList, shops{id:{...}}, dungeons{id:instance}, travels{"src>dst":instance},
//   mail{id:{...}}, presents{id:{gold,items}}, status{path:{status,error,times}}, shipMoveCosts, prizeList, battleCoinExchangeItems, rankingRewards, productList, products,
//   battleLeagueDungeonID, battlePoints, battlePointToNextRank, continueFee (default 100), newPlayer (defaults merged into each new player),
//   checkconnection (merged into the ping's reply, e.g. {canLogin:false, reason:"error_ServerMaintenance"}), tokenSeconds (the token's
//   lifetime, default a day), clockDays (added to gettime's time).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class GameServer
{
	static JObject S = new JObject();		// players, world, exchange, nextId
	static string file_;
	static Dictionary<string, string> q_;	// the request's parameters (query and form)
	static JObject R;						// the reply being built
	static readonly string[] Slots = { "rightHand", "leftHand", "body" };
	static readonly string[] AccSlots = { "Head", "Face", "Back", "Neck", "Inner" };
	static readonly string[] MsgStatus = { "Unreceived", "Unread", "Unclaimed", "Claimed", "Deleted" };

	static void Main(string[] args)
	{
		Start(args.Length > 0 ? int.Parse(args[0]) : 8765, args.Length > 1 ? args[1] : null);
		System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
	}

	// Starts serving on a background thread with the state of the file (or empty); the tests start it in their process.
	public static void Start(int port, string file)
	{
		file_ = file;
		S = file_ != null && File.Exists(file_) ? JObject.Load(new JsonTextReader(new StringReader(File.ReadAllText(file_))) { DateParseHandling = DateParseHandling.None }) : new JObject();
		foreach (var k in new[] { "players", "world", "exchange" }) if (!(S[k] is JObject)) S[k] = new JObject();
		foreach (var x in (SocialSeed("players") as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())	// other players to follow
			if (Find(x.Name) == null) NewPlayer(x.Name, (string)x.Value["name"], (string)x.Value["job"], (string)x.Value["gender"]).Merge(x.Value);
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/");
		new System.Threading.Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
	}

	static void Serve(HttpListenerContext c)
	{
		string raw = c.Request.RawUrl, path = raw.Split('?')[0].Trim('/'), body, note = "";
		using (var rd = new StreamReader(c.Request.InputStream, Encoding.UTF8)) body = rd.ReadToEnd();
		q_ = Form(raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : "");
		foreach (var kv in Form(body)) q_[kv.Key] = kv.Value;
		R = new JObject { ["status"] = 200 };
		Action<JObject> h;
		try
		{
			var st = W("status")?[path] as JObject;	// world.status{path:{status, error, times}}: answered instead, while times > 0
			if (st != null && N(st["times"]) > 0) { st["times"] = N(st["times"]) - 1; R["status"] = st["status"]; R["error"] = st["error"]; note = " (status " + st["status"] + ")"; }
			else if (Handlers.TryGetValue(path, out h)) h(P("id") != "" ? Me() : null);
			else note = " (unknown path)";
			if (!Signed("http://" + c.Request.Url.Authority + "/" + path)) note += " (bad hash)";
		}
		catch (Exception e) { note = " (error: " + e.Message + ")"; }
		if (c.Request.HttpMethod == "POST" && file_ != null) File.WriteAllText(file_, S.ToString());
		Console.WriteLine(c.Request.HttpMethod + " " + path + " " + string.Join(" ", q_.Where(kv => kv.Key != "hash" && kv.Key != "useHash")
			.Select(kv => kv.Key + "=" + (kv.Value.Length > 40 ? kv.Value.Substring(0, 40) + "..." : kv.Value)))
			+ " -> " + string.Join(",", R.Properties().Select(p => p.Name)) + note);
		var bytes = Encoding.UTF8.GetBytes(R.ToString(Formatting.None));
		c.Response.ContentType = "application/json; charset=utf-8";
		c.Response.ContentLength64 = bytes.Length;
		c.Response.OutputStream.Write(bytes, 0, bytes.Length);
		c.Response.Close();
	}

	// ---- parameters and helpers
	static Dictionary<string, string> Form(string s)
	{
		var d = new Dictionary<string, string>();
		foreach (var kv in s.Split('&'))
		{
			if (kv.Length == 0) continue;
			int i = kv.IndexOf('=');
			d[WebUtility.UrlDecode(i < 0 ? kv : kv.Substring(0, i))] = i < 0 ? "" : WebUtility.UrlDecode(kv.Substring(i + 1));
		}
		return d;
	}
	static string P(string k) { string v; return q_.TryGetValue(k, out v) ? v : ""; }
	static int I(string k) { int n; int.TryParse(P(k), out n); return n; }
	static JToken J(string k) { var v = P(k).Trim(); try { return v.StartsWith("{") || v.StartsWith("[") ? JToken.Parse(v) : null; } catch (JsonException) { return null; } }
	static JObject JO(string k) { return J(k) as JObject ?? new JObject(); }
	static IEnumerable<string> JL(string k) { var a = J(k) as JArray; return a == null ? new string[0] : a.Select(x => (string)x); }
	static int N(JToken t) { return t == null || t.Type == JTokenType.Null ? 0 : (int)t; }
	static string Now(double days = 0) { return DateTime.UtcNow.AddDays(days).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture); }
	static JToken W(string k) { return S["world"][k]; }
	static JObject Players { get { return (JObject)S["players"]; } }
	static IEnumerable<JObject> All() { return Players.Properties().Select(x => (JObject)x.Value); }
	static JObject Find(string id) { return string.IsNullOrEmpty(id) ? null : Players[id] as JObject; }
	static JObject Me() { return Find(P("id")) ?? NewPlayer(P("id"), "Player", "Warrior", "Male"); }
	static string Key(JObject p, string head) { p["seq"] = N(p["seq"]) + 1; return head + p["id"] + "_" + p["seq"]; }
	static void Token() { var t = "t" + DateTime.UtcNow.Ticks; tokens_.Add(t); R["token"] = new JObject { ["tokenString"] = t, ["expiration"] = Now(W("tokenSeconds") != null ? (double)W("tokenSeconds") / 86400 : 1) }; }
	static readonly HashSet<string> tokens_ = new HashSet<string> { "" };
	// The client's signature: HMAC-SHA256 keyed by a token given out, over url?k=v&... (sorted, unescaped)
	static bool Signed(string url)
	{
		var s = Encoding.UTF8.GetBytes(url + "?" + string.Join("&", new SortedDictionary<string, string>(q_.Where(kv => kv.Key != "hash" && kv.Key != "useHash")
			.ToDictionary(kv => kv.Key, kv => kv.Value)).Select(kv => kv.Key + "=" + kv.Value)));
		return tokens_.Any(t => Convert.ToBase64String(new System.Security.Cryptography.HMACSHA256(Encoding.UTF8.GetBytes(t)).ComputeHash(s)) == WebUtility.UrlDecode(P("hash")));
	}

	// ---- players
	static JObject NewPlayer(string id, string name, string job, string gender)
	{
		var p = JObject.Parse(@"{""avatarParts"":{},""eventFlags"":{},""following"":[],""followers"":[],""followingListMax"":10,""messages"":{},
			""timeline"":[],""presentFlags"":[],""snapshots"":{},""equip"":{},""accessories"":{},""isBodyEquipDisp"":true,""maxStamina"":100,
			""stamina"":100,""visited"":[],""exchangeSlotMap"":{},""seq"":0,""inv"":{""gold"":0,""chestKey"":0,""battleCoin"":0,""size"":20,
			""maxStack"":99,""equipment"":{},""consumables"":{},""ingredients"":{},""keyItems"":{},""accessoriesMap"":{},""synthesisResults"":{},
			""selectedConsumables"":[]}}");
		if (W("newPlayer") is JObject) p.Merge(W("newPlayer"));
		p["id"] = id; p["name"] = name; p["job"] = job; p["gender"] = gender; p["staminaUseTime"] = Now();
		Players[id] = p;
		NewSnap(p);
		return p;
	}
	static JObject Snap(JObject p)
	{
		var eq = new JObject { ["accessories"] = p["accessories"] };
		foreach (var s in Slots) eq[s] = p["equip"][s];
		return new JObject { ["key"] = p["snapshotKey"], ["id"] = p["id"], ["name"] = p["name"], ["job"] = p["job"], ["gender"] = p["gender"],
			["equipment"] = eq, ["isBodyEquipDisp"] = p["isBodyEquipDisp"] };
	}
	// Gives a job's first pieces (town.json's starterEquipment); those of the player's own job are worn, in its snapshot too
	static void Outfit(JObject p, string job)
	{
		foreach (var e in TownSeed()["starterEquipment"][job])
			foreach (var x in (JArray)AddItem(p, (string)e, 1))
				if (job == (string)p["job"]) p["equip"][Slots[Array.FindIndex(new[] { "weapon_", "shield_", "armor_" }, h => ((string)e).StartsWith(h))]] = x;
		if (job == (string)p["job"]) p["snapshots"][(string)p["snapshotKey"]] = Snap(p);
	}
	static string NewSnap(JObject p) { var k = Key(p, "s"); p["snapshotKey"] = k; p["snapshots"][k] = Snap(p); return k; }
	static JObject Entry(JObject p, string snapKey = null)
	{
		return new JObject { ["avatar"] = p["avatarParts"], ["snapshot"] = p["snapshots"][snapKey ?? ""] ?? p["snapshots"][(string)p["snapshotKey"]],
			["timeline"] = new JArray(p["timeline"].Take(1)) };
	}
	static JObject Entries(IEnumerable<string> ids)
	{
		var o = new JObject();
		foreach (var id in ids.Distinct()) { var p = Find(id); if (p != null) o[id] = Entry(p); }
		return o;
	}
	static IEnumerable<string> Ids(JObject p, string k) { return p == null ? new string[0] : p[k].Select(x => (string)x); }
	static void AddSnap(JObject o, JObject p, string key)
	{
		var s = p == null ? null : p["snapshots"][key ?? ""];
		if (s == null) return;
		var a = o[(string)p["id"]] as JArray ?? (JArray)(o[(string)p["id"]] = new JArray());
		if (!a.Any(x => (string)x["key"] == key)) a.Add(s);
	}
	static JObject PlayerData(JObject p)
	{
		foreach (var m in (W("mail") as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
			if (p["messages"][m.Name] == null) p["messages"][m.Name] = "Unread";
		var d = new JObject { ["latestSnapshot"] = new JObject { ["key"] = p["snapshotKey"] }, ["inventory"] = Inv(p), ["searchID"] = p["id"] };
		foreach (var k in new[] { "id", "name", "job", "gender", "avatarParts", "eventFlags", "followingListMax", "presentFlags", "messages", "maxStamina",
			"stamina", "staminaUseTime", "exchangeSlotMap", "exchangeOffers", "exchangePurchases", "goldEarnedAtExchange", "goldSpentAtExchange",
			"currentDungeon", "dungeonProgress", "currentBattleLeague", "battleLeagueProgress", "participateBattleLeague", "highestFloors", "dungeonClears", "friendshipLevels", "bestFriend",
			"currentQuests", "clearedQuests", "battleTickets", "battleTicketsUseTime" })
			if (p[k] != null) d[k] = p[k];
		Level(p, 0);
		foreach (var k in new[] { "levels", "experience", "expToNextLevel", "totalExperience", "staminaExp", "staminaExpToNextLevel", "totalStaminaExp" }) d[k] = p[k];
		if (p["location"] != null) d["currentLocation"] = p["location"];
		return d;
	}
	static void Login(JObject p)
	{
		R["success"] = true;
		R["playerData"] = PlayerData(p);
		Done(p);	// quests done, their rewards unclaimed
		if (p["location"] != null) R["town"] = Town((string)p["location"]);
		R["townList"] = W("townList") ?? TownSeed()["townList"] ?? p["visited"];
		R.Merge(TownSeed()["login"]);
		R.Merge(ShopSeed("login"));	// shop.json: the bazaar's price multipliers and slot prices, the league's ticket count and refill time
		R["continueFee"] = W("continueFee") ?? 100;
		R["mixTime"] = N(ShopSeed("craftMinutes"));	// the minutes a craft takes, as synthesizeitems finishes it
	}
	// The player's league standing; the points to each rank are world.battlePointToNextRank (none if unset)
	static void League(JObject p, string rankKey)
	{
		R[rankKey] = p["battleLeagueRank"] ?? "Commoner"; R["thisWeekBP"] = N(p["thisWeekBP"]); R["totalBP"] = N(p["totalBP"]);
		R["battlePointToNextRank"] = W("battlePointToNextRank");
	}
	// The job's level, experience in it and to the next from its total (each level L needs a*L*L+b*L+c more, town.json's login block,
	// which the client also reads), and the stamina's: floors cleared count up to the login block's stamina table's requirement for
	// the total so far, each level 10 more stamina
	static void Level(JObject p, int floors)
	{
		var l = TownSeed()["login"] ?? new JObject(); string job = (string)p["job"];
		foreach (var k in new[] { "levels", "experience", "expToNextLevel", "totalExperience" }) if (!(p[k] is JObject)) p[k] = new JObject();
		Func<int, int> req = n => (int)((float?)l["a"] * n * n + (float?)l["b"] * n + (float?)l["c"] ?? 0);
		int lv = 1, e = N(p["totalExperience"][job]);
		while (req(lv + 1) > 0 && e >= req(lv + 1)) e -= req(++lv);
		p["levels"][job] = lv; p["experience"][job] = e; p["expToNextLevel"][job] = req(lv + 1) - e; p["totalExperience"][job] = N(p["totalExperience"][job]);
		Func<int> sreq = () => {	// as StaminaData.GetRequiredExperience(total + 1)
			int r = 0;
			foreach (var x in ((l["stamina"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()).OrderBy(x => long.Parse(x.Name)))
			{ r = (int)x.Value; if (N(p["totalStaminaExp"]) + 1 <= long.Parse(x.Name)) break; }
			return r;
		};
		p["staminaExp"] = N(p["staminaExp"]) + floors; p["totalStaminaExp"] = N(p["totalStaminaExp"]);
		for (int r; (r = sreq()) > 0 && N(p["staminaExp"]) >= r; p["maxStamina"] = N(p["maxStamina"]) + 10)
		{ p["staminaExp"] = N(p["staminaExp"]) - r; p["totalStaminaExp"] = N(p["totalStaminaExp"]) + r; }
		p["staminaExpToNextLevel"] = sreq();
	}
	// The completed quests: each current quest whose condition (the shipped quest data's: QuestCondition's KillMonster, GetItem and
	// EventFlag, the ones it uses) the stored state meets
	static readonly Dictionary<int, Func<JObject, string, int>> Progress = new Dictionary<int, Func<JObject, string, int>> {
		[2] = (p, c) => N(p["defeatedEnemies"]?[c]),
		[4] = (p, c) => Cat(c) == "equipment" ? p["inv"]["equipment"].Count(x => (string)x.First["id"] == c) : N(p["inv"][Cat(c) ?? "consumables"][c]),
		[7] = (p, c) => (bool?)p["eventFlags"][c] == true ? 1 : 0 };
	static void Done(JObject p)
	{
		var done = p["completedQuests"] as JArray ?? (JArray)(p["completedQuests"] = new JArray());
		foreach (var q in (p["currentQuests"] as JObject)?.Properties().Select(x => (string)x.Value) ?? Enumerable.Empty<string>())
		{
			var d = Item(q); Func<JObject, string, int> f;
			if (Progress.TryGetValue(N(d["_Condition"]), out f) && !done.Any(x => (string)x == q) && f(p, (string)d["_ConditionId"] ?? "") >= Math.Max(N(d["_ConditionQuantity"]), 1)) done.Add(q);
		}
		R["completedQuests"] = done;
	}
	static void Stamina(JObject p, int add)
	{
		if (add != 0) { p["stamina"] = Math.Max(0, N(p["stamina"]) + add); p["staminaUseTime"] = Now(); }
		foreach (var k in new[] { "maxStamina", "stamina", "staminaUseTime" }) R[k] = p[k];
	}
	static void SetEquip(JObject p, JObject eq)
	{
		foreach (var s in Slots)
			p["equip"][s] = string.IsNullOrEmpty((string)eq[s + "ID"]) ? null : new JObject { ["id"] = eq[s + "ID"], ["key"] = eq[s + "Key"] ?? "" };
	}
	static void Follow(JObject me, JObject t, bool on)
	{
		if (t == null || t == me) return;
		foreach (var x in new[] { Tuple.Create((JArray)me["following"], (string)t["id"]), Tuple.Create((JArray)t["followers"], (string)me["id"]) })
		{
			var old = x.Item1.FirstOrDefault(v => (string)v == x.Item2);
			if (old != null) old.Remove();
			if (on) x.Item1.Add(x.Item2);
		}
	}
	static JObject Ev(JObject p, string type, params string[] kv)
	{
		var ps = new JArray();
		for (int i = 0; i + 1 < kv.Length; i += 2) ps.Add(new JObject { ["type"] = kv[i], ["value"] = kv[i + 1] });
		var e = new JObject { ["key"] = Key(p, "e"), ["type"] = type, ["date"] = Now(), ["snapshotKey"] = p["snapshotKey"], ["parameters"] = ps };
		((JArray)p["timeline"]).Insert(0, e);
		return e;
	}

	// ---- inventory (item kind from the ID's prefix; equipment pieces are {id, key})
	static string Cat(string id)
	{
		foreach (var c in new[] { "weapon_:equipment", "armor_:equipment", "shield_:equipment", "consumable_:consumables", "ingredient_:ingredients",
			"accessory_:accessoriesMap", "key_:keyItems" })
			if (id.StartsWith(c.Split(':')[0])) return c.Split(':')[1];
		return null;
	}
	// Adds n of an item; returns the new count, or for equipment the new pieces.
	static JToken AddItem(JObject p, string id, int n, string key = "")
	{
		var cat = Cat(id ?? "");
		if (cat == null) return null;
		var map = (JObject)p["inv"][cat];
		if (cat != "equipment") { map[id] = N(map[id]) + n; if (N(map[id]) <= 0) map.Remove(id); return N(map[id]); }
		var added = new JArray();
		for (int i = 0; i < n; i++)
		{
			var e = new JObject { ["id"] = id, ["key"] = key != "" && i == 0 ? key : Key(p, "q") };
			map[(string)e["key"]] = e;
			added.Add(e);
		}
		return added;
	}
	static void RemoveItem(JObject p, string id, int n)
	{
		if (Cat(id) != "equipment") { AddItem(p, id, -n); return; }
		var eq = (JObject)p["inv"]["equipment"];
		foreach (var k in eq.Properties().Where(x => (string)x.Value["id"] == id).Take(n).Select(x => x.Name).ToList()) eq.Remove(k);
	}
	static void Gain(JObject p, string id, int n)
	{
		var r = AddItem(p, id, n);
		var k = r is JArray ? "newEquipment" : "itemChanges";
		if (r == null) return;
		if (R[k] == null) R[k] = new JObject();
		R[k][id] = r;
	}
	static JObject Inv(JObject p)
	{
		var inv = (JObject)p["inv"].DeepClone();
		foreach (var s in Slots)
		{
			var e = p["equip"][s] as JObject;
			if (e != null && inv["equipment"][(string)e["key"] ?? ""] != null) { inv[s + "Equipment"] = inv["equipment"][(string)e["key"]]; ((JObject)inv["equipment"]).Remove((string)e["key"]); }	// apart, as the client reads them
		}
		inv["equipAccessories"] = p["accessories"];
		inv["isBodyEquipDisp"] = p["isBodyEquipDisp"];
		return inv;
	}
	static void Select(JObject p, JArray sel)
	{
		// selected consumables are kept out of the consumables map, as the client expects
		foreach (var id in (JArray)p["inv"]["selectedConsumables"]) AddItem(p, (string)id, 1);
		foreach (var id in sel) AddItem(p, (string)id, -1);
		p["inv"]["selectedConsumables"] = sel;
	}

	// ---- world
	// town.json (beside this file): the town list, the towns' dungeons, other players in the towns, and what a player the server does
	// not know logs in with
	static JObject townSeed_;
	static JObject TownSeed()
	{
		var f = Path.Combine(Here(), "town.json");
		return townSeed_ ?? (townSeed_ = File.Exists(f) ? JObject.Parse(File.ReadAllText(f)) : new JObject());
	}
	static JObject Town(string id)
	{
		var t = JObject.Parse(@"{""shops"":[],""dungeons"":{}}");
		if (TownSeed()["towns"]?[id] is JObject) t.Merge(TownSeed()["towns"][id]);
		if (W("towns")?[id] is JObject) t.Merge(W("towns")[id]);
		t["id"] = id;
		return t;
	}
	// A run: the default (one floor of two battles: Slime and Bat, then a Golem boss; the master data's monsters) with the stored
	// instance for the ID, if any, merged over it; stored in the player's slot with the ID and the start time.
	static JObject Dungeon(JObject p, string id, JToken tmpl, string slot)
	{
		var d = JObject.Parse(@"{""travelTime"":0,""floorTime"":1,""currentFloor"":1,""battles"":[[[{""id"":""enemy_Slime"",""drop"":""Normal"",""steal"":""Normal""},
			{""id"":""enemy_Bat"",""drop"":""Normal"",""steal"":""None""}],[{""id"":""enemy_Golem"",""drop"":""Rare"",""steal"":""Normal"",""boss"":true}]]]}");
		if (tmpl is JObject) d.Merge(tmpl, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
		d["id"] = id;
		d["startTime"] = Now();
		p[slot] = d;
		return d;
	}
	static JObject Listings(Func<JToken, bool> f)
	{
		var o = new JObject();
		foreach (var x in ((JObject)S["exchange"]).Properties()) if (f(x.Value)) o[x.Name] = x.Value;
		return o;
	}
	static void Give(JObject p, JToken l)
	{
		if ((string)l["key"] != "") p["inv"]["equipment"][(string)l["key"]] = new JObject(((JObject)l).Properties().Where(x => new[] { "id", "key", "level", "essence", "skills", "resistances" }.Contains(x.Name)));
		else AddItem(p, (string)l["id"], N(l["quantity"]));
	}
	static void Trade(JObject p)
	{
		R["inventory"] = Inv(p);
		foreach (var k in new[] { "exchangeOffers", "exchangePurchases", "goldEarnedAtExchange", "goldSpentAtExchange" }) R[k] = N(p[k]);
	}
	// ---- shops: the stored stock, else shop.json's (beside this file) for the shop's ID or its kind (the ID's last part);
	//      prices are the shipped master data's: bought at price x quantity x markup, sold at half (at least 1 a piece)
	static JObject seed_;
	static Dictionary<string, JToken> items_;
	static string Here([System.Runtime.CompilerServices.CallerFilePath] string f = "") { return Path.GetDirectoryName(f); }
	// social.json (beside this file): other players (merged over new ones at start), the follow slot price, the product list
	static JObject socialSeed_;
	static JToken SocialSeed(string k)
	{
		var f = Path.Combine(Here(), "social.json");
		return (socialSeed_ ?? (socialSeed_ = File.Exists(f) ? JObject.Load(new JsonTextReader(new StringReader(File.ReadAllText(f))) { DateParseHandling = DateParseHandling.None }) : new JObject()))[k];
	}
	static JObject Without(JObject o, string k) { var c = (JObject)o.DeepClone(); c.Remove(k); return c; }
	static JToken ShopSeed(string k)
	{
		var f = Path.Combine(Here(), "shop.json");
		if (seed_ == null) seed_ = File.Exists(f) ? JObject.Parse(File.ReadAllText(f)) : new JObject();
		return seed_[k];
	}
	static JObject Shop(string id)
	{
		var s = JObject.Parse(@"{""markup"":1.0,""equipment"":[],""consumables"":[],""ingredients"":[]}");
		var t = W("shops")?[id] ?? ShopSeed("shops")?[id] ?? ShopSeed("shops")?[id.Substring(id.LastIndexOf('_') + 1)];
		if (t is JObject) s.Merge(t, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
		s["id"] = id;
		return s;
	}
	static JToken Item(string id)
	{
		if (items_ == null)
		{
			items_ = new Dictionary<string, JToken>();
			var d = Path.Combine(Here(), "../../src/Resources/bundles");
			if (Directory.Exists(d)) foreach (var f in Directory.GetFiles(d, "*Data.json", SearchOption.AllDirectories))
				foreach (var r in JArray.Parse(File.ReadAllText(f))) items_[(string)r["_ID"]] = r;
		}
		JToken t;
		return items_.TryGetValue(id ?? "", out t) ? t : new JObject();
	}
	static int Price(string id) { return N(Item(id)["_Price"]); }
	// The request's items and equipment at rate x price, rounded up as the client does (in float; at least 1 a line, or a piece when sold)
	static int Deal(float rate, bool sell)
	{
		var l = JO("items").Properties().Select(x => Tuple.Create(x.Name, (int)x.Value)).Concat(JO("equipment").Properties().Select(x => Tuple.Create((string)x.Value, 1)));
		return l.Sum(x => sell ? Math.Max(1, (int)Math.Ceiling((float)(Price(x.Item1) * rate))) * x.Item2 : Math.Max(1, (int)Math.Ceiling((float)(Price(x.Item1) * x.Item2 * rate))));
	}
	static void Pay(JObject p, int gold) { p["inv"]["gold"] = N(p["inv"]["gold"]) + gold; R["gold"] = p["inv"]["gold"]; }
	static void Totals(JObject p) { R["gold"] = p["inv"]["gold"]; R["keys"] = p["inv"]["chestKey"]; }

	static readonly Dictionary<string, Action<JObject>> Handlers = new Dictionary<string, Action<JObject>>
	{
		// session and account
		["session/checkconnection"] = me => { R["canLogin"] = true; Token(); R["time"] = Now(); if (W("checkconnection") is JObject) R.Merge(W("checkconnection")); },
		["session/refreshtoken"] = me => Token(),
		["session/gettime"] = me => R["time"] = Now(W("clockDays") != null ? (double)W("clockDays") : 0),
		["player/login"] = me => { if (me["deviceID"] == null && TownSeed()["returningPlayer"] is JObject) me.Merge(TownSeed()["returningPlayer"]);
			if (!string.IsNullOrEmpty((string)me["deviceID"]) && (string)me["deviceID"] != P("deviceid")) { R["success"] = false; R["deviceID"] = me["deviceID"]; return; }	// in use on another device
			me["deviceID"] = P("deviceid"); Login(me); },
		["player/logout"] = me => { if ((string)me["deviceID"] == P("deviceid")) me["deviceID"] = ""; },
		["player/loginwithfbid"] = me =>
		{
			Token();
			var p = All().FirstOrDefault(x => P("facebookID") != "" && (string)x["facebookID"] == P("facebookID"));
			if (p != null) { p["deviceID"] = P("deviceID"); Login(p); }
		},
		["player/createplayer"] = me =>
		{
			var r = JO("newPlayerRequest");
			string id;
			do { S["nextId"] = N(S["nextId"]) + 1; id = (1000000000000000L + N(S["nextId"])).ToString(); } while (Find(id) != null);
			var p = NewPlayer(id, (string)r["name"] ?? "Player", (string)r["job"] ?? "Warrior", (string)r["gender"] ?? "Male");
			p["deviceID"] = r["deviceID"]; p["facebookID"] = r["facebookID"];
			p["avatarParts"] = r["avatarParts"] as JObject ?? new JObject();
			foreach (var j in (TownSeed()["starterEquipment"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()) Outfit(p, j.Name);	// each job's first pieces, its own job's worn
			Ev(p, "MakeCharacter", "PlayerName", (string)p["name"]);
			R["player"] = new JObject { ["id"] = id };
			Token();
		},
		["player/facebooklogin"] = me => me["facebookID"] = P("facebookID"),
		["player/facebooklogout"] = me => me.Remove("facebookID"),
		["player/checkin"] = me => Done(me),
		["player/claimstaminaexp"] = me => Stamina(me, 0),
		["player/claiminvitedbattlepoint"] = me => League(me, "battleLeagueRank"),
		["player/getplayerdata"] = me => R["playerData"] = PlayerData(me),
		["player/getfbfrienddata"] = me => { },
		// avatars, snapshots, flags
		["player/getavatar"] = me =>
		{
			var av = new JObject(); var ac = new JObject();
			foreach (var id in JL("ids")) { var p = Find(id); if (p != null) { av[id] = p["avatarParts"]; ac[id] = p["accessories"]; } }
			R["avatars"] = av;
			if (P("getAccessory") == "true") R["accessories"] = ac;
		},
		["player/setavatar"] = me => me["avatarParts"] = JO("avatarParts"),
		["player/getsnapshot"] = me =>
		{
			var o = new JObject();
			foreach (var k in JL("keys")) AddSnap(o, All().FirstOrDefault(x => x["snapshots"][k ?? ""] != null), k);
			foreach (var id in JL("ids")) { var p = Find(id); if (p != null) AddSnap(o, p, (string)p["snapshotKey"]); }
			R["snapshots"] = o;
		},
		["player/updateeventflags"] = me => { ((JObject)me["eventFlags"]).Merge(JO("flagChanges")); Done(me); },	// a quest's flag completes it
		["player/setequippeditems"] = me => { SetEquip(me, JO("equipment")); R["snapshotKey"] = NewSnap(me); },
		["player/setequippedaccessories"] = me =>
		{
			var a = new JObject();
			int n;
			foreach (var x in JO("equipAccessories").Properties())
				if ((string)x.Value != "") a[int.TryParse(x.Name, out n) && n >= 0 && n < AccSlots.Length ? AccSlots[n] : x.Name] = x.Value;
			me["accessories"] = a;
			me["isBodyEquipDisp"] = P("isBodyEquipDisp") != "false";
			R["snapshotKey"] = NewSnap(me);
		},
		["player/changejob"] = me => { me["job"] = P("job"); SetEquip(me, JO("equipment")); R["snapshotKey"] = NewSnap(me); },
		["player/setlocation"] = me =>
		{
			me["location"] = P("location");
			if (!me["visited"].Any(v => (string)v == P("location"))) ((JArray)me["visited"]).Add(P("location"));
			R["event"] = Ev(me, "ArriveTown", "TownName", P("location"));
		},
		// follow, search, party
		["player/followplayer"] = me => Follow(me, Find(P("followid")), true),
		["player/unfollowplayer"] = me => Follow(me, Find(P("unfollowid")), false),
		["player/getfollowinglist"] = me => R["following"] = Entries(Ids(Find(P("followid")), "following")),
		["player/getfollowerlist"] = me => R["followers"] = Entries(Ids(Find(P("followid")), "followers")),
		["player/getplayerbyname"] = me => R["playerList"] = Entries(All()
			.Where(p => ((string)p["name"] ?? "").IndexOf(P("name"), StringComparison.OrdinalIgnoreCase) >= 0).Take(Math.Max(I("num"), 1)).Select(p => (string)p["id"])),
		["player/getplayerbysearchid"] = me => R["playerList"] = Entries(new[] { P("searchid") }),
		["player/addfollowslots"] = me =>
		{
			me["followingListMax"] = N(me["followingListMax"]) + I("numslots");
			R["size"] = me["followingListMax"]; Pay(me, -I("numslots") * N(SocialSeed("followSlotPrice")));	// social.json's price a slot
		},
		["player/sendstamp"] = me =>
		{
			var p = Find(P("recipientid"));
			if (p != null) Ev(p, "StampReceived", "PlayerId", (string)me["id"], "PlayerName", (string)me["name"], "StampId", P("stampid"))["snapshotKey"] = me["snapshotKey"];	// the sender's snapshot
		},
		["player/setparty"] = me => me["party"] = J("partySnapshots") ?? J("party"),
		["player/getparty"] = me =>
		{
			var o = new JObject();
			if (me["party"] is JObject) foreach (var x in ((JObject)me["party"]).Properties()) { var p = Find(x.Name); if (p != null) o[x.Name] = Entry(p, (string)x.Value); }
			if (me["party"] is JArray) foreach (var x in me["party"].Where(x => x.Type == JTokenType.String)) { var p = Find((string)x); if (p != null) o[(string)x] = Entry(p); }
			if (o.Count == 0) o[(string)me["id"]] = Entry(me);
			R["partyList"] = o;
		},
		["player/setselectedconsumables"] = me => Select(me, J("consumables") as JArray ?? new JArray()),
		["player/getselectedconsumables"] = me => R["consumables"] = me["inv"]["selectedConsumables"],
		["world/getplayersinlocation"] = me =>
		{
			var loc = P("location") != "" ? P("location") : (string)me["location"];
			foreach (var x in (TownSeed()["townsfolk"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())	// town.json's other players
			{
				var p = Find(x.Name);
				if (p == null) { p = NewPlayer(x.Name, (string)x.Value["name"], (string)x.Value["job"], (string)x.Value["gender"]); p["location"] = x.Value["location"]; }
				if (!p["equip"].HasValues) Outfit(p, (string)p["job"]);	// they wear their job's first pieces
			}
			R["players"] = Entries(All().Where(p => p != me && (string)p["location"] == loc).Select(p => (string)p["id"]));
		},
		// timeline
		["timeline/gettimeline"] = me =>
		{
			var p = Find(P("timelineid"));
			var tl = p == null ? new JToken[0] : p["timeline"].Skip(I("start"));
			R["timeline"] = new JArray((I("count") > 0 ? tl.Take(I("count")) : tl).Select(e => P("full") == "true" ? e : Without((JObject)e, "subEvents")));
		},
		["timeline/getsubevents"] = me =>
		{
			var e = Find(P("timelineid"))?["timeline"].FirstOrDefault(x => (string)x["key"] == P("key"));
			R["subEvents"] = e?["subEvents"] ?? new JArray();
		},
		// inventory, items, synthesis
		["player/getinventory"] = me => { R["inventory"] = Inv(me); R["chestKey"] = me["inv"]["chestKey"]; },
		["player/additems"] = me =>
		{
			foreach (var x in JO("items").Properties()) AddItem(me, x.Name, (int)x.Value);
			foreach (var x in JO("equipment").Properties()) AddItem(me, (string)x.Value, 1, x.Name);
			if (P("shopid") != "") Pay(me, -Deal((float)Shop(P("shopid"))["markup"], false));
			Done(me);
		},
		["player/removeitems"] = me =>
		{
			foreach (var x in JO("items").Properties()) RemoveItem(me, x.Name, (int)x.Value);
			foreach (var x in JO("equipment").Properties()) ((JObject)me["inv"]["equipment"]).Remove(x.Name);
			if (P("shopid") != "") Pay(me, Deal(0.5f, true));
			Done(me);
		},
		["player/addinventoryslots"] = me =>
		{
			me["inv"]["size"] = N(me["inv"]["size"]) + I("numslots");
			R["size"] = me["inv"]["size"]; Pay(me, -I("numslots") * N(ShopSeed("slotPrice")));
		},
		["player/synthesizeitems"] = me =>
		{
			var res = new JObject { ["resultID"] = P("itemid") != "" ? P("itemid") : P("itemid1"), ["endTime"] = Now(), ["quantity"] = Math.Max(I("quantity"), 1),
				["equipment"] = new JArray() };
			foreach (var k in new[] { "key", "key1", "key2" })
			{
				var e = me["inv"]["equipment"][P(k)];
				if (e == null) continue;
				((JArray)res["equipment"]).Add(e); res["resultID"] = res["equipment"][0]["id"];
				((JObject)me["inv"]["equipment"]).Remove(P(k));
			}
			// the fee as the client reckons it (strengthen 10%, downgrade half); made items use up their recipe, a strengthened piece its
			// level-up recipe and rises a level a time; a polish takes one polishing stone; a fusion's result (the list's last) is the first piece anew;
			// done after shop.json's craftMinutes
			string t = P("type").Trim('"'), id = (string)res["resultID"];
			int q = (int)res["quantity"];
			var eqs = (JArray)res["equipment"];
			if (t == "Alchemy" || t == "Synthesis") foreach (var x in Item(id)["_Recipe"] ?? new JArray()) RemoveItem(me, (string)x, q);
			if (t == "Strengthen" && eqs.Any()) { foreach (var x in Item(id)["_LevelUpRecipe"] ?? new JArray()) RemoveItem(me, (string)x, q); eqs[0]["level"] = N(eqs[0]["level"]) + q; }
			if (t == "Polish") RemoveItem(me, "ingredient_PolishingStone", 1);
			int fee = Math.Max(1, (int)Math.Ceiling((float)(Price(id) * q * (t == "Strengthen" ? 0.1f : t == "Downgrade" ? 0.5f : 1f))));
			if (t == "Fusion" && eqs.Count == 2)	// both prices, and the stone of their summed rarity
			{
				fee = eqs.Sum(e => Price((string)e["id"]));
				RemoveItem(me, "ingredient_PhilosStone_" + eqs.Sum(e => N(Item((string)e["id"])["_Rarity"])), 1);
				var f = eqs[0].DeepClone(); f["key"] = Key(me, "e"); eqs.Add(f);
			}
			Pay(me, -fee);
			res["endTime"] = Now(N(ShopSeed("craftMinutes")) / 1440.0);
			me["inv"]["synthesisResults"][P("slotid")] = res;
			R["result"] = res;
		},
		["player/getsynthesisresult"] = me =>
		{
			var res = me["inv"]["synthesisResults"][P("slotid")] as JObject;
			if (res == null) return;
			if (res["equipment"].Any()) me["inv"]["equipment"][(string)res["equipment"].Last()["key"]] = res["equipment"].Last();
			else AddItem(me, (string)res["resultID"], N(res["quantity"]));
			((JObject)me["inv"]["synthesisResults"]).Remove(P("slotid"));
			Done(me);
		},
		["player/getfusionpreview"] = me => R["result"] = me["inv"]["equipment"][P("key1")] ?? new JObject { ["id"] = P("itemid1"), ["key"] = "" },
		["player/reducesynthesistime"] = me =>
		{
			var res = me["inv"]["synthesisResults"][P("slotid")];
			if (res != null) { res["endTime"] = Now(); R["result"] = res; }
			Pay(me, -I("numhours") * N(ShopSeed("hurryPrice")));
		},
		["player/claimquestreward"] = me =>
		{
			// a completed quest's reward (master data); its chain's next quest takes its place among the current ones
			string q = P("questid"), c = P("questchainid");
			var done = me["completedQuests"] as JArray ?? new JArray();
			R["gold"] = me["inv"]["gold"]; R["completedQuests"] = done;
			var d = done.FirstOrDefault(x => (string)x == q);
			if (d == null) return;
			d.Remove();
			var qd = Item(q); var chain = (Item(c)["_Quests"] ?? new JArray()).Select(x => (string)x).ToList();
			if (qd["_RewardItem"] != null) { AddItem(me, (string)qd["_RewardItem"], N(qd["_RewardQuantity"])); R["item"] = qd["_RewardItem"]; R["quantity"] = N(qd["_RewardQuantity"]); }
			var cur = (me["currentQuests"] as JObject)?.Properties().FirstOrDefault(x => (string)x.Value == q);
			string next = chain.SkipWhile(x => x != q).Skip(1).FirstOrDefault(), key = cur?.Name ?? c;
			if (cur != null) cur.Remove();
			if (!(me["currentQuests"] is JObject)) me["currentQuests"] = new JObject();
			if (next != null) { me["currentQuests"][key] = next; R["nextQuest"] = next; }
			if (!(me["clearedQuests"] is JObject)) me["clearedQuests"] = new JObject();
			if (!(me["clearedQuests"][key] is JArray)) me["clearedQuests"][key] = new JArray();
			((JArray)me["clearedQuests"][key]).Add(q);
		},
		["player/buyhidingshopprize"] = me =>
		{
			// a key a chest opened
			foreach (var x in JO("items").Properties()) { AddItem(me, x.Name, (int)x.Value); me["inv"]["chestKey"] = N(me["inv"]["chestKey"]) - 1; }
			R["inventory"] = Inv(me); R["chestKey"] = me["inv"]["chestKey"]; Done(me);
		},
		["world/claimpresent"] = me =>
		{
			var pr = (W("presents") ?? TownSeed()["presents"])?[P("presentid")];
			((JArray)me["presentFlags"]).Add(P("presentid"));
			if (pr != null)
			{
				me["inv"]["gold"] = N(me["inv"]["gold"]) + N(pr["gold"]);
				R["presentGold"] = N(pr["gold"]);
				foreach (var x in (pr["items"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()) { AddItem(me, x.Name, (int)x.Value); R[x.Name] = x.Value; }
			}
			R["gold"] = me["inv"]["gold"];
		},
		["world/claimeventpresent"] = me => { AddItem(me, P("itemID"), 1); R[P("itemID")] = 1; ((JObject)me["eventFlags"]).Merge(JO("eventFlag")); },
		["world/getaccessoryshopprizes"] = me =>
		{
			// prizeList: five item IDs a stage; stage: {index: stage number}
			R["prizeList"] = W("prizeList") ?? ShopSeed("prizeList") ?? new JArray();
			R["stage"] = W("prizeStage") ?? ShopSeed("prizeStage") ?? new JObject { ["0"] = 0 };
		},
		["world/getbattlecoinexchgitems"] = me => R["exchangeItems"] = W("battleCoinExchangeItems") ?? ShopSeed("battleCoinExchangeItems") ?? new JObject(),
		["world/buybattlecoinexchgitem"] = me =>
		{
			var x = (W("battleCoinExchangeItems") ?? ShopSeed("battleCoinExchangeItems"))?[P("exchangeID")];
			if (x != null) { me["inv"]["battleCoin"] = N(me["inv"]["battleCoin"]) - N(x["price"]); AddItem(me, (string)x["itemId"], Math.Max(N(x["quantity"]), 1)); }
			R["battleCoin"] = me["inv"]["battleCoin"]; Done(me);
		},
		// messages
		["player/getmessages"] = me =>
		{
			var o = new JObject();
			var ids = J("messages") is JArray ? JL("messages") : ((JObject)me["messages"]).Properties().Select(x => x.Name);
			foreach (var id in ids) { var m = W("mail")?[id] as JObject; if (m != null) { var c = (JObject)m.DeepClone(); c["id"] = id; o[id] = c; } }
			R["messages"] = o;
		},
		["player/updatemessages"] = me =>
		{
			foreach (var x in JO("messages").Properties())
			{
				int n;
				var st = int.TryParse((string)x.Value, out n) && n >= 0 && n < MsgStatus.Length ? MsgStatus[n] : (string)x.Value;
				var old = (string)me["messages"][x.Name];
				me["messages"][x.Name] = st;
				var m = W("mail")?[x.Name];
				if (st != "Claimed" || old == "Claimed" || m == null) continue;
				foreach (var k in new[] { "gold", "chestKey", "battleCoin" }) { me["inv"][k] = N(me["inv"][k]) + N(m[k]); R[k] = me["inv"][k]; }
				if (m["itemID"] != null) Gain(me, (string)m["itemID"], Math.Max(N(m["itemQuantity"]), 1));
				if (m["eventFlagName"] != null) me["eventFlags"][(string)m["eventFlagName"]] = m["eventFlagValue"];
			}
			Done(me);
		},
		// towns, shops, travel
		["world/gettown"] = me => R["town"] = Town(P("townid")),
		["world/getshop"] = me =>
		{
			R["shop"] = Shop(P("shopid"));
		},
		["world/getshipmovecosts"] = me => R["shipMoveCosts"] = W("shipMoveCosts") ?? TownSeed()["shipMoveCosts"] ?? new JObject(),
		["player/useshipmove"] = me =>
		{
			var cost = (W("shipMoveCosts") ?? TownSeed()["shipMoveCosts"])?[P("toTownID")];
			if (cost != null && (cost.Type == JTokenType.Integer || cost.Type == JTokenType.Float)) me["inv"]["gold"] = N(me["inv"]["gold"]) - (int)cost;
			R["gold"] = me["inv"]["gold"];
		},
		["player/recoverstamina"] = me =>
		{
			// the price the client shows: whole steps at the step price, less the discount for a full recovery
			var l = TownSeed()["login"] ?? new JObject();
			int step = Math.Max(N(l["staminaRecoveryStep"]), 1), n = I("stamina");
			double off = N(me["stamina"]) + n >= N(me["maxStamina"]) ? (double?)l["staminaRecoveryDiscount"] ?? 0 : 0;
			me["inv"]["gold"] = N(me["inv"]["gold"]) - (int)Math.Max(1, Math.Ceiling((n + step - 1) / step * ((double?)l["staminaRecoveryPrice"] ?? 0) * (1 - off)));
			Stamina(me, n);
			R["gold"] = me["inv"]["gold"];
		},
		// dungeons and battle league
		["world/getdungeoninstance"] = me =>
		{
			R["dungeon"] = Dungeon(me, P("dungeonid"), W("dungeons")?[P("dungeonid")] ?? TownSeed()["dungeons"]?[P("dungeonid")], "currentDungeon");	// the world's, else town.json's (the grotto's first floor, whose second battle the tutorial reads as two foes)
			Stamina(me, -I("stamina"));
			R["event"] = Ev(me, "GoToDungeon", "DungeonName", P("dungeonid"));
		},
		["world/gettowntravelinstance"] = me =>
		{
			var t = W("travels")?[P("source") + ">" + P("dest")];
			var d = Dungeon(me, (string)t?["id"] ?? "travel_" + P("source").Replace("town_", "") + "_" + P("dest").Replace("town_", ""), t, "currentDungeon");
			R["travel"] = d;
			Stamina(me, 0);
			R["event"] = Ev(me, "GoToDungeon", "DungeonName", (string)d["id"]);
		},
		["player/getcurrentdungeon"] = me => R["dungeon"] = me["currentDungeon"],
		["player/getcurrentbattleleague"] = me => R["dungeon"] = me["currentBattleLeague"],
		["player/savedungeonprogress"] = me => { if (P("dungeon") != "") me["dungeonProgress"] = P("dungeon"); },
		["player/savebattleleagueprogress"] = me => { if (P("battleLeague") != "") me["battleLeagueProgress"] = P("battleLeague"); },
		["player/continuedungeon"] = me => { me["inv"]["gold"] = N(me["inv"]["gold"]) - N(W("continueFee") ?? 100); R["gold"] = me["inv"]["gold"]; },
		["player/exitdungeon"] = me =>
		{
			// the client's own reckoning, from its saved progress: experience and ingredients gained, floor, win
			JObject pr = null;
			try { pr = JObject.Parse((string)me["dungeonProgress"] ?? "{}"); } catch (JsonException) { }
			var acq = pr?["acquisition"] ?? new JObject();
			var job = (string)me["job"];
			if (!(me["totalExperience"] is JObject)) me["totalExperience"] = new JObject();
			me["totalExperience"][job] = N(me["totalExperience"][job]) + N(acq["experience"]);
			// the floors cleared as the result screen counts them: the floor of the battle reached, less one unless won
			int floor = 0, bi = N(pr?["battleIndex"]);
			foreach (var f in me["currentDungeon"]?["battles"] as JArray ?? new JArray()) if (bi >= 0) { floor++; bi -= f.Count(); }
			R["numFloors"] = floor;	// the floor reached, which the story's exit flags read (EventManager)
			floor = Math.Max(0, floor - ((bool?)pr?["win"] == true ? 0 : 1));
			Level(me, floor);
			foreach (var k in new[] { "level:levels", "experience:experience", "expToNextLevel:expToNextLevel", "totalExperience:totalExperience" }) R[k.Split(':')[0]] = me[k.Split(':')[1]][job];
			foreach (var k in new[] { "staminaExp", "staminaExpToNextLevel", "totalStaminaExp" }) R[k] = me[k];
			// the enemies defeated (the log's EnemyDefeat records), kept for the kill quests
			if (!(me["defeatedEnemies"] is JObject)) me["defeatedEnemies"] = new JObject();
			foreach (var x in (J("log") as JContainer ?? new JArray()).Descendants().OfType<JObject>().Where(x => (string)x["type"] == "EnemyDefeat"))
				me["defeatedEnemies"][(string)x["parameters"]["ActorId"]] = N(me["defeatedEnemies"][(string)x["parameters"]["ActorId"]]) + 1;
			R["defeatedEnemies"] = me["defeatedEnemies"];
			var items = new JObject();
			foreach (var id in (acq["ingredientItems"] as JArray ?? new JArray()).Select(x => (string)x)) { items[id] = N(items[id]) + 1; AddItem(me, id, 1); }
			R["items"] = items;
			R["clear"] = pr != null && (bool?)pr["finish"] == true && (bool?)pr["win"] == true && floor == (me["currentDungeon"]?["battles"] as JArray)?.Count;	// won on the last floor
			// kept by the dungeon's id as the client counts them: one more clear on a cleared run, the highest floor the larger of the stored one and the run's
			// (the progress's highestFloor is the town's before the run, the stored one or every floor once cleared; the run's is the floors it cleared)
			var did = (string)me["currentDungeon"]?["id"];
			foreach (var k in new[] { "dungeonClears", "highestFloors", "friendshipLevels" }) if (!(me[k] is JObject)) me[k] = new JObject();
			if (did != null) { if ((bool)R["clear"]) me["dungeonClears"][did] = N(me["dungeonClears"][did]) + 1; R["highestFloor"] = me["highestFloors"][did] = Math.Max(N(me["highestFloors"][did]), floor); }
			// each other player of the run's party one friendship step closer, up to the top; the best friend is the one of the highest level
			var fl = new[] { "None", "Bronze", "Silver", "Gold", "Platinum" };
			foreach (var id in ((me["party"] as JObject)?.Properties().Select(x => x.Name) ?? new string[0]).Where(x => x != (string)me["id"]))
				me["friendshipLevels"][id] = fl[Math.Min(fl.Length - 1, Array.IndexOf(fl, (string)me["friendshipLevels"][id] ?? "None") + 1)];
			var best = ((JObject)me["friendshipLevels"]).Properties().OrderByDescending(x => Array.IndexOf(fl, (string)x.Value)).FirstOrDefault();
			if (best != null) { R["bestFriend"] = me["bestFriend"] = best.Name; R["bestFriendLevel"] = best.Value; }
			R["friendshipLevels"] = me["friendshipLevels"];
			R["dungeonID"] = me["currentDungeon"]?["id"]; R["victory"] = (bool?)pr?["win"] == true;
			me["exitLog"] = J("log");
			me["inv"]["selectedConsumables"] = new JArray();
			Stamina(me, 0);
			me.Remove("currentDungeon"); me.Remove("dungeonProgress"); Done(me);
		},
		["player/exitbattleleague"] = me =>
		{
			// the battle points are the client's own reckoning, from its saved progress (each battle's answer to updatebattlepoint)
			JObject pr = null;
			try { pr = JObject.Parse((string)me["battleLeagueProgress"] ?? "{}"); } catch (JsonException) { }
			int bp = (pr?["acquisition"]?["battlePoints"] as JArray ?? new JArray()).Sum(x => N(x["winPoint"]) + N(x["victoryPoint"]) + N(x["turnPoint"]) + N(x["orbPoint"]));
			me["thisWeekBP"] = N(me["thisWeekBP"]) + bp; me["totalBP"] = N(me["totalBP"]) + bp;
			me.Remove("currentBattleLeague"); me.Remove("battleLeagueProgress"); Done(me); League(me, "rank");
		},
		// each battle's result as sent; the points are world.battlePoints ({victory, straightVictory, turn, orb}) if set, victory for a win
		// and straightVictory for a straight victory only
		["player/updatebattlepoint"] = me =>
		{
			((JArray)(me["battleLeagueResults"] ?? (me["battleLeagueResults"] = new JArray()))).Add(new JObject { ["orb"] = I("orb"), ["turn"] = I("turn"), ["isWin"] = P("isWin") });
			if (W("battlePoints") is JObject) R.Merge(W("battlePoints"));
			if (P("isWin") != "true") R.Remove("victory");
			if (P("isStraightVic") != "true") R.Remove("straightVictory");
		},
		["player/getbattleleaguedata"] = me => { },
		["world/getbattleleagueranking"] = me =>
		{
			// each week's list by its stored points: the player's level in his job, this week's, last week's and total points
			Func<string, JObject> rank = k => {
				var o = new JObject();
				foreach (var p in All().OrderByDescending(x => N(x[k])).Take(Math.Max(I("num"), 1)))
					o[(string)p["id"]] = new JObject { ["name"] = p["name"], ["job"] = p["job"], ["level"] = Math.Max(N(p["levels"]?[(string)p["job"]]), 1),
						["battlePoints"] = new JObject { ["ThisWeek"] = N(p["thisWeekBP"]), ["LastWeek"] = N(p["lastWeekBP"]), ["Total"] = N(p["totalBP"]) } };
				return o;
			};
			R["battleLeagueRanking"] = rank("thisWeekBP");
			R["battleLeagueLastWeekRanking"] = rank("lastWeekBP");
		},
		["world/getrankingrewards"] = me => R["rankingRewards"] = W("rankingRewards") ?? ShopSeed("rankingRewards") ?? new JArray(),
		["world/matchingforbattleleague"] = me =>
		{
			// the opponents are the first other player outside the requester's party, with his stored party (else alone): one floor, one battle
			var o = All().First(x => x != me && (me["party"] as JObject)?[(string)x["id"]] == null);
			var ps = (o["party"] as JObject)?.Properties().Select(x => Tuple.Create(Find(x.Name), (string)x.Value)).Where(x => x.Item1 != null && x.Item1 != me).ToList();
			if (ps == null || ps.Count == 0) ps = new[] { Tuple.Create(o, "") }.ToList();
			var foes = new JArray(ps.Select(x => new JObject { ["id"] = x.Item1["id"], ["snapshotKey"] = x.Item2 != "" ? x.Item2 : x.Item1["snapshotKey"], ["name"] = x.Item1["name"] }));
			var d = Dungeon(me, (string)W("battleLeagueDungeonID") ?? "dungeon_BattleLeague", null, "currentBattleLeague");
			d.Remove("battles");
			d["floorList"] = new JArray { new JArray { foes } };
			me["participateBattleLeague"] = N(me["participateBattleLeague"]) + 1;
			me["battleTickets"] = Math.Max(0, I("battleTicketsNum") - 1); me["battleTicketsUseTime"] = Now();	// an entry takes a ticket
			R["dungeon"] = d;
			R["participateBattleLeague"] = me["participateBattleLeague"];
			R["event"] = Ev(me, "GoToBattleLeague");
		},
		// bazaar
		["world/searchexchange"] = me =>
		{
			var t = ((string)JO("query")["type"] ?? "").ToLowerInvariant();
			var cat = t == "equipment" ? "equipment" : t == "accessory" ? "accessoriesMap" : t + "s";
			R["results"] = Listings(x => (string)x["town"] == P("townname") && !(bool)x["sold"] && Cat((string)x["id"]) == cat);
		},
		["world/getexchangeitems"] = me =>
		{
			R["results"] = Listings(x => (string)x["sellerID"] == (string)me["id"] && (string)x["town"] == P("townname"));
			R["fee"] = 0.0;
		},
		["world/offerexchangeitem"] = me =>
		{
			var l = new JObject { ["id"] = P("itemid"), ["key"] = P("key"), ["quantity"] = I("quantity"), ["price"] = I("price"), ["message"] = P("message"),
				["sellerID"] = me["id"], ["sellerName"] = me["name"], ["town"] = P("townname"), ["offeredDate"] = Now(), ["sold"] = false };
			if (P("key") != "") { l.Merge(me["inv"]["equipment"][P("key")]); ((JObject)me["inv"]["equipment"]).Remove(P("key")); }	// the piece as it is (level, skills)
			else RemoveItem(me, P("itemid"), I("quantity"));
			S["exchange"][Key(me, "x")] = l;
			me["exchangeOffers"] = N(me["exchangeOffers"]) + 1;
			Trade(me); Done(me);
		},
		["world/buyexchangeitem"] = me =>
		{
			var l = S["exchange"][P("key")];
			if (l != null && !(bool)l["sold"])
			{
				l["sold"] = true;
				me["inv"]["gold"] = N(me["inv"]["gold"]) - N(l["price"]);
				Give(me, l);
				me["exchangePurchases"] = N(me["exchangePurchases"]) + 1;
				me["goldSpentAtExchange"] = N(me["goldSpentAtExchange"]) + N(l["price"]);
			}
			Trade(me);
		},
		["world/cancelexchangeitem"] = me =>
		{
			var l = S["exchange"][P("key")];
			if (l != null && !(bool)l["sold"]) { Give(me, l); ((JObject)S["exchange"]).Remove(P("key")); }
			Trade(me);
		},
		["world/claimexchangeitem"] = me =>
		{
			var l = S["exchange"][P("key")];
			if (l != null && (bool)l["sold"])
			{
				me["inv"]["gold"] = N(me["inv"]["gold"]) + N(l["price"]);
				me["goldEarnedAtExchange"] = N(me["goldEarnedAtExchange"]) + N(l["price"]);
				((JObject)S["exchange"]).Remove(P("key"));
			}
			Trade(me);
		},
		["player/addexchangeslots"] = me =>
		{
			// each new slot n costs the first price tier (shop.json's login.exchangeSlotPrices) whose key is n or more, else the last
			var m = me["exchangeSlotMap"];
			var tiers = ((ShopSeed("login")?["exchangeSlotPrices"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()).OrderBy(x => int.Parse(x.Name)).ToList();
			for (int n = N(m[P("town")]) + 1; n <= N(m[P("town")]) + I("numslots") && tiers.Any(); n++)
				me["inv"]["gold"] = N(me["inv"]["gold"]) - (int)(tiers.FirstOrDefault(x => n <= int.Parse(x.Name)) ?? tiers.Last()).Value;
			m[P("town")] = N(m[P("town")]) + I("numslots");
			R["slots"] = m[P("town")]; R["gold"] = me["inv"]["gold"];
		},
		// billing (the store stand-in answers unpaid, so nothing reaches consumepurchase unless a test makes it pay), push, data, debug
		["billing/getproductlist"] = me => { R["productList"] = W("productList") ?? SocialSeed("productList") ?? new JArray(); if ((W("products") ?? SocialSeed("products")) != null) R["products"] = W("products") ?? SocialSeed("products"); },
		["billing/android/consumepurchase"] = me =>	// a paid purchase (a test's call makes the store pay) credits its product's value once per token
		{
			var b = JO("purchase"); var t = me["purchaseTokens"] as JArray ?? (JArray)(me["purchaseTokens"] = new JArray());
			if (t.Any(x => (string)x == (string)b["purchaseToken"])) { R["status"] = 400; R["error"] = new JObject { ["msgID"] = "error_PurchaseTokenAlreadyRegistered" }; return; }
			var pr = (W("products") ?? SocialSeed("products"))?[(string)b["productId"] ?? ""];
			if (pr != null) { t.Add(b["purchaseToken"]); var k = (string)pr["type"] == "Keys" ? "chestKey" : "gold"; me["inv"][k] = N(me["inv"][k]) + N(pr["value"]); }
			Totals(me);
		},
		["billing/android/processpurchase"] = me => Totals(me),
		["notifications/android/registerpush"] = me => { },
		["notifications/android/unregisterpush"] = me => { },
		["data/checkdatahash"] = me => { },
		["data/gettypedata"] = me => { },
		["debug/getidlist"] = me => R["idList"] = new JArray(All().Select(p => p["id"])),
	};
}
