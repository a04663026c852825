using System.Collections.Generic;

using solritor;

namespace Pelrania
{
	/// <summary>
	/// Handles mail related processing.
	/// </summary>
	public class MailboxProcess
	{
		#region Step
		/// <summary>
		/// Processing stages.
		/// </summary>
		private enum Step
		{
			/// <summary>
			/// Standby.
			/// </summary>
			Idle,
			/// <summary>
			/// Confirm delete mail.
			/// </summary>
			DeleteConfirm,
			/// <summary>
			/// Delete mail.
			/// </summary>
			DeleteExecute,
			/// <summary>
			/// Reward receipt confirmation.
			/// </summary>
			ClaimRewardConfirm,
			/// <summary>
			/// Claim reward acquisition.
			/// </summary>
			ClaimRewardExecute,
			/// <summary>
			/// Reward receipt notification.
			/// </summary>
			ClaimRewardNotify,
			/// <summary>
			/// Gold purchase confirmation.
			/// </summary>
			BuyGoldConfirm,
			/// <summary>
			/// Gold purchase execution.
			/// </summary>
			BuyGoldExecute,
			/// <summary>
			/// Confirm of increasing possession item number upper limit.
			/// </summary>
			AddSlotConfirm,
			/// <summary>
			/// Increase possession item number upper limit run.
			/// </summary>
			AddSlotExecute,
			/// <summary>
			/// Increase possession item number upper limit notification.
			/// </summary>
			AddSlotNotify,
			/// <summary>
			/// Validity period end notification.
			/// </summary>
			ExpiredNotify,
		}
		#endregion

		#region Constructor, destructor
		public MailboxProcess()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}
		#endregion

		#region Public method

