/*
 * A shop list title bar is built from a window button and a message control registered with UIMng,
 * under names unique to each instance. The owner sets position, size, z range, mode, item fields
 * and fold state, then calls Update every frame. Update first advances the slide-in, then
 * reapplies layout to both controls. The text is redrawn only when the shown fields, the refresh
 * flag or the canvas size differ from the cached msg* copies. PreDestroy must be called to detach
 * and delete both controls and release the tag parser.
 */
using UnityEngine;
using System.Text;


namespace Pelrania {
	/// <summary>
	/// Inherits isDisp_ and the SetDisp overrides from ShopPartsBase; every visual is owned by the
	/// two UIMng controls created in Init.
	/// </summary>
	public class ShopStockTitle : ShopPartsBase
	{
		private const float BASE_DISP_SIZE_X = 256.0f;
		private const float BASE_DISP_SIZE_Y = 48.0f;
		/// <summary>
		/// Message scale is baseDispSize_.y divided by this, so a bar 48 high draws text at 0.75
		/// scale.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 64.0f; // メッセージの解像度サイズ(縦)
		private const float MSG_DISP_SIZE_X = 512.0f; // メッセージ描画サイズ(横)
		private const float MSG_DISP_SIZE_Y = 56.0f; // メッセージ描画サイズ(縦)
		/// <summary>
		/// The canvas width is the base width minus base height times this ratio, then unscaled.
		/// For a 256 by 48 bar: (256 - 48) / 0.75 = 277.33 canvas units.
		/// </summary>
		private const float MSG_DISP_MARGIN_RATIO_X = 1.0f; // メッセージ描画のベース比率マージン(横)
		
		/// <summary>
		/// Length of the slide-in in 60 fps frame units; 30 is about half a second, because
		/// ProcEnter advances by 60 * deltaTime.
		/// </summary>
		private const int MSG_ENTER_TIME = 30;

		/// <summary>
		/// Selects the text template in SetupMessageDisp; Num is a count and reaches the Normal
		/// template through the default case.
		/// </summary>
		public enum Mode : int {
			Normal = 0,
			Limited,
			NoNumber,
			Item,

			Num
		}

		/// <summary>
		/// One template, cloned in Init and renamed per instance, so instances never edit the
		/// shared entry.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[] {
			new UIWindowButtonBuildInfo("WinSSTB",
										Vector3.zero,
										new Vector2(BASE_DISP_SIZE_X, BASE_DISP_SIZE_Y),
										GameConst.CommonListBarUvs,
										false,	// ローカルUVかどうか(trueの場合は0～1)
										0,		// 追加テクスチャ使用数
										0,		// 追加しろ
										0,		// 有効データ数
										"common/button_01",	// メインになるボタンテクスチャ
										string.Empty),		// 共有するボタン名
		};
		
