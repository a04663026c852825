using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;
using Font = solritor.Font;
using Debug = solritor.Debug;

namespace Pelrania
{
	/// <summary>
	/// The item details displayer for Timeline screen.
	/// </summary>
	public class TimelineItemDisplay : TimelinePartsBase
	{
		// Definitions
		#region Definitions.
		public enum Mode
		{
			Normal,
			Bazaar,
			Polish,

			Num
		}
		#endregion Definitions.

		// Members
		#region Members
		const float WIN_POS_Z = -17.0f;

		/// <summary>
		/// Canvas height in message units. The message scale is the window height divided by this.
		/// </summary>
		const float MSG_RES_SIZE_Y = 768.0f;
		const float MSG_DISP_MARGIN_RATIO_LX = 0.15f;	// The window dispplay margin ratio (left) for message widget.
		const float MSG_DISP_MARGIN_RATIO_RX = 0.15f;	// The window dispplay margin ratio (right) for message widget.
		const float MSG_DISP_OFS_RATIO_X = 0.0f;		// The window displpay offset ratio (horizontal) for message widget.
		const float MSG_DISP_PADD = 16.0f;			// The displayed message base padding.

		const float ITEM_ICON_DISP_OFS_RATIO_X = 0.0f;	// The item icon displpay offset ratio (horizontal).
		const float ITEM_ICON_DISP_OFS_RATIO_Y = 0.215f;	// The item icon displpay offset ratio (vertical).
		/// <summary>
		/// 0.171875 of the window height: 132 units at a height of 768.
		/// </summary>
		const float ITEM_ICON_DISP_SIZE_RATIO_X = 0.171875f;	// The item-icon displpay window size ratio for window size Y (horizontal).
		const float ITEM_ICON_DISP_SIZE_RATIO_Y = 0.171875f;	// The item-icon displpay window size ratio for window size Y (vertical).

		const float ESSENCE_ICON_DISP_SIZE_X = 32.0f;	// The essence icon displayed size (horizontal).
		const float ESSENCE_ICON_DISP_SIZE_Y = 32.0f;	// The essence icon displayed size (vertical).
		const float ESSENCE_ICON_RES_SIZE_X = 64.0f;	// The essence icon resource size (horizontal).
		const float ESSENCE_ICON_RES_SIZE_Y = 64.0f;	// The essence icon resource size (vertical).

		const float RESIST_ICON_DISP_SIZE_X = 32.0f;	// The resistance up icon displayed size (horizontal).
		const float RESIST_ICON_DISP_SIZE_Y = 32.0f;	// The resistance up icon displayed size (vertical).
		const float RESIST_ICON_RES_SIZE_X = 64.0f;	// The resistance up icon resource size (horizontal).
		const float RESIST_ICON_RES_SIZE_Y = 64.0f;	// The resistance up icon resource size (vertical).

		const float ARROW_ICON_DISP_SIZE_X = 48.0f;	// The arrow right icon displayed size (horizontal).
		const float ARROW_ICON_DISP_SIZE_Y = 48.0f;	// The arrow right icon displayed size (vertical).
		const float ARROW_ICON_RES_SIZE_X = 64.0f;	// The arrow right icon resource size (horizontal).
		const float ARROW_ICON_RES_SIZE_Y = 64.0f;	// The arrow right icon resource size (vertical).

		const float MANUAL_DISP_OFS_RATIO_X = 0.0f;		// The manual displpay base offset ratio (horizontal).
		const float MANUAL_DISP_OFS_RATIO_Y = 0.05f;	// The manual displpay base offset ratio (vertical).

		/// <summary>
		/// The line pitch in canvas units. Every row position below is a multiple of its y value,
		/// 40.
		/// </summary>
		static Vector2 g_msgPitch = new Vector2(0, 40);						// The message pitch.
		static Color g_msgColor = Color.black;								// The message color.
		static UIMessageBuildInfo[] g_msgInfoList = {
			new UIMessageBuildInfo("MsgTID", Vector3.zero, Vector2.one)};	// TextBox infomations.

		TextTagParser parser_;

		Mode mode_;										// The target item-display mode.
		EquipmentData equip_;							// The target equipment.

		// for message
		Mode msgMode_;									// The current message display mode.
		EquipmentData msgEquip_;						// The current message display equipment.
		PlayerData msgConcernedPlayer_;					// The current message relevant player.
		Vector2 msgCanvasSize_;							// The current message display canvas size.
		string msgModifiedName_;						// The message control's name.
		bool isMsgRefresh_;								// Does necessary to refresh the message?

		bool isIconAtariRefresh_;						// Does necessary to refresh the item icon hit info?
		string manualItemID_;							// The manualy displayed item ID.
		Vector3 manualPos_;								// The manualy displayed item position.

		GameObject base_;								// The window base.
		TimelineItemBg bg_;								// The background.

		enum BaseBgType
		{
			None = 0,

			Equip,
			ConsIng,

			Num
		}
		/// <summary>
		/// Starts as None (enum default), so the first valid item always loads a layout.
		/// </summary>
		BaseBgType loadedBaseBgType_;					// The current loaded base background type.

		UIMessageCtrl msgCtrl_;							// The message controller.
		ShopStockItemIcon icon_;						// The item icon for shop-stock.

		Sprite essenceIcon_;							// The essence icon.
		Vector3 essenceIconHeadPos_;					// The essence icon drawable area position.
		Vector2 essenceIconRegionSize_;					// The essence icon drawable area size.
		Sprite[] resistIcons_;							// The resistance icons.
		Vector3 resistIconHeadPos_;						// The resistance icon drawable area position.
		Vector2 resistIconRegionSize_;					// The resistance icon drawable area size.
		Sprite arrowIcon_;								// The arrow right icon.
		Vector3 arrowIconHeadPos_;						// The arrow right icon drawable area position.
		Vector2 arrowIconRegionSize_;					// The arrow right icon drawable area size.

		Vector3 baseDispPos_;							// The window displaying base position.
		Vector2 baseDispSize_;							// The window displayed base size.
		float dispRangeZ_;								// The window displaying range Z.

		struct AtariInfo
		{
			/// <summary>
			/// Centre of the hit box in world units; size spans half each way.
			/// </summary>
			public Vector2 pos;							// The item detecting position.
			public Vector2 size;						// The item detecting size.
			public string itemID;						// The target item ID.
		}
		/// <summary>
		/// Rebuilt on each message redraw. It holds text boxes first, then essence and resistance
		/// icon boxes.
		/// </summary>
		List<AtariInfo> atariInfoes_;					// The item detecting informations.
		#endregion Members

		// Methods
		#region Methods
		/// <summary>
		/// Default constructor.
		/// </summary>
		public TimelineItemDisplay() : base()
		{
			// Initialize the member variable.
			Init();
		}

		/// <summary>
		/// Counter for the total instance.
		/// </summary>
		static int totalIndex_ = 0;

		/// <summary>
		/// Pre-Destroy.
		/// </summary>
		public void PreDestroy()
		{
			// Release the member variable.
			Term();
		}

