/*
 * Runs the world map's one-shot story scenes. Each frame until a scene starts, Update caches the
 * avatar, attendant and scroll background, installs a town-selection gate on the world map scene,
 * and once all are present lets LaunchScenario pick at most one scene from the event flags. The
 * chosen coroutine runs on EventManager.scenario. InitScenario marks the scene running and opens a
 * message window on the attendant. The scene then alternates messages, waiting on mw_.isEnd, with
 * camera pans, waiting on isMovingScrollPos, and finally sets and uploads its own flag and calls
 * TermScenario, which restores map control and lets Update pick the next scene. Deactivating the
 * parent stops the running scene and removes the gate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {
    public class EventWorldMap : FullInspector.BaseBehavior {
        /*--------------------------------------------------------------*/
        /* メンバ変数
        /*--------------------------------------------------------------*/
        public string scenarioState_ = string.Empty;
        private AvatarController myAvatar_;
        private AvatarController myAttendant_;
        private ScrollBg scrollBg_;
        private PlayerData myPlayerData_;
        private WorldMapScene worldMapScene_;
        /// <summary>
        /// True from InitScenario until TermScenario; while it is set Update does nothing, so only
        /// one scene runs at a time.
        /// </summary>
        private bool scenarioStart_ = false;
        /// <summary>
        /// Cleared in OnDisable, so InitSituation runs again after the parent is reactivated.
        /// </summary>
        private bool isInitialized_ = false;

        /// <summary>
        /// Same value as EventUty.mwOffsetAttendant; used when InitScenario creates the message
        /// window on the attendant.
        /// </summary>
        private static Vector3 mwOffsetAttendant_ = new Vector3(0.0f, 50.0f, 0.0f);
        /// <summary>
        /// The running scene's message window, created in InitScenario and destroyed in
        /// TermScenario.
        /// </summary>
        private MessageWindow mw_ = null;
        /*--------------------------------------------------------------*/
        //! 接触開始
        /*--------------------------------------------------------------*/
        void OnTriggerEnter2D(Collider2D c){
        }
        /*--------------------------------------------------------------*/
        //! 接触終了
        /*--------------------------------------------------------------*/
        void OnTriggerExit2D(Collider2D c){
        }

        /*--------------------------------------------------------------*/
        //! 非表示
        /*--------------------------------------------------------------*/
        void OnDisable(){
            //親の非アクティブを感知し、サブウィンドウからの復帰時に再処理できるように初期化しておく
            if(!transform.parent.gameObject.activeSelf) {
                isInitialized_ = false;

                // StopAllCoroutines stops every coroutine on EventManager.scenario, not only this
                // scene's, and TermScenario then restores map control and removes the window.
                if(scenarioStart_){
                    //シナリオ進行を強制終了
                    EventManager.scenario.StopAllCoroutines();
                    TermScenario();
                    scenarioStart_ = false;
                }
                // Removes the town gate; SetCallback installs it again on the next Setup, because
                // it only assigns when the field is null.
                ResetCallback();
            }
        }

        void Start(){
        }

        /*--------------------------------------------------------------*/
        //! @brief 更新
        /*--------------------------------------------------------------*/
        void Update (){
            // While a scene is running nothing happens here; once TermScenario clears the flag,
            // setup and launch resume.
            if(scenarioStart_) {
                return;
            }
            InitSituation();

            // When LaunchScenario finds nothing to start, Setup and LaunchScenario run again on
            // the next frame, so a scene starts on the first frame its flags allow.
            if(Setup()){
                LaunchScenario();
            }
        }

        /*--------------------------------------------------------------*/
        //! 設定
        /*--------------------------------------------------------------*/
        private bool Setup(){
            // Unity objects test false when missing or destroyed, so each lookup repeats every
            // frame until its object exists, and a destroyed object is looked up again.
            if(!myAvatar_) {
                GameObject go = GameObject.FindGameObjectWithTag("MyAvatar");
                if (go){
                    myAvatar_ = go.GetComponent<AvatarController>();
                }
            }
            if(!myAttendant_) {
                GameObject go = GameObject.FindGameObjectWithTag("MyAttendant");
                if (go){
                    myAttendant_ = go.GetComponent<AvatarController>();
                }
            }
            if (!scrollBg_) {
                GameObject go = GameObject.Find("ScrollBg_");
                if (go){
                    scrollBg_ = go.GetComponent<ScrollBg>();
                }
            }
            // The player data and the world map scene are fetched again every frame rather than
            // cached.
            myPlayerData_ = PlayerMng.GetInstance().MyPlayer;

            worldMapScene_ = EventManager.GetWorldMapScene();
            // Runs even when this method then returns false, so the gate is in place before any
            // scene can start.
            SetCallback();

            // All three scene objects and the player data must be present; a missing attendant
            // alone keeps every scene from starting.
            if (scrollBg_ && myAvatar_ && myPlayerData_ != null && myAttendant_ && !scenarioStart_) {
                return true;
            }

            return false;
        }

        /*--------------------------------------------------------------*/
        //! 状況設定
        /*--------------------------------------------------------------*/
        private void InitSituation(){
            // Runs once per activation, because OnDisable clears the flag.
            if(isInitialized_) {
                return;
            }
            isInitialized_ = true;
        }

        /*--------------------------------------------------------------*/
        //! 町決定時のコールバック解除
        /*--------------------------------------------------------------*/
        private void ResetCallback(){
            if(worldMapScene_ != null){
                worldMapScene_.decidingTown = null;
            }
        }

        /*--------------------------------------------------------------*/
        //! 町決定時のコールバック設定
        /*--------------------------------------------------------------*/
        private void SetCallback(){
            if(worldMapScene_ == null) {
                return;
            }
            if(worldMapScene_.decidingTown == null) {
                // The gate returns false to refuse a town and true to allow it. A refusal shows a
                // tip from the attendant's BuBuWorldMapTips when one is present; without it the
                // town is still refused, silently. For example, choosing town_Canah before
                // ClearSeabirdsRoost is set shows MES_CanahTooEary and returns false.
                worldMapScene_.decidingTown = (_townID) => {
                    BuBuTips tips = myAttendant_.GetComponent<BuBuWorldMapTips>();
                    // town_Nappar, and any town not listed below, is always allowed.
                    if (_townID == "town_Nappar") {
                    } else if (_townID == "town_Canah") {
                        if (!EventFlag.Get("ClearSeabirdsRoost")) {
                            if (tips) {
                                tips.Message("MES_CanahTooEary");
                            }
                            return false;
                        }
                    } else if (_townID == "town_Darban") {
                        if (!EventFlag.Get("OpenPyramid")) {
                            if (tips) {
                                tips.Message("MES_DarbanTooEary");
                            }
                            return false;
                        }
                    } else if (_townID == "town_Appeldam") {
                        // Either the half-cleared or the cleared temple flag is enough.
                        if (!EventFlag.Get("HalfClearUndergroundTemple") && !EventFlag.Get("ClearUndergroundTemple")) {
                            if (tips) {
                                tips.Message("MES_AppeldamTooEary");
                            }
                            return false;
                        }
                    } else if (_townID == "town_Hojhogg") {
                        // Hojhogg needs three things, checked in order. It must be in the town
                        // list, and is otherwise refused with no message. Then Informer_AnsTime
                        // must be set, then ClearAbandonedMine, each refusal showing its own
                        // message.
                        if (!TownDataHelper.TownList.Contains("town_Hojhogg")) {
                            return false;
                        }
                        if (!EventFlag.Get("Informer_AnsTime")) {
                            if (tips) {
                                tips.Message("MES_HojhoggTooEary_01");
                            }
                            return false;
                        }
                        if (!EventFlag.Get("ClearAbandonedMine")) {
                            if (tips) {
                                tips.Message("MES_HojhoggTooEary_02");
                            }
                            return false;
                        }
                    }
                    return true;
                };
            }
        }
        /*--------------------------------------------------------------*/
        //! シナリオ始動
        /*--------------------------------------------------------------*/
        private void LaunchScenario(){
            // Only the first scene whose own flag is still unset is considered; if its
            // precondition fails, nothing starts and later scenes are not checked. With
            // FirstWorldMap set and ToCanah unset, ToDarban cannot start until ClearSeabirdsRoost
            // lets ToCanah run first.
            if (!EventFlag.Get(EventFlagDefine.GOD05.FirstWorldMap.ToString())) {
                scenarioState_ = "FirstWorldMap start";
                EventManager.scenario.StartCoroutine(Scenario_FirstWorldMap());
            } else if(!EventFlag.Get(EventFlagDefine.GOD05.ToCanah.ToString())) {
                if (EventFlag.Get(EventFlagDefine.GOD03.ClearSeabirdsRoost.ToString())) {
                    scenarioState_ = "ToCanah start";
                    EventManager.scenario.StartCoroutine(Scenario_ToCanah());
                }
            } else if (!EventFlag.Get(EventFlagDefine.GOD05.GoingToCanah.ToString()) && !EventFlag.Get(EventFlagDefine.GOD05.WelcomeCanah.ToString())) {
                // Reached only while GoingToCanah and WelcomeCanah are both unset. Once
                // WelcomeCanah is set, both Canah travel scenes are skipped and the chain moves on
                // to ToDarban.
                if (worldMapScene_.IsInDungeon()) {
                    scenarioState_ = "GoingToCanah start";
                    EventManager.scenario.StartCoroutine(Scenario_GoingToCanah());
                }
            } else if (!EventFlag.Get(EventFlagDefine.GOD05.GoingToCanah2.ToString()) && !EventFlag.Get(EventFlagDefine.GOD05.WelcomeCanah.ToString())) {
                // Follows GoingToCanah and likewise requires the player to be in a dungeon.
                if (worldMapScene_.IsInDungeon()) {
                    scenarioState_ = "GoingToCanah2 start";
                    EventManager.scenario.StartCoroutine(Scenario_GoingToCanah2());
                }
            } else if (!EventFlag.Get(EventFlagDefine.GOD05.ToDarban.ToString())) {
                if (EventFlag.Get(EventFlagDefine.GOD04.OpenPyramid.ToString())) {
                    scenarioState_ = "ToDarban start";
                    EventManager.scenario.StartCoroutine(Scenario_ToDarban());
                }
            } else if (!EventFlag.Get(EventFlagDefine.GOD05.ToAppeldam.ToString())) {
                if (EventFlag.Get(EventFlagDefine.GOD04.HalfClearUndergroundTemple.ToString()) || EventFlag.Get(EventFlagDefine.GOD04.ClearUndergroundTemple.ToString())) {
                    scenarioState_ = "ToAppeldam start";
                    EventManager.scenario.StartCoroutine(Scenario_ToAppeldam());
                }
            } else if (!EventFlag.Get(EventFlagDefine.GOD05.ToHojhogg.ToString())) {
                if (EventFlag.Get(EventFlagDefine.GOD04.ClearAbandonedMine.ToString()) && EventFlag.Get(EventFlagDefine.GOD04.ClearAbandonedMine_Informer.ToString())) {
                    // Besides both mine flags, Hojhogg must already be in the town list.
                    if (TownDataHelper.TownList.Contains("town_Hojhogg")) {
                        scenarioState_ = "ToHojhogg start";
                        EventManager.scenario.StartCoroutine(Scenario_ToHojhogg());
                    }
                }
            }
        }

        /*--------------------------------------------------------------*/
        //! @brief シナリオ開始時設定
        /*--------------------------------------------------------------*/
        private void InitScenario(){
            EventManager.ScenarioRunning(true);
            scenarioStart_ = true;

            // A window left over from an earlier scene is destroyed before the new one is made, so
            // only one exists at a time.
            if (mw_ != null) {
                MessageWindow.Destroy(mw_);
                mw_ = null;
            }
            // The window follows the attendant until a scene moves it with SetReference.
            mw_ = MessageWindow.Create(myAttendant_, mwOffsetAttendant_);
        }

        /*--------------------------------------------------------------*/
        //! @brief シナリオ終了時設定
        /*--------------------------------------------------------------*/
        private void TermScenario(){
            MessageWindow.Destroy(mw_);
            mw_ = null;

            // Map control is restored here for every scene, including those that never turned it
            // off.
            EventManager.SetWorldMapOperate(true);

            scrollBg_.MoveScrollPos(false);
            // Clearing this lets Update call LaunchScenario again on later frames, which picks up
            // the next scene once its flag conditions hold.
            scenarioStart_ = false;
            EventManager.ScenarioRunning(false);

            Debug.Log("Scenario is finished.");
        }

        /*--------------------------------------------------------------*/
        //! シナリオ:ワールドマップを初めて開く
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_FirstWorldMap(){
            // InitScenario must come first, because every later step uses mw_.
            InitScenario();
            EventManager.SetWorldMapOperate(false);
            mw_.Message("MES_FirstWorldMap_01", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.Message("MES_FirstWorldMap_02", null, -1, -1, true, true, true);

            // The current zoom is saved so it can be restored when the camera returns to the
            // avatar.
            float tmpPinch = scrollBg_.GetPinchRatio();
            // Message 02 stays open while the camera pans to (-82, -275) and zooms to 2 over 4
            // seconds; the scene waits for the pan to finish and then for the message.
            scrollBg_.MoveScrollPos(new Vector2(-82.0f, -275.0f), 4.0f);
            scrollBg_.MovePinchRatio(2.0f, 4.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }

            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.Message("MES_FirstWorldMap_what", null, -1, -1, true, true, true);

            scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 2.0f);
            scrollBg_.MovePinchRatio(tmpPinch, 2.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }

            while (!mw_.isEnd) {
                yield return null;
            }
            // The choice is shown from the avatar, and the window then returns to the attendant.
            mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
            mw_.Selector(String.Empty, null, "MES_FirstWorldMap_choice", true, true);

            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
            // isDarban is shared between this coroutine and the touch callback below; touching
            // town_Darban sets it, which ends the wait in each choice branch.
            bool isDarban = false;
            // The callback returns false for every town. Hojhogg and every other town except
            // Darban only show a message, and for those other towns the message names the town
            // using the text MES_ plus the town ID plus _S.
            worldMapScene_.onTouchTown = (_townID) => {
                if(_townID == "town_Darban") {
                    isDarban = true;
                } else if(_townID == "town_Hojhogg") {
                    mw_.Message("MES_HojhoggTooEary_01", null, -1, -1, true, true, true);
                } else {
                    mw_.Message("MES_FirstWorldMap_notDarban", new List<string> { TextMng.GetTextObj("MES_" + _townID + "_S").GetDispText(0) }, -1, -1, true, true, true);
                }
                return false;
            };

            // Each of the three choices follows the same steps: a reply, free map control until
            // Darban is touched, map control off, the Darban messages while the camera returns to
            // the avatar at the saved zoom over 4 seconds, and YourWish set to equipment, gold or
            // fame. Any other result skips the branches and goes straight to the closing message.
            switch (mw_.dlgResult) {
            case DialogWindow.DlgResult.Choice_0:
                mw_.Message("MES_FirstWorldMap_choiceEquip", null, -1, -1, true, true, true);
                while (!mw_.isEnd) {
                    yield return null;
                }
                EventManager.SetWorldMapOperate(true);
                while (!isDarban) {
                    yield return null;
                }
                EventManager.SetWorldMapOperate(false);
                mw_.Message("MES_FirstWorldMap_darban", null, -1, -1, true, true, true);
                while (!mw_.isEnd) {
                    yield return null;
                }
                mw_.Message("MES_FirstWorldMap_choiceEquipDarban", null, -1, -1, true, true, true);
                scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 4.0f);
                scrollBg_.MovePinchRatio(tmpPinch, 4.0f);
                while (!mw_.isEnd) {
                    yield return null;
                }
                EventFlag.Set("YourWish", "equipment");
                break;

            case DialogWindow.DlgResult.Choice_1:
                mw_.Message("MES_FirstWorldMap_choiceGold", null, -1, -1, true, true, true);
                while (!mw_.isEnd) {
                    yield return null;
                }
                EventManager.SetWorldMapOperate(true);
                while (!isDarban) {
                    yield return null;
                }
                EventManager.SetWorldMapOperate(false);
                mw_.Message("MES_FirstWorldMap_darban", null, -1, -1, true, true, true);
                while (!mw_.isEnd) {
                    yield return null;
                }
                mw_.Message("MES_FirstWorldMap_choiceGoldDarban", null, -1, -1, true, true, true);
                scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 4.0f);
                scrollBg_.MovePinchRatio(tmpPinch, 4.0f);
                while (!mw_.isEnd) {
                    yield return null;
                }
                EventFlag.Set("YourWish", "gold");
                break;

            case DialogWindow.DlgResult.Choice_2:
                mw_.Message("MES_FirstWorldMap_choiceTime", null, -1, -1, true, true, true);
                while (!mw_.isEnd) {
                    yield return null;
                }
                EventManager.SetWorldMapOperate(true);
                while (!isDarban) {
                    yield return null;
                }
                EventManager.SetWorldMapOperate(false);
                mw_.Message("MES_FirstWorldMap_darban", null, -1, -1, true, true, true);
                while (!mw_.isEnd) {
                    yield return null;
                }
                mw_.Message("MES_FirstWorldMap_choiceTimeDarban", null, -1, -1, true, true, true);
                scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 4.0f);
                scrollBg_.MovePinchRatio(tmpPinch, 4.0f);
                while (!mw_.isEnd) {
                    yield return null;
                }
                EventFlag.Set("YourWish", "fame");
                break;
            }

            mw_.Message("MES_FirstWorldMap_nextStep", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }

            // Waits out the return pan started in the chosen branch before finishing.
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }

            // Removed here, so the callback holding isDarban and mw_ is not left on the scene
            // after this coroutine ends.
            worldMapScene_.onTouchTown = null;

            // Setting FirstWorldMap lets LaunchScenario move on to the next scene; every scene
            // here calls Upload right after setting its flag.
            EventFlag.Set(EventFlagDefine.GOD05.FirstWorldMap.ToString(), true);
            EventFlag.Upload();

            //EEAF利用
            eeafPlugin.CPA(GameConst.EEAFId, "3", GameSave.PlayerID ?? string.Empty, string.Empty);

            TermScenario();
        }

        /*--------------------------------------------------------------*/
        //! シナリオ:カナーへ行ける
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_ToCanah(){
            InitScenario();
            EventManager.SetWorldMapOperate(false);
            mw_.Message("MES_ToCanah_01", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }
            EventFlag.Set(EventFlagDefine.GOD05.ToCanah.ToString(), true);
            EventFlag.Upload();

            TermScenario();
        }
        /*--------------------------------------------------------------*/
        //! シナリオ:カナーへ行く
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_GoingToCanah(){
            InitScenario();
            EventManager.SetWorldMapOperate(false);
            mw_.Message("MES_GoingToCanah", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }

            // After the message closes, a 1-second pause runs before the flag is set.
            yield return new WaitForSeconds(1.0f);

            EventFlag.Set(EventFlagDefine.GOD05.GoingToCanah.ToString(), true);
            EventFlag.Upload();

            TermScenario();
        }

        /*--------------------------------------------------------------*/
        //! シナリオ:カナーへ行く2
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_GoingToCanah2(){
            InitScenario();
            // This scene does not turn off map control: it waits 10 seconds and then shows its
            // message while the map stays usable.
            yield return new WaitForSeconds(10.0f);

            mw_.Message("MES_GoingToCanah2", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }
            EventFlag.Set(EventFlagDefine.GOD05.GoingToCanah2.ToString(), true);
            EventFlag.Upload();

            TermScenario();
        }

        /*--------------------------------------------------------------*/
        //! シナリオ:ダーバンへ行ける
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_ToDarban(){
            InitScenario();
            EventManager.SetWorldMapOperate(false);
            mw_.Message("MES_ToDarban_01", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }
            EventFlag.Set(EventFlagDefine.GOD05.ToDarban.ToString(), true);
            EventFlag.Upload();

            TermScenario();
        }

        /*--------------------------------------------------------------*/
        //! シナリオ:アペルダムへ行ける
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_ToAppeldam(){
            InitScenario();
            EventManager.SetWorldMapOperate(false);
            mw_.Message("MES_ToAppeldam_01", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.Message("MES_ToAppeldam_02", null, -1, -1, true, true, true);

            float tmpPinch = scrollBg_.GetPinchRatio();
            // Two pans follow: to (233, 106) at zoom 2 over 4 seconds during message 02, then to
            // (505, 113) at zoom 1.5 over 2 seconds during message 03, each waiting for both the
            // pan and the message.
            scrollBg_.MoveScrollPos(new Vector2(233.0f, 106.0f), 4.0f);
            scrollBg_.MovePinchRatio(2.0f, 4.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }
            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.Message("MES_ToAppeldam_03", null, -1, -1, true, true, true);

            scrollBg_.MoveScrollPos(new Vector2(505.0f, 113.0f), 2.0f);
            scrollBg_.MovePinchRatio(1.5f, 2.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }
            while (!mw_.isEnd) {
                yield return null;
            }

            // Returns to the avatar at the zoom saved before the pans.
            scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 2.0f);
            scrollBg_.MovePinchRatio(tmpPinch, 2.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }

            EventFlag.Set(EventFlagDefine.GOD05.ToAppeldam.ToString(), true);
            EventFlag.Upload();

            TermScenario();
        }

        /*--------------------------------------------------------------*/
        //! シナリオ:ホツホッグへ行ける
        /*--------------------------------------------------------------*/
        private IEnumerator Scenario_ToHojhogg(){
            InitScenario();
            EventManager.SetWorldMapOperate(false);
            mw_.Message("MES_ToHojhogg_01", null, -1, -1, true, true, true);
            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.Message("MES_ToHojhogg_02", null, -1, -1, true, true, true);

            // Follows the same pattern as the Appeldam scene but without zoom changes: a pan to
            // (372, 217) over 4 seconds, then to (740, 610) over 2 seconds, then back to the
            // avatar.
            scrollBg_.MoveScrollPos(new Vector2(372.0f, 217.0f), 4.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }
            while (!mw_.isEnd) {
                yield return null;
            }
            mw_.Message("MES_ToHojhogg_03", null, -1, -1, true, true, true);

            scrollBg_.MoveScrollPos(new Vector2(740.0f, 610.0f), 2.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }
            while (!mw_.isEnd) {
                yield return null;
            }

            scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 2.0f);
            while (scrollBg_.isMovingScrollPos) {
                yield return null;
            }

            EventFlag.Set(EventFlagDefine.GOD05.ToHojhogg.ToString(), true);
            EventFlag.Upload();

            TermScenario();
        }
    }
}
