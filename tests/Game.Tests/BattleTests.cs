using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Pelrania;
using Xunit;

public class BattleTests
{
	const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	// The master data and the AI settings, loaded as the title loads them (once: they stay in BattleUty).
	static void LoadData()
	{
		if (BattleUty.GetSkillGroup("skill_Slash") != BattleUty.SkillGroup.None) return;
		GameRun.Start();
		Assert.True(GameRun.Until(() => UnityEngine.GameObject.Find("WinTMSta") != null));
		if (!DataLoader.IsLoaded()) DataLoader.LoadData();
		Assert.True(GameRun.Until(() => DataLoader.IsLoaded()));
		bool done = false;
		DataLoader.LoadAssetBundleIntoMemory("ai", () => { BattleUty.Init(); done = true; });
		Assert.True(GameRun.Until(() => done));
	}

	static EnemyData Enemy(string id, Action<BattlePower> power = null)
	{
		EnemyData e = new EnemyData(id);
		if (power != null) power(e.GetBattlePower());
		return e;
	}

	// A scene with the actors on each side; the first ally acts on the first enemy with the skill.
	static BattleScene Scene(IBattleActor ally, IBattleActor enemy, string skillID) { return Scene(new[] { ally }, new[] { enemy }, skillID); }
	static BattleScene Scene(IBattleActor[] allies, IBattleActor[] enemies, string skillID)
	{
		BattleScene s = new BattleScene();
		Type info = typeof(BattleScene).GetNestedType("ActorInfo", F);
		foreach (var side in new[] { Tuple.Create("avatar", allies), Tuple.Create("enemy", enemies) }) {
			Array a = Array.CreateInstance(info, side.Item2.Length);
			for (int n = 0; n < a.Length; n++) {
				object i = Activator.CreateInstance(info, true);
				info.GetField("actor").SetValue(i, side.Item2[n]);
				a.SetValue(i, n);
			}
			typeof(BattleScene).GetField(side.Item1 + "Infoes_", F).SetValue(s, a);
			typeof(BattleScene).GetField(side.Item1 + "Num_", F).SetValue(s, a.Length);
		}
		BattleActionData act = new BattleActionData();
		act.Init();
		act.partyIndex = act.charaIndex = act.targetCharaIndex = 0;
		act.targetPartyIndex = 1;
		act.skillID = skillID;
		typeof(BattleScene).GetField("actionInfo_", F).SetValue(s, act);
		return s;
	}

	static T Call<T>(BattleScene s, string name, params object[] args)
	{
		Type[] types = Array.ConvertAll(args, a => a.GetType());
		return (T)typeof(BattleScene).GetMethod(name, F, null, types, null).Invoke(s, args);
	}

	static void AddStatus(IBattleActor a, string skillID)
	{
		a.GetBattleStatus().AddStatus(BattleUty.GetSkillData(skillID).CreateStatusInfo());
	}

	static int Damage(IBattleActor a, IBattleActor t, string skill) { return Call<int>(Scene(a, t, skill), "CalcAttackDamage", false, false); }

	[Fact]
	public void PhysicalDamageFollowsAttackDefensePowerElementAndEssence()
	{
		LoadData();
		Func<int, int, Action<BattlePower>> p = (atk, def) => b => { b.Attack = atk; b.Defense = def; };
		// atk*atk/(atk+def): 100 vs 100 gives 50; defense 0 gives the whole attack
		Assert.Equal(50, Damage(Enemy("enemy_Slime", p(100, 0)), Enemy("enemy_Slime", p(0, 100)), "skill_Slash"));
		Assert.Equal(100, Damage(Enemy("enemy_Slime", p(100, 0)), Enemy("enemy_Slime", p(0, 0)), "skill_Slash"));
		// skill power 150 %
		Assert.Equal(75, Damage(Enemy("enemy_Slime", p(100, 0)), Enemy("enemy_Slime", p(0, 100)), "skill_HeavySlash"));
		// a weakness (the slime's Fire) is +50 % on the attack: 150/(1+100/150), truncated in float = 89
		Assert.Equal(89, Damage(Enemy("enemy_Slime", p(100, 0)), Enemy("enemy_Slime", p(0, 100)), "skill_FlameSlash"));
		// a resistance (the golem's Fire) is -25 %: 75*75/175 = 32; the golem is Light, a None attacker beats Light (x1.25)
		Assert.Equal(125 * 125 / 225, Damage(Enemy("enemy_Slime", p(100, 0)), Enemy("enemy_Golem", p(0, 100)), "skill_Slash"));
		Assert.Equal((int)(93.75f * 93.75f / 193.75f), Damage(Enemy("enemy_Slime", p(100, 0)), Enemy("enemy_Golem", p(0, 100)), "skill_FlameSlash"));
		// Dark attacker on Light: inferior, x0.75: 75*75/175 = 32
		Assert.Equal(32, Damage(Enemy("enemy_Bat", p(100, 0)), Enemy("enemy_Golem", p(0, 100)), "skill_Slash"));
		// at least 1
		Assert.Equal(1, Damage(Enemy("enemy_Slime", p(1, 0)), Enemy("enemy_Slime", p(0, 1000)), "skill_Slash"));
	}

