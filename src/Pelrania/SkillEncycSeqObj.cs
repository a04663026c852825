/*
 * Runs the skill encyclopedia sequence. OnInit builds a bottom home scene and the main
 * SkillEncycScene. Each frame, Update sets the HomeNaviBar mode from whether a skill detail is
 * being viewed, updates the home scene, forwards any decided navigation button to the main scene
 * and then updates the main scene. OnTerm tears down the main scene first and the home scene after
 * it. Update and the dispatch step use both scenes without null checks, so they depend on OnInit
 * having run first.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// シーケンスオブジェクトクラス
	/// シーケンスオブジェクトは各シーンの状態遷移とそれに関わる処理を受け持つ
	/// </summary>
	public class SkillEncycSeqObj : SequenceObj
	{
		// 各オブジェクトのポインタ
		private AvatarHomeScene	homeScene_;			// 下部ホームシーン
		private SkillEncycScene		scene_;				// スキルエンサイクロペディアシーンメインシーン

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public SkillEncycSeqObj(SEQID seqID)
		{
			Init(seqID);
		}

		/// <summary>
		/// 初期化。
		/// </summary>
		private void Init(SEQID seqID)
		{
			seqID_ = seqID;
			isPause_ = false;
		}

		/// <summary>
		/// 終了。
		/// </summary>
		private void Term()
		{
		}
		
		/// <summary>
		/// 更新
		/// </summary>
		public override void Update()
		{
			// UIマネージャの更新よりも前に必ず更新する必要がある
			// （このあと、遷移しない確証があればもっと後ろで更新できる）
			HomeNaviBar.Mode mode = scene_.IsSkillDetailViewing() ? HomeNaviBar.Mode.SkillEncycSkillDetail : HomeNaviBar.Mode.SkillEncyc;
			homeScene_.GetHomeNaviBar().SetMode( mode );
			homeScene_.Update();
			
			// Runs after homeScene_.Update so it sees button decisions made this frame, and before
			// scene_.Update so the main scene has the command before its own update.
			DispatchHomeNaviBarResult();

			scene_.Update();
		}

		/// <summary>
		/// このシーケンスに遷移した瞬間に呼ばれる。
		/// </summary>
		override public void OnInit( SEQID prevSeqID, int param )
		{
			FadeMng.GetInstance().Reset();
			
			// 下部ホームシーン作成
			homeScene_ = new AvatarHomeScene();
			homeScene_.Init();
			homeScene_.SetDisp(true);
			homeScene_.SetOperate(true);
			
			// メインのシーンクラス作成
			{
				scene_ = new SkillEncycScene();
				scene_.Init();
			}
		}
		
		/// <summary>
		/// このシーケンスを抜けた時に呼ばれる。
		/// </summary>
		override public void OnTerm( bool isAbort )
		{
			// メインのシーンクラス破棄
			{
				scene_.Term();
				scene_ = null;
			}
			
			// 下部ホームシーン破棄
			homeScene_.Term();
			homeScene_ = null;
		}
		
		/// <summary>
		/// 子シーケンスから戻ってきた時に呼ばれる。
		/// </summary>
		override public void OnReturn( SEQID retSeqID, int param )
		{
		}

		/// <summary>
		/// 下部ホームシーン取得
		/// </summary>
		public AvatarHomeScene GetHomeScene()
		{
			// Returns null before OnInit and after OnTerm.
			return homeScene_;
		}

		/// <summary>
		/// 下部シーンのボタン選択に対する振り分け処理
		/// </summary>
		private void DispatchHomeNaviBarResult()
		{
			// Androidなら戻るキーでも戻る扱い
			bool isEscTrigger = false;
			if(Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape)) {
				isEscTrigger = true;
			}

			// Checks button IDs 0 through 42 in order. Only the first decided button is acted on,
			// after all buttons are reset. ID 0 also counts as decided when Escape is pressed on
			// Android.
			for(int i=0; i<43; i++) {
				bool isDecide = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)i);
				if(i==0) {
					isDecide |= isEscTrigger;
				}
				if(isDecide) {
					homeScene_.GetHomeNaviBar().ResetAllButton();
					scene_.DoHomeNaviBarButtonCommand((HomeNaviBar.BTN_ID)i);
					break;
				}
			}
		}
	}
}
