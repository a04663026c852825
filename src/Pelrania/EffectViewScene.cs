/*
 * Runs an effect viewer. The menu's previous and next buttons step through effect IDs, wrapping at
 * either end, and the play button restarts the current effect. Each Update handles presses first,
 * then forces the menu visible and operable, updates the menu, advances the current Effect at the
 * origin and shows its frame counter. No effect exists until a button is pressed, since Init only
 * picks the first ID.
 */
using UnityEngine;

namespace Pelrania
{
	//------------------------------------------------------------------------------
	//!
	//! 演出ビューワシーンクラス.
	//!
	//------------------------------------------------------------------------------
	public class EffectViewScene
	{
		//------------------------------------------------------------------------------
		//!
		//! 更新.
		//!
		//------------------------------------------------------------------------------
		public void Update()
		{
			// Handled before the menu and effect updates, so a press recreates the effect before
			// this frame's drawing and counter.
			ProcOperate();

			//----------------------------
			// ★常時表示.
			//----------------------------
			menu_.SetDisp(true);
			menu_.SetOperate(true);

			menu_.Update();
			SetupDisp();
			SetupMenuControlMessage();
		}

		//------------------------------------------------------------------------------
		//!
		//! 初期化.
		//!
		//------------------------------------------------------------------------------
		public void Init()
		{
			// Starts at the first ID of the range that AddEffectIDValue wraps within.
			effectID_ = EffectID.effect_SlashAttack;

			menu_ = new EffectViewMenu();
			menu_.Init();

			SetupMenuValueMessage();
			// effect_ is still null here, so nothing is drawn until ProcOperate creates an effect.
			SetupDisp();
		}

		//------------------------------------------------------------------------------
		//!
		//! 破棄.
		//!
		//------------------------------------------------------------------------------
		public void Term()
		{
			menu_.Term();
			menu_ = null;
		}

		//------------------------------------------------------------------------------
		//!
		//! 操作処理.
		//!
		//------------------------------------------------------------------------------
		private void ProcOperate()
		{
			bool	isDecide = false;
			// The inclusive bound walks all three BTN_ID values from EFFECTID_PREV to
			// CONTROL_PLAY.
			for (int i = 0; i <= (int)(EffectViewMenu.BTN_ID.CONTROL_PLAY); ++i) {
				if (menu_.IsButtonDecide((EffectViewMenu.BTN_ID)i)) {
					// Clears every button's press before acting, so the same press is not seen
					// again next frame.
					menu_.ResetAllButton();

					isDecide = true;
					switch ((EffectViewMenu.BTN_ID)i) {
					case EffectViewMenu.BTN_ID.EFFECTID_PREV:
						AddEffectIDValue(-1);
						break;
					case EffectViewMenu.BTN_ID.EFFECTID_NEXT:
						AddEffectIDValue(+1);
						break;
					case EffectViewMenu.BTN_ID.CONTROL_PLAY:
						// A zero step keeps the ID but still destroys and recreates the effect,
						// which restarts it.
						AddEffectIDValue(0);
						break;
					default:
						break;
					}

					// Refreshes the name text after any press, since the ID may have changed.
					SetupMenuValueMessage();
				}
			}
		}

		//------------------------------------------------------------------------------
		//!
		//! 演出ID加算.
		//!
		//------------------------------------------------------------------------------
		private void AddEffectIDValue(int diff)
		{
			EffectID	info = effectID_;
			// Steps one ID at a time and wraps at each step. At effect_SlashAttack with diff -1,
			// the decrement falls below the range and becomes effect_RunB; at effect_RunB with +1
			// it becomes effect_SlashAttack. A diff of 0 leaves the ID unchanged.
			if (diff < 0) {
				for (int i = 0; i < (-diff); ++i) {
					info--;
					if (info < EffectID.effect_SlashAttack) {
						info = EffectID.effect_RunB;
					}
				}
			} else if (diff > 0) {
				for (int i = 0; i < (+diff); ++i) {
					info++;
					if (info > EffectID.effect_RunB) {
						info = EffectID.effect_SlashAttack;
					}
				}
			}
			effectID_ = info;

			// The previous effect gets PreDestroy before its reference is replaced, so one effect
			// is live at a time.
			if (effect_ != null) {
				effect_.PreDestroy();
				effect_ = null;
			}

			effect_ = new Effect(effectID_ , 0);
			solritor.Debug.Assert(effect_ != null);
			effect_.StartMove(null);
		}

		//------------------------------------------------------------------------------
		//!
		//! メニューのメッセージ設定.
		//!
		//------------------------------------------------------------------------------
		private void SetupMenuValueMessage()
		{
			EffectDataHelper.EffectInfo info = EffectDataHelper.SearchEffectInfoByEffectID(effectID_);

			menu_.SetValueMessage(EffectViewMenu.PROP_ID.EFFECTID,	info.animFileName);
		}

		//------------------------------------------------------------------------------
		//!
		//! メニューのメッセージ設定.
		//!
		//------------------------------------------------------------------------------
		private void SetupMenuControlMessage()
		{
			int frameNum		= 0;
			int frameNumMax		= 0;
			if (effect_ != null && effect_.GetSprite() != null) {
				// The current frame is truncated to int, giving text such as 12/40; with no effect
				// or no sprite the text reads 0/0.
				frameNum		= (int)(effect_.GetSprite().GetAnimCurrentFrame());
				frameNumMax		= effect_.GetSprite().GetAnimFrame();
			}
			menu_.SetValueMessage(EffectViewMenu.PROP_ID.CONTROL, frameNum.ToString() + "/" + frameNumMax.ToString());
		}

		//------------------------------------------------------------------------------
		//!
		//! 表示制御.
		//!
		//------------------------------------------------------------------------------
		private void SetupDisp()
		{
			if (effect_ != null) {
				// Reset to the origin at 0.75 scale every frame, before the effect's own Update.
				Vector3	pos = new Vector3(0.0f, 0.0f, 0.0f);
				effect_.SetPos(pos);
				effect_.SetScale(new Vector3(0.75f, 0.75f, 1.0f));

				effect_.Update();
			}
		}
	
		//! メニュー.
		EffectViewMenu				menu_;

		//! 演出.
		Effect						effect_;
		
		//! 演出ID.
		EffectID					effectID_;
	}
}
