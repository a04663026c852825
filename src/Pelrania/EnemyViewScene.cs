/*
 * Runs an enemy model viewer. Init builds a sorted list of valid enemy IDs and, if any exist,
 * enters Prepare for the first one. Each Update handles menu buttons, advances the state machine,
 * refreshes the menu, then positions the model and shows its frame counter. Prepare loads the
 * enemy's asset bundle asynchronously. The load callback creates the model and moves to step 10,
 * which waits for the sprite before entering View. The enemy can be switched only in View, which
 * unloads the current bundle, drops the model and restarts Prepare; the motion can be changed in
 * any state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania
{
    // このシーンは敵モデルビューワー用のシーンです.
    public class EnemyViewScene
    {
        //========================================================
        // クラス
        //========================================================

        // 上位ステート
        private enum State
        {
            /// <summary>
            /// Idle: no enemy is loaded, because the ID list was empty or the load ID was empty.
            /// </summary>
            Idle,
            /// <summary>
            /// Prepare: loading the bundle for loadEnemyID_ and waiting for the model's sprite.
            /// </summary>
            Prepare,
            /// <summary>
            /// View: the model is ready, and only here do the enemy ID buttons take effect.
            /// </summary>
            View,
        }

        //========================================================
        // 定数
        //========================================================

        // モーション種類数.
        private const int MOTION_TYPE_NUM = 23;

        //========================================================
        // メンバ変数
        //========================================================

        // 各メニュー関連.
        private EnemyViewMenu menu_;

        // 敵.
        private EnemyModel model_;
        /// <summary>
        /// Current motion. It is set to Wait when a model is created and stepped by AddMotionValue,
        /// which skips types with no model anim info. Before the first load it holds the enum's
        /// zero value.
        /// </summary>
        private BattleModel.AnimType animType_;

        // 敵IDリスト.
        private List<string> enemyIDs_;

        // メニューで指定中の敵ID.
        private string menuEnemyID_;

        // ロード中の敵ID.
        private string loadEnemyID_;

        // 現在ステート.
        private State state_;

        // ローカルステップ.
        private int step_;


        //---------------------------------------
        // 更新
        //---------------------------------------
        public void Update()
        {
            // Buttons are read before the state step, so a press that restarts Prepare starts its
            // load in the same frame. The decisions come from the previous frame's menu_.Update.
            ProcOperate();
            ProcState();

            // 各メニュー関連の更新
            menu_.SetDisp(true);
            menu_.SetOperate(true);
            menu_.Update();

            // Model layout and update run after the state step and the menu update. The frame
            // counter is built last, so it reads the model after its Update.
            SetupDisp();

            SetupMenuControlMessage();
        }

        //---------------------------------------
        // 初期化
        //---------------------------------------
        // プロセスを起動したタイミングで１度だけ呼ばれる関数.
        public void Init()
        {
            // 敵IDリストを作る.
            enemyIDs_ = new List<string>();
            // Only IDs from the monster data list that EnemyData.IsValidID accepts are kept.
            enemyIDs_.AddRange(from x in DataLoader.GetIDList<MonsterData>() where EnemyData.IsValidID(x) select x);
            // Ordinal, case-insensitive order, so "b01" and "A02" sort as "A02", "b01". This order
            // is what the previous/next buttons step through.
            enemyIDs_.Sort((enemyID1, enemyID2) => String.Compare(enemyID1, enemyID2, StringComparison.OrdinalIgnoreCase));

            menu_ = new EnemyViewMenu();
            menu_.Init();

            model_ = null;
            // With no valid IDs the scene stays Idle and never loads anything, and the menu shows
            // an empty ID.
            if (enemyIDs_.Count > 0)
            {
                menuEnemyID_ = enemyIDs_[0];
                loadEnemyID_ = enemyIDs_[0];
                ChangeState(State.Prepare);
            }
            else
            {
                menuEnemyID_ = string.Empty;
                loadEnemyID_ = string.Empty;
                ChangeState(State.Idle);
            }

            // Fills the ID and motion labels before any button press, since SetupMenuValueMessage
            // otherwise runs only after a button decision.
            SetupMenuValueMessage();

            SetupDisp();
        }

        //---------------------------------------
        // 終了
        //---------------------------------------
        // シーンから戻る時に1度だけ呼ばれる関数.
        public void Term()
        {
            // Releases the model and then the menu, nulling each so a repeated Term skips them.
            if (model_ != null)
            {
                model_.PreDestroy();
                model_ = null;
            }

            if (menu_ != null)
            {
                menu_.Term();
                menu_ = null;
            }

            enemyIDs_ = null;
        }

        // 操作.
        private void ProcOperate()
        {
            for (int btnID = 0; btnID < (int)EnemyViewMenu.BTN_ID.NUM; ++btnID)
            {
                // Each decided button is handled in BTN_ID order, and the labels are refreshed
                // after it.
                if (!menu_.IsButtonDecide((EnemyViewMenu.BTN_ID)btnID))
                {
                    continue;
                }

                // ボタン押下後は何らかの操作を行うまで全てのボタンを操作不能とする.
                // (次の直接制御の際の表示更新タイミングのために止める必要がない場合は外す).
                menu_.ResetAllButton();

                switch ((EnemyViewMenu.BTN_ID)btnID)
                {
                    case EnemyViewMenu.BTN_ID.ENEMYID_PREV: { AddEnemyIDValue(-1); } break;
                    case EnemyViewMenu.BTN_ID.ENEMYID_NEXT: { AddEnemyIDValue(+1); } break;
                    case EnemyViewMenu.BTN_ID.MOTION_PREV: { AddMotionValue(-1); } break;
                    case EnemyViewMenu.BTN_ID.MOTION_NEXT: { AddMotionValue(+1); } break;
                    // A step of zero leaves the motion unchanged and only restarts it on the
                    // model.
                    case EnemyViewMenu.BTN_ID.CONTROL_PLAY: { AddMotionValue(0); } break;
                }

                SetupMenuValueMessage();
            }
        }

        // 敵IDを増減する.
        private void AddEnemyIDValue(int diff)
        {
            // Switching is ignored while idle or loading, so it never starts while a Prepare load
            // is still running.
            if (state_ != State.View)
            {
                return;
            }

            // 読み込んでいたアセットバンドルをアンロードする.
            if (!string.IsNullOrEmpty(loadEnemyID_))
            {
                // The bundle of the enemy being left is unloaded before its model is dropped and
                // the next ID is chosen.
                DataLoader.UnloadAssetBundleFromMemory(loadEnemyID_, true);
            }

            // モデルを破棄する.
            if (model_ != null)
            {
                model_.PreDestroy();
                model_ = null;
            }

            int num = enemyIDs_.Count;
            // IndexOf gives -1 when menuEnemyID_ is not in the list, so the step then starts from
            // before the first entry.
            int enemyID = enemyIDs_.IndexOf(menuEnemyID_);

            // 指定された増値に変更する.
            enemyID += diff;

            // 指定された番号が範囲外の場合は、指定された総数で行ってるかもしれないので総数を加算してあげて正しい番号に補正する.
            if (enemyID < 0)
            {
                // Example with 5 IDs: index 0 with diff -1 gives -1, then 4; index 4 with diff +1
                // gives 5, then 0. Only one wrap is applied.
                enemyID += num;
            }
            else if (enemyID >= num)
            {
                enemyID -= num;
            }

            // 正しい番号になったら番号からIDを取得する.
            menuEnemyID_ = (enemyID >= 0 && enemyID < num) ? enemyIDs_[enemyID] : string.Empty;
            // The load ID follows the menu ID; an empty result makes Prepare fall back to Idle.
            loadEnemyID_ = menuEnemyID_;

            // 状態を変更する.
            ChangeState(State.Prepare);
        }

        // モーション値を増減する.
        private void AddMotionValue(int diff)
        {
            // Works on the int value so it can wrap within 0 to MOTION_TYPE_NUM - 1.
            int motionValue = (int)animType_;
            if (diff < 0)
            {
                // Each unit of diff moves to the next type that has model anim info. Example: from
                // 0 with diff -1, the value wraps to 22 and keeps decreasing until
                // IsModelAnimInfoExistByAnimType accepts a type.
                for (int i = 0; i < -diff; ++i)
                {
                    do
                    {
                        --motionValue;
                        if (motionValue < 0)
                        {
                            motionValue = MOTION_TYPE_NUM - 1;
                        }
                    } while (!EnemyDataHelper.IsModelAnimInfoExistByAnimType((BattleModel.AnimType)motionValue));
                }
            }
            else if(diff > 0)
            {
                for (int i = 0; i < diff; ++i)
                {
                    do
                    {
                        ++motionValue;
                        if (motionValue >= MOTION_TYPE_NUM)
                        {
                            motionValue = 0;
                        }
                    } while (!EnemyDataHelper.IsModelAnimInfoExistByAnimType((BattleModel.AnimType)motionValue));
                }
            }

            animType_ = (BattleModel.AnimType)motionValue;
            // Without a model only animType_ changes, and the next load resets it to Wait.
            if (model_ != null)
            {
                model_.StartAnim(animType_);
            }
        }

        // 情報表示切り替えボタン用情報を設定する.
        private void SetupMenuValueMessage()
        {
            // EnemyIDの文字列をセットする.
            menu_.SetValueMessage(EnemyViewMenu.PROP_ID.ENEMYID, !string.IsNullOrEmpty(menuEnemyID_) ? menuEnemyID_ : string.Empty);

            // アニメーション番号から変換したアニメーション名の文字列をセットする.
            EnemyDataHelper.ModelAnimInfo info = EnemyDataHelper.SearchModelAnimInfoByAnimType(animType_);
            // The label comes from the anim info looked up for animType_, even before any model
            // exists.
            menu_.SetValueMessage(EnemyViewMenu.PROP_ID.MOTION, info.animName);
        }

        // 直接制御用のメッセージを更新する.
        private void SetupMenuControlMessage()
        {
            // Shows "0/0" until a model with a sprite exists. After that it shows the current and
            // total animation frames truncated to int, e.g. "12/40".
            int frame = 0;
            int maxFrame = 0;
            if (model_ != null && model_.GetSprite() != null)
            {
                frame = (int)model_.GetSprite().GetAnimCurrentFrame();
                maxFrame = (int)model_.GetSprite().GetAnimFrame();
            }
            menu_.SetValueMessage(EnemyViewMenu.PROP_ID.CONTROL, frame + "/" + maxFrame);
        }

        //---------------------------------------
        // 描画情報更新
        //---------------------------------------
        private void SetupDisp()
        {
            // エネミー.
            if (model_ != null)
            {
                // Fixed foot position and scale 1; the model is re-placed and updated every frame
                // it exists.
                const float enemyFootX = 0.0f;
                const float enemyFootY = -120.0f;

                Vector3 pos;
                pos.x = enemyFootX;
                pos.y = enemyFootY;
                pos.z = 0.0f;
                model_.SetPos(pos);
                model_.SetScale(new Vector3(1.0f, 1.0f, 1.0f));

                model_.Update();
            }
        }


        // ステート変更.
        private void ChangeState(State state)
        {
            // Resetting step_ makes every entered state start at step 0.
            state_ = state;
            step_ = 0;
        }

        //---------------------------------------
        // ローカルステップ変更
        //---------------------------------------
        // step : 変更するステップの番号.
        private void ChangeStep(int step)
        {
            step_ = step;
        }

        // ステート内容.
        private void ProcState()
        {
            switch (state_)
            {
            // Only Prepare has per-frame work; Idle and View wait for button input.
            case State.Prepare: { ProcPrepare(); } break;
            default: { } break;
            }
        }

        //---------------------------------------
        // 上位ステート「Prepare」の1フレームの処理
        //---------------------------------------
        private void ProcPrepare()
        {
            switch (step_)
            {
            // Step 0 starts the load, step 1 waits for the callback, and step 10 waits for the
            // sprite.
            case 0:
                {
                    // 敵IDがあるならリソースのロードを開始する.
                    if (!string.IsNullOrEmpty(loadEnemyID_))
                    {
                        // 状態変更.
                        ChangeStep(1);

                        // Step 1 is set before the load starts. A callback that runs before this
                        // call returns therefore leaves step 10 in place rather than having it
                        // overwritten.
                        DataLoader.LoadAssetBundleIntoMemory(loadEnemyID_, () =>
                        {
                            // The callback creates the model for loadEnemyID_, starts the Wait
                            // motion and moves to step 10; until then step 1 does nothing.
                            model_ = new EnemyModel(new EnemyData(loadEnemyID_), null, 0);
                            animType_ = BattleModel.AnimType.Wait;
                            model_.StartAnim(animType_);
                            model_.AddAtari(null);

                            // 状態変更.
                            ChangeStep(10);
                        });
                    }
                    else
                    {
                        // An empty load ID ends Prepare in Idle without loading.
                        ChangeState(State.Idle);
                    }
                }
                break;

            case 1: { } break;

            // model_ is assigned by the callback before step 10 is set, so it is not null here.
            // View is entered once its sprite reports loaded.
            case 10:
                {
                    // モデルのロード待ち.
                    if (model_.GetSprite().IsLoaded())
                    {
                        ChangeState(State.View);
                    }
                }
                break;
            }
        }
    }
}
