/*
 * Keeps one speech-balloon dialog that explains a tapped element. The caller sets the element ID
 * and position every frame. Update restarts the dialog only when the ID differs from the one
 * shown, cancels it on null or empty, and always moves it to the latest position.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// マニュアルポップアップ: タップした項目 (アイテム・スキル・状態など) の説明 "MES_Manual_<ID>" を吹き出しで出す
	/// 毎フレーム SetItemID / SetPos で指定し、ID が変わると出し直す (null で閉じる)
	/// </summary>
	public class ManualPopup
	{
		DialogWindow dlgWin_;
		string itemID_;
		string dispItemID_;
		object param_;
		Vector3 pos_;

		public ManualPopup()
		{
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow();
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(true);
		}

		public void PreDestroy()
		{
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		public void SetItemID(string itemID) { itemID_ = itemID; }
		public void SetPos(Vector3 pos) { pos_ = pos; }
		/// <summary>
		/// Read only when a dialog starts, so it must be set before or together with the ID change
		/// it belongs to.
		/// </summary>
		public void SetParam(object param) { param_ = param; }
		public void SetDisp(bool isDisp) { dlgWin_.SetDisp(isDisp); }
		public void SetOperate(bool isOperate) { dlgWin_.SetOperate(isOperate); }

		public void Update()
		{
			if (itemID_ != dispItemID_) {
				dispItemID_ = itemID_;
				if (string.IsNullOrEmpty(itemID_)) {
					dlgWin_.CancelDialog();
				} else {
					dlgWin_.StartDialog(DialogWindow.DlgType.IconPopup, "MES_Manual_" + itemID_, param_, null, null, "", "", 0, 0, false);
				}
			}
			dlgWin_.SetPos(pos_);
		}
	}
}