	[Fact]
	public void StatusesChangeParametersAndDamageTaken()
	{
		LoadData();
		EnemyData a = Enemy("enemy_Slime", b => { b.Attack = 100; b.Defense = 0; });
		EnemyData t = Enemy("enemy_Slime", b => { b.Attack = 0; b.Defense = 100; });
		AddStatus(a, "skill_PowerUp");		// Attack +50 %
		Assert.Equal(150, a.GetTotalParameterValue(Parameter.Attack));
		Assert.Equal(89, Damage(a, t, "skill_Slash"));		// 150/(1+100/150) in float
		AddStatus(t, "skill_Guard");		// physical damage taken -50 %
		Assert.Equal(44, Damage(a, t, "skill_Slash"));
	}

	[Fact]
	public void HitRateFollowsTheAgilityRatio()
	{
		LoadData();
		Func<int, EnemyData> e = agi => Enemy("enemy_Slime", b => b.Agility = agi);
		Assert.Equal(0.56f, Call<float>(Scene(e(50), e(100), "skill_Slash"), "CalcAttackAccuracy"), 3);
		Assert.Equal(1f, Call<float>(Scene(e(100), e(100), "skill_Slash"), "CalcAttackAccuracy"), 3);
		Assert.Equal(0.3f, Call<float>(Scene(e(10), e(100), "skill_Slash"), "CalcAttackAccuracy"), 3);
		// fleeing: 45 % plus 1 % a point of agility over the fastest foe, held within 20-80 %
		Assert.Equal(0.55f, Call<float>(Scene(e(20), e(10), "skill_Slash"), "CalcEscapeSuccessRate"), 3);
		Assert.Equal(0.8f, Call<float>(Scene(e(200), e(10), "skill_Slash"), "CalcEscapeSuccessRate"), 3);
		Assert.Equal(0.2f, Call<float>(Scene(e(1), e(100), "skill_Slash"), "CalcEscapeSuccessRate"), 3);
	}

	[Fact]
	public void StatusSuccessRateFollowsMagicAndResistance()
	{
		LoadData();
		Func<string, int, EnemyData> e = (id, mag) => Enemy(id, b => b.Magic = mag);
		// 50 % plus 1 % for each 8 points of magic over the target's
		Assert.Equal(0.6f, Call<float>(Scene(e("enemy_Slime", 180), e("enemy_Slime", 100), "skill_Venom"), "CalcStatusSuccessRate"), 3);
		// the bat resists Poison: x0.75
		Assert.Equal(0.45f, Call<float>(Scene(e("enemy_Slime", 180), e("enemy_Bat", 100), "skill_Venom"), "CalcStatusSuccessRate"), 3);
		Assert.Equal(0f, Call<float>(Scene(e("enemy_Slime", 0), e("enemy_Slime", 100), "skill_Venom"), "CalcStatusSuccessRate"), 3);
	}

	[Fact]
	public void TheFastestActsFirstAndDefenceBeforeAll()
	{
		LoadData();
		EnemyData slime = Enemy("enemy_Slime"), bat = Enemy("enemy_Bat"), golem = Enemy("enemy_Golem");	// agility 6, 14, 3
		foreach (EnemyData e in new[] { slime, bat, golem }) e.GetActionStatus().ActionSelectIndex = 0;
		BattleScene s = Scene(new IBattleActor[] { slime }, new IBattleActor[] { bat, golem }, "skill_Slash");
		Func<string> next = () => {
			object[] a = { 0, 0 };
			Assert.True((bool)typeof(BattleScene).GetMethod("GetActionCharacterIndexByAgility", F).Invoke(s, a));
			return a[0] + "," + a[1];
		};
		Assert.Equal("1,0", next());
		bat.GetActionStatus().ActionDone = true;
		Assert.Equal("0,0", next());
		golem.GetActionStatus().ActionSelectIndex = 1;		// Guard (Defend) acts before speed is looked at
		Assert.Equal("1,1", next());
	}

