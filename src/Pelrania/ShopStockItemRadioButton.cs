/*
 * Manages a single radio-style button, registered with the UIMng window system and placed relative
 * to a base rectangle that the owning shop part supplies. The constructor registers the shared
 * build list, clones the template under a unique name and fetches the created control by that
 * name. The owner sets the base position, size, depth and per-button ratios and flags, then calls
 * Update each frame to push visibility, input, position, size and animation numbers to the
 * control. PreDestroy deletes the control and unregisters the list, after which every setter and
 * query does nothing or returns false.
 */
using UnityEngine;
using solritor;

namespace Pelrania {
	public class ShopStockItemRadioButton : ShopPartsBase {
		//
		// パーツのボタン表示データ
		public enum BTN_ID {
			DECIDE = 0,		// 決定

			/// <summary>
			/// Count of buttons, used for the array length and every loop bound; with only DECIDE
			/// defined it is 1.
			/// </summary>
			NUM
		}

		//
		// パーツのボタン表示データ構造体
		private struct BtnInfo {
			/// <summary>
			/// isDisp and isOperate are ANDed with the part-wide flags in SetupButtonDisp, while
			/// isPress and isChecked each switch the button to its "on" animation.
			/// </summary>
			public bool						isDisp;							// 表示フラグ
			public bool						isOperate;						// 操作フラグ
			public bool						isPress;						// 押下フラグ
			public bool						isChecked;						// 決定フラグ

			public UIWindowButtonCtrl		btnCtrl;						// ボタン表示情報
			/// <summary>
			/// Fractions of the base display size that offset the button from the base position.
			/// </summary>
			public Vector2					posRatio;						// 表示位置比率
			public Vector2					sizeRatio;						// 表示サイズ比率

			/// <summary>
			/// isChecked starts false and btnCtrl stays null until Init fills it from the window
			/// system.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {
				isDisp		= _isDisp;
				isOperate	= _isOperate;
				isPress		= _isPress;
				isChecked	= false;

				btnCtrl		= null;
				posRatio	= Vector2.zero;
				sizeRatio	= Vector2.zero;
			}
		}

		//
		// メンバー変数
		private BtnInfo[]					btnInfoes_		= null;				// ボタン表示情報
		private Vector3						baseDispPos_	= Vector3.zero;		// 表示基準位置
		private Vector2						baseDispSize_	= Vector2.zero;		// 表示基準サイズ
		// 値域関連
		private float						dispRangeZ_		= 0;					// 奥行き

		//
		// ボタン設定データ
		private static UIWindowButtonBuildInfo[] g_winInfoList = {
			new UIWindowButtonBuildInfo(
				"WinSSIRBDec",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonRadioButtonUvs,
				false,
				0,
				1,
				0,
				"common/button_01",
				string.Empty
			)
		};
		/// <summary>
		/// Static counter shared by all instances and never decremented, so each created button
		/// gets a distinct name suffix.
		/// </summary>
		private static int					totalIndex_	= 0;

		//
		// インスタンス初期化とインスタンス消去
		public ShopStockItemRadioButton(GameObject parentObj) : base() {
			Init(parentObj);
		}

		// 後始末
		public void PreDestroy() {
			Term();
		}

