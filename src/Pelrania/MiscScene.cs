/*
 * Runs the town's miscellaneous screen, which has three menu pages (top, option and policy) and a
 * common background, with menu_ pointing at the page in front. Init builds all of them hidden and
 * inoperable. Each Update polls the front page for a decided button, runs that button's action,
 * then reapplies the stored display and operate flags and updates the page and background.
 * Sub-pages are entered through ChangeMenu, and the home navigation bar's return button brings a
 * sub-page back to the top page. Term calls PreDestroy on the background and on each page.
 */
using System;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania {
    public class MiscScene {
        private HomeNaviBar homeNaviBar_;
        /// <summary>
        /// The page currently shown and polled for input; CreateMenu sets it to menuTop_, and
        /// ChangeMenu moves it between the three pages.
        /// </summary>
        private MiscMenuBase menu_;
        private MiscMenu menuTop_;
        private MiscMenuOption menuOption_;
        private MiscMenuPolicy menuPolicy_;
        private CommonBg bg_;
        /// <summary>
        /// Requested visibility and operability, kept so that every Update can AND them with
        /// IsMenuViewing or IsBgViewing and push them to the page and background again.
        /// </summary>
        private bool isDisp_;
        private bool isOperate_;

        public MiscScene() {
        }

        /// <summary>
        /// Button handling happens inside SetupDisp, so presses are acted on only while the owner
        /// keeps calling Update.
        /// </summary>
        public void Update() {
            SetupDisp();
        }

        /// <summary>
        /// The children must exist before the Set calls, because those calls skip null children.
        /// The screen starts hidden and inoperable until the caller enables it.
        /// </summary>
        public void Init() {
            CreateMenu();
            CreateBg();
            SetUIEnable(false);
            SetDisp(false);
            SetOperate(false);
            SetupDisp();
        }

        /// <summary>
        /// The background is torn down before the menu pages.
        /// </summary>
        public void Term() {
            DestroyBg();
            DestroyMenu();
        }

        public void SetUIEnable(bool isUIEnable) {
            if (menu_ != null) {
                menu_.SetUIEnable(isUIEnable);
            }

            if (bg_ != null) {
                bg_.SetUIEnable(isUIEnable);
            }
        }

        public void SetDisp(bool isDisp) {
            SetDisp(isDisp, false);
        }

        /// <summary>
        /// isImmediately is passed on only from here. The per-frame reapplication in SetupMenuDisp
        /// and SetupBgDisp calls the one-argument SetDisp.
        /// </summary>
        public void SetDisp(bool isDisp, bool isImmediately) {
            isDisp_ = isDisp;

            if (menu_ != null) {
                menu_.SetDisp(isDisp_ && IsMenuViewing(), isImmediately);
            }

            if (bg_ != null) {
                bg_.SetDisp(isDisp_ && IsBgViewing(), isImmediately);
            }
        }

        /// <summary>
        /// Stored like isDisp_, so a later Update keeps the page and background in this operate
        /// state.
        /// </summary>
        public void SetOperate(bool isOperate) {
            isOperate_ = isOperate;

            if (menu_ != null) {
                menu_.SetOperate(isOperate_ && IsMenuViewing());
            }

            if (bg_ != null) {
                bg_.SetOperate(isOperate_ && IsBgViewing());
            }
        }

        /// <summary>
        /// Return is handled only while the option or policy page is in front; on the top page this
        /// method does nothing. The town sequence is switched before the page. The cast throws
        /// InvalidCastException if the current sequence is not a TownSeqObj.
        /// </summary>
        public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
            if (menu_ != menuTop_ && id == HomeNaviBar.BTN_ID.RETURN) {
                TownSeqObj townSeqObj = (TownSeqObj)(SequenceMng.GetInstance().GetCurrentSequence());
                townSeqObj.ChangeMiscToTopMenu();
                ChangeMenu(menuTop_);
            }
        }

        private void SetupDisp() {
            SetupMenuDisp();
            SetupBgDisp();
        }

        /// <summary>
        /// Destroying first means a repeated call runs PreDestroy on the earlier pages before
        /// replacing them.
        /// </summary>
        private void CreateMenu() {
            DestroyMenu();

            menuTop_ = new MiscMenu();
            Debug.Assert(menuTop_ != null);

            menuOption_ = new MiscMenuOption();
            Debug.Assert(menuOption_ != null);

            menuPolicy_ = new MiscMenuPolicy();
            Debug.Assert(menuPolicy_ != null);

            menu_ = menuTop_;
        }

        /// <summary>
        /// Each page is checked for null on its own, so a partly built or already destroyed set is
        /// handled field by field.
        /// </summary>
        private void DestroyMenu() {
            if (menuTop_ != null) {
                menuTop_.PreDestroy();
                menuTop_ = null;
            }

            if (menuOption_ != null) {
                menuOption_.PreDestroy();
                menuOption_ = null;
            }

            if (menuPolicy_ != null) {
                menuPolicy_.PreDestroy();
                menuPolicy_ = null;
            }
        }

        /// <summary>
        /// The cast shares the TownSeqObj assumption made in DoHomeNaviBarButtonCommand.
        /// </summary>
        private void SetupMenuDisp() {
            if (menu_ != null) {
                TownSeqObj townSeqObj = (TownSeqObj)(SequenceMng.GetInstance().GetCurrentSequence());

                // Walks every BTN_ID value and asks the page whether it was decided. menu_ is read
                // again on each pass, so once OPTION or POLICY switches pages, the remaining keys
                // are checked against the new page.
                foreach (MiscMenuBase.BTN_ID key in Enum.GetValues(typeof(MiscMenuBase.BTN_ID))) {
                    if (menu_.IsButtonDecide(key)) {
                        // Clears the decided state so the same press is not handled again on the
                        // next frame. The decide sound plays before any action.
                        menu_.ResetAllButton();
                        SoundManager.Play("KET02", null, 0f);

                        switch (key) {
                            case MiscMenuBase.BTN_ID.MAILBOX: {
                                    townSeqObj.ChangeMiscToMailbox();
                                    break;
                                }

                            // Leaves the town for the avatar edit sequence; this case and the next
                            // differ only in the jump mode passed, REEDIT or EQUIP_ACCESSORY.
                            case MiscMenuBase.BTN_ID.AVATAR_REEDIT: {
                                    SequenceMng.GetInstance().JumpSequence(
                                        SequenceMng.GetInstance().GetCurrentSequence(),
                                        SEQID.AVATAR_EDIT,
                                        (int)AvatarEditSeqObj.JUMP_MODE.REEDIT);
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.ACCESSORY_SET: {
                                    SequenceMng.GetInstance().JumpSequence(
                                        SequenceMng.GetInstance().GetCurrentSequence(),
                                        SEQID.AVATAR_EDIT,
                                        (int)AvatarEditSeqObj.JUMP_MODE.EQUIP_ACCESSORY);
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.PLAYING_GUIDE: {
                                    Application.OpenURL(GameConst.PLAYING_GUIDE_URL);
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.OPTION: {
                                    townSeqObj.ChangeMiscToOption();
                                    ChangeMenu(menuOption_);
                                    break;
                                }

                            // Both branches disable the button. The toggle is then set to the
                            // inverse of IsLoggedIn, read straight after the Login or Logout call.
                            case MiscMenuBase.BTN_ID.FACEBOOK_LOG_IN_OUT: {
                                    if (!FacebookServiceLocator.GetService().IsLoggedIn) {
                                        FacebookServiceLocator.GetService().Login();
                                        menu_.SetButtonOperate(MiscMenuBase.BTN_ID.FACEBOOK_LOG_IN_OUT, false);
                                    } else {
                                        FacebookServiceLocator.GetService().Logout();
                                        menu_.SetButtonOperate(MiscMenuBase.BTN_ID.FACEBOOK_LOG_IN_OUT, false);
                                    }
                                    menu_.SetButtonToggle(MiscMenuBase.BTN_ID.FACEBOOK_LOG_IN_OUT, !FacebookServiceLocator.GetService().IsLoggedIn);
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.NOTIFICATIONS_ON_OFF: {
                                    // Flips the enabled state. The toggle shows the inverse, so a
                                    // toggled button means notifications are disabled.
                                    NotificationServiceLocator.GetService().Enable(!NotificationServiceLocator.GetService().IsEnabled);
                                    menu_.SetButtonToggle(MiscMenuBase.BTN_ID.NOTIFICATIONS_ON_OFF, !NotificationServiceLocator.GetService().IsEnabled);
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.BGM_ON_OFF: {
                                    // Toggles when BGM is on, or when it is off and the town BGM
                                    // is not playing. Example: with BGM off while the town track
                                    // is still playing, the press changes nothing.
                                    if (SoundManager.IsBGMOn || (!SoundManager.IsBGMOn && !SoundManager.IsPlaying(townSeqObj.GetBGM()))) {
                                        SoundManager.ToggleBGM();
                                        // Kept as the BGM_OFF option that PlayBGM reads.
                                        GameSave.SetOption("BGM_OFF", !SoundManager.IsBGMOn);
                                        GameSave.Save();
                                        // As with notifications, a toggled button means BGM is
                                        // off.
                                        menu_.SetButtonToggle(MiscMenuBase.BTN_ID.BGM_ON_OFF, !SoundManager.IsBGMOn);
                                    }
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.VOLUME_DOWN: {
                                    SoundManager.DecreaseVolume();
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.VOLUME_UP: {
                                    SoundManager.IncreaseVolume();
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.BATTLE_LOG_SLOW:
                            case MiscMenuBase.BTN_ID.BATTLE_LOG_FAST:
                            case MiscMenuBase.BTN_ID.BATTLE_LOG_NONE: {
                                    if (key == MiscMenuBase.BTN_ID.BATTLE_LOG_SLOW) {
                                        BattleUty.BattleLogSpeed = BattleUty.BATTLE_LOG_SPEED.Slow;
                                    } else if (key == MiscMenuBase.BTN_ID.BATTLE_LOG_FAST) {
                                        BattleUty.BattleLogSpeed = BattleUty.BATTLE_LOG_SPEED.Fast;
                                    } else if (key == MiscMenuBase.BTN_ID.BATTLE_LOG_NONE) {
                                        BattleUty.BattleLogSpeed = BattleUty.BATTLE_LOG_SPEED.None;
                                    }

                                    // Saved as the enum's integer value under "battleLogSpeed".
                                    PlayerPrefs.SetInt("battleLogSpeed", (int)BattleUty.BattleLogSpeed);
                                    PlayerPrefs.Save();

                                    // The three buttons act as a radio group: the chosen speed is
                                    // toggled and inoperable, and the other two are operable and
                                    // untoggled. Example: choosing FAST leaves FAST toggled and
                                    // disabled, and SLOW and NONE enabled and untoggled.
                                    menu_.SetButtonOperate(MiscMenuBase.BTN_ID.BATTLE_LOG_SLOW, (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.Slow));
                                    menu_.SetButtonOperate(MiscMenuBase.BTN_ID.BATTLE_LOG_FAST, (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.Fast));
                                    menu_.SetButtonOperate(MiscMenuBase.BTN_ID.BATTLE_LOG_NONE, (BattleUty.BattleLogSpeed != BattleUty.BATTLE_LOG_SPEED.None));
                                    menu_.SetButtonToggle(MiscMenuBase.BTN_ID.BATTLE_LOG_SLOW, (BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.Slow));
                                    menu_.SetButtonToggle(MiscMenuBase.BTN_ID.BATTLE_LOG_FAST, (BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.Fast));
                                    menu_.SetButtonToggle(MiscMenuBase.BTN_ID.BATTLE_LOG_NONE, (BattleUty.BattleLogSpeed == BattleUty.BATTLE_LOG_SPEED.None));
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.OFFICIAL_PAGE: {
                                    Application.OpenURL(GameConst.OFFICIAL_PAGE_URL);
                                    break;
                                }

                            case MiscMenuBase.BTN_ID.TWITTER: {
                                    Application.OpenURL(GameConst.TWITTER_URL);
                                    break;
                                }

                            // Same pattern as OPTION: the town sequence is told first, then the
                            // policy page comes to the front.
                            case MiscMenuBase.BTN_ID.POLICY:
                                townSeqObj.ChangeMiscToPolicy();
                                ChangeMenu(menuPolicy_);
                                break;

                            case MiscMenuBase.BTN_ID.USER_POLICY:
                                Application.OpenURL(GameConst.USER_POLICY_URL);
                                break;

                            case MiscMenuBase.BTN_ID.PRIVACY_POLICY:
                                Application.OpenURL(GameConst.PRIVACY_POLICY_URL);
                                break;

                            case MiscMenuBase.BTN_ID.FUND:
                                Application.OpenURL(GameConst.FUND_URL);
                                break;

                            case MiscMenuBase.BTN_ID.TRADING:
                                Application.OpenURL(GameConst.TRADING_URL);
                                break;
                        }
                    }
                }

                // Runs after any ChangeMenu in this pass. ChangeMenu sets the new page to shown
                // and operable, but this reapplies isDisp_ and isOperate_, so a hidden screen
                // keeps its new page hidden.
                menu_.SetDisp(isDisp_ && IsMenuViewing());
                menu_.SetOperate(isOperate_ && IsMenuViewing());
                menu_.Update();
            }
        }
        /// <summary>
        /// Destroying first runs PreDestroy on any earlier background before it is replaced.
        /// </summary>
        private void CreateBg() {
            DestroyBg();

            bg_ = new CommonBg();
            Debug.Assert(bg_ != null);
        }

        private void DestroyBg() {
            if (bg_ != null) {
                bg_.PreDestroy();
                bg_ = null;
            }
        }

        /// <summary>
        /// Mirrors the tail of SetupMenuDisp, so the background follows the same stored flags every
        /// frame.
        /// </summary>
        private void SetupBgDisp() {
            if (bg_ != null) {
                bg_.SetDisp(isDisp_ && IsBgViewing());
                bg_.SetOperate(isOperate_ && IsBgViewing());
                bg_.Update();
            }
        }

        /// <summary>
        /// The old page is hidden and made inoperable before the new one is shown, and menu_ is
        /// reassigned last, so the old page is the one switched off.
        /// </summary>
        private void ChangeMenu(MiscMenuBase nextMenu) {
            menu_.SetDisp(false);
            menu_.SetOperate(false);
            nextMenu.SetDisp(true);
            nextMenu.SetOperate(true);
            menu_ = nextMenu;
        }

        /// <summary>
        /// Returns true, so every ANDed flag reduces to isDisp_ or isOperate_; IsBgViewing does the
        /// same for the background.
        /// </summary>
        private bool IsMenuViewing() {
            return (true);
        }

        private bool IsBgViewing() {
            return (true);
        }
    }
}