	[Fact]
	public void PoisonTakesAShareOfTheHpEachTurnLessWhenResisted()
	{
		LoadData();
		EnemyData slime = Enemy("enemy_Slime", b => b.Hp = b.MaxHp = 200), bat = Enemy("enemy_Bat", b => b.Hp = b.MaxHp = 200);	// the bat resists Poison
		AddStatus(slime, "skill_Venom");		// 10 % of the current HP
		AddStatus(bat, "skill_Venom");
		BattleScene s = Scene(new IBattleActor[] { slime }, new IBattleActor[] { bat }, "skill_Venom");
		foreach (DungeonRecorder r in new[] { DungeonMng.GetInstance().Recorder, DungeonMng.GetInstance().LocalRecorder }) {
			r.Clear(); r.BeginFloor(); r.BeginBattle(); r.BeginTurn();
		}
		foreach (var x in new[] { Tuple.Create(0, (IBattleActor)slime), Tuple.Create(1, (IBattleActor)bat) })
			typeof(BattleScene).GetMethod("ProcessStatusAilments", F).Invoke(s, new object[] { x.Item1, 0, x.Item2, false });
		Assert.Equal(180, slime.GetHp());
		Assert.Equal(185, bat.GetHp());		// 200*10*0.75/100
	}

	static void AddStatus(IBattleActor a, StatusEffect effect, params object[] param)
	{
		EffectInfo e = new EffectInfo { Effect = effect, EffectTurns = 3 };
		for (int i = 0; i < param.Length; i += 2) e.Params.Add((SkillParameter)param[i], param[i + 1]);
		a.GetBattleStatus().AddStatus(new StatusInfo(e));
	}

	[Fact]
	public void UnderChangeAFixedStatTakesThePlaceOfTheStatItStandsFor()
	{
		LoadData();
		EnemyData a = Enemy("enemy_Slime", b => { b.Attack = 100; b.Defense = 0; });
		AddStatus(a, StatusEffect.Change);		// Attack reads the Defense sources
		AddStatus(a, StatusEffect.ParamFixed, SkillParameter.Stat, "Defense", SkillParameter.Value, 60);
		Assert.Equal(60, a.GetTotalParameterValue(Parameter.Attack));
		Assert.Equal(100, a.GetTotalParameterValue(Parameter.Defense));		// no Attack is fixed
	}

	[Fact]
	public void AFailedRollOrAReflectedEffectLeavesTheRestOfTheListOnTheTarget()
	{
		LoadData();
		EnemyData ally = Enemy("enemy_Slime"), foe = Enemy("enemy_Slime");
		AddStatus(foe, StatusEffect.Bounce);
		BattleScene s = Scene(ally, foe, "skill_Slash");
		Func<StatusEffect, EffectInfo> e = x => new EffectInfo { Effect = x, EffectTurns = 3 };
		EffectInfo never = e(StatusEffect.Poison);		// a roll that always fails
		never.CalcSuccessRate = true;
		never.Params.Add(SkillParameter.EffectSuccessRate, 0);
		EffectInfo poison = e(StatusEffect.Poison), up = e(StatusEffect.ParamUp);
		poison.Params.Add(SkillParameter.Percent, 10);
		up.Params.Add(SkillParameter.Stat, "Attack");
		up.Params.Add(SkillParameter.Percent, 50);
		typeof(BattleScene).GetMethod("ApplyAdditionalEffect", F).Invoke(s, new object[] { 1, 0, new List<EffectInfo> { never, poison, up }, 0, 0, -1, -1, true, true });
		Assert.True(ally.GetBattleStatus().HasStatus(StatusEffect.Poison));		// bounced back on the user
		Assert.False(foe.GetBattleStatus().HasStatus(StatusEffect.Poison));
		Assert.True(foe.GetBattleStatus().HasStatus(StatusEffect.ParamUp));		// the good effect stays on the target
		Assert.False(ally.GetBattleStatus().HasStatus(StatusEffect.ParamUp));
	}

	[Fact]
	public void ALeagueOpponentWithoutASnapshotKeyIsLeftOutAndTheLeagueLoads()
	{
		TownTests.StartInTown("1000000000000821");		// a player signed in, as a league entry has
		string key = (string)GameRun.Stored("1000000000000002")["snapshotKey"];
		string now = TimelineDataHelper.GetDateTimeNetString(DateTime.UtcNow);
		DungeonMng.GetInstance().SetupBattleData((System.Collections.IDictionary)MiniJSON.Json.Deserialize("{\"id\":\"" + GameConst.BATTLE_LEAGUE_DUNGEON_ID + "\",\"travelTime\":0,\"floorTime\":1,\"currentFloor\":1,\"startTime\":\"" + now + "\","
			+ "\"floorList\":[[[{\"id\":\"1000000000000002\",\"snapshotKey\":\"" + key + "\",\"name\":\"Aria\"},{\"id\":\"1000000000000003\",\"snapshotKey\":null,\"name\":\"Bo\"}]]]}"));
		Assert.True(DungeonMng.GetInstance().IsDungeonLoaded);
		Assert.Equal(1, DungeonMng.GetInstance().GetBattleData(0).GetOpponentNum());
		Assert.True(GameRun.Until(() => DungeonMng.GetInstance().IsBattleLeagueAvatarLoaded));
		Assert.Equal("1000000000000002", DungeonMng.GetInstance().GetBattleData(0).Opponents[0].Player.PlayerID);
	}

