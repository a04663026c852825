/*
 * Declares shared game enumerations, constant groups and plain data structs, along with one
 * interface, IBattleActor, that gives battle code HP, parameter and drop-state access to an actor.
 * Most enums rely on implicit numbering from their first member, so inserting a member shifts
 * every later value and changes any number already stored or serialized. Several enums end with
 * Num, which equals the count of the members before it except in TimelineParamType. The text-data
 * structs are fixed-size headers built only from 4-byte fields.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Values 0 to 4 match PlayerAccessorySlot member for member, so converting between the two by
	/// number lines up; PlayerAccessorySlot adds Num = 5.
	/// </summary>
	public enum AccessoryItemType
	{
		Head = 0,
		Face,
		Back,
		Neck,
		Inner
	}

	/// <summary>
	/// Implicit values run from Category = 0 to DaysLeft = 16.
	/// </summary>
	public enum BazaarSortKeyType
	{
		Category = 0,
		SubCategory,
		EquipItemType,
		Essence,
		Rarity,
		HP,
		Attack,
		Defense,
		Magic,
		Agility,
		EnhanceLevel,
		EquipLevel,
		Skill,
		Resist,
		Quantity,
		Price,
		DaysLeft,
	}

	public enum BazaarSortOrderType
	{
		Ascending = 0,
		Descending,
	}

	/// <summary>
	/// Num = 2 equals the number of real slots, so it can size an array indexed by NotOverKill and
	/// OverKill.
	/// </summary>
	public enum DropSlot
	{
		NotOverKill = 0,
		OverKill,
		Num,
	}

	/// <summary>
	/// These members are limits, not distinct states: SkillMax and DropMax are both 4, and
	/// ResistanceMax and WeaknessMax are both 12. Converting 4 or 12 back to a name gives only one
	/// of the pair. Use them through an int cast.
	/// </summary>
	public enum EnemyConst
	{
		SkillMax = 4,
		DropMax = 4,
		ResistanceMax = 12,
		WeaknessMax = 12
	}

	/// <summary>
	/// Both members equal 4, so they share a value and cannot be told apart once converted to a
	/// number.
	/// </summary>
	public enum EquipConst
	{
		SkillMax		= 4,		// 装備最大スキル数
		ResistanceMax	= 4,		// 属性耐性最大数
	}

	/// <summary>
	/// Implicit values run from Armor = 0 to Spear = 15.
	/// </summary>
	public enum EquipmentItemType
	{
		Armor = 0,
		Robe,
		Gown,
		Cloak,
		Shield,
		TowerShield,
		Gauntlets,
		Sword,
		Greatsword,
		Knife,
		Rod,
		Staff,
		Wand,
		Mace,
		Scepter,
		Spear,
	}

	public enum Essence
	{
		None = 0,
		Light,
		Dark,
	}

	/// <summary>
	/// Values rise from None = 0 to Platinum = 4 in declaration order, so numeric comparison
	/// follows that order.
	/// </summary>
	public enum FriendshipLevel
	{
		None = 0,
		Bronze,
		Silver,
		Gold,
		Platinum,
	}

	/// <summary>
	/// Callers use one interface to read stats, query parameter modifiers and HP, and set drop and
	/// outcome flags on any battle participant.
	/// </summary>
	public interface IBattleActor
	{
		BattleDamage GetBattleDamage();
		BattlePower GetBattlePower();

		CharacterActionStatus GetActionStatus();
		CharacterBattleStatus GetBattleStatus();
		CharacterStatusDisplay GetStatusDisplay();

		float GetStatusParameterMagnifyRatio(Parameter parameter);
		int GetStatusParameterBonus(Parameter parameter);
		int GetStatusParameterFixedValue(Parameter parameter);
		float GetStatusDamageTakenMagnifyRatio(bool isMagic);

		int GetParameterValue(Parameter parameter);
		int GetTotalParameterValue(Parameter parameter);

		int GetTotalMaxHp();
		int GetHp();
		/// <summary>
		/// The false default for fixNegative comes from this declaration at every call made through
		/// IBattleActor, whatever default an implementing class declares.
		/// </summary>
		void FixHp(bool fixNegative = false);

		string GetActorName();
		string GetActorID();

		string GetDropID(bool overkill, bool rare);
		/// <summary>
		/// Each flag has a public setter, so battle code can change it on any actor after creation.
		/// </summary>
		BattleDropType DropType { get; set; }
		BattleDropType StealType { get; set; }
		bool Boss { get; set; }
		bool CanDrop { get; set; }
		bool Collected { get; set; }
		bool Overkill { get; set; }
		bool Finished { get; set; }
	}

	/// <summary>
	/// Values run from AttackPercent = 0 to Status = 27. Damage, damage-taken and
	/// severe-damage-taken effects come in Percent, Fixed, Remaining triples at 3 to 5, 6 to 8 and
	/// 9 to 11.
	/// </summary>
	public enum InductionEffect
	{
		AttackPercent = 0,
		DefensePercent,
		MagicPercent,

		DamagePercent,
		DamageFixed,
		DamageRemaining,

		DamageTakenPercent,
		DamageTakenFixed,
		DamageTakenRemaining,

		SevereDamageTakenPercent,
		SevereDamageTakenFixed,
		SevereDamageTakenRemaining,

		HealPercent,
		HealFixed,
		HealPercentOfMaxHp,

		AccuracyPercent,
		AccuracyFixed,
		SuccessRatePercent,
		SuccessRateFixed,

		ActionsIncrease,
		ActionsMultiply,
		ActionsFixed,

		TurnsIncrease,
		ActionPrioritize,

		Damage,
		Charge,
		Boost,
		Status,
	}

	public enum InductionParameter
	{
		Timing = 0,			// タイミング
		Effect,				// 効果種別
		Dest,				// 基本能力の効果対象
		AliveState,			// 生存状態

		Value,				// 基本能力の効果値
		ChargeTurns,		// チャージ値

		Subject,			// 確率・効果の変動基準となる対象種別
		SubjectModifier,	// 確率・効果の変動補正値

		SuccessRate,		// 発動確率

		Actor,				// アクター
		Target,				// ターゲット
		SkillType,			// スキルの種類
		Element,			// 属性
		StatusEffect,		// ステータス効果

		/// <summary>
		/// Each Min/Max pair is adjacent, so Max = Min + 1; for example HpRateMin = 14 and
		/// HpRateMax = 15, up to TargetHpRateAtStartActionMax = 25.
		/// </summary>
		HpRateMin,
		HpRateMax,

		ActorHpRateMin,
		ActorHpRateMax,

		TargetHpRateMin,
		TargetHpRateMax,

		HpRateAtStartActionMin,
		HpRateAtStartActionMax,

		ActorHpRateAtStartActionMin,
		ActorHpRateAtStartActionMax,

		TargetHpRateAtStartActionMin,
		TargetHpRateAtStartActionMax,

		/// <summary>
		/// QuantitySubject = 26 through StatusList = 29 follow the range pairs.
		/// </summary>
		QuantitySubject,
		QuantityType,
		QuantityPercent,

		StatusList,
	}

	/// <summary>
	/// Values run from LastDamageTaken = 0 to AgilityAtStartAction = 11. The damage and heal totals
	/// come in taken-damage/taken-heal pairs.
	/// </summary>
	public enum InductionQuantityType
	{
		LastDamageTaken = 0,
		LastHealTaken,

		BattleTotalDamageTaken,
		BattleTotalHealTaken,

		DungeonTotalDamageTaken,
		DungeonTotalHealTaken,

		HpAtStartAction,
		MaxHpAtStartAction,
		AttackAtStartAction,
		DefenseAtStartAction,
		MagicAtStartAction,
		AgilityAtStartAction,
	}

	/// <summary>
	/// Possessor = 0 is the value a never-assigned field holds.
	/// </summary>
	public enum InductionSubject
	{
		Possessor = 0,
		Actor,
		Target,
	}

	public enum InductionTiming
	{
		CalcAttackAccuracy = 0,
		CalcAttackDamage,
		CalcCollectAttackDamage,
		CalcMagicDamage,
		CalcMagicHeal,
		CalcReviveHeal,
		CalcStatusSuccessRate,

		ChargeByAction,
		BoostByAction,
		SelectActionCharacter,

		StartAction,

		Damage,
		Knockout,
	}

	public enum MessageStatus
	{
		Unreceived = 0,
		Unread,
		Unclaimed,
		Claimed,
		Deleted,
	}

	/// <summary>
	/// With no explicit values, IGNORE = 0, so default(NetRequestResendPolicy) is IGNORE.
	/// </summary>
	public enum NetRequestResendPolicy
	{
		// 待たずに無視
		IGNORE,
		// 画面操作などで再送の競合が起きるものは遅延
		LAZY,
		// リクエストの順序が変わると正しく動作しないものや、通信途中で処理を中断できないものは、常に遅延
		CRITICAL,
	}

	/// <summary>
	/// GET = 0 is the default for an unassigned field.
	/// </summary>
	public enum NetRequestType
	{
		GET = 0,
		POST
	}
		
	/// <summary>
	/// None = 0 precedes the stats, so Hp is 1 and Speed is 5.
	/// </summary>
	public enum Parameter
	{
		None = 0,

		Hp,
		Attack,
		Defense,
		Magic,
		Speed,
	}

	public enum PlayerAccessorySlot
	{
		Head = 0,
		Face,
		Back,
		Neck,
		Inner,

		Num,
	}

	/// <summary>
	/// Num = 3 counts Body, LeftHand and RightHand.
	/// </summary>
	public enum PlayerEquipSlot
	{
		Body = 0,
		LeftHand,
		RightHand,

		Num,
	}

	public enum PlayerGender
	{
		Male = 0,
		Female,
	}

	public enum PlayerJob
	{
		Warrior = 0,
		Mage,
		Priest,
		Thief
	}

	/// <summary>
	/// Unknown is 2, not 0, so an unassigned ProductType reads as Coins rather than Unknown.
	/// </summary>
	public enum ProductType
	{
		Coins,
		Keys,
		Unknown
	}

	/// <summary>
	/// Values run from LoginDays = 0 to LimitedPartyChallenge = 14.
	/// </summary>
	public enum QuestCondition
	{
		LoginDays,
		ReachLevel,
		KillMonster,
		Synthesize,
		GetItem,

		FollowCount,
		FriendshipLevel,

		EventFlag,

		OfferExchangeItem,
		BuyExchangeItem,
		SpendExchangeGold,
		EarnExchangeGold,

		ParticipateArenaBattle,
		WinArenaBattle,

		LimitedPartyChallenge
	}

	public enum SkillCategory
	{
		None = 0,
		Physical,
		Magic,
		Healing,
		Collection,
		Defense,
		Passive,
	}

	/// <summary>
	/// Members are powers of two, so elements can be combined bitwise: Fire | Poison is 9, and
	/// (value &amp; SkillElement.Ice) != 0 tests for Ice. Without FlagsAttribute, ToString on 9
	/// yields "9" rather than member names.
	/// </summary>
	public enum SkillElement
	{
		None = 0,
		Fire = 1,
		Ice = 2,
		Lightning = 4,
		Poison = 8,
		Mental = 16,
		Curse = 32,
	}

	/// <summary>
	/// Values run from SuccessRate = 0 to ChargeTurns = 13.
	/// </summary>
	public enum SkillParameter
	{
		SuccessRate = 		0,		// 発動確率
		Effect,						// 効果
		EffectSuccessRate,			// 効果発動確率
		EffectTurns,				// 効果ターン
		NumAttacks,					// 攻撃回数
		Element,					// 属性
		Essence,					// 役職
		Percent,					// 割合
		Value,						// 効果値
		Stat,						// 能力値
		Power,						// スキル威力
		StartTurns,					// 発動ターン数
		FixedStartTurns,			// 固定発動ターン数
		ChargeTurns,				// チャージ発動遅延ターン数
	}

	/// <summary>
	/// Enemy targets occupy 1 to 7 and ally targets 8 to 13. FledAlly = 16 and the same-job targets
	/// 17 and 18 sit after the mixed targets at 14 and 15, so a numeric range test over one side
	/// misses them.
	/// </summary>
	public enum SkillTarget
	{
		Self = 0,

		OneEnemy,
		AllEnemies,
		LightEnemies,
		DarkEnemies,
		FledEnemy,
		OneDeadEnemy,
		AllDeadEnemies,

		OneAlly,
		AllAllies,
		LightAllies,
		DarkAllies,
		OneDeadAlly,
		AllDeadAllies,

		AllAlliesEnemies,
		AllDeadAlliesEnemies,

		FledAlly,
		SameJobAllies,
		SameJobEnemies,
	}

	public enum SkillType
	{
		Attack = 0,
		Magic,
		Defend,
		Heal,
		Collect,
		Buff,
		Debuff,
		Status,
		Special,
	}

	public struct PageOffsetInfo
	{
		public int pageOffset;		//ページ毎の開始オフセット
	}

	/// <summary>
	/// Unity serializes the public fields of this struct, including the GameObject reference,
	/// because of the Serializable attribute.
	/// </summary>
	[System.Serializable]
	public struct StartPosInfo
	{
		public SpotType		spotType;
		public string		id;
		public GameObject	pos;
	}

	/// <summary>
	/// There is no None member, so an unassigned StatusEffect reads as Burn = 0. The last value is
	/// MagicProtectionDown = 37.
	/// </summary>
	public enum StatusEffect
	{
		Burn = 0,				// 火傷
		Poison,					// 毒
		Bind,					// 呪縛
		Confusion,				// 混乱

		ParamUp,				// 能力増加
		ParamDown,				// 能力減少

		ResistUp,				// 属性耐性上昇
		ResistDown,				// 属性耐性減少

		Regen,					// 再生
		Reraise,				// 再誕

		Essence,				// エッセンス付与

		Cover,					// かばう
		FireCover,				// 庇い炎

		Counter,				// 反撃

		Rage,					// 激怒

		Stealth,				// ステルス

		Change,					// 属性変化

		Toxin,					// 猛毒

		CoverAll,				// 限界かばう

		Echo,					// 巡山彦発動
		Note,					// 巡山彦メロディ
		Sentence,				// 巡山彦裁き
		Punishment,				// 巡山彦処刑
		Bounce,					// 巡山彦反射
		Truce,					// 巡山彦休戦

		ParamFixed,				// 能力固定

		Nullify,				// 無効

		SwapDefHP,				// 防御力とHPを入れ替え

		Rob,					// 強奪

		Michidure,				// 道連れ

		CoverAllBadStatus,		// バッドステータスをまとめてかばう

		Scar,					// かすり

		IceAura,				// アイスアウラ

		SkillFixed,				// スキル固定

		PhysicalProtectionUp,	// 物理攻撃ダメージ軽減増加
		PhysicalProtectionDown,
		MagicProtectionUp,		// 魔法攻撃ダメージ軽減増加
		MagicProtectionDown

	}

	/// <summary>
	/// Four 4-byte fields give a 16-byte struct; under the default sequential layout, reordering
	/// fields changes the byte layout.
	/// </summary>
	public struct TextDataFileHeader
	{
		public uint type;			//ファイル種別を示すデータ（定数）
		public int fileSize;		//ファイルサイズ
		public int version;			//バージョン
		public int dataTableOffset;	//データテーブルの開始オフセット
	}

	/// <summary>
	/// Three 4-byte fields give 12 bytes in declaration order.
	/// </summary>
	public struct TextDataHeader
	{
		public int dataSize;		//データサイズ
		public uint hashCode;		//ハッシュコード
		public int pageNum;			//ページ数
	}

	//テキストの位置情報
	public struct TextOffsetInfo
	{
		/// <summary>
		/// Each entry is 8 bytes and pairs an unsigned key hash with a signed offset.
		/// </summary>
		public uint hashCode;		//キーハッシュコード
		public int dataOffset;		//データのオフセット
	}

	/// <summary>
	/// dataSize is unsigned while infoNum is signed; the struct is 8 bytes.
	/// </summary>
	public struct TextOffsetTableData
	{
		public uint dataSize;		//位置情報データサイズ
		public int infoNum;			//位置情報数
	}

	public struct TextPageDataHeader
	{
		public int dataSize;		//ページデータサイズ
		public int dispTextOffset;	//表示データの開始オフセット
	}

	/// <summary>
	/// The 170 members from None = 0 to BundleSellItem = 169 make Num = 170, and None is included
	/// in that count.
	/// </summary>
	public enum TimelineEventType
	{
		None = 0,
		MakeCharacter,
		InTown,
		UseShop,
		BuyItem,
		BuyItemPrice,
		SellItem,
		OfferItem,
		OfferItemPrice,
		ClaimItem,
		RepurchaseItem,
		ItemPurchased,
		ItemPurchasedPrice,
		AlchemyItem,
		SynthesizeItem,
		StrengthenItem,
		DowngradeItem,
		FuseItem,
		FusionIngredient,
		StartAlchemyItem,
		StartSynthesizeItem,
		StartStrengthenItem,
		StartDowngradeItem,
		StartFuseItem,
		LeaveTown,
		StartBattle,
		MeetEnemy,
		MeetEnemyMulti,
		ArriveTown,
		GetItem,
		FormParty,
		JoinParty,
		JoinPartyGroup,
		GoToDungeon,
		GoToDungeonGroup,
		BattleStartStatus,
		BeginCombat,
		StartTurn,
		AllyUseSkill,
		EnemyUseSkill,
		AllyInvalidSkill,
		EnemyInvalidSkill,
		AllyDamage,
		EnemyDamage,
		AllyAttack,
		EnemyAttack,
		AllyMiss,
		EnemyMiss,
		AllyHeal,
		EnemyHeal,
		AllySacrifice,
		EnemySacrifice,
		AllyStatus,
		EnemyStatus,
		AllyRecover,
		EnemyRecover,
		AllyRevive,
		EnemyRevive,
		AllyEnhance,
		EnemyEnhance,
		AllyHaste,
		EnemyHaste,
		AllyHasteFull,
		EnemyHasteFull,
		AllyHasteEvade,
		EnemyHasteEvade,
		AllyDelay,
		EnemyDelay,
		AllyDelayFull,
		EnemyDelayFull,
		AllyDelayEvade,
		EnemyDelayEvade,
		AllyDecStatusDuration,
		EnemyDecStatusDuration,
		AllyIncStatusDuration,
		EnemyIncStatusDuration,
		AllyCollect,
		EnemyCollect,
		AllyCollectMiss,
		EnemyCollectMiss,
		AllyCollectNone,
		EnemyCollectNone,
		AllyCollectOrb,
		EnemyCollectOrb,
		AllyCollectExp,
		EnemyCollectExp,
		AllyCollectAddExp,
		EnemyCollectAddExp,
		AllyFlee,
		EnemyFlee,
		AllyFleeMiss,
		EnemyFleeMiss,
		AllyCutOff,
		EnemyCutOff,
		AllyDefeat,
		EnemyDefeat,
		AllyItemActivate,
		WinBattle,
		LoseBattle,
		FleeBattle,
		Continue,
		ExceedTurnLimit,
		AdvanceTurnToLimit,
		BonusStatus,
		GetExp,
		NextFloor,
		LeaveDungeon,
		ReturnTown,
		LevelUp,
		ChangeJob,
		ChangeEquipment,
		AddFriend,
		Followed,
		FollowedGroup,
		DungeonResult,
		InvitedToDungeon,
		InvitedToDungeonGroup,
		Steal,
		FriendshipLevelUp,
		FriendshipLevelUpPassive,
		PartyMemberJoin,
		PartyMemberLeave,
		UseConsumableItem,
		StampReceived,
		PartyMemberJoinBattleLeague,
		StartBattleLeagueBattle,
		NextBattle,
		MeetOpponent,
		OpponentUseSkill,
		OpponentInvalidSkill,
		OpponentDamage,
		OpponentMiss,
		OpponentHeal,
		OpponentSacrifice,
		OpponentStatus,
		OpponentRecover,
		OpponentRevive,
		OpponentHaste,
		OpponentHasteFull,
		OpponentHasteEvade,
		OpponentDelay,
		OpponentDelayFull,
		OpponentDelayEvade,
		OpponentDecStatusDuration,
		OpponentIncStatusDuration,
		OpponentCollect,
		OpponentCollectMiss,
		OpponentCollectNone,
		OpponentCollectOrb,
		OpponentCollectExp,
		OpponentCollectAddExp,
		OpponentFlee,
		OpponentFleeMiss,
		OpponentCutOff,
		OpponentDefeat,
		OpponentItemActivate,
		AllyStealOrb,
		OpponentStealOrb,
		AllyGetOrb,
		OpponentGetOrb,
		GetBattlePoint,
		BattleLeagueRankUp,
		BattleLeagueResult,
		GoToBattleLeague,
		InvitedToBattleLeague,
		InvitedToBattleLeagueGroup,
		DefendedBattleLeague,
		PolishItem,
		StartPolishItem,
		BundleSellItem,

		Num,
	}

	public enum TimelineParamType
	{
		None = 0,

		TownName,
		ShopName,
		ItemName,

		PlayerName,
		PlayerId,

		OpponentId,
		OpponentName,

		EnemyName,
		DungeonName,

		SkillName,

		Damage,

		JobName,

		StatusName,
		StatusList,
		StatusParameter,
		StatusElement,

		String,

		/// <summary>
		/// Num = 18 sits mid-list, and Price through EnemyParty take 19 to 33, so Num is not the
		/// member count here.
		/// </summary>
		Num,

		Price,

		ActorId,
		TargetId,
		TargetIds,

		Life,
		CurrentHp,
		MaxHp,

		EnemyIndex,
		Collected,
		Overkill,
		Finished,

		FriendshipLevel,

		ResourceName,
		StampId,

		EnemyParty,
	}

	/// <summary>
	/// Unity serializes this struct through its public enum and string-array fields.
	/// </summary>
	[System.Serializable]
	public struct TownsmanCommand
	{
		/// <summary>
		/// Unity stores enum fields as integers, so inserting a member ahead of TurnRight = 35
		/// remaps commands already saved in assets.
		/// </summary>
		public enum Type
		{
			None = 0,
			Message,
			FlagOn,
			FlagOff,
			Wait_FlagOn_and,
			Wait_FlagOn_or,
			Wait_FlagOff_and,
			Wait_FlagOff_or,
			EndWait,
			If_FlagOn_and,
			If_FlagOn_or,
			If_FlagOff_and,
			If_FlagOff_or,
			Else,
			EndIf,
			Walk_Start,
			Walk_Stop,
			Wait_Arrive,
			MessageImm,
			Send,
			Select,
			Case_Choice_0,
			Case_Choice_1,
			Case_Choice_2,
			EndCase,
			OpenURL,
			Stand,
			Call,
			Label,
			Return,
			Loop,
			DisableGameObject,
			FlagOnNoSave,
			FlagOffNoSave,
			TurnLeft,
			TurnRight
		}

		/// <summary>
		/// Inside this struct, Type names the nested enum, not System.Type.
		/// </summary>
		public Type		type;
		/// <summary>
		/// In default(TownsmanCommand) this array is null, so it has no parameters until assigned.
		/// </summary>
		public string[]	parameters;
	}

	/// <summary>
	/// Num = 8 counts None through Message.
	/// </summary>
	public enum UICtrlType {
		None,
		Sprite,
		ObjButton,
		SpriteButton,
		Window,
		WindowButton,
		EmptyButton,
		Message,

		Num
	}

}