		/// <summary>
		/// update.
		/// </summary>
		public void Update()
		{
			// The flow only advances when Update is called, one sub-step per call, so the owner
			// has to call it every frame while IsAnyProcess is true.
			ProcStep();
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Initialize.
		/// </summary>
		/// <remarks>
		/// Constructor support.
		/// </remarks>
		private void Init()
		{
			// Every flow starts and ends in Idle, where ProcStep does nothing.
			ChangeStep(Step.Idle);
			dlgWin_ = null;
			mail_ = null;
			productID_ = null;
			isProcDecide_ = false;
		}

		/// <summary>
		/// termination.
		/// </summary>
		/// <remarks>
		/// Destructor support.
		/// </remarks>
		private void Term()
		{
			// Only the dialog reference is dropped here; the mail and step are left as they are.
			dlgWin_ = null;
		}

		/// <summary>
		/// Step processing.
		/// </summary>
		private void ProcStep()
		{
			switch (step_)
			{
			case Step.Idle:
				break;
			case Step.DeleteConfirm:
				switch (subStep_)
				{
				case 0:
					FollowUty.StartDeleteMailConfirmDialog(dlgWin_);
					ChangeSubStep(1);
					break;
				case 1:
					// Dialog steps dereference dlgWin_, so SetDialogWindow has to be called before
					// any Start method.
					if (dlgWin_.IsDialogEnd())
					{
						// Any result other than Decide counts as a cancel.
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							ChangeStep(Step.DeleteExecute);
						}
						else
						{
							ChangeStep(Step.Idle);
						}
					}
					break;
				}
				break;
			case Step.DeleteExecute:
				switch (subStep_)
				{
				case 0:
					if (mail_ != null)
					{
						MessageStatus newStatus = MessageStatus.Deleted;
						IDictionary<string, MessageStatus> messageIdToNewStatusMap = new Dictionary<string, MessageStatus>();
						messageIdToNewStatusMap.Add(mail_.ID, newStatus);
						NetRequest request = NetRequestFactory.BuildUpdateMessagesRequest(messageIdToNewStatusMap);
						request.Block = true;
						request.Callback += delegate(IDictionary<string, object> response)
						{
							PlayerDataHelper.ParseUpdateQuestStatus(response);
							PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
							if (playerData != null)
							{
								// mail_ is read when the reply arrives, so it must not be replaced
								// with SetMailMessage while the request is pending.
								playerData.SetMessageStatus(mail_.ID, newStatus);
							}
							// The decision flag is set only after the server accepts the change,
							// so IsProcessDecide stays false on a cancel.
							isProcDecide_ = true;
							ChangeStep(Step.Idle);
						};
						request.ErrorCallback += delegate(IDictionary<string, object> response)
						{
							ChangeStep(Step.Idle);
						};
						NetServiceLocator.GetService().SendRequest(request);
						// Sub-step 1 sends nothing, so the request goes out once; the callback
						// moves the step on.
						ChangeSubStep(1);
					}
					break;
				case 1:
					break;
				}
				break;
			case Step.ClaimRewardConfirm:
				if (mail_ != null)
				{
					bool isOverSlot = false;

					// Show slot expansion dialog when entering the reward acquisition confirmation dialog

					// If it is equipment
					if (mail_.IsRewardItemExist())
					{
						if (EquipmentData.IsValidID(mail_.ItemId))
						{
							// Each unit of equipment takes its own slot. For example, 48 used plus
							// a quantity of 3 is 51, which exceeds a limit of 50 and triggers the
							// slot offer.
							if (InventoryData.Inventory.GetUsedSlotNum() + mail_.ItemQuantity > InventoryData.Inventory.SlotNum)
							{
								isOverSlot = true;
							}
						}
						// If it is an item
						else if (InventoryData.Inventory.IsUsedSlotOverWithItems(mail_.ItemId, mail_.ItemQuantity))
						{
							isOverSlot = true;
						}
					}

					// If it is a gold coin
					if (mail_.IsRewardGoldExist())
					{
					}

					// Change process
					if (isOverSlot)
					{
						// After buying slots the flow ends in Idle rather than returning to the
						// claim, so the claim has to be started again.
						ChangeStep(Step.AddSlotConfirm);
					}
					else
					{
						ChangeStep(Step.ClaimRewardExecute);
					}
				}
				else
				{
					ChangeStep(Step.Idle);
				}
				break;
			case Step.ClaimRewardExecute:
				switch (subStep_)
				{
				case 0:
					// Receipt shift
					if (mail_ != null)
					{
						MessageStatus newStatus = MessageStatus.Claimed;
						IDictionary<string, MessageStatus> messageIdToNewStatusMap = new Dictionary<string, MessageStatus>();
						messageIdToNewStatusMap.Add(mail_.ID, newStatus);
						NetRequest request = NetRequestFactory.BuildUpdateMessagesRequest(messageIdToNewStatusMap);
						request.Block = true;
						request.Callback += delegate(IDictionary<string, object> response)
						{
							// Quest data
							PlayerDataHelper.ParseUpdateQuestStatus(response);

							// Gold
							if (response.ContainsKey("gold") == true && response["gold"] != null)
							{
								// The server sends the new total, so this overwrites the gold
								// value instead of adding to it. Convert.ToInt32 throws on a
								// non-integer string or one outside the int range.
								InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());

							}

							// Chest keys
							if (response.ContainsKey("chestKey") == true && response["chestKey"] != null)
							{
								InventoryData.Inventory.ChestKey = System.Convert.ToInt32(response["chestKey"].ToString());
							}

							// Battle coins
							if (response.ContainsKey("battleCoin") == true && response["battleCoin"] != null)
							{
								InventoryData.Inventory.BattleCoin = System.Convert.ToInt32(response["battleCoin"].ToString());
							}

							// Equipment
							if (response.ContainsKey("newEquipment") == true && response["newEquipment"] != null)
							{
								IDictionary<string, object> newEquipment = response["newEquipment"] as IDictionary<string, object>;
								if (newEquipment != null)
								{
									// The keys are not used; every entry in every list is added as
									// equipment.
									foreach (KeyValuePair<string, object> pair in newEquipment)
									{
										foreach (object equipment in (pair.Value as IList<object>))
										{
											InventoryData.Inventory.AddEquipment(equipment as IDictionary<string, object>);
										}
									}
								}
							}

							// Item
							if (response.ContainsKey("itemChanges") == true && response["itemChanges"] != null)
							{
								IDictionary<string, object> itemChanges = response["itemChanges"] as IDictionary<string, object>;
								if (itemChanges != null)
								{
									foreach (KeyValuePair<string, object> pair in itemChanges)
									{
										// Each value is the new count for that item, not a change
										// to add.
										InventoryData.Inventory.SetPossessNum(pair.Key, System.Convert.ToInt32(pair.Value.ToString()));
									}
								}
							}

							// No. of items list
							TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
							// The cast requires the town sequence to be current, and it runs after
							// all fields are updated so the list shows the final values.
							townSeqObj.SetupInventoryList();

							// Change message status
							PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
							if (playerData != null)
							{
								playerData.SetMessageStatus(mail_.ID, newStatus);
							}
							isProcDecide_ = true;

							// The step moves to the notice dialog, not straight to Idle, so the
							// player sees what was received.
							ChangeStep(Step.ClaimRewardNotify);
						};
						request.ErrorCallback += delegate(IDictionary<string, object> response)
						{
							ChangeStep(Step.Idle);
						};
						NetServiceLocator.GetService().SendRequest(request);
						ChangeSubStep(1);
					}
					break;
				case 1:
					break;
				}
				break;
			case Step.ClaimRewardNotify:
				switch (subStep_)
				{
				case 0:
					// Reward receipt notification dialog presentation
					FollowUty.StartClaimMailRewardNotifyDialog(dlgWin_, mail_);
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd())
					{
						ChangeStep(Step.Idle);
					}
					break;
				}
				break;
			case Step.BuyGoldConfirm:
				switch (subStep_)
				{
				case 0:
					List<string> productIDList = BillingServiceLocator.GetService().GetProductList();
					// The gold dialog is shown only when the billing service lists products;
					// otherwise a warning is logged and the flow ends.
					if (productIDList != null && productIDList.Count > 0)
					{
						// Display gold purchase confirmation dialog
						FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
						ChangeSubStep(1);
					}
					else
					{
						solritor.Debug.Warning("MailboxProcess: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
						ChangeStep(Step.Idle);
					}
					break;
				case 1:
					if (dlgWin_.IsDialogEnd())
					{
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						// A null or empty product ID means the player declined.
						if (string.IsNullOrEmpty(productID_) == false)
						{
							ChangeStep(Step.BuyGoldExecute);
						}
						else
						{
							ChangeStep(Step.Idle);
						}
					}
					break;
				}
				break;
			case Step.BuyGoldExecute:
				// The purchase is started and the flow ends at once; its result is not handled
				// here.
				BillingServiceLocator.GetService().Purchase(productID_);
				ChangeStep(Step.Idle);
				break;
			case Step.AddSlotConfirm:
				switch (subStep_)
				{
				case 0:
					// Increase possession item number upper limit confirmation dialog presentation
					FollowUty.StartAddInventorySlotConfirmDialog(dlgWin_, false);
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd())
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							// Is gold sufficient?
							if (InventoryData.Inventory.Gold >= 100)
							{
								// At least 100 gold goes straight to the slot request; less than
								// that offers a gold purchase instead.
								ChangeStep(Step.AddSlotExecute);
							}
							else
							{
								ChangeStep(Step.BuyGoldConfirm);
							}
						}
						else
						{
							ChangeStep(Step.Idle);
						}
					}
					break;
				}
				break;
			case Step.AddSlotExecute:
				switch (subStep_)
				{
				case 0:
					NetRequest request = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
					request.Block = true;
					request.Callback += delegate(IDictionary<string, object> response)
					{
						// Number of slots
						if (response.ContainsKey("size") == true && response["size"] != null)
						{
							// The slot limit is replaced by the server's size value, not
							// incremented locally.
							InventoryData.Inventory.SlotNum = System.Convert.ToInt32(response["size"].ToString());
						}

						// Gold
						if (response.ContainsKey("gold") == true && response["gold"] != null)
						{
							InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
						}

						// No. of items list
						TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						townSeqObj.SetupInventoryList();

						ChangeStep(Step.AddSlotNotify);
					};
					request.ErrorCallback += delegate(IDictionary<string, object> response)
					{
						// On an error reply the flow returns to Idle with the inventory left
						// unchanged.
						ChangeStep(Step.Idle);
					};
					NetServiceLocator.GetService().SendRequest(request);
					ChangeSubStep(1);
					break;
				case 1:
					break;
				}
				break;
			case Step.AddSlotNotify:
				switch (subStep_)
				{
				case 0:
					// Increase possession item number upper limit notification dialog presentation
					FollowUty.StartAddInventorySlotNotifyDialog(dlgWin_);
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd())
					{
						ChangeStep(Step.Idle);
					}
					break;
				}
				break;
			case Step.ExpiredNotify:
				switch (subStep_)
				{
				case 0:
					// Validity period notification dialog
					FollowUty.StartExpiredMailNotifyDialog(dlgWin_);
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd())
					{
						ChangeStep(Step.Idle);
					}
					break;
				}
				break;
			}
		}

		/// <summary>
		/// Change processing stage.
		/// </summary>
		/// <param name="step">Processing stage</param>
		private void ChangeStep(Step step)
		{
			step_ = step;
			// Every step begins at sub-step 0, which is where its dialog or request starts.
			subStep_ = 0;
		}

		/// <summary>
		/// Change sub-step of processing stage.
		/// </summary>
		/// <param name="subStep">Sub-step of processing stage</param>
		private void ChangeSubStep(int subStep)
		{
			subStep_ = subStep;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Set dialog window.
		/// </summary>
		/// <param name="dlgWin">Dialog window</param>
		public void SetDialogWindow(DialogWindow dlgWin)
		{
			dlgWin_ = dlgWin;
		}

		/// <summary>
		/// Set mail message.
		/// </summary>
		/// <param name="mail">Mail message</param>
		public void SetMailMessage(MailMessage mail)
		{
			mail_ = mail;
		}

		/// <summary>
		/// Start deletion process.
		/// </summary>
		public void StartDeleteProcess()
		{
			// The flag is cleared at each start so that IsProcessDecide reports only the latest
			// flow.
			isProcDecide_ = false;
			ChangeStep(Step.DeleteConfirm);
		}

		/// <summary>
		/// Cancel the deletion process.
		/// </summary>
		public void CancelDeleteProcess()
		{
			// Cancelling works only while the confirm dialog is open; once the request is sent, it
			// runs to its callback.
			if (step_ == Step.DeleteConfirm)
			{
				dlgWin_.CancelDialog();
				ChangeStep(Step.Idle);
			}
		}

		/// <summary>
		/// It is during deletion processing?
		/// </summary>
		/// <returns>"true" if you are in the middle ; otherwise "false"</returns>
		public bool IsDeleteProcess()
		{
			switch (step_)
			{
			case Step.DeleteConfirm:
			case Step.DeleteExecute:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Start receipt processing.
		/// </summary>
		public void StartClaimRewardProcess()
		{
			isProcDecide_ = false;
			ChangeStep(Step.ClaimRewardConfirm);
		}

		/// <summary>
		/// Cancel the reward receipt process.
		/// </summary>
		public void CancelClaimRewardProcess()
		{
			// Only these confirm steps can be cancelled. ClaimRewardConfirm moves on within a
			// single Update, so it is rarely still active here.
			if (step_ == Step.ClaimRewardConfirm ||
				step_ == Step.BuyGoldConfirm ||
				step_ == Step.AddSlotConfirm)
			{
				dlgWin_.CancelDialog();
				ChangeStep(Step.Idle);
			}
		}

		/// <summary>
		/// Are you engaging in reward receipt processing?
		/// </summary>
		/// <returns>"true" if you are in the middle ; otherwise "false"</returns>
		public bool IsClaimRewardProcess()
		{
			switch (step_)
			{
			case Step.ClaimRewardConfirm:
			case Step.ClaimRewardExecute:
			case Step.ClaimRewardNotify:
			case Step.BuyGoldConfirm:
			case Step.BuyGoldExecute:
			case Step.AddSlotConfirm:
			case Step.AddSlotExecute:
			case Step.AddSlotNotify:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Start of validity period process.
		/// </summary>
		public void StartExpiredProcess()
		{
			isProcDecide_ = false;
			ChangeStep(Step.ExpiredNotify);
		}

		/// <summary>
		/// Cancel the validity period notification.
		/// </summary>
		public void CancelExpiredProcess()
		{
		}

		/// <summary>
		/// Are you in the middle of validity process?
		/// </summary>
		/// <returns>"true" if you are in the middle ; otherwise "false"</returns>
		public bool IsExpiredProcess()
		{
			switch (step_)
			{
			case Step.ExpiredNotify:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Is the process I am doing?
		/// </summary>
		/// <returns>"true" if you are in the middle ; otherwise "false"</returns>
		public bool IsAnyProcess()
		{
			// This is false only in Idle, because every other step belongs to one of the three
			// flows.
			return IsDeleteProcess() || IsClaimRewardProcess() || IsExpiredProcess();
		}

		/// <summary>
		/// Check if the process ended with an affirmative result.
		/// </summary>
		/// <returns>"true" if the process decision (some change done) ; otherwise "false" </returns>
		public bool IsProcessDecide()
		{
			return isProcDecide_;
		}

		#endregion

		#region Private variables
		/// <summary>
		/// Step.
		/// </summary>
		private Step step_;

		/// <summary>
		/// Sub-step.
		/// </summary>
		private int subStep_;

		/// <summary>
		/// Dialog window.
		/// </summary>
		private DialogWindow dlgWin_;

		/// <summary>
		/// Mail message.
		/// </summary>
		private MailMessage mail_;

		/// <summary>
		/// Product ID.
		/// </summary>
		private string productID_;

		/// <summary>
		/// Process decision done.
		/// </summary>
		private bool isProcDecide_;
		#endregion
	}
}