		private static Vector2 g_msgPitch = new Vector2(0.0f, 32);
		private static Color g_msgColor = Color.black;

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
			new UIMessageBuildInfo("MsgSSTB", Vector3.zero, Vector2.one, null),
		};
		
		/// <summary>
		/// Static counter shared by all instances and only incremented, so each instance gets a
		/// distinct control-name suffix.
		/// </summary>
		private static int totalIndex_ = 0;
		
		//------------------------------------------------
		
		private TextTagParser parser_ = null;
		
		/// <summary>
		/// Forces one redraw on the next Update even if nothing changed; SetupMessageDisp clears it
		/// after every call.
		/// </summary>
		private bool isRefresh_ = false;
		
		private int index_ = 0;
		
		private Mode mode_ = Mode.Normal;
		private string itemName_ = string.Empty;
		private string itemCateg_ = string.Empty;
		private string itemSubCateg_ = string.Empty;
		private int itemNum_ = 0;
		private int itemMax_ = 0;
		private bool isFold_ = false;
		private bool isFoldable_ = true;
		
		/// <summary>
		/// Values last drawn into the font; SetupMessageDisp compares these with the live fields to
		/// decide whether to redraw.
		/// </summary>
		private string msgItemName_ = string.Empty;
		private string msgItemCateg_ = string.Empty;
		private string msgItemSubCateg_ = string.Empty;
		private int msgItemNum_ = 0;
		private int msgItemMax_ = 0;
		private bool msgIsFold_ = false;
		
		/// <summary>
		/// Canvas size used for the last draw, so a change in bar size also triggers a redraw.
		/// </summary>
		private Vector2 msgCanvasSize_ = Vector2.zero;
		
		private string winModifiedName_;
		private string msgModifiedName_;
		
		private UIWindowButtonCtrl winCtrl_ = null;
		private UIMessageCtrl msgCtrl_ = null;
		
		//------------------------------------------------
		// sharePartsは、引いておいて、PartsAについてくるものを渡す。複数する場合、2,3,4を対象に渡す
		//------------------------------------------------
		public ShopStockTitle(int index, GameObject parentObj, ShopStockTitle shareTitle = null)
		{
			Init(index, parentObj, shareTitle);
		}

		//------------------------------------------------
		
		/// <summary>
		/// 解放前処理
		/// </summary>
		public void PreDestroy()
		{
			// The controls live in UIMng, not in this object, so they stay registered until this
			// runs.
			Term();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			// Order matters: ProcEnter sets dispOfsRatio_ before SetupMessageDisp uses it for this
			// frame's message offset.
			ProcEnter();
			
			SetupBaseDisp();
			SetupMessageDisp();
		}

		//------------------------------------------------
		// タイトル用処理

		public void SetUIEnable(bool isUIEnable)
		{
			if (winCtrl_ != null) {
				winCtrl_.SetEnable(isUIEnable);
			}

			if (msgCtrl_ != null) {
				msgCtrl_.SetEnable(isUIEnable);
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// isImmediately only reaches the controls here; the next Update calls SetDisp on them
		/// again without it.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if (winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp_, isImmediately);
			}

			if (msgCtrl_ != null) {
				msgCtrl_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// Needed to force a redraw when only fields outside the change check differ, such as mode_
		/// or isFoldable_.
		/// </summary>
		public void SetRefresh(bool isRefresh)
		{
			isRefresh_ = isRefresh;
		}

		public void SetMode(Mode mode)
		{
			mode_ = mode;
		}
		
		public Mode GetMode()
		{
			return mode_;
		}
		
		public void SetItemName(string itemName)
		{
			itemName_ = itemName;
		}
		
		public string GetItemName()
		{
			return itemName_;
		}
		
		public void SetItemCategory(string itemCateg)
		{
			itemCateg_ = itemCateg;
		}

		public string GetItemCategory()
		{
			return itemCateg_;
		}

		public void SetItemSubCategory(string itemSubCateg)
		{
			itemSubCateg_ = itemSubCateg;
		}
		
		public string GetItemSubCategory()
		{
			return itemSubCateg_;
		}

		public void SetItemNum(int itemNum)
		{
			itemNum_ = itemNum;
		}
		
		public int GetItemNum()
		{
			return itemNum_;
		}
		
		public void SetItemMax(int itemMax)
		{
			itemMax_ = itemMax;
		}
		
		public int GetItemMax()
		{
			return itemMax_;
		}
		
		public void SetFold(bool isFold)
		{
			isFold_ = isFold;
		}
		
		public bool IsFold()
		{
			return isFold_;
		}
		
		public void SetFoldable(bool isFoldable)
		{
			isFoldable_ = isFoldable;
		}
		
		public bool IsFoldable()
		{
			return isFoldable_;
		}

		// ウインドウのタッチ情報をクリアする
		public void ResetButton()
		{
			if (winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}

		/// <summary>
		/// Returns false when the window control could not be found, and IsButtonDecide does the
		/// same.
		/// </summary>
		public bool IsButtonOperating()
		{
			if (winCtrl_ != null) {
				return winCtrl_.IsOperating();
			}
			return false;
		}
		public bool IsButtonDecide()
		{
			if (winCtrl_ != null) {
				return winCtrl_.IsDecide();
			}
			return false;
		}

		//--------------------------------

		public void StartMessageEnter()
		{
			// Step 0 resets the counter, and a ratio of 1 shifts the message right by a full bar
			// width until the slide starts.
			ChangeEnterStep(0);
			dispOfsRatio_ = 1.0f;
		}

		public void EndMessageEnter()
		{
			// Skips straight to the settled state with no offset.
			ChangeEnterStep(2);
			dispOfsRatio_ = 0.0f;
		}
		
		//------------------------------------------------
		
		private void Init(int index, GameObject parentObj, ShopStockTitle shareTitle)
		{
			// For example, the third title ever created gets suffix 2, so its window is named
			// "WinSSTB_2".
			int uniqueIndex = totalIndex_;
			++totalIndex_;
			
			isDisp_ = false;
			
			isRefresh_ = false;
			
			mode_ = Mode.Normal;
			itemName_ = string.Empty;
			itemCateg_ = string.Empty;
			itemSubCateg_ = string.Empty;
			itemNum_ = 0;
			itemMax_ = 0;
			isFold_ = false;
			isFoldable_ = true;
			
			msgItemName_ = string.Empty;
			msgItemCateg_ = string.Empty;
			msgItemSubCateg_ = string.Empty;
			msgItemNum_ = 0;
			msgItemMax_ = 0;
			msgIsFold_ = false;
			
			msgCanvasSize_ = Vector2.zero;
			
			winModifiedName_ = g_winInfoList[0].name_ + "_" + uniqueIndex;
			msgModifiedName_ = g_msgInfoList[0].name_ + "_" + uniqueIndex;
			
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// A new title appears settled; it only slides in after StartMessageEnter.
			EndMessageEnter();

			//--------------------------------

			UIWindowButtonBuildInfo winInfo = g_winInfoList[0].Clone();
			
			winInfo.name_ = winModifiedName_;
			
			if (shareTitle != null) {
				// Passes the other title's window name as the share name, so this button is built
				// against that title's control.
				winInfo.shareName_ = shareTitle.winModifiedName_;
			}

			UIMng.GetInstance().AddWindowButton(winInfo);
			
			// The cast control may be null; every later use checks it.
			winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
			
			UIMessageBuildInfo msgInfo = g_msgInfoList[0].Clone();
			
			msgInfo.name_ = msgModifiedName_;
			
			UIMng.GetInstance().AddMessage(msgInfo);
			
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);

			if (msgCtrl_ != null) {
				msgCtrl_.SetPitch(g_msgPitch);
				msgCtrl_.SetColor(g_msgColor);
			}
			
			//------------------------------------------------
			
			if (parentObj != null) {
				// Parenting is optional; without parentObj the controls keep whatever parent UIMng
				// gave them.
				if (winCtrl_ != null) {
					winCtrl_.SetParentGameObject(parentObj);
				}
				
				if (msgCtrl_ != null) {
					msgCtrl_.SetParentGameObject(parentObj);
				}
			}

			//------------------------------------------------
			
			CreateTagParser();
		}

		private void Term()
		{
			// The controls are detached from the parent before deletion, and the message is
			// deleted before the window.
			DestroyTagParser();
			
			//--------------------------------
			
			if (winCtrl_ != null) {
				winCtrl_.SetParentGameObject(null);
			}
			
			if (msgCtrl_ != null) {
				msgCtrl_.SetParentGameObject(null);
			}
			
			if (msgCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				msgCtrl_ = null;
			}

			if (winCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}


		//--------------------------------

		private float dispOfsRatio_ = 0.0f;
		
		private int enterStep_ = (int)0;
		private float enterCount_ = 0.0f;
		
		private void ProcEnter()
		{
			// Step 0 holds for two Updates, step 1 eases the offset to zero, and step 2 keeps it
			// at zero.
			switch (enterStep_) {
				
				case (int)0:
					{
						enterCount_ += 1.0f;
						if (enterCount_ >= 2.0f) {
							ChangeEnterStep(1);
						}

						dispOfsRatio_ = 1.0f;
					}
					break;

				case (int)1:
					{
						if (isDisp_) {
							// The counter only advances while displayed, so a hidden title pauses
							// mid-slide and clamps at MSG_ENTER_TIME.
							enterCount_ += 60.0f * Time.deltaTime;
							if (enterCount_ > MSG_ENTER_TIME) {
								enterCount_ = MSG_ENTER_TIME;
							}
						}
						
						if (enterCount_ >= MSG_ENTER_TIME) {
							dispOfsRatio_ = 0.0f;
							ChangeEnterStep(2);
						} else {
							// Ease-out curve: at a count of 15 of 30, sin(pi/4) = 0.707, so the
							// ratio is 0.293 and most of the distance is already covered.
							dispOfsRatio_ = 1.0f - Mathf.Sin((Mathf.PI * 0.5f) * enterCount_ / MSG_ENTER_TIME);
						}
					}
					break;

				case (int)2:
					{
						dispOfsRatio_ = 0.0f;
					}
					break;
			}
		}

		private void ChangeEnterStep(int step)
		{
			enterStep_ = step;
			enterCount_ = 0.0f;
		}
		//--------------------------------

		public static Vector2 GetSuitableDispSize()
		{
			Vector2 suitableDispSize;

			float resolutionRatio = GameConst.GetResolutionRatio();
			
			float dpiRatio = GameConst.GetDpiRatio();
			
			// Width spans the screen in resolution units. Height is 48 / resolutionRatio *
			// dpiRatio * 1.1 * scaleByScreenInch, which gives 52.8 when all three factors are 1.
			suitableDispSize.x = GameConst.GetResolution().x / resolutionRatio;
			suitableDispSize.y = BASE_DISP_SIZE_Y / resolutionRatio * dpiRatio;

			suitableDispSize.y *= 1.1f * GameConst.scaleByScreenInch;
			
			return suitableDispSize;
		}

		private Vector3 baseDispPos_ = Vector3.zero;
		private Vector2 baseDispSize_ = Vector2.zero;
		private float dispRangeZ_ = 0.0f;
		
		public void SetDispPos(Vector3 dispPos)
		{
			baseDispPos_ = dispPos;
		}

		public void SetDispSize(Vector2 dispSize)
		{
			baseDispSize_ = dispSize;
		}

		public void SetDispRangeZ(float dispRangeZ)
		{
			dispRangeZ_ = dispRangeZ;
		}

		private void SetupBaseDisp()
		{
			UIWindowButtonCtrl winCtrl = winCtrl_;
			if (winCtrl == null) {
				return;
			}

			// Reapplied every frame, so SetUIEnable(false) on the window only lasts until the next
			// Update.
			winCtrl.SetEnable(true);
			winCtrl.SetDisp(isDisp_);
			winCtrl.SetPos(baseDispPos_);
			winCtrl.SetSize(baseDispSize_);
		}
		
		private void SetupMessageDisp()
		{
			UIMessageCtrl msgCtrl = msgCtrl_;
			if (msgCtrl == null) {
				return;
			}

			float resizeRatio = baseDispSize_.y / MSG_RES_SIZE_Y;

			// The message is pushed 20% of the z range past the bar, keeping it separated in depth
			// from the button.
			Vector3 msgDispPos = new Vector3(baseDispPos_.x, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.2f);
			Vector3 msgDispScale = new Vector3(resizeRatio, resizeRatio, 1.0f);
			Vector2 msgCanvasSize;
			msgCanvasSize.x = (baseDispSize_.x - baseDispSize_.y * MSG_DISP_MARGIN_RATIO_X) / resizeRatio;
			msgCanvasSize.y = MSG_DISP_SIZE_Y;

			// Mode and isFoldable_ are not compared here; changing them alone needs
			// SetRefresh(true).
			if (isRefresh_
				|| (itemName_ != msgItemName_)
				|| (itemCateg_ != msgItemCateg_)
				|| (itemSubCateg_ != msgItemSubCateg_)
				|| (itemNum_ != msgItemNum_)
				|| (itemMax_ != msgItemMax_)
				|| (isFold_ != msgIsFold_)
				|| (msgCanvasSize != msgCanvasSize_)) {
				
				StringBuilder sb = new StringBuilder();
				TextObj textObj;
				TextObj subTextObj;
				
				solritor.Font font = msgCtrl.GetMessage().GetFont();
				// The font keeps earlier draws, so it is cleared before rebuilding the text.
				font.ClearDraw();
				


				sb.Length = 0;
				// The fold symbol is prefixed only when foldable, and it picks the folded or
				// unfolded glyph text.
				if (isFoldable_) {
					if (isFold_) {
						textObj = TextMng.GetTextObj("MES_Shop_Title_FoldSymbol_Fold");
					} else {
						textObj = TextMng.GetTextObj("MES_Shop_Title_FoldSymbol");
					}
					
					sb.Append(textObj.GetDispText(0));
				}

				switch (mode_) {
					default:
					case Mode.Normal:
						textObj = TextMng.GetTextObj("MES_Shop_Title_Normal");
						break;

					case Mode.Limited:
						textObj = TextMng.GetTextObj("MES_Shop_Title_Limited");
						break;

					case Mode.NoNumber:
						textObj = TextMng.GetTextObj("MES_Shop_Title_NoNumber");
						break;

					case Mode.Item:
						textObj = TextMng.GetTextObj("MES_Shop_Title_Item");
						break;
				}
				
				switch (mode_) {
					case Mode.Normal:
					case Mode.Limited:
					case Mode.NoNumber:
						
						if (!string.IsNullOrEmpty(itemName_)) {
							parser_.SetPresetText(0, itemName_);
						} else {
							parser_.SetPresetText(0, string.Empty);
						}
						
						break;
						
					case Mode.Item:

						// Uses the subcategory key unless it equals the category. With an empty
						// category, preset 0 keeps its previous value.
						if (!string.IsNullOrEmpty(itemCateg_)) {
							if (itemSubCateg_ != itemCateg_) {
								subTextObj = TextMng.GetTextObj("MES_ItemSubCategory_" + itemSubCateg_);
							} else {
								subTextObj = TextMng.GetTextObj("MES_ItemCategory_" + itemCateg_);
							}
	
							if (subTextObj != null) {
								parser_.SetPresetText(0, subTextObj.GetDispText(0));
							} else {
								parser_.SetPresetText(0, string.Empty);
							}
						}
						
						break;
				}
				
				// The templates read item count and maximum from presets 1 and 2 as plain decimal
				// strings.
				parser_.SetPresetText(1, itemNum_.ToString());
				parser_.SetPresetText(2, itemMax_.ToString());

				sb.Append(parser_.ParseText(textObj.GetDispText(0)));
				if (sb.Length > 0) {

					Vector2 dispSize;
					string text = sb.ToString();
					dispSize = font.GetStringDrawSize(text);
					float dispWidth = dispSize.x;
					float clipWidth = msgCanvasSize.x;
					sb.Length = 0;
					// Text wider than the canvas is shortened to fit, and its width is measured
					// again before drawing.
					if (dispWidth > clipWidth) {
						text = TimelineDataHelper.GetSizeReducedString(text, dispWidth, clipWidth);
					}
					sb.Append(text);

					if (sb.Length > 0) {
						string strA = sb.ToString();
						dispSize = font.GetStringDrawSize(strA);

						// Drawn from the canvas's left edge and centered vertically around the
						// message origin.
						font.DrawString(strA, new Vector2(msgCanvasSize.x * -0.5f, dispSize.y * -0.5f), true);
					}
				}

				// Cached only after a redraw, so the next frame compares against what is actually
				// on screen.
				msgItemName_ = itemName_;
				msgItemCateg_ = itemCateg_;
				msgItemSubCateg_ = itemSubCateg_;
				msgItemNum_ = itemNum_;
				msgItemMax_ = itemMax_;
				msgIsFold_ = isFold_;
				
				msgCanvasSize_ = msgCanvasSize;
			}

			isRefresh_ = false;

			msgCtrl.SetEnable(true);
			msgCtrl.SetDisp(isDisp_);
			Vector3 dispOfs = Vector3.zero;
			// Slides the message right by dispOfsRatio_ times the bar width; the window itself
			// stays in place.
			dispOfs.x = baseDispSize_.x * dispOfsRatio_;
			msgCtrl.SetPos(msgDispPos + dispOfs);
			msgCtrl.SetScale(msgDispScale);
		}

		//--------------------------------

		private void CreateTagParser()
		{
			// The parser holds the preset texts 0 to 2 between redraws and is released in
			// DestroyTagParser through its PreDestroy.
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		private void DestroyTagParser()
		{
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
