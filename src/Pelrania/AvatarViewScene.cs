using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// アバタービューワシーン: モーションと体・左手・右手の装備を切り替えてアバターモデルを見る
	/// </summary>
	public class AvatarViewScene
	{
		const int MOTION_TYPE_NUM = (int)BattleModel.AnimType.Num;

		AvatarViewMenu menu_;
		PlayerData player_;
		AvatarModel model_;
		BattleModel.AnimType animType_;
		// 装備 ID の候補 (先頭は装備なし) と選択位置: 体・左手・右手
		List<string>[] equipIDs_;
		int[] equipIndexes_;
		static readonly PlayerEquipSlot[] g_slots = { PlayerEquipSlot.Body, PlayerEquipSlot.LeftHand, PlayerEquipSlot.RightHand };

		public void Init()
		{
			menu_ = new AvatarViewMenu();
			menu_.Init();

			player_ = new PlayerData();
			equipIDs_ = new List<string>[g_slots.Length];
			equipIndexes_ = new int[g_slots.Length];
			for (int i = 0; i < g_slots.Length; i++) {
				equipIDs_[i] = new List<string>() { string.Empty };
			}
			foreach (string id in DataLoader.GetIDList<EquipmentItemData>()) {
				equipIDs_[EquipmentData.IsArmor(id) ? 0 : EquipmentData.IsShield(id) ? 1 : 2].Add(id);
			}

			animType_ = BattleModel.AnimType.Wait;
			model_ = new AvatarModel(player_, null, 0);
			model_.StartAnim(animType_);
			SetupMenuValueMessage();
		}

		public void Term()
		{
			model_.PreDestroy();
			model_ = null;
			menu_.Term();
			menu_ = null;
		}

		public void Update()
		{
			ProcOperate();

			menu_.SetDisp(true);
			menu_.SetOperate(true);
			menu_.Update();

			model_.SetPos(new Vector3(0.0f, -120.0f, 0.0f));
			model_.SetScale(Vector3.one);
			model_.Update();

			int frame = 0, maxFrame = 0;
			if (model_.GetSprite() != null) {
				frame = (int)model_.GetSprite().GetAnimCurrentFrame();
				maxFrame = model_.GetSprite().GetAnimFrame();
			}
			menu_.SetValueMessage(AvatarViewMenu.PROP_ID.CONTROL, frame + "/" + maxFrame);
		}

		void ProcOperate()
		{
			for (int i = 0; i < (int)AvatarViewMenu.BTN_ID.NUM; i++) {
				AvatarViewMenu.BTN_ID id = (AvatarViewMenu.BTN_ID)i;
				if (!menu_.IsButtonDecide(id)) {
					continue;
				}
				menu_.ResetAllButton();
				int diff = (i % 2 == 0) ? -1 : +1;		// 前・次の組
				if (id == AvatarViewMenu.BTN_ID.CONTROL_PLAY) {
					AddMotionValue(0);
				} else if (id <= AvatarViewMenu.BTN_ID.MOTION_NEXT) {
					AddMotionValue(diff);
				} else {
					AddEquipValue(i / 2 - 1, diff);
				}
				SetupMenuValueMessage();
			}
		}

		// モーションを増減する (モデルアニメ情報のある種類だけを巡る、0 は再生し直し)
		void AddMotionValue(int diff)
		{
			int value = (int)animType_;
			if (diff != 0) {
				do {
					value = (value + diff + MOTION_TYPE_NUM) % MOTION_TYPE_NUM;
				} while (!PlayerDataHelper.IsModelAnimInfoExistByAnimType((BattleModel.AnimType)value));
			}
			animType_ = (BattleModel.AnimType)value;
			model_.StartAnim(animType_);
		}

		// 装備を増減して着せ替える
		void AddEquipValue(int part, int diff)
		{
			int num = equipIDs_[part].Count;
			equipIndexes_[part] = (equipIndexes_[part] + diff + num) % num;
			EquipmentData equip = new EquipmentData(equipIDs_[part][equipIndexes_[part]], string.Empty);
			equip.CompleteProperty();
			player_.SetEquip(g_slots[part], equip);
			model_.RefreshEquipment(player_);
			model_.StartAnim(animType_);
		}

		void SetupMenuValueMessage()
		{
			menu_.SetValueMessage(AvatarViewMenu.PROP_ID.MOTION, PlayerDataHelper.SearchModelAnimInfoByAnimType(animType_).animName);
			for (int i = 0; i < g_slots.Length; i++) {
				menu_.SetValueMessage(AvatarViewMenu.PROP_ID.BODY + i, equipIDs_[i][equipIndexes_[i]]);
			}
		}
	}
}
