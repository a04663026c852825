/*
 * Runs a vertical scroll-bar grip as a UI window-button control held by UIMng. Each instance
 * registers a clone of one build template under a unique name, and can share the named control of
 * another ScrollBar. The caller sets the track range and scroll position with SetDispParam, Update
 * then works out the grip's size, position and colour from them, and GetButtonDraggingPosRatio
 * turns a drag into a scroll ratio. PreDestroy has to be called to remove the control from UIMng.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// スクロールバークラス
	/// </summary>
	public class ScrollBar : CommonPartsBase
	{
		//--------------------------------------------------------------------------------
		// コンストラクタ・デストラクタ
		//--------------------------------------------------------------------------------

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ScrollBar(ScrollBar shareScrollBar = null)
		{
			// The control is registered with UIMng as soon as the object is built, so each
			// ScrollBar needs a matching PreDestroy call.
			Init(shareScrollBar);
		}

		/// ウインドウボタン構築情報リスト
		static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo(
				"WinSB",					// ボタン名称
				Vector3.zero,				// 初期位置
				Vector2.zero,				// 初期サイズ
				GameConst.CommonScrollBarUvs,// UV矩形
				false,						// 排他フラグ
				0,							// 入出力ID
				0,							// 入出力パート
				0,							// 優先フレーム数
				"common/scroll_bar_01",		// テクスチャ名
				string.Empty)
		};

		/// <summary>
		/// デストラクタ
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			SetupBaseDisp();
		}

		/// <summary>
		/// UI操作有効設定
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if (winCtrl_ != null)
			{
				winCtrl_.SetEnable(isUIEnable);
			}
		}

		public override  void SetDisp(bool isDisp)
		{
			// Drawing is not immediate by default.
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示設定
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// isDisp_ is only a request; SetupBaseDisp hides the grip again if the range is empty
			// or nothing can scroll.
			isDisp_ = isDisp;

			if (winCtrl_ != null)
			{
				winCtrl_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// 親ゲームオブジェクト設定
		/// </summary>
		public void SetParentGameObject(GameObject parentObj)
		{
			if (winCtrl_ != null)
			{
				winCtrl_.SetParentGameObject(parentObj);
			}
		}

		/// <summary>
		/// 表示パラメータ初期化
		/// </summary>
		public void ClearDispParam()
		{
			SetDispParam(0, 0, 0, 0, 0, 0);
		}

		/// <summary>
		/// 表示パラメータ設定
		/// </summary>
		public void SetDispParam(
			float ofsX		= 0,
			float posYBtm	= 0,
			float posYTop	= 0,
			float posZ		= 0,
			float scrlPosY	= 0,
			float scrlPosYMin = 0
			)
		{
			ofsX_			= ofsX;
			posYBtm_		= posYBtm;
			posYTop_		= posYTop;
			posZ_			= posZ;
			scrlPosY_		= scrlPosY;
			scrlPosYMin_	= scrlPosYMin;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void Init(ScrollBar shareScrollBar)
		{
			int id = totalIndex_++;
			// The static counter gives each control a unique name, e.g. "WinSB_0", then "WinSB_1",
			// so UIMng can find it by name.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + id;

			// The template is cloned so the shared array entry keeps its original name.
			UIWindowButtonBuildInfo info = g_winInfoList[0].Clone();

			info.name_ = winModifiedName_;

			if (shareScrollBar != null)
			{
				info.shareName_ = shareScrollBar.winModifiedName_;
			}


			UIMng.GetInstance().AddWindowButton(info);

			// The control is looked up by name after it is added; if the result is not a
			// UIWindowButtonCtrl, winCtrl_ is null and every method below does nothing.
			winCtrl_ = UIMng.GetInstance().SearchControlByName(winModifiedName_) as UIWindowButtonCtrl;

			ClearDispParam();
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		void Term()
		{
			if (winCtrl_ != null)
			{
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}
			
		/// <summary>
		/// ボタン操作リセット
		/// </summary>
		public void ResetButton()
		{
			if (winCtrl_ != null)
			{
				winCtrl_.Reset();
			}
		}

		/// <summary>
		/// ボタン押下中判定
		/// </summary>
		public bool IsButtonOperating()
		{
			if (winCtrl_ != null)
			{
				return winCtrl_.IsOperating();
			}
			return false;
		}
		
		/// <summary>
		/// ボタンドラッグ中判定
		/// </summary>
		public bool IsButtonDragging()
		{
			if (winCtrl_ != null)
			{
				return winCtrl_.IsOperating() && isDragging_;
			}
			return false;
		}
		
		/// <summary>
		/// ドラッグしているボタンの位置から算出した
		/// スクロール位置比率を取得
		/// </summary>
		public Vector2 GetButtonDraggingPosRatio()
		{
			Vector2 ret = Vector2.zero;
			// Example: a drag start range of 10 to 110 with the touch at 60 gives -1 + 50/100 =
			// -0.5. The result runs from 0 at the top to -1 at the bottom and stays zero when not
			// dragging.
			if (winCtrl_ != null && winCtrl_.IsOperating() && isDragging_)
			{
				Vector2 size = GetBaseSuitableDispSize(false);

				// ドラッグして良い開始Y位置を算出
				float posYDtgStartBtm = posYBtm_ + (marginY_ + size.y / 2) + dragOfsY_;
				// dragOfsY_ moves both ends by where the grip was first touched, so the grip does
				// not jump so that its centre is under the finger.
				float posYDtgStartTop = posYTop_ - (marginY_ + size.y / 2) + dragOfsY_;

				if (posYDtgStartTop > posYDtgStartBtm)
				{
					Vector2 scrnPos	= solritor.Pad.GetTouchPoint();
					Vector2 pos		= GameConst.GetWorldPosByScreenPos(scrnPos);

					// ドラッグ位置比率の算出
					if (pos.y <= posYDtgStartBtm)
					{
						ret.y = -1;
					}
					else if (pos.y >= posYDtgStartTop)
					{
						ret.y = 0;
					}
					else
					{
						ret.y = -1 + 1f * (pos.y - posYDtgStartBtm) / (posYDtgStartTop - posYDtgStartBtm);
					}
				}
			}
			return ret;
		}	

		/// <summary>
		/// 基本表示更新
		/// </summary>
		void SetupBaseDisp()
		{
			UIWindowButtonCtrl btn = winCtrl_;
			if (btn == null)
			{
				return;
			}

			// The grip is shown only when it is asked for, the track has height, and the content
			// can scroll (scrlPosYMin_ below 0).
			bool isCalcDisp = (isDisp_ && (posYTop_ > posYBtm_) && (scrlPosYMin_ < 0));

			bool isOp = isOperate_;

			// ウィンドウ設定
			btn.SetEnable(true);
			btn.SetDisp(isCalcDisp);
			btn.SetInput(isOp);

			// 表示可能のみ情報を設定
			if (isCalcDisp)
			{
				// サイズ設定
				float pixResRatio = GameConst.GetResolutionRatio();
				float dpiRatio = GameConst.GetDpiRatio();
				// A 44-unit grip width and minimum height, and a margin of -6, are scaled by
				// resolution and DPI so they stay the same size on screen; the negative margin
				// widens the track.
				sizeX_ = (44f / pixResRatio) * dpiRatio;
				sizeYMin_ = (44f / pixResRatio) * dpiRatio;

				// マージン設定
				marginX_ = (-6f / pixResRatio) * dpiRatio;
				marginY_ = (-6f / pixResRatio) * dpiRatio;

				// 移動範囲設定
				movableY_ = posYTop_ - posYBtm_ - marginY_ * 2;
				// Keeps the grip size and position sums from working with a negative track length.
				if (movableY_ < 0)
				{
					movableY_ = 0;
				}

				// ボタン情報設定
				btn.SetPos(GetBaseSuitableDispPos());
				btn.SetScale(GetBaseSuitableDispScale());
				btn.SetSize(GetBaseSuitableDispSize());
			}

			// 色設定
			if (isCalcDisp && btn.IsOperating())
			{
				btn.SetColor(GameConst.SCRL_BAR_COLOR_ON);

				// The grip offset is captured once, on the first operating frame, and is cleared
				// whenever the button is not operating. A forced release therefore also starts a
				// new capture.
				if (!isDragging_)
				{
					Vector2 scrnPos	= solritor.Pad.GetTouchPoint();
					Vector2 touchPos = GameConst.GetWorldPosByScreenPos(scrnPos);
					Vector3 barPos = GetBaseSuitableDispPos();

					// ドラッグ中に再度、最初にボタンを押した位置を求める必要はなく、
					// 位置が同じことが前提で、ボタンが押された瞬間だけ求めれば良い。
					// ただし、ボタンが強制解除される場合もあるため条件としてドラッグ中で
					// 判定している。
					dragOfsY_ = touchPos.y - barPos.y;

					isDragging_ = true;
				}
			}
			else
			{
				btn.SetColor(GameConst.SCRL_BAR_COLOR);

				isDragging_ = false;
			}

			// ボタンの操作をリセット
			if (btn.IsDecide())
			{
				// A completed press is reset so the button can be operated again.
				btn.Reset();
			}
		}

		/// <summary>
		/// 基本スクロール表示位置取得
		/// </summary>
		Vector3 GetBaseSuitableDispPos()
		{
			Vector2 reso	= GameConst.GetResolution();
			float resoRatio = GameConst.GetResolutionRatio();

			Vector3 dispPos;

			Vector2 size = GetBaseSuitableDispSize(false);
			// Example: with movableY_ 200, a grip of 50, scrlPosY_ -300 and scrlPosYMin_ -600, the
			// grip moves down (200 - 50) * 0.5 = 75. The grip sits at the top at scroll 0 and at
			// the bottom at scrlPosYMin_.
			float barMargin = (movableY_ - size.y) * (scrlPosY_ / scrlPosYMin_);

			// Half the screen width in world units places the grip at the right edge, moved in by
			// half its width and the margin, plus ofsX_.
			dispPos.x = (reso.x / 2) / resoRatio
				+ -(size.x / 2 + marginX_) + ofsX_;
			dispPos.y = posYTop_
				+ -(marginY_ + barMargin)
				+ -(size.y / 2);
			dispPos.z = posZ_;

			return dispPos;
		}

		/// <summary>
		/// 基本スクロール表示スケール取得
		/// </summary>
		Vector3 GetBaseSuitableDispScale()
		{
			return new Vector3(
				0.90f,
				0.75f,
				1);
		}

		/// <summary>
		/// 基本スクロール表示サイズ取得
		/// </summary>
		Vector2 GetBaseSuitableDispSize(bool isApplyScale = true)
		{
			Vector2 size;

			size.x = sizeX_;
			// The grip height is the track length times the visible part of the content. For
			// example, 200 * 200 / (200 + 600) = 50, raised to sizeYMin_ if smaller. The divisor
			// stays positive because this only runs while scrlPosYMin_ is below 0.
			size.y = movableY_ * movableY_ / (movableY_ + -scrlPosYMin_);
			if (size.y < sizeYMin_)
			{
				size.y = sizeYMin_;
			}


			if (isApplyScale)
			{
				// These divide by the same factors that GetBaseSuitableDispScale returns, which is
				// why the layout sums above ask for the unscaled size.
				size.x = size.x / 0.90f;
				size.y = size.y / 0.75f;
			}

			return size;
		}
		
		/// <summary>
		/// ダイアログウィンドウ名称
		/// </summary>
		string winModifiedName_;

		/// <summary>
		/// ボタンコントロール
		/// </summary>
		UIWindowButtonCtrl winCtrl_;

		/// <summary>
		/// スクロールバー表示位置オフセットX
		/// </summary>
		float ofsX_;

		/// <summary>
		/// スクロールバー表示位置ボトムY
		/// </summary>
		float posYBtm_;

		/// <summary>
		/// スクロールバー表示位置トップY
		/// </summary>
		float posYTop_;

		/// <summary>
		/// スクロールバー表示位置Z
		/// </summary>
		float posZ_;

		/// <summary>
		/// スクロールバー表示位置スクロールY
		/// </summary>
		float scrlPosY_;

		/// <summary>
		/// スクロールバー表示位置スクロールY最小値
		/// </summary>
		float scrlPosYMin_;

		/// <summary>
		/// 移動Xサイズ
		/// </summary>
		float sizeX_;

		/// <summary>
		/// 移動Y最小サイズ
		/// </summary>
		float sizeYMin_;

		/// <summary>
		/// 移動Xマージン
		/// </summary>
		float marginX_;

		/// <summary>
		/// 移動Yマージン
		/// </summary>
		float marginY_;

		/// <summary>
		/// 移動可能Y位置
		/// </summary>
		float movableY_;

		/// <summary>
		/// ドラッグ位置オフセットY
		/// </summary>
		float dragOfsY_;

		/// <summary>
		/// ドラッグ中フラグ
		/// </summary>
		bool isDragging_;

		/// <summary>
		/// 総インデックス（コントロール名を一意にするため）
		/// </summary>
		static int totalIndex_ = 0;
	}
}
