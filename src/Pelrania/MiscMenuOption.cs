/*
 * Builds and refreshes an options menu on top of MiscMenuBase, covering a title, Facebook login,
 * notifications, BGM, volume and battle-log speed. ListInit fills the base's button, message and
 * secondary-message dictionaries keyed by BTN_ID. Init seeds toggle and operate flags from the
 * Facebook, notification, sound and battle-log state, and each Update passes the static Layout
 * grid to SetupButtonDisp. SetupButtonDisp walks Layout row by row, reading per-button state from
 * btnInfos_. For each entry it sets input, position, size, animations and colour, and redraws text
 * only when the canvas size or the volume changes. Term deletes the UI objects and nulls
 * btnInfos_, after which SetupButtonDisp returns at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Each inner array of Layout is one screen row, and its length sets how many equal-width
	/// columns that row is split into; the volume row and the battle-log option row have three,
	/// every other row one.
	/// </summary>
	public class MiscMenuOption : MiscMenuBase
	{
		//ボタンの配置
		static BTN_ID[][] Layout =
		{
			new BTN_ID[]
			{
				BTN_ID.MENU_TITLE,
			},
			new BTN_ID[]
			{
				BTN_ID.FACEBOOK_LOG_IN_OUT,
			},
			new BTN_ID[]
			{
				BTN_ID.NOTIFICATIONS_ON_OFF,
			},
			new BTN_ID[]
			{
				BTN_ID.BGM_ON_OFF,
			},
			new BTN_ID[]
			{
				BTN_ID.VOLUME_DOWN, BTN_ID.VOLUME_LABEL, BTN_ID.VOLUME_UP,
			},
			new BTN_ID[]
			{
				BTN_ID.BATTLE_LOG_SPEED_LABEL,
			},
			new BTN_ID[]
			{
				BTN_ID.BATTLE_LOG_SLOW, BTN_ID.BATTLE_LOG_FAST, BTN_ID.BATTLE_LOG_NONE,
			},
		};

		//---------------------------------------------------------------------
		protected override void ListInit()
		{
			// Every entry shares the same build arguments except the window name. SetupButtonDisp
			// indexes this dictionary by btnId for animNoOn_, animNoOff_ and animNoDisable_
			// whenever a button is not toggled, so a Layout ID that reaches that point without an
			// entry here throws KeyNotFoundException.
			g_infoList = new Dictionary<BTN_ID, UIWindowButtonBuildInfo>
			{
				{ BTN_ID.MENU_TITLE, new UIWindowButtonBuildInfo("WinMMOptionTitle",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.FACEBOOK_LOG_IN_OUT, new UIWindowButtonBuildInfo("WinMMFbLogInOut",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.NOTIFICATIONS_ON_OFF, new UIWindowButtonBuildInfo("WinMMNotificationsOnOff",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.BGM_ON_OFF, new UIWindowButtonBuildInfo("WinMMBGMOnOff",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.VOLUME_DOWN, new UIWindowButtonBuildInfo("WinMMVolumeDown",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.VOLUME_LABEL, new UIWindowButtonBuildInfo("WinMMVolume",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.VOLUME_UP, new UIWindowButtonBuildInfo("WinMMVolumeUp",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.BATTLE_LOG_SPEED_LABEL, new UIWindowButtonBuildInfo("WinMMBattleLogSpeedLabel",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit") },
				{ BTN_ID.BATTLE_LOG_SLOW, new UIWindowButtonBuildInfo("WinMMBattleLogSlow",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit") },
				{ BTN_ID.BATTLE_LOG_FAST, new UIWindowButtonBuildInfo("WinMMBattleLogFast",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit") },
				{ BTN_ID.BATTLE_LOG_NONE, new UIWindowButtonBuildInfo("WinMMBattleLogNone",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit") },
			};

			// Primary text for each ID; SetupButtonDisp draws dispString_ from here into msgCtrl,
			// and for VOLUME_LABEL it first replaces any "$0" with the current volume.
			g_msgInfoList = new Dictionary<BTN_ID, UIMessageBuildInfo>
			{
				{
					BTN_ID.MENU_TITLE, new UIMessageBuildInfo(
					"MsgMMOptionTitle", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Option", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.FACEBOOK_LOG_IN_OUT, new UIMessageBuildInfo(
					"MsgMMFbLogin", Vector3.zero, Vector2.zero, "MES_Misc_Menu_FacebookLogin", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.NOTIFICATIONS_ON_OFF, new UIMessageBuildInfo(
					"MsgMMNotificationsOn", Vector3.zero, Vector2.zero, "MES_Misc_Menu_NotificationsOn", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.BGM_ON_OFF, new UIMessageBuildInfo(
					"MsgMMBGMOn", Vector3.zero, Vector2.zero, "MES_Misc_Menu_BGMOn", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.VOLUME_DOWN, new UIMessageBuildInfo(
					"MsgMMVolumeDown", Vector3.zero, Vector2.zero, "MES_Misc_Menu_VolumeDown", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.VOLUME_LABEL, new UIMessageBuildInfo(
					"MsgMMVolumeLabel", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Volume", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.VOLUME_UP, new UIMessageBuildInfo(
					"MsgMMVolumeUp", Vector3.zero, Vector2.zero, "MES_Misc_Menu_VolumeUp", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.BATTLE_LOG_SPEED_LABEL, new UIMessageBuildInfo(
					"MsgMMBattleLogSpeedLabel", Vector3.zero, Vector2.zero, "MES_Misc_Menu_BattleLogSpeed" , TextMng.TextSetID.Game)
				},
				{
					BTN_ID.BATTLE_LOG_SLOW, new UIMessageBuildInfo(
					"MsgMMBattleLogSlow", Vector3.zero, Vector2.zero, "MES_Misc_Menu_BattleLogSlow", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.BATTLE_LOG_FAST, new UIMessageBuildInfo(
					"MsgMMBattleLogFast", Vector3.zero, Vector2.zero, "MES_Misc_Menu_BattleLogFast", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.BATTLE_LOG_NONE, new UIMessageBuildInfo(
					"MsgMMBattleLogNone", Vector3.zero, Vector2.zero, "MES_Misc_Menu_BattleLogNone", TextMng.TextSetID.Game)
				},
			};

			//膿表示するメッセージ情報
			g_secondaryMsgInfoList = new Dictionary<BTN_ID, UIMessageBuildInfo>
			{
				{
					BTN_ID.FACEBOOK_LOG_IN_OUT, new UIMessageBuildInfo(
					"MsgMMFbLogout", Vector3.zero, Vector2.zero, "MES_Misc_Menu_FacebookLogout", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.NOTIFICATIONS_ON_OFF, new UIMessageBuildInfo(
					"MsgMMNotificationsOff", Vector3.zero, Vector2.zero, "MES_Misc_Menu_NotificationsOff", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.BGM_ON_OFF, new UIMessageBuildInfo(
					"MsgMMBGMOff", Vector3.zero, Vector2.zero, "MES_Misc_Menu_BGMOff", TextMng.TextSetID.Game)
				},
			};
		}
			
		//---------------------------------------------------------------------
		//ここから先は基本不変
		//---------------------------------------------------------------------
			
		public override void Update()
		{
			// Layout is recomputed on every call, so sizes and positions follow resolution changes
			// without reinitialising.
			SetupButtonDisp(Layout);
		}

		//初期化
		protected override void Init()
		{
			base.Init();

			//ボタンの表示を最新の情報に更新
			//ボタンを押せる状態にするかどうか
			SetButtonToggle(BTN_ID.FACEBOOK_LOG_IN_OUT, !FacebookServiceLocator.GetService().IsLoggedIn);
			// When a button's isToggle is true and it has a secondary message control,
			// SetupButtonDisp shows the g_secondaryMsgInfoList text in place of the primary one
			// and pins all three animations to 2.
			SetButtonToggle(BTN_ID.NOTIFICATIONS_ON_OFF, !NotificationServiceLocator.GetService().IsEnabled);
			SetButtonToggle(BTN_ID.BGM_ON_OFF, !SoundManager.IsBGMOn);

			// Radio-style selection: the button matching the current speed is made inoperable and
			// toggled, and the other two stay operable and untoggled. For example, with speed
			// Fast, BATTLE_LOG_FAST gets operate false and toggle true, while SLOW and NONE get
			// operate true and toggle false.
			SetButtonOperate(BTN_ID.BATTLE_LOG_SLOW, (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.Slow));
			SetButtonOperate(BTN_ID.BATTLE_LOG_FAST, (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.Fast));
			SetButtonOperate(BTN_ID.BATTLE_LOG_NONE, (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.None));

			// These IDs have no g_secondaryMsgInfoList entry, so here the toggle only fixes the
			// animations to 2 rather than swapping text.
			SetButtonToggle(BTN_ID.BATTLE_LOG_SLOW, BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.Slow );
			SetButtonToggle(BTN_ID.BATTLE_LOG_FAST, BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.Fast );
			SetButtonToggle(BTN_ID.BATTLE_LOG_NONE, BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.None );

		}

		//-----------------------------------------------------------------

		//データ解放
		void Term()
		{
			// Message lists go first, then buttons. Nulling btnInfos_ afterwards is what makes
			// later SetupButtonDisp calls exit at their first check.
			UIMng.GetInstance().DeleteMessageList(g_secondaryMsgInfoList.Values);
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList.Values);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList.Values);


			if (btnInfos_ != null)
			{
				btnInfos_.Clear();
				btnInfos_ = null;
			}
		}

		//ボタンの処理
		void SetupButtonDisp(BTN_ID[][] layout)
		{
			// Nothing is drawn or queried after Term or before btnInfos_ exists.
			if (btnInfos_ == null)
			{
				return;
			}
			
			// Input stays off while a login or logout is in flight, and the toggle is re-read on
			// every call so the label follows login changes made while the menu is open.
			SetButtonOperate(BTN_ID.FACEBOOK_LOG_IN_OUT, !(FacebookServiceLocator.GetService().IsLoggingIn || FacebookServiceLocator.GetService().IsLoggingOut));
			SetButtonToggle(BTN_ID.FACEBOOK_LOG_IN_OUT, !FacebookServiceLocator.GetService().IsLoggedIn);

			for (int i = 0; i < layout.Length; ++i)
			{
				BTN_ID[] line = layout[i];
				for (int j = 0; j < line.Length; ++j)
				{
					BTN_ID btnId = line[j];

					//前処理
					if (!btnInfos_.ContainsKey(btnId))
					{
						continue;
					}
					
					BtnInfo btnInfo = btnInfos_[btnId];
					UIWindowButtonCtrl btnCtrl = btnInfo.btnCtrl;
					UIMessageCtrl msgCtrl;
					UIMessageCtrl secondaryMsgCtrl;

					// When toggled, the secondary control becomes the one shown and the primary is
					// hidden further down; otherwise the roles stay as built.
					if ( ( btnInfo.secondaryMsgCtrl != null ) && ( true == btnInfo.isToggle ) )
					{
						msgCtrl = btnInfo.secondaryMsgCtrl;
						secondaryMsgCtrl = btnInfo.msgCtrl;
					}
					else
					{
						msgCtrl = btnInfo.msgCtrl;
						secondaryMsgCtrl = btnInfo.secondaryMsgCtrl;
					}

					// Entries without both a button and the control to be shown are skipped
					// entirely, keeping whatever state they last had.
					if ((btnCtrl == null) || (msgCtrl == null))
					{
						continue;
					}

					//表示や反応するかどうかの情報を合成
					bool isDisp = isDisp_ && btnInfo.isDisp;
					bool isOperate = isOperate_ && btnInfo.isOperate;
					// Counts as pressed if UIMng currently focuses this button or the stored
					// isPress flag is set; this picks both the off animation and the text colour.
					bool isPress = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || (btnInfo.isPress);
					// Label rows keep their text, drawn in black, but their button frame is hidden
					// and takes no input.
					bool isNotBtn =
						(btnId == BTN_ID.VOLUME_LABEL)
						|| (btnId == BTN_ID.MENU_TITLE)
						|| (btnId == BTN_ID.BATTLE_LOG_SPEED_LABEL)
						;

					//ステータスによって表示を変更
					//描画及びタップ反応の有無
					btnCtrl.SetDisp(isDisp && !isNotBtn);
					btnCtrl.SetInput(isOperate && !isNotBtn);
					// The explicit cast requires the current sequence to be a TownSeqObj; crtSeq
					// is only used in the BGM branch below.
					TownSeqObj crtSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					if (isOperate)
					{
						// With BGM off, this overrides the input set above: the BGM button accepts
						// taps only when the current sequence's BGM is not playing.
						if ((btnId == BTN_ID.BGM_ON_OFF) && (!SoundManager.IsBGMOn))
						{
							if (SoundManager.IsPlaying(crtSeq.GetBGM()) == false)
							{
								btnCtrl.SetInput(true);
							}
							else
							{
								btnCtrl.SetInput(false);
							}
						}
					}

					//座標や大きさなどを更新
					Vector3 btnPos = GetButtonSuitableDispPos(layout, i, j);
					Vector2 btnSize = GetButtonSuitableDispSize(layout, i, j);

					btnCtrl.SetPos(btnPos);
					btnCtrl.SetSize(btnSize);

					//ボタンのサイズに合わせて文字を表示
					//ボタンのアニメーションをフォーカスを受け取っているかどうかに応じて変える & 押せないアニメーション
					if (btnInfo.isToggle)
					{
						// Toggled buttons show animation 2 in every state, whatever the press or
						// operate flags are.
						btnCtrl.SetOffAnimNo(2);
						btnCtrl.SetOnAnimNo(2);
						btnCtrl.SetDisableAnimNo(2);
					}
					else
					{
						btnCtrl.SetOffAnimNo(isPress ? g_infoList[btnId].animNoOn_ : g_infoList[btnId].animNoOff_);
						btnCtrl.SetOnAnimNo(g_infoList[btnId].animNoOn_);
						// If the whole menu is inoperable but this button alone would be operable,
						// it shows its off animation rather than its disable one.
						btnCtrl.SetDisableAnimNo((!isOperate_ && btnInfo.isOperate) ? g_infoList[btnId].animNoOff_ : g_infoList[btnId].animNoDisable_);
					}

					// A decided press is cleared right away; nothing in this method reacts to the
					// decision itself.
					if (btnCtrl.IsDecide())
					{
						btnCtrl.Reset();
					}

					//メッセージ表示
					Vector3 msgPos = GetMessageSuitableDispPos(layout, i, j);
					Vector2 msgSize;
					// Three size factors: 2.0 for general entries, 1.0 for VOLUME_LABEL and the
					// three speed options, and 2.3 only for BATTLE_LOG_SPEED_LABEL, the one ID
					// that falls through both tests.
					if ((btnId != BTN_ID.VOLUME_LABEL) && (btnId != BTN_ID.BATTLE_LOG_SPEED_LABEL) &&
					    (btnId != BTN_ID.BATTLE_LOG_SLOW) && (btnId != BTN_ID.BATTLE_LOG_FAST) &&
					    (btnId != BTN_ID.BATTLE_LOG_NONE))
					{
						msgSize = GetMessageSuitableDispSize(layout, i, j, 2.0f);
					}
					else if ((btnId == BTN_ID.VOLUME_LABEL) || (btnId == BTN_ID.BATTLE_LOG_SLOW) ||
					         (btnId == BTN_ID.BATTLE_LOG_FAST) || (btnId == BTN_ID.BATTLE_LOG_NONE))
					{
						msgSize = GetMessageSuitableDispSize(layout, i, j, 1.0f);
					}
					else
					{
						msgSize = GetMessageSuitableDispSize(layout, i, j, 2.3f);
					}

					//原点を真ん中に出来ないので、スケールを小さくして見た目の大きさを調整
					float suitableScale = btnSize.y / 64.0f;
					Vector2 suitableSize = msgSize / suitableScale;	//上の処理を行うと生じるズレを打ち消す為の表示サイズ

					//表示物を更新
					msgCtrl.SetDisp(isDisp);
					msgCtrl.SetPos(msgPos);
					msgCtrl.SetScale(new Vector3(suitableScale, suitableScale, 1.0f));

					//色を変える
					if (isNotBtn)
					{
						msgCtrl.SetColor(GameConst.BLACK_COLOR);
					}
					else
					{
						msgCtrl.SetColor(isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
					}

					//もう片方をのほうの表示は切る
					if (secondaryMsgCtrl != null)
					{
						secondaryMsgCtrl.SetDisp(false);
					}

					//サイズが変わってたら再描画
					if ((suitableSize != btnInfo.msgCanvasSize) || (btnId == BTN_ID.VOLUME_LABEL && (SoundManager.GetVolume() != volume_)))
					{
						// The font always comes from btnInfo.msgCtrl, not the swapped msgCtrl, so
						// primary text goes to the primary control and secondary text to the
						// secondary one regardless of toggle.
						solritor.Font font = btnInfo.msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						// Leaving here after ClearDraw keeps msgCanvasSize unchanged, so the
						// redraw is attempted again on the next call.
						if (!g_msgInfoList.ContainsKey(btnId))
						{
							continue;
						}
						string addString = g_msgInfoList[btnId].dispString_;

						if (btnId == BTN_ID.VOLUME_LABEL)
						{
							volume_ = SoundManager.GetVolume();
							// Caching volume_ here is what stops the volume condition above from
							// redrawing on every call.
							addString = addString.Replace("$0", volume_.ToString());
						}

						Vector2 fontSize = font.GetStringDrawSize(addString);

						// The string is measured, shortened to fit suitableSize.x, measured again,
						// and drawn offset by half its size so it is centred on the control's
						// origin.
						addString = TimelineDataHelper.GetSizeReducedString(addString, fontSize.x, suitableSize.x);//表示が極端に小さくならないように調整
						fontSize = font.GetStringDrawSize(addString);
						font.DrawString(addString, fontSize * -0.5f, true);

						if ((btnInfo.secondaryMsgCtrl != null) && g_secondaryMsgInfoList.ContainsKey(btnId))
						{
							font = btnInfo.secondaryMsgCtrl.GetMessage().GetFont();
							font.ClearDraw();
							
							addString = g_secondaryMsgInfoList[btnId].dispString_;
							fontSize = font.GetStringDrawSize(addString);

							addString = TimelineDataHelper.GetSizeReducedString(addString, fontSize.x, suitableSize.x);//表示が極端に小さくならないように調整
							fontSize = font.GetStringDrawSize(addString);
							font.DrawString(addString, fontSize * -0.5f, true);
						}
						// Stored only after a full redraw; the next call redraws only if this size
						// or, for the volume label, the volume changes.
						btnInfo.msgCanvasSize = suitableSize;
					}
				}
			}
		}

		//各ボタンの適正表示位置を返す
		protected override Vector3 GetButtonSuitableDispPos(BTN_ID[][] layout, int rowIndex, int columnIndex = 0)
		{
			// Rows are spaced evenly between the nav bar and the tab bar by (bottomY - topY) /
			// (rows + 0.5). For example, with resolution.y 1920, ratio 1, nav 100 and tab 150,
			// topY is 860 and bottomY is -810, so row 0 sits at about 637.3 and row 6 at about
			// -698.7.
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector3 pos = new Vector3();
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float topY = (resolution.y * 0.5f / ratio) - navBarSize.y;
			float bottomY = (resolution.y * -0.5f / ratio) + tabSize.y;
			float btnAreaWidth = resolution.x * BTN_DISP_RATIO_X / ratio;
			float btnWidth = btnAreaWidth / layout[rowIndex].Length;

			// Columns are centred within a width of btnAreaWidth: with three columns of width W/3,
			// column 0 lands at -W/3, column 1 at 0 and column 2 at W/3.
			pos.x = (btnWidth * (columnIndex + 0.5f)) - (btnAreaWidth / 2);
			pos.y = topY + ((bottomY - topY) * (1 + rowIndex) / (layout.Length + 0.5f));

			// Index 6 is the battle-log option row in this Layout. Multiplying pulls it toward y =
			// 0 rather than shifting it a fixed amount; -698.7 becomes about -628.8.
			if (rowIndex == 6)
			{
				pos.y *= 0.9f;
			}

			// Every button in this menu shares the same depth.
			pos.z = BTN_POS_Z;

			return pos;
		}
	}
}
