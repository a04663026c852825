/*
 * Effect wraps one sprite that plays a single non-looping animation and hides itself when the
 * animation ends. EffectManager pools Effects per EffectID in a static dictionary and advances
 * every pooled effect each frame from its MonoBehaviour Update. Play reuses a pooled effect that
 * is not moving, or grows the pool by one, so a returned handle goes back into circulation as soon
 * as its animation ends. The pool is static and outlives any single component; OnDestroy of the
 * registered instance releases every sprite and empties it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 演出 1 個分 (solritor スプライト "effect/<アニメファイル名>.uss" を再生する)
	/// </summary>
	public class Effect
	{
		EffectID effectID_;
		solritor.Sprite spr_;
		bool isMoving_;

		public Effect(EffectID effectID, int layer)
		{
			effectID_ = effectID;
			spr_ = new solritor.Sprite(layer);
			// 補助表に無い ID (魔法の着弾 of_*) は ID 名のファイル
			EffectDataHelper.EffectInfo info = EffectDataHelper.SearchEffectInfoByEffectID(effectID);
			// When the lookup returns an entry for a different ID, the file name falls back to the
			// enum name, so of_fire loads "effect/of_fire.uss".
			spr_.Load("effect/" + (info.effectID == effectID ? info.animFileName : effectID.ToString()) + ".uss");
			spr_.SetDisp(false);
		}

		public void PreDestroy()
		{
			if (spr_ != null) {
				spr_.PreDestroy(false);
				spr_ = null;
			}
		}

		public solritor.Sprite GetSprite() { return spr_; }
		public bool IsMoving() { return isMoving_; }

		// 再生開始 (animName 省略時は先頭のアニメ)
		public void StartMove(string animName)
		{
			if (string.IsNullOrEmpty(animName)) {
				spr_.SetAnimNo(0);
			} else {
				spr_.SetAnimNo(animName);
			}
			spr_.SetAnimLoop(false);
			spr_.RestartAnim();
			spr_.SetDisp(true);
			// The sprite's load state decides whether Update will advance the effect; if loading
			// failed, Update skips it and Play treats it as free.
			isMoving_ = spr_.IsLoaded();	// データの無い演出は再生しない
		}

		public void SetPos(Vector3 pos) { spr_.SetPos(pos); }
		public void SetRot(Vector3 rot) { spr_.SetRot(rot); }
		public void SetScale(Vector3 scale) { spr_.SetScale(scale); }

		public void Update()
		{
			if (!isMoving_) {
				return;
			}
			// Advances the animation by frames at a 60 fps rate, so a frame that takes 1/30 s
			// moves it 2 frames.
			spr_.TickAnim(60.0f * Time.deltaTime, false);
			spr_.Update();
			if (spr_.IsAnimEnd()) {
				// From here on, Play can hand this effect out again.
				isMoving_ = false;
				spr_.SetDisp(false);
			}
		}
	}

	/// <summary>
	/// 演出管理 (シーンの "EffectManager" オブジェクト)。演出を ID 毎に作り置きし、再生中のものを毎フレーム進める
	/// </summary>
	public class EffectManager : MonoBehaviour
	{
		static EffectManager instance_;
		static Dictionary<EffectID, List<Effect>> g_effects = new Dictionary<EffectID, List<Effect>>();

		void Awake() { instance_ = this; }

		void OnDestroy()
		{
			// Only the registered manager clears the shared pool, so destroying a second manager
			// object leaves the pool of the active one intact.
			if (instance_ == this) {
				DestroyEffectsWithoutInit();
				instance_ = null;
			}
		}

		void Update()
		{
			foreach (List<Effect> list in g_effects.Values) {
				foreach (Effect effect in list) {
					effect.Update();
				}
			}
		}

		// 同時に再生する数だけ作り置き
		public static void CreateEffects(EffectID effectID, int num)
		{
			List<Effect> list;
			if (!g_effects.TryGetValue(effectID, out list)) {
				list = new List<Effect>();
				g_effects.Add(effectID, list);
			}
			// The pool only grows; passing a num smaller than the current count leaves it
			// unchanged.
			while (list.Count < num) {
				list.Add(new Effect(effectID, 0));
			}
		}

		public static void DestroyEffectsWithoutInit()
		{
			foreach (List<Effect> list in g_effects.Values) {
				foreach (Effect effect in list) {
					effect.PreDestroy();
				}
			}
			g_effects.Clear();
		}

		public static Effect Play(EffectID effectID, Vector3 pos)
		{
			return Play(effectID, pos, Vector3.zero, Vector3.one);
		}

		// 再生していない演出を使う (全て再生中なら 1 個追加)。管理オブジェクトが無ければ null
		public static Effect Play(EffectID effectID, Vector3 pos, Vector3 rot, Vector3 scale)
		{
			// Without a manager in the scene, nothing is created and the caller gets null.
			if (instance_ == null) {
				return null;
			}
			// Ensures the list exists and holds at least one entry, so the indexer on the next
			// line cannot throw.
			CreateEffects(effectID, 1);
			List<Effect> list = g_effects[effectID];
			// Takes the first idle effect in list order.
			Effect effect = list.Find(e => !e.IsMoving());
			if (effect == null) {
				effect = new Effect(effectID, 0);
				list.Add(effect);
			}
			effect.SetPos(pos);
			effect.SetRot(rot);
			effect.SetScale(scale);
			effect.StartMove(null);
			return effect;
		}
	}
}

/// <summary>
/// 演出 ID (effect_SlashAttack..effect_RunB は演出ビューワが順に巡る範囲)
/// </summary>
public enum EffectID
{
	None = -1,
	effect_SlashAttack,
	effect_SlashStrongAttack,
	effect_SlashDoubleAttack,
	effect_CrushAttack,
	effect_CrushStrongAttack,
	effect_CrushDoubleAttack,
	effect_FireSingle,
	effect_FireAll,
	effect_IceSingle,
	effect_IceAll,
	effect_ThunderSingle,
	effect_ThunderAll,
	effect_PoisonSingle,
	effect_PoisonAll,
	effect_MindSingle,
	effect_MindAll,
	effect_CurseSingle,
	effect_CurseAll,
	effect_HealSingle,
	effect_CureStatusSingle,
	effect_BuffSingle,
	effect_Collect,
	effect_Mug,
	effect_RunA,
	effect_RunB,
	// 魔法の着弾
	of_fire,
	of_fire_all,
	of_ice,
	of_ice_all,
	of_thunder,
	of_thunder_all,
	of_poison,
	of_poison_all,
	of_mental,
	of_mental_all,
	of_curse,
	of_curse_all,
}
