/*
 * Provides an invisible button, registered with UIMng under a per-instance name, that serves as
 * the touch area of an avatar. The setters only store display, input, position and size. Update
 * pushes those values to the control through SetupWindowDisp and recomputes the input priority
 * from the control's world z. Once PreDestroy has deleted the control, the button queries return
 * false.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// アバターのアタリ判定
	/// </summary>
	public class AvatarAtari
	{
		//アタリのサイズのデフォルト
		private const float WIN_SIZE_X = 128.0f;
		private const float WIN_SIZE_Y = 256.0f;

		/// <summary>
		/// アタリ判定を取るための画面のないコントロール
		/// </summary>
		private UIEmptyButtonCtrl winCtrl_;

		private bool isDisp_;
		private bool isOperate_;
		private string winModifiedName_;
		private Vector3 dispOfs_;
		private Vector3 pos_;
		private Vector2 size_;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="parentSpr">親とするスプライトコンポーネント</param>
		/// <param name="shareAtari">シェアするアバター</param>
		public AvatarAtari(solritor.Sprite parentSpr, AvatarAtari shareAtari, int layer = 0) {
			Init(parentSpr, null, shareAtari, layer);
		}

		//コンストラクタ
		public AvatarAtari(GameObject parentObj, AvatarAtari shareAtari, int layer = 0) {
			Init(null, parentObj, shareAtari, layer);
		}

		#region 画面描画や座標系に関わる定義

		//ボタンの論理情報
		private static UIEmptyButtonBuildInfo[] g_winInfoList = {
			new UIEmptyButtonBuildInfo(
				"WinAvAt",
				Vector3.zero,
				Vector2.zero
			),
		};

		#endregion 画面描画や座標系に関わる定義

		//イベント用のインデックス
		private static int totalIndex_ = 0;

		/// <summary>
		/// 破棄前の処理
		/// </summary>
		public void PreDestroy() {
			Term();
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		public void Update() {
			if(winCtrl_ != null) {
				float z = winCtrl_.GetGameObject().transform.position.z;
				// Priority rises by 1 for every 0.01 of z above -20, e.g. z = -19.5 gives
				// AVATAR_EDIT_DOLL + 50; this replaces the priority set in Init.
				winCtrl_.SetInputPriority((int)(UIInputPriority.AVATAR_EDIT_DOLL + (int)((z - (-20.0f)) * 100.0f)));
			}
			SetupWindowDisp();
		}

		/// <summary>
		/// アバターのアタリ判定の表示ON/OFFの設定
		/// </summary>
		/// <param name="isDisp">表示ならtrue、非表示ならfalse</param>
		public void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// アバターのアタリ判定の表示ON/OFFの設定
		/// </summary>
		/// <param name="isDisp">表示ならtrue、非表示ならfalse</param>
		public void SetDisp(bool isDisp, bool isImmediately) {
			// Also stored, so each Update reapplies it through SetupWindowDisp.
			isDisp_ = isDisp;
			if(winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp, isImmediately);
			}
		}
		public void SetOperate(bool isOperate) {
			isOperate_ = isOperate;
		}
		public void SetDispOffset(Vector3 dispOfs) 	{
			dispOfs_ = dispOfs;
		}
		public void SetPos(Vector3 pos) 			{
			pos_ = pos;
		}
		public void SetSize(Vector2 size) 			{
			size_ = size;
		}
		public void ResetButton() {
			if(winCtrl_ != null) {
				winCtrl_.Reset();
			}
		}
		//ボタンを押しているかの取得
		public bool IsButtonOperating() {
			if(winCtrl_ != null) {
				return winCtrl_.IsOperating();
			}
			return false;
		}
		//ボタンを押し終わったかの取得
		public bool IsButtonDecide() {
			if(winCtrl_ != null) {
				return winCtrl_.IsDecide();
			}
			return false;
		}
		//ロングタッチを取得
		public bool IsButtonLongTouch() {
			if(winCtrl_ != null) {
				return winCtrl_.isLongTouch;
			}
			return false;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="parentSpr">親とするスプライトコンポーネント</param>
		/// <param name="shareAtari">シェアするアバター</param>
		private void Init(solritor.Sprite parentSpr, GameObject parentObj, AvatarAtari shareAtari, int layer) {
			// The static counter gives each control a distinct name, e.g. "WinAvAt_0" then
			// "WinAvAt_1", so SearchControlByName finds this instance's own button.
			int index = totalIndex_++;

			isDisp_ = false;

			//データから作る部分
			winModifiedName_ = g_winInfoList[0].name_ + "_" + index;
			dispOfs_ = Vector3.zero;
			// Defaults are position (0, 128, 0) and size 128 x 256 until SetPos and SetSize are
			// called.
			pos_ = new Vector3(0.0f, WIN_SIZE_X, 0.0f);
			size_ = new Vector2(WIN_SIZE_X, WIN_SIZE_Y);

			//ウィンドウの作成
			UIEmptyButtonBuildInfo addWinInfo = g_winInfoList[0].Clone();
			addWinInfo.name_ = winModifiedName_;
			UIMng.GetInstance().AddEmptyButton(addWinInfo);
			winCtrl_ = (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
			if(winCtrl_ != null) {
				winCtrl_.SetLayer(layer);
				winCtrl_.SetInputPriority((int)UIInputPriority.AVATAR_EDIT_DOLL_ATARI);
			}

			// An explicit parentObj takes precedence; otherwise the sprite's "root" child is used.
			if(parentObj == null && parentSpr != null) {
				parentObj = parentSpr.FindGameObject("root");
			}

			if(parentObj != null) {
				winCtrl_.SetParentGameObject(parentObj);
			}
		}

		/// <summary>
		/// 破棄処理
		/// </summary>
		private void Term() {
			if(winCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}

		/// <summary>
		/// ウィンドウ系の表示設定
		/// </summary>
		private void SetupWindowDisp() {
			UIEmptyButtonCtrl win = winCtrl_;
			if(win == null) {
				return;
			}

			win.SetEnable(true);
			win.SetDisp(isDisp_);
			// isOperate_ starts false, so the button takes no input until SetOperate(true).
			win.SetInput(isOperate_);

			// The displayed position is dispOfs_ plus pos_.
			win.SetPos(dispOfs_ + pos_);
			win.SetSize(size_);
		}
		
	} // class AvatarAtari


} // namespace Pelrania
