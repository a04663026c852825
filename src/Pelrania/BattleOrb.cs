/*
 * Draws the orb frame sprite, optionally sharing sprite data with another orb. It scales the
 * sprite to the size set on the model and plays animations looked up by type in BattleDataHelper.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// バトルのオーブ（オーブ枠）表示。アニメは BattleDataHelper のオーブアニメ情報に従う
	/// </summary>
	public class BattleOrb : BattleModel
	{
		private const float RES_SIZE = 64.0f;	// 画像の原寸

		public BattleOrb(BattleOrb shareOrb, int layer = 0)
		{
			layer_ = layer;
			isDisp_ = true;
			scale_ = Vector3.one;
			dir_ = Vector3.right;
			CreateSprite(shareOrb, null, layer);
		}

		public override void PreDestroy()
		{
			DestroySprite();
		}

		public void SetParentGameObject(GameObject parentObj)
		{
			if (spr_ != null) { spr_.SetParentGameObject(parentObj); }
		}

		/// ディスプレイ用適正画像サイズ
		public static Vector2 GetSuitableDispSize()
		{
			// Example: with resolution ratio 1 and DPI ratio 1.5, the 64-unit image is shown at
			// 96.
			float size = RES_SIZE / GameConst.GetResolutionRatio() * GameConst.GetDpiRatio();
			return new Vector2(size, size);
		}

		protected override void CreateSprite(BattleModel shareModel, string id, int layer)
		{
			spr_ = new solritor.Sprite(layer);
			spr_.LoadShare("status_icon/aube.uss", (shareModel != null) ? shareModel.GetSprite() : null);
		}

		protected override void SetupSpriteDisp()
		{
			// 大きさに合わせて拡縮
			scale_ = new Vector3(size_.x / RES_SIZE, size_.y / RES_SIZE, 1.0f);
			// Example: a size_ of 32x32 gives a scale of 0.5 on the 64-unit image.
			base.SetupSpriteDisp();
		}

		protected override void StartSpriteAnim(AnimType type, int intpTime)
		{
			// Types without orb animation info are ignored, and curAnimType_ and the running
			// animation stay as they were.
			if (spr_ == null || !BattleDataHelper.IsOrbAnimInfoExistByAnimType(type)) { return; }
			BattleDataHelper.OrbAnimInfo info = BattleDataHelper.SearchOrbAnimInfoByAnimType(type);
			curAnimType_ = type;
			spr_.SetAnimNo(info.animName, intpTime);
			spr_.SetAnimLoop(info.isLoop);
			spr_.RestartAnim();
		}
	}
}
