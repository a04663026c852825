/*
 * Runs the story events of the Darban town. It finds the scene's dungeon spots and townspeople and
 * hides each dungeon spot until the previous stage's flag is set. On each launch it picks at most
 * one coroutine scenario from persisted EventFlag values and dungeon clear counts. The stages form
 * a chain: WelcomeDarban, WelcomeDarban2, then the Castle Ramparts, Back Alley, Riverside Docks,
 * Merchants Mansion and Underground Temple clears, and each clear scenario ends by activating the
 * next spot, setting and uploading its flag and setting requestTermScenario_. Callbacks installed
 * on townScene_ gate the hiding shop and let two spots open a two-way choice, whose result the
 * DialogResult methods read on later launches through the two selecting flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// Overrides the four EventTown hooks InitSituation, SetSpotCallback, LaunchScenario and
	/// LaunchScenario_AttendantOnly; the scenario coroutines and dialog selectors below are reached
	/// only through them.
	/// </summary>
	public class EventDarban : EventTown
	{
		/// <summary>
		/// Townspeople found by GameObject name in InitSituation. Any of them can stay null if its
		/// object is absent, and every scenario tests for null before using one, skipping that
		/// character's lines and walks.
		/// </summary>
		Townsman				theCrony_;
		Townsman				theRogue_;
		Townsman				theFisherman_;
		Townsman				theElder_;

		/// <summary>
		/// Each is set when a spot opens its two-choice dialog and cleared by the matching
		/// DialogResult method once that dialog ends. While one is true, its result method reads
		/// townScene_.GetDlgWin() on each call.
		/// </summary>
		bool					isUndergroundTempleSelecting_;
		bool					isFourEldersFightSelecting_;

		/// <summary>
		/// Dungeon entry spots looked up by scene name. InitSituation hides them by prerequisite
		/// flag, and each clear scenario reactivates the next one in the chain.
		/// </summary>
		GameObject				Spot_dungeon_Darban_CastleRamparts;
		GameObject				Spot_dungeon_Darban_BackAlley;
		GameObject				Spot_dungeon_Darban_RiversideDocks;
		GameObject				Spot_dungeon_Darban_MerchantsMansion;
		GameObject				Spot_dungeon_Darban_UndergroundTemple;


		/// <summary>
		/// Resolves scene references only while they are still null, so repeated calls do not
		/// repeat GameObject.Find, then hides each locked spot. A missing object leaves its field
		/// null, and the later SetActive calls are skipped by the bool checks.
		/// </summary>
		protected override void InitSituation()
		{
			if (Spot_dungeon_Darban_CastleRamparts == null) {
				Spot_dungeon_Darban_CastleRamparts = GameObject.Find("Spot_dungeon_Darban_CastleRamparts");
			}
			if (Spot_dungeon_Darban_BackAlley == null) {
				Spot_dungeon_Darban_BackAlley = GameObject.Find("Spot_dungeon_Darban_BackAlley");
			}
			if (Spot_dungeon_Darban_RiversideDocks == null) {
				Spot_dungeon_Darban_RiversideDocks = GameObject.Find("Spot_dungeon_Darban_RiversideDocks");
			}
			if (Spot_dungeon_Darban_MerchantsMansion == null) {
				Spot_dungeon_Darban_MerchantsMansion = GameObject.Find("Spot_dungeon_Darban_MerchantsMansion");
			}
			if (Spot_dungeon_Darban_UndergroundTemple == null) {
				Spot_dungeon_Darban_UndergroundTemple = GameObject.Find("Spot_dungeon_Darban_UndergroundTemple");
			}

			if (theCrony_ == null) {
				GameObject o = GameObject.Find("Townscat_Crony");
				// Unity's bool conversion on a GameObject is false for both null and destroyed
				// objects, so GetComponent only runs on a live object.
				if (o) {
					theCrony_ = o.GetComponent<Townsman>();
				}
			}
			if (theRogue_ == null) {
				GameObject o = GameObject.Find("Townscat_Rogue");
				if (o) {
					theRogue_ = o.GetComponent<Townsman>();
				}
			}
			if (theFisherman_ == null) {
				GameObject o = GameObject.Find("Townsman_Fisherman");
				if (o) {
					theFisherman_ = o.GetComponent<Townsman>();
				}
			}
			if (theElder_ == null) {
				GameObject o = GameObject.Find("Townsman_TheElder");
				if (o) {
					theElder_ = o.GetComponent<Townsman>();
				}
			}
			// sailor_ is resolved the same way as the four townspeople, but no other member of
			// this class reads it.
			if (sailor_ == null) {
				GameObject o = GameObject.Find("Townsman_Sailor");
				if (o) {
					sailor_ = o.GetComponent<Townsman>();
				}
			}


			// Each spot stays hidden until the flag of the stage before it is set: CastleRamparts
			// needs WelcomeDarban2, BackAlley needs ClearCastleRamparts, and so on down to
			// UndergroundTemple, which needs ClearMerchantsMansion. Nothing here turns a spot back
			// on; that is done by the clear scenarios.
			if (!EventFlag.Get("WelcomeDarban2") && Spot_dungeon_Darban_CastleRamparts) {
				Spot_dungeon_Darban_CastleRamparts.SetActive(false);
			}
			if (!EventFlag.Get("ClearCastleRamparts") && Spot_dungeon_Darban_BackAlley) {
				Spot_dungeon_Darban_BackAlley.SetActive(false);
			}
			if (!EventFlag.Get("ClearBackAlley") && Spot_dungeon_Darban_RiversideDocks) {
				Spot_dungeon_Darban_RiversideDocks.SetActive(false);
			}
			if (!EventFlag.Get("ClearRiversideDocks") && Spot_dungeon_Darban_MerchantsMansion) {
				Spot_dungeon_Darban_MerchantsMansion.SetActive(false);
			}
			if (!EventFlag.Get("ClearMerchantsMansion") && Spot_dungeon_Darban_UndergroundTemple) {
				Spot_dungeon_Darban_UndergroundTemple.SetActive(false);
			}

		}


		/// <summary>
		/// Installs each townScene_ delegate only if none is set yet, so an existing handler is
		/// never replaced and a second call adds nothing.
		/// </summary>
		protected override void SetSpotCallback()
		{
			if (townScene_.decidingSpot == null) {
				// Returning false refuses the spot. Only HidingShop can be refused, and only while
				// OpenHidingShop is unset; a tip message is shown first. Every other spot type
				// returns true.
				townScene_.decidingSpot = delegate(SpotType spotType, string spotID) {
					switch (spotType) {
						case SpotType.HidingShop:
							if (!EventFlag.Get("OpenHidingShop")) {
								BuBuTipsMessage("MES_HidingShop_notReady", null, 13, 3, true);
								return false;
							}
							break;

						default:
							break;
					}

					return true;
				};
			}

			if (townScene_.eventOverrideSpot == null) {
				// Routes by spot ID. The default branch hands any other ID to
				// UndergroundTempleDialogSelector, whose first check rejects every ID but the
				// temple's, so the default case always yields false.
				townScene_.eventOverrideSpot = delegate(Vector3 spotPos, string spotID) {
					switch (spotID) {
						case "dungeon_Darban_UndergroundTemple":
							return UndergroundTempleDialogSelector(spotPos, spotID);

						case "dungeon_Darban_FourEldersFightEasy":
							return FourEldersFightDialogSelector(spotPos, spotID);

						default:
							return UndergroundTempleDialogSelector(spotPos, spotID);
					}
				};
			}
		}

		
		/// <summary>
		/// Chooses the story step from flags in a fixed order and starts at most one scenario
		/// coroutine on EventManager.scenario, returning right after. The else-if ladder only looks
		/// at the first unset stage flag. A clear stage starts its scene only after at least one
		/// clear of that dungeon or when its Test flag is set. Otherwise it only installs the
		/// attendant's repeat reminder and falls through to the checks below. Example: with
		/// WelcomeDarban and WelcomeDarban2 set, ClearCastleRamparts unset and zero Ramparts
		/// clears, the reminder becomes MES_CastleRamparts_repeat, no scene starts, and control
		/// reaches the true-temple check.
		/// </summary>
		protected override void LaunchScenario()
		{
			// tips is null when the attendant has no BuBuTips component, and every write to it
			// below is guarded.
			BuBuTips tips = myAttendant_.GetComponent<BuBuTips>();

			// The two welcome scenes start as soon as their flags are unset and return at once, so
			// nothing below runs on those launches.
			if (!EventFlag.Get("WelcomeDarban")) {
				scenarioState_ = "WelcomeDarban start";
				EventManager.scenario.StartCoroutine(Scenario_WelcomeDarban());
				return;
			}
			else if (!EventFlag.Get("WelcomeDarban2")) {
				scenarioState_ = "WelcomeDarban2 start";
				EventManager.scenario.StartCoroutine(Scenario_WelcomeDarban2());
				return;
			}
			else if (!EventFlag.Get("ClearCastleRamparts")) {
				// The reminder delegate is replaced on every launch in this stage, so its text
				// matches the current unfinished dungeon.
				if (tips) {
					tips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_CastleRamparts_repeat", null, -1, -1, true, true, true);
					};
				}
				// A clear count above zero, or the ClearCastleRampartsTest flag, starts the clear
				// scene. scenarioState_ records the step as a string.
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_CastleRamparts") > 0 || EventFlag.Get("ClearCastleRampartsTest")) {
					scenarioState_ = "ClearCastleRamparts start";
					EventManager.scenario.StartCoroutine(Scenario_ClearCastleRamparts());
					return;
				}
			}
			else if (!EventFlag.Get("ClearBackAlley")) {
				if (tips) {
					tips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_BackAlley_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_BackAlley") > 0 || EventFlag.Get("ClearBackAlleyTest")) {
					scenarioState_ = "ClearBackAlley start";
					EventManager.scenario.StartCoroutine(Scenario_ClearBackAlley());
					return;
				}
			}
			else if (!EventFlag.Get("ClearRiversideDocks")) {
				if (tips) {
					tips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_RiversideDocks_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_RiversideDocks") > 0 || EventFlag.Get("ClearRiversideDocksTest")) {
					scenarioState_ = "ClearRiversideDocks start";
					EventManager.scenario.StartCoroutine(Scenario_ClearRiversideDocks());
					return;
				}
			}
			else if (!EventFlag.Get("ClearMerchantsMansion")) {
				if (tips) {
					tips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_MerchantsMansion_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_MerchantsMansion") > 0 || EventFlag.Get("ClearMerchantsMansionTest")) {
					scenarioState_ = "ClearMerchantsMansion start";
					EventManager.scenario.StartCoroutine(Scenario_ClearMerchantsMansion());
					return;
				}
			}
			else if (!EventFlag.Get("ClearUndergroundTemple")) {
				// Once the half-way scene has run and set HalfClearUndergroundTemple, the reminder
				// is removed rather than replaced.
				if (!EventFlag.Get("HalfClearUndergroundTemple")) {
					if (tips) {
						tips.repeatMessage = delegate(MessageWindow mw) {
							mw.Message("MES_UndergroundTemple_repeat", null, -1, -1, true, true, true);
						};
					}
				}
				else if (tips) {
					tips.repeatMessage = null;
				}

				// A real clear takes priority when both scenes could apply. The half-exit scene
				// runs only while HalfClearUndergroundTemple is unset, and that scene sets it, so
				// it plays once.
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_UndergroundTemple") > 0 || EventFlag.Get("ClearUndergroundTempleTest")) {
					scenarioState_ = "ClearUndergroundTemple start";
					EventManager.scenario.StartCoroutine(Scenario_ClearUndergroundTemple());
					return;
				}
				else if (!EventFlag.Get("HalfClearUndergroundTemple") && EventFlag.Get("HalfExitUndergroundTemple")) {
					scenarioState_ = "HalfExitUndergroundTemple start";
					EventManager.scenario.StartCoroutine(Scenario_HalfExitUndergroundTemple());
					return;
				}
			}
			else if (tips) {
				tips.repeatMessage = null;
			}

			// These three checks sit outside the ladder and run in order on any launch that has
			// not returned yet. Each scene sets the flag tested here, so each plays once.
			if (!EventFlag.Get("ClearTrueUndergroundTemple")) {
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_TrueUndergroundTemple") > 0 || EventFlag.Get("ClearTrueUndergroundTempleTest")) {
					scenarioState_ = "ClearTrueUndergroundTemple start";
					EventManager.scenario.StartCoroutine(Scenario_ClearTrueUndergroundTemple());
					return;
				}
			}

			if (!EventFlag.Get("ClearFourEldersFightEasy")) {
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_FourEldersFightEasy") > 0 || EventFlag.Get("ClearFourEldersFightEasyTest")) {
					scenarioState_ = "ClearFourEldersFightEasy start";
					EventManager.scenario.StartCoroutine(Scenario_ClearFourEldersFightEasy());
					return;
				}
			}

			if (!EventFlag.Get("ClearFourEldersFightHard")) {
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Darban_FourEldersFightHard") > 0 || EventFlag.Get("ClearFourEldersFightHardTest")) {
					scenarioState_ = "ClearFourEldersFightHard start";
					EventManager.scenario.StartCoroutine(Scenario_ClearFourEldersFightHard());
					return;
				}
			}

			// Reached only when no scenario started: polls both pending choice dialogs, so a
			// choice made at a spot opens the chosen dungeon setup.
			UndergroundTempleDialogResult();
			FourEldersFightDialogResult();
		}

		
		/// <summary>
		/// Skips every story check and only polls the two pending spot choice dialogs.
		/// </summary>
		protected override void LaunchScenario_AttendantOnly()
		{
			UndergroundTempleDialogResult();
			FourEldersFightDialogResult();
		}


#region misc

		/// <summary>
		/// Opening scene on first arrival. It places the party at StartPos_Entrance and stages the
		/// crony, rogue and fisherman at their pos00 markers. It then plays the BuBu and crony
		/// exchange while the rogue and fisherman move between markers. Each wait loop blocks on an
		/// arrival or on a message's isEnd, so every line and walk finishes before the next step.
		/// WelcomeDarban is set and uploaded before control returns, and termination is requested
		/// only after the attendant reaches the elder's front marker.
		/// </summary>
		IEnumerator Scenario_WelcomeDarban()
		{
			InitScenario();

			// Town input stays off from here until just before the last walk.
			// AvatarController.ExcludeFrom is given a fixed rectangle of the map.
			EventManager.SetTownOperate(false);
			AvatarController.ExcludeFrom(Rect.MinMaxRect(-750f, 578f, -382f, 987f));

			StartPosition.SetPosPartyByGameObject("StartPos_Entrance");

			myAvatar_.SetDir(new Vector2(1f, 0f));
			myAttendant_.SetDir(new Vector2(1f, 0f));
			myAttendant_.speedMax = 250f;
			// AutoAttendant is switched off for the scripted walks; later scenes switch it back on
			// with AutoAttendant(true).
			myAttendant_.AutoAttendant(false);

			GameObject g;

			// Each directed townsperson is activated and put in event mode. The rogue and
			// fisherman are switched back near the end of the scene.
			if (theCrony_ != null) {
				theCrony_.SetActive(true);
				theCrony_.SetEventMode(true);
				theCrony_.ac.SetDir(new Vector2(-1f, 0f));
				g = GameObject.Find("darban_crony_pos00");
				if (g != null) {
					theCrony_.ac.transform.localPosition = g.transform.localPosition;
				}
			}
			if (theRogue_ != null) {
				theRogue_.SetActive(true);
				theRogue_.SetEventMode(true);
				g = GameObject.Find("darban_rogue_pos00");
				if (g != null) {
					theRogue_.ac.transform.localPosition = g.transform.localPosition;
				}
			}
			if (theFisherman_ != null) {
				theFisherman_.SetActive(true);
				theFisherman_.SetEventMode(true);
				g = GameObject.Find("darban_fisherman_pos00");
				if (g != null) {
					theFisherman_.ac.transform.localPosition = g.transform.localPosition;
				}
			}
			 

			// This message is started without waiting, so the walks below play while it shows. Its
			// end is waited for only after the attendant's second walk.
			mw_.Message("MES_WelcomeDarban_BuBu_01", null, -1, -1, true, true, true);

			g = GameObject.Find("darban_bubu_pos01");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			// The half-second delay staggers the avatar's start behind the attendant's.
			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_player_pos01");
			if (g) {
				myAvatar_.Walk(g.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_bubu_pos02");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			while (!mw_.isEnd) {
				yield return null;
			}

			// The rogue first walks to darban_bubu_pos01, the attendant's first marker, and after
			// 0.8 seconds to darban_rogue_pos01.
			if (theRogue_ != null) {
				theRogue_.ac.speedMax = 200f;
				g = GameObject.Find("darban_bubu_pos01");
				if (g) {
					theRogue_.ac.Walk(g.transform.localPosition, true);
				}
			}

			mw_.Message("MES_WelcomeDarban_BuBu_02", null, -1, -1, true, true, true);

			if (theRogue_ != null) {
				while (!theRogue_.ac.isArrived) {
					yield return null;
				}

				yield return new WaitForSeconds(0.8f);
				g = GameObject.Find("darban_rogue_pos01");
				if (g) {
					theRogue_.ac.Walk(g.transform.localPosition, true);
				}
			}

			while (!mw_.isEnd) {
				yield return null;
			}

			// The fisherman follows the rogue's markers, pos01 and then pos02. His line is shown
			// without blocking the scene.
			if (theFisherman_ != null) {
				theFisherman_.ac.speedMax = 250f;
				g = GameObject.Find("darban_rogue_pos01");
				if (g) {
					theFisherman_.ac.Walk(g.transform.localPosition, true);
				}

				theFisherman_.mw.SetDisp(true);
				theFisherman_.mw.Message("MES_WelcomeDarban_Fisherman_01", null, 0, 0, false, false, true);
			}

			if (theRogue_ != null) {
				theRogue_.ac.speedMax = 300f;
				g = GameObject.Find("darban_rogue_pos02");
				if (g) {
					theRogue_.ac.Walk(g.transform.localPosition, true);
				}
			}

			if (theFisherman_ != null) {
				while (!theFisherman_.ac.isArrived) {
					yield return null;
				}
				g = GameObject.Find("darban_rogue_pos02");
				if (g) {
					theFisherman_.ac.Walk(g.transform.localPosition, true);
				}
			}

			// The fixed two-second pause is the only wait here; it does not check whether the
			// rogue or fisherman has reached pos02.
			yield return new WaitForSeconds(2f);

			mw_.Message("MES_WelcomeDarban_BuBu_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			mw_.Message("MES_WelcomeDarban_BuBu_03b", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			// The crony's part blocks on each walk and on each of its messages in turn. With no
			// crony, the scene goes straight to the attendant's next lines.
			if (theCrony_ != null) {
				theCrony_.ac.speedMax = 250f;
				g = GameObject.Find("darban_crony_pos01");
				if (g) {
					theCrony_.ac.Walk(g.transform.localPosition, true);
				}

				while (!theCrony_.ac.isArrived) {
					yield return null;
				}

				theCrony_.mw.SetDisp(true);
				theCrony_.mw.Message("MES_WelcomeDarban_Crony_01", null, 0, 0, false, true, true);

				yield return new WaitForSeconds(1f);
				g = GameObject.Find("darban_crony_pos02");
				if (g) {
					theCrony_.ac.Walk(g.transform.localPosition, true);
				}
				while (!theCrony_.ac.isArrived) {
					yield return null;
				}
				theCrony_.mw.Message("MES_WelcomeDarban_Crony_02", null, -1, -1, true, true, true);
				while (!theCrony_.mw.isEnd) {
					yield return null;
				}
			}

			g = GameObject.Find("darban_bubu_pos03");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			mw_.Message("MES_WelcomeDarban_BuBu_04", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theCrony_ != null) {
				theCrony_.mw.Message("MES_WelcomeDarban_Crony_03", null, -1, -1, true, true, true);
				while (!theCrony_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_WelcomeDarban_BuBu_04b", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theCrony_ != null) {
				theCrony_.mw.Message("MES_WelcomeDarban_Crony_04", null, -1, -1, true, true, true);
				while (!theCrony_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_WelcomeDarban_BuBu_04c", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			g = GameObject.Find("darban_TheElder_front_pos01");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}


			// The ac position of each of the rogue and fisherman is set back to the townsperson's
			// own position. Their mw is then cancelled and hidden, and event mode is turned off.
			if (theRogue_ != null) {
				theRogue_.ac.transform.localPosition = theRogue_.transform.localPosition;
				theRogue_.mw.Cancel();
				theRogue_.mw.SetDisp(false);
				theRogue_.SetEventMode(false);
			}
			if (theFisherman_ != null) {
				theFisherman_.ac.transform.localPosition = theFisherman_.transform.localPosition;
				theFisherman_.mw.Cancel();
				theFisherman_.mw.SetDisp(false);
				theFisherman_.SetEventMode(false);
			}

			Townsman.ResetAll();


			// The flag is set and uploaded before the final walk ends, so the stage is recorded
			// even if the scene stops during that wait.
			EventFlag.Set("WelcomeDarban", true);
			EventFlag.Upload();

			// Input is handed back here, so the player can move while the attendant is still
			// walking to the elder's front.
			EventManager.SetTownOperate(true);

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Second welcome step. The attendant waits at the elder's front marker with a non-blocking
		/// line until the avatar arrives. The elder, BuBu and a player selector then play out. The
		/// attendant next leads to StartPos_CastleRamparts, and the scene waits for the avatar
		/// again before its last line. It ends by showing the Castle Ramparts spot and setting
		/// WelcomeDarban2.
		/// </summary>
		IEnumerator Scenario_WelcomeDarban2()
		{
			InitScenario();

			myAttendant_.AutoAttendant(false);

			GameObject g = GameObject.Find("darban_TheElder_front_pos01");
			if (g != null) {
				// Stand places the attendant at the marker that Scenario_WelcomeDarban walked it
				// to.
				myAttendant_.Stand(g.transform.localPosition);
			}

			mw_.Message("MES_WelcomeDarban_BuBu_05a", null, 0, 0, false, true, true);

			// This object is moved onto the attendant, then isEnterMyAvatar_ is reset so a stale
			// true from an earlier wait cannot end the loop at once. The loop waits until the
			// field turns true, which this coroutine never sets itself.
			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			// Once the avatar arrives, input and object touches are locked and the avatar is
			// stopped. The waiting line is cancelled, and the camera stops following and scrolls
			// to the attendant.
			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			mw_.Cancel();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);


			if (theElder_ != null) {
				theElder_.SetEventMode(true);
				theElder_.mw.SetDisp(true);
				theElder_.mw.Message("MES_WelcomeDarban_TheElder_01", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_WelcomeDarban_BuBu_05", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				theElder_.mw.Message("MES_WelcomeDarban_TheElder_02", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			g = GameObject.Find("darban_TheElder_front_pos02");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			mw_.Message("MES_WelcomeDarban_BuBu_06", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			// mw_ is anchored on the avatar with EventUty.mwOffsetAvatar for the player's
			// selector. It is anchored back on the attendant afterwards, so the following lines
			// show at the attendant again.
			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			mw_.Selector(string.Empty, null, "MES_WelcomeDarban_Player_01", true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			mw_.Message("MES_WelcomeDarban_BuBu_07", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			mw_.Message("MES_WelcomeDarban_BuBu_08", null, 0, 0, false, true, true);
			g = GameObject.Find("StartPos_CastleRamparts");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			// Input and touches are enabled so the player can follow the attendant to the Ramparts
			// start. The same isEnterMyAvatar_ wait then ends the walk.
			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);

			mw_.Message("MES_WelcomeDarban_BuBu_09", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}


			// The spot is activated here, so it appears without waiting for InitSituation to see
			// the new flag.
			if (Spot_dungeon_Darban_CastleRamparts) {
				Spot_dungeon_Darban_CastleRamparts.SetActive(true);
			}

			EventFlag.Set("WelcomeDarban2", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Plays after the Castle Ramparts dungeon has been cleared. It shows the EffectTelop clear
		/// effect, a one-time bonus and the share prompt, then BuBu and the crony talk at the
		/// rampart markers. With a crony present, the player walks to the crony before the last
		/// line; with no crony, the scene ends after the attendant's talk. It then shows the Back
		/// Alley spot and sets ClearCastleRamparts.
		/// </summary>
		IEnumerator Scenario_ClearCastleRamparts()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_CastleRamparts");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);

			GameObject g;

			if (theCrony_ != null) {
				theCrony_.SetActive(true);
				theCrony_.SetEventMode(true);
				g = GameObject.Find("darban_crony_pos10");
				if (g != null) {
					theCrony_.ac.transform.localPosition = g.transform.localPosition;
				}
			}
			 
			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			// EventPresent.Already skips the bonus once its key has been given. Terminate is
			// registered on onTermScenario and also called after IsReceive, so either the normal
			// path or that handler reaches it.
			if (!EventPresent.Already("bonus_dungeon_Darban_CastleRamparts")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_CastleRamparts");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			// The share prompt is filled with the dungeon's display name from TextMng. Only a
			// Decide result calls DungeonClear on the service from FacebookServiceLocator, and
			// dlg_ takes the value YesNoDialogEnd returns.
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_CastleRamparts").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_CastleRamparts");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			// The attendant's first line plays during the camera scroll and the walks; its end is
			// waited for only after the attendant reaches pos11.
			mw_.Message("MES_ClearCastleRamparts_BuBu_01", null, -1, -1, true, true, true);

			townScene_.FollowingCamera(false);
			g = GameObject.Find("darban_bubu_pos11");
			if (g) {
				scrollBg_.MoveScrollPos(g.transform.localPosition, 2f);
			}

			g = GameObject.Find("darban_bubu_pos10");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_player_pos10");
			if (g) {
				myAvatar_.Walk(g.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_bubu_pos11");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			while (!mw_.isEnd) {
				yield return null;
			}


			if (theCrony_ != null) {
				theCrony_.ac.speedMax = 250f;
				theCrony_.mw.SetDisp(true);
				theCrony_.mw.Message("MES_ClearCastleRamparts_Crony_01", null, -1, -1, true, true, true);
				g = GameObject.Find("darban_crony_pos11");
				if (g) {
					theCrony_.ac.Walk(g.transform.localPosition, true);
				}
				while (!theCrony_.ac.isArrived) {
					yield return null;
				}
				while (!theCrony_.mw.isEnd) {
					yield return null;
				}
			}

			g = GameObject.Find("darban_bubu_pos10");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			mw_.Message("MES_ClearCastleRamparts_BuBu_01b", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theCrony_ != null) {
				theCrony_.mw.Message("MES_ClearCastleRamparts_Crony_02", null, -1, -1, true, true, true);
				while (!theCrony_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_ClearCastleRamparts_BuBu_02", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			g = GameObject.Find("darban_bubu_pos11");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			mw_.Message("MES_ClearCastleRamparts_BuBu_02b", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			// This block hands input back for the walk to the crony and takes it again afterwards;
			// with no crony it is skipped entirely.
			if (theCrony_ != null) {
				EventManager.SetTownOperate(true);
				townScene_.SetForbidTouchObject(true);
				// AutoAttendant is switched on here rather than at the end, so the attendant is
				// already back in that mode during the free walk.
				myAttendant_.AutoAttendant(true);
				
				theCrony_.mw.Message("MES_ClearCastleRamparts_Crony_03", null, 0, 0, false, true, true);
				
				g = GameObject.Find("darban_crony_pos12");
				if (g) {
					theCrony_.ac.Walk(g.transform.localPosition, true);
				}
				while (!theCrony_.ac.isArrived) {
					yield return null;
				}

				// This time the object is placed at the crony's ac position instead of at the
				// attendant, so the wait ends on reaching the crony.
				transform.localPosition = theCrony_.ac.transform.localPosition;
				isEnterMyAvatar_ = false;
				while (!isEnterMyAvatar_) {
					yield return null;
				}

				// After the avatar arrives, input and touches are locked again and the camera
				// scrolls to the crony for its last line.
				EventManager.SetTownOperate(false);
				townScene_.SetForbidTouchObject(false);
				myAvatar_.StopWalking();
				townScene_.FollowingCamera(false);
				scrollBg_.MoveScrollPos(theCrony_.ac.transform.localPosition, 1f);
				theCrony_.mw.Message("MES_ClearCastleRamparts_Crony_04", null, -1, -1, true, true, true);
				while (!theCrony_.mw.isEnd) {
					yield return null;
				}
			}

			if (Spot_dungeon_Darban_BackAlley) {
				Spot_dungeon_Darban_BackAlley.SetActive(true);
			}

			EventFlag.Set("ClearCastleRamparts", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Back Alley clear scene. It has the same opening as the other clears: effect, one-time
		/// bonus and share prompt. The attendant then leads to StartPos_RiversideDocks and waits
		/// for the avatar before giving the next hint. It ends by showing the Riverside Docks spot
		/// and setting ClearBackAlley.
		/// </summary>
		IEnumerator Scenario_ClearBackAlley()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_BackAlley");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);

			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_BackAlley")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_BackAlley");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_BackAlley").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_BackAlley");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			mw_.Message("MES_ClearBackAlley_BuBu_01", null, -1, -1, true, true, true);

			townScene_.FollowingCamera(false);
			GameObject g = GameObject.Find("darban_bubu_pos21");
			if (g) {
				scrollBg_.MoveScrollPos(g.transform.localPosition, 2f);
			}

			g = GameObject.Find("darban_bubu_pos20");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_player_pos20");
			if (g) {
				myAvatar_.Walk(g.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_bubu_pos21");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			while (!mw_.isEnd) {
				yield return null;
			}

			// Nothing waits on this line's end; it stays up while the attendant walks and the
			// player follows.
			mw_.Message("MES_ClearBackAlley_BuBu_01here", null, 0, 0, false, true, true);

			g = GameObject.Find("StartPos_RiversideDocks");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);

			mw_.Message("MES_ClearBackAlley_BuBu_02", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			
			// The next spot is activated before the flag is set. InitSituation hides it only while
			// ClearBackAlley is unset.
			if (Spot_dungeon_Darban_RiversideDocks) {
				Spot_dungeon_Darban_RiversideDocks.SetActive(true);
			}

			EventFlag.Set("ClearBackAlley", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Riverside Docks clear scene. After the shared opening, the attendant leads to the
		/// elder's front marker. Once the avatar arrives, the elder and BuBu alternate three times,
		/// then the attendant steps to front_pos02 for a last line. It ends by showing the
		/// Merchants Mansion spot and setting ClearRiversideDocks.
		/// </summary>
		IEnumerator Scenario_ClearRiversideDocks()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_RiversideDocks");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);


			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_RiversideDocks")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_RiversideDocks");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_RiversideDocks").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_RiversideDocks");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			mw_.Message("MES_ClearRiversideDocks_BuBu_01", null, -1, -1, true, true, true);

			townScene_.FollowingCamera(false);
			GameObject g = GameObject.Find("darban_bubu_pos31");
			if (g) {
				scrollBg_.MoveScrollPos(g.transform.localPosition, 2f);
			}

			g = GameObject.Find("darban_bubu_pos30");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_player_pos30");
			if (g) {
				myAvatar_.Walk(g.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_bubu_pos31");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			while (!mw_.isEnd) {
				yield return null;
			}

			mw_.Message("MES_ClearRiversideDocks_BuBu_here", null, 0, 0, false, true, true);

			g = GameObject.Find("darban_TheElder_front_pos01");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);

			// The attendant's waiting line is cancelled before the elder speaks. If theElder_ is
			// null, the elder lines are skipped and only BuBu's lines play.
			mw_.Cancel();
			if (theElder_ != null) {
				theElder_.SetEventMode(true);
				theElder_.mw.SetDisp(true);
				theElder_.mw.Message("MES_ClearRiversideDocks_TheElder_01", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_ClearRiversideDocks_BuBu_02", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				theElder_.mw.Message("MES_ClearRiversideDocks_TheElder_02", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_ClearRiversideDocks_BuBu_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				theElder_.mw.Message("MES_ClearRiversideDocks_TheElder_03", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_ClearRiversideDocks_BuBu_04", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			g = GameObject.Find("darban_TheElder_front_pos02");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			mw_.Message("MES_ClearRiversideDocks_BuBu_05", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (Spot_dungeon_Darban_MerchantsMansion) {
				Spot_dungeon_Darban_MerchantsMansion.SetActive(true);
			}

			EventFlag.Set("ClearRiversideDocks", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Merchants Mansion clear scene. The attendant starts beside the elder at front_pos03
		/// instead of at the dungeon start, and the scroll is set there at once. The elder speaks
		/// while the attendant walks to front_pos01 and back. The attendant then leads to
		/// darban_bubu_pos40 and waits for the avatar before the last hint. It ends by showing the
		/// Underground Temple spot and setting ClearMerchantsMansion.
		/// </summary>
		IEnumerator Scenario_ClearMerchantsMansion()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_MerchantsMansion");

			myAvatar_.SetDir(new Vector2(-1f, 0f));

			GameObject g = GameObject.Find("darban_TheElder_front_pos03");
			if (g) {
				myAttendant_.transform.localPosition = g.transform.localPosition;
			}
			// The attendant faces right while the avatar faces left; in the other clear scenes
			// both face left.
			myAttendant_.SetDir(new Vector2(1f, 0f));
			scrollBg_.SetScrollPos(g.transform.localPosition);

			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);


			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_MerchantsMansion")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_MerchantsMansion");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_MerchantsMansion").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_MerchantsMansion");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			mw_.Message("MES_ClearMerchantsMansion_BuBu_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			if (theElder_ != null) {
				theElder_.SetEventMode(true);
				theElder_.mw.SetDisp(true);
				theElder_.mw.Message("MES_ClearMerchantsMansion_TheElder_01", null, -1, -1, true, true, true);
			}

			// After 0.3 seconds the attendant starts toward front_pos01 while the elder is still
			// speaking. The walk back to front_pos03 starts only once the elder's message ends.
			yield return new WaitForSeconds(0.3f);
			g = GameObject.Find("darban_TheElder_front_pos01");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			if (theElder_ != null) {
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			g = GameObject.Find("darban_TheElder_front_pos03");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			mw_.Message("MES_ClearMerchantsMansion_BuBu_02", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}


			mw_.Message("MES_ClearMerchantsMansion_BuBu_here", null, 0, 0, false, true, true);

			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);

			g = GameObject.Find("darban_bubu_pos40");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);

			mw_.Message("MES_ClearMerchantsMansion_BuBu_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}


			if (Spot_dungeon_Darban_UndergroundTemple) {
				Spot_dungeon_Darban_UndergroundTemple.SetActive(true);
			}

			EventFlag.Set("ClearMerchantsMansion", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Plays when the party leaves the Underground Temple without a clear while
		/// HalfExitUndergroundTemple is set. BuBu leads to the elder's front, and the elder gives
		/// the same talk as the full clear scene. HalfClearUndergroundTemple is then set, so this
		/// scene does not repeat and the later clear scene takes its short path. It ends with the
		/// optional three-choice prompt.
		/// </summary>
		IEnumerator Scenario_HalfExitUndergroundTemple()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_UndergroundTemple");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);


			mw_.Message("MES_HalfUndergroundTemple_BuBu_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			// Input returns before the walk, so the player follows freely. The 0.5 second delay
			// comes before the arrival check.
			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);

			mw_.Message("MES_ClearUndergroundTemple_BuBu_here", null, 0, 0, false, true, true);


			GameObject g = GameObject.Find("darban_TheElder_front_pos01");

			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			yield return new WaitForSeconds(0.5f);
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			mw_.Message("MES_HalfUndergroundTemple_BuBu_02", null, 0, 0, false, true, true);


			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			// Once the avatar arrives, it is turned toward the elder's front marker.
			myAvatar_.SetDirToward(g.transform.localPosition);

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);

			mw_.Cancel();
			if (theElder_ != null) {
				theElder_.SetEventMode(true);
				theElder_.mw.SetDisp(true);
				theElder_.mw.Message("MES_HalfUndergroundTemple_TheElder_01", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_HalfUndergroundTemple_BuBu_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				// TheElder_AnsTime picks between two versions of the elder's second line; this
				// class only reads that flag.
				if (!EventFlag.Get("TheElder_AnsTime")) {
					theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_02", null, -1, -1, true, true, true);
				}
				else {
					theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_02b", null, -1, -1, true, true, true);
				}
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_ClearUndergroundTemple_BuBu_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_03", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			mw_.Selector(string.Empty, null, "MES_ClearUndergroundTemple_Player_01", true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			if (theElder_ != null) {
				theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_04", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			// Following is restored and the stage flag uploaded before the optional prompt, so
			// both hold even if the scene ends during it.
			myAttendant_.AutoAttendant(true);

			EventFlag.Set("HalfClearUndergroundTemple", true);
			EventFlag.Upload();

			// The prompt is offered only while EventPresent.Already reports its bonus as not given
			// and the opt-out flag tested beside it is unset.
			if (!EventPresent.Already("bonus_RewardForReview") && !EventFlag.Get("NeverReview")) {
				mw_.Message("MES_Review_01", null, -1, -1, true, true, true);
				while (!mw_.isEnd) {
					yield return null;
				}

				mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
				mw_.Selector(string.Empty, null, "MES_Review_choice", true, true);
				while (!mw_.isEnd) {
					yield return null;
				}

				mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);

				// Choice_0 grants the bonus with the same Terminate handling as above, opens a
				// page through EventUty and thanks the player, so EventPresent.Already stops the
				// prompt from then on. Choice_1 sets the opt-out flag, which also ends it.
				// Choice_2 shows a message and changes neither condition, so the prompt can appear
				// in a later scene. Any other result does nothing.
				switch (mw_.dlgResult) {
					case DialogWindow.DlgResult.Choice_0:
						EventPresent ep_ = new EventPresent("bonus_RewardForReview");
						onTermScenario += delegate() {
							ep_.Terminate();
						};
						while (!ep_.IsReceive()) {
							yield return null;
						}
						ep_.Terminate();
						EventUty.OpenReviewPage();
						mw_.Message("MES_Review_thankYou", null, -1, -1, true, true, true);
						while (!mw_.isEnd) {
							yield return null;
						}
						break;

					case DialogWindow.DlgResult.Choice_1:
						EventFlag.Set("NeverReview", true);
						break;

					case DialogWindow.DlgResult.Choice_2:
						mw_.Message("MES_Review_next", null, -1, -1, true, true, true);
						while (!mw_.isEnd) {
							yield return null;
						}
						break;
				}
			}

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Underground Temple clear scene. With HalfClearUndergroundTemple unset, it plays the full
		/// elder talk and the optional prompt. With that flag set and theElder_ present, the elder
		/// gives one line, and the scene sets ClearUndergroundTemple and returns early. No spot is
		/// activated here, since the temple is the last spot InitSituation hides.
		/// </summary>
		IEnumerator Scenario_ClearUndergroundTemple()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_UndergroundTemple");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);


			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_UndergroundTemple")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_UndergroundTemple");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_UndergroundTemple").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_UndergroundTemple");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);


			// The opening line depends on whether the half-exit scene has already run.
			if (!EventFlag.Get("HalfClearUndergroundTemple")) {
				mw_.Message("MES_ClearUndergroundTemple_BuBu_01", null, -1, -1, true, true, true);
			}
			else {
				mw_.Message("MES_ClearUndergroundTemple2_BuBu_01", null, -1, -1, true, true, true);
			}

			townScene_.FollowingCamera(false);
			GameObject g = GameObject.Find("darban_bubu_pos51");
			if (g) {
				scrollBg_.MoveScrollPos(g.transform.localPosition, 2f);
			}

			g = GameObject.Find("darban_bubu_pos50");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_player_pos50");
			if (g) {
				myAvatar_.Walk(g.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);
			g = GameObject.Find("darban_bubu_pos51");
			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}

			while (!mw_.isEnd) {
				yield return null;
			}

			mw_.Message("MES_ClearUndergroundTemple_BuBu_here", null, 0, 0, false, true, true);

			// The marker is looked up before input is enabled, and the walk starts only if it was
			// found.
			g = GameObject.Find("darban_TheElder_front_pos01");

			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);

			if (g) {
				myAttendant_.Walk(g.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived) {
				yield return null;
			}

			transform.localPosition = myAttendant_.transform.localPosition;
			isEnterMyAvatar_ = false;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);


			mw_.Cancel();
			if (theElder_ != null) {
				theElder_.SetEventMode(true);
				theElder_.mw.SetDisp(true);

				// Short path: only MES_TheElder_GoodLuck plays. Following is then restored, the
				// flag is set and uploaded, and yield break skips the rest. If theElder_ is null
				// this branch cannot run, so the full talk below plays instead.
				if (!EventFlag.Get("HalfClearUndergroundTemple")) {
					theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_01", null, -1, -1, true, true, true);
					while (!theElder_.mw.isEnd) {
						yield return null;
					}
				}
				else {
					theElder_.mw.Message("MES_TheElder_GoodLuck", null, -1, -1, true, true, true);
					while (!theElder_.mw.isEnd) {
						yield return null;
					}

					myAttendant_.AutoAttendant(true);

					EventFlag.Set("ClearUndergroundTemple", true);
					EventFlag.Upload();

					requestTermScenario_ = true;
					yield break;
				}
			}


			mw_.Message("MES_ClearUndergroundTemple_BuBu_02", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				if (!EventFlag.Get("TheElder_AnsTime")) {
					theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_02", null, -1, -1, true, true, true);
				}
				else {
					theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_02b", null, -1, -1, true, true, true);
				}
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.Message("MES_ClearUndergroundTemple_BuBu_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			if (theElder_ != null) {
				theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_03", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			mw_.Selector(string.Empty, null, "MES_ClearUndergroundTemple_Player_01", true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			if (theElder_ != null) {
				theElder_.mw.Message("MES_ClearUndergroundTemple_TheElder_04", null, -1, -1, true, true, true);
				while (!theElder_.mw.isEnd) {
					yield return null;
				}
			}

			// Same closing order as the half-exit scene: following, then the flag, then the
			// optional prompt.
			myAttendant_.AutoAttendant(true);

			EventFlag.Set("ClearUndergroundTemple", true);
			EventFlag.Upload();

			if (!EventPresent.Already("bonus_RewardForReview") && !EventFlag.Get("NeverReview")) {
				mw_.Message("MES_Review_01", null, -1, -1, true, true, true);
				while (!mw_.isEnd) {
					yield return null;
				}

				mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
				mw_.Selector(string.Empty, null, "MES_Review_choice", true, true);
				while (!mw_.isEnd) {
					yield return null;
				}

				mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);

				switch (mw_.dlgResult) {
					case DialogWindow.DlgResult.Choice_0:
						EventPresent ep_ = new EventPresent("bonus_RewardForReview");
						onTermScenario += delegate() {
							ep_.Terminate();
						};
						while (!ep_.IsReceive()) {
							yield return null;
						}
						ep_.Terminate();
						EventUty.OpenReviewPage();
						mw_.Message("MES_Review_thankYou", null, -1, -1, true, true, true);
						while (!mw_.isEnd) {
							yield return null;
						}
						break;

					case DialogWindow.DlgResult.Choice_1:
						EventFlag.Set("NeverReview", true);
						break;

					case DialogWindow.DlgResult.Choice_2:
						mw_.Message("MES_Review_next", null, -1, -1, true, true, true);
						while (!mw_.isEnd) {
							yield return null;
						}
						break;
				}
			}

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Short clear scene for the true temple: effect, one-time bonus and share prompt, then
		/// ClearTrueUndergroundTemple is set. Unlike the chain scenes, it sets neither speedMax nor
		/// AutoAttendant and moves no one.
		/// </summary>
		IEnumerator Scenario_ClearTrueUndergroundTemple()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_UndergroundTemple");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));


			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_TrueUndergroundTemple")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_TrueUndergroundTemple");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_TrueUndergroundTemple").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_TrueUndergroundTemple");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);


			EventFlag.Set("ClearTrueUndergroundTemple", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Clear scene for the easy Four Elders fight, with the same steps as the true-temple scene
		/// and its own bonus key and flag. Setting ClearFourEldersFightEasy is what lets
		/// FourEldersFightDialogSelector offer the easy or hard choice.
		/// </summary>
		IEnumerator Scenario_ClearFourEldersFightEasy()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_FourEldersFight");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));


			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_FourEldersFightEasy")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_FourEldersFightEasy");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_FourEldersFightEasy").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_FourEldersFightEasy");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);


			EventFlag.Set("ClearFourEldersFightEasy", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}


		/// <summary>
		/// Clear scene for the hard Four Elders fight. In this class, ClearFourEldersFightHard is
		/// read only by LaunchScenario, which uses it to keep this scene from repeating.
		/// </summary>
		IEnumerator Scenario_ClearFourEldersFightHard()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_FourEldersFight");

			myAvatar_.SetDir(new Vector2(-1f, 0f));
			myAttendant_.SetDir(new Vector2(-1f, 0f));

			yield return new WaitForSeconds(1f);
			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd()) {
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Darban_FourEldersFightHard")) {
				EventPresent ep_ = new EventPresent("bonus_dungeon_Darban_FourEldersFightHard");
				onTermScenario += delegate() {
					ep_.Terminate();
				};
				while (!ep_.IsReceive()) {
					yield return null;
				}
				ep_.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>(new string[] {
				TextMng.GetTextObj("MES_dungeon_Darban_FourEldersFightHard").GetDispText(0)
			}));
			while (!dlg_.IsDialogEnd()) {
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Darban_FourEldersFightHard");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			EventFlag.Set("ClearFourEldersFightHard", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}

#endregion

#region Dialog Selector

		/// <summary>
		/// Decides what tapping the temple spot does. It returns false only for other spot IDs. For
		/// the temple it returns true even when nothing opens, which is the case while
		/// ClearMerchantsMansion is unset. Until the temple is cleared and
		/// TrueUndergroundTempleRelease is set, the plain entry dialog opens. After both, a
		/// two-choice dialog opens, and isUndergroundTempleSelecting_ marks it for
		/// UndergroundTempleDialogResult.
		/// </summary>
		bool UndergroundTempleDialogSelector(Vector3 spotPos, string spotID)
		{
			if (spotID != "dungeon_Darban_UndergroundTemple") {
				return false;
			}

			if (EventFlag.Get("ClearMerchantsMansion")) {
				if (!EventFlag.Get("ClearUndergroundTemple") || !EventFlag.Get("TrueUndergroundTempleRelease")) {
					townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Darban_UndergroundTemple", spotPos);
				}
				else {
					// While a dialog is already selecting, a further tap neither opens another
					// selector nor sets the flag.
					if (!townScene_.IsDialogSelecting()) {
						townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_UndergroundTemple_choice", spotPos, true, true);
						isUndergroundTempleSelecting_ = true;
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Acts once per opened selector, only when the flag is set and the dialog has ended.
		/// Choice_0 opens setup for the normal temple and Choice_1 for the true temple; any other
		/// result opens nothing. The flag is cleared in every case, so the result is not handled
		/// twice.
		/// </summary>
		void UndergroundTempleDialogResult()
		{
			if (isUndergroundTempleSelecting_ && townScene_.GetDlgWin().IsDialogEnd()) {
				switch (townScene_.GetDlgWin().GetDialogResult()) {
					case DialogWindow.DlgResult.Choice_0:
						townScene_.StartDungeonConfig("dungeon_Darban_UndergroundTemple");
						break;

					case DialogWindow.DlgResult.Choice_1:
						townScene_.StartDungeonConfig("dungeon_Darban_TrueUndergroundTemple");
						break;
				}

				isUndergroundTempleSelecting_ = false;
			}
		}


		/// <summary>
		/// Same pattern for the Four Elders spot. FourEldersFightRelease must be set for anything
		/// to open. The easy fight opens directly until it is cleared, and after that a choice
		/// between easy and hard is offered.
		/// </summary>
		bool FourEldersFightDialogSelector(Vector3 spotPos, string spotID)
		{
			if (spotID != "dungeon_Darban_FourEldersFightEasy") {
				return false;
			}

			if (EventFlag.Get("FourEldersFightRelease")) {
				if (!EventFlag.Get("ClearFourEldersFightEasy")) {
					townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Darban_FourEldersFightEasy", spotPos);
				}
				else {
					if (!townScene_.IsDialogSelecting()) {
						townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_FourEldersFight_choice", spotPos, true, true);
						isFourEldersFightSelecting_ = true;
					}
				}
			}

			return true;
		}


		/// <summary>
		/// Choice_0 maps to the easy fight and Choice_1 to the hard one. The selecting flag is
		/// cleared whatever the result.
		/// </summary>
		void FourEldersFightDialogResult()
		{
			if (isFourEldersFightSelecting_ && townScene_.GetDlgWin().IsDialogEnd()) {
				switch (townScene_.GetDlgWin().GetDialogResult()) {
					case DialogWindow.DlgResult.Choice_0:
						townScene_.StartDungeonConfig("dungeon_Darban_FourEldersFightEasy");
						break;

					case DialogWindow.DlgResult.Choice_1:
						townScene_.StartDungeonConfig("dungeon_Darban_FourEldersFightHard");
						break;
				}

				isFourEldersFightSelecting_ = false;
			}
		}

#endregion

	}
}