	// ---- jobs, from the start command: a returning player whose server holds a dungeon run goes from the title into its battle


	// The player has a sword (its skills come from the equipment) and the server's run
	// of the dungeon, with the progress the town saves on entering (extra: keys of that progress, e.g. auto-pilot).
	static void EnterDungeon(string id, string extra = "", int floor = 1)
	{
		if (Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") == null) GameRun.Start();
		BattleMng.Destroy();	// a battle left open by an earlier start in this process (a quit ends the process)
		GameRun.Server("player/additems?id=" + id + "&equipment=" + Uri.EscapeDataString("{\"k" + id + "\":\"weapon_BronzeSword\"}"));
		GameRun.Server("player/setequippeditems?id=" + id + "&equipment=" + Uri.EscapeDataString("{\"rightHandID\":\"weapon_BronzeSword\",\"rightHandKey\":\"k" + id + "\"}"));
		string d = GameRun.Server("world/getdungeoninstance?id=" + id + "&dungeonid=dungeon_Nappar_SeasideGrotto");
		// the progress the town saves on entering: the run and the floor picked, with the dungeon as the server wrote it
		// (its start time is matched as text of 24 characters, which a parsed date loses when its milliseconds end in 0)
		JToken dungeon = JsonConvert.DeserializeObject<JObject>(d, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })["dungeon"];
		GameRun.Server("player/savedungeonprogress?id=" + id + "&dungeon=" + Uri.EscapeDataString("{" + extra + "\"targetFloor\":" + floor + ",\"dungeon\":" + dungeon + "}"));
		GameRun.StartReturning(id);
		GameRun.Run("tap WinTMSta");
		if (extra == "") Assert.True(GameRun.Until(() => Battle() != null && Select()));
	}

	static BattleScene Battle()
	{
		TownSeqObj t = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
		return t == null ? null : (BattleScene)typeof(TownSeqObj).GetField("battleScene_", F).GetValue(t);
	}

	// The select phase shows the SKIP and AI buttons.
	static bool Select() { return UnityEngine.GameObject.Find("WinBMAI") != null; }

	static IBattleActor Foe(int i) { return BattleMng.GetInstance().GetEnemyPartyActor(i); }

	// Taps AI each turn until the condition holds.
	static void FightWithAI(Func<bool> done)
	{
		while (!done()) {
			Assert.True(GameRun.Until(() => Select() || done()));
			if (!done()) GameRun.Run("tap WinBMAI", "wait 1");
		}
	}

	[Fact]
	public void J1_AManualTurnResolvesWithTheAIsPicks()
	{
		EnterDungeon("1000000000000801");
		GameRun.Run("tap WinBMAI");
		// the turn resolves (hits and misses are the dice's) and the next turn's selection opens
		Assert.True(GameRun.Until(() => BattleMng.GetInstance().GetTurn() == 1 && Select()));
	}

	[Fact]
	public void J2_AWinLeadsToTheNextBattleAndTheLastToTheDungeonResult()
	{
		const string id = "1000000000000802";
		EnterDungeon(id);
		FightWithAI(() => DungeonMng.GetInstance().GetCurrentBattleIndex() == 1);
		Assert.True(GameRun.Until(Select));
		Assert.Equal("enemy_Bat", Foe(0).GetActorName());	// town.json's grotto
		Assert.Equal("1", GameSave.DungeonProgress["battleIndex"].ToString());		// saved, and sent to the server
		FightWithAI(() => Battle().IsResult());
		Assert.Equal(BattleResult.Win, Battle().GetBattleResult());
		// player/exitdungeon with the log: the server ends the run and answers with the experience, which the client takes
		Assert.True(GameRun.Until(() => RunEnded(id)));
		Assert.True(GameRun.Until(() => PlayerMng.GetInstance().MyPlayer.GetCurrentJobTotalExp() >= 10 + 12 + 12 + 10));
		// the result counts up from the values before the run to those the server holds after it, each gain once
		Assert.True(GameRun.Until(() => Disp().GetMode() == BattleResultDisplay.Mode.Win_Exp));
		JObject me = GameRun.Stored(id);
		Assert.Equal((long)me["levels"][(string)me["job"]], Shown(0, "level"));
		Assert.Equal((long)me["expToNextLevel"][(string)me["job"]], Shown(0, "valueToNextLevel"));
		Assert.Equal((long)me["maxStamina"], Shown(1, "level"));
		Assert.Equal((long)me["staminaExpToNextLevel"] - (long)me["staminaExp"], Shown(1, "valueToNextLevel"));
	}

