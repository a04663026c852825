/*
 * Hosts the enemy encyclopedia as a sequence node. It owns an AvatarHomeScene, which provides the
 * navigation bar and manual popup, and the EnemyEncycScene itself. OnInit resets fades and creates
 * both. Each Update sets the bar's mode from the scene's state, updates the home scene, passes any
 * decided bar button to the scene and then updates the scene. OnTerm tears down the scene first,
 * and the scene reaches back through GetHomeScene for its manual popup.
 */
using UnityEngine;

namespace Pelrania
{
	//------------------------------------------------------------------------------
	//!
	//! 敵図鑑シーケンスノードクラス.
	//!
	//------------------------------------------------------------------------------
	public class EnemyEncycSeqObj : SequenceObj
	{
		//------------------------------------------------------------------------------
		//!
		//! コンストラクタ.
		//!
		//------------------------------------------------------------------------------
		public EnemyEncycSeqObj(SEQID seqID)
		{
			// Only records the ID; the scenes are created later, in OnInit.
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
			//----------------------------
			// ★ホーム画面.
			//----------------------------
			HomeNaviBar.Mode	mode;
			// Uses the state left by the previous frame's scene update, since the scene updates
			// last.
			if(scene_.IsEnemyDetailViewing()) {
				mode = HomeNaviBar.Mode.EnemyEncycEnemyDetail;
			}else{
				mode = HomeNaviBar.Mode.EnemyEncyc;
			}
			
			homeScene_.GetHomeNaviBar().SetMode( mode );
			homeScene_.Update();
			// Bar presses are dispatched after the home scene's update and before the scene's, so
			// the scene acts on them in the same frame.
			DispatchHomeNaviBarResult();

			scene_.Update();
		}

		//------------------------------------------------------------------------------
		//!
		//! 初期化時のイベント.
		//!
		//------------------------------------------------------------------------------
		public override void OnInit(SEQID prevSeqID, int param)
		{
			//----------------------------
			// ★ホーム画面.
			//----------------------------
			FadeMng.GetInstance().Reset();

			// Created before scene_, since scene_'s Update reaches this home scene's manual popup.
			homeScene_	= new AvatarHomeScene();
			homeScene_.Init();
			homeScene_.SetDisp(true);
			homeScene_.SetOperate(true);

			scene_	= new EnemyEncycScene();
			scene_.Init();
		}

		//------------------------------------------------------------------------------
		//!
		//! 破棄時のイベント.
		//!
		//------------------------------------------------------------------------------
		public override void OnTerm(bool isAbort)
		{
			// The scene goes first and unloads its enemy bundle before the home scene it reads
			// from is terminated.
			scene_.Term();
			scene_ = null;

			//----------------------------
			// ★ホーム画面.
			//----------------------------
			homeScene_.Term();
			homeScene_ = null;
		}

		//------------------------------------------------------------------------------
		//!
		//! サブシーケンスから戻ってきた時のイベント.
		//!
		//------------------------------------------------------------------------------
		public override void OnReturn(SEQID retSeqID, int param)
		{
		}

		//------------------------------------------------------------------------------
		//!
		//! ホーム画面を取得.
		//!
		//------------------------------------------------------------------------------
		public AvatarHomeScene GetHomeScene()
		{
			return homeScene_;
		}

		//------------------------------------------------------------------------------
		//!
		//! ホームナビバーの結果を通知.
		//!
		//------------------------------------------------------------------------------
		private void DispatchHomeNaviBarResult()
		{
			bool	isKeyOperateBack		= false;
			// On Android the hardware back button arrives as KeyCode.Escape and is treated as a
			// BACK press.
			if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape)) {
				isKeyOperateBack		= true;
			}

			for (int i = 0; i < (int)(HomeNaviBar.BTN_ID.NUM); ++i) {
				bool	isDecide	= homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)i);
				if (i == (int)(HomeNaviBar.BTN_ID.BACK)) {
					isDecide	|= isKeyOperateBack;
				}
				if (isDecide) {
					// Only the first decided button in BTN_ID order is handled; all bar buttons
					// are reset so the press is not seen again.
					homeScene_.GetHomeNaviBar().ResetAllButton();
					scene_.DoHomeNaviBarButtonCommand((HomeNaviBar.BTN_ID)i);
					break;
				}
			}
		}

		//! シーン.
		private EnemyEncycScene	scene_;

		//! ホーム画面.
		private AvatarHomeScene	homeScene_;
	}
}
