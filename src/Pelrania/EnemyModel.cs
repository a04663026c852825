/*
 * Builds the battle model of one enemy. It loads the sprite named after the enemy ID, sharing data
 * with another model when one is given, and parents the sprite under a new root GameObject. It
 * then attaches a shadow scaled to enemy proportions and, when the base class asks for them, a hit
 * area and a drop-item icon. PreDestroy tears these down in reverse: hit area, shadow, sprite, and
 * then the root object.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// 敵 (モンスター) のモデル: 敵 ID のアセットバンドル内のスプライト "<敵ID>/<敵ID>.uss"
	/// </summary>
	public class EnemyModel : BattleModel
	{
		/// <summary>
		/// The shadow's X and Y scale factors relative to the sprite.
		/// </summary>
		const float SHADOW_SCALE_RATIO_X = 1.875f;
		const float SHADOW_SCALE_RATIO_Y = 0.46875f;

		GameObject rootGameObject_;

		public EnemyModel(EnemyData enemy, EnemyModel shareModel, int layer = 0)
		{
			layer_ = layer;
			isDisp_ = true;
			isShadowDisp_ = true;
			pos_ = Vector3.zero;
			dir_ = Vector3.zero;
			scale_ = Vector3.one;
			// The sprite must exist before CreateShadow, because the shadow is built around spr_.
			CreateSprite(shareModel, enemy.EnemyID, layer);
			CreateShadow(shareModel);
		}

		public override void PreDestroy()
		{
			DestroyAtari();
			DestroyShadow();
			DestroySprite(false);
			// Unity's object truth test is also false for an object that has already been
			// destroyed.
			if (rootGameObject_) {
				Object.Destroy(rootGameObject_);
				rootGameObject_ = null;
			}
		}

		// 親子付け用のルート
		public GameObject GetGameObject() { return rootGameObject_; }

		protected override void CreateSprite(BattleModel shareModel, string id, int layer)
		{
			base.CreateSprite(shareModel, id, layer);
			// An ID of X loads "X/X.uss"; with no share model, null is passed as the shared
			// sprite.
			spr_.LoadShare(id + "/" + id + ".uss", shareModel != null ? shareModel.GetSprite() : null, string.Empty);
			spr_.SetPosZIntervalPerIndex(INTV_PER_IDX);
			spr_.SetPosZIntervalPerPriority(INTV_PER_PRIO);
			spr_.SetAnimNo(0);
			spr_.Update();
			// Assigning the layer number to the root GameObject puts it on that Unity layer.
			rootGameObject_ = new GameObject("Enemy:" + id);
			rootGameObject_.layer = layer;
			spr_.SetParentGameObject(rootGameObject_);
		}

		protected override void StartSpriteAnim(AnimType type, int intpTime)
		{
			// Animation types without an entry leave the current animation and curAnimType_
			// unchanged.
			if (spr_ == null || !EnemyDataHelper.IsModelAnimInfoExistByAnimType(type)) {
				return;
			}
			EnemyDataHelper.ModelAnimInfo info = EnemyDataHelper.SearchModelAnimInfoByAnimType(type);
			spr_.SetAnimNo(info.animName, intpTime);
			spr_.SetAnimLoop(info.isLoop);
			spr_.RestartAnim();
			curAnimType_ = type;
		}

		protected override void CreateShadow(BattleModel shareModel, solritor.Sprite shareSpr = null)
		{
			shadow_ = (shareModel != null) ? new AvatarShadow(spr_, shareModel.GetShadow()) : new AvatarShadow(spr_);
			shadow_.SetScaleRatio(new Vector3(SHADOW_SCALE_RATIO_X, SHADOW_SCALE_RATIO_Y, 1.0f));
		}

		protected override void CreateAtari(BattleModel shareModel, int layer)
		{
			DestroyAtari();
			atari_ = new AvatarAtari(spr_, (shareModel != null ? shareModel.GetAtari() : null), layer);
			// The hit box is 128 wide and 288 tall; the offset of 144 is half its height.
			atari_.SetPos(new Vector3(0.0f, 144.0f, 0.0f));
			atari_.SetSize(new Vector2(128.0f, 288.0f));
		}

		// ドロップ品のアイコン (味方と同じ作り)
		protected override void CreateItemIcon(int layer)
		{
			DestroyItemIcon();
			// The icon is made with null, 32 by 32 and clickable on the given layer.
			itemIcon_ = new ShopStockItemIcon(null);
			itemIcon_.SetLayer(layer);
			itemIcon_.SetSize(new Vector2(32, 32));
			itemIcon_.SetButtonUse(true);
		}
	}
}
