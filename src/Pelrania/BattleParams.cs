/*
 * Holds the per-battle data for status effects, their on-screen icons, orbs and induced
 * (triggered) effects. An EffectInfo carries a skill's parameters and turn count. The
 * StatusInfo(EffectInfo) constructor turns it into a live status that owns a StatusSpriteDisp.
 * Init and Term take and give back that status's sprite. GetProgressData and ParseProgressData
 * save a status to a string-keyed dictionary and load it back, and the loaded parameter values
 * come back as strings. That is why EffectInfoBase reads every parameter by parsing its text,
 * while InductionInfo casts stored values directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;
using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania {
public class EffectInfoBase
{
	/// <summary>
	/// Parameters are held as plain objects keyed by SkillParameter; the typed getters below
	/// convert them on read.
	/// </summary>
	public StatusEffect		Effect;
	public string			SourceSkillID;
	public bool				DuringBattle;		// 戦闘中の付与かどうか
	public Dictionary<SkillParameter, object>	Params = new Dictionary<SkillParameter, object>();
	

	// 現在、指定のパラメータがあるかどうか調べる
	public bool HasParameter(SkillParameter param)
	{
		return Params != null  &&  Params.ContainsKey(param);
	}

	// 効果発動率を取得
	public int GetEffectSuccessRate()
	{
		return GetParameter<int>(SkillParameter.EffectSuccessRate);
	}

	// ステータスを取得
	public Parameter GetParameter()
	{
		return GetParameter<Parameter>(SkillParameter.Stat);
	}

	// 属性を取得
	public SkillElement GetElement()
	{
		return GetParameter<SkillElement>(SkillParameter.Element);
	}

	// エッセンスを取得
	public Essence GetEssence()
	{
		return GetParameter<Essence>(SkillParameter.Essence);
	}

	// パーセントを取得
	public int GetPercent()
	{
		return GetParameter<int>(SkillParameter.Percent);
	}

	// 値を取得
	public int GetValue()
	{
		return GetParameter<int>(SkillParameter.Value);
	}

	// パラメータを取得
	private T GetParameter<T>(SkillParameter param)
	{
		if( Params != null  &&  Params.ContainsKey(param) ) {
			string value = Params[param].ToString();
			System.Type type = typeof(T);
			// Enum names are matched without regard to case here, and a numeric string is also
			// accepted by Enum.Parse.
			if( type.IsEnum ) {
				return (T)System.Enum.Parse(type, value, true);
			}
			return (T)System.Convert.ChangeType(value, type);
		}
		return default(T);
	}
}

/// <summary>
/// Holds display state for one icon sprite; the subclasses decide where the sprite comes from and
/// how it is given back.
/// </summary>
public class SpriteDispBase
{
	public Sprite			Sprite;						// 表示スプライト
	public Vector3			DispPos;					// 表示位置
	public bool				IsGood;						// バフや回復などか
	public bool				IsDisp2D;					// 2Dオブジェで表示するかどうか
	public bool				IsConnectToParentObj;		// ゲームオブジェポインタに接続するか(スプライトの表示位置を親ゲームオブジェで決定するか)
	public GameObject		ParentObj;					// スプライトの表示を決める親オブジェ
	

	public SpriteDispBase()
	{
	}

	// スプライトを初期化する
	public virtual void InitSprite(object				info = null		// スプライトを表示するために必要な情報
								   )
	{
	}

	// スプライトを解放する
	public virtual void TermSprite()
	{
	}

	// スプライト表示データを複製して返す
	public SpriteDispBase Clone()
	{
		SpriteDispBase cloneObj = new SpriteDispBase();
		Debug.Assert(cloneObj != null);
		cloneObj.CopyFrom(this);
		return cloneObj;
	}

	// スプライト表示データをコピーする
	public void CopyFrom(SpriteDispBase disp)
	{
		DispPos		= disp.DispPos;
		IsGood		= disp.IsGood;
	}

	// スプライト表示データをクリアする
	public void Clear()
	{
		DispPos			= Vector3.zero;
		IsGood			= false;
	}

	// スプライト表示データが等しいかどうか
	public bool IsEqual(SpriteDispBase disp)
	{
		if( DispPos != disp.DispPos )			return false;
		if( IsGood != disp.IsGood )				return false;
		return true;
	}
}


public class StatusSpriteDisp : SpriteDispBase
{
	public StatusSpriteDisp()
	{
	}

	// スプライトを初期化する
	public override void InitSprite(object	info = null		// スプライトを表示するために必要な情報
									)
	{
		if( Sprite != null ) {
			return;
		}
		
		// スプライトを取得
		if( IsDisp2D ) {
			// 2D
			if( ! CharacterStatusDisplay.HasSprites2D() ) {
				// If the pool is empty the sprite stays null and nothing else is set, so a later
				// call can try again.
				return;
			}
			Sprite = CharacterStatusDisplay.GetSprite2D();
		}
		else {
			// 3D
			if( ! CharacterStatusDisplay.HasSprites() ) {
				return;
			}
			Sprite = CharacterStatusDisplay.GetSprite();
		}
		
		// 親のゲームオブジェポインタに接続する
		if( IsConnectToParentObj ) {
			Sprite.SetParentGameObject(ParentObj);
		}

		// ステータスデータからアニメ番号を設定する
		StatusInfo statusInfo = info as StatusInfo;
		// The anim name is the effect name plus "_" and the first parameter present in the order
		// Element, Stat, Essence; a status with both Element and Stat uses only Element, and one
		// with none of them, such as plain Burn, gives just "Burn".
		if( statusInfo != null ) {
			System.Text.StringBuilder animName = new System.Text.StringBuilder();
			animName.Append(statusInfo.Effect);
			if( statusInfo.Params.ContainsKey(SkillParameter.Element) ) {
				animName.Append("_");
				animName.Append(statusInfo.Params[SkillParameter.Element].ToString());
			}
			else if( statusInfo.Params.ContainsKey(SkillParameter.Stat) ) {
				animName.Append("_");
				animName.Append(statusInfo.Params[SkillParameter.Stat].ToString());
			}
			else if( statusInfo.Params.ContainsKey(SkillParameter.Essence) ) {
				animName.Append("_");
				animName.Append(statusInfo.Params[SkillParameter.Essence].ToString());
			}
			Sprite.SetAnimNo(animName.ToString());

			// バフか回復かを設定する
			IsGood = statusInfo.Effect.IsGood();
		}

		// 表示設定
		Sprite.SetDisp( Sprite.GetAnimNo() >= 0 );
	}

	// スプライトを解放する
	public override void TermSprite()
	{
		if( Sprite != null ) {
			// 親のゲームオブジェポインタから切り離す
			if( IsConnectToParentObj ) {
				Sprite.SetParentGameObject(null);
			}

			// スプライトを解放
			if( IsDisp2D ) {
				// 2D
				CharacterStatusDisplay.ReturnSprite2D(Sprite);
			}
			else {
				// 3D
				CharacterStatusDisplay.ReturnSprite(Sprite);
			}
			Sprite = null;
		}
	}
}


public class OrbSpriteDisp : SpriteDispBase
{
	public OrbSpriteDisp()
	{
	}

	// スプライトを初期化する
	public override void InitSprite(object	info = null		// スプライトを表示するために必要な情報
									)
	{
		if( Sprite != null ) {
			return;
		}
		
		// スプライトを作成
		Sprite = new Sprite(	IsDisp2D ? 0 : 8 );
		Sprite.Load("status_icon/aube.uss", string.Empty);

		// 親のゲームオブジェポインタに接続する
		if( IsConnectToParentObj ) {
			Sprite.SetParentGameObject(ParentObj);
		}

		// このオーブ用のアニメを設定する
		Sprite.SetAnimNo("essence_aube");

		// 表示設定
		Sprite.SetDisp( Sprite.GetAnimNo() >= 0 );

		// バフか回復かを設定する
		IsGood = StatusEffect.Essence.IsGood();
	}

	// スプライトを解放する
	public override void TermSprite()
	{
		if( Sprite != null ) {
			// 親のゲームオブジェポインタから切り離す
			if( IsConnectToParentObj ) {
				Sprite.SetParentGameObject(null);
			}

			// スプライトを解放
			Sprite.PreDestroy(false);
			Sprite = null;
		}
	}
}


public class EffectInfo : EffectInfoBase
{
	/// <summary>
	/// Copied into both DurationTurnNum and RestTurnNum when a StatusInfo is made from this.
	/// </summary>
	public int				EffectTurns;			// 効果のあるターン数

	public bool				CalcSuccessRate;		// 成功率を計算するか
	public SkillElement		ElementForSuccessRate;	// 成功率計算のための属性
}


public class StatusInfo : EffectInfoBase
{
	public int				DurationTurnNum;		// 効果時間(ターン数)
	/// <summary>
	/// Counts down from DurationTurnNum; only RestTurnNum takes part in CopyFrom and IsEqual.
	/// </summary>
	public int				RestTurnNum;			// 効果のある残りターン数

	public StatusSpriteDisp	Disp;
	

	public StatusInfo()
	{
		Disp = new StatusSpriteDisp();
	}

	// 効果情報から作成する
	public StatusInfo(EffectInfo	effectInfo		// 効果情報
					  )
	{
		if( effectInfo == null ) {
			return;
		}

		// EffectInfo
		this.Effect = effectInfo.Effect;
		this.SourceSkillID = effectInfo.SourceSkillID;
		this.DuringBattle = effectInfo.DuringBattle;
		this.DurationTurnNum = effectInfo.EffectTurns;
		this.RestTurnNum = effectInfo.EffectTurns;
		// Parameter values are added by reference, so an object value is shared with the
		// EffectInfo it came from.
		foreach( KeyValuePair<SkillParameter, object> item in effectInfo.Params ) {
			this.Params.Add(item.Key, item.Value);
		}

		Disp = new StatusSpriteDisp();
	}

	// 状態の初期化
	public void Init()
	{
		// ステータス表示データを初期化する
		if( Disp != null ) {
			Disp.InitSprite(this);
		}
	}

	// 状態の終了
	public void Term()
	{
		// ステータス表示データを終了する
		if( Disp != null ) {
			Disp.TermSprite();
		}
	}

	// スプライトを解放する
	private void TermSprite()
	{
		// ステータス表示データを終了する
		if( Disp != null ) {
			Disp.TermSprite();
		}
	}

	// 状態情報を複製して返す
	public StatusInfo Clone()
	{
		StatusInfo cloneObj = new StatusInfo();
		Debug.Assert(cloneObj != null);
		cloneObj.CopyFrom(this);
		return cloneObj;
	}

	// 状態情報をコピーする
	public void CopyFrom(StatusInfo	statusInfo						// 状態情報
						 )
	{
		Effect = statusInfo.Effect;
		RestTurnNum = statusInfo.RestTurnNum;

		Params.Clear();
		foreach( KeyValuePair<SkillParameter, object> item in statusInfo.Params ) {
			Params.Add(item.Key, item.Value);
		}

		if( Disp != null  &&  statusInfo.Disp != null ) {
			Disp.CopyFrom(statusInfo.Disp);
		}
	}

	// 状態情報をクリアする
	public void Clear()
	{
		// Burn is the value an empty status is reset to; the other EffectInfoBase fields and
		// DurationTurnNum are left as they are.
		Effect = StatusEffect.Burn;
		RestTurnNum = 0;

		Params.Clear();

		if( Disp != null ) {
			Disp.Clear();
		}
	}

	// 状態情報が等しいかどうか
	public bool IsEqual(StatusInfo	statusInfo			// 状態情報
						)
	{
		if( Effect != statusInfo.Effect )				return false;
		if( RestTurnNum != statusInfo.RestTurnNum )		return false;

		if( Params != null  &&  statusInfo.Params != null  ) {
			if( Params.Count != statusInfo.Params.Count )		return false;
			foreach( KeyValuePair<SkillParameter, object> item in Params ) {
				if( ! statusInfo.Params.ContainsKey(item.Key) )		return false;
				// Values are compared with object.Equals, so a boxed int 3 and the string "3" that
				// ParseProgressData stores are not equal.
				if( ! object.Equals(Params[item.Key], statusInfo.Params[item.Key]) )	return false;
			}
		}

		if( Disp != null  &&  statusInfo.Disp != null ) {
			if( ! Disp.IsEqual(statusInfo.Disp) )				return false;
		}

		return true;
	}

	// 効果が永続するかどうか
	public bool IsPermanent()
	{
		// Only a duration of exactly int.MaxValue counts as permanent; for example, 999 turns is
		// not permanent.
		return DurationTurnNum >= int.MaxValue;
	}

	// プログレスデータを取得する
	public System.Collections.IDictionary GetProgressData()
	{
		// 返り値を作成する
		System.Collections.IDictionary data = new Dictionary<string, object>();

		// EffectInfo
		data.Add("effect", Effect.ToString());
		data.Add("source", SourceSkillID);
		data.Add("duringBattle", DuringBattle);

		// StatusInfo
		data.Add("durationTurn", DurationTurnNum);
		data.Add("restTurn", RestTurnNum);

		System.Collections.IDictionary paramList = new Dictionary<string, object>();
		foreach( KeyValuePair<SkillParameter, object> item in Params ) {
			paramList.Add(item.Key.ToString(), item.Value.ToString());
		}
		data.Add("params", paramList);

		// 返り値
		return data;
	}

	// プログレスデータからStatusInfoのデータをparseする
	public void ParseProgressData(	System.Collections.IDictionary	data		// プログレスデータ
								)
	{
		// Each key is optional; a key that is missing or null leaves the current field value
		// unchanged.
		if( data == null ) {
			return;
		}

		// EffectInfo
		if( data.Contains("effect") && data["effect"] != null ) {
			// This parse is case-sensitive, unlike the read in EffectInfoBase.GetParameter.
			this.Effect = (StatusEffect)System.Enum.Parse(typeof(StatusEffect), data["effect"].ToString());
		}
		if( data.Contains("source") && data["source"] != null ) {
			this.SourceSkillID = data["source"].ToString();
		}
		if( data.Contains("duringBattle") && data["duringBattle"] != null ) {
			this.DuringBattle = bool.Parse(data["duringBattle"].ToString());
		}

		// StatusInfo
		if( data.Contains("durationTurn") && data["durationTurn"] != null ) {
			this.DurationTurnNum = int.Parse(data["durationTurn"].ToString());
		}
		if( data.Contains("restTurn") && data["restTurn"] != null ) {
			this.RestTurnNum = int.Parse(data["restTurn"].ToString());
		}

		if( data.Contains("params") && data["params"] != null ) {
			IDictionary paramList = data["params"] as IDictionary;
			if( paramList != null ) {
				// The old parameters are cleared only when a "params" dictionary is present; each
				// value is kept as a string and converted later by the typed getters.
				this.Params.Clear();
				foreach( string key in paramList.Keys ) {
					Params.Add((SkillParameter)System.Enum.Parse(typeof(SkillParameter), key), paramList[key].ToString());
				}
			}
		}
	}
}


/// <summary>
/// Wraps one orb icon; copying, clearing and comparing all go through its display data only.
/// </summary>
public class OrbInfo
{
	public OrbSpriteDisp	Disp = new OrbSpriteDisp();
	

	public OrbInfo()
	{
	}
	
	// オーブ情報の初期化
	public void Init()
	{
		// オーブ表示データを初期化する
		if( Disp != null ) {
			// No info is passed because the orb sprite always uses the same file and anim.
			Disp.InitSprite();
		}
	}

	// オーブ情報の終了
	public void Term()
	{
		// オーブ表示データを終了する
		if( Disp != null ) {
			Disp.TermSprite();
		}
	}

	// オーブ情報を複製して返す
	public OrbInfo Clone()
	{
		OrbInfo cloneObj = new OrbInfo();
		Debug.Assert(cloneObj != null);
		cloneObj.CopyFrom(this);
		return cloneObj;
	}

	// オーブ情報をコピーする
	public void CopyFrom(OrbInfo	orbInfo				// オーブ情報
						 )
	{
		if( Disp != null  &&  orbInfo.Disp != null ) {
			Disp.CopyFrom(orbInfo.Disp);
		}
	}

	// オーブ情報をクリアする
	public void Clear()
	{
		if( Disp != null ) {
			// Only the position is reset; IsGood keeps its value.
			Disp.DispPos = Vector3.zero;
		}
	}

	// オーブ情報が等しいかどうか
	public bool IsEqual(OrbInfo	orbInfo				// オーブ情報
						)
	{
		if( Disp != null  &&  orbInfo.Disp != null ) {
			if( ! Disp.IsEqual(orbInfo.Disp) )				return false;
		}

		return true;
	}
}


/// <summary>
/// Describes an induced effect: the actor and skill that caused it, plus parameters for timing,
/// effect, target and trigger conditions.
/// </summary>
public class InductionInfo
{
	public IBattleActor						SourceActor;							// 引き起こした側のバトルアクター
	public string							SourceSkillID;							// 引き起こした側のスキル(アイテム)ID
	public Dictionary<InductionParameter, object>	Params = new Dictionary<InductionParameter, object>();
	

	public InductionInfo()
	{
	}

	// 誘発情報を複製して返す
	public InductionInfo Clone()
	{
		InductionInfo cloneObj = new InductionInfo();
		Debug.Assert(cloneObj != null);
		cloneObj.CopyFrom(this);
		return cloneObj;
	}

	// 誘発情報をコピーする
	public void CopyFrom(InductionInfo	inductionInfo		// 誘発情報
						 )
	{
		// The actor is shared by reference, and parameter values such as the list from
		// GetStatusList are shared between a clone and its source.
		this.SourceActor = inductionInfo.SourceActor;
		this.SourceSkillID = inductionInfo.SourceSkillID;

		Params.Clear();
		foreach( KeyValuePair<InductionParameter, object> item in inductionInfo.Params ) {
			this.Params.Add(item.Key, item.Value);
		}
	}

	// 現在、指定のパラメータがあるかどうか調べる
	public bool HasParameter(InductionParameter param)
	{
		return Params != null  &&  Params.ContainsKey(param);
	}

	// 発動タイミングを取得
	public InductionTiming GetTiming()
	{
		return GetParameter<InductionTiming>(InductionParameter.Timing);
	}

	// 能力を取得
	public InductionEffect GetEffect()
	{
		return GetParameter<InductionEffect>(InductionParameter.Effect);
	}

	// 対象を取得
	public SkillTarget GetDestination()
	{
		return GetParameter<SkillTarget>(InductionParameter.Dest);
	}

	// 対象の生死状態を取得
	public BattleAliveState GetAliveState()
	{
		return GetParameter<BattleAliveState>(InductionParameter.AliveState);
	}

	// 値を取得
	public float GetValue()
	{
		return GetParameter<float>(InductionParameter.Value);
	}

	// 累積ターン数を取得
	public int GetChargeTurns()
	{
		return GetParameter<int>(InductionParameter.ChargeTurns);
	}

	// 修正対象を取得
	public InductionSubject GetSubject()
	{
		return GetParameter<InductionSubject>(InductionParameter.Subject);
	}

	// 修正対象の修正値を取得
	public SkillTarget GetSubjectModifier()
	{
		return GetParameter<SkillTarget>(InductionParameter.SubjectModifier);
	}

	// 成功率を取得
	public float	GetSuccessRate()
	{
		return GetParameter<float>(InductionParameter.SuccessRate);
	}

	// 発動条件の、アクターを取得
	public SkillTarget GetActor()
	{
		return GetParameter<SkillTarget>(InductionParameter.Actor);
	}

	// 発動条件の、対象を取得
	public SkillTarget GetTarget()
	{
		return GetParameter<SkillTarget>(InductionParameter.Target);
	}

	// 発動条件の、スキル名の種別を取得
	public SkillType GetSkillType()
	{
		return GetParameter<SkillType>(InductionParameter.SkillType);
	}

	// 発動条件の、スキルの属性を取得
	public SkillElement GetElement()
	{
		return GetParameter<SkillElement>(InductionParameter.Element);
	}

	// 発動条件の、状態異常の種類を取得
	public StatusEffect GetStatusEffect()
	{
		return GetParameter<StatusEffect>(InductionParameter.StatusEffect);
	}

	// 発動条件の、アクターと対象(アクターの支援対象か)、どちらかのHPの比率(下限値)を取得
	public float	GetHPRateMin()
	{
		return GetParameter<float>(InductionParameter.HpRateMin);
	}

	// 発動条件の、アクターと対象(アクターの支援対象か)、どちらかのHPの比率(上限値)を取得
	public float	GetHPRateMax()
	{
		return GetParameter<float>(InductionParameter.HpRateMax);
	}

	// 発動条件の、アクターのHPの比率(下限値)を取得
	public float	GetActorHPRateMin()
	{
		return GetParameter<float>(InductionParameter.ActorHpRateMin);
	}

	// 発動条件の、アクターのHPの比率(上限値)を取得
	public float	GetActorHPRateMax()
	{
		return GetParameter<float>(InductionParameter.ActorHpRateMax);
	}

	// 発動条件の、対象のHPの比率(下限値)を取得
	public float	GetTargetHPRateMin()
	{
		return GetParameter<float>(InductionParameter.TargetHpRateMin);
	}

	// 発動条件の、対象のHPの比率(上限値)を取得
	public float	GetTargetHPRateMax()
	{
		return GetParameter<float>(InductionParameter.TargetHpRateMax);
	}

	// 発動条件の、アクターと対象(アクターの支援対象か)、どちらかの戦闘開始時のHPの比率(下限値)を取得
	public float	GetHPRateAtStartActionMin()
	{
		return GetParameter<float>(InductionParameter.HpRateAtStartActionMin);
	}

	// 発動条件の、アクターと対象(アクターの支援対象か)、どちらかの戦闘開始時のHPの比率(上限値)を取得
	public float	GetHPRateAtStartActionMax()
	{
		return GetParameter<float>(InductionParameter.HpRateAtStartActionMax);
	}

	// 発動条件の、アクターの戦闘開始時のHPの比率(下限値)を取得
	public float	GetActorHPRateAtStartActionMin()
	{
		return GetParameter<float>(InductionParameter.ActorHpRateAtStartActionMin);
	}

	// 発動条件の、アクターの戦闘開始時のHPの比率(上限値)を取得
	public float	GetActorHPRateAtStartActionMax()
	{
		return GetParameter<float>(InductionParameter.ActorHpRateAtStartActionMax);
	}

	// 発動条件の、対象の戦闘開始時のHPの比率(下限値)を取得
	public float	GetTargetHPRateAtStartActionMin()
	{
		return GetParameter<float>(InductionParameter.TargetHpRateAtStartActionMin);
	}

	// 発動条件の、対象の戦闘開始時のHPの比率(上限値)を取得
	public float	GetTargetHPRateAtStartActionMax()
	{
		return GetParameter<float>(InductionParameter.TargetHpRateAtStartActionMax);
	}

	// 発動条件の、数量比較の対象を取得
	public InductionSubject GetQuantitySubject()
	{
		return GetParameter<InductionSubject>(InductionParameter.QuantitySubject);
	}

	// 発動条件の、数量比較の種類を取得
	public InductionQuantityType GetQuantityType()
	{
		return GetParameter<InductionQuantityType>(InductionParameter.QuantityType);
	}

	// 発動条件の、数量比較のパーセンテージ値を取得
	public float	GetQuantityPercent()
	{
		return GetParameter<float>(InductionParameter.QuantityPercent);
	}

	// 発動条件の、状態異常グループ値を取得
	public IList	GetStatusList()
	{
		// Returns null when StatusList is absent.
		return GetParameter<IList>(InductionParameter.StatusList);
	}

	// パラメータを取得
	private T GetParameter<T>(InductionParameter	param		// パラメータ
							  )
	{
		if( Params != null  &&  Params.ContainsKey(param) ) {
			return (T)Params[param];
		}
		return default(T);
	}
}

}
