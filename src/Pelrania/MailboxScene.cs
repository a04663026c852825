/*
 * Runs a mailbox screen as a per-frame state machine that moves from Prepare (fetching messages
 * when needed) to the mail list, the mail detail view and the item detail view. Each Update first
 * runs the current state's step handler. It then ticks the mail process that runs the delete,
 * claim-reward and expired dialogs. Next it pushes display, operate and scroll settings into each
 * UI part and updates that part. A state requested through nextState_ takes effect only at the end
 * of that Update, with the step reset to 0. Init must run before Update or SetOperate, because
 * both use the scroll info objects it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using solritor;
using UnityEngine;
using Debug = solritor.Debug;
using String = System.String;

namespace Pelrania
{
    public class MailboxScene
    {
		/// <summary>
		/// Mail list, run in mailbox select mode; it reports both row selections and item icon
		/// selections.
		/// </summary>
		private ShopStockList mailList_;
		private TimelineMailDisplay mailDisp_;
		private TimelineItemDisplay itemDisp_;
		private CommonBg bg_;
		private DialogWindow dlgWin_;
		/// <summary>
		/// Runs the delete, claim-reward and expired dialog flows; while any flow is active, the
		/// list and the detail view cannot be operated.
		/// </summary>
		private MailboxProcess mailboxProc_;

		/// <summary>
		/// Master flags set by the caller; each frame they are ANDed with the per-state viewing
		/// checks.
		/// </summary>
		private bool isDisp_;
		private bool isOperate_;

		/// <summary>
		/// ItemDetail has no step handler in ProcState; it is left only through BACK, which
		/// restores prevState_.
		/// </summary>
		private enum State : int
  		{
			Prepare,
			MailList,
			MailDetail,
			ItemDetail,
		};
		private State state_;
		/// <summary>
		/// Requested state, applied at the end of Update; later writes in the same frame overwrite
		/// earlier ones.
		/// </summary>
		private State nextState_;
		/// <summary>
		/// State to return to from ItemDetail; it is set just before each switch there.
		/// </summary>
		private State prevState_;
		/// <summary>
		/// Sub-step inside the current state; ChangeState resets it to 0.
		/// </summary>
		private int step_;
		/// <summary>
		/// Set when a mail's status changed on the server, from opening or claiming. BACK from the
		/// detail view then rebuilds through Prepare instead of returning straight to the list.
		/// </summary>
		private bool isDirty_;
		/// <summary>
		/// True while the read-status request is in flight; it disables detail operation and hides
		/// commands.
		/// </summary>
		private bool isBlocking_;

		private bool isDlgWinConceal_;

		/// <summary>
		/// Equipment shown by the item detail view.
		/// </summary>
		private EquipmentData selectEquip_;
		private MailMessage selectMail_;


		private ScrollInfo scrollInfo_;
		/// <summary>
		/// Scroll state for the detail body, kept apart from the list's scrollInfo_ so each view
		/// keeps its own position.
		/// </summary>
		private ScrollInfo mailDispScrollInfo_;


		public MailboxScene()
		{
			// NOP.
		}


		/// <summary>
		/// Part decisions are produced during SetupDisp, so ProcState handles them in the next
		/// frame. The state change comes last, so this frame is still drawn in the old state.
		/// </summary>
		public void Update()
		{
			ProcState();
			ProcMailbox();
			SetupDisp();

			// When nextState_ already equals state_, step_ is not reset.
			if (nextState_ != state_) {
				ChangeState(nextState_);
			}
		}

		/// <summary>
		/// The scroll infos are created first, because SetOperate(false) below resets their touch
		/// state.
		/// </summary>
		public void Init()
		{
			// スクロール情報を生成.
			scrollInfo_ = new ScrollInfo();
			Debug.Assert(scrollInfo_ != null);
			mailDispScrollInfo_ = new ScrollInfo();
			Debug.Assert(mailDispScrollInfo_ != null);

			// オブジェクトを生成.
			CreateMailList();
			CreateMailDisplay();
			CreateItemDisplay();
			CreateBg();
			CreateDialogWindow();
			CreateMailboxProcess();

			// UIを無効化する.
			SetUIEnable(false);

			// 各パーツを非表示/無操作にする.
			SetDisp(false);
			SetOperate(false);

			ChangeState(State.Prepare);
			// These are synced with state_ so the first Update does not call ChangeState again.
			nextState_ = state_;
			prevState_ = state_;
			isDirty_ = false;
			isBlocking_ = false;

			isDlgWinConceal_ = false;
		
			SetupDisp();
		}

		/// <summary>
		/// Parts are destroyed in reverse creation order, and the scroll infos are released last.
		/// Every field is null-checked, so a second call does nothing.
		/// </summary>
		public void Term()
		{
			DestroyMailboxProcess();
			DestroyDialogWindow();
			DestroyBg();
			DestroyItemDisplay();
			DestroyMailDisplay();
			DestroyMailList();

			if (mailDispScrollInfo_ != null) {
				mailDispScrollInfo_.PreDestroy();
				mailDispScrollInfo_ = null;
			}

			if (scrollInfo_ != null) {
				scrollInfo_.PreDestroy();
				scrollInfo_ = null;
			}
		}

		/// <summary>
		/// Forwards to each UI part; mailboxProc_ is not included.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if (mailList_ != null) {
				mailList_.SetUIEnable(isUIEnable);
			}
			if (mailDisp_ != null) {
				mailDisp_.SetUIEnable(isUIEnable);
			}
			if (itemDisp_ != null) {
				itemDisp_.SetUIEnable(isUIEnable);
			}
			if (bg_ != null) {
				bg_.SetUIEnable(isUIEnable);
			}
			if (dlgWin_ != null) {
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// isDisp_ is stored so that each frame's SetupDisp reuses it. The detail views and the
		/// background are shown only when their viewing check also holds, and isImmediately is
		/// passed through unchanged.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if (mailList_ != null) {
				mailList_.SetDisp(isDisp_, isImmediately);
			}
			if (mailDisp_ != null) {
				mailDisp_.SetDisp(isDisp_ && IsMailDetailViewing(), isImmediately);
			}
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing(), isImmediately);
			}
			if (bg_ != null) {
				bg_.SetDisp(isDisp_ && IsBgViewing(), isImmediately);
			}
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// Disabling clears the touch state of both scrolls so an ongoing drag does not carry over;
		/// this needs the scroll infos created by Init.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;

			if (isOperate == false) {
				scrollInfo_.ResetTouchState();
				mailDispScrollInfo_.ResetTouchState();
			}
		}


		/// <summary>
		/// BACK first cancels a running dialog flow, checking delete, then claim, then expired, and
		/// returns. Only when no flow is running does it step back by state; in Prepare it does
		/// nothing.
		/// </summary>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			switch (id) {
			case HomeNaviBar.BTN_ID.BACK:
				if (mailboxProc_.IsDeleteProcess()) {
					mailboxProc_.CancelDeleteProcess();
					return;
				}
				if (mailboxProc_.IsClaimRewardProcess()) {
					mailboxProc_.CancelClaimRewardProcess();
					return;
				}
				if (mailboxProc_.IsExpiredProcess()) {
					mailboxProc_.CancelExpiredProcess();
					return;
				}

				switch (state_) {
				case State.MailList:
					{
						// From the list, BACK leaves the mailbox through the current sequence,
						// which is cast to TownSeqObj.
						TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						townSeqObj.ChangeMiscToTopMenu();
					}
					break;
				case State.MailDetail:
					// isDirty_ is cleared here so that the rebuilt list does not cause another
					// Prepare later.
					if (isDirty_) {
						nextState_ = State.Prepare;
						isDirty_ = false;
					} else {
						nextState_ = State.MailList;
					}
					break;
				case State.ItemDetail:
					// Returns to MailList when the item was opened from a list icon, or to
					// MailDetail when opened from the reward icon.
					nextState_ = prevState_;
					break;
				}
				break;
			}
		}

		/// <summary>
		/// False only in MailDetail while the read-status request is pending.
		/// </summary>
		public bool IsCommandViewing()
		{
			switch (state_) {
			case State.MailDetail:
				return !isBlocking_;
			}

			return true;
		}

		
		private void ProcState()
		{
			switch (state_) {
			case State.Prepare:
				ProcPrepare();
				break;
			case State.MailList:
				ProcMailList();
				break;
			case State.MailDetail:
				ProcMailDetail();
				break;
			}
		}

		/// <summary>
		/// Step 0 starts a fetch when needed and waits in step 1 until MailData no longer needs
		/// one. Otherwise the list is set up and MailList is requested in the same frame.
		/// </summary>
		private void ProcPrepare()
		{
			switch (step_) {
			case 0:
				if (MailData.IsNeedToFetchMessages()) {
					MailData.FetchMessages(true);
					ChangeStep(1);
				} else {
					mailList_.SetupMode(ShopStockList.Mode.Mailbox_MailSelect, TownType.None, SpotType.None, null, null, null, null, null, null, 1, 0, 0);
					nextState_ = State.MailList;
				}
				break;
			case 1:
				// 通信の完了を待つ.
				if (MailData.IsNeedToFetchMessages() == false) {
					mailList_.SetupMode(ShopStockList.Mode.Mailbox_MailSelect, TownType.None, SpotType.None, null, null, null, null, null, null, 1, 0, 0);
					nextState_ = State.MailList;
				}
				break;
			}
		}

		/// <summary>
		/// A row decision takes priority over an icon decision in the same frame.
		/// </summary>
		private void ProcMailList()
		{
			switch (step_) {
			case 0:
				if (mailList_ != null) {
					if (mailList_.IsDecide()) {
						mailList_.ResetDecide();
						SoundManager.Play("KET01", null);

						mailList_.SetHighlightItemIndex(GetMailListResultItemIndex());

						MailMessage mailMessage = GetMailListResultMailMessage();
						// The decision is already consumed by ResetDecide, so an expired row
						// picked while a flow is running is ignored.
						if ((mailMessage != null) && mailMessage.IsExpired()) {
							// 期限切れメッセージ.
							if (mailboxProc_.IsAnyProcess() == false) {
								selectMail_ = mailMessage;
								mailboxProc_.SetDialogWindow(dlgWin_);
								mailboxProc_.StartExpiredProcess();
								ChangeStep(1);
							}
						} else {
							// 通常のメッセージ.
							SetupAndChangeStepToMailDetail();
						}
					} else if (mailList_.IsIconButtonDecide()) {
						mailList_.ResetIconButtonDecide();
						SoundManager.Play("KET01", null);

						SetupAndChangeStepToItemDetail(true);
					}
				}
				break;
			case 1:
				// 期限切れ問い合わせ終了待ち.
				if (mailboxProc_.IsExpiredProcess() == false) {
					SetSelectMailStatus(MessageStatus.Deleted);
					nextState_ = State.Prepare;
				}
				break;
			}
		}
		
		/// <summary>
		/// Only button indices 0 and 1 are polled. The first decided button wins, and
		/// ResetAllButton clears both.
		/// </summary>
		private void ProcMailDetail()
		{
			switch (step_) {
			case 0:
				if (mailDisp_ != null) {
					for (int btnIndex = 0; btnIndex < 2; btnIndex++) {
						if (mailDisp_.IsButtonDecide((TimelineMailDisplay.BTN_ID)btnIndex)) {
							mailDisp_.ResetAllButton();
							SoundManager.Play("KET02", null);

							// For an expired mail, any button opens the expired dialog instead of
							// delete or claim.
							if ((selectMail_ != null) && selectMail_.IsExpired()) {
								if (mailboxProc_.IsAnyProcess() == false) {
									mailboxProc_.SetDialogWindow(dlgWin_);
									mailboxProc_.StartExpiredProcess();
									ChangeStep(3);
								}

								// Leaves the for loop, so no other button is checked in this
								// frame.
								break;
							}

							switch ((TimelineMailDisplay.BTN_ID)btnIndex) {
							case TimelineMailDisplay.BTN_ID.DELETE:		// ごみ箱.
								if (mailboxProc_.IsAnyProcess() == false) {
									mailboxProc_.SetDialogWindow(dlgWin_);
									mailboxProc_.SetMailMessage(selectMail_);
									mailboxProc_.StartDeleteProcess();
									ChangeStep(1);
								}
								break;
							case TimelineMailDisplay.BTN_ID.CLAIM_REWARD:	// 受け取る.
								if (mailboxProc_.IsAnyProcess() == false) {
									mailboxProc_.SetDialogWindow(dlgWin_);
									mailboxProc_.SetMailMessage(selectMail_);
									mailboxProc_.StartClaimRewardProcess();
									ChangeStep(2);
								}
								break;
							}

							break;
						}
					}
				}
				break;
			// If the delete was decided, the list is rebuilt; otherwise the detail view goes back
			// to polling its buttons.
			case 1:
				// ごみ箱問い合わせ終了待ち.
				if (mailboxProc_.IsDeleteProcess() == false) {
					if (mailboxProc_.IsProcessDecide()) {
						nextState_ = State.Prepare;
					} else {
						ChangeStep(0);
					}
				}
				break;
			// A confirmed claim only marks the screen dirty and stays in the detail view, so the
			// new status is shown. The later BACK then rebuilds the list.
			case 2:
				// 受け取る問い合わせ終了待ち.
				if (mailboxProc_.IsClaimRewardProcess() == false) {
					if (mailboxProc_.IsProcessDecide()) {
						isDirty_ = true;
					}
					ChangeStep(0);
				}
				break;
			case 3:
				// 期限切れ問い合わせ終了待ち.
				if (mailboxProc_.IsExpiredProcess() == false) {
					SetSelectMailStatus(MessageStatus.Deleted);
					nextState_ = State.Prepare;
				}
				break;
			}
		}
		
		private void ProcMailbox()
		{
			if (mailboxProc_ != null) {
				mailboxProc_.Update();
			}
		}

		

		/// <summary>
		/// The conceal flag is cleared each frame, and either scroll that is moving sets it again.
		/// </summary>
		private void SetupDisp()
		{
			isDlgWinConceal_ = false;

			SetupMailListDisp();
			SetupMailDisplayDisp();
			SetupItemDisplayDisp();
			SetupBgDisp();
		}

		private void CreateMailList()
		{
			DestroyMailList();

			mailList_ = new ShopStockList(null);
			Debug.Assert(mailList_ != null);
		}

		private void DestroyMailList()
		{
			if (mailList_ != null) {
				mailList_.PreDestroy();
				mailList_= null;
			}
		}

		/// <summary>
		/// While the scroll bar is operated, touch scrolling is reset so that the same drag does
		/// not also scroll the list.
		/// </summary>
		private void SetupMailListDisp()
		{
			if (IsMailListCovererOperating() == false) {
				// リストのスクロール処理.
				scrollInfo_.Update();
			} else {
				scrollInfo_.ResetTouchState();
			}

			if (mailList_ != null) {
				// スクロールインジケータのドラッグ処理.
				if (mailList_.IsScrollBarDragging()) {
					Rect scrollLimit = scrollInfo_.GetScrollLimit();

					Vector2 barDragging = mailList_.GetScrollBarDraggingPosRatio();
					// Maps the bar ratio onto the scroll limit. With yMin -500 and yMax 0, y -1
					// gives -500, y -0.5 gives -250, and y 0 gives 0.
					float barDraggingY = Mathf.Clamp(barDragging.y, -1, 0);
					scrollInfo_.SetScrollPos(new Vector2(0, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (barDraggingY + 1)));
				}

				// ボタン操作後のスクロールがやめっていたらリゲイン.
				if (scrollInfo_.IsScrollDone()) {
					mailList_.ResetAllButton();
				}

				// スクロールした時は非表示.
				if (scrollInfo_.IsScrolling()) {
					isDlgWinConceal_ = true;
				}

				mailList_.SetDisp(isDisp_ && IsMailListViewing());
				// The list is shown during Prepare but can be operated only in MailList while no
				// dialog flow is running.
				mailList_.SetOperate(isOperate_ && IsMailListViewing() && (state_ == State.MailList) && (mailboxProc_.IsAnyProcess() == false));
				mailList_.SetScrollPos(scrollInfo_.GetScrollPos());

				// 更新.
				mailList_.Update();

				// スクロールリミットを反映.
				scrollInfo_.SetScrollLimit(mailList_.GetScrollLimitRect());
				scrollInfo_.ApplyScrollLimit();
			}
		}

		private bool IsMailListCovererOperating()
		{
			if ((mailList_ != null) && mailList_.IsScrollBarOperating()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns 0 when there is no list.
		/// </summary>
		private int GetMailListResultItemIndex()
		{
			int itemIndex = 0;
			if (mailList_ != null) {
				itemIndex = mailList_.GetResultItemIndex();
			}
			return itemIndex;
		}

		/// <summary>
		/// Returns null when there is no list or the result ID is null or empty; otherwise it looks
		/// the mail up by that ID.
		/// </summary>
		private MailMessage GetMailListResultMailMessage()
		{
			MailMessage mailMessage = null;
			if (mailList_ != null) {
				string id = mailList_.GetResultItemID();
				if (string.IsNullOrEmpty(id) == false) {
					mailMessage = MailData.Mail.GetMailMessage(id);
				}
			}
			return mailMessage;
		}

		private void CreateMailDisplay()
		{
			DestroyMailDisplay();

			mailDisp_ = new TimelineMailDisplay();
			Debug.Assert(mailDisp_ != null);
		}

		private void DestroyMailDisplay()
		{
			if (mailDisp_ != null) {
				mailDisp_.PreDestroy();
				mailDisp_ = null;
			}
		}

		private void SetupMailDisplayDisp()
		{
			// The body scroll pauses while the scroll bar, the body or the background parts are
			// being operated.
			if (IsMailDisplayBodyCovererOperating() == false) {
				// リストのスクロール処理.
				mailDispScrollInfo_.Update();
			} else {
				mailDispScrollInfo_.ResetTouchState();
			}

			if (mailDisp_ != null) {
				// スクロールインジケータのドラッグ処理.
				if (mailDisp_.IsScrollBarDragging()) {
					Rect scrollLimit = mailDispScrollInfo_.GetScrollLimit();

					Vector2 barDragging = mailDisp_.GetScrollBarDraggingPosRatio();
					float barDraggingY = Mathf.Clamp(barDragging.y, -1, 0);
					mailDispScrollInfo_.SetScrollPos(new Vector2(0, scrollLimit.yMin + (scrollLimit.yMax - scrollLimit.yMin) * (barDraggingY + 1)));
				}

				// ボタン操作後のスクロールがやめっていたらリゲイン.
				if (mailDispScrollInfo_.IsScrollDone()) {
					mailDisp_.ResetAllButton();
				}

				// スクロールした時は非表示.
				if (mailDispScrollInfo_.IsScrolling()) {
					isDlgWinConceal_ = true;
				}

				bool deleteButton = false;
				bool deleteButtonOperate = false;
				bool claimButton = false;
				bool claimButtonOperate = false;

				MessageStatus msgStatus = GetSelectMailStatus();
				bool existReward = IsSelectMailRewardExist();
				bool isRead = false;
				// With a reward, the mail counts as read only when Claimed. Without one, it counts
				// as read when Unclaimed or Claimed.
				if (existReward) {
					isRead = msgStatus == MessageStatus.Claimed;
				} else {
					isRead = (msgStatus == MessageStatus.Unclaimed) || (msgStatus == MessageStatus.Claimed);
				}

				// Delete is shown for statuses up to Claimed and works only at Claimed. Claim is
				// shown only with a reward and works only at Unclaimed. For example, an Unclaimed
				// reward mail shows both buttons with only claim active. Once Claimed, delete
				// works, and claim stays shown but inactive.
				deleteButton = msgStatus <= MessageStatus.Claimed;
				deleteButtonOperate = (msgStatus == MessageStatus.Claimed);

				claimButton = msgStatus <= MessageStatus.Claimed && existReward;
				if (existReward) {
					claimButtonOperate = (msgStatus == MessageStatus.Unclaimed);
				} else {
					claimButtonOperate = false;
				}
				
				mailDisp_.SetDisp(isDisp_ && IsMailDetailViewing());
				// Operation stays off while the read-status request is pending or a dialog flow
				// runs.
				mailDisp_.SetOperate(isOperate_ && IsMailDetailViewing() && (isBlocking_ == false) && (mailboxProc_.IsAnyProcess() == false));
				mailDisp_.SetButtonDisp(TimelineMailDisplay.BTN_ID.DELETE, deleteButton);
				mailDisp_.SetButtonOperate(TimelineMailDisplay.BTN_ID.DELETE, deleteButtonOperate);
				mailDisp_.SetButtonDisp(TimelineMailDisplay.BTN_ID.CLAIM_REWARD, claimButton);
				mailDisp_.SetButtonOperate(TimelineMailDisplay.BTN_ID.CLAIM_REWARD, claimButtonOperate);
				mailDisp_.SetMailMessageData(selectMail_);
				mailDisp_.SetRead(isRead);
				mailDisp_.SetDeletable(deleteButtonOperate);
				mailDisp_.SetRewardClaimable(claimButtonOperate);
				mailDisp_.SetScrollPos(mailDispScrollInfo_.GetScrollPos());

				// 更新.
				mailDisp_.Update();

				// The reward icon opens item detail for the mail's ItemId. A valid equipment ID
				// loads its item data, and any other ID is filled by CompleteProperty.
				if (mailDisp_.IsRewardIconButtonDecide()) {
					mailDisp_.ResetRewardIconButton();
					SoundManager.Play("KET01", null);

					if (mailDisp_.GetMailMessageData() != null) {
						string itemId = mailDisp_.GetMailMessageData().ItemId;
						
						selectEquip_ = new EquipmentData(itemId, String.Empty);
						if (EquipmentData.IsValidID(itemId)) {
							EquipmentItemData equipmentItemData = DataLoader.GetData<EquipmentItemData>(itemId);
							selectEquip_.EquipmentItemData = equipmentItemData;
						} else {
							selectEquip_.CompleteProperty();
						}

						prevState_ = state_;
						nextState_ = State.ItemDetail;
					}
				}

				// スクロールリミットを反映.
				mailDispScrollInfo_.SetScrollLimit(mailDisp_.GetScrollLimitRect());
				mailDispScrollInfo_.ApplyScrollLimit();
			}
		}

		private bool IsMailDisplayCovererOperating()
		{
			if ((mailDisp_ != null) && mailDisp_.IsScrollBarOperating()) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// True if any of the scroll bar, the body or the background parts is being operated.
		/// </summary>
		private bool IsMailDisplayBodyCovererOperating()
		{
			if (mailDisp_ != null) {
				if (mailDisp_.IsScrollBarOperating()) {
					return true;
				}
				if (mailDisp_.IsOperating(true)) {
					return true;
				}
				if (mailDisp_.IsBgPartsOperating()) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Does nothing when the chosen row has no mail, so the list stays active.
		/// </summary>
		private void SetupAndChangeStepToMailDetail()
		{
			MailMessage mailMessage = GetMailListResultMailMessage();
			if (mailMessage != null) {
				selectMail_ = mailMessage;

				if ((selectMail_ != null) && !String.IsNullOrEmpty(selectMail_.ID)) {
					MessageStatus msgStatus = GetSelectMailStatus();
					// Opening a message at Unread or below sends a status update: Unclaimed if it
					// has a reward, otherwise Claimed. Local status, event flag and the dirty mark
					// change only in the reply callback.
					if (msgStatus <= MessageStatus.Unread) {
						MessageStatus newMsgStatus = IsSelectMailRewardExist() ? MessageStatus.Unclaimed : MessageStatus.Claimed;
						IDictionary<string, MessageStatus> messages = new Dictionary<string, MessageStatus>();
						messages.Add(selectMail_.ID, newMsgStatus);
						NetRequest request = NetRequestFactory.BuildUpdateMessagesRequest(messages);
						request.Block = true;
						// Runs when the reply arrives; clearing isBlocking_ here re-enables the
						// detail view.
						request.Callback += delegate(IDictionary<string, object> response) {
							PlayerDataHelper.ParseUpdateQuestStatus(response);
							SetSelectMailStatus(newMsgStatus);
							ApplySelectMailEventFlag();
							isDirty_ = true;
							isBlocking_ = false;
						};
						NetServiceLocator.GetService().SendRequest(request);
						isBlocking_ = true;
					}
				}

				// Resets the body scroll for the newly opened mail.
				mailDispScrollInfo_.Clear();
				nextState_ = State.MailDetail;
			}
		}

		/// <summary>
		/// Writes only the local player data; does nothing without a mail, a mail ID or a player.
		/// </summary>
		private void SetSelectMailStatus(MessageStatus msgStatus)
		{
			PlayerData mine = PlayerMng.GetInstance().MyPlayer;
			if ((selectMail_ != null) && !String.IsNullOrEmpty(selectMail_.ID) && (mine != null)) {
				mine.SetMessageStatus(selectMail_.ID, msgStatus);
			}
		}

		/// <summary>
		/// Returns Unreceived when there is no mail, no mail ID or no player.
		/// </summary>
		private MessageStatus GetSelectMailStatus()
		{
			MessageStatus msgStatus = MessageStatus.Unreceived;
			PlayerData mine = PlayerMng.GetInstance().MyPlayer;
			if ((selectMail_ != null) && !String.IsNullOrEmpty(selectMail_.ID) && (mine != null)) {
				msgStatus = mine.GetMessageStatus(selectMail_.ID);
			}
			return msgStatus;
		}

		private bool IsSelectMailRewardExist()
		{
			return selectMail_ != null ? selectMail_.IsRewardExist() : false;
		}

		/// <summary>
		/// The event flag is set only when both its name and its value are non-empty.
		/// </summary>
		private void ApplySelectMailEventFlag()
		{
			if ((selectMail_ != null) && !String.IsNullOrEmpty(selectMail_.EventFlagName) && !String.IsNullOrEmpty(selectMail_.EventFlagValue)) {
				EventFlag.Set(selectMail_.EventFlagName, selectMail_.EventFlagValue);
			}
		}

		private void CreateItemDisplay()
		{
			DestroyItemDisplay();

			itemDisp_ = new TimelineItemDisplay();
			Debug.Assert(itemDisp_ != null);

			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
		}

		private void DestroyItemDisplay()
		{
			if (itemDisp_ != null) {
				itemDisp_.PreDestroy();
				itemDisp_ = null;
			}
		}

		/// <summary>
		/// The item display is updated before the completed-quest setup is applied to it each
		/// frame.
		/// </summary>
		private void SetupItemDisplayDisp()
		{
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
				itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
				itemDisp_.SetEquipmentData(selectEquip_);

				// 更新.
				itemDisp_.Update();

				QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
		}

		/// <summary>
		/// Through the icon path, nothing changes unless the icon ID is valid as an item. Through
		/// the other path, the list's equipment data is used, or else one is built from the result
		/// ID and key.
		/// </summary>
		private void SetupAndChangeStepToItemDetail(bool isApplyIconItem = false)
		{
			EquipmentData equipData = null;
			if (isApplyIconItem) {
				string iconId = mailList_.GetResultIconItemID();
				if (EquipmentData.IsValidIDAsItem(iconId)) {
					equipData = new EquipmentData(iconId, String.Empty);
					if (EquipmentData.IsValidID(iconId)) {
						EquipmentItemData equipmentItemData = DataLoader.GetData<EquipmentItemData>(iconId);
						equipData.EquipmentItemData = equipmentItemData;
					} else {
						equipData.CompleteProperty();
					}
				}
			} else {
				// 装備品としてコピーする.
				equipData = mailList_.GetResultItemEquipmentData();
				if (equipData != null) {
					// NOP.
				} else {
					// 擬似的にコピーを生成する.
					string itemId = mailList_.GetResultItemID();
					string itemKey = mailList_.GetResultItemKey();
					equipData = new EquipmentData(itemId, itemKey);
					equipData.CompleteProperty();
				}
			}

			if (equipData != null) {
				selectEquip_ = equipData;

				// Recorded so that BACK from ItemDetail returns here.
				prevState_ = state_;
				nextState_ = State.ItemDetail;
			}
		}

		private void CreateBg()
		{
			DestroyBg();

			bg_ = new CommonBg();
			Debug.Assert(bg_ != null);
		}

		private void DestroyBg()
		{
			if (bg_ != null) {
				bg_.PreDestroy();
				bg_ = null;
			}
		}

		/// <summary>
		/// The background is shown whenever isDisp_ is set, in every state.
		/// </summary>
		private void SetupBgDisp()
		{
			if (bg_ != null) {
				bg_.SetDisp(isDisp_ && IsBgViewing());
				bg_.SetOperate(isOperate_ && IsBgViewing());

				// 更新.
				bg_.Update();
			}
		}

		/// <summary>
		/// This one window is handed to mailboxProc_ before each dialog flow starts.
		/// </summary>
		private void CreateDialogWindow()
		{
			DestroyDialogWindow();

			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
			Debug.Assert(dlgWin_ != null);
		}

		private void DestroyDialogWindow()
		{
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		/// <summary>
		/// Applies isDisp_ and the per-frame conceal flag to the dialog window.
		/// </summary>
		private void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
				dlgWin_.SetConceal(isDlgWinConceal_);

				// NOTE: 更新はＤＷマネージャで管理.
			}
		}

		private void CreateMailboxProcess()
		{
			DestroyMailboxProcess();

			mailboxProc_ = new MailboxProcess();
			Debug.Assert(mailboxProc_ != null);
		}

		private void DestroyMailboxProcess()
		{
			if (mailboxProc_ != null) {
				mailboxProc_.PreDestroy();
				mailboxProc_ = null;
			}
		}

		private void ChangeState(State state)
		{
			state_ = state;
			step_ = 0;
		}

		private void ChangeStep(int step)
		{
			step_ = step;
		}


		/// <summary>
		/// The list stays on screen during Prepare, including while messages are being fetched.
		/// </summary>
		public bool IsMailListViewing()
		{
			return (state_ == State.Prepare) || (state_ == State.MailList);
		}

		public bool IsMailDetailViewing()
		{
			return (state_ == State.MailDetail);
		}

		public bool IsItemDetailViewing()
		{
			return (state_ == State.ItemDetail);
		}

		/// <summary>
		/// True only in item detail when the selected equipment has a valid ID.
		/// </summary>
		public bool IsItemDetailEquipmentViewing()
		{
			if (IsItemDetailViewing()) {
				return (selectEquip_ != null) && selectEquip_.IsValidID();
			}
			return false;
		}

		private bool IsBgViewing()
		{
			return true;
		}


		/// <summary>
		/// Rebuilds through Prepare, which fetches only if MailData needs it; nothing changes if
		/// Prepare is already the current state.
		/// </summary>
		public void ReCreateMailList()
		{
			nextState_ = State.Prepare;
		}
    }
}