		/// <summary>
		/// Update.
		/// </summary>
		public void Update()
		{
			// Update the base display size.
			baseDispPos_ = GetSuitableDispPos();
			// Position and size are recomputed from the nav bar and tab sizes every frame, so the
			// layout follows any change in resolution or bar size without an explicit refresh.
			baseDispSize_ = GetSuitableDispSize();
			// Sets the z order of the parts. Offsets from baseDispPos_.z are 0.1 of this for the
			// item icon (-0.02), 0.2 for the essence, resistance and arrow icons (-0.04) and 0.3
			// for the message (-0.06).
			dispRangeZ_ = -0.2f;

			// Reset the parameters with each processing.
			manualItemID_ = null;

			// Do the operation processing.
			if (isOperate_)
			{
				// Touch testing runs before the Setup calls below, so it uses the hit list built
				// on an earlier frame. manualItemID_ was cleared just above, so GetManualItemID
				// returns non-null only on the frame of the touch. The message setup must run
				// before the essence and resistance icon setup: it clears the hit list and raises
				// isIconAtariRefresh_, and the icon setups then append their own boxes.
				ProcOperate();
			}

			// Set up and update the displaying base.
			SetupBgDisp();
			// Set up and update the message displaying.
			SetupMessageDisp();
			// Set up and update the icon displaying.
			SetupIconDisp();
			// Set up and update the essence icon displaying.
			SetupEssenceIconDisp();
			// Set up and update the resistance icon displaying.
			SetupResistanceIconDisp();

			// Set up and update the arrow icon displaying.
			SetupArrowIconDisp();

			// Reset the icon atari refresh request.
			isIconAtariRefresh_ = false;
		}

		/// <summary>
		/// Gets the GameObject.
		/// </summary>
		/// <returns>The GameObject.</returns>
		public GameObject GetGameObject()
		{
			return base_;
		}

		/// <summary>
		/// Enable/Disable the UI.
		/// </summary>
		/// <param name="isUIEnable">Is UI enable?</param>
		public void SetUIEnable(bool isUIEnable)
		{
			if (bg_ != null)
			{
				bg_.SetUIEnable(isUIEnable);
			}
			if (msgCtrl_ != null)
			{
				// Set the displaying the window state.
				msgCtrl_.SetEnable(isUIEnable);
			}
		}

		/// <summary>
		/// Sets the hideout window flag.
		/// </summary>
		/// <param name="isDisp">Is the window displayed.</param>
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Sets the hideout window flag.
		/// </summary>
		/// <param name="isDisp">Is the window displayed.</param>
		/// <param name="isImmediately">Whether state-change/animation starts right away.</param>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// Set the base.
			isDisp_ = isDisp;
			// Set each parts.
			if (bg_ != null)
			{
				bg_.SetDisp(isDisp_, isImmediately);
			}
			if (msgCtrl_ != null)
			{
				// Set the displaying the window state.
				msgCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if (icon_ != null)
			{
				// Set the displaying the window state.
				icon_.SetDisp(isDisp_, isImmediately);
			}

			if (essenceIcon_ != null)
			{
				// Set the displaying the window state.
				essenceIcon_.SetDisp(isDisp_ && IsEssenceIconValid(), isImmediately);
			}
			if (resistIcons_ != null)
			{
				// The count 4 matches the size of the resistIcons_ array created in Init.
				for (int ii = 0; ii < 4; ++ii)
				{
					if (resistIcons_[ii] != null)
					{
						// Set the displaying the window state.
						resistIcons_[ii].SetDisp(isDisp_ && IsResistanceIconValid(ii), isImmediately);
					}
				}
			}
			if (arrowIcon_ != null)
			{
				// Set the displaying the window state.
				arrowIcon_.SetDisp(isDisp_ && IsArrowIconDisp(), isImmediately);
			}
		}

		/// <summary>
		/// Is the window displaying.
		/// </summary>
		public bool IsDisp()
		{
			return isDisp_;
		}

		/// <summary>
		/// Sets the display mode.
		/// </summary>
		/// <param name="mode">The target item-display mode.</param>
		public void SetMode(Mode mode)
		{
			mode_ = mode;
		}
		/// <summary>
		/// Gets the display mode.
		/// </summary>
		/// <returns>The target item-display mode.</returns>
		public Mode GetMode()
		{
			return mode_;
		}

		/// <summary>
		/// Sets the equipment data.
		/// </summary>
		/// <param name="equip">The target equipment.</param>
		public void SetEquipmentData(EquipmentData equip)
		{
			equip_ = equip;
		}
		/// <summary>
		/// Gets the equipment data.
		/// </summary>
		/// <returns>The target equipment.</returns>
		public EquipmentData GetEquipmentData()
		{
			return equip_;
		}

		/// <summary>
		/// Refresh the display.
		/// </summary>
		public void Refresh()
		{
			// Request the message refreshing.
			isMsgRefresh_ = true;
		}

		/// <summary>
		/// Gets the manualy displayed item ID.
		/// </summary>
		/// <returns></returns>
		public string GetManualItemID()
		{
			return manualItemID_;
		}

		/// <summary>
		/// Gets the manualy displayed item position.
		/// </summary>
		/// <returns></returns>
		public Vector3 GetManualPos()
		{
			return manualPos_;
		}

		/// <summary>
		/// Initialize the member variable.
		/// </summary>
		void Init()
		{
			// Get the instance-number.
			int num = totalIndex_++;

			mode_ = Mode.Normal;
			equip_ = null;

			// Message.
			msgMode_ = Mode.Normal;
			msgEquip_ = null;
			msgConcernedPlayer_ = null;
			msgCanvasSize_ = Vector2.zero;
			// The static counter makes each instance's name unique, for example "MsgTID_0" and
			// "MsgTID_1". The control is found again by this name just below.
			msgModifiedName_ = g_msgInfoList[0].name_ + '_' + num;
			isMsgRefresh_ = false;

			isIconAtariRefresh_ = false;
			manualItemID_ = null;
			manualPos_ = Vector3.zero;

			// Dispplay element
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// Create the root object.
			base_ = new GameObject("TimelineItemDisplay");
			Debug.Assert(base_ != null);

			// Create the base.
			bg_ = new TimelineItemBg();
			Debug.Assert(bg_ != null);
			// Use the root as the parent.
			if (base_ != null)
			{
				bg_.SetParentGameObject(base_);
			}

			// Create the message.
			// Add the message box.
			UIMessageBuildInfo addMsgInfo = g_msgInfoList[0].Clone();
			addMsgInfo.name_ = msgModifiedName_;
			UIMng.GetInstance().AddMessage(addMsgInfo);
			// This lookup finds the box added on the line above because its name is unique to this
			// instance.
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
			if (msgCtrl_ != null)
			{
				// Set pitch.
				msgCtrl_.SetPitch(g_msgPitch);
				// Set color.
				msgCtrl_.SetColor(g_msgColor);

				// Use the root as the parent.
				if (base_ != null)
				{
					msgCtrl_.SetParentGameObject(base_);
				}
			}

			// Create the icon.
			icon_ = new ShopStockItemIcon(base_);
			Debug.Assert(icon_ != null);

			// Create the essence icon.
			essenceIcon_ = new Sprite(0);
			Debug.Assert(essenceIcon_ != null);
			essenceIcon_.Load("status_icon/status_icon.uss", string.Empty);
			// Use the root as the parent.
			if (base_ != null)
			{
				essenceIcon_.SetParentGameObject(base_);
			}
			essenceIconHeadPos_ = Vector3.zero;
			essenceIconRegionSize_ = Vector2.zero;

			// Create the resistance icon.
			resistIcons_ = new Sprite[4];
			Debug.Assert(resistIcons_ != null);
			for (int ii = 0; ii < 4; ++ii)
			{
				// Clone
				resistIcons_[ii] = essenceIcon_.Clone();
				Debug.Assert(resistIcons_[ii] != null);
				// Use the root as the parent.
				if (base_ != null)
				{
					resistIcons_[ii].SetParentGameObject(base_);
				}
			}
			resistIconHeadPos_ = Vector3.zero;
			resistIconRegionSize_ = Vector2.zero;

			// Create the arrow icon.
			CreateArrowIcon();

			// Create the atari infoes.
			atariInfoes_ = new List<AtariInfo>();

			// Create the text tag parser.
			CreateTagParser();
		}

