/*
 * Plays an animated prologue of four cuts with fading captions and then, when the player ID is not
 * yet valid, waits for a download and loads game data before control moves on. PrologueSeqObj
 * creates a PrologueScene in OnInit, calls Start, and calls Update every frame. Update drives a
 * state machine through ProcState, advancing through Start, Load, LoadData, Enter, Main, Leave,
 * Download, Unload and End, back to None. Main starts one coroutine on EventManager.scenario that
 * builds each cut's sprite layers, launches that cut's caption coroutine and, when the last cut
 * ends, switches the state to Leave. Once the state returns to None, IsBusy turns false and
 * PrologueSeqObj jumps to TOWN or AVATAR_EDIT.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;
using Sprite = solritor.Sprite;
using Font = solritor.Font;

namespace Pelrania
{
    public class PrologueScene
    {
        /// <summary>
        /// States in the order the scene passes through them; ProcState advances at most one state
        /// per frame, so LoadData and Enter each cost one frame.
        /// </summary>
        private enum State
        {
            None = 0,
            Start,
            Load,
            LoadData,
            Enter,
            Main,
            Leave,
            Download,
            Unload,
            End,
            Num,
        }

        /// <summary>
        /// Set by Setup so the prologue coroutine starts only once, and read by Term to decide
        /// whether to stop running coroutines; the coroutine clears it when it finishes.
        /// </summary>
        private bool isStarted_Prologue_coroutine_;
        private UIMessageCtrl msgCtrl_;
        /// <summary>
        /// Scale for every cut's root sprite, computed in Setup from the camera screen width;
        /// CreateAnim also uses its y value to offset sprite positions.
        /// </summary>
        private UnityEngine.Vector3 spriteScale_;
        /// <summary>
        /// Layers of the cut currently on screen; they are replaced cut by cut, and Term destroys
        /// whatever is still held.
        /// </summary>
        private Sprite sp_main_;
        private Sprite sp_wall_;
        private Sprite sp_cloud_;
        private Sprite sp_eff_;
        private Sprite sp_feather_;

        // 状態
        private State state_;
        /// <summary>
        /// Sub-step inside the current state, used only by ProcLeave (0, 1) and ProcDownload (0,
        /// 10, 20–23, 30); every ChangeState resets it to 0.
        /// </summary>
        private int step_;
        private int stepCount_;

        // ダイヤログ
        private DialogWindow dialog_;

        public PrologueScene()
        {
        }

        /// <summary>
        /// Runs the current state's handler first, then refreshes the display, once per frame from
        /// PrologueSeqObj.Update.
        /// </summary>
        public void Update()
        {
            ProcState();

            SetupDisp();
        }

        /// <summary>
        /// Leaves the state at None, so IsBusy stays false until Start is called; the music starts
        /// here rather than in the state machine.
        /// </summary>
        public void Init()
        {
            ChangeState(State.None);
            SetUIEnable(false);
            SetDisp(false);
            SetOperate(false);

            // BGM再生
            PlayBGM(true);
        }

        /// <summary>
        /// Teardown for when the sequence ends or is aborted part-way; it works whether or not the
        /// prologue coroutine ever started.
        /// </summary>
        public void Term()
        {
            PlayBGM(false);

            if (isStarted_Prologue_coroutine_)
            {
                // Stops every coroutine on EventManager.scenario, including the caption and slide
                // coroutines, so none of them touches the message control or sprites after they
                // are released below.
                EventManager.scenario.StopAllCoroutines();
            }
            if (msgCtrl_ != null)
            {
                msgCtrl_.SetPitch(UnityEngine.Vector2.zero);
                UIMng.GetInstance().DeleteControl(msgCtrl_);
                msgCtrl_ = null;
            }
            if (sp_feather_ != null)
            {
                // Layers are destroyed in reverse order of creation, so the child layers go before
                // sp_main_, the sprite they are parented to.
                sp_feather_.PreDestroy(false);
                sp_feather_ = null;
            }
            if (sp_eff_ != null)
            {
                sp_eff_.PreDestroy(false);
                sp_eff_ = null;
            }
            if (sp_cloud_ != null)
            {
                sp_cloud_.PreDestroy(false);
                sp_cloud_ = null;
            }
            if (sp_wall_ != null)
            {
                sp_wall_.PreDestroy(false);
                sp_wall_ = null;
            }
            if (sp_main_ != null)
            {
                sp_main_.PreDestroy(false);
                sp_main_ = null;
            }

            // Runs ProcUnload and ProcEnd directly instead of waiting for frames, so sleep is
            // re-enabled and the state is None even if the scene is torn down mid-prologue.
            End();
        }

        public void SetUIEnable(bool isUIEnable)
        {
        }

        public void SetDisp(bool isDisp)
        {
            SetDisp(isDisp, false);
        }

        public void SetDisp(bool isDisp, bool isImmediately)
        {
        }

        public void SetOperate(bool isOperate)
        {
        }

        private void SetupDisp()
        {
        }

        /// <summary>
        /// True from Start until ProcEnd returns the state to None. PrologueSeqObj uses this as its
        /// signal to leave the sequence.
        /// </summary>
        public bool IsBusy()
        {
            return state_ != State.None;
        }

        public void Start()
        {
            ChangeState(State.Start);
        }

        public void End()
        {
            ProcUnload();
            ProcEnd();
            ChangeState(State.None);
        }

        public void PlayBGM(bool isPlay)
        {
            // The saved BGM_OFF option blocks starting the track; stopping is still allowed.
            isPlay = isPlay && !GameSave.GetOption("BGM_OFF");

            // BGM再生
            if (isPlay)
            {
                // Played once (no loop) at half volume.
                SoundManager.Play("SD_BGM07b").Loop(false).Volume(0.5f);
            }
            else
            {
                SoundManager.Stop("SD_BGM07b", 1.0f);
            }
        }

        /// <summary>
        /// Every state change restarts the sub-step at 0, so a state's handler always begins at its
        /// first case.
        /// </summary>
        private void ChangeState(State state)
        {
            state_ = state;
            step_ = 0;
            stepCount_ = 0;
        }

        private void ChangeStep(int step)
        {
            step_ = step;
            stepCount_ = 0;
        }

        /// <summary>
        /// Dispatches to the handler for state_; None has no case, so an idle scene does nothing
        /// besides counting frames.
        /// </summary>
        private void ProcState()
        {
            switch (state_)
            {
                case State.Start:    ProcStart(); break;
                case State.Load:     ProcLoad(); break;
                case State.LoadData: ProcLoadData(); break;
                case State.Enter:    ProcEnter(); break;
                case State.Main:     ProcMain(); break;
                case State.Leave:    ProcLeave(); break;
                case State.Download: ProcDownload(); break;
                case State.Unload:   ProcUnload(); break;
                case State.End:      ProcEnd(); break;
            }

            stepCount_++;
        }

        private void ProcStart()
        {
            // Sets the fade ratio to -1 before anything is shown; each cut later fades toward 0
            // and back to -1 from here.
            Sleep.Disable(0.0f);
            FadeMng.GetInstance().SetFadeRatio(-1.0f);
            ChangeState(State.Load);
        }

        private void ProcLoad()
        {
            GameMain.UnloadUnusedAssets(true);
            ChangeState(State.LoadData);
        }

        private void ProcLoadData()
        {
            ChangeState(State.Enter);
        }

        private void ProcEnter()
        {
            ChangeState(State.Main);
        }

        /// <summary>
        /// Main stays the active state for the whole prologue: Setup succeeds only on the first
        /// frame, and the coroutine, not this method, moves the state on to Leave.
        /// </summary>
        private void ProcMain()
        {
            if (Setup())
            {
                EventManager.scenario.StartCoroutine(Prologue_coroutine());
            }

            // This runs every frame: a caption that a cut coroutine has just started is fitted to
            // the display width once; a caption already fitted (wrapped in a size tag) is left.
            msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName("MsgPrologue");
            if (msgCtrl_ != null)
            {
                string origString = msgCtrl_.GetMessage().GetMessageString();
                if (!string.IsNullOrEmpty(origString) && !origString.StartsWith("<size="))
                {
                    Font font = msgCtrl_.GetMessage().GetFont();
                    UnityEngine.Vector2 text_size = font.GetStringDrawSize(origString);
                    float text_width = text_size.x;
                    float disp_width = GameConst.GetResolution().x / GameConst.GetResolutionRatio();
                    string reducedString = TimelineDataHelper.GetSizeReducedString(origString, text_width, disp_width);
                    msgCtrl_.StartMessage(reducedString);
                }
            }
        }

        /// <summary>
        /// Returns true only on its first call, after building the caption control; later calls
        /// return false so ProcMain does not start a second prologue coroutine.
        /// </summary>
        private bool Setup()
        {
            // すでに会話処理が開始されていたら重複処理しない
            if (isStarted_Prologue_coroutine_)
            {
                return false;
            }
            isStarted_Prologue_coroutine_ = true;

            // Sprite scale follows the camera screen width relative to 664; for example a width of
            // 1328 gives rate 2 and a scale of (2, 2, 1).
            float rate = GameConst.mainCameraScreen.x / 664.0f;
            spriteScale_ = new UnityEngine.Vector3(rate, rate, 1);

            var iInfo = new UIMessageBuildInfo("MsgPrologue", UnityEngine.Vector3.zero, UnityEngine.Vector2.one, null);
            UIMng.GetInstance().AddMessage(iInfo);
            // The control is looked up by name after AddMessage, so every setting below is skipped
            // if the lookup finds nothing.
            msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName("MsgPrologue");
            if (msgCtrl_ != null)
            {
                msgCtrl_.SetColor(UnityEngine.Color.white);
                msgCtrl_.SetPitch(new UnityEngine.Vector2(0, 40));
                msgCtrl_.SetEdge(true);
                msgCtrl_.SetEdgeColor(UnityEngine.Color.black);
                msgCtrl_.SetPos(new UnityEngine.Vector3(0, 0, -10));
                float ratio = GameConst.GetResolutionRatio();
                float dpiRatio = GameConst.GetDpiRatio();
                // Caption scale is the DPI ratio divided by the resolution ratio, multiplied by
                // the screen-inch scale factor.
                msgCtrl_.SetScale(UnityEngine.Vector3.one * (dpiRatio / ratio * GameConst.scaleByScreenInch));
                msgCtrl_.SetEnable(true);
                msgCtrl_.SetDisp(true);
            }
            return true;
        }

        /// <summary>
        /// Builds one animation layer. It either loads "prologue/&lt;path&gt;.uss" or clones an
        /// already-loaded sprite, selects the named animation, and attaches the layer to the
        /// matching object inside parentSprite.
        /// </summary>
        private Sprite CreateAnim(Sprite parentSprite, string path, string anim = "", UnityEngine.Vector3 scale = default(UnityEngine.Vector3), bool loop = true, Sprite sharedSprite = null)
        {
            Sprite sp;
            if (sharedSprite == null)
            {
                sp = new Sprite();
                sp.LoadShare("prologue/" + path + ".uss", null, string.Empty);
            }
            else
            {
                // Layers of the same cut share one loaded file: the cloud, eff and feather layers
                // are cloned from the wall sprite instead of loading "pro_N.uss" again.
                sp = sharedSprite.Clone();
            }

            if (anim != string.Empty)
            {
                sp.SetAnimNo(anim);
            }

            sp.SetAnimLoop(loop);
            sp.SetPosZIntervalPerIndex(-0.002f);
            // Starts every layer at a y offset of 30 times the sprite scale; with scale 2 that is
            // y = 60.
            sp.SetPos(new UnityEngine.Vector3(0, spriteScale_.y * 30.0f, 0));

            // Vector3.zero equals default(Vector3), so callers that pass Vector3.zero get a scale
            // of one; only the root sprite receives spriteScale_.
            if (scale != default(UnityEngine.Vector3))
            {
                sp.SetScale(scale);
            }
            else
            {
                sp.SetScale(Vector3.one);
            }

            sp.SetDisp(true);

            if (parentSprite != null)
            {
                // Looks up the attachment point named "<path>:<anim>", for example "pro_1:wall";
                // if no such object exists, the layer keeps its own position and is not parented.
                var go = parentSprite.FindGameObject(path + ":" + anim);
                if (go)
                {
                    sp.SetParentGameObject(go);
                }
            }

            return sp;
        }

        /// <summary>
        /// Runs the four cuts in sequence. Each cut creates its layers, fades in, starts its
        /// caption coroutine, advances all layers every frame, fades out near the end, and destroys
        /// the layers before the next cut begins.
        /// </summary>
        private IEnumerator Prologue_coroutine()
        {
            sp_main_ = CreateAnim(null, "anm_pro_1", string.Empty, spriteScale_, false); ;
            sp_wall_ = CreateAnim(sp_main_, "pro_1", "wall", Vector3.zero, true);
            sp_cloud_ = CreateAnim(sp_main_, "pro_1", "cloud", Vector3.zero, true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 64);
            EventManager.scenario.StartCoroutine(Cut1_Mes_coroutine());

            // Cuts 1 and 2 stop this many frames before their animation ends; with a sprite scale
            // of 2, animDev is 30 × 3 = 90 frames.
            float animDev = 30.0f * (1 + spriteScale_.y);
            // Remaining frames are total minus current; the loop exits once 90 or fewer remain
            // (for scale 2).
            while ((sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame()) > animDev)
            {
                // TickAnim takes 60 fps frames, so elapsed seconds are multiplied by 60; at 30 fps
                // one tick advances about 2 frames.
                sp_main_.TickAnim(Time.deltaTime * 60.0f);
                sp_main_.Update();
                sp_wall_.TickAnim(Time.deltaTime * 60.0f);
                sp_wall_.Update();
                sp_cloud_.TickAnim(Time.deltaTime * 60.0f);
                sp_cloud_.Update();

                // Starts the fade back to -1 once 16 + animDev frames or fewer remain, which is
                // 106 for scale 2. The IsFading check keeps it from starting while the opening
                // fade is still running.
                if (!FadeMng.GetInstance().IsFading() && (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame()) <= (16 + animDev))
                {
                    FadeMng.GetInstance().StartFade(-1, 16);
                }
                yield return null;
            }

            sp_cloud_.PreDestroy(false); sp_cloud_ = null;
            sp_wall_.PreDestroy(false); sp_wall_ = null;
            sp_main_.PreDestroy(false); sp_main_ = null;

            sp_main_ = CreateAnim(null, "anm_pro_2", string.Empty, spriteScale_, false); ;
            sp_wall_ = CreateAnim(sp_main_, "pro_2", "wall", Vector3.zero, true);
            sp_cloud_ = CreateAnim(sp_main_, "pro_2", "cloud", Vector3.zero, true, sp_wall_);
            sp_eff_ = CreateAnim(sp_main_, "pro_2", "eff", Vector3.zero, true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 16);
            EventManager.scenario.StartCoroutine(Cut2_Mes_coroutine());

            while ((sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame()) > animDev)
            {
                sp_main_.TickAnim(Time.deltaTime * 60.0f);
                sp_main_.Update();
                sp_wall_.TickAnim(Time.deltaTime * 60.0f);
                sp_wall_.Update();
                sp_cloud_.TickAnim(Time.deltaTime * 60.0f);
                sp_cloud_.Update();
                sp_eff_.TickAnim(Time.deltaTime * 60.0f);
                sp_eff_.Update();

                if (!FadeMng.GetInstance().IsFading() && (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame()) <= (16 + animDev))
                {
                    FadeMng.GetInstance().StartFade(-1, 16);
                }
                yield return null;
            }

            sp_eff_.PreDestroy(false); sp_eff_ = null;
            sp_cloud_.PreDestroy(false); sp_cloud_ = null;
            sp_wall_.PreDestroy(false); sp_wall_ = null;
            sp_main_.PreDestroy(false); sp_main_ = null;

            // Between cuts 2 and 3 a lone caption (MES_Prologue_04) is shown without sprites for
            // 2.5 seconds. The wait for the fade to finish keeps cut 3 from appearing before the
            // screen is back at -1.
            FadeMng.GetInstance().StartFade(0, 16);
            msgCtrl_.StartMessage("MES_Prologue_04", TextMng.TextSetID.Game);
            yield return new WaitForSeconds(2.5f);
            FadeMng.GetInstance().StartFade(-1, 16);
            while (FadeMng.GetInstance().IsFading())
            {
                yield return null;
            }

            sp_main_ = CreateAnim(null, "anm_pro_3", string.Empty, spriteScale_, false); ;
            sp_wall_ = CreateAnim(sp_main_, "pro_3", "wall", Vector3.zero, true);
            sp_cloud_ = CreateAnim(sp_main_, "pro_3", "cloud", Vector3.zero, true, sp_wall_);
            sp_eff_ = CreateAnim(sp_main_, "pro_3", "eff", Vector3.zero, true, sp_wall_);
            sp_feather_ = CreateAnim(sp_main_, "pro_3", "feather", Vector3.zero, true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 16);
            EventManager.scenario.StartCoroutine(Cut3_Mes_coroutine());
            // Starts a camera-style vertical slide lasting the animation's length in seconds
            // (frame count / 60). It runs as its own coroutine alongside the loop below.
            SlideSprite(sp_main_, sp_main_.GetAnimFrame() / 60);
            // Cuts 3 and 4 run to the animation's true end, and their fade-out threshold is a
            // plain 16 frames with no animDev margin.
            while (!sp_main_.IsAnimEnd())
            {
                sp_main_.TickAnim(Time.deltaTime * 60);
                sp_main_.Update();
                sp_wall_.TickAnim(Time.deltaTime * 60);
                sp_wall_.Update();
                sp_cloud_.TickAnim(Time.deltaTime * 60);
                sp_cloud_.Update();
                sp_eff_.TickAnim(Time.deltaTime * 60);
                sp_eff_.Update();
                sp_feather_.TickAnim(Time.deltaTime * 60);
                sp_feather_.Update();

                if (!FadeMng.GetInstance().IsFading() && (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame()) <= 16)
                {
                    FadeMng.GetInstance().StartFade(-1, 16);
                }
                yield return null;
            }

            sp_feather_.PreDestroy(false); sp_feather_ = null;
            sp_eff_.PreDestroy(false); sp_eff_ = null;
            sp_cloud_.PreDestroy(false); sp_cloud_ = null;
            sp_wall_.PreDestroy(false); sp_wall_ = null;
            sp_main_.PreDestroy(false); sp_main_ = null;

            sp_main_ = CreateAnim(null, "anm_pro_4", string.Empty, spriteScale_, false); ;
            sp_wall_ = CreateAnim(sp_main_, "pro_4", "wall", Vector3.zero, true);
            // Cut 4's two cloud layers reuse the sp_cloud_ and sp_eff_ fields, so Term and the
            // cleanup below release them like the other cuts' layers.
            sp_cloud_ = CreateAnim(sp_main_, "pro_4", "cloud_1", Vector3.zero, true, sp_wall_);
            sp_eff_ = CreateAnim(sp_main_, "pro_4", "cloud_2", Vector3.zero, true, sp_wall_);
            FadeMng.GetInstance().StartFade(0, 16);
            EventManager.scenario.StartCoroutine(Cut4_Mes_coroutine());
            // Slides only when the cut, 1024 units tall at scale 1, is taller than the screen; for
            // example scale 2 gives 2048, which exceeds a height of 1920.
            if (1024 * spriteScale_.y > GameConst.GetResolution().y)
            {
                SlideSprite(sp_main_, sp_main_.GetAnimFrame() / 60);
            }
            while (!sp_main_.IsAnimEnd())
            {
                sp_main_.TickAnim(Time.deltaTime * 60);
                sp_main_.Update();
                sp_wall_.TickAnim(Time.deltaTime * 60);
                sp_wall_.Update();
                sp_cloud_.TickAnim(Time.deltaTime * 60);
                sp_cloud_.Update();
                sp_eff_.TickAnim(Time.deltaTime * 60);
                sp_eff_.Update();

                if (!FadeMng.GetInstance().IsFading() && (sp_main_.GetAnimFrame() - sp_main_.GetAnimCurrentFrame()) <= 16)
                {
                    FadeMng.GetInstance().StartFade(-1, 16);
                }
                yield return null;
            }

            sp_eff_.PreDestroy(false); sp_eff_ = null;
            sp_cloud_.PreDestroy(false); sp_cloud_ = null;
            sp_wall_.PreDestroy(false); sp_wall_ = null;
            sp_main_.PreDestroy(false); sp_main_ = null;

            // Handing control back to the state machine is the last step. Clearing the flag
            // afterwards lets Setup run again if Main is ever re-entered.
            ChangeState(State.Leave);
            isStarted_Prologue_coroutine_ = false;
        }

        /// <summary>
        /// Caption coroutines set the message key and alpha; ProcMain then fits the new text to the
        /// display width on its next frame.
        /// </summary>
        private IEnumerator Cut1_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_01", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0);
            yield return new WaitForSeconds(1.0f);
            // Fades the caption in over 17 frames, with alpha going 0, 1/16, … 1.
            for (int i = 0; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }
        }

        /// <summary>
        /// Shows MES_Prologue_02, holds it for 3 seconds, fades it out, then switches to
        /// MES_Prologue_03 and fades that in.
        /// </summary>
        private IEnumerator Cut2_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_02", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0);
            yield return new WaitForSeconds(0.5f);
            for (int i = 0; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }

            yield return new WaitForSeconds(3.0f);
            for (int i = 16; i >= 0; i--)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }

            msgCtrl_.StartMessage("MES_Prologue_03", TextMng.TextSetID.Game);
            for (int i = 0; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }
        }

        /// <summary>
        /// Cycles three captions (05, 06, 07), each fading in; the first two are held and then
        /// faded out before the next one is set.
        /// </summary>
        private IEnumerator Cut3_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_05", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0);
            for (int i = 0; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }

            yield return new WaitForSeconds(1.5f);
            for (int i = 16; i >= 0; i--)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }

            msgCtrl_.StartMessage("MES_Prologue_06", TextMng.TextSetID.Game);
            for (int i = 0; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }

            yield return new WaitForSeconds(3.0f);
            for (int i = 16; i >= 0; i--)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }

            msgCtrl_.StartMessage("MES_Prologue_07", TextMng.TextSetID.Game);
            for (int i = 0; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }
        }

        private IEnumerator Cut4_Mes_coroutine()
        {
            msgCtrl_.StartMessage("MES_Prologue_08", TextMng.TextSetID.Game);
            msgCtrl_.SetAlpha(0);
            yield return new WaitForSeconds(1.0f);
            // Starts at 1/16 because alpha was just set to 0.
            for (int i = 1; i <= 16; i++)
            {
                msgCtrl_.SetAlpha((i) / 16.0f);
                yield return null;
            }
        }

        private void SlideSprite(Sprite sp, float sec)
        {
            EventManager.scenario.StartCoroutine(SlideSprite_coroutine(sp, sec));
        }

        /// <summary>
        /// Moves the sprite vertically from -offy to +offy in a straight line over sec seconds,
        /// then snaps it to +offy. If sec is 0 or less, the loop is skipped and the sprite jumps
        /// straight to +offy.
        /// </summary>
        private IEnumerator SlideSprite_coroutine(Sprite sp, float sec)
        {
            var pos = UnityEngine.Vector3.zero;
            var reso = GameConst.GetResolution();
            // The offset shrinks as the screen gets wider. For a 1920×1080 resolution, h/w =
            // 0.5625, so offy = 0.9375 × the main camera size.
            float offy = (1.5f - reso.y / reso.x) * GameConst.mainCameraSize;
            pos.y = offy;

            float timer = 0;
            while (timer < sec)
            {
                pos.y = UnityEngine.Mathf.Lerp(-offy, offy, timer / sec);
                sp.SetPos(pos);
                timer += UnityEngine.Time.deltaTime;
                yield return null;
            }

            pos.y = offy;
            sp.SetPos(pos);
        }

        /// <summary>
        /// Step 0 starts an 8-length fade to -1 and stops the music; step 1 waits for that fade to
        /// finish before moving on to Download.
        /// </summary>
        void ProcLeave()
        {
            switch (step_)
            {
                case 0:
                    FadeMng.GetInstance().StartFade(-1, 8);
                    PlayBGM(false);
                    ChangeStep(1);
                    break;

                case 1:
                    if (!FadeMng.GetInstance().IsFading())
                    {
                        ChangeState(State.Download);
                    }
                    break;
            }
        }

        /// <summary>
        /// Skips straight to Unload when the saved player ID is valid. Otherwise it waits out any
        /// running download while showing a progress dialog, then opens the net dialog, loads data
        /// and asset bundles, and finishes in step 30.
        /// </summary>
        private void ProcDownload()
        {
            switch (step_)
            {
                case 0:
                    if (GameSave.IsPlayerIDValid())
                    {
                        ChangeState(State.Unload);
                    }
                    else
                    {
                        ChangeStep(10);
                    }
                    break;

                case 10:
                    if (DataLoader.IsDownloading())
                    {
                        bool init = false;
                        // The progress dialog is created on the first downloading frame; if
                        // creation fails, the break leaves the step unchanged so it is tried again
                        // next frame.
                        if (dialog_ == null)
                        {
                            dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
                            if (dialog_ == null)
                            {
                                break;
                            }

                            dialog_.SetFullWidth(false);
                            dialog_.StartDialog(DialogWindow.DlgType.Message,
                                                "MES_Dialog_Downloading",
                                                null, null, null, "", "",
                                                0, 0, false, true);
                            dialog_.SetPos(Vector3.zero);
                            dialog_.SetTailAlign(DialogWindow.TailAlign.Center);
                            dialog_.SetTailDisp(false);
                            dialog_.SetForefront(true);
                            dialog_.SetTransparent(false);
                            dialog_.SetEnterType(DialogWindow.EnterType.None);
                            init = true;
                        }

                        // Refreshes the percentage on the frame the dialog is built and then on
                        // every other frame.
                        if (init || Time.frameCount % 2 == 0)
                        {
                            int index;
                            int baseIndex;
                            int endIndex;
                            float progress;
                            if (DataLoader.IsDownloading())
                            {
                                progress = DataLoader.GetDownloadProgress(out index, out baseIndex, out endIndex);
                            }
                            else
                            {
                                endIndex = baseIndex = index = 0;
                                progress = 1.0f;
                            }

                            // Progress is shown as a whole-number percentage; 0.427 becomes "43".
                            dialog_.SetPresetText(0, ((progress * 100.0f).ToString("f0")));
                            dialog_.UpdateText();
                        }
                    }
                    else
                    {
                        // Also reached on the first frame of step 10 when no download is running,
                        // in which case there is no dialog to close.
                        if (dialog_ != null)
                        {
                            dialog_.CancelDialog();
                            DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
                            dialog_ = null;
                        }
                        ChangeStep(20);
                    }
                    break;

                case 20:
                    NetServiceLocator.GetService().StartNetDialog();
                    ChangeStep(21);
                    break;

                case 21:
                    // Data loading waits until the net dialog either does not exist or has
                    // finished fading.
                    if (NetServiceLocator.GetService().GetNetDialog() == null ||
                        NetServiceLocator.GetService().GetNetDialog().IsDialogFadeEnd())
                    {
                        DataLoader.LoadData();
                        ChangeStep(22);
                    }
                    break;

                case 22:
                    if (DataLoader.IsLoaded())
                    {
                        // The step moves to 23 before the asynchronous load starts, so this branch
                        // does not run the load again on the next frame.
                        ChangeStep(23);
                        DataLoader.LoadAssetBundlesIntoMemory(GameConst.PRELOAD_BUNDLE_LIST, () =>
                        {
                            // Loading the "ai" bundle is requested from inside the preload
                            // callback; its own callback initialises BattleUty, unloads the bundle
                            // and is the only place that advances to step 30.
                            DataLoader.LoadAssetBundleIntoMemory("ai", () =>
                            {
                                BattleUty.Init();
                                DataLoader.UnloadAssetBundleFromMemory("ai", false);
                                ChangeStep(30);
                            });

                            PlayerPowerMng.LoadData();
                            BuildingMng.LoadData();
                            SpotMng.LoadData();
                            // Every text asset in the "messages" bundle is registered with
                            // TextMng.
                            var textAssets = DataLoader.GetAllAssets<TextAsset>("messages");
                            foreach (var textAsset in textAssets)
                            {
                                TextMng.Instance.LoadTextAsset(textAsset);
                            }
                            SoundManager.LoadSoundFiles();
                        });
                    }
                    break;

                // Idle step: nothing happens here until the "ai" bundle callback sets step 30.
                case 23:
                    break;

                case 30:
                    NetServiceLocator.GetService().EndNetDialog();
                    ChangeState(State.Unload);
                    break;
            }
        }

        /// <summary>
        /// Unload and End each take one frame when reached through ProcState; End() also calls both
        /// directly.
        /// </summary>
        private void ProcUnload()
        {
            GameMain.UnloadUnusedAssets(true);
            ChangeState(State.End);
        }

        private void ProcEnd()
        {
            // Re-enables sleep, which ProcStart disabled, and returns to None, making IsBusy
            // false.
            Sleep.Enable(20.0f);
            ChangeState(State.None);
        }
    }

    /// <summary>
    /// Sequence wrapper that owns one PrologueScene for the life of the sequence, forwards its
    /// display and operate flags every frame, and picks the next sequence once the scene is idle.
    /// </summary>
    public class PrologueSeqObj : SequenceObj
    {
        private PrologueScene scene_;

        public PrologueSeqObj(SEQID seqID)
        {
            Init(seqID);
        }

        private void Init(SEQID seqID)
        {
            seqID_ = seqID;
            isPause_ = false;
            isDisp_ = true;
            isOperate_ = true;
        }

        void Term()
        {
        }

        /// <summary>
        /// scene_ is created only in OnInit, so Update relies on OnInit having run first.
        /// </summary>
        public override void Update()
        {
            scene_.SetDisp(isDisp_);
            scene_.SetOperate(isOperate_);
            scene_.Update();

            // Not busy means the scene has returned to None. A valid player ID goes to TOWN;
            // otherwise the jump goes to AVATAR_EDIT.
            if (!scene_.IsBusy())
            {
                if (GameSave.IsPlayerIDValid())
                {
                    SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN);
                }
                else
                {
                    SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.AVATAR_EDIT);
                }
            }
        }

        public override void OnInit(SEQID prevSeqID, int param)
        {
            // The fade manager is reset before the scene is built, so ProcStart's fade ratio of -1
            // starts from a known state.
            FadeMng.GetInstance().Reset();
            scene_ = new PrologueScene();
            scene_.Init();

            scene_.SetUIEnable(true);
            scene_.SetDisp(true);
            scene_.SetOperate(true);
            // Start must come after Init, because Init sets the state to None.
            scene_.Start();
        }

        public override void OnTerm(bool isAbort)
        {
            // Stops the scene's coroutines, music and sprites before the reference is dropped.
            scene_.Term();
            scene_ = null;
        }

        public override void OnReturn(SEQID retSeqID, int param)
        {
        }

        public PrologueScene GetPrologueScene()
        {
            return scene_;
        }
    }
}
