using gfl.optimize;
using UnityEngine;

namespace Pelrania
{
	//------------------------------------------------------------------------------
	//!
	//! 演出ビューワシーケンスノードクラス.
	//!
	//------------------------------------------------------------------------------
	public class EffectViewSeqObj : SequenceObj
	{
		//------------------------------------------------------------------------------
		//!
		//! コンストラクタ.
		//!
		//------------------------------------------------------------------------------
		public EffectViewSeqObj(SEQID seqID)
		{
			// Only stores ids here; the scene is created in OnInit.
			Init(seqID);
		}

		//------------------------------------------------------------------------------
		//!
		//! 初期化.
		//!
		//------------------------------------------------------------------------------
		private void Init(SEQID seqID)
		{
			seqID_	= seqID;
			isPause_ = false;
		}

		//------------------------------------------------------------------------------
		//!
		//! 破棄.
		//!
		//------------------------------------------------------------------------------
		private void Term()
		{
		}

		//------------------------------------------------------------------------------
		//!
		//! 更新.
		//!
		//------------------------------------------------------------------------------
		public override void Update()
		{
			scene_.Update();
		}

		//------------------------------------------------------------------------------
		//!
		//! 初期化時のイベント.
		//!
		//------------------------------------------------------------------------------
		public override void OnInit(SEQID prevSeqID, int param)
		{
			// Clears any fade left over from the previous sequence before the viewer draws.
			FadeMng.GetInstance().Reset();

			// A fresh scene is built on every entry, and OnTerm releases it.
			scene_	= new EffectViewScene();
			scene_.Init();
		}

		//------------------------------------------------------------------------------
		//!
		//! 破棄時のイベント.
		//!
		//------------------------------------------------------------------------------
		public override void OnTerm(bool isAbort)
		{
			// OnTerm has to run after OnInit, since scene_ is used without a null check.
			scene_.Term();
			scene_ = null;
		}

		//------------------------------------------------------------------------------
		//!
		//! サブシーケンスから戻ってきた時のイベント.
		//!
		//------------------------------------------------------------------------------
		public override void OnReturn(SEQID retSeqID, int param)
		{
		}

		private EffectViewScene scene_;
	}
}
