/*
 * Builds and refreshes a policy menu with a title and four single-column entries on top of
 * MiscMenuBase, following the same ListInit, Init, Update and Term flow as the other menu classes.
 * It defines no secondary messages and seeds no toggle or operate state beyond base.Init.
 * SetupButtonDisp walks the static Layout each Update, sets input, position, size, animation and
 * colour from btnInfos_, and redraws text only when the canvas size changes. Button positions come
 * from the base class's GetButtonSuitableDispPos, since this class does not override it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class MiscMenuPolicy : MiscMenuBase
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
				BTN_ID.USER_POLICY,
			},
			new BTN_ID[]
			{
				BTN_ID.PRIVACY_POLICY,
			},
			new BTN_ID[]
			{
				BTN_ID.FUND,
			},
			new BTN_ID[]
			{
				BTN_ID.TRADING,
			}
		};

		//---------------------------------------------------------------------
		protected override void ListInit()
		{
			// SetupButtonDisp reads each entry's animation numbers by btnId for non-toggled
			// buttons, so every Layout ID needs an entry here.
			g_infoList = new Dictionary<BTN_ID, UIWindowButtonBuildInfo>
			{
				{ BTN_ID.MENU_TITLE, new UIWindowButtonBuildInfo("WinMMPolicyTitle",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.USER_POLICY, new UIWindowButtonBuildInfo("WinMMUserPolicy",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.PRIVACY_POLICY, new UIWindowButtonBuildInfo("WinMMPrivacyPolicy",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.FUND, new UIWindowButtonBuildInfo("WinMMFund",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
				{ BTN_ID.TRADING, new UIWindowButtonBuildInfo("WinMMTrading",
				Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinMMAvatarReedit")},
			};

			// dispString_ from these entries is the text drawn on each button; no placeholder
			// substitution is done in this menu.
			g_msgInfoList = new Dictionary<BTN_ID, UIMessageBuildInfo>
			{
				{
					BTN_ID.MENU_TITLE, new UIMessageBuildInfo(
					"MsgMMPolicyTitle", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Policy", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.USER_POLICY, new UIMessageBuildInfo(
					"MsgMMUserPolicy", Vector3.zero, Vector2.zero, "MES_Misc_Menu_UserPolicy", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.PRIVACY_POLICY, new UIMessageBuildInfo(
					"MsgMMPrivacyPolicy", Vector3.zero, Vector2.zero, "MES_Misc_Menu_PrivacyPolicy", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.FUND, new UIMessageBuildInfo(
					"MsgMMFund", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Fund", TextMng.TextSetID.Game)
				},
				{
					BTN_ID.TRADING, new UIMessageBuildInfo(
					"MsgMMTrading", Vector3.zero, Vector2.zero, "MES_Misc_Menu_Trading", TextMng.TextSetID.Game)
				},
			};

			//膿表示するメッセージ情報
			g_secondaryMsgInfoList = new Dictionary<BTN_ID, UIMessageBuildInfo>
			{
			};
		}
			
		//---------------------------------------------------------------------
		//ここから先は基本不変
		//---------------------------------------------------------------------
			
		public override void Update()
		{
			// Runs the same layout pass on every update; there is no per-frame state query like
			// the one the options menu makes.
			SetupButtonDisp(Layout);
		}

		//初期化
		protected override void Init()
		{
			// No toggle or operate flags are set here, so every entry keeps whatever state
			// base.Init gives it.
			base.Init();
		}

		//-----------------------------------------------------------------

		//データ解放
		void Term()
		{
			// Secondary and primary messages are deleted before the buttons, and nulling btnInfos_
			// makes later SetupButtonDisp calls return at their first check.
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
			// Nothing is drawn before btnInfos_ exists or after Term.
			if (btnInfos_ == null)
			{
				return;
			}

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

					// Swaps the shown and hidden controls when a secondary control exists and the
					// button is toggled; otherwise the primary control is shown.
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

					if ((btnCtrl == null) || (msgCtrl == null))
					{
						continue;
					}

					//表示や反応するかどうかの情報を合成
					bool isDisp = isDisp_ && btnInfo.isDisp;
					bool isOperate = isOperate_ && btnInfo.isOperate;
					bool isPress = (UIMng.GetInstance().GetFocusControl() == btnCtrl) || (btnInfo.isPress);
					// Only MENU_TITLE from this Layout matches, so it is the one row drawn as
					// black text without a frame or input.
					bool isNotBtn =
						(btnId == BTN_ID.VOLUME_LABEL)
						|| (btnId == BTN_ID.MENU_TITLE);

					//ステータスによって表示を変更
					//描画及びタップ反応の有無
					btnCtrl.SetDisp(isDisp && !isNotBtn);
					btnCtrl.SetInput(isOperate && !isNotBtn);

					//座標や大きさなどを更新
					Vector3 btnPos = GetButtonSuitableDispPos(layout, i, j);
					// Size and position are recomputed on every call from the base layout helpers.
					Vector2 btnSize = GetButtonSuitableDispSize(layout, i, j);

					btnCtrl.SetPos(btnPos);
					btnCtrl.SetSize(btnSize);

					//ボタンのサイズに合わせて文字を表示
					//ボタンのアニメーションをフォーカスを受け取っているかどうかに応じて変える & 押せないアニメーション
					if ((btnInfo.secondaryMsgCtrl != null) && btnInfo.isToggle)
					{
						// Unlike the options menu, animations are pinned to 2 only when a
						// secondary control also exists, not on the toggle flag alone.
						btnCtrl.SetOffAnimNo(2);
						btnCtrl.SetOnAnimNo(2);
						btnCtrl.SetDisableAnimNo(2);
					}
					else
					{
						btnCtrl.SetOffAnimNo(isPress ? g_infoList[btnId].animNoOn_ : g_infoList[btnId].animNoOff_);
						btnCtrl.SetOnAnimNo(g_infoList[btnId].animNoOn_);
						btnCtrl.SetDisableAnimNo((!isOperate_ && btnInfo.isOperate) ? g_infoList[btnId].animNoOff_ : g_infoList[btnId].animNoDisable_);
					}

					// A decided press is cleared immediately; this method takes no action on the
					// decision.
					if (btnCtrl.IsDecide())
					{
						btnCtrl.Reset();
					}

					//メッセージ表示
					Vector3 msgPos = GetMessageSuitableDispPos(layout, i, j);
					// Every entry uses the same size factor of 2.0.
					Vector2 msgSize = GetMessageSuitableDispSize(layout, i, j, 2.0f);

					//原点を真ん中に出来ないので、スケールを小さくして見た目の大きさを調整
					float suitableScale = btnSize.y / 64.0f;
					// Dividing by btnSize.y / 64 shrinks the canvas, and SetScale below enlarges
					// it back, so the on-screen text size matches msgSize.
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
					if (suitableSize != btnInfo.msgCanvasSize)
					{
						solritor.Font font = btnInfo.msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						// Exiting after ClearDraw leaves msgCanvasSize unchanged, so the redraw is
						// retried on the next call.
						if (!g_msgInfoList.ContainsKey(btnId))
						{
							continue;
						}
						string addString = g_msgInfoList[btnId].dispString_;

						Vector2 fontSize = font.GetStringDrawSize(addString);

						// The text is shortened to fit the canvas width, re-measured, and drawn
						// offset by half its size so it sits centred on the origin.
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
						// Caching the size means text is redrawn only when the computed canvas
						// size changes.
						btnInfo.msgCanvasSize = suitableSize;
					}
				}
			}
		}
	}
}