		//
		// 表示制御
		public void Update() {
			SetupButtonDisp();
		}
		/// <summary>
		/// SetupButtonDisp calls SetEnable(true) every Update, so a false set here lasts only until
		/// the next Update.
		/// </summary>
		public void SetUIEnable(bool isUIEnable) {
			// ボタン
			if(btnInfoes_ != null) {
				for(int buttonIndex=0; buttonIndex<(int)BTN_ID.NUM; buttonIndex++) {
					UIWindowButtonCtrl btnCtrl = btnInfoes_[buttonIndex].btnCtrl;
					if(btnCtrl != null) {
						btnCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// The stored isDisp_ is combined with each button's own flag on the next Update; this call
		/// also applies it to the control at once.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_	= isDisp;
			// ボタン
			if(btnInfoes_ != null) {
				for(int buttonIndex=0; buttonIndex<(int)BTN_ID.NUM; buttonIndex++) {
					UIWindowButtonCtrl btnCtrl = btnInfoes_[buttonIndex].btnCtrl;
					if(btnCtrl != null) {
						btnCtrl.SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// Returns true as soon as any button control reports an operation in progress.
		/// </summary>
		public bool IsOperating() {
			// ボタン
			if(btnInfoes_ != null) {
				for(int buttonIndex=0; buttonIndex<(int)BTN_ID.NUM; buttonIndex++) {
					UIWindowButtonCtrl btnCtrl = btnInfoes_[buttonIndex].btnCtrl;
					if(btnCtrl != null && btnCtrl.IsOperating()) {
						return(true);
					}
				}
			}
			return(false);
		}

		public void ResetAllButton() {
			if(btnInfoes_ != null) {
				for(int buttonIndex=0; buttonIndex<(int)BTN_ID.NUM; buttonIndex++) {
					UIWindowButtonCtrl btnCtrl = btnInfoes_[buttonIndex].btnCtrl;
					if(btnCtrl != null) {
						btnCtrl.Reset();
					}
				}
			}
		}
		/// <summary>
		/// These setters only record state, which takes effect on the next Update; they are ignored
		/// once Term has cleared the array.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp) {
			if(btnInfoes_ != null) {
				btnInfoes_[(int)id].isDisp		= isDisp;
			}
		}
		public void SetButtonOperate(BTN_ID id, bool isOperate) {
			if(btnInfoes_ != null) {
				btnInfoes_[(int)id].isOperate	= isOperate;
			}
		}
		public void SetButtonPress(BTN_ID id, bool isPress) {
			if(btnInfoes_ != null) {
				btnInfoes_[(int)id].isPress		= isPress;
			}
		}
		public void SetButtonChecked(BTN_ID id, bool isChecked) {
			if(btnInfoes_ != null) {
				btnInfoes_[(int)id].isChecked	= isChecked;
			}
		}

		/// <summary>
		/// False when the part has been terminated or the control was never found.
		/// </summary>
		public bool IsButtonDecide(BTN_ID id) {
			if(btnInfoes_ != null) {
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if(btnCtrl != null && btnCtrl.IsDecide()) {
					return(true);
				}
			}
			return(false);
		}

		public void SetButtonPosRatio(BTN_ID id, Vector2 posRatio) {
			if(btnInfoes_ != null) {
				btnInfoes_[(int)id].posRatio	= posRatio;
			}
		}
		public void SetButtonSizeRatio(BTN_ID id, Vector2 sizeRatio) {
			if(btnInfoes_ != null) {
				btnInfoes_[(int)id].sizeRatio	= sizeRatio;
			}
		}

		//
		// ボタンの初期化と後始末
		private void Init(GameObject parentObj) {
			// 管理値初期化
			isDisp_				= false;
			baseDispPos_		= Vector3.zero;
			baseDispSize_		= Vector2.zero;
			// 値域関連
			dispRangeZ_			= 0;

			// ウィンドウシステムへ登録
			UIMng.GetInstance().AddWindowButtonList(g_winInfoList);

			// ボタン配列本体を初期化する -----
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			solritor.Debug.Assert(btnInfoes_ != null);
			//
			for(int buttonIndex=0; buttonIndex<(int)BTN_ID.NUM; buttonIndex++) {
				// ボタンの表示などの情報を初期化する -----
				btnInfoes_[buttonIndex]	= new BtnInfo(true, true, false);
				// 作成名にグローバル的な要素を付け加えた初期化データを作る -----
				int index = totalIndex_++;		// グローバル的なインデック
				// ビルド用名
				UIWindowButtonBuildInfo cloneInfo = g_winInfoList[buttonIndex].Clone();
				// 作成名
				cloneInfo.name_ = g_winInfoList[buttonIndex].name_ + "_" + index;
				// ウィンドウシステムにボタンインスタンスを登録する -----
				UIMng.GetInstance().AddWindowButton(cloneInfo);

				// ボタンのインスタンスのポインタをウィンドウから取得する -----
				UIWindowButtonCtrl btn = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(cloneInfo.name_);
				// Looked up by the generated name, for example the template name plus "_3" when
				// the counter was 3; it stays null if the lookup fails, and the loops below check
				// for that.
				btnInfoes_[buttonIndex].btnCtrl = btn;

				// 親ゲームオブジェクトがあるならウィンドウの一員にする -----
				if(parentObj != null && btn != null) {
					btn.SetParentGameObject(parentObj);
				}
			}
		}
		private void Term() {
			if(btnInfoes_ != null) {
				// Each control is detached from its parent before it is deleted.
				for(int buttonIndex=(int)BTN_ID.NUM-1; buttonIndex>=0; buttonIndex--) {
					if(btnInfoes_[buttonIndex].btnCtrl != null) {
						btnInfoes_[buttonIndex].btnCtrl.SetParentGameObject(null);
						UIMng.GetInstance().DeleteControl(btnInfoes_[buttonIndex].btnCtrl);
						btnInfoes_[buttonIndex].btnCtrl	= null;
					}
				}
				// ウィンドウシステムから登録を外す
				UIMng.GetInstance().DeleteWindowButtonList(g_winInfoList);
				// Clearing the array makes a second Term harmless and turns later calls into
				// no-ops.
				btnInfoes_		= null;
			}
		}

		//
		// ボタンの情報を計算する
		private Vector3 GetButtonSuitableDispPos(BTN_ID id) {
			Vector3 pos;
			// 値域方向はパーツの値域に半分ぶん前方に埋ってしまう
			pos.x			= baseDispPos_.x	+ (baseDispSize_.x * btnInfoes_[(int)id].posRatio.x);
			pos.y			= baseDispPos_.y	+ (baseDispSize_.y * btnInfoes_[(int)id].posRatio.y);
			pos.z			= baseDispPos_.z	+ (dispRangeZ_ * 0.5f);
			return(pos);
		}
		private Vector2 GetButtonSuitableDispSize(BTN_ID id) {
			Vector2 size	= Vector2.zero;
			// 正方形固定として行を基準に縮める -----
			size.y			= baseDispSize_.y * btnInfoes_[(int)id].sizeRatio.y;
			size.x			= size.y;
			return(size);
		}

		public void SetDispPos(Vector3 dispPos) {
			baseDispPos_	= dispPos;
		}
		public void SetDispSize(Vector2 dispSize) {
			baseDispSize_	= dispSize;
		}
		public void SetDispRangeZ(float dispRangeZ) {
			dispRangeZ_		= dispRangeZ;
		}

		private void SetupButtonDisp() {
			if(btnInfoes_ == null)	return;

			for(int buttonIndex=0; buttonIndex<(int)BTN_ID.NUM; buttonIndex++) {
				UIWindowButtonCtrl btnCtrl = btnInfoes_[buttonIndex].btnCtrl;
				if(btnCtrl == null)	return;

				// ボタンの表示状態を判定する -----
				bool nowDisp	= this.isDisp_  && btnInfoes_[buttonIndex].isDisp;
				bool nowOperate	= this.isOperate_ && btnInfoes_[buttonIndex].isOperate;
				// The pressed look shows while the window system's focus is on this control or
				// while isPress is forced on.
				bool nowPress	= (UIMng.GetInstance().GetFocusControl() == btnCtrl) | btnInfoes_[buttonIndex].isPress;
				bool nowChecked = btnInfoes_[buttonIndex].isChecked;

				// 操作項目がないので常に有効にしておく -----
				btnCtrl.SetEnable(true);

				// 表示と操作制限を適用する -----
				btnCtrl.SetDisp(nowDisp);
				btnCtrl.SetInput(nowOperate);

				// 表示位置とサイズを更新する -----
				Vector3 pos	= GetButtonSuitableDispPos((BTN_ID)buttonIndex);
				Vector2 size	= GetButtonSuitableDispSize((BTN_ID)buttonIndex);
				btnCtrl.SetPos(pos);
				btnCtrl.SetSize(size);

				// アニメNoを更新してホールドやハイライトを反映する -----
				if(nowPress || nowChecked) {
					btnCtrl.SetOffAnimNo(g_winInfoList[buttonIndex].animNoOn_);
					btnCtrl.SetOnAnimNo(g_winInfoList[buttonIndex].animNoOn_);		// 常に送ってかまわない
					btnCtrl.SetDisableAnimNo(g_winInfoList[buttonIndex].animNoOn_);
				}
				else {
					btnCtrl.SetOffAnimNo(g_winInfoList[buttonIndex].animNoOff_);
					btnCtrl.SetOnAnimNo(g_winInfoList[buttonIndex].animNoOn_);		// 常に送ってかまわない
					btnCtrl.SetDisableAnimNo(g_winInfoList[buttonIndex].animNoDisable_);
				}
			}
		}
	}
}
