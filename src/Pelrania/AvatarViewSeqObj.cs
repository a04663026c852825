/*
 * Runs the avatar view screen as one sequence step: OnInit resets fading, then creates and
 * initialises an AvatarViewScene; Update forwards each frame to it; OnTerm terminates the scene
 * and drops it.
 */
namespace Pelrania {
public class AvatarViewSeqObj : SequenceObj
{
	private AvatarViewScene		scene_ = null;

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// コンストラクタ
	public AvatarViewSeqObj(SEQID seqID)
	{
		// 初期化
		Init(seqID);
	}

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// 初期化
	private void Init(SEQID seqID)
	{
		// Only the id and pause flag are set here; scene_ stays null until OnInit, so Update
		// before OnInit or after OnTerm dereferences null.
		seqID_	= seqID;
		isPause_ = false;
	}

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// 終了
	private void Term()
	{
	}

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// 動作処理
	public override void Update()
	{
		// ここはシーンを動かすだけ
		scene_.Update();
	}

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// シーケンス開始
	public override void OnInit(SEQID prevSeqID, int param)
	{
		// フェードリセット
		FadeMng.GetInstance().Reset();

		// シーン生成＆初期化
		scene_ = new AvatarViewScene();
		scene_.Init();
	}

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// シーケンス終了
	//- 引数の意味：デバッグ強制終了？
	public override void OnTerm(bool isAbort)
	{
		// シーン終了＆解放
		scene_.Term();
		// Releasing the reference means a later OnInit always builds a fresh scene.
		scene_ = null;
	}

	//-------------------------------------------------------------------*/
	//-------------------------------------------------------------------*/
	// 子シーケンスから戻った時の処理
	public override void OnReturn(SEQID retSeqID, int param)
	{
	}
}

}	// namespace Pelrania
