using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Pelrania;
using UnityEngine;
using Xunit;

public class SocialTests
{
	// The stand-in server's stored world (its "status" entry answers a status for a path instead of the handler).
	static JObject World { get { return (JObject)((JObject)typeof(GameServer).GetField("S", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))["world"]; } }

	static void Answer(string path, int status, string msgID = null, int times = 1)
	{
		if (!(World["status"] is JObject)) World["status"] = new JObject();
		World["status"][path] = new JObject { ["status"] = status, ["times"] = times, ["error"] = msgID == null ? null : new JObject { ["msgID"] = msgID, ["0"] = "7" } };
	}

	// What the Player's dump prints (active objects and their texts), and what the server logged meanwhile.
	static string Printed(Action a)
	{
		TextWriter o = Console.Out;
		StringWriter w = new StringWriter();
		Console.SetOut(TextWriter.Synchronized(w));
		try { a(); } finally { Console.SetOut(o); }
		return w.ToString();
	}
	static string Screen() { return Printed(Player.Dump); }
	static bool Shows(string text) { return GameRun.Until(() => Screen().Contains(text)); }
	static bool Waiting() { DialogWindow d = NetServiceLocator.GetService().GetNetDialog(); return d != null && !d.IsDialogEnd(); }
	// The newest dialog's first button; tapped as a person does, again while the dialog still fades in.
	static string Button() { MatchCollection m = Regex.Matches(Screen(), @"(BtnDlg\d+_0) \["); return m.Count == 0 ? null : m[m.Count - 1].Groups[1].Value; }
	static void TapOK()
	{
		string b = null;
		Assert.True(GameRun.Until(() => (b = Button()) != null));
		Assert.True(GameRun.Until(() => { if (Button() == b) GameRun.Run("tap " + b); return Button() != b; }));
	}
	static bool AtMenu() { return GameObject.Find("WinTMSta") != null; }

	// ---- 3. network layer

	[Fact]
	public void AServerErrorOffersARetryThatResends()
	{
		GameRun.Start();
		Answer("session/checkconnection", 500);
		Assert.True(Shows("\"A network error occurred.\""));
		Assert.False(AtMenu());
		TapOK();
		Assert.True(GameRun.Until(AtMenu));		// the resent check answered canLogin
	}

	[Fact]
	public void UnauthorizedReturnsToTheTitle()
	{
		GameRun.Start();
		Answer("session/checkconnection", 401);
		Assert.True(Shows("another device"));
		SequenceObj first = SequenceMng.GetInstance().GetCurrentSequence();
		TapOK();
		Assert.True(GameRun.Until(AtMenu));
		Assert.IsType<TitleSeqObj>(SequenceMng.GetInstance().GetCurrentSequence());
		Assert.NotSame(first, SequenceMng.GetInstance().GetCurrentSequence());	// a new title
	}

	[Fact]
	public void AnErrorCodeShowsItsMessageAndCallsTheErrorCallback()
	{
		GameRun.Start();
		Assert.True(GameRun.Until(AtMenu));
		GameRun.Run("tap WinTMSta");			// a new player's start loads the texts
		Assert.True(GameRun.Until(() => TextMng.GetTextObj("MES_error_MaxFollowingSizeExceeded").GetPageNum() > 0));
		GameSave.PlayerID = "1000000000000001";
		Answer("player/followplayer", 400, "error_MaxFollowingSizeExceeded");
		FollowData.Follow.FollowPlayer("1000000000000002");
		Assert.True(FollowData.Follow.IsContainedInMyFollowSubjects("1000000000000002"));
		Assert.True(GameRun.Until(() => !FollowData.Follow.IsContainedInMyFollowSubjects("1000000000000002")));
		Assert.True(Shows("You cannot follow more players"));
		Assert.False(FollowData.Follow.IsContainedInMyFollowings("1000000000000002"));
		TapOK();
	}

	[Fact]
	public void RequestsGoSignedAndPostsRunOneAtATimeBehindTheWaitDialog()
	{
		GameRun.Start();
		Assert.True(GameRun.Until(AtMenu));
		GameSave.PlayerID = "1000000000000001";
		List<string> order = new List<string>();
		string log = Printed(() => {
			foreach (string id in new[] { "1000000000000002", "1000000000000003" }) {
				NetRequest r = NetRequestFactory.BuildFollowPlayerRequest(GameSave.PlayerID, id);
				r.Block = true;
				r.Callback += d => order.Add(id);
				NetServiceLocator.GetService().SendRequest(r);
			}
			NetRequest g = NetRequestFactory.BuildGetFollowingListRequest(GameSave.PlayerID);
			g.Callback += d => order.Add("get");
			NetServiceLocator.GetService().SendRequest(g);
			Assert.True(Waiting());		// the wait dialog opens with the first blocking request
			Assert.True(GameRun.Until(() => order.Count == 3));
			Assert.False(Waiting());
		});
		Assert.True(order.IndexOf("1000000000000002") < order.IndexOf("1000000000000003"));
		Assert.Contains("POST player/followplayer", log);
		Assert.DoesNotContain("(bad hash)", log);
	}
}
