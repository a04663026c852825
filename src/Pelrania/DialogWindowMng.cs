/*
 * Keeps one lazily created manager that owns every dialog window it creates, steps each of them
 * once per frame and reports whether any of them is busy or operating. Create must run before
 * GetInstance returns anything. Destroy calls PreDestroy on every tracked window and then drops
 * the instance, so GetInstance returns null until Create runs again.
 */
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// ダイアログウィンドウ管理。生成したダイアログを毎フレーム更新する。
	/// </summary>
	public class DialogWindowMng
	{
		/// <summary>生成時の指定 (レイヤー 0 の画面ダイアログ)</summary>
		public enum DlgId { NET_SERVICE = 0 }

		private static DialogWindowMng instance_;
		private List<DialogWindow> windows_ = new List<DialogWindow>();

		public static void Create()
		{
			if (instance_ == null) instance_ = new DialogWindowMng();
		}

		public static void Destroy()
		{
			if (instance_ == null) return;
			// The list itself is not cleared here; it goes away together with the dropped
			// instance.
			foreach (DialogWindow w in instance_.windows_) w.PreDestroy();
			instance_ = null;
		}

		public static DialogWindowMng GetInstance()
		{
			return instance_;
		}

		public DialogWindow CreateDialogWindow()
		{
			// Uses layer 0 with an empty group.
			return CreateDialogWindow(0, string.Empty);
		}

		/// <summary>layer: 描画・当たり判定のレイヤー、group: オブジェクト名に付ける分類</summary>
		public DialogWindow CreateDialogWindow(int layer, string group)
		{
			DialogWindow w = new DialogWindow(layer, group);
			// Only windows added here are stepped by Update and checked by IsBusy and IsOperating.
			windows_.Add(w);
			return w;
		}

		public void DestroyDialogWindow(DialogWindow w)
		{
			// Remove returns false for a window that is not in the list, so calling this twice, or
			// with a window made elsewhere, never calls PreDestroy a second time.
			if (w != null && windows_.Remove(w)) w.PreDestroy();
		}

		public void Update()
		{
			// コールバックで破棄・生成されることがあるので複製を回す (破棄済みは PreDestroy 後何もしない)
			foreach (DialogWindow w in windows_.ToArray()) w.Update();
		}

		/// <summary>吹き出し以外のダイアログが表示中か</summary>
		public bool IsBusy()
		{
			foreach (DialogWindow w in windows_) {
				if (w.IsBusy()) return true;
			}
			return false;
		}

		public bool IsOperating()
		{
			foreach (DialogWindow w in windows_) {
				if (w.IsOperating()) return true;
			}
			return false;
		}
	}

	/// <summary>ダイアログ生成時の指定</summary>
	public static class DialogID
	{
		public const int Message = 0;
	}
}