	static BattleResultDisplay Disp() { return GameRun.Get<BattleResultDisplay>(Battle(), "resultDisp_"); }

	// A value that the result screen shows once its count-up has ended, of its level, stamina, points or rank row (0-3).
	static long Shown(int row, string value)
	{
		Assert.True(GameRun.Until(() => Disp().IsMoveEnd()));
		return Convert.ToInt64(GameRun.Field(((Array)GameRun.Field(Disp(), "msgInfoes_")).GetValue(row), value));
	}

	static bool RunEnded(string id) { return GameRun.Server("player/getcurrentdungeon?id=" + id).Contains("\"dungeon\":null"); }

	[Fact]
	public void J5_OverdueBattlesOfAnAutoRunAreFoughtOffScreenAndWonByAPartyOfTownsfolk()
	{
		// a new Mage with Ilsa, Osk and Tam, on auto-pilot, with the stamina spent that makes both battles due now
		string id = (string)GameRun.NewMageInNappar("2000000000000004", "2000000000000002", "2000000000000003")["id"];
		EnterDungeon(id, "\"auto\":true,\"autoPilotFloor\":1,\"spentStamina\":5,");
		bool finished = GameRun.Until(() => DungeonMng.GetInstance().IsFinish(), 20000);
		Assert.True(finished, "battle " + DungeonMng.GetInstance().GetCurrentBattleIndex() + ", overdue " + DungeonMng.GetInstance().IsCurrentBattleOverdue());
		Assert.True(DungeonMng.GetInstance().IsWin());		// the Warrior's Cover waits its charge, so the others attack
		Assert.True(GameRun.Until(() => GameSave.DungeonProgress.ContainsKey("finish") && GameSave.DungeonProgress["finish"].ToString() == "True"));
	}

	[Fact]
	public void J6_AnInterruptedBattleResumesFromTheSavedProgress()
	{
		EnterDungeon("1000000000000807");
		GameRun.Run("tap WinBMAI");
		Assert.True(GameRun.Until(() => BattleMng.GetInstance().GetTurn() == 1 && Select()));
		int hp = Foe(0).GetHp() + Foe(1).GetHp();
		BattleMng.Destroy();
		GameRun.Start(GameRun.Data);		// the program starts again on the same device
		Assert.True(GameRun.Until(() => UnityEngine.GameObject.Find("WinTMSta") != null));
		GameRun.Run("tap WinTMSta");
		Assert.True(GameRun.Until(() => Battle() != null && Select()));
		Assert.Equal(1, BattleMng.GetInstance().GetTurn());
		Assert.Equal(hp, Foe(0).GetHp() + Foe(1).GetHp());
	}

	static int Step() { return GameRun.Get<int>(Battle(), "terStep_"); }
	static DialogWindow Dialog() { return GameRun.Get<DialogWindow>(Battle(), "dlgWin_"); }
	static DialogWindow Newest() { List<DialogWindow> l = GameRun.Get<List<DialogWindow>>(DialogWindowMng.GetInstance(), "windows_"); return l[l.Count - 1]; }

	// Answers the dialog with its n-th button once it has faded in and takes input.
	static void Answer(DialogWindow d, int n)
	{
		string b = "Btn" + GameRun.Get<string>(d, "name_") + "_" + n;
		Func<UICtrl> c = () => UIMng.GetInstance().SearchControlByName(b);
		Assert.True(GameRun.Until(() => !d.IsDialogEnd() && d.IsDialogFadeEnd() && c() != null && c().IsInput()));
		GameRun.Run("tap " + b);
		Assert.True(GameRun.Until(() => c() == null || !c().IsDecide()));
	}

	// Ends the turn with one side out (alive state and orb gone), so the battle ends whatever the dice.
	static void Finish(bool win)
	{
		for (int i = 0; ; i++) {
			IBattleActor a = win ? Foe(i) : BattleMng.GetInstance().GetAllyPartyActor(i);
			if (a == null) break;
			a.GetBattleStatus().ChangeAliveState(BattleAliveState.Vanish);
			a.GetBattleStatus().ChangeOrbState(BattleOrbState.Vanish);
		}
		GameRun.Run("tap WinBMSkp", "wait 2");
	}