		/// <summary>
		/// Release the member variable.
		/// </summary>
		void Term()
		{
			// Destroy the text tag parser.
			DestroyTagParser();

			// Atari infoes.
			atariInfoes_ = null;

			// Delete the resistance icon.
			if (resistIcons_ != null)
			{
				// Release runs in reverse order of creation. The resistance icons are clones of
				// the essence icon, so they go before it.
				for (int ii = (4 - 1); ii >= 0; --ii)
				{
					if (resistIcons_[ii] != null)
					{
						resistIcons_[ii].PreDestroy(false);	// No delete on control.
						resistIcons_[ii] = null;
					}
				}
				resistIcons_ = null;
			}
			// Delete the essence icon.
			if (essenceIcon_ != null)
			{
				essenceIcon_.PreDestroy(false);		// No delete on control.
				essenceIcon_ = null;
			}

			// Delete the arrow icon.
			if (arrowIcon_ != null)
			{
				arrowIcon_.PreDestroy(false);		// No delete on control.
				arrowIcon_ = null;
			}

			// Delete the icon.
			if (icon_ != null)
			{
				icon_.PreDestroy();
				icon_ = null;
			}

			// Delete the message.
			if (msgCtrl_ != null)
			{
				// Delete the message box.
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				msgCtrl_ = null;
			}

			// Delete the base.
			if (bg_ != null)
			{
				bg_.PreDestroy();
				bg_ = null;
			}

			// Delete the root object.
			if (base_ != null)
			{
				// The root goes last, after every part parented to it has been released.
				UnityEngine.Object.Destroy(base_);
				base_ = null;
			}
		}

