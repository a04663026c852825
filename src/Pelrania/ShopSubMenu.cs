/*
 * Drives a shop sub-menu made of two paired controls: a decide button and a banner, each with its
 * own message control. The Setup* methods choose a Mode and fill the per-button state in
 * btnInfoes_ with visibility, button type, text and measured line counts. Update then calls
 * SetupButtonDisp every frame, which places and sizes the controls from that state and redraws
 * text only when the text or canvas size has changed. In Make_Progress mode, Update also replays
 * SetupShopInfo with cached arguments so the time-left text keeps moving. The constructor
 * registers the controls with UIMng and creates the tag parser, and PreDestroy releases both.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;


namespace Pelrania
{
	public class ShopSubMenu : ShopPartsBase
	{
		// Member.

		private const float BTN_POS_Z = -10.27f;
		private const float MSG_POS_Z = -10.29f;
		private const float BTN_INSIDE_MARGIN_X = 32f;
		/// <summary>
		/// The decide button is 5/8 of the screen width, before division by the resolution ratio.
		/// </summary>
		private const float BTN_DISP_RATIO_X = 5f / 8f;
		private const float BTN_DISP_SIZE_Y = 64f;
		/// <summary>
		/// The banner message area is 7/10 of the banner width.
		/// </summary>
		private const float BNR_MSG_DISP_RATIO_X = 7f / 10f;
		/// <summary>
		/// Banner height is 2 * 28 margin plus 32 per text line, so two lines give 56 + 64 = 120
		/// before resolution and dpi scaling.
		/// </summary>
		private const float MSG_DISP_MARGIN_Y = 28f;
		private const float MSG_DISP_LINE_SIZE_Y = 32f;
		/// <summary>
		/// Reference heights used as divisors when computing message scale: 36 for the banner, 64
		/// for the decide button.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 36f;
		private const float BTN_MSG_RES_SIZE_Y = 64f;

		// Control.

		static UIWindowButtonBuildInfo[]	g_infoList =
		{
			new UIWindowButtonBuildInfo("WinSSMDec", Vector3.zero, Vector2.zero, GameConst.CommonRoundButtonsUvs, true, 0, 1, 2, "common/button_01"),
			new UIWindowButtonBuildInfo("WinSSMBnr", Vector3.zero, Vector2.zero, GameConst.CommonEmptyUvs, false, 0, 0, 0,  "common/button_01"),
		};

		/// <summary>
		/// Entries line up by index with g_infoList and BTN_ID; Init finds each control through its
		/// name.
		/// </summary>
		static UIMessageBuildInfo[]	g_msgInfoList =
		{
			new UIMessageBuildInfo("MsgSSMDec", Vector3.zero, Vector2.zero, string.Empty),
			new UIMessageBuildInfo("MsgSSMBnr", Vector3.zero, Vector2.zero, string.Empty),
		};

		/// <summary>
		/// Arguments from the last SetupShopInfo call are cached so Update can replay it.
		/// synthType_ and synthState_ also feed the layout offsets.
		/// </summary>
		private Mode mode_;
		private TownType townType_;
		private SpotType spotType_;
		private SynthesisType synthType_;
		private int synthSlotIndex_;
		private SynthesisState synthState_;

		/// <summary>
		/// Preset slots are shared between uses, so each use sets its slots just before calling
		/// ParseText.
		/// </summary>
		private TextTagParser	parser_;

		// LocalStruct.

		private struct BtnInfo
		{
			/// <summary>
			/// Per-button visibility; it only shows when the overall isDisp_ is also true.
			/// </summary>
			public bool						isDisp;
			public bool						isOperate;
			/// <summary>
			/// Forces the highlighted look even when the button lacks focus.
			/// </summary>
			public bool						isPress;
			public UIWindowButtonCtrl		btnCtrl;
			public UIMessageCtrl			msgCtrl;
			public string					text;
			public string					subText;
			/// <summary>
			/// Line counts come from the message control and set both the banner height and the
			/// vertical placement of the text.
			/// </summary>
			public float					lineNum;
			public float					subLineNum;
			/// <summary>
			/// The last values actually drawn; SetupButtonDisp compares against them to skip
			/// redundant redraws.
			/// </summary>
			public string					msgText;
			public string					msgSubText;
			public Vector2					msgCanvasSize;
			public GameConst.CommonButtonType	btnType;

			/// <summary>
			/// Every field is assigned, as a C# struct constructor requires.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp			= _isDisp;
				isOperate		= _isOperate;
				isPress			= _isPress;
				btnCtrl			= null;
				msgCtrl			= null;
				text			= null;
				subText			= null;
				lineNum			= 0f;
				subLineNum		= 0f;
				msgText			= null;
				msgSubText		= null;
				msgCanvasSize	= Vector2.zero;
				btnType			= GameConst.CommonButtonType.Affirmative;
			}
		}
		
		// GlobalEnum.
	
		public enum BTN_ID
		{
			/// <summary>
			/// These values index btnInfoes_ and both build-info arrays; NUM is the button count.
			/// </summary>
			DECIDE	= 0,
			BANNER,
			NUM,
		};

		/// <summary>
		/// Records which Setup* method ran last, and GetButtonSuitableDispPos lays out according to
		/// it.
		/// </summary>
		private enum Mode
		{
			Make_Progress	= 0,
			Synthesis_Requirement_Before,
			Synthesis_Requirement_After,
			Bazaar_Offer,
			Num,
		};

		// Member.

		BtnInfo[]	btnInfoes_;

		// Initialize.

		public ShopSubMenu() { Init(); }
		
		// Finalize.
	
		public void PreDestroy() { Term(); }
	
		// Updater.
	
		public void Update()
		{
			// Rebuilding every frame keeps the remaining-time string in step with the clock.
			if (mode_ == Mode.Make_Progress)
			{
				SetupShopInfo(townType_, spotType_, synthType_, synthSlotIndex_, synthState_);
			}

			// Applies whatever state the setup methods left in btnInfoes_.
			SetupButtonDisp();
		}
		
		// UI.

		public void SetUIEnable(bool isUIEnable)
		{
			// btnInfoes_ is null only after Term, so this and the other guards make calls after
			// PreDestroy do nothing.
			if (btnInfoes_ == null)
				return;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl buttonAccess = btnInfoes_[i].btnCtrl;
				if (buttonAccess != null)
					buttonAccess.SetEnable(isUIEnable);
				UIMessageCtrl messageAccess = btnInfoes_[i].msgCtrl;
				if (messageAccess != null)
					messageAccess.SetEnable(isUIEnable);
			}
		}

		public override void SetDisp(bool isDisp)
		{
			// Defaults to animated rather than immediate display.
			SetDisp(isDisp, false);
		}
		
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// The flag is stored before the guard, so it survives even with no buttons and is used
			// by later layout.
			isDisp_ = isDisp;

			if (btnInfoes_ == null)
				return;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl buttonAccess = btnInfoes_[i].btnCtrl;
				if (buttonAccess != null)
					buttonAccess.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
				UIMessageCtrl messageAccess = btnInfoes_[i].msgCtrl;
				if (messageAccess != null)
					messageAccess.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
			}
		}

		/// <summary>
		/// Reports true as soon as any button controller reports it is operating.
		/// </summary>
		public bool IsOperating()
		{
			if (btnInfoes_ == null)
				return false;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl buttonAccess = btnInfoes_[i].btnCtrl;
				if (buttonAccess != null && buttonAccess.IsOperating())
					return true;
			}

			return false;
		}

		public void ResetAllButton()
		{
			if (btnInfoes_ == null)
				return;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl buttonAccess = btnInfoes_[i].btnCtrl;
				if (buttonAccess != null)
					buttonAccess.Reset();
			}
		}

		/// <summary>
		/// Only the flag changes; the next Update applies it. Any later Setup* call overwrites it.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			if (btnInfoes_ == null)
				return;

			btnInfoes_[(int)id].isDisp = isDisp;
		}

		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			if (btnInfoes_ == null)
				return;

			btnInfoes_[(int)id].isOperate = isOperate;
		}

		/// <summary>
		/// Returns false when the controller was never found.
		/// </summary>
		public bool IsButtonDecide(BTN_ID id)
		{
			if (btnInfoes_ == null)
				return false;

			UIWindowButtonCtrl buttonAccess = btnInfoes_[(int)id].btnCtrl;
			if (buttonAccess != null)
				return buttonAccess.IsDecide();
			return false;
		}

		public void SetButtonType(BTN_ID id, GameConst.CommonButtonType btnType)
		{
			if (btnInfoes_ == null)
				return;

			btnInfoes_[(int)id].btnType = btnType;
		}

		// Internal.

		public void SetupShopInfo(TownType townType, SpotType spotType, SynthesisType type, int slotIndex, SynthesisState state)
		{
			// Caching happens before the early return, so Update keeps replaying the call even
			// while the menu is hidden.
			mode_			= Mode.Make_Progress;
			townType_		= townType;
			spotType_		= spotType;
			synthType_		= type;
			synthSlotIndex_	= slotIndex;
			synthState_		= state;

			string shopID = ShopDataHelper.GetShopID(townType, spotType);
			// Nothing is rebuilt while hidden or when the town and spot give no shop ID.
			if (btnInfoes_ == null || shopID == null || !isDisp_)
				return;

			// endTime starts at now, so a missing process record or endTime entry leaves endTime
			// equal to now.
			DateTime now = DateTimeManager.GetNowDateTime().ToLocalTime();
			DateTime endTime = now;
			{
				// The process record is a string-keyed dictionary; only its "endTime" entry is
				// read, as a network date string.
				Dictionary<string, object> synProError = InventoryData.Inventory.GetSynthesisProcess(shopID, type, slotIndex);
				if (synProError != null)
				{
					if (synProError.ContainsKey("endTime") && synProError["endTime"] != null)
						endTime = TimelineDataHelper.GetDateTimeByNetString((string)synProError["endTime"]).ToLocalTime();
				}
			}

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				bool isDisp = true;
				bool isOperate = true;
				GameConst.CommonButtonType btnType = GameConst.CommonButtonType.Affirmative;
				string text = string.Empty;
				string subText = string.Empty;
				if (i == (int)BTN_ID.DECIDE)
				{
					// While processing, the decide button becomes the Important type and its text
					// is parsed with preset slots 0 and 1 filled. States other than Processing and
					// Processed leave the text empty but still visible.
					if (state == SynthesisState.Processing)
					{
						parser_.SetPresetText(0, 1.ToString());
						parser_.SetPresetText(1, 50.ToString());
						text = parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_ReduceTime").GetDispText());
						btnType = GameConst.CommonButtonType.Important;
					}
					else if (state == SynthesisState.Processed)
					{
						text = TextMng.GetTextObj("MES_Blacksmith_Menu_Receive").GetDispText();
					}
				}
				else if (i == (int)BTN_ID.BANNER)
				{
					if (state == SynthesisState.Processing)
					{
						switch (type)
						{
						// Any unlisted synthesis type falls through to the Alchemy text.
						default:
						case SynthesisType.Alchemy:		text = TextMng.GetTextObj("MES_Blacksmith_Menu_Alchemy_Processing").GetDispText();		break;
						case SynthesisType.Synthesis:	text = TextMng.GetTextObj("MES_Blacksmith_Menu_Make_Processing").GetDispText();			break;
						case SynthesisType.Strengthen:	text = TextMng.GetTextObj("MES_Blacksmith_Menu_Enhance_Processing").GetDispText();		break;
						case SynthesisType.Downgrade:	text = TextMng.GetTextObj("MES_Blacksmith_Menu_Decline_Processing").GetDispText();		break;
						case SynthesisType.Fusion:		text = TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Processing").GetDispText();	break;
						case SynthesisType.Polish:		text = TextMng.GetTextObj("MES_Blacksmith_Menu_Polish_Processing").GetDispText();		break;
						}
						// Slot 0 is reused here for the remaining-time string shown as the banner
						// subtext.
						parser_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(endTime));
						subText = parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Progress_Processing").GetDispText());
					}
					else if (state == SynthesisState.Processed)
					{
						text = TextMng.GetTextObj("MES_Blacksmith_Progress_Processed").GetDispText();
					}
				}

				btnInfoes_[i].isDisp	= isDisp;
				btnInfoes_[i].isOperate	= isOperate;
				btnInfoes_[i].btnType	= btnType;
				btnInfoes_[i].text		= text;
				btnInfoes_[i].subText	= subText;

				// Without a message control the line counts fall to 0, which shrinks the banner to
				// its margins.
				UIMessageCtrl msgAccess = btnInfoes_[i].msgCtrl;
				if (msgAccess != null)
				{
					btnInfoes_[i].lineNum		= msgAccess.GetMessageLineNum(text);
					btnInfoes_[i].subLineNum	= msgAccess.GetMessageLineNum(subText);
				}
				else
				{
					btnInfoes_[i].lineNum		= 0f;
					btnInfoes_[i].subLineNum	= 0f;
				}
			}
		}

		public void SetupSynthesizeRequirementInfo(string itemID, string itemKey, string itemID2, string itemKey2, bool isForAfter, bool isForConfirm)
		{
			// The after/before choice picks the mode, which changes how far below the banner the
			// buttons sit.
			mode_ = isForAfter ? Mode.Synthesis_Requirement_After : Mode.Synthesis_Requirement_Before;
			synthType_ = SynthesisType.Fusion;
			synthState_ = SynthesisState.None;

			if (btnInfoes_ == null)
				return;

			// The recipe is empty when the summed rarity falls outside 2..10, and that case
			// becomes isRareZero.
			Dictionary<string, int> recipeItems = GetSynthesizeFusionRecipeItems(itemID, itemKey, itemID2, itemKey2);
			int fee = GetSynthesizeFee(itemID, itemKey, itemID2, itemKey2);
			int hours = GetSynthesizeHours(itemID, itemKey, itemID2, itemKey2);
			bool isRareZero = false;
			bool isLackItem = false;

			// The player lacks materials if any ingredient count is below the requirement or gold
			// is below the fee. Gold is checked only when a recipe exists.
			if (0 < recipeItems.Count)
			{
				foreach (var pair in recipeItems)
				{
					if (InventoryData.Inventory.GetPossessNum(pair.Key) < pair.Value)
					{
						isLackItem = true;
						break;
					}
				}

				if (InventoryData.Inventory.Gold < fee)
					isLackItem = true;
			}
			else
			{
				isRareZero = true;
			}

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				bool isDisp = true;
				bool isOperate = true;
				GameConst.CommonButtonType btnType = GameConst.CommonButtonType.Affirmative;
				StringBuilder text = new StringBuilder();
				text.Length = 0;
				if (i == (int)BTN_ID.DECIDE)
				{
					if (isForAfter)			{ text.Append(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Start").GetDispText());		}
					else					{ text.Append(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_ToPreview").GetDispText());	}

					if (isForAfter)
					{
						// On the after screen, the decide button hides when only confirming, when
						// no recipe exists, or when materials are short. On the before screen it
						// hides only when no recipe exists.
						if (isForConfirm || isRareZero || isLackItem)
						{
							isDisp		= false;
							isOperate	= false;
						}
					}
					else
					{
						if (isRareZero)
						{
							isDisp		= false;
							isOperate	= false;
						}
					}
				}
				else if (i == (int)BTN_ID.BANNER)
				{
					// The fusion recipe holds at most one key, so the icon text comes from that
					// single ingredient.
					string itemIcon = string.Empty;
					if (0 < recipeItems.Count)
					{
						foreach (var key in recipeItems.Keys)
						{
							itemIcon = TextMng.GetTextObj("MES_" + key).GetDispText();
							break;
						}
					}

					string dispFee	= fee.ToString();
					// Slot 0 first holds the hours value and is parsed into dispHours. Only then
					// is it overwritten with the icon, so this order matters.
					parser_.SetPresetText(0, hours.ToString());
					string dispHours = parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Hours").GetDispText());

					parser_.SetPresetText(0, itemIcon);
					parser_.SetPresetText(1, dispFee);
					parser_.SetPresetText(2, dispHours);
					if (isForAfter)					{ text.Append(parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_After").GetDispText()));		}
					else if (isRareZero)			{ text.Append(parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Before_Unable").GetDispText()));	}
					else							{ text.Append(parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Before_Able").GetDispText())); }
				}

				btnInfoes_[i].isDisp	= isDisp;
				btnInfoes_[i].isOperate	= isOperate;
				btnInfoes_[i].btnType	= btnType;

				btnInfoes_[i].text		= text.ToString();
				btnInfoes_[i].subText	= string.Empty;

				UIMessageCtrl msgAccess = btnInfoes_[i].msgCtrl;
				if (msgAccess != null)
				{
					btnInfoes_[i].lineNum		= msgAccess.GetMessageLineNum(btnInfoes_[i].text);
					btnInfoes_[i].subLineNum	= msgAccess.GetMessageLineNum(btnInfoes_[i].subText);
				}
				else
				{
					btnInfoes_[i].lineNum		= 0f;
					btnInfoes_[i].subLineNum	= 0f;
				}
			}
		}

		/// <summary>
		/// Missing or unfound items count as rarity 0. For example, rarities 3 and 4 give
		/// {"ingredient_PhilosStone_7": 1}, while a sum of 1 gives an empty recipe.
		/// </summary>
		public Dictionary<string, int> GetSynthesizeFusionRecipeItems(string itemID, string itemKey, string itemID2, string itemKey2)
		{
			Dictionary<string, int> recipe = new Dictionary<string, int>();

			int addRarity = GetItemRarity(itemID, itemKey) + GetItemRarity(itemID2, itemKey2);
			if (2 <= addRarity && addRarity <= 10)
			{
				string resultItemID = string.Format("ingredient_PhilosStone_{0}", addRarity);
				recipe.Add(resultItemID, 1);
			}

			return recipe;
		}

		/// <summary>
		/// Always one polishing stone; the arguments do not affect the result.
		/// </summary>
		public Dictionary<string, int> GetSynthesizePolishRecipeItems(string itemID, string itemKey, string itemID2, string itemKey2)
		{
			Dictionary<string, int> recipe = new Dictionary<string, int>();

			string resultItemID = "ingredient_PolishingStone";
			recipe.Add(resultItemID, 1);

			return recipe;
		}

		/// <summary>
		/// Unfound or unnamed items add 0 to the fee.
		/// </summary>
		public int GetSynthesizeFee(string itemID, string itemKey, string itemID2, string itemKey2)
		{
			return GetItemPrice(itemID, itemKey) + GetItemPrice(itemID2, itemKey2);
		}

		/// <summary>
		/// Uses the same rarity sum as the fusion recipe, so rarities 3 and 4 give 7 hours.
		/// </summary>
		public int GetSynthesizeHours(string itemID, string itemKey, string itemID2, string itemKey2)
		{
			return GetItemRarity(itemID, itemKey) + GetItemRarity(itemID2, itemKey2);
		}

		/// <summary>
		/// Returns 0 when either string is null or empty or no equipment matches.
		/// </summary>
		private int GetItemRarity(string itemID, string itemKey)
		{
			if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey))
			{
				EquipmentData equip = InventoryData.Inventory.SearchEquipmentData(itemID, itemKey);
				if (equip != null)
					return equip.Rarity;
			}

			return 0;
		}

		private int GetItemPrice(string itemID, string itemKey)
		{
			if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey))
			{
				EquipmentData equip = InventoryData.Inventory.SearchEquipmentData(itemID, itemKey);
				if (equip != null)
					return equip.Price;
			}

			return 0;
		}

		/// <summary>
		/// The banner is hidden and operation is off; only the decide button shows the offer text.
		/// </summary>
		public void SetupBazaarOfferInfo()
		{
			mode_		= Mode.Bazaar_Offer;

			if (btnInfoes_ == null)
				return;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				bool isDisp = true;
				bool isOperate = true;
				GameConst.CommonButtonType btnType = GameConst.CommonButtonType.Affirmative;
				StringBuilder text = new StringBuilder();
				text.Length = 0;
				if (i == (int)BTN_ID.DECIDE)
				{
					text.Append(TextMng.GetTextObj("MES_Bazaar_Menu_Offer").GetDispText());
				}
				else if (i == (int)BTN_ID.BANNER)
				{
					isDisp = false;
					isOperate = false;
				}

				btnInfoes_[i].isDisp	= isDisp;
				btnInfoes_[i].isOperate	= isOperate;
				btnInfoes_[i].btnType	= btnType;

				btnInfoes_[i].text		= text.ToString();
				btnInfoes_[i].subText	= string.Empty;

				UIMessageCtrl msgAccess = btnInfoes_[i].msgCtrl;
				if (msgAccess != null)
				{
					btnInfoes_[i].lineNum		= msgAccess.GetMessageLineNum(btnInfoes_[i].text);
					btnInfoes_[i].subLineNum	= msgAccess.GetMessageLineNum(btnInfoes_[i].subText);
				}
				else
				{
					btnInfoes_[i].lineNum		= 0f;
					btnInfoes_[i].subLineNum	= 0f;
				}
			}
		}

		// Helper.

		private void Init()
		{
			// The menu starts hidden until SetDisp(true).
			isDisp_		= false;
			isOperate_	= true;

			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				btnInfoes_[i] = new BtnInfo(true, true, false);
			}

			// Controls are registered first, then looked up by name. A failed lookup leaves that
			// controller null, and the other methods skip null controllers.
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl buttonAccess = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if (buttonAccess != null)
					btnInfoes_[i].btnCtrl = buttonAccess;
			}

			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIMessageCtrl messageAccess = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (messageAccess != null)
					btnInfoes_[i].msgCtrl = messageAccess;

				btnInfoes_[i].text		= string.Empty;
				btnInfoes_[i].subText	= string.Empty;
				btnInfoes_[i].lineNum	= 0f;
			}

			// The parser is created last; every Setup* method depends on it.
			CreateTagParser();
		}

		private void Term()
		{
			// After this, btnInfoes_ is null and every public method returns early.
			DestroyTagParser();

			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);

			if (btnInfoes_ != null)
				btnInfoes_ = null;
		}

		private void SetupButtonDisp()
		{
			if (btnInfoes_ == null)
				return;

			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl buttonAccess = btnInfoes_[i].btnCtrl;
				UIMessageCtrl messageAccess = btnInfoes_[i].msgCtrl;
				// A button needs both its button and message controls to be laid out.
				if (buttonAccess == null || messageAccess == null)
					continue;

				bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
				// The control counts as highlighted when it holds UI focus or isPress is set.
				bool isCntl = (UIMng.GetInstance().GetFocusControl() == buttonAccess) || btnInfoes_[i].isPress;

				// Button.

				buttonAccess.SetEnable(true);
				buttonAccess.SetDisp(isDisp);

				Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 size = GetButtonSuitableDispSize((BTN_ID)i);

				buttonAccess.SetPos(pos);
				buttonAccess.SetSize(size);

				if (i == (int)BTN_ID.DECIDE)
				{
					// Each button type uses a block of three animation numbers: base for normal
					// and disabled, base + 1 for on or highlighted. For example, a btnType value
					// of 1 gives off 3 (or 4 when highlighted), on 4 and disable 3.
					int animNo = (int)btnInfoes_[i].btnType * 3;
					buttonAccess.SetOffAnimNo(isCntl ? animNo + 1 : animNo);
					buttonAccess.SetOnAnimNo(animNo + 1);
					buttonAccess.SetDisableAnimNo(animNo);
				}

				// A decide on the banner is cleared each frame so it does not stay latched.
				if (i == (int)BTN_ID.BANNER && buttonAccess.IsDecide())
					buttonAccess.Reset();

				// Message.

				Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
				Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);
				float scale;
				// The banner uses a fixed 32/36 scale; the decide button scales its message height
				// against 64. Dividing msgSize by scale gives the canvas in unscaled font units.
				if (i == (int)BTN_ID.BANNER)		{ scale = MSG_DISP_LINE_SIZE_Y / MSG_RES_SIZE_Y; }
				else								{ scale = msgSize.y / BTN_MSG_RES_SIZE_Y; }
				Vector2 msgCanvasSize = msgSize / scale;

				messageAccess.SetEnable(true);
				messageAccess.SetDisp(isDisp);
				messageAccess.SetPos(msgPos);
				messageAccess.SetScale(new Vector3(scale, scale, 1f));
				if (i == (int)BTN_ID.BANNER)		{ messageAccess.SetColor(Color.black); }
				else								{ messageAccess.SetColor(isCntl ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR); }

				// Redraw happens only when the text, subtext or canvas size differs from what was
				// last drawn.
				if (btnInfoes_[i].text != btnInfoes_[i].msgText || btnInfoes_[i].subText != btnInfoes_[i].msgSubText || msgCanvasSize != btnInfoes_[i].msgCanvasSize)
				{
					solritor.Font fontAccess = messageAccess.GetMessage().GetFont();
					fontAccess.ClearDraw();

					Vector2 strSize;
					string text = btnInfoes_[i].text;
					string subText = btnInfoes_[i].subText;
					float lineNum = btnInfoes_[i].lineNum;
					float subLineNum = btnInfoes_[i].subLineNum;
					// The block of drawLineNum lines is centred vertically and each string is
					// centred horizontally. With lineNum 1 and subLineNum 1, text is drawn at y =
					// 32 * 2 * -0.5 = -32 and subtext at y = 32 * (-1 + 1) = 0.
					float drawLineNum = lineNum + subLineNum;
					if (!string.IsNullOrEmpty(text))
					{
						strSize = fontAccess.GetStringDrawSize(text);
						// The string is shortened to fit the canvas width, then measured again so
						// centring uses the reduced width.
						text = TimelineDataHelper.GetSizeReducedString(text, strSize.x, msgCanvasSize.x);
						strSize = fontAccess.GetStringDrawSize(text);
						fontAccess.DrawString(text, new Vector2(strSize.x * -0.5f, MSG_DISP_LINE_SIZE_Y * drawLineNum * -0.5f));
					}
					if (!string.IsNullOrEmpty(subText))
					{
						strSize = fontAccess.GetStringDrawSize(subText);
						subText = TimelineDataHelper.GetSizeReducedString(subText, strSize.x, msgCanvasSize.x);
						strSize = fontAccess.GetStringDrawSize(subText);
						fontAccess.DrawString(subText, new Vector2(strSize.x * -0.5f, MSG_DISP_LINE_SIZE_Y * (drawLineNum * -0.5f + lineNum)));
					}

					// The cache is updated only after drawing, so the next frame skips this block
					// until something changes.
					btnInfoes_[i].msgText			= btnInfoes_[i].text;
					btnInfoes_[i].msgSubText		= btnInfoes_[i].subText;
					btnInfoes_[i].msgCanvasSize		= msgCanvasSize;
				}
			}
		}

		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2		naviSize		= HomeNaviBar.GetSuitableDispSize();
			Vector2		tabSize			= HomeTab.GetSuitableDispSize();
			Vector2		staffSize		= ShopBanner.GetSuitableDispSize();
			Vector3		pos;

			Vector2		btnSize			= GetButtonSuitableDispSize(id);

			// ショップ品棚UIのサイズ.
			Vector2 stockItemSize = ShopStockItem.GetSuitableDispSize();

			Vector2		resolution		= GameConst.GetResolution();
			float		resolutionRatio	= GameConst.GetResolutionRatio();

			// offsetTopY is the top screen edge in logical units below the navi bar and shop
			// banner. offsetBottomY is the bottom edge above the tab.
			float offsetTopY = resolution.y * 0.5f / resolutionRatio - (naviSize.y + staffSize.y);
			float offsetBottomY = resolution.y * (-0.5f) / resolutionRatio + tabSize.y;

			float offsetUnderBannerY = 0.0f;

			// This is the space of one or two stock-item heights reserved under the shop banner;
			// Bazaar_Offer keeps 0.
			if (mode_ == Mode.Make_Progress)
			{
				if (synthType_ == SynthesisType.Fusion &&
					synthState_ != SynthesisState.Processed)			{ offsetUnderBannerY = stockItemSize.y * 2; }		// 融合の結果画面で確定ボタンを追加.
				else													{ offsetUnderBannerY = stockItemSize.y; }
			}
			else if (mode_ == Mode.Synthesis_Requirement_Before)		{ offsetUnderBannerY = stockItemSize.y * 2; }
			else if (mode_ == Mode.Synthesis_Requirement_After)			{ offsetUnderBannerY = stockItemSize.y; }

			if (id == BTN_ID.BANNER)
			{
				pos.x			= 0f;
				// The banner centre sits half its height below the reserved space.
				pos.y			= offsetTopY - (offsetUnderBannerY + btnSize.y * 0.5f);
				pos.z			= BTN_POS_Z;
			}
			else
			{
				if (mode_ == Mode.Bazaar_Offer)
				{
					pos.x = 0f;
					// In bazaar mode the decide button sits above the tab, centred in a band one
					// stock item tall.
					pos.y = offsetBottomY + stockItemSize.y * 0.5f;
					pos.z = BTN_POS_Z;
				}
				else
				{
					Vector2 bannerSize = GetButtonSuitableDispSize(BTN_ID.BANNER);

					pos.x			= 0f;
					// In every other mode the decide button sits directly below the banner, whose
					// height depends on its line count.
					pos.y			= offsetTopY - (offsetUnderBannerY + bannerSize.y + btnSize.y * 0.5f);
					pos.z			= BTN_POS_Z;
				}
			}

			return pos;
		}

		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2		size;

			Vector2		resolution		= GameConst.GetResolution();
			float		resolutionRatio	= GameConst.GetResolutionRatio();
			float		dpiRateo		= GameConst.GetDpiRatio();
			// Banner height depends on btnInfoes_, which is checked for null only by callers.
			if (id == BTN_ID.BANNER)
			{
				size.x = resolution.x / resolutionRatio;
				// With one text line and one subtext line, ratio 1 and dpi 1, the height is 28 * 2
				// + 32 * 2 = 120.
				size.y = (MSG_DISP_MARGIN_Y * 2f + MSG_DISP_LINE_SIZE_Y * (btnInfoes_[(int)id].lineNum + btnInfoes_[(int)id].subLineNum)) / resolutionRatio * dpiRateo;
			}
			else
			{
				size.x = (resolution.x * BTN_DISP_RATIO_X) / resolutionRatio;
				size.y = BTN_DISP_SIZE_Y / resolutionRatio * dpiRateo;
			}

			return size;
		}

		private Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			Vector3	pos;

			Vector3 btnPos = GetButtonSuitableDispPos(id);
			// The message is centred on its button and only its depth changes.
			pos = new Vector3(btnPos.x, btnPos.y, MSG_POS_Z);

			return pos;
		}

		private Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			Vector2	size;

			Vector2 btnSize = GetButtonSuitableDispSize(id);
			{
				float		resolutionRatio	= GameConst.GetResolutionRatio();
				float		dpiRateo		= GameConst.GetDpiRatio();
				if (id == BTN_ID.BANNER)
				{
					size.x = btnSize.x * BNR_MSG_DISP_RATIO_X;
					size.y = btnSize.y;
				}
				else
				{
					// The decide message width is the button width less one scaled button height,
					// leaving half that height at each side.
					size.x = btnSize.x - (BTN_DISP_SIZE_Y / resolutionRatio * dpiRateo);
					size.y = btnSize.y;
				}
			}

			return size;
		}

		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			// Allocation is asserted because every Setup* method calls the parser without checking
			// it.
			solritor.Debug.Assert(parser_ != null);
		}

		private void DestroyTagParser()
		{
			// The null check lets this run more than once without error.
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
