/*
 * Builds and drives a scrollable grid of stamp buttons under a single heading, inside a background
 * window, with a scroll bar beside them. The constructor creates every control through the UI
 * manager and parents it to one base GameObject. The caller then calls Update once per frame.
 * Update recomputes the layout from the navigation bar size, the tab bar size and the screen
 * resolution, and pushes position, size, visibility, input and highlight to each control. A
 * pressed stamp is latched in isDecide_ and resultItemIndex_ until ResetDecide. The caller
 * supplies the scroll offset through SetScrollPos, and PreDestroy releases every control and the
 * base object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using solritor;

namespace Pelrania {
	/// <summary>
	/// The inherited isDisp_ and isOperate_ flags are ANDed with per-item flags inside Update, so
	/// changing them only reaches the controls on the next Update call, except through SetDisp,
	/// which pushes visibility immediately.
	/// </summary>
	public class TimelineStampList : TimelinePartsBase {

		/// <summary>
		/// Per-stamp state kept in btnInfoes_; isDisp and isOperate are combined with the list-wide
		/// flags before being applied to btnCtrl.
		/// </summary>
		private struct BtnInfo {
			public bool isDisp;							// 表示フラグ.
			public bool isOperate;						// 稼動フラグ.
			public bool isPress;						// 押し下げフラグ.
														// ここから先は表示用.
			public UISpriteButtonCtrl btnCtrl;			// ボタン.

			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {
				isDisp    = _isDisp;
				isOperate = _isOperate;
				isPress   = _isPress;
				btnCtrl   = null;
			}
		}

		/// <summary>
		/// Heading data built in SetupItemInfo and copied into the matching ShopStockTitle on every
		/// Update.
		/// </summary>
		private struct TitleInfo {
			public string itemName;						// 名前.
			public int itemNum;							// 個数.
			public int itemMax;							// 最大数.
		}


		/// <summary>
		/// ボタンの初期化情報.
		/// </summary>
		private static UISpriteButtonBuildInfo[] g_btnInfoList = new UISpriteButtonBuildInfo[] {
			// スタンプボタン.
			new UISpriteButtonBuildInfo(
				"BtnTSL",									// 名前.
				Vector3.zero,								// 座標.
				Vector2.zero,								// 大きさ.
				"stamp",									// UIシーンの種類.
				"stamp_01",									// OFF時のアニメーション番号.
				"stamp_01",									// ON時のアニメーション番号.
				"stamp_01",									// DISABLE時のアニメーション番号.
				"stamp/anim_stamp.uss",						// アニメキューブシート.
				string.Empty								// 親の名前.
			)
		};

		/// <summary>
		/// ウィンドウの初期化情報.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[] {
			// ベース.
			new UIWindowButtonBuildInfo(
				"WinTSL",									// 名前.
				Vector3.zero,								// 座標.
				Vector2.zero,								// 大きさ.
				GameConst.CommonFullUvs,					// UV.
				false,										// シームレス個数.
				0,											// 横方向の分割数.
				0,											// 縦方向の分割数.
				0,											// UIシーンの種類.
				"common/common_wall",						// テクスチャ名.
				string.Empty								// 親の名前.
			)
		};

		/// <summary>
		/// Depths that layer the heading, the buttons and the window; the scroll bar gets its own
		/// depth of -17.475 in SetupScrollBarDisp.
		/// </summary>
		private const float TITLE_POS_Z = -17.29f;		// タイトルの表示位置.
		private const float BTN_POS_Z = -17.27f;		// ボタンの表示位置.
		private const float WIN_POS_Z = -17.25f;		// 枠の表示位置.

		private const int TITLE_NUM = 1;				// タイトルの表示数.
		/// <summary>
		/// The display size is scaled by the resolution and DPI ratios in
		/// GetButtonSuitableDispSize, then divided by the sprite size below to get the scale; with
		/// both ratios at 1 and an inch scale of 1, 144 * 1.1 = 158.4 gives an X scale of 158.4 /
		/// 128 = 1.2375.
		/// </summary>
		private const float BTN_DISP_SIZE_X = 144.0f;	// 解像度 1920x1080 のときの表示解像度でのボタンの横幅.
		private const float BTN_DISP_SIZE_Y = 72.0f;	// 解像度 1920x1080 のときの表示解像度でのボタンの縦幅.
		private const float BTN_RES_SIZE_X = 128.0f;	// 横512 ドットでのボタンの横幅.
		private const float BTN_RES_SIZE_Y = 64.0f;		// 横512 ドットでのボタンの縦幅.
		/// <summary>
		/// Multipliers on the button size that give the grid pitch: a button 158.4 wide sits 190.08
		/// apart horizontally.
		/// </summary>
		private const float BTN_INTV_RATIO_X = 1.2f;	// ボタンの横方向間隔.
		private const float BTN_INTV_RATIO_Y = 1.25f;	// ボタンの縦方向間隔.

		private GameObject		base_;					// ベース.

		// 見出し内容.
		private ShopStockTitle[]
								titles_;				// 種類タイトル.
		private List<TitleInfo>	titleInfoes_;			// タイトル表示情報.

		// ボタン内容.
		private List<BtnInfo>	btnInfoes_;				// ボタン表示情報.
		private UIWindowButtonCtrl
								winCtrl_;				// 枠.

		private ScrollBar		scrlBar_;				// スクロールバー.
		private Vector2			scrollPos_;				// スクロール座標.
		private Rect			scrollLimitRect_;		// スクロールの限界.
		/// <summary>
		/// Number of heading rows, used to push the stamp grid down and to size the scroll range;
		/// it is 0 after ReleaseItemInfo.
		/// </summary>
		private int				titleElemNum_;			// タイトル数.
		/// <summary>
		/// Set once in Init before any list is sized by it; all button loops run to this count,
		/// which matches btnInfoes_.Count after Init.
		/// </summary>
		private int				stampNum_;				// 表示スタンプ個数.

		// 表示位置とか大きさとか.
		private Vector3			baseDispPos_;
		private Vector2			baseDispSize_;
		private Vector3			titleDispBasePos_;
		private Vector2			titleDispSize_;
		private Vector3			stampDispBasePos_;
		private Vector2			stampDispSize_;
		private bool			isDecide_;				// アイテムを決定したかどうか.
		private int				resultItemIndex_;		// 選択したスタンプのインデックス.
		/// <summary>
		/// -1 means no stamp is highlighted, because button indices start at 0.
		/// </summary>
		private int				highlightItemIndex_;	// ハイライトするスタンプのインデックス.

		#region public functions.

		/// <summary>
		/// 初期化.
		/// </summary>
		public TimelineStampList() {
			// Builds every control at once, so the UI manager must be usable when this object is
			// constructed.
			Init();
		}
		/// <summary>
		/// 事前破棄.
		/// </summary>
		public void PreDestroy() {
			Term();
		}
		/// <summary>
		/// 更新.
		/// </summary>
		public void Update() {
			// SetupDispInfo must run first: the title, button and scroll bar steps all read the
			// positions, sizes and clamped scroll offset it stores.
			SetupDispInfo();
			SetupTitleDisp();
			SetupButtonDisp();
			SetupBaseDisp();
			SetupScrollBarDisp();
		}

		/// <summary>
		/// ゲームオブジェクトを取得.
		/// </summary>
		/// <returns>ゲームオブジェクト.</returns>
		public GameObject GetGameObject() {
			return base_;
		}
		/// <summary>
		/// UIを稼動可能かどうかを設定します.
		/// </summary>
		/// <param name="isUIEnable">UIを稼動可能かどうか.</param>
		public void SetUIEnable(bool isUIEnable) {
			// タイトル.
			if (titles_ != null) {
				// Each step below skips missing parts, so this is also harmless after PreDestroy
				// has nulled them.
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null) {
						titles_[i].SetUIEnable(isUIEnable);
					}
				}
			}

			// ボタン.
			if (btnInfoes_ != null) {
				for (int i = 0; i < stampNum_; ++i) {
					UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						btnCtrl.SetEnable(isUIEnable);
					}
				}
			}
			// ウィンドウ.
			if (winCtrl_ != null) {
				winCtrl_.SetEnable(isUIEnable);
			}
			// スクロールバー.
			if (scrlBar_ != null) {
				scrlBar_.SetUIEnable(isUIEnable);
			}
		}
		/// <summary>
		/// 表示するかどうか.
		/// </summary>
		/// <param name="isDisp">表示するかどうかのフラグ.</param>
		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// 表示するかどうか.
		/// </summary>
		/// <param name="isDisp">表示するかどうかのフラグ.</param>
		/// <param name="isImmediately">すぐに反映するかどうかのフラグ.</param>
		public override void SetDisp(bool isDisp, bool isImmediately) {
			// 初期化.
			isDisp_ = isDisp;
			// タイトル.
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null) {
						titles_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
			// ボタン.
			if (btnInfoes_ != null) {
				// A button is shown only when both the list and that button's own isDisp flag are
				// set.
				for (int i = 0; i < stampNum_; ++i) {
					UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) {
						btnCtrl.SetDisp(
							(isDisp_ && btnInfoes_[i].isDisp),
							isImmediately
						);
					}
				}
			}
			// ウィンドウ.
			if (winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp_, isImmediately);
			}
			// スクロールバー.
			if (scrlBar_ != null) {
				scrlBar_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// 稼動中かどうか.
		/// </summary>
		/// <returns></returns>
		public bool IsOperating() {
			// タイトル.
			if (titles_ != null) {
				// Returns true as soon as any heading, stamp or the window reports activity; the
				// scroll bar is checked separately by IsScrollBarOperating.
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null && titles_[i].IsButtonOperating()) {
						return true;
					}
				}
			}
			// ボタン.
			if (btnInfoes_ != null) {
				for (int i = 0; i < stampNum_; ++i) {
					UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null && btnCtrl.IsOperating()) {
						return true;
					}
				}
			}
			// ウィンドウ.
			if (winCtrl_ != null && winCtrl_.IsOperating()) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// すべてのボタンをリセット.
		/// </summary>
		public void ResetAllButton() {
			// タイトル.
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null) {
						titles_[i].ResetButton();
					}
				}
			}
			// ボタン.
			if (btnInfoes_ != null) {
				for (int i = 0; i < stampNum_; ++i) {
					UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null) { btnCtrl.Reset(); }
				}
			}
			// ウィンドウ.
			if (winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}
		/// <summary>
		/// アイテムを選択したかどうか.
		/// </summary>
		/// <returns>アイテムを選択したかどうか.</returns>
		public bool IsDecide() {
			// Stays true after a stamp press until ResetDecide is called, even across many Update
			// calls.
			return isDecide_;
		}
		/// <summary>
		/// アイテムを選択したかどうかをリセット.
		/// </summary>
		public void ResetDecide() {
			isDecide_ = false;
		}
		/// <summary>
		/// 選択したアイテムのインデックスを取得.
		/// </summary>
		/// <returns>選択したアイテムのインデックス.</returns>
		public int GetResultItemIndex() {
			return resultItemIndex_;
		}
		/// <summary>
		/// 選択したスタンプIDを取得.
		/// </summary>
		/// <returns>選択したスタンプID.</returns>
		public string GetResultItemID() {
			return GetItemIDByIndex(resultItemIndex_);
		}
		/// <summary>
		/// 指定インデックスのスタンプIDを取得.
		/// </summary>
		/// <param name="index">指定インデックス.</param>
		/// <returns>指定インデックスのスタンプID.</returns>
		private string GetItemIDByIndex(int index) {
			// Turns a zero-based index into a one-based two-digit name: index 0 gives "stamp_01"
			// and index 36 gives "stamp_37". The same string serves as the animation name in Init
			// and as the result ID.
			return "stamp_" + (1 + index).ToString("D2");
		}

		/// <summary>
		/// ハイライトするスタンプのインデックスを設定.
		/// </summary>
		/// <param name="itemIndex">ハイライトするスタンプのインデックス.</param>
		public void SetHighlightItemIndex(int itemIndex) {
			highlightItemIndex_ = itemIndex;
		}
		/// <summary>
		/// ハイライトするスタンプのインデックスをリセット.
		/// </summary>
		public void ResetHighlightItemIndex() {
			// Uses -1 so that no button index matches in SetupButtonDisp.
			highlightItemIndex_ = -1;
		}

		/// <summary>
		/// スクロールバーの座標を設定.
		/// </summary>
		/// <param name="scrollPos">スクロールバーの座標.</param>
		public void SetScrollPos(Vector2 scrollPos) {
			// The value is stored unclamped; the next Update clamps it into scrollLimitRect_.
			scrollPos_ = scrollPos;
		}
		/// <summary>
		/// スクロールバーの座標の限界を取得.
		/// </summary>
		/// <returns>スクロールバーの座標の限界.</returns>
		public Rect GetScrollLimitRect() {
			// Holds the range from the last Update, with x fixed at 0 and y running from a value
			// at or below 0 up to 0.
			return scrollLimitRect_;
		}
		/// <summary>
		/// スクロールバーが稼動中かどうか.
		/// </summary>
		/// <returns>スクロールバーが稼動中かどうか.</returns>
		public bool IsScrollBarOperating() {
			if (scrlBar_ != null) {
				return scrlBar_.IsButtonOperating();
			}
			return false;
		}
		/// <summary>
		/// スクロールバーをドラッグ中かどうか.
		/// </summary>
		/// <returns>スクロールバーをドラッグ中かどうか.</returns>
		public bool IsScrollBarDragging() {
			if (scrlBar_ != null) {
				return scrlBar_.IsButtonDragging();
			}
			return false;
		}
		/// <summary>
		/// スクロールバーの全体範囲に対するドラッグ位置割合を取得.
		/// </summary>
		/// <returns>スクロールバーの全体範囲に対するドラッグ位置割合.</returns>
		public Vector2 GetScrollBarDraggingPosRatio() {
			if (scrlBar_ != null) {
				return scrlBar_.GetButtonDraggingPosRatio();
			}
			return Vector2.zero;
		}
		#endregion


		#region private functions.

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init() {
			// The stamp count must be set before SetupItemInfo, because the heading's item count
			// and maximum copy it.
			stampNum_ = 37;
			// 表示項目情報の構築.
			SetupItemInfo();
			// ベースゲームオブジェクト作成.
			base_ = new GameObject("TimelineStampList");
			solritor.Debug.Assert(base_ != null);

			// スクロールバー.
			scrlBar_ = new ScrollBar(null);
			solritor.Debug.Assert(scrlBar_ != null);
			if (base_ != null) {
				scrlBar_.SetParentGameObject(base_);
			}

			// タイトル.
			titles_ = new ShopStockTitle[TITLE_NUM];
			solritor.Debug.Assert(titles_ != null);
			for (int i = 0; i < TITLE_NUM; ++i) {
				// Each heading is created with the base object as its parent, is set to hide its
				// number, and cannot be folded.
				titles_[i] = new ShopStockTitle(i, base_);
				solritor.Debug.Assert(titles_[i] != null);
				titles_[i].SetMode(ShopStockTitle.Mode.NoNumber);
				titles_[i].SetFoldable(false);
			}

			// ボタン.
			btnInfoes_ = new List<BtnInfo>();
			for (int i = 0; i < stampNum_; ++i) {
				// 表示情報のインスタンス作成.
				BtnInfo btnInfo = new BtnInfo(true, true, false);

				// ボタンの追加.
				const int BTN_NUM = 1;
				for (int j = 0; j < BTN_NUM; ++j) {
					// Appending the index gives names such as "BtnTSL_0", so SearchControlByName
					// finds the control just added and not another stamp.
					string btnName = g_btnInfoList[j].name_ + "_" + i;
					// The build info is cloned so that renaming does not alter the shared static
					// template used for the next stamp.
					UISpriteButtonBuildInfo btnBuildInfo = g_btnInfoList[j].Clone();
					btnBuildInfo.name_ = btnName;
					UIMng.GetInstance().AddSpriteButton(btnBuildInfo);

					UISpriteButtonCtrl btnCtrl =
						UIMng.GetInstance().SearchControlByName(btnName) as UISpriteButtonCtrl;
					if (btnCtrl != null) {
						// セルを評価.
						btnCtrl.GetSprite().SetEvalAttributeFlags(
							solritor.Sprite.AttrFlag.Cell
						);

						// アニメ番号.
						string animNo = GetItemIDByIndex(i);
						// The same per-stamp animation is used for the off, on and disabled
						// states, so each button always shows its own stamp.
						btnCtrl.SetOffAnimNo(animNo);
						btnCtrl.SetOnAnimNo(animNo);
						btnCtrl.SetDisableAnimNo(animNo);

						// 親が指定されていれば、親を指定.
						if (base_ != null) {
							btnCtrl.SetParentGameObject(base_);
						}
					}
					// BtnInfo is a struct, so the control must be stored before Add copies the
					// value into the list.
					btnInfo.btnCtrl = btnCtrl;
				}

				// 追加.
				btnInfoes_.Add(btnInfo);
			}

			// ウィンドウ.
			UIMng.GetInstance().AddWindowButton(g_winInfoList[0]);
			// The window is looked up by its fixed template name right after it is registered.
			winCtrl_ =
				UIMng.GetInstance().SearchControlByName(g_winInfoList[0].name_) as UIWindowButtonCtrl;
			if (base_ != null) {
				winCtrl_.SetParentGameObject(base_);
			}

			// 初期化.
			isDisp_			= false;
			isOperate_		= true;
			scrollPos_		= Vector2.zero;
			scrollLimitRect_= Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
			baseDispPos_	= Vector3.zero;
			baseDispSize_	= Vector2.zero;
			titleDispBasePos_
							= Vector3.zero;
			titleDispSize_	= Vector2.zero;
			stampDispBasePos_
							= Vector3.zero;
			stampDispSize_	= Vector2.zero;
			isDecide_		= false;
			resultItemIndex_= 0;
			highlightItemIndex_
							= -1;
		}
		/// <summary>
		/// 終了.
		/// </summary>
		private void Term() {
			// ウィンドウ.
			if (winCtrl_ != null) {
				// Controls registered with the UI manager are deleted through it before the base
				// GameObject is destroyed.
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}

			// ボタン.
			if (btnInfoes_ != null) {
				// Removes from the front until empty, deleting each stamp's control from the
				// manager on the way.
				while (btnInfoes_.Count > 0) {
					if (btnInfoes_[0].btnCtrl != null) {
						UIMng.GetInstance().DeleteControl(btnInfoes_[0].btnCtrl);
					}
					btnInfoes_.RemoveAt(0);
				}
				solritor.Debug.Assert(btnInfoes_.Count <= 0);
				btnInfoes_ = null;
			}

			// タイトル.
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; ++i) {
					if (titles_[i] != null) {
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}

			// スクロールバー.
			if (scrlBar_ != null) {
				scrlBar_.PreDestroy();
				scrlBar_ = null;
			}
			// ベースゲームオブジェクトの破棄.
			if (base_ != null) {
				// Destroying the base object also takes its remaining Unity children with it.
				UnityEngine.Object.Destroy(base_);
				base_ = null;
			}

			// 表示項目情報の破棄.
			ReleaseItemInfo();
		}
		/// <summary>
		/// 表示項目情報の構築.
		/// </summary>
		private void SetupItemInfo() {
			// 表示項目情報を破棄しておく.
			ReleaseItemInfo();

			// 表示項目リストのインスタンス作成.
			titleInfoes_ = new List<TitleInfo>();

			// タイトル情報.
			for (int i = 0; i < TITLE_NUM; ++i) {
				TitleInfo titleInfo;
				// Every heading gets the same localized text, and its count and maximum both equal
				// the stamp count.
				titleInfo.itemName	= TextMng.GetTextObj("MES_Follow_Title_SelectStamp").GetDispText(0);
				titleInfo.itemNum	= stampNum_;
				titleInfo.itemMax	= stampNum_;
				titleInfoes_.Add(titleInfo);
			}
			// Normally equals TITLE_NUM here; SetupTitleDisp treats heading indices at or beyond
			// this count as empty.
			titleElemNum_ = titleInfoes_.Count;
		}
		/// <summary>
		/// 表示項目情報の破棄.
		/// </summary>
		private void ReleaseItemInfo() {
			titleInfoes_	= null;
			titleElemNum_	= 0;
		}

		/// <summary>
		/// 表示情報のセットアップ.
		/// </summary>
		private void SetupDispInfo() {
			// ナビゲーションバーとタブバーの大きさを取得.
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabBarSize = HomeTab.GetSuitableDispSize();

			// ベースの表示位置と大きさを取得.
			baseDispPos_ = GetSuitableDispPos();
			baseDispSize_ = GetSuitableDispSize();

			// 見出し表示情報を取得.
			titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
			// The heading starts at y = 400 minus the navigation bar height; SetupTitleDisp then
			// moves it down by half its own height.
			titleDispBasePos_ = new Vector3(
				0.0f,
				400.0f + -naviBarSize.y,
				TITLE_POS_Z
			);

			// ボタンの表示情報を取得.
			stampDispSize_ = GetButtonSuitableDispSize(0);
			// The grid starts directly below all heading rows: with a navigation bar 100 high and
			// one heading 60 high, y = 400 - 160 = 240 before scrolling.
			stampDispBasePos_ = new Vector3(
				0.0f,
				400.0f + -(naviBarSize.y + titleDispSize_.y * titleElemNum_),
				BTN_POS_Z
			);

			// 全体の列数と行数を取得.
			int columns, rows;
			// Only the row count is needed here, to measure the grid's total height.
			GetButtonArrange(out columns, out rows);

			// スクロールの限界を作る.
			Vector2 resolution = GameConst.GetResolution();
			float resDpiRatio = GameConst.GetResolutionRatio();
			float scrlLimitHeight =
							(resolution.y / resDpiRatio) - (naviBarSize.y + tabBarSize.y);
			float scrlMaxHeight =	// スクロール最大値.
							(titleDispSize_.y * titleElemNum_) + (stampDispSize_.y * BTN_INTV_RATIO_Y * rows);
			// yMin is visible height minus content height. With 800 visible and 1200 of content,
			// yMin = -400, so the scroll y runs over [-400, 0].
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, scrlLimitHeight - scrlMaxHeight, 0.0f, 0.0f);
			// If the content fits, for example 600 in 800 visible, yMin would be 200; it is raised
			// to 0 so the list cannot scroll at all.
			if (scrollLimitRect_.yMin > 0.0f) {
				scrollLimitRect_.yMin = 0.0f;
			}
			// Clamps whatever SetScrollPos stored; x always ends at 0 because xMin and xMax are
			// both 0.
			scrollPos_.x = Mathf.Clamp(scrollPos_.x, scrollLimitRect_.xMin, scrollLimitRect_.xMax);
			scrollPos_.y = Mathf.Clamp(scrollPos_.y, scrollLimitRect_.yMin, scrollLimitRect_.yMax);

			// スクロール分、加算.
			titleDispBasePos_.x		+= -scrollPos_.x;
			titleDispBasePos_.y		+= -scrollPos_.y;
			stampDispBasePos_.x		+= -scrollPos_.x;
			stampDispBasePos_.y		+= -scrollPos_.y;
		}
		/// <summary>
		/// タイトルに関する表示セットアップ.
		/// </summary>
		private void SetupTitleDisp() {
			// タイトル情報がなければスルー.
			if (titleInfoes_ == null) { return; }

			for (int i = 0; i < TITLE_NUM; ++i) {
				if (titles_[i] != null) {
					// このタイトルが表示可能かどうか.
					int titleIndex = i;
					// With one heading and titleElemNum_ of 1, index 0 always counts as present;
					// an absent heading is hidden, locked and cleared below.
					bool isHaveTitle = (titleIndex >= 0 && titleIndex < titleElemNum_);

					// 初期化.
					titles_[i].SetDisp(isDisp_ && isHaveTitle);
					titles_[i].SetOperate(isOperate_ && isHaveTitle);

					// 情報が適正化どうか.
					if (isHaveTitle) {
						titles_[i].SetItemName(titleInfoes_[titleIndex].itemName);
						titles_[i].SetItemNum(titleInfoes_[titleIndex].itemNum);
						titles_[i].SetItemMax(titleInfoes_[titleIndex].itemMax);
					} else {
						titles_[i].SetItemName(string.Empty);
						titles_[i].SetItemNum(0);
						titles_[i].SetItemMax(0);
					}

					// 表示座標.
					titles_[i].SetDispPos(
						titleDispBasePos_ + new Vector3(
							0.0f,
							titleDispSize_.y * -0.5f,
							0.0f
						)
					);

					// 表示サイズ.
					titles_[i].SetDispSize(titleDispSize_);
					// 表示範囲Ｚ.
					titles_[i].SetDispRangeZ(-0.2f);

					// 更新.
					titles_[i].Update();

					// タイトル表示リセット.
					if (titles_[i].IsButtonDecide()) {
						// The press is consumed right away, so it is handled only once per press.
						titles_[i].ResetButton();
						// 決定して、かつ、フォルダアイテム.
						if (titles_[i].IsFoldable()) {
							// Folding only happens for foldable headings; Init makes every heading
							// non-foldable, so as set up a press is only reset.
							titles_[i].SetFold(!titles_[i].IsFold());
							SoundManager.Play("KET01");
						}
					}
				}
			}
		}
		/// <summary>
		/// ボタンに関する表示セットアップ.
		/// </summary>
		private void SetupButtonDisp() {
			// ボタン情報がなければスルー.
			if (btnInfoes_ == null) { return; }

			// ボタンの表示種類に関わるセットアップ.
			for (int i = 0; i < stampNum_; ++i) {

				// ボタンの取得.
				UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;

				// ボタンがなければスルー.
				if (btnCtrl == null) { continue; }

				// 表示・操作フラグ.
				bool isDisp		= (isDisp_ && btnInfoes_[i].isDisp);
				// Input needs both the list-wide and the per-button operate flag.
				bool isOperate	= (isOperate_ && btnInfoes_[i].isOperate);

				// やや強引だけど有効.
				btnCtrl.SetEnable(true);
				// 表示フラグをセット.
				btnCtrl.SetDisp(isDisp);
				// 操作フラグをセット.
				btnCtrl.SetInput(isOperate);

				// 標示情報を取得.
				Vector3 dispPos		= GetButtonSuitableDispPos(i);
				// Position comes from the grid slot; the scale is the same for every index.
				Vector3 dispScale	= GetButtonSuitableDispScale(i);

				// 座標セット.
				btnCtrl.SetPos(dispPos);
				// 大きさセット.
				btnCtrl.SetScale(dispScale);
				// 色セット.
				btnCtrl.SetColor(
					(i == highlightItemIndex_) ? GameConst.HIGHLIGHT0_COLOR : Color.white
				);

				// The press is reset at once so it is counted once. If several buttons report a
				// press in the same frame, the highest index is kept, because later iterations
				// overwrite resultItemIndex_.
				if (btnCtrl.IsDecide()) {
					btnCtrl.Reset();
					// アイテム選択の際の処理.
					{
						// アイテムを決定した場合.
						isDecide_ = true;
						// 対象のスタンプを保持.
						resultItemIndex_ = i;
					}
				}
			}
		}
		/// <summary>
		/// ベースに関する表示セットアップ.
		/// </summary>
		private void SetupBaseDisp() {
			// ウィンドウ.
			UIWindowButtonCtrl main = winCtrl_;
			if (main != null) {
				// やや強引だけど有効.
				main.SetEnable(true);
				// 表示フラグをセット.
				main.SetDisp(isDisp_);
				// 操作フラグをセット.
				main.SetInput(isOperate_);

				// サイズと位置.
				main.SetPos(baseDispPos_);
				main.SetSize(baseDispSize_);

				// Presses on the background window are discarded so they do not stay pending.
				if (main.IsDecide()) {
					main.Reset();
				}
			}
		}
		/// <summary>
		/// スクロールバーに関する表示セットアップ.
		/// </summary>
		private void SetupScrollBarDisp() {
			// スクロールバーがなければスルー.
			if (scrlBar_ == null) {
				return;
			}
			// Visibility and input are pushed every frame, but position parameters only while
			// shown.
			scrlBar_.SetDisp(isDisp_);
			scrlBar_.SetOperate(isOperate_);
			// The bar spans from the top of the tab bar up to the bottom of the navigation bar,
			// and receives the current scroll y together with yMin as its limit.
			if (isDisp_) {
				// ナビゲーションバーとタブバーの大きさを取得.
				Vector2 naviBarSize	= HomeNaviBar.GetSuitableDispSize();
				Vector2 tabBarSize	= HomeTab.GetSuitableDispSize();
				// 解像度を取得.
				Vector2 resolution	= GameConst.GetResolution();
				float resDpiRatio	= GameConst.GetResolutionRatio();

				// スクロールバーの表示（呼び出し間隔で多少現在座標が異なるが、この処理は必要.
				scrlBar_.SetDispParam(
					0.0f,	// x
					(resolution.y * -0.5f / resDpiRatio) + tabBarSize.y,	// y
					(resolution.y * 0.5f / resDpiRatio) - naviBarSize.y,
					-17.475f,
					scrollPos_.y,	// スクロールバー表示限界値.
					scrollLimitRect_.yMin
				);
			}
			// Updated every frame, including while hidden, so its state stays current.
			scrlBar_.Update();
		}
		/// <summary>
		/// 適正な表示位置を取得.
		/// </summary>
		/// <returns>適正な表示位置.</returns>
		private Vector3 GetSuitableDispPos() {
			// ナビゲーションバーとタブバーの大きさを取得.
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabBarSize = HomeTab.GetSuitableDispSize();

			Vector3 retPos;
			retPos.x = 0.0f;
			// Centres the window between the two bars: with a navigation bar 100 high and a tab
			// bar 60 high, y = (100 - 60) * -0.5 = -20.
			retPos.y = (naviBarSize.y - tabBarSize.y) * -0.5f;
			retPos.z = WIN_POS_Z;

			return retPos;
		}
		/// <summary>
		/// 適正な表示大きさを取得.
		/// </summary>
		/// <returns>適正な表示大きさ.</returns>
		private Vector2 GetSuitableDispSize() {
			// ナビゲーションバーとタブバーの大きさを取得.
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabBarSize = HomeTab.GetSuitableDispSize();

			// 解像度を取得.
			Vector2 resolution = GameConst.GetResolution();
			float resDpiRatio = GameConst.GetResolutionRatio();

			Vector2 retSize;
			retSize.x = resolution.x / resDpiRatio;
			// Full screen width, and the screen height minus both bars.
			retSize.y = (resolution.y / resDpiRatio) - (naviBarSize.y + tabBarSize.y);

			return retSize;
		}
		/// <summary>
		/// ボタンの適正な表示位置を取得.
		/// </summary>
		/// <param name="index">対象ボタンのインデックス.</param>
		/// <returns>ボタンの適正な表示位置.</returns>
		private Vector3 GetButtonSuitableDispPos(int index) {
			// 列数、行数、全体の数を取得.
			int columns, rows;
			GetButtonArrange(out columns, out rows);
			// 座標の比率を取得.
			float ofsRatioX, ofsRatioY;
			GetButtonOffsetRatio(index, stampNum_, columns, out ofsRatioX, out ofsRatioY);

			// ボタンの表示位置を取得.
			Vector3 retPos = stampDispBasePos_;
			// The grid grows to the right and downward from stampDispBasePos_, in units of the
			// button size.
			retPos.x += stampDispSize_.x * ofsRatioX;
			retPos.y += stampDispSize_.y * -ofsRatioY;

			// 返す.
			return retPos;
		}
		/// <summary>
		/// ボタンの適正な表示大きさを取得.
		/// </summary>
		/// <param name="index">対象ボタンのインデックス.</param>
		/// <returns>ボタンの適正な表示大きさ.</returns>
		private Vector2 GetButtonSuitableDispSize(int index) {
			Vector2 dispSize;

			// 解像度を取得.
			float resDpiRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// ボタン表示解像度取得.
			dispSize.x = BTN_DISP_SIZE_X / resDpiRatio * dpiRatio;
			dispSize.y = BTN_DISP_SIZE_Y / resDpiRatio * dpiRatio;
			dispSize *= 1.1f * GameConst.scaleByScreenInch;

			return dispSize;
		}
		/// <summary>
		/// ボタンの適正な表示の大きさの割合を取得.
		/// </summary>
		/// <param name="index">対象ボタンのインデックス.</param>
		/// <returns>ボタンの適正な表示の大きさの割合.</returns>
		private Vector3 GetButtonSuitableDispScale(int index) {
			Vector3 dispScale;

			// ボタン表示解像度取得.
			Vector2 dispSize = GetButtonSuitableDispSize(index);

			// 割り算.
			dispScale.x = dispSize.x / BTN_RES_SIZE_X;
			dispScale.y = dispSize.y / BTN_RES_SIZE_Y;
			dispScale.z = 1.0f;

			return dispScale;
		}
		/// <summary>
		/// ボタンの表示位置を取得.
		/// </summary>
		/// <param name="index">ボタンのインデックス.</param>
		/// <param name="totalNum">全体の数.</param>
		/// <param name="columns">列数.</param>
		/// <param name="ofsRatioX">座標ｘの比率.</param>
		/// <param name="ofsRatioY">座標ｙの比率.</param>
		private bool GetButtonOffsetRatio(int index, int totalNum, int columns, out float ofsRatioX, out float ofsRatioY) {
			// X is centred on the column count: with 4 columns, index 5 is column 1, giving 1.2 *
			// (1 - 1.5) = -0.6. Y is the centre of the row: row 1 gives 1.25 * (0.5 + 1) = 1.875.
			ofsRatioX = BTN_INTV_RATIO_X * ((index % columns) - (0.5f * (columns - 1)));
			ofsRatioY = BTN_INTV_RATIO_Y * (0.5f + (index / columns));
			return true;
		}
		/// <summary>
		/// ボタンの配置情報を取得.
		/// </summary>
		/// <param name="columns">列数.</param>
		/// <param name="rows">行数.</param>
		private bool GetButtonArrange(out int columns, out int rows) {
			// 解像度を取得.
			Vector2 resolution = GameConst.GetResolution();
			// Columns are as many button pitches as fit in the screen width, truncated: 1080 /
			// 190.08 = 5.68 gives 5.
			float resDpiRatio = GameConst.GetResolutionRatio();

			// ボタンの表示情報を取得.
			Vector2 btnDispSize = GetButtonSuitableDispSize(0);

			// 列数取得.
			columns = (int)(resolution.x / resDpiRatio / (btnDispSize.x * BTN_INTV_RATIO_X));
			// At least one column is kept, so the division below never divides by zero.
			if (columns < 1) { columns = 1; }
			// Rounds up, so a partial last row still counts: 37 stamps in 5 columns gives (37 + 4)
			// / 5 = 8 rows.
			rows = (stampNum_ + (columns - 1)) / columns;

			return true;
		}
		#endregion

	}

}