		/// <summary>
		/// Procs the operation.
		/// </summary>
		void ProcOperate()
		{
			// Tests the touch against the hit boxes from the last message build. Text entries were
			// added first and icon entries after them.
			if (Pad.IsTouched())
			{
				// Get the touch point.
				Vector2 touchPoint = GameConst.GetWorldPosByScreenPos(Pad.GetTouchPoint());

				// Detect the atari item.
				for (int ii = 0; ii < atariInfoes_.Count; ++ii)
				{
					// Each box is centred on pos. The bounds are half-open, so a point on the
					// right or top edge belongs to the next box. Example: pos.x 100 and size.x 40
					// cover x from 80 up to, but not including, 120.
					if ((touchPoint.x >= (atariInfoes_[ii].pos.x + atariInfoes_[ii].size.x * -0.5f))
						&& (touchPoint.x < (atariInfoes_[ii].pos.x + atariInfoes_[ii].size.x * 0.5f)))
					{
						if ((touchPoint.y >= (atariInfoes_[ii].pos.y + atariInfoes_[ii].size.y * -0.5f))
							&& (touchPoint.y < (atariInfoes_[ii].pos.y + atariInfoes_[ii].size.y * 0.5f)))
						{
							// Get the touched item.
							manualItemID_ = atariInfoes_[ii].itemID;

							// Set the manualy displayed item position.
							manualPos_.x = touchPoint.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
							// The explanation is placed above the touch by 5% of the window
							// height. Example: height 864 gives +43.2.
							manualPos_.y = touchPoint.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
							manualPos_.z = 0.0f;
							// The first matching box wins, so where boxes overlap the
							// earlier-registered entry takes the touch.
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the suitable display position.
		/// </summary>
		/// <returns></returns>
		Vector3 GetSuitableDispPos()
		{
			Vector2 dispSize;
			Vector2 baseSize;

			dispSize = HomeNaviBar.GetSuitableDispSize();
			baseSize = HomeTab.GetSuitableDispSize();

			Vector3 dispPos = new Vector3();
			dispPos.x = 0.0f;
			// Centres the window in the gap between the two bars. Example: nav bar 100 high and
			// tab 60 high gives y = (60 - 100) * 0.5 = -20.
			dispPos.y = (baseSize.y - dispSize.y) * 0.5f;
			dispPos.z = WIN_POS_Z;

			return dispPos;
		}

		/// <summary>
		/// Gets the suitable display size.
		/// </summary>
		/// <returns></returns>
		Vector2 GetSuitableDispSize()
		{
			Vector2 dispSize;
			Vector2 baseSize;

			dispSize = HomeNaviBar.GetSuitableDispSize();
			baseSize = HomeTab.GetSuitableDispSize();

			Vector2 baseDispSize = new Vector2();
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			// Screen size in UI units minus both bars. Example: resolution 1536x2048 at ratio 2
			// gives 768x1024; with bars of 100 and 60 the height is 864.
			baseDispSize.x = resolution.x / ratio;
			baseDispSize.y = resolution.y / ratio - (dispSize.y + baseSize.y);

			return baseDispSize;
		}

		/// <summary>
		/// Set up the displaying base.
		/// </summary>
		void SetupBgDisp()
		{
			if (bg_ != null)
			{
				// Setup base-background material.
				BaseBgType baseBgType = BaseBgType.None;
				// The type stays None when there is no item or the ID matches no known item kind.
				if (equip_ != null)
				{
					if (equip_.IsValidID())
					{
						baseBgType = BaseBgType.Equip;
					}
					else if (ConsumableItemData.IsValidID(equip_.EquipmentID)
							|| IngredientItemData.IsValidID(equip_.EquipmentID)
							|| AccessoryItemData.IsValidID(equip_.EquipmentID))
					{
						baseBgType = BaseBgType.ConsIng;
					}
				}
				// Change base-background material on different item type.
				if (baseBgType != loadedBaseBgType_)
				{
					// Switch by the item type.
					switch (baseBgType)
					{
					// None has no case, so the previous layout stays loaded. loadedBaseBgType_
					// still becomes None, so the next valid item always triggers a layout change.
					case BaseBgType.Equip:
						bg_.ChangeLayoutType(TimelineItemBg.LayoutType.Equip);
						break;
					case BaseBgType.ConsIng:
						bg_.ChangeLayoutType(TimelineItemBg.LayoutType.ConsIngAcce);
						break;
					}

					// Use the root as the parent.
					if (base_ != null)
					{
						// The parent is set again after every layout change, as Init does once.
						// Keep this after ChangeLayoutType.
						bg_.SetParentGameObject(base_);
					}

					// Keep the current item type as the base-background material.
					loadedBaseBgType_ = baseBgType;
				}
				// Set the displaying the window state.
				bg_.SetDisp(isDisp_);

				bg_.Update();
			}
		}

		/// <summary>
		/// Set up the message displaying.
		/// </summary>
		void SetupMessageDisp()
		{
			// The do/while(false) block only gives the early exit when there is no message
			// control. Everything after the check runs once.
			UIMessageCtrl ctrl = msgCtrl_;
			do
			{
				if (ctrl == null)
				{
					break;
				}

				// Get the size scaled from Y to UI scaling.
				float ratio = baseDispSize_.y / MSG_RES_SIZE_Y;
				// Adjust the target item-data's information window drawing position on the base-window.
				Vector3 newPos  = new Vector3(baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X,
											baseDispPos_.y,
											baseDispPos_.z + dispRangeZ_ * 0.3f);
				// The message is laid out on a canvas 768 units high and scaled to the window.
				// Example: window height 384 gives ratio 0.5. baseDispSize_.y must be positive
				// because ratio is used as a divisor below.
				Vector3 newScale = new Vector3(ratio, ratio, 1.0f);
				// Adjust the target item-data's information window drawable size on the base-window.
				Vector2 newCanvasSize;
				// Width is the window width less 15% margin on each side, in canvas units.
				// Example: width 1024 at ratio 0.5 gives (1024 - 307.2) / 0.5 = 1433.6.
				newCanvasSize.x = (baseDispSize_.x - baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / ratio;
				// This always comes back to MSG_RES_SIZE_Y (768). Only the canvas width varies
				// with the screen.
				newCanvasSize.y = baseDispSize_.y / ratio;

				// Get the bazaar seller player.
				PlayerData bazaarSellerPlayer = null;
				// The seller is looked up only in Bazaar mode with a non-empty SellerID. If the
				// lookup returns null, the seller line is left out.
				if (mode_ == Mode.Bazaar)
				{
					if (equip_ != null)
					{
						if (!string.IsNullOrEmpty(equip_.SellerID))
						{
							bazaarSellerPlayer = PlayerMng.GetInstance()
												.SearchPlayerByPlayerID(equip_.SellerID, string.Empty, true, false);
						}
					}
				}

				// Redraws only when something shown has changed. EquipmentData is compared by
				// reference, so changing the same object in place needs Refresh() to become
				// visible. Each redraw rebuilds all text and all hit boxes from scratch.
				if ((mode_ != msgMode_) || (equip_ != msgEquip_) || (bazaarSellerPlayer != msgConcernedPlayer_)
					|| isMsgRefresh_ || (newCanvasSize != msgCanvasSize_))
				{
					// Draw the message into the window.
					StringBuilder buff = new StringBuilder();

					// Get the displayed string.
					Font font = ctrl.GetMessage().GetFont();
					// Clear all drawn characters.
					font.ClearDraw();

					// Clear the atari infoes.
					atariInfoes_.Clear();

					// Draw the target item-data's information on the window.
					if (equip_ != null)
					{
						// offsetY shifts the header lines by (40 - 64 * 0.5) * 0.5 = 4 canvas
						// units.
						Vector2 strSize;

						// Calculate the bias for the message head adjusting.
						float offsetY = (g_msgPitch.y - (ESSENCE_ICON_RES_SIZE_Y * 0.5f)) * 0.5f;

						// Equip: Display the item-data's id.
						string dispName = equip_.GetDispName();
						// An empty name draws nothing and leaves no gap; the lines below keep
						// fixed positions.
						if (!string.IsNullOrEmpty(dispName))
						{
							buff.Length = 0;
							buff.Append("<size=" + 120 + ">");
							buff.Append(dispName);
							buff.Append("</size>");
							// Get the displayed string.
							string str = buff.ToString();
							// Get the displayed string size.
							strSize = font.GetStringDrawSize(str);
							// Set up the string size to the displayable area.
							str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x);
							// Measured again after shrinking so the centring uses the width
							// actually drawn.
							strSize = font.GetStringDrawSize(str);
							// Draw the message.
							font.DrawString(str, new Vector2(strSize.x * -0.5f, newCanvasSize.y * -0.5f + g_msgPitch.y * 0.2f + offsetY), true);
						}

						// Equip: Display the item-data's rarity.
						if (!AccessoryItemData.IsValidID(equip_.EquipmentID))
						{
							// Accessories have no rarity line. A rarity of zero or less leaves the
							// buffer empty, and the line is skipped.
							int rank = equip_.Rarity;
							// Get rarity as display string.
							string tmp = TextMng.GetTextObj("MES_Shop_Item_Rarity").GetDispText(0);

							buff.Length = 0;
							for (int ii = 0; ii < rank; ++ii)
							{
								buff.Append(tmp);
							}
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x);
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, new Vector2(strSize.x * -0.5f, newCanvasSize.y * -0.5f + g_msgPitch.y * 1.5f + offsetY), true);
							}
						}

						// Everything in this branch applies only to equipment IDs; consumables,
						// ingredients and accessories take the branches below.
						if (equip_.IsValidID())
						{
							// Equip: Display the item-data's essence.
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							// Get essence as display string.
							buff.Append(TextMng.GetTextObj("MES_Essence_" + equip_.Essence.ToString()).GetDispText(0));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Adjust drawable position of the message.
								Vector2 pos = new Vector2(newCanvasSize.x * -0.45f,
														newCanvasSize.y * -0.5f + g_msgPitch.y * 2.6f + offsetY);
								// Get the displayed string size.
								Vector2 offset = new Vector2(ESSENCE_ICON_DISP_SIZE_X / ratio, 0.0f);
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f - offset.x);
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, pos + offset, true);

								// Reconstruct/register the atari info.
								essenceIconHeadPos_.x = baseDispPos_.x + pos.x * ratio;
								// Canvas y grows downward while world y grows upward, hence the
								// subtraction. Canvas units become world units through ratio, and
								// MSG_DISP_PADD moves the icon down from the text line.
								essenceIconHeadPos_.y = baseDispPos_.y + -(pos.y + MSG_DISP_PADD) * ratio;
								essenceIconHeadPos_.z = 0.0f;
								essenceIconRegionSize_.x = ESSENCE_ICON_DISP_SIZE_X;
								essenceIconRegionSize_.y = ESSENCE_ICON_DISP_SIZE_Y;

								AtariInfo newInfo = new AtariInfo();
								// The text box is registered under the same ID as the essence
								// icon, so touching either shows the same explanation. Its size
								// comes from the shrunk string measured above.
								newInfo.pos.x = baseDispPos_.x + (pos.x + offset.x + strSize.x * 0.5f) * ratio;
								newInfo.pos.y = baseDispPos_.y - (pos.y + offset.y + strSize.y * 0.5f) * ratio;
								newInfo.size = strSize * ratio;
								newInfo.itemID = "Status_Essence_" + equip_.Essence.ToString();
								atariInfoes_.Add(newInfo);
							}

							// Equip: Display the item-data's specially.
							buff.Length = 0;
							// Only two-handed items have this line; otherwise the buffer stays
							// empty and nothing is drawn.
							if (equip_.TwoHanded)
							{
								buff.Append("<size=" + 80 + ">");
								buff.Append(TextMng.GetTextObj("MES_Shop_Item_TwoHanded").GetDispText(0));
								buff.Append("</size>");
							}
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.45f, newCanvasSize.y * -0.5f + g_msgPitch.y * 3.4f + offsetY), true);
							}

							// Equip: Display the item-data's equip level.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Prop_EquipLevel").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.45f, newCanvasSize.y * 0.5f + g_msgPitch.y * -9.5f), true);
							}
							// With no local player, no job is highlighted and every level counts
							// as 0.
							PlayerData player = PlayerMng.GetInstance().MyPlayer;
							int count = 0;
							buff.Length = 0;
							buff.Append("<size=" + 90 + ">");
							foreach (PlayerJob jobID in System.Enum.GetValues(typeof(PlayerJob)))
							{
								// Only the player's current job is coloured. The other jobs are
								// drawn in the default colour.
								bool isTarget = (player != null) ? jobID == player.Job : false;
								int reqLv = equip_.GetLevelReq(jobID);
								if (count > 0)
								{
									buff.Append(' ');
								}
								// Every PlayerJob value gets an entry, separated by single spaces.
								// A requirement of 0 or less shows the job with the "none" text
								// instead of a number.
								if (reqLv > 0)
								{
									int playerLv = (player != null) ? player.GetLevel(jobID) : 0;
									if (isTarget)
									{
										// Red marks a level below the requirement and green a
										// level that meets it.
										if (playerLv < reqLv)
										{
											buff.Append("<color=red>");
										}
										else
										{
											buff.Append("<color=green>");
										}
									}
									// Get the player's job.
									buff.Append(TextMng.GetTextObj("MES_Job_" + jobID + "_S").GetDispText(0));
									// Get the target requirement level for displaying.
									buff.Append(reqLv);
									if (isTarget)
									{
										buff.Append("</color>");
									}
								}
								else
								{
									// When the current job has no requirement entry, it is marked
									// red.
									if (isTarget)
									{
										buff.Append("<color=red>");
									}
									// Get the player's job.
									buff.Append(TextMng.GetTextObj("MES_Job_" + jobID + "_S").GetDispText(0));
									buff.Append(TextMng.GetTextObj("MES_Shop_Item_EquipLevel_None").GetDispText(0));
									if (isTarget)
									{
										buff.Append("</color>");
									}
								}
								++count;
							}
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.85f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -8.6f), true);
							}

							// Equip: Display the item-data's battle-power.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Prop_BattlePower").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.45f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.45f, newCanvasSize.y * 0.5f + g_msgPitch.y * -7.4f), true);
							}

							// Equip: Display the item-data's enhance-level.
							buff.Length = 0;
							buff.Append("<size=" + 70 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_EnhanceLevel").GetDispText(0));
							buff.Append(":<size=" + 25 + "> </size>");
							// Get the target enhanced level for displaying.
							buff.Append(equip_.Level);
							buff.Append("<size=" + 25 + "> </size>/<size=" + 25 + "> </size>");
							// Get the target enhance-Max level for displaying.
							buff.Append(equip_.MaxLevel);
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.45f);
								// The width is measured again after shrinking because the right
								// edge of this line sits at the canvas centre (x = -width).
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * 0.0f - strSize.x, newCanvasSize.y * 0.5f + g_msgPitch.y * -6.35f), true);
							}

							// Equip: Display the item-data's battle-power.
							buff.Length = 0;
							buff.Append("<size=" + 60 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_BattlePower_Current").GetDispText(0));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * (0.7f * 0.25f));
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -5.63125f), true);
							}
							// The growth heading sits over the increment column at -0.175 of the
							// width. That is 0.225 of the width right of the stat column at -0.4,
							// and each column is given 0.7 * 0.25 = 0.175 of the width.
							buff.Length = 0;
							buff.Append("<size=" + 60 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_BattlePower_Growth").GetDispText(0));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * (0.7f * 0.25f));
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.17500001f, newCanvasSize.y * 0.5f + g_msgPitch.y * -5.63125f), true);
							}

							// Equip: Display the item-data's hp.
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_HP").GetDispText(0));
							buff.Append(":<size=" + 25 + "> </size>");
							// Get the target HP for displaying.
							buff.Append(equip_.HP);
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -4.8f), true);
							}

							// Equip: Display the item-data's attack.
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_Attack_S").GetDispText(0));
							buff.Append(":<size=" + 25 + "> </size>");
							// Get the target attack for displaying.
							buff.Append(equip_.Attack);
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -4.0f), true);
							}

							// Equip: Display the item-data's defense.
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_Defense_S").GetDispText(0));
							buff.Append(":<size=" + 25 + "> </size>");
							// Get the target defense for displaying.
							buff.Append(equip_.Defense);
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -3.2f), true);
							}

							// Equip: Display the item-data's magic.
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_Magic_S").GetDispText(0));
							buff.Append(":<size=" + 25 + "> </size>");
							// Get the target magic for displaying.
							buff.Append(equip_.Magic);
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -2.4f), true);
							}

							// Equip: Display the item-data's speed.
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(TextMng.GetTextObj("MES_Prop_Agility_S").GetDispText(0));
							buff.Append(":<size=" + 25 + "> </size>");
							// Get the target speed for displaying.
							buff.Append(equip_.Speed);
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -1.6f), true);
							}

							// Equip: Display the item-data's hp_increment.
							buff.Length = 0;
							buff.Append("<size=" + 70 + ">(");
							// Zero and positive values get an explicit plus: 0 shows "(+0)" and -3
							// shows "(-3)".
							if (equip_.HPIncrement >= 0)
							{
								buff.Append('+');
							}
							// Get the target HP-increment for displaying.
							buff.Append(equip_.HPIncrement);
							buff.Append(")</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.17500001f, newCanvasSize.y * 0.5f + g_msgPitch.y * -4.8f), true);
							}
							// Equip: Display the item-data's attack_increment.
							buff.Length = 0;
							buff.Append("<size=" + 70 + ">(");
							if (equip_.AttackIncrement >= 0)
							{
								buff.Append('+');
							}
							// Get the target attack-increment for displaying.
							buff.Append(equip_.AttackIncrement);
							buff.Append(")</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.17500001f, newCanvasSize.y * 0.5f + g_msgPitch.y * -4.0f), true);
							}
							// Equip: Display the item-data's defense_increment.
							buff.Length = 0;
							buff.Append("<size=" + 70 + ">(");
							if (equip_.DefenseIncrement >= 0)
							{
								buff.Append('+');
							}
							// Get the target defense-increment for displaying.
							buff.Append(equip_.DefenseIncrement);
							buff.Append(")</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.17500001f, newCanvasSize.y * 0.5f + g_msgPitch.y * -3.2f), true);
							}
							// Equip: Display the item-data's magic_increment.
							buff.Length = 0;
							buff.Append("<size=" + 70 + ">(");
							if (equip_.MagicIncrement >= 0)
							{
								buff.Append('+');
							}
							// Get the target magic-increment for displaying.
							buff.Append(equip_.MagicIncrement);
							buff.Append(")</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.17500001f, newCanvasSize.y * 0.5f + g_msgPitch.y * -2.4f), true);
							}
							// Equip: Display the item-data's speed_increment.
							buff.Length = 0;
							buff.Append("<size=" + 70 + ">(");
							if (equip_.SpeedIncrement >= 0)
							{
								buff.Append('+');
							}
							// Get the target speed-increment for displaying.
							buff.Append(equip_.SpeedIncrement);
							buff.Append(")</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.7f * 0.25f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.17500001f, newCanvasSize.y * 0.5f + g_msgPitch.y * -1.6f), true);
							}

							// Equip: Display the item-data's skill.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Prop_Skill").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.37f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * 0.07999998f, newCanvasSize.y * 0.5f + g_msgPitch.y * -7.4f), true);
							}
							// Skill rows are 0.71875 pitch apart, starting at -6.35. The row is
							// chosen by slot index, so an empty slot leaves a gap rather than
							// moving later skills up.
							for (int ii = 0; ii < equip_.Skills.Count; ++ii)
							{
								string skillID = equip_.Skills[ii];
								// Empty slots draw nothing and register no hit box.
								if (!string.IsNullOrEmpty(skillID))
								{
									buff.Length = 0;
									buff.Append("<size=" + 80 + ">");
									buff.Append(SkillData.GetDispName(skillID));
									buff.Append("</size>");
									if (buff.Length > 0)
									{
										// Get the displayed string.
										string str = buff.ToString();
										// Adjust drawable position of the message.
										Vector2 pos = new Vector2(newCanvasSize.x * 0.13f,
																newCanvasSize.y * 0.5f + g_msgPitch.y * (-6.35f + 0.71875f * ii));
										// Get the displayed string size.
										strSize = font.GetStringDrawSize(str);
										// Set up the string size to the displayable area.
										str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.32f);
										// Draw the message.
										font.DrawString(str, pos, true);

										// Register the atari info.
										AtariInfo newInfo = new AtariInfo();
										// The hit box uses the skill ID itself as the reported
										// item ID.
										newInfo.pos.x = baseDispPos_.x + (pos.x + strSize.x * 0.5f) * ratio;
										newInfo.pos.y = baseDispPos_.y - (pos.y + strSize.y * 0.5f) * ratio;
										newInfo.size = strSize * ratio;
										newInfo.itemID = skillID;
										atariInfoes_.Add(newInfo);

										// Equip: Calculate the arrow icon information.
										if (ii == 3)
										{
											// The arrow goes next to the fourth skill slot. It is
											// created here on first need, before the head position
											// is set, because CreateArrowIcon resets that position
											// to zero.
											if ((mode_ == Mode.Polish) && (arrowIcon_ == null))
											{
												// Create the arrow icon.
												CreateArrowIcon();
											}

											// Measured again so the arrow follows the shrunk
											// string.
											strSize = font.GetStringDrawSize(str);
											// Example at ratio 0.5 with pos.x 186: head x =
											// baseDispPos_.x + 93 + width * 0.8.
											arrowIconHeadPos_.x = baseDispPos_.x + pos.x * ratio + strSize.x * 0.8f;
											arrowIconHeadPos_.y = baseDispPos_.y - (pos.y + ARROW_ICON_DISP_SIZE_Y * 0.35f) * ratio;
											arrowIconHeadPos_.z = 0.0f;
											arrowIconRegionSize_.x = newCanvasSize.x * 0.15f * ratio;
											arrowIconRegionSize_.y = g_msgPitch.y * 1.0f * ratio;
										}
									}
								}
							}

							// Equip: Display the item-data's resistance.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Prop_Resist").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Adjust drawable position of the message.
								Vector2 pos = new Vector2(newCanvasSize.x * 0.07999998f,
														newCanvasSize.y * 0.5f + g_msgPitch.y * -2.75f);
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.37f);
								// Draw the message.
								font.DrawString(str, pos, true);

								// Reconstruct the resistance up icon information.
								resistIconHeadPos_.x = baseDispPos_.x + pos.x * ratio;
								// The icon row sits one pitch below the "Resist" heading, across
								// 0.37 of the canvas width. SetupResistanceIconDisp shrinks the
								// icons to fit this width.
								resistIconHeadPos_.y = baseDispPos_.y + -(pos.y + g_msgPitch.y * 1.0f) * ratio;
								resistIconHeadPos_.z = 0.0f;
								resistIconRegionSize_.x = (newCanvasSize.x * 0.37f) * ratio;
								resistIconRegionSize_.y = g_msgPitch.y * 1.0f * ratio;
							}
						}
						else if (ConsumableItemData.IsValidID(equip_.EquipmentID))
						{
							// Consumable: Display the item-data's manual.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Shop_Item_Effect").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.45f, newCanvasSize.y * 0.5f + g_msgPitch.y * -9.5f), true);
							}
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(ConsumableItemData.GetDispManual(equip_.EquipmentID));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.85f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -8.2f), true);
							}
						}
						else if (IngredientItemData.IsValidID(equip_.EquipmentID))
						{
							// Ingredient: Display the item-data's enemies dropped.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Prop_Drop_ReverseLookup").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.45f, newCanvasSize.y * 0.5f + g_msgPitch.y * -9.5f), true);
							}
							// Collect the informations.
							IList<MonsterData> monsterDataAll = DataLoader.GetDataAll<MonsterData>();
							List<DropInfo> dropInfoes = new List<DropInfo>();
							foreach (MonsterData mData in monsterDataAll)
							{
								// An item can match several drop slots of the same monster; only
								// one slot is shown for it.
								bool isDropKind0 = (mData.RegularCommonDrop == equip_.EquipmentID);
								bool isDropKind1 = (mData.RegularRareDrop == equip_.EquipmentID);
								bool isDropKind2 = (mData.OverkillCommonDrop == equip_.EquipmentID);
								bool isDropKind3 = (mData.OverkillRareDrop == equip_.EquipmentID);
								if (!isDropKind0 && !isDropKind1 && !isDropKind2 && !isDropKind3)
								{
									// Not found to the drop-item.
									continue;
								}

								string enemyID = mData.ID;
								string enemyName = EnemyData.GetDispName(enemyID, false);

								// Skip the same name's monster.
								bool hasSameName = false;
								// Monsters with the same shown name appear once. The first one in
								// data order keeps its ID and drop type.
								for (int ii2 = 0; ii2 < dropInfoes.Count; ++ii2)
								{
									DropInfo info = dropInfoes[ii2];
									if (info.enemyName == enemyName)
									{
										hasSameName = true;
										break;
									}
								}
								if (hasSameName)
								{
									continue;
								}

								// Get the target drop-info index.
								int dropTypeIndex = 0;
								// The priority is regular common (0), then overkill common (2),
								// then regular rare (1), then overkill rare (3). This decides
								// which single label is shown.
								if (isDropKind0)
								{
									dropTypeIndex = 0;
								}
								else if (isDropKind2)
								{
									dropTypeIndex = 2;
								}
								else if (isDropKind1)
								{
									dropTypeIndex = 1;
								}
								else if (isDropKind3)
								{
									dropTypeIndex = 3;
								}

								// Collect the drop-info.
								DropInfo info2 = new DropInfo();
								info2.dropTypeIndex = dropTypeIndex;
								info2.enemyID = enemyID;
								info2.enemyName = enemyName;
								dropInfoes.Add(info2);
							}
							// Sort by type-ID.
							dropInfoes.Sort(delegate(DropInfo info1, DropInfo info2)
								{
									// Sorted by drop type, then by enemy ID, ordinal and ignoring
									// case, so the order does not depend on data load order.
									if (info1.dropTypeIndex != info2.dropTypeIndex)
									{
										return info1.dropTypeIndex - info2.dropTypeIndex;
									}
									else
									{
										return string.Compare(info1.enemyID, info2.enemyID, StringComparison.OrdinalIgnoreCase);
									}
								});

							// Adjust the window size.
							int viewMaxCount = 9;
							// Nine rows fit. Beyond that, font size and row pitch shrink together.
							// Example: 12 entries give weight 0.75, font height 60 and a row step
							// of 0.8 * 0.75 * 40 = 24 units.
							float weight = (dropInfoes.Count > viewMaxCount) ? ((float)viewMaxCount / (float)dropInfoes.Count) : 1.0f;

							// Draw the drop-monster-informations.
							int cnt = 0;
							foreach (DropInfo info in dropInfoes)
							{
								buff.Length = 0;
								// Two values in the size tag: the width stays 80 and only the
								// height is scaled by weight.
								buff.Append("<size=" + 80 + "," + (80 * weight).ToString() + ">");
								buff.Append(info.enemyName);

								int dropTypeIndex = info.dropTypeIndex;
								// Type 0 (regular common) gets no label; the other types add one
								// in brackets.
								switch (dropTypeIndex)
								{
								case 1:
									buff.Append("<size=" + 75 + "> </size>");
									buff.Append("<size=" + 90 + ">(");
									buff.Append(TextMng.GetTextObj("MES_Drop_RegularRare").GetDispText(0));
									buff.Append(")</size>");
									break;
								case 2:
									buff.Append("<size=" + 75 + "> </size>");
									buff.Append("<size=" + 90 + ">(");
									buff.Append(TextMng.GetTextObj("MES_Drop_OverkillCommon").GetDispText(0));
									buff.Append(")</size>");
									break;
								case 3:
									buff.Append("<size=" + 75 + "> </size>");
									buff.Append("<size=" + 90 + ">(");
									buff.Append(TextMng.GetTextObj("MES_Drop_OverkillRare").GetDispText(0));
									buff.Append(")</size>");
									break;
								}
								buff.Append("</size>");
								if (buff.Length > 0)
								{
									// Get the displayed string.
									string str = buff.ToString();
									// Get the displayed string size.
									strSize = font.GetStringDrawSize(str);
									// Set up the string size to the displayable area.
									str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.85f);
									// Draw the message.
									font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * (-8.2f + 0.8f * weight * cnt)), true);
								}
								++cnt;
							}
							// No matching monster, or an empty monster list, shows the no-drop
							// text instead.
							if (cnt <= 0)
							{
								buff.Length = 0;
								buff.Append("<size=" + 80 + ">");
								buff.Append(TextMng.GetTextObj("MES_Shop_Item_NoEnemyDrop").GetDispText(0));
								buff.Append("</size>");
								if (buff.Length > 0)
								{
									// Get the displayed string.
									string str = buff.ToString();
									// Get the displayed string size.
									strSize = font.GetStringDrawSize(str);
									// Set up the string size to the displayable area.
									str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
									// Draw the message.
									font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -8.2f), true);
								}
							}
						}
						else if (AccessoryItemData.IsValidID(equip_.EquipmentID))
						{
							// Accessory: Display the item-data's detail.
							buff.Length = 0;
							buff.Append(TextMng.GetTextObj("MES_Shop_Item_AccessoryDetail").GetDispText(0));
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.45f, newCanvasSize.y * 0.5f + g_msgPitch.y * -9.5f), true);
							}
							buff.Length = 0;
							buff.Append("<size=" + 80 + ">");
							buff.Append(AccessoryItemData.GetDispManual(equip_.EquipmentID));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.85f);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * -0.4f, newCanvasSize.y * 0.5f + g_msgPitch.y * -8.2f), true);
							}
						}

						// Bazaar: Message.
						if (mode_ == Mode.Bazaar)
						{
							// Bazaar: Display the item-data's auction deadline.
							buff.Length = 0;
							buff.Append("<size=" + 60 + ">");
							buff.Append(TimelineDataHelper.GetOfferDurationString(equip_.OfferedDate));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								// Measured again after shrinking because the line is right-aligned
								// at 0.45 of the canvas width. The price, seller and comment lines
								// below use the same rule.
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * 0.45f - strSize.x, newCanvasSize.y * -0.5f + g_msgPitch.y * 5.5f + offsetY), true);
							}

							// Bazaar: Display the item-data's auction apply stock.
							buff.Length = 0;
							// Quantity is shown only for non-equipment items. Equipment shows the
							// price alone.
							if (!equip_.IsValidID())
							{
								buff.Append("<size=" + 80 + ">");
								// Slot 0 of the parser is overwritten before each parse, so the
								// quantity and price texts do not mix.
								parser_.SetPresetText(0, equip_.Quantity.ToString());
								buff.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Quantity").GetDispText(0)));
								buff.Append("</size>");
								buff.Append(" ");
							}
							buff.Append("<size=" + 80 + ">");
							// The price shown includes the fee, as computed by the bazaar data.
							parser_.SetPresetText(0, BazaarData.Bazaar.GetFeeAddedPrice(equip_.Price, equip_.Fee).ToString());
							buff.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Price").GetDispText(0)));
							buff.Append("</size>");
							if (buff.Length > 0)
							{
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * 0.45f - strSize.x, newCanvasSize.y * -0.5f + g_msgPitch.y * 6.2f + offsetY), true);
							}
							// Bazaar: Display the item-data's auction setter.
							if (bazaarSellerPlayer != null)
							{
								// Skipped when no seller was found, even if SellerID is set.
								buff.Length = 0;
								buff.Append("<size=" + 60 + ">");
								buff.Append(TextMng.GetTextObj("MES_Shop_Item_Seller").GetDispText(0));
								buff.Append(": ");
								buff.Append(bazaarSellerPlayer.Name);
								buff.Append("</size>");
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * 0.45f - strSize.x, newCanvasSize.y * -0.5f + g_msgPitch.y * 6.9f + offsetY), true);
							}
							// Bazaar: Display the item-data's auction setter comment.
							if (!string.IsNullOrEmpty(equip_.Comment))
							{
								buff.Length = 0;
								buff.Append("<size=" + 60 + ">");
								buff.Append(equip_.Comment);
								buff.Append("</size>");
								// Get the displayed string.
								string str = buff.ToString();
								// Get the displayed string size.
								strSize = font.GetStringDrawSize(str);
								// Set up the string size to the displayable area.
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, newCanvasSize.x * 0.9f);
								strSize = font.GetStringDrawSize(str);
								// Draw the message.
								font.DrawString(str, new Vector2(newCanvasSize.x * 0.45f - strSize.x, newCanvasSize.y * -0.5f + g_msgPitch.y * 7.5f + offsetY), true);
							}
						}
					}

					// Keep the current message states to the message memory.
					msgMode_ = mode_;
					// These values are compared with the current ones on later frames to skip
					// redundant redraws.
					msgEquip_ = equip_;
					msgConcernedPlayer_ = bazaarSellerPlayer;
					msgCanvasSize_ = newCanvasSize;
					// The list was cleared during the redraw, so the icon setups must add their
					// boxes again on this frame.
					isMsgRefresh_ = false;

					// Request the icon atari refreshing.
					isIconAtariRefresh_ = true;
				}

				// Set the displaying the window state.
				ctrl.SetEnable(true);
				// The control is re-enabled on every frame, even if SetUIEnable turned it off.
				ctrl.SetDisp(isDisp_);

				// Set drawing control.
				ctrl.SetPos(newPos);
				ctrl.SetScale(newScale);
			} while (false);
		}

		/// <summary>
		/// Set up the icon displaying.
		/// </summary>
		void SetupIconDisp()
		{
			// The icon is sized and placed from the window height only. Example: height 768 gives
			// a 132x132 icon centred 165.12 above the window centre.
			if (icon_ != null)
			{
				// Adjust icon-drawing position.
				Vector3 newPos  = new Vector3(baseDispPos_.x + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X,
												baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y,
												baseDispPos_.z + dispRangeZ_ * 0.1f);
				// Adjust icon-drawable size.
				Vector2 newSize = new Vector2(baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_X, baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_Y);

				icon_.SetDisp(isDisp_);	// Set disp.
				icon_.SetItemID((equip_ != null) ? equip_.EquipmentID : string.Empty);	// Get item ID.
				icon_.SetEquipmentData(equip_);	// Setup Equipment.
				icon_.SetEquipmentDetail(true);
				icon_.SetPlayerData(null);
				// With no item, an empty ID is passed and the availability check is off.
				icon_.SetAvailableCheck((equip_ != null) ? true : false);	// Setup avilability.
				icon_.SetPos(newPos);	// Setup icon position.
				icon_.SetSize(newSize);	// Setup icon size.
				icon_.SetSubstPos(newPos);	// Setup icon subst pos.
				icon_.SetSubstSize(newSize);	// Setup icon subst size.
				icon_.Update();
			}
		}

		/// <summary>
		/// Set up the essence icon displaying.
		/// </summary>
		void SetupEssenceIconDisp()
		{
			if (essenceIcon_ != null)
			{
				// Shown only for equipment IDs. The icon stays hidden, and adds no hit box, for
				// other item kinds or no item.
				bool isDisp = isDisp_ && IsEssenceIconValid();
				Vector3 iconPos  = new Vector3(essenceIconHeadPos_.x + MSG_DISP_PADD,
												essenceIconHeadPos_.y,
												baseDispPos_.z + dispRangeZ_ * 0.2f);

				essenceIcon_.SetDisp(isDisp);
				if (isDisp)
				{
					essenceIcon_.SetPos(iconPos);
					// A scale of 0.5 turns the 64-unit resource into the 32-unit display size,
					// matching the hit box below.
					essenceIcon_.SetScale(new Vector2(0.5f, 0.5f));
					essenceIcon_.SetAnimNo("Essence_" + GetEssence().ToString());
				}
				essenceIcon_.Update();

				// Register the atari info.
				if (isIconAtariRefresh_)
				{
					// Added only on the frame the message was rebuilt, after the text box with the
					// same ID.
					if (IsEssenceIconValid())
					{
						AtariInfo newInfo;
						newInfo = new AtariInfo();
						newInfo.pos.x = iconPos.x;
						newInfo.pos.y = iconPos.y;
						newInfo.size.x = ESSENCE_ICON_DISP_SIZE_X;
						newInfo.size.y = ESSENCE_ICON_DISP_SIZE_Y;
						newInfo.itemID = "Status_Essence_" + GetEssence().ToString();
						atariInfoes_.Add(newInfo);
					}
				}
			}
		}
		bool IsEssenceIconValid()
		{
			return (equip_ != null) && equip_.IsValidID();
		}
		Essence GetEssence()
		{
			if (equip_ != null && equip_.IsValidID())
			{
				return equip_.Essence;
			}
			return Essence.None;
		}

		/// <summary>
		/// Set up the resistance icon displaying.
		/// </summary>
		void SetupResistanceIconDisp()
		{
			if (resistIcons_ != null)
			{
				// Shrinks the icons uniformly when they do not fit the region. Example: 4 icons
				// need 128 units; a 100-unit region gives ratio 0.78125, so each icon is 25 units.
				int num = GetResistanceNum();
				float ratio = 1.0f;
				if (num > 0 && resistIconRegionSize_.x > 0.0f	// Avoid divn-zero.
					&& (RESIST_ICON_DISP_SIZE_X * num) > resistIconRegionSize_.x)
				{
					// A region width of zero keeps ratio 1. This happens before the first
					// equipment message sets the region.
					ratio = resistIconRegionSize_.x / (RESIST_ICON_DISP_SIZE_X * num);
				}
				for (int ii = 0; ii < resistIcons_.Length; ++ii)
				{
					if (resistIcons_[ii] != null)
					{
						bool isDisp = isDisp_ && IsResistanceIconValid(ii);
						// Icons are centred half an icon into their slot and laid left to right,
						// one shrunk width apart.
						Vector3 iconPos  = new Vector3(resistIconHeadPos_.x + RESIST_ICON_DISP_SIZE_X * (0.5f + 1.0f * ii) * ratio,
														resistIconHeadPos_.y + -RESIST_ICON_DISP_SIZE_Y * 0.5f * ratio,
														baseDispPos_.z + dispRangeZ_ * 0.2f);

						resistIcons_[ii].SetDisp(isDisp);
						if (isDisp)
						{
							resistIcons_[ii].SetPos(iconPos);
							// 0.5 maps the 64-unit resource to 32 units before shrinking.
							resistIcons_[ii].SetScale(new Vector2(0.5f * ratio, 0.5f * ratio));
							resistIcons_[ii].SetAnimNo("ResistUp_" + GetResistanceElement(ii).ToString());
						}
						resistIcons_[ii].Update();

						// Register the atari info.
						if (isIconAtariRefresh_)
						{
							if (IsResistanceIconValid(ii))
							{
								AtariInfo newInfo;
								newInfo = new AtariInfo();
								newInfo.pos.x = iconPos.x;
								newInfo.pos.y = iconPos.y;
								newInfo.size.x = RESIST_ICON_DISP_SIZE_X * ratio;
								newInfo.size.y = RESIST_ICON_DISP_SIZE_Y * ratio;
								newInfo.itemID = "Status_ResistUp_" + GetResistanceElement(ii).ToString();
								atariInfoes_.Add(newInfo);
							}
						}
					}
				}
			}
		}
		bool IsResistanceIconValid(int index)
		{
			// Visibility depends on the resistance count alone. Only four sprites exist, so a
			// fifth or later resistance is never drawn.
			return 0 <= index && index < GetResistanceNum();
		}
		SkillElement GetResistanceElement(int index)
		{
			if (equip_ != null && equip_.IsValidID()
				&& 0 <= index && index < equip_.Resistances.Count)
			{
				return equip_.Resistances[index];
			}
			return SkillElement.None;
		}
		int GetResistanceNum()
		{
			if (equip_ != null && equip_.IsValidID())
			{
				return equip_.Resistances.Count;
			}
			return 0;
		}

		/// <summary>
		/// Creates the text tag parser.
		/// </summary>
		void CreateTagParser()
		{
			parser_ = new TextTagParser();
			Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// Destroies the text tag parser.
		/// </summary>
		void DestroyTagParser()
		{
			// Delete the text tag parser.
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}

		/// <summary>
		/// Set up the arrow icon displaying.
		/// </summary>
		void SetupArrowIconDisp()
		{
			if (arrowIcon_ != null)
			{
				// Shrinks the 48-unit arrow only when the region set beside the fourth skill is
				// narrower. A zero region keeps ratio 1.
				float ratio = 1.0f;
				if (arrowIconRegionSize_.x > 0.0f	// Avoid divn-zero.
					&& ARROW_ICON_DISP_SIZE_X > arrowIconRegionSize_.x)
				{
					ratio = arrowIconRegionSize_.x / ARROW_ICON_DISP_SIZE_X;
				}
				// Same rule as IsArrowIconDisp. Once created, the arrow is never released before
				// Term, only hidden.
				bool isDisp = isDisp_ && (mode_ == Mode.Polish) && (equip_ != null) && (equip_.Skills.Count == 4);
				// The arrow is placed 64 * 0.5 * 0.75 = 24 units right of the head, half its
				// 48-unit display width at scale 0.75.
				Vector3 iconPos  = new Vector3(arrowIconHeadPos_.x + ARROW_ICON_RES_SIZE_X * 0.5f * 0.75f,
												arrowIconHeadPos_.y,
												baseDispPos_.z + dispRangeZ_ * 0.2f);

				arrowIcon_.SetDisp(isDisp);
				if (isDisp)
				{
					arrowIcon_.SetPos(iconPos);
					arrowIcon_.SetScale(new Vector2(0.75f * ratio, 0.75f * ratio));
				}
				arrowIcon_.Update();
				// Advances the animation one step every frame, whether or not the arrow is shown.
				arrowIcon_.TickAnim(1.0f, false);
			}
		}

		/// <summary>
		/// Creates the arrow icon.
		/// </summary>
		void CreateArrowIcon()
		{
			// In Init, mode_ is Normal and equip_ is null, so the call there never creates the
			// arrow. It is created in SetupMessageDisp the first time Polish mode shows a fourth
			// skill.
			if (arrowIcon_ != null
				|| !IsArrowIconDisp())
			{
				return;
			}

			// Create the arrow icon.
			arrowIcon_ = new Sprite(0);
			Debug.Assert(arrowIcon_ != null);
			arrowIcon_.Load("battle/target_icon/target_icon.uss", string.Empty);
			arrowIcon_.SetAnimNo("target_icon_left");
			arrowIcon_.RestartAnim();
			// Use the root as the parent.
			if (base_ != null)
			{
				arrowIcon_.SetParentGameObject(base_);
			}
			arrowIconHeadPos_ = Vector3.zero;
			arrowIconRegionSize_ = Vector2.zero;
		}

		/// <summary>
		/// Is the arrow icon display condition agreed?
		/// </summary>
		/// <returns></returns>
		bool IsArrowIconDisp()
		{
			// Requires exactly four skills. Slots with empty IDs still count toward this.
			return (mode_ == Mode.Polish) && (equip_ != null) && (equip_.Skills.Count == 4);
		}
		#endregion Methods

		// Temporary definitions
		#region Temporary definitions

		/// <summary>
		/// Drop information struction.
		/// </summary>
		struct DropInfo
		{
			/// <summary>
			/// 0 regular common, 1 regular rare, 2 overkill common, 3 overkill rare. This order
			/// sorts the list, while the choice among matching slots uses 0, 2, 1, 3.
			/// </summary>
			public int	dropTypeIndex;	// The drop-type.
			public string enemyID;		// The enemy ID.
			public string enemyName;	// The enemy name.
		}
		#endregion Temporary definitions
	}
}
