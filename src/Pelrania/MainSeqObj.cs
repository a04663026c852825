/*
 * On entry it resets fading and shows the first display text of the MES_Title entry as a message.
 * On exit it stops every message, and its per-frame Update does nothing.
 */
using UnityEngine;

namespace Pelrania
{
    public class MainSeqObj : SequenceObj
    {
		public MainSeqObj(SEQID seqID)
		{
			Init(seqID);
		}
		
		
		private void Init(SEQID seqID)
		{
			seqID_ = seqID;
			isPause_ = false;
		}
		
		private void Term()
		{
			// NOP.
		}

		public override void Update()
		{
			// NOP.
		}
		
		public override void OnInit(SEQID prevSeqID, int param)
		{
			FadeMng.GetInstance().Reset();

			TextObj textObj = TextMng.GetTextObj("MES_Title");
			string text = textObj.GetDispText(0);
			MessageMng.GetInstance().StartMessage(0, text, new Vector3(-0.5f, +0.5f, -0.01f), Vector2.one, true);
		}
		
		/// <summary>
		/// isAbort is ignored; all messages stop, not only the one started in OnInit.
		/// </summary>
		public override void OnTerm(bool isAbort)
		{
			MessageMng.GetInstance().StopMessageAll();
		}

		public override void OnReturn(SEQID retSeqID, int param)
		{
			// NOP.
		}
    }
}
