using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// お供のつぶやき. Sits on the attendant's root object; a tap on the attendant counts in touchCount and
	/// shows the current repeat message in the attendant's balloon.
	/// </summary>
	public class BuBuTips : MonoBehaviour
	{
		public delegate void RepeatMessage(MessageWindow mw);

		public RepeatMessage repeatMessage;
		public int touchCount;

		private AvatarController ac_;
		private MessageWindow mw_;

		void Start()
		{
			ac_ = GetComponent<AvatarController>();
			mw_ = MessageWindow.Create(ac_, EventUty.mwOffsetAttendant, string.Empty);
			if (mw_) {
				mw_.SetDisp(false);
			}
			AttendantModel model = ac_ ? ac_.GetAttendantModel() : null;
			if (model != null && model.GetAtari() == null) {
				model.AddAtari();
			}
		}

		void OnDestroy()
		{
			if (mw_) {
				MessageWindow.Destroy(mw_);
				mw_ = null;
			}
		}

		void Update()
		{
			AttendantModel model = ac_ ? ac_.GetAttendantModel() : null;
			AvatarAtari atari = (model != null) ? model.GetAtari() : null;
			if (atari != null && atari.IsButtonDecide()) {
				atari.ResetButton();
				touchCount++;
				DispRepeatMessage();
			}
			// 読み終えた吹き出しは閉じる
			if (mw_ && mw_.isDisp && mw_.isEnd) {
				mw_.SetDisp(false);
			}
		}

		public void Message(string label, IList<string> presetText = null, int w = 13, int h = 3, bool cursor = true, bool inCamera = true)
		{
			if (mw_) {
				mw_.SetDisp(true);
				mw_.Message(label, presetText, w, h, cursor, inCamera);
			}
		}

		public void DispRepeatMessage()
		{
			if (mw_ && repeatMessage != null) {
				mw_.SetDisp(true);
				repeatMessage(mw_);
			}
		}

		/// <summary>
		/// The situational tip is the current repeat message, offered while the balloon is free.
		/// </summary>
		public bool IsStartableSituationalMessage()
		{
			return repeatMessage != null && mw_ && (!mw_.isDisp || mw_.isEnd);
		}

		public void StartSituationalMessage()
		{
			DispRepeatMessage();
		}
	}

	/// <summary>
	/// ワールドマップ用のお供のつぶやき.
	/// </summary>
	public class BuBuWorldMapTips : BuBuTips
	{
	}

	/// <summary>
	/// バトル用のお供のつぶやき.
	/// </summary>
	public class BuBuBattleTips : BuBuTips
	{
	}
}
