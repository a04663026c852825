/*
 * Adapts the enemy viewer to the sequence system. The constructor only records the sequence ID and
 * clears the pause flag. OnInit resets the fade manager and creates and initializes an
 * EnemyViewScene, Update forwards each frame to it, and OnTerm terminates and releases it. The
 * scene exists only between OnInit and OnTerm, so Update relies on OnInit having run first.
 */
using UnityEngine;

//============================================================
// クラス
//============================================================
namespace Pelrania
{
    //敵ビューワー.
    public class EnemyViewSeqObj : SequenceObj
    {
        //========================================================
        // メンバ変数
        //========================================================
        // シーン管理.
        private EnemyViewScene scene_;

        //---------------------------------------
        // コンストラクタ.
        //---------------------------------------
        public EnemyViewSeqObj(SEQID seqID)
        {
            Init(seqID);
        }

        //---------------------------------------
        // 初期化.
        //---------------------------------------
        private void Init(SEQID seqID)
        {
            seqID_ = seqID;
            isPause_ = false;
        }

        //---------------------------------------
        // 停止.
        //---------------------------------------
        private void Term()
        {
        }

        //---------------------------------------
        // 更新.
        //---------------------------------------
        public override void Update()
        {
            // scene_ is created in OnInit and nulled in OnTerm, so this call needs a live scene.
            scene_.Update();
        }

        //---------------------------------------
        // プロセス開始.
        //---------------------------------------
        // プロセスが開始される時に1度だけ呼ばれる.
        public override void OnInit(SEQID prevSeqID, int param)
        {
            // The fade state is reset before the scene is built.
            FadeMng.GetInstance().Reset();

            // シーンを作成する.
            scene_ = new EnemyViewScene();
            scene_.Init();
        }

        //---------------------------------------
        // プロセス終了.
        //---------------------------------------
        // プロセスが終了される時に1度だけ呼ばれる.
        public override void OnTerm(bool isAbort)
        {
            // Term releases the model and menu before the reference is dropped.
            scene_.Term();
            scene_ = null;
        }

        //---------------------------------------
        // 戻り.
        //---------------------------------------
        // このプロセスの下位プロセスのデバッグモード復帰時に呼ばれる.
        public override void OnReturn(SEQID retSeqID, int param)
        {
        }
    }
}