	// Wins each battle of the run up to the result.
	internal static void WinRun()
	{
		while (!Battle().IsResult()) {
			Assert.True(GameRun.Until(() => Select() || Battle().IsResult()));
			if (Battle().IsResult()) break;
			Finish(true);
		}
	}

	// Taps the result screens' OK until the condition holds.
	internal static void Through(Func<bool> done)
	{
		Assert.True(GameRun.Until(() => {
			if (UnityEngine.GameObject.Find("BtnBRDDec") != null) GameRun.Run("tap BtnBRDDec");
			return done();
		}));
	}

	[Fact]
	public void J3_ALossOffersAContinueForGold()
	{
		const string id = "1000000000000803";
		EnterDungeon(id);
		Finish(false);
		Answer(Dialog(), 0);		// continue: Yes
		// player/continuedungeon: the server's gold after the fee, everyone back at full HP on the next turn
		Assert.True(GameRun.Until(Select));
		Assert.Equal(400, InventoryData.Inventory.Gold);
		Assert.Equal(1, BattleMng.GetInstance().GetTurn());
		IBattleActor me = BattleMng.GetInstance().GetAllyPartyActor(0);
		Assert.Equal(me.GetBattlePower().MaxHp, me.GetHp());
	}

	[Fact]
	public void J4_LeavingForTheTownPutsTheRunOnAutoPilotAndGivingUpEndsIt()
	{
		EnterDungeon("1000000000000804");
		TownTests.Tap("WinNTow");
		Assert.True(GameRun.Until(() => Town().IsInTown()));
		Assert.True(DungeonMng.GetInstance().IsAuto());
		Assert.Equal("True", GameSave.DungeonProgress["auto"].ToString());		// saved for the town's auto-pilot
		const string id = "1000000000000814";
		EnterDungeon(id);
		TownTests.Tap("WinNGiv");
		Answer(Dialog(), 0);
		Assert.True(GameRun.Until(() => Battle().IsResult()));
		Assert.Equal(BattleResult.Lose, Battle().GetBattleResult());
		Through(() => RunEnded(id) && Town().IsInTown());		// no continue offer: player/exitdungeon, then the town
	}

