using System;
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
}
