using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the README's start command does: the stand-in server (here in the tests' process), then the
/// Player's scene over a fresh save folder. Frames run unpaced, so waits are for a condition, not a frame count.
/// </summary>
public static class GameRun
{
	static int port_;

	public static string Repo
	{
		get {
			string d = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(d, "Game.sln"))) d = Path.GetDirectoryName(d);
			return d;
		}
	}

	public static string Data { get; private set; }

	// A new start; a save folder from an earlier start is kept when given.
	public static void Start(string data = null)
	{
		if (port_ == 0) {
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			port_ = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			GameServer.Start(port_, null);
			Environment.SetEnvironmentVariable("PELRANIA_SERVER_URL", "http://127.0.0.1:" + port_ + "/");
			Environment.SetEnvironmentVariable("ASSET_BUNDLE_URL", new Uri(Path.Combine(Repo, "src/Resources/bundles") + "/").AbsoluteUri);
		}
		if (Data != null) UnityEngine.EngineHost.Shutdown();	// the run before ends as a quit does
		Data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Player.fast_ = true;
		// what a new process starts without: the save in memory, the operate flag and the music switch of the start before
		Pelrania.GameSave.Clear();
		Pelrania.GameMain.SetOperate(true);
		if (!Pelrania.SoundManager.IsBGMOn) Pelrania.SoundManager.ToggleBGM();
		Pelrania.BattleLeagueData.IsBattleLeagueJoin = false;
		Pelrania.BattleLeagueData.SetBattleTicketsNum(0);	// the league's entry, and the tickets that a login without them leaves as they were
		typeof(Pelrania.BattleLeagueData).GetField("referenceDate_", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Pelrania.BattleLeagueData.BattleLeague, new DateTime(0));
		// and the downloaded bundles' folder, which the loader keeps from the first start of the process
		BindingFlags f = BindingFlags.Static | BindingFlags.NonPublic;
		typeof(Pelrania.PhoneDataLoader).GetField("assetFolder", f).SetValue(null, Path.Combine(Data, "assets"));
		typeof(Pelrania.PhoneDataLoader).GetField("checksumFilePath", f).SetValue(null, Path.Combine(Data, "assets/hashes.json"));
		Assert.True(Player.Setup(Path.Combine(Repo, "src/Resources"), Data, "en"));
	}

	// A returning player: the save of a first start holds the player's id; the program starts again over it and
	// waits at the title (the server logs in an id it does not know as a new default player).
	public static void StartReturning(string playerId = "1000000000000001")
	{
		Start();
		Pelrania.GameSave.PlayerID = playerId;
		Assert.True(Pelrania.GameSave.Save());
		Start(Data);
		Assert.True(Until(() => UnityEngine.GameObject.Find("WinTMSta") != null));
	}

	// Runs script lines as the Player's --script does.
	public static void Run(params string[] lines)
	{
		foreach (string line in lines) Player.Run(line);
	}

	// Runs frames until the condition holds (true) or the frames run out (false); they run out no faster than 600 a
	// second, so that on a busy machine the server's replies, which take real time, still come within them.
	public static bool Until(Func<bool> condition, int maxFrames = 6000)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; i < maxFrames || clock.Elapsed.TotalSeconds * 600 < maxFrames; i++) {
			if (condition()) return true;
			Player.Run("wait 1");
		}
		return condition();
	}

	// The stand-in server's stored state (players, world, exchange), as its state file would hold it; the first call
	// starts the program when no start came before.
	public static JObject State
	{
		get {
			if (port_ == 0) Start();
			return (JObject)typeof(GameServer).GetField("S", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}
	}
	public static JObject World { get { return (JObject)State["world"]; } }

	// The server's world entry "status" answers a status for a path instead of the handler.
	public static void Answer(string path, int status, string msgID = null, int times = 1)
	{
		if (!(World["status"] is JObject)) World["status"] = new JObject();
		World["status"][path] = new JObject { ["status"] = status, ["times"] = times, ["error"] = msgID == null ? null : new JObject { ["msgID"] = msgID, ["0"] = "7" } };
	}
	public static JObject Stored(string id) { return (JObject)State["players"][id]; }

	// A new Mage made by player/createplayer, not signed in elsewhere and in Nappar, with town.json's townsfolk made
	// (Ilsa 2000000000000004, Osk 2000000000000002, Tam 2000000000000003) and its party: itself, then the ids given.
	public static JObject NewMageInNappar(params string[] party)
	{
		Start();
		string id = (string)JObject.Parse(Server("player/createplayer?newPlayerRequest=" + Uri.EscapeDataString("{\"name\":\"Ann\",\"job\":\"Mage\"}")))["player"]["id"];
		JObject p = Stored(id);
		p["deviceID"] = ""; p["location"] = "town_Nappar";
		Server("world/getplayersinlocation?id=" + id);
		p["party"] = new JArray(id, party);
		return p;
	}

	// A GET to the stand-in server as a client would send it.
	public static string Server(string path)
	{
		return new WebClient().DownloadString(Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") + path);
	}

	// A field of the object's class or of a base class, public or not, that the class does not give out.
	public static object Field(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
			if (f != null) return f.GetValue(o);
		}
		return null;
	}
	public static T Get<T>(object o, string field) { return (T)Field(o, field); }
}