	static TownSeqObj Town() { return (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence(); }

	[Fact]
	public void J7_ATravelBattleFromTheWorldMapEndsInTheDestinationTown()
	{
		const string id = "1000000000000817";
		BattleMng.Destroy();
		TownSeqObj t = TownTests.StartInTown(id);
		TownTests.Tap("WinNMap");
		Assert.True(GameRun.Until(() => t.IsInWorldMap()));
		GameRun.Run("wait 60");
		TownTests.Tap("WinAtari_town_Canah");
		DialogWindow d = GameRun.Get<DialogWindow>(t.GetWorldMapScene(), "dlgWin_");
		Answer(d, 0);		// enter
		Answer(d, 0);		// travel
		Assert.True(GameRun.Until(() => t.GetWorldMapScene().IsInDungeon() && GameRun.Get<object>(t.GetWorldMapScene(), "state_").ToString() == "Main", 3000));
		// the party on the way: a tap offers to go back into the travel's battle
		TownTests.Tap(GameRun.Get<string>(GameRun.Get<BattleModel>(t.GetWorldMapScene(), "model_").GetAtari(), "winModifiedName_"));
		Answer(GameRun.Get<DialogWindow>(t.GetWorldMapScene(), "dlgWin_"), 0);
		Assert.True(GameRun.Until(() => Battle() != null && Select()));
		Assert.True(Battle().IsTravel());
		WinRun();
		Through(() => t.IsInTown());
		Assert.Equal("town_Canah", TownData.Town.CurrentLocation);
		Assert.Equal("town_Canah", (string)GameRun.Stored(id)["location"]);
	}

	[Fact]
	public void J8_ALeagueBattleHasItsBonusAndReportsItsPointsAndItsEnd()
	{
		const string id = "1000000000000818";
		if (Environment.GetEnvironmentVariable("PELRANIA_SERVER_URL") == null) GameRun.Start();
		BattleMng.Destroy();
		foreach (string p in new[] { id, "1000000000000002", "1000000000000003" }) {
			GameRun.Server("player/additems?id=" + p + "&equipment=" + Uri.EscapeDataString("{\"k" + p + "\":\"weapon_BronzeSword\"}"));
			GameRun.Server("player/setequippeditems?id=" + p + "&equipment=" + Uri.EscapeDataString("{\"rightHandID\":\"weapon_BronzeSword\",\"rightHandKey\":\"k" + p + "\"}"));
		}
		GameRun.Stored(id)["battleTickets"] = 1;
		GameRun.Stored(id)["battleTicketsUseTime"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'");
		((JObject)GameRun.Stored(id)["eventFlags"]).Merge(JObject.Parse("{'OpenBattleLeague':true,'ReadBattleLeagueGuide':true}"));
		GameRun.World["battlePointToNextRank"] = JObject.Parse("{'Hope':100,'Winner':300,'Noble':600,'Baron':1000,'Lord':1500,'Royal':2100,'King':2800,'Tycoon':3600,'Emperor':4500}");	// the server's rank table, which the result counts against
		GameRun.World["battlePoints"] = JObject.Parse("{'victory':30,'straightVictory':10,'turn':5,'orb':2}");		// what a match earns
		try {
			TownSeqObj t = TownTests.StartInTown(id);
			// the bulletin board's entry, its league, its start and no items: the server matches another player's party
			TownTests.Tap("WinAtari_BulletinBoard");
			Answer(t.GetTownScene().GetDlgWin(), 0);
			Assert.True(GameRun.Until(() => UIMng.GetInstance().SearchControlByName("WinBBSel00") != null));
			TownTests.Tap("WinBBSel00");
			Assert.True(GameRun.Until(() => UIMng.GetInstance().SearchControlByName("WinBBStart") != null));
			TownTests.Tap("WinBBStart");
			Answer(Newest(), 1);
			Assert.True(GameRun.Until(() => Battle() != null && Select()));
			Assert.True(DungeonMng.GetInstance().IsBattleLeague());
			Assert.Equal("Aria", Foe(0).GetActorName());
			// the roulette's one bonus (ai/AISkills: one of three stat ups) is on everyone
			foreach (IBattleActor a in new[] { BattleMng.GetInstance().GetAllyPartyActor(0), Foe(0), Foe(1) })
				Assert.True(a.GetBattleStatus().HasStatus(StatusEffect.ParamUp));
			Finish(true);
			Assert.True(GameRun.Until(() => Disp().GetMode() == BattleResultDisplay.Mode.Arena_Battle && Disp().IsMoveEnd()));
			TownTests.Tap("BtnBRDDec");		// the match's result, then the league's
			Assert.True(GameRun.Until(() => Disp().GetMode() == BattleResultDisplay.Mode.Arena_Final && GameRun.Stored(id)["currentBattleLeague"] == null));		// and player/exitbattleleague
			JArray sent = (JArray)GameRun.Stored(id)["battleLeagueResults"];		// player/updatebattlepoint, once
			Assert.Single(sent);
			Assert.Equal("true", (string)sent[0]["isWin"]);
			// the rank row counts the match's points onto the week's total once
			JObject me = GameRun.Stored(id);
			Assert.Equal((long)me["thisWeekBP"], Shown(3, "totalValue"));
			Assert.Equal(100 - (long)me["totalBP"], Shown(3, "valueToNextLevel"));
		}
		finally { GameRun.World.Remove("battlePointToNextRank"); GameRun.World.Remove("battlePoints"); }
	}

	[Fact]
	public void J10_ANewPlayersFirstBattleArmsTheOpeningsPartyForItsTutorialAndLeavingItEndsTheTutorial()
	{
		JObject p = GameRun.NewMageInNappar("2000000000000004", "2000000000000002", "2000000000000003");	// Ilsa, Osk and Tam join as in the opening
		string id = (string)p["id"];
		p["eventFlags"] = JObject.Parse("{'Opening1':true,'Opening2':true,'Opening3':true}");
		EnterDungeon(id);
		// each job's first pieces, from the new player's own inventory, carry the skill that the tutorial asks of it
		var asks = new Dictionary<PlayerJob, string> { [PlayerJob.Mage] = "skill_Fire", [PlayerJob.Warrior] = "skill_Cover", [PlayerJob.Priest] = "skill_HealingI", [PlayerJob.Thief] = "skill_Collect" };
		for (int i = 0; i < 4; i++) {
			PlayerData a = (PlayerData)BattleMng.GetInstance().GetAllyPartyActor(i);
			Assert.Contains(a.GetActionStatus().ActionInfos.Values, x => x.SkillID == asks[a.Job]);
		}
		EventDungeon ev = UnityEngine.GameObject.Find("EventDungeon").GetComponent<EventDungeon>();
		Assert.True(GameRun.Until(() => GameRun.Get<bool>(ev, "scenarioStart_")));	// the first battle's tutorial runs
		EventManager.EndEvent();	// the battle is left: its scene ends, so the next battle's can start
		Assert.False(GameRun.Get<bool>(ev, "scenarioStart_"));
	}

	[Fact]
	public void J11_AClearedRunsClearHighestFloorAndThePartysFriendshipComeBackAtTheNextLogin()
	{
		const string id = "1000000000000811";
		EnterDungeon(id, "", 3);	// town.json's grotto: three floors, all won
		JObject me = GameRun.Stored(id);
		me.Remove("highestFloors");		// the returning player's default holds the grotto's third floor
		me["party"] = new JObject { [id] = me["snapshotKey"], ["1000000000000002"] = "" };		// as player/setparty keeps it, with Aria (social.json)
		WinRun();
		Through(() => RunEnded(id));
		PlayerData before = PlayerMng.GetInstance().MyPlayer;
		GameRun.StartReturning(id);
		GameRun.Run("tap WinTMSta");
		Assert.True(GameRun.Until(() => PlayerMng.GetInstance().MyPlayer != before));		// the login's own player
		PlayerData p = PlayerMng.GetInstance().MyPlayer;
		Assert.Equal(1, p.GetDungeonClearTimes("dungeon_Nappar_SeasideGrotto"));
		Assert.Equal(3, p.GetDungeonHighestFloor("dungeon_Nappar_SeasideGrotto"));
		Assert.Equal(FriendshipLevel.Bronze, p.FriendshipLevels["1000000000000002"]);
		Assert.Equal("1000000000000002", p.BestFriendID);
	}

	[Fact]
	public void J12_AWonSecondFloorOfTheGrottoStoresClearSecondFloorAndIsNoClear()
	{
		const string id = "1000000000000812";
		EnterDungeon(id, "", 2);
		JObject me = GameRun.Stored(id);
		((JObject)me["eventFlags"]).Remove("ClearSecondFloor");		// the returning player's default holds it
		EventFlag.Set("ClearSecondFloor", false);
		WinRun();
		Through(() => RunEnded(id));
		Assert.True(GameRun.Until(() => (bool?)me["eventFlags"]["ClearSecondFloor"] == true));		// the exit's flag for two floors won
		Assert.Null(me["eventFlags"]["LoseSecondFloor"]);
		Assert.Null(me["dungeonClears"]["dungeon_Nappar_SeasideGrotto"]);		// its third floor is left
	}

	[Fact]
	public void J9_AnIconOfTheResultShowsTheItemsDetail()
	{
		EnterDungeon("1000000000000809");
		// the slime is down: the AI hunts it with the sword's Collect, which takes the slime's drop of the monster data
		Foe(0).GetBattlePower().Hp = 0;
		Foe(0).GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
		string drop = BattleUty.GetMonsterData("enemy_Slime").RegularCommonDrop;
		GameRun.Run("tap WinBMAI");
		Assert.True(GameRun.Until(() => BattleAcquisitionData.Acquisition.IngredientItems.Contains(drop)));
		WinRun();
		Assert.True(GameRun.Until(() => Step() == 13));
		Through(() => Step() == 21);		// the ingredients' page
		UnityEngine.Transform icon = null;
		Assert.True(GameRun.Until(() => (icon = Icon(UnityEngine.GameObject.Find("BattleResultDisplay").transform)) != null));
		GameRun.Run("tap " + icon.name);
		Assert.True(GameRun.Until(() => GameRun.Get<bool>(Battle(), "isItemDisplayUse_")));
		Assert.Equal(drop, GameRun.Get<EquipmentData>(Battle(), "selectEquip_").EquipmentID);
		Assert.True(SocialTests.Shows("\\n*\\nDropped by\\nSlime\""));		// the name's line, the rarity and the heading before the last line
		// town.json's ingredient-detail quest: the detail sends its flag and the server answers it done
		Assert.True(GameRun.Until(() => GameRun.Stored("1000000000000809")["completedQuests"].ToString().Contains("quest_Acquisition_01")));
		TownTests.Tap("WinNRet");
		Assert.True(GameRun.Until(() => !GameRun.Get<bool>(Battle(), "isItemDisplayUse_")));
	}

	static UnityEngine.Transform Icon(UnityEngine.Transform t)
	{
		UnityEngine.Collider c = t.GetComponent<UnityEngine.Collider>();
		if (t.name.StartsWith("WinSSII") && t.gameObject.activeInHierarchy && c != null && c.bounds.size.x > 0) return t;
		foreach (UnityEngine.Transform x in t) { UnityEngine.Transform r = Icon(x); if (r != null) return r; }
		return null;
	}
}
