/*
 * Runs the Nappar town's story and tutorial flow as a subclass of EventTown. InitSituation shows
 * or hides scene objects from saved EventFlag values. SetSpotCallback installs delegates that can
 * refuse entry to a spot or a dungeon floor. LaunchScenario walks ordered chains of flags and
 * starts at most one scenario coroutine per call on EventManager.scenario. Each Scenario_
 * coroutine locks town control while its messages play, then sets its completion flags, uploads
 * them and raises the inherited requestTermScenario_. The attendant's BuBuTips.repeatMessage is
 * replaced often along the way, and the last value assigned during a call is the one that stays.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

using FullInspector;

namespace Pelrania {

/// <summary>
/// Works with inherited state (mw_, scrollBg_, townScene_, myAttendant_, myAvatar_,
/// isEnterMyAvatar_, scenarioState_) that every scenario below reads and changes, so only one
/// scenario should run at a time.
/// </summary>
public class EventNappar : EventTown {
	
	/// <summary>
	/// The Townsman component on the scene object Townsman_TheHasty, cached by InitSituation. It
	/// stays null when that object is absent, and every use below checks it first.
	/// </summary>
	Townsman		theHasty_;
	/// <summary>
	/// Holds the parent of the object named Nappar_bag, not the found object itself. It is hidden
	/// as soon as it is found, and only the SeabirdsRoost scenes show it.
	/// </summary>
	GameObject		theHastysBag_;
	
	/// <summary>
	/// Trigger objects for the guild, bazaar and battle league opening events. InitSituation keeps
	/// each one active only between its unlock flag and its Open flag.
	/// </summary>
	GameObject		openGuild_;
	GameObject		openBazaar_;
	GameObject		openBattleLeague_;
	
	/// <summary>
	/// Set when the grotto selector dialog is opened by SeasideGrottoDialogSelector, and cleared by
	/// SeasideGrottoDialogResult once that dialog ends. This keeps the result reader from acting on
	/// dialogs it did not open.
	/// </summary>
	bool			isSeasideGrottoSelecting_;

	/// <summary>
	/// Set once LaunchScenario reaches the end of the main story chain, so later calls skip that
	/// whole chain. It is serialized and shown in the inspector, so its value persists with the
	/// component.
	/// </summary>
	[UnityEngine.SerializeField]
	[ShowInInspector]
	bool			isEndMainEvent_;
	
	/// <summary>
	/// Same role for the tutorial chain in LaunchScenario: once it is true, the chain of tutorial
	/// flag checks is skipped entirely.
	/// </summary>
	[UnityEngine.SerializeField]
	[ShowInInspector]
	bool			isEndMainTutorial_;

	/// <summary>
	/// Unserialized guards that make each "finished making" notice play only once per instance. The
	/// matching repeat message is still installed on every LaunchScenario call.
	/// </summary>
	bool			isInformed_MakedEquipment_;
	bool			isInformed_MakedArmor_;
	bool			isInformed_MakedConsumableItem_;
	
	/// <summary>
	/// Only element 0 is read, as the avatar's start position in Scenario_Opening1.
	/// </summary>
	[UnityEngine.SerializeField]
	[ShowInInspector]
	GameObject[]	myAvatarPos_;
	
	/// <summary>
	/// Scenario_Opening1 reads indices 0 through 4, so this array needs at least five entries.
	/// </summary>
	[ShowInInspector]
	[UnityEngine.SerializeField]
	GameObject[]	myAttendantPos_;
	
	/// <summary>
	/// Scenario_Opening3 moves this event object here, so the scene continues when the avatar walks
	/// into it.
	/// </summary>
	[ShowInInspector]
	[UnityEngine.SerializeField]
	GameObject	grottoPos_;
	
	/// <summary>
	/// Every PlayerJob value, filled once by the constructor. Code that removes jobs always works
	/// on a copy or on a LINQ projection, so this list itself is never changed.
	/// </summary>
	List<PlayerJob>	jobList;
	
	/// <summary>
	/// Dungeon entrance spots, cached by name. InitSituation hides each one until the previous
	/// step's flag is set, and the scenario that sets that flag activates the next spot directly.
	/// </summary>
	GameObject		Spot_dungeon_Nappar_SeasideGrotto;
	GameObject		Spot_dungeon_Nappar_SouthernShoreline;
	GameObject		Spot_dungeon_Nappar_TreasureIsland;
	GameObject		Spot_dungeon_Nappar_GhostShip;
	GameObject		Spot_dungeon_Nappar_SeabirdsRoost;
	
	/// <summary>
	/// Set at the end of Scenario_ClearSeasideGrotto1. When Scenario_ClearSeasideGrotto2 follows in
	/// the same instance, this flag makes it skip its introductory message.
	/// </summary>
	bool			doneScenario_ClearSeasideGrotto_;
	/// <summary>
	/// Requests raised by OpenGuild, OpenBazaar and OpenBattleLeague. LaunchScenario consumes each
	/// one once, starting the matching scene and clearing the request.
	/// </summary>
	bool			isOpenGuild_;
	bool			isOpenBazaar_;
	bool			isOpenBattleLeague_;
	
	/// <summary>
	/// Builds jobList in the order Enum.GetValues returns the PlayerJob values. Opening2's job
	/// listings and the Dungeon party check both follow that order.
	/// </summary>
	private EventNappar() {
		jobList = new List<PlayerJob>();
		// Cast<PlayerJob> is needed because Enum.GetValues returns an untyped Array.
		jobList.AddRange(System.Enum.GetValues(typeof(PlayerJob)).Cast<PlayerJob>());
	}

	/// <summary>
	/// Brings the scene in line with the saved progress flags. It caches objects found by name,
	/// hides spots and characters that are not yet unlocked, and enables the facility triggers
	/// whose window is open. Calling it again is harmless: cached objects are reused, and each
	/// visibility is recomputed from the flags.
	/// </summary>
	protected override void InitSituation() {
		// Only a true flag is copied, so a false flag leaves EventManager.disableWorldMap at
		// whatever value it already holds.
		if (EventFlag.Get("DisableWorldMap")) {
			EventManager.disableWorldMap = true;
		}
		
		// GameObject.Find only returns active objects, and several of these spots are deactivated
		// just below. Caching each reference while the field is still empty keeps that reference
		// usable on later calls.
		if (!Spot_dungeon_Nappar_SeasideGrotto) {
			Spot_dungeon_Nappar_SeasideGrotto = GameObject.Find("Spot_dungeon_Nappar_SeasideGrotto");
		}
		if (!Spot_dungeon_Nappar_SouthernShoreline) {
			Spot_dungeon_Nappar_SouthernShoreline = GameObject.Find("Spot_dungeon_Nappar_SouthernShoreline");
		}
		if (!Spot_dungeon_Nappar_TreasureIsland) {
			Spot_dungeon_Nappar_TreasureIsland = GameObject.Find("Spot_dungeon_Nappar_TreasureIsland");
		}
		if (!Spot_dungeon_Nappar_GhostShip) {
			Spot_dungeon_Nappar_GhostShip = GameObject.Find("Spot_dungeon_Nappar_GhostShip");
		}
		if (!Spot_dungeon_Nappar_SeabirdsRoost) {
			Spot_dungeon_Nappar_SeabirdsRoost = GameObject.Find("Spot_dungeon_Nappar_SeabirdsRoost");
		}
		// The spots unlock as a chain: SeasideGrotto needs Opening3, SouthernShoreline needs
		// ClearSeasideGrotto3, TreasureIsland needs ClearSouthernShoreline, GhostShip needs
		// ClearTreasureIsland, and SeabirdsRoost needs ClearGhostShip. This method only hides
		// spots and never shows them.
		if (!EventFlag.Get("Opening3") && Spot_dungeon_Nappar_SeasideGrotto) {
			Spot_dungeon_Nappar_SeasideGrotto.SetActive(false);
		}
		if (!EventFlag.Get("ClearSeasideGrotto3") && Spot_dungeon_Nappar_SouthernShoreline) {
			Spot_dungeon_Nappar_SouthernShoreline.SetActive(false);
		}
		if (!EventFlag.Get("ClearSouthernShoreline") && Spot_dungeon_Nappar_TreasureIsland) {
			Spot_dungeon_Nappar_TreasureIsland.SetActive(false);
		}
		if (!EventFlag.Get("ClearTreasureIsland") && Spot_dungeon_Nappar_GhostShip) {
			Spot_dungeon_Nappar_GhostShip.SetActive(false);
		}
		if (!EventFlag.Get("ClearGhostShip") && Spot_dungeon_Nappar_SeabirdsRoost) {
			Spot_dungeon_Nappar_SeabirdsRoost.SetActive(false);
		}
		
		if (!theHasty_) {
			GameObject obj = GameObject.Find("Townsman_TheHasty");
			if (obj) {
				theHasty_ = obj.GetComponent<Townsman>();
			}
		}
		// ClearSeabirdsRoost is checked before ClearSeasideGrotto, so TheHasty is visible only
		// after the grotto is cleared and before the roost is cleared. With neither flag set, he
		// is hidden.
		if (theHasty_) {
			if (EventFlag.Get("ClearSeabirdsRoost")) {
				theHasty_.SetActive(false);
			}
			else if (EventFlag.Get("ClearSeasideGrotto")) {
				theHasty_.SetActive(true);
			}
			else {
				theHasty_.SetActive(false);
			}
		}
		
		// The bag is hidden only on the call that first finds it. After that the cached field
		// skips this block, and visibility is left to the SeabirdsRoost scenes.
		if (!theHastysBag_) {
			GameObject obj = GameObject.Find("Nappar_bag");
			if (obj) {
				theHastysBag_ = obj.transform.parent.gameObject;
				theHastysBag_.SetActive(false);
			}
		}

		// Fills the inherited sailor_ field in the same way: a name lookup that runs only while
		// the field is empty.
		if (!sailor_) {
			GameObject obj = GameObject.Find("Townsman_Sailor");
			if (obj) {
				sailor_ = obj.GetComponent<Townsman>();
			}
		}

		if (!openGuild_) {
			openGuild_ = GameObject.Find("EventOpenGuild");
		}
		if (openGuild_) {
			// The guild trigger is active only while ClearSeasideGrotto is set and OpenGuild is
			// not. Finishing Scenario_OpenGuild therefore hides it on the next call.
			if (EventFlag.Get("ClearSeasideGrotto") && !EventFlag.Get("OpenGuild")) {
				openGuild_.SetActive(true);
			}
			else {
				openGuild_.SetActive(false);
			}
		}
		
		if (!openBazaar_) {
			openBazaar_ = GameObject.Find("EventOpenBazaar");
		}
		if (openBazaar_) {
			// The bazaar trigger has the same kind of window, from ClearTreasureIsland until
			// OpenBazaar.
			if (EventFlag.Get("ClearTreasureIsland") && !EventFlag.Get("OpenBazaar")) {
				openBazaar_.SetActive(true);
			}
			else {
				openBazaar_.SetActive(false);
			}
		}
		
		if (!openBattleLeague_) {
			openBattleLeague_ = GameObject.Find("EventOpenBattleLeague");
		}
		if (openBattleLeague_) {
			// A player who has already taken part in the battle league (a count above 0) gets
			// OpenBattleLeague set and uploaded here. The check below then keeps the trigger
			// hidden, so that player never sees the opening scene.
			if (!EventFlag.Get("OpenBattleLeague") && PlayerMng.GetInstance().MyPlayer.GetParticipateBattleLeague() > 0) {
				EventFlag.Set("OpenBattleLeague", true);
				EventFlag.Upload();
			}
			if (EventFlag.Get("ClearGhostShip") && !EventFlag.Get("OpenBattleLeague")) {
				openBattleLeague_.SetActive(true);
			}
			else {
				openBattleLeague_.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Installs three delegates on the town scene and sub-scene. Each is installed only when its
	/// slot is still null, so a repeat call keeps the first delegate. decidingSpot and
	/// decidingFloor return false to refuse the tap. eventOverrideSpot returns true when it has
	/// handled the spot itself.
	/// </summary>
	protected override void SetSpotCallback() {
		if (townScene_.decidingSpot == null) {
			townScene_.decidingSpot = delegate(SpotType spotType, string spotID) {
				switch (spotType) {
				case SpotType.Alchemist:
					// While the spot's own tutorial scene is running (scenarioState_ equals its
					// start name), entry is refused without a tip. At any other time before the
					// unlock flag is set, a not-ready tip explains the refusal.
					if (!EventFlag.Get("TutoAlchemist")) {
						if (scenarioState_ == "TutoAlchemist start") {
							return false;
						}
						else {
							BuBuTipsMessage("MES_Alchemist_notReady", null, 13, 3, true, true);
							return false;
						}
					}
					break;
				case SpotType.Blacksmith:
					if (!EventFlag.Get("TutoWorkShop")) {
						if (scenarioState_ == "TutoWorkShop start") {
							return false;
						}
						else {
							BuBuTipsMessage("MES_WorkShop_notReady", null, 13, 3, true, true);
							return false;
						}
					}
					break;
				case SpotType.Guild:
					if (!EventFlag.Get("OpenGuild")) {
						if (scenarioState_ == "OpenGuild start") {
							return false;
						}
						else {
							BuBuTipsMessage("MES_Guild_notReady", null, 13, 3, true, true);
							return false;
						}
					}
					// The first successful guild entry records VisitedGuild and uploads only that
					// flag. Later entries skip the write.
					if (!EventFlag.Get("VisitedGuild")) {
						EventFlag.Set("VisitedGuild", true);
						EventFlag.Upload("VisitedGuild");
					}
					break;
				case SpotType.Bazaar:
					if (!EventFlag.Get("OpenBazaar")) {
						if (scenarioState_ == "OpenBazaar start") {
							return false;
						}
						else {
							BuBuTipsMessage("MES_Bazaar_notReady", null, 13, 3, true, true);
							return false;
						}
					}
					break;
				case SpotType.BulletinBoard:
					if (!EventFlag.Get("OpenBattleLeague")) {
						if (scenarioState_ == "BattleLeague start") {
							return false;
						}
						else {
							BuBuTipsMessage("MES_BattleLeague_notReady", null, 13, 3, true, true);
							return false;
						}
					}
					break;
				case SpotType.GoodsShop:
					// The goods shop stays closed while TrainingPeriod is set.
					// Scenario_ClearSeasideGrotto clears that flag.
					if (EventFlag.Get("TrainingPeriod")) {
						BuBuTipsMessage("MES_ItemShop_notReady", null, 13, 3, true, true);
						return false;
					}
					break;
				case SpotType.HidingShop:
					if (!EventFlag.Get("OpenHidingShop")) {
						BuBuTipsMessage("MES_HidingShop_notReady", null, 13, 3, true, true);
						return false;
					}
					break;
				case SpotType.Dungeon:
					// Before SecondBattle, a dungeon may only be entered with a party that covers
					// every PlayerJob. The party's jobs are struck from a copy of jobList, and
					// whatever remains is what is missing.
					if (!EventFlag.Get("SecondBattle")) {
						int partyNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
						List<PlayerJob> list = new List<PlayerJob>(jobList);
						for (int i = 0; i < partyNum; i++) {
							PlayerJob job = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i).Job;
							// Remove drops a single occurrence, so two members with the same job
							// strike that job only once. Duplicates therefore leave a job still
							// listed as missing.
							if (list.Contains(job)) {
								list.Remove(job);
							}
						}
						// An empty list means every job is present, so the switch breaks and entry
						// is allowed by the final return true.
						if (list.Count == 0) {
							break;
						}
						// The key takes the missing count as a suffix, and the parameters are the
						// missing jobs' display names. For example, two missing jobs give
						// MES_Opening_memberNG_rest2 with two names.
						BuBuTipsMessage("MES_Opening_memberNG_rest" + list.Count.ToString(),
						     list.Select(x => TextMng.GetTextObj("MES_Job_" + x).GetDispText()).ToList(),
						     13, 3, true, true);
						return false;
					}
					else if (!EventFlag.Get("CautionTreasureIsland") && spotID == "dungeon_Nappar_TreasureIsland") {
						BuBuTipsMessage("MES_CautionTreasureIsland", null, 13, 3, true, true);
						EventFlag.Set("CautionTreasureIsland", true);
						EventFlag.Upload();
						return false;
					}
					break;
				}
				return true;
			};
		}

		// Floor limits apply only to dungeon_Nappar_SeasideGrotto, and every other dungeon returns
		// true. The sub-scene may be null, in which case no floor delegate is installed.
		if (townSeqObj_.GetTownSubScene() != null && townSeqObj_.GetTownSubScene().decidingFloor == null) {
			townSeqObj_.GetTownSubScene().decidingFloor = delegate(string dungeonID, int floor) {
				if (dungeonID == "dungeon_Nappar_SeasideGrotto") {
					// Before SecondBattle only floor 1 passes. For example, choosing floor 2 shows
					// MES_Opening_floorNG and returns false.
					if (!EventFlag.Get("SecondBattle")) {
						if (floor > 1) {
							BuBuTipsMessage("MES_Opening_floorNG", null, 13, 3, true, true);
							return false;
						}
					}
					else if (!EventFlag.Get("TutoAutoBattling") && !EventFlag.Get("TutoEquip")) {
						if (floor != 2) {
							BuBuTipsMessage("MES_AutoBattle_SecondFloor_please", null, 13, 3, true, true);
							return false;
						}
					}
					else if (!EventFlag.Get("TutoEquip") && floor > 2) {
						BuBuTipsMessage("MES_TutoSecondFloor_please", null, 13, 3, true, true);
						return false;
					}
				}
				return true;
			};
		}
		
		// Hands spot handling to SeasideGrottoDialogSelector, which claims only the grotto spot
		// and returns false for every other spot.
		if (townScene_.eventOverrideSpot == null) {
			townScene_.eventOverrideSpot = delegate(Vector3 spotPos, string spotID) {
				return SeasideGrottoDialogSelector(spotPos, spotID);
			};
		}
	}
	
	/// <summary>
	/// Decides what runs next, in a fixed priority: the auto-battle return scene, the main story
	/// chain, secondary armor, the tutorial chain, deferred armor notices, the world map tip, the
	/// friendship tutorial, facility openings, the TrueSeasideGrotto clear, and finally polling of
	/// the grotto selector. Each branch that starts a coroutine returns straight away, so at most
	/// one starts per call. Branches that start nothing may still replace the attendant's repeat
	/// message.
	/// </summary>
	protected override void LaunchScenario() {
    	// Fetched once and shared by every section below. Later sections can overwrite a
    	// repeatMessage set by earlier ones in the same call.
    	BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();

		// The return half of the auto-battle tutorial comes before everything else.
		// LaunchScenario_AttendantOnly sets TutoAutoBattling, and this scene closes the tutorial.
		if (!EventFlag.Get("TutoAutoBattleReturn") && EventFlag.Get("TutoAutoBattling")) {
			scenarioState_ = "TutoAutoBattleReturn start";
			EventManager.scenario.StartCoroutine(Scenario_TutoAutoBattleReturn());
			return;
		}
		
		// Main story chain. Because of the else-if order, only the first unfinished flag is
		// examined. That branch either starts its scene and returns, or falls through to the later
		// sections, at most after setting a repeat message.
		if (!isEndMainEvent_) {
		
			// Empty on purpose in its effect: until Opening3 is set, none of the story branches
			// below may run. The openings are started by the tutorial chain instead.
			if (!EventFlag.Get("Opening3")) {
			}
			else if (!EventFlag.Get("ClearSecondFloor")) {
				// ClearSecondFloor is set locally, without an upload, once the grotto's highest
				// reached floor is 2 or more. The next call then moves on to the grotto clear
				// check.
				if (myPlayerData_.GetDungeonHighestFloor("dungeon_Nappar_SeasideGrotto") >= 2) {
					EventFlag.Set("ClearSecondFloor", true);
				}
			}
			else if (!EventFlag.Get("ClearSeasideGrotto")) {
				// Either a recorded clear of the dungeon or the matching ...Test flag starts the
				// clear scene. The same pattern is used for each island below.
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Nappar_SeasideGrotto") > 0 || EventFlag.Get("ClearSeasideGrottoTest")) {
					scenarioState_ = "ClearSeasideGrotto start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSeasideGrotto());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSeasideGrotto1")) {
				// The first follow-up scene waits until FirstWorldMap is set.
				if (EventFlag.Get("FirstWorldMap")) {
					scenarioState_ = "ClearSeasideGrotto1 start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSeasideGrotto1());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSeasideGrotto2")) {
				scenarioState_ = "ClearSeasideGrotto2 start";
				EventManager.scenario.StartCoroutine(Scenario_ClearSeasideGrotto2());
				return;
			}
			else if (!EventFlag.Get("ClearSeasideGrotto3")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_ClearSeasideGrotto_BuBu_03repeat", null, -1, -1, true, true, true);
					};
				}
				// Only the repeat message is set until ClearSeasideGrotto_WatcherEnd appears.
				// Scenario_ClearSeasideGrotto2 sets ClearSeasideGrotto_Watcher, and the scene here
				// starts once the matching End flag is set.
				if (EventFlag.Get("ClearSeasideGrotto_WatcherEnd")) {
					scenarioState_ = "ClearSeasideGrotto3 start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSeasideGrotto3());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSouthernShoreline_Captain")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_SouthernShoreline_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Nappar_SouthernShoreline") > 0 || EventFlag.Get("ClearSouthernShorelineTest")) {
					scenarioState_ = "ClearSouthernShoreline start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSouthernShoreline());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSouthernShoreline")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_ClearSouthernShoreline_repeat", null, -1, -1, true, true, true);
					};
				}
				// The second half of the shoreline story waits for
				// ClearSouthernShoreline_CaptainEnd. Scenario_ClearSouthernShoreline sets the
				// Captain flag that precedes it.
				if (EventFlag.Get("ClearSouthernShoreline_CaptainEnd")) {
					scenarioState_ = "ClearSouthernShoreline2 start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSouthernShoreline2());
					return;
				}
			}
			else if (!EventFlag.Get("ClearTreasureIsland")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_TreasureIsland_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Nappar_TreasureIsland") > 0 || EventFlag.Get("ClearTreasureIslandTest")) {
					scenarioState_ = "ClearTreasureIsland start";
					EventManager.scenario.StartCoroutine(Scenario_ClearTreasureIsland());
					return;
				}
			}
			else if (!EventFlag.Get("ClearGhostShip")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_GhostShip_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Nappar_GhostShip") > 0 || EventFlag.Get("ClearGhostShipTest")) {
					scenarioState_ = "ClearGhostShip start";
					EventManager.scenario.StartCoroutine(Scenario_ClearGhostShip());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSeabirdsRoost_TheHasty")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_SeabirdsRoost_repeat", null, -1, -1, true, true, true);
					};
				}
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Nappar_SeabirdsRoost") > 0 || EventFlag.Get("ClearSeabirdsRoostTest")) {
					scenarioState_ = "ClearSeabirdsRoost start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSeabirdsRoost());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSeabirdsRoost")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_ClearSeabirdsRoost_repeat", null, -1, -1, true, true, true);
					};
				}
				// Runs on every call that reaches this step, so TheHasty and his bag are shown
				// again in the scene while the chain waits for ClearSeabirdsRoost_TheHastyEnd.
				InitScenario_ClearSeabirdsRoost2();
				if (EventFlag.Get("ClearSeabirdsRoost_TheHastyEnd")) {
					scenarioState_ = "ClearSeabirdsRoost2 start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSeabirdsRoost2());
					return;
				}
			}
			else {
				// Every story flag is set, so later calls skip this chain through the serialized
				// field.
				isEndMainEvent_ = true;
			}
		}
		
		// Secondary armor section, active from ClearSouthernShoreline until SecondaryArmor is set.
		// Owning the armor starts its scene. Otherwise the outcome is held in
		// doEquip_SecondaryArmor and acted on only after the tutorial chain has had its chance to
		// start a scene.
		bool doEquip_SecondaryArmor = false;
		if (!EventFlag.Get("ClearSouthernShoreline")) {
		}
		else if (!EventFlag.Get("SecondaryArmor")) {
			if (!EventUty.HaveEquipment(EventUty.GetSecondaryArmor())) {
				// Before the armor is marked ready, and while some recipe ingredient is missing,
				// the attendant lists the missing ingredients.
				if (!EventFlag.Get("SecondaryArmorReady") && !EventUty.IsPossessIngres(EventUty.GetEquipmentRecipe(EventUty.GetSecondaryArmor()))) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						List<string> mesParam = EventUty.NotPossessIngreMes(EventUty.GetEquipmentRecipe(EventUty.GetSecondaryArmor()));
						// num counts only the missing ingredient names. The armor name and at most
						// one hint are appended after them, so the message keys index parameters
						// from that count.
						int num = mesParam.Count;
						mesParam.Add(TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText());
						// Only the first hint that matches, in the order CottonBall, Cocoon,
						// LifeStone, IronOre, is appended. For example, missing Cocoon and IronOre
						// gives [Cocoon, IronOre, armor, Cocoon hint] with num 2, so
						// MES_SecondaryArmor_needIngre2 is shown. Matching compares display text,
						// not ingredient IDs.
						if (mesParam.Contains(TextMng.GetTextObj("MES_ingredient_CottonBall").GetDispText())) {
							mesParam.Add(TextMng.GetTextObj("MES_SecondaryArmor_ingredient_CottonBall").GetDispText());
						}
						else if (mesParam.Contains(TextMng.GetTextObj("MES_ingredient_Cocoon").GetDispText())) {
							mesParam.Add(TextMng.GetTextObj("MES_SecondaryArmor_ingredient_Cocoon").GetDispText());
						}
						else if (mesParam.Contains(TextMng.GetTextObj("MES_ingredient_LifeStone").GetDispText())) {
							mesParam.Add(TextMng.GetTextObj("MES_SecondaryArmor_ingredient_LifeStone").GetDispText());
						}
						else if (mesParam.Contains(TextMng.GetTextObj("MES_ingredient_IronOre").GetDispText())) {
							mesParam.Add(TextMng.GetTextObj("MES_SecondaryArmor_ingredient_IronOre").GetDispText());
						}
						// A num of 0 or above 3 matches no case, and no message is shown.
						switch (num) {
						case 1:
							mw.Message("MES_SecondaryArmor_needIngre1", mesParam, -1, -1, true, true, true);
							break;
						case 2:
							mw.Message("MES_SecondaryArmor_needIngre2", mesParam, -1, -1, true, true, true);
							break;
						case 3:
							mw.Message("MES_SecondaryArmor_needIngre3", mesParam, -1, -1, true, true, true);
							break;
						}
					};
				}
				else if (IsMakingEquipment()) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_SecondaryArmorReady_repeat2", new List<string>(new string[] {
							TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText()
						}), -1, -1, true, true, true);
					};
				}
				else {
					// Reached when the armor is neither owned nor in progress, and either
					// SecondaryArmorReady is set or every ingredient is held. The notice is shown
					// after the tutorial chain.
					doEquip_SecondaryArmor = true;
				}
			}
			else {
				scenarioState_ = "SecondaryArmor start";
				EventManager.scenario.StartCoroutine(Scenario_SecondaryArmor());
				return;
			}
		}
		
		// Tutorial chain. It works like the story chain: only the first unfinished flag is
		// examined, and it is skipped once isEndMainTutorial_ is set.
		if (!isEndMainTutorial_) {

			if (!EventFlag.Get("Opening1")) {
				// Clears any repeat message left by the story or armor sections before the very
				// first opening scene.
				bubuTips.repeatMessage = null;
				scenarioState_ = "Opening1 start";
				EventManager.scenario.StartCoroutine(Scenario_Opening1());
				return;
			}
			else if (!EventFlag.Get("Opening2")) {
				scenarioState_ = "Opening2 start";
				EventManager.scenario.StartCoroutine(Scenario_Opening2());
				return;
			}
			else if (!EventFlag.Get("Opening3")) {
				scenarioState_ = "Opening3 start";
				EventManager.scenario.StartCoroutine(Scenario_Opening3());
				return;
			}
			else if (!EventFlag.Get("TutoClearFloor")) {
				// scenarioState_ is set to the waiting name first, so the spot callbacks can tell
				// that this step is pending even though no scene starts.
				scenarioState_ = "TutoClearFloor wait";
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_Opening_startAdventure_repeat", new List<string>(new string[] {
							TextMng.GetTextObj("MES_ingredient_Cocoon").GetDispText(), 
						}), -1, -1, true, true, true);
					};
				}
				// SecondBattle, a flag this class only reads, starts the floor-clear scene.
				if (EventFlag.Get("SecondBattle")) {
					scenarioState_ = "TutoClearFloor start";
					EventManager.scenario.StartCoroutine(Scenario_TutoClearFloor());
					return;
				}
			}
			else if (!EventFlag.Get("TutoSecondFloor") && !EventFlag.Get("ClearSecondFloor")) {
				scenarioState_ = "TutoSecondFloor start";
				EventManager.scenario.StartCoroutine(Scenario_TutoSecondFloor());
				return;
			}
			else if (!EventFlag.Get("ClearSecondFloor")) {
				scenarioState_ = "ClearSecondFloor wait";
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_TutoSecondFloor_repeat", null, -1, -1, true, true, true);
					};
				}
				
				// A loss on the second floor is reported once. The flag is cleared and uploaded
				// right away, so the next call shows only the repeat message.
				if (EventFlag.Get("LoseSecondFloor")) {
					EventManager.scenario.StartCoroutine(Scenario_Message("MES_TutoSecondFloor_lose"));
					EventFlag.Set("LoseSecondFloor", false);
					EventFlag.Upload("LoseSecondFloor");
					return;
				}
			}
			else if (!EventFlag.Get("TutoLevelUp")) {
				scenarioState_ = "TutoLevelUp wait";
				// The level-up scene needs level 2 or higher in the current job, and the secondary
				// equipment must be craftable. The TutoWorkShopNotGoTest flag forces the other
				// path.
				if (myPlayerData_.GetLevel(myPlayerData_.Job) >= 2 && EventUty.CanMakeSecondaryEquipment() && !EventFlag.Get("TutoWorkShopNotGoTest")) {
					scenarioState_ = "TutoLevelUp start";
					EventManager.scenario.StartCoroutine(Scenario_TutoLevelUp());
					return;
				}
				else {
					// The not-go notice is started only while TutoWorkShopNotGo is unset. Once it
					// is set, the else branch just keeps the same text as the repeat message.
					if (!EventFlag.Get("TutoWorkShopNotGo")) {
						EventManager.scenario.StartCoroutine(Scenario_Message("MES_Tuto_WorkShop_NotGo", null, "TutoWorkShopNotGo"));
					
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_Tuto_WorkShop_NotGo", null, -1, -1, true, true, true);
							};
						}
						return;
					}
					else {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_Tuto_WorkShop_NotGo", null, -1, -1, true, true, true);
							};
						}
					}
				}
			}
			else if (!EventFlag.Get("TutoWorkShop")) {
				scenarioState_ = "TutoWorkShop wait";
				// The workshop walk-through starts as soon as the secondary equipment can be made.
				if (EventUty.CanMakeSecondaryEquipment()) {
					scenarioState_ = "TutoWorkShop start";
					EventManager.scenario.StartCoroutine(Scenario_TutoWorkShop());
					return;
				}
			}
			else if (!EventFlag.Get("TutoWorkShopMaking")) {
				scenarioState_ = "TutoWorkShopMaking wait";
				// Owning the item, or having it already finished in the slot, marks this step and
				// its Skip flag done without uploading. Scenario_TutoWorkShopComplete then leaves
				// out its announcement.
				if (EventUty.HaveSecondaryEquipment()) {
					EventFlag.Set("TutoWorkShopMaking", true);
					EventFlag.Set("TutoWorkShopMakingSkip", true);
				}
				else if (IsMakingEquipment()) {
					scenarioState_ = "TutoWorkShopMaking start";
					EventManager.scenario.StartCoroutine(Scenario_TutoWorkShopMaking());
					return;
				}
				else if (IsMakedEquipment()) {
					EventFlag.Set("TutoWorkShopMaking", true);
					EventFlag.Set("TutoWorkShopMakingSkip", true);
				}
				else {
					if (bubuTips) {
						bubuTips.repeatMessage = delegate(MessageWindow mw) {
							mw.Message("MES_Tuto_WorkShop_toMake", new List<string>(new string[] {
								TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
							}), -1, -1, true, true, true);
						};
					}
				}
			}
			else if (!EventFlag.Get("TutoWorkShopComplete")) {
				scenarioState_ = "TutoWorkShopComplete wait";
				// While HaveAnySecondaryEquipment returns string.Empty, the step waits. Any other
				// return starts the completion scene.
				if (EventUty.HaveAnySecondaryEquipment() == string.Empty) {
					// TutoWorkShopNotWait, set when the player picks the second choice in
					// Scenario_TutoWorkShopMaking, selects which reminder text is used.
					if (EventFlag.Get("TutoWorkShopNotWait")) {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_Tuto_WorkShop_reduction_02", new List<string>(new string[] {
									TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
								}), -1, -1, true, true, true);
							};
						}
					}
					else {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_Tuto_WorkShop_Making", new List<string>(new string[] {
									TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
								}), -1, -1, true, true, true);
							};
						}
					}
					
					// A finished item in the blacksmith slot overrides the reminder just set. The
					// "made" notice plays once per instance, guarded by
					// isInformed_MakedEquipment_.
					if (IsMakedEquipment()) {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_Tuto_WorkShop_makedRepeat", null, -1, -1, true, true, true);
							};
							if (!isInformed_MakedEquipment_) {
								EventManager.scenario.StartCoroutine(Scenario_Message("MES_Tuto_WorkShop_makedRepeat"));
								isInformed_MakedEquipment_ = true;
								return;
							}
						}
					}
				}
				else {
					scenarioState_ = "TutoWorkShopComplete start";
					EventManager.scenario.StartCoroutine(Scenario_TutoWorkShopComplete());
					return;
				}
			}
			else if (!EventFlag.Get("TutoEquip")) {
				scenarioState_ = "TutoEquip wait";
				// The repeat message names the job that can equip the item the player holds. The
				// text is built each time the delegate runs.
				if (!EventUty.HaveSecondaryEquipment()) {
					if (bubuTips) {
						bubuTips.repeatMessage = delegate(MessageWindow mw) {
							PlayerJob job = EventUty.GetJobSecondaryEquipment(EventUty.HaveAnySecondaryEquipment());
							mw.Message("MES_Tuto_WorkShopComplete_notEquip_repeat", new List<string>(new string[] {
								TextMng.GetTextObj("MES_Job_" + job.ToString()).GetDispText(),
								TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
							}), -1, -1, true, true, true);
						};
					}
				}
				else {
					scenarioState_ = "TutoEquip start";
					EventManager.scenario.StartCoroutine(Scenario_TutoEquip());
					return;
				}
			}
			else if (!EventFlag.Get("ClearSeasideGrotto")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_SeasideGrotto_repeat", null, -1, -1, true, true, true);
					};
				}
			}
			else if (!EventFlag.Get("TutoAlchemist")) {
				// The alchemist tutorial waits for TreasureIsland4F, a flag this class only reads.
				if (EventFlag.Get("TreasureIsland4F")) {
					scenarioState_ = "TutoAlchemist start";
					EventManager.scenario.StartCoroutine(Scenario_TutoAlchemist());
					return;
				}
			}
			else if (!EventFlag.Get("TutoAlchemist2")) {
				// Holding Holy Water completes this step's scene first. Without it, a player who
				// has the extract but no droplet hears the droplet hint once, since
				// TutoAlchemist_OceanDroplet guards it.
				if (EventUty.GetConsumableNum("consumable_HolyWater") > 0) {
					scenarioState_ = "TutoAlchemist2 start";
					EventManager.scenario.StartCoroutine(Scenario_TutoAlchemist2());
					return;
				}
				else if (!EventFlag.Get("TutoAlchemist_OceanDroplet") && EventUty.GetIngredientNum("ingredient_HolyExtract") > 0
					&& EventUty.GetIngredientNum("ingredient_OceanDroplet") <= 0) {
					scenarioState_ = "TutoAlchemist2 start";
					// Reuses the TutoAlchemist2 start state name for the droplet hint scene.
					EventManager.scenario.StartCoroutine(Scenario_TutoAlchemist_OceanDroplet());
					return;
				}
				else {
					// Otherwise the reminder follows the alchemist slot: in progress, finished
					// (with a one-time notice), or not yet started.
					if (IsMakingConsumableItem()) {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_TutoAlchemist_makingRepeat", null, -1, -1, true, true, true);
							};
						}
					}
					else if (IsMakedConsumableItem()) {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_TutoAlchemist_makedRepeat", null, -1, -1, true, true, true);
							};
							if (!isInformed_MakedConsumableItem_) {
								EventManager.scenario.StartCoroutine(Scenario_Message("MES_TutoAlchemist_makedRepeat"));
								isInformed_MakedConsumableItem_ = true;
								return;
							}
						}
					}
					else {
						if (bubuTips) {
							bubuTips.repeatMessage = delegate(MessageWindow mw) {
								mw.Message("MES_TutoAlchemist_repeat", null, -1, -1, true, true, true);
							};
						}
					}
				}
			}
			else if (!EventFlag.Get("TutoConsumableItem")) {
				if (bubuTips) {
					bubuTips.repeatMessage = delegate(MessageWindow mw) {
						mw.Message("MES_ItemUsage_repeat", null, -1, -1, true, true, true);
					};
				}
				// Selecting at least one Holy Water completes the item tutorial here, without a
				// separate scene. The follow-up message runs only when the attendant has a
				// BuBuTips component.
				if (EventUty.GetSelectedConsumableNum("consumable_HolyWater") > 0) {
					EventFlag.Set("TutoConsumableItem", true);
					EventFlag.Upload("TutoConsumableItem");
					if (bubuTips) {
						EventManager.scenario.StartCoroutine(Scenario_Message("MES_ItemUsage2"));
						return;
					}
				}
			}
			else {
				// Every tutorial flag is set, so later calls skip the chain.
				isEndMainTutorial_ = true;
			}
		}
		
		if (doEquip_SecondaryArmor) {
			// When the armor is finished in the blacksmith slot, the notice plays once through
			// isInformed_MakedArmor_.
			if (IsMakedEquipment()) {
				bubuTips.repeatMessage = delegate(MessageWindow mw) {
					mw.Message("MES_SecondaryArmorReady_repeat3", null, -1, -1, true, true, true);
				};
				if (!isInformed_MakedArmor_) {
					EventManager.scenario.StartCoroutine(Scenario_Message("MES_SecondaryArmorReady_repeat3"));
					isInformed_MakedArmor_ = true;
					return;
				}
			}
			else {
				bubuTips.repeatMessage = delegate(MessageWindow mw) {
					mw.Message("MES_SecondaryArmorReady_repeat", new List<string>(new string[] {
						TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText()
					}), -1, -1, true, true, true);
				};
				// The "armor ready" message plays once per save, because SecondaryArmorReady is
				// persisted and uploaded.
				if (!EventFlag.Get("SecondaryArmorReady")) {
					EventManager.scenario.StartCoroutine(Scenario_Message("MES_SecondaryArmorReady", new List<string>(new string[] {
						TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText()
					})));
					EventFlag.Set("SecondaryArmorReady", true);
					EventFlag.Upload("SecondaryArmorReady");
					return;
				}
				
			}
		}

		// ワールドマップ
		if (!EventManager.disableWorldMap && !EventFlag.Get("FirstWorldMap")) {
			bubuTips.repeatMessage = delegate(MessageWindow mw) {
				EventManager.scenario.StartCoroutine(Scenario_Message("MES_ClearSeasideGrotto_worldMap_repeat"));
			};
		}

		// 好感度
		if (!EventFlag.Get("TutoFriendship") && EventFlag.Get("ClearSouthernShoreline") && (int)EventUty.GetHighestFriendshipInFollow() >= (int)FriendshipLevel.Bronze) {
			scenarioState_ = "TutoFriendship start";
			EventManager.scenario.StartCoroutine(Scenario_TutoFriendship());
			return;
		}
		
		// ギルドOPEN
		if (isOpenGuild_ && !EventFlag.Get("OpenGuild")) {
			scenarioState_ = "OpenGuild start";
			EventManager.scenario.StartCoroutine(Scenario_OpenGuild());
			isOpenGuild_ = false;
			return;
		}
		
		// バザールOPEN
		if (isOpenBazaar_ && !EventFlag.Get("OpenBazaar")) {
			scenarioState_ = "OpenBazaar start";
			EventManager.scenario.StartCoroutine(Scenario_OpenBazaar());
			isOpenBazaar_ = false;
			return;
		}
		
		// バトルリーグOPEN
		if (isOpenBattleLeague_ && !EventFlag.Get("OpenBattleLeague")) {
			scenarioState_ = "OpenBattleLeague start";
			EventManager.scenario.StartCoroutine(Scenario_OpenBattleLeague());
			isOpenBattleLeague_ = false;
			return;
		}
		
		// スペシャルなダンジョンのクリアシーン
		if (!EventFlag.Get("ClearTrueSeasideGrotto")) {
			// A recorded clear of TrueSeasideGrotto, or its Test flag, plays that clear scene
			// once, guarded by ClearTrueSeasideGrotto.
			if (myPlayerData_.GetDungeonClearTimes("dungeon_Nappar_TrueSeasideGrotto") > 0 || EventFlag.Get("ClearTrueSeasideGrottoTest")) {
				scenarioState_ = "ClearTrueSeasideGrotto start";
				EventManager.scenario.StartCoroutine(Scenario_ClearTrueSeasideGrotto());
				return;
			}
		}
		
		{
			// Reached only when nothing above returned. It reads the outcome of a grotto selector
			// dialog opened through eventOverrideSpot.
			SeasideGrottoDialogResult();
		}
	}
	
	/// <summary>
	/// Launch path used when only the attendant is present. It starts the auto-battle tutorial
	/// once, then sets a repeat message until the return scene in LaunchScenario sets
	/// TutoAutoBattleReturn.
	/// </summary>
	protected override void LaunchScenario_AttendantOnly() {
		if (!EventFlag.Get("TutoAutoBattling")) {
			scenarioState_ = "TutoAutoBattling start";
			EventManager.scenario.StartCoroutine(Scenario_TutoAutoBattling());
			return;
		}
		else if (!EventFlag.Get("TutoAutoBattleReturn")) {
			BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
			if (bubuTips) {
				bubuTips.repeatMessage = delegate(MessageWindow mw) {
					mw.Message("MES_TutoAutoBattling_repeat", null, -1, -1, true, true, true);
				};
			}
		}
		
		{
			SeasideGrottoDialogResult();
		}
	}
	
	/// <summary>
	/// First opening scene. It locks the world map, auto battle and upper equipment purchases, then
	/// walks the attendant through a scripted path. Twice it pauses until the avatar walks into
	/// this event object.
	/// </summary>
	private IEnumerator Scenario_Opening1() {
		InitScenario();
		
		// Upload sends these locks along with the scene's other flags. Later scenes clear
		// DisableAutoBattle, CannotBuyUpperEquip and DisableWorldMap one by one.
		EventFlag.Set("DisableWorldMap", true);
		EventManager.disableWorldMap = true;
		EventFlag.Set("DisableAutoBattle", true);
		EventFlag.Set("CannotBuyUpperEquip", true);
		EventFlag.Upload();
		
		EventManager.SetTownOperate(false);

		scrollBg_.SetPinchRatio(0.8f * GameConst.scaleByScreenInch);
		scrollBg_.SetScrollPos(new Vector2(150, -600));
		// Keeps avatars out of this rectangle for the length of the scene. The exclusion is lifted
		// at the end, before Opening1 is set.
		AvatarController.ExcludeFrom(Rect.MinMaxRect(-170, -850, 480, -180));
		
		myAvatar_.transform.localPosition = myAvatarPos_[0].transform.localPosition;
		myAttendant_.transform.localPosition = myAttendantPos_[0].transform.localPosition;
		
		myAttendant_.AutoAttendant(false);
		myAttendant_.Walk(myAttendantPos_[1].transform.localPosition, true);
		
		// The fifth argument here is false, unlike most calls. The attendant's walk and this
		// message overlap, and the scene waits for the arrival first, then for the message.
		mw_.Message("MES_Opening_BuBu01", null, -1, -1, true, false, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		
		mw_.inCamera = true;
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
		while (!mw_.isEnd) {
			yield return null;
		}
		myAttendant_.Walk(myAttendantPos_[0].transform.localPosition, true);
		
		scrollBg_.MovePinchRatio(GameConst.scaleByScreenInch, 2.5f);
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(new Vector2(158, -350), 2.5f);

		while (!myAttendant_.isArrived) {
			yield return null;
		}
		yield return new WaitForSeconds(1f);
		myAttendant_.Walk(myAttendantPos_[2].transform.localPosition, true);
		
		SoundManager.Play("SP01");
		mw_.Message("MES_Opening_BuBu02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		// Reset the entry flag before moving this object onto the attendant. That way only a fresh
		// entry by the avatar, with control unlocked, ends the wait.
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;

		EventManager.SetTownOperate(true);
		while (!isEnterMyAvatar_) {
			yield return null;
		}
		EventManager.SetTownOperate(false);
		myAvatar_.StopWalking();
		townScene_.CancelDialog();
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);

		SoundManager.Play("SP01");
		mw_.Message("MES_Opening_BuBu03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		myAttendant_.Walk(myAttendantPos_[3].transform.localPosition, true);
		
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(new Vector2(0, -150), 2f);

		while (!myAttendant_.isArrived) {
			yield return null;
		}
		myAttendant_.Walk(myAttendantPos_[4].transform.localPosition, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		// A short pause between the attendant's back-and-forth walks.
		yield return new WaitForSeconds(0.2f);
		myAttendant_.Walk(myAttendantPos_[3].transform.localPosition, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;
		
		EventManager.SetTownOperate(true);
		myAvatar_.StopWalking();
		while (!isEnterMyAvatar_) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		myAvatar_.StopWalking();
		townScene_.CancelDialog();
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
		// Waits for the scroll to finish, so the message appears over the attendant's final
		// position.
		while (scrollBg_.isMovingScrollPos) {
			yield return null;
		}

		SoundManager.Play("SP01");
		mw_.Message("MES_Opening_BuBu04", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		AvatarController.ExcludeFrom(false);
		
		EventFlag.Set("Opening1", true);
		EventFlag.Upload();
		// Flags are uploaded before termination is requested. The next LaunchScenario call then
		// moves on to Opening2.
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Party-forming opening. The second member must have a job different from the player's.
	/// Members three and four must differ from everyone before them. Wrong picks are deleted from
	/// the party and the wait resumes.
	/// </summary>
	private IEnumerator Scenario_Opening2() {
		InitScenario();

		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		myAttendant_.StopWalking();
		townScene_.FollowingCamera(true);
		
		List<string> jobMsgs;
		// Lists the player's own job first, then every other job in jobList order.
		jobMsgs = jobList.Where(x => x != myPlayerData_.Job).Select(x => TextMng.GetTextObj("MES_Job_" + x).GetDispText()).ToList();
		jobMsgs.Insert(0, TextMng.GetTextObj("MES_Job_" + myPlayerData_.Job).GetDispText());
		mw_.Message("MES_Opening_BuBu07", jobMsgs, -1, -1, true, true, true);
		
		while (!mw_.isEnd) {
			yield return null;
		}

		EventManager.SetTownOperate(true);
		scrollBg_.MoveScrollPos(false);
		myAttendant_.AutoAttendant(true);
		
		// 取り決め完了まで繰り返すメッセージ設定
		BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
		// The repeat message adapts to party size. With 1 or fewer members it repeats the full
		// list. With 2 or 3 it uses a key suffixed with the count and lists the jobs still free;
		// for example, 2 members give MES_Opening_BuBu07_repeat2. With 4 or more it shows nothing.
		if (bubuTips) {
			bubuTips.repeatMessage = delegate(MessageWindow mw) {
				int nappingMemberNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
				if (nappingMemberNum <= 1) {
					jobMsgs = jobList.Where(x => x != myPlayerData_.Job).Select(x => TextMng.GetTextObj("MES_Job_" + x).GetDispText()).ToList();
					jobMsgs.Insert(0, TextMng.GetTextObj("MES_Job_" + myPlayerData_.Job).GetDispText());
					mw.Message("MES_Opening_BuBu07_repeat1", jobMsgs, -1, -1, true, true, true);
				}
				else if (nappingMemberNum < 4) {
					List<PlayerJob> availableJobs = new List<PlayerJob>(jobList);
					for (int i = 0; i < nappingMemberNum; i++) {
						availableJobs.Remove(PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i).Job);
					}
					jobMsgs = availableJobs.Select(x => TextMng.GetTextObj("MES_Job_" + x).GetDispText()).ToList();
					mw.Message("MES_Opening_BuBu07_repeat" + nappingMemberNum.ToString(), jobMsgs, -1, -1, true, true, true);
				}
			};
		}

		// ２人目以降の選別
		PlayerData playerData;
		// Waits for a second member. A member whose job equals the player's is deleted and the
		// wait starts over. Any other job passes, and the loop breaks.
		while (true) {
			
			while (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() < 2) {
				yield return null;
			}
			
			playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(1);
			if (myPlayerData_.Job == playerData.Job) {

				EventManager.SetTownOperate(false);
				townScene_.FollowingCamera(true);
				SoundManager.Play("SP01");
				mw_.Message("MES_Opening_BuBu08_Job_bad", new List<string>(new string[] {
					TextMng.GetTextObj("MES_Job_" + myPlayerData_.Job).GetDispText()
				}), -1, -1, true, true, true);
				
				while (!mw_.isEnd) {
					yield return null;
				}
				
				// This message is started without waiting for it to end, so control is handed back
				// while it is still shown.
				mw_.Message("MES_Opening_BuBu08_bad", null, -1, -1, true, true, true);

				EventManager.SetTownOperate(true);
				scrollBg_.MoveScrollPos(false);
				PlayerMng.GetInstance().PartyPlayers.DeletePlayer(playerData);
			}
			else {
				EventManager.SetTownOperate(false);
				townScene_.FollowingCamera(true);
				SoundManager.Play("SP01");
				mw_.Message("MES_Opening_BuBu08", new List<string>(new string[] {
					TextMng.GetTextObj("MES_Job_" + playerData.Job).GetDispText()
				}), -1, -1, true, true, true);
				
				while (!mw_.isEnd) {
					yield return null;
				}
				
				// The next prompt lists the jobs not yet taken by the player or the accepted
				// second member.
				jobMsgs = jobList.Where(x => x != myPlayerData_.Job && x != playerData.Job).Select(x => TextMng.GetTextObj("MES_Job_" + x).GetDispText()).ToList();
				mw_.Message("MES_Opening_BuBu09", jobMsgs, -1, -1, true, true, true);

				while (!mw_.isEnd) {
					yield return null;
				}

				EventManager.SetTownOperate(true);
				scrollBg_.MoveScrollPos(false);
				break;
			}
		}
		
		// i is the index being validated. While no member exists at index i, the loop waits. If
		// removals drop the count below i, i falls to the count and validation resumes there.
		// Example: own Warrior, a Mage at index 1, and a second Mage joining at index 2; it
		// matches index 1, is deleted, and the loop waits again at i = 2. The loop exits once
		// indices 2 and 3 both pass.
		for (int i = 2; i < 4;) {
			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			if (playerNum <= i) {
				if (playerNum < i) {
					i = playerNum;
				}
				yield return null;
				continue;
			}
			
			bool isDouble = false;
			PlayerData playerCheck = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
			// Compares against every earlier member, including the player at index 0.
			for (int j = 0; j < i; j++) {
				if (playerCheck.Job == PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(j).Job) {
					isDouble = true;
				}
			}
			if (isDouble) {
				EventManager.SetTownOperate(false);
				townScene_.FollowingCamera(true);
				SoundManager.Play("SP01");
				mw_.Message("MES_Opening_BuBu10_bad", new List<string>(new string[] {TextMng.GetTextObj("MES_Job_" + playerCheck.Job).GetDispText()}), -1, -1, true, true, true);

				while (!mw_.isEnd) {
					yield return null;
				}

				EventManager.SetTownOperate(true);
				scrollBg_.MoveScrollPos(false);
				
				PlayerMng.GetInstance().PartyPlayers.DeletePlayer(playerCheck);
			}
			else {
				i++;
			}
		}
		EventManager.SetTownOperate(false);
		townScene_.FollowingCamera(true);
		SoundManager.Play("SP01");
		mw_.Message("MES_Opening_BuBu_complete", null, -1, -1, true, true, true);

		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventManager.SetTownOperate(true);
		scrollBg_.MoveScrollPos(false);

		// 取り決め完了テキスト切り替え
		if (bubuTips) {
			bubuTips.repeatMessage = null;
		}

		// タップして再開！
		EventManager.SetTownOperate(true);
		// Resets touchCount, then waits for a fresh tap on the attendant before continuing.
		// Without BuBuTips the wait is skipped.
		if (bubuTips) {
			bubuTips.touchCount = 0;
			while (bubuTips.touchCount == 0) {
				yield return null;
			}
		}
		
		EventManager.SetTownOperate(false);
		townScene_.CancelDialog();
		townScene_.FollowingCamera(true);

		// Starts true and turns false if any party member other than the player's avatar is
		// missing from the player's followings. A party of only the player gives the OK message.
		bool isFollowed = true;
		foreach (string playerID in PlayerMng.GetInstance().PartyPlayers.GetPlayerIDList()) {
			if (playerID != myAvatar_.playerID && !FollowData.Follow.IsContainedInMyFollowings(playerID)) {
				isFollowed = false;
			}
		}
		if (isFollowed) {
			mw_.Message("MES_Opening_BuBu_followOK", null, -1, -1, true, true, true);
		}
		else {
			mw_.Message("MES_Opening_BuBu_followNG", null, -1, -1, true, true, true);
		}
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("Opening2", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Third opening scene. It sends the player to the grotto entrance by moving this event object
	/// to grottoPos_, shows the grotto spot once the player arrives, and sets Opening3.
	/// </summary>
	private IEnumerator Scenario_Opening3() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		mw_.Message("MES_Opening_BuBu05", null, -1, -1, true, true, true);

		while (!mw_.isEnd) {
			yield return null;
		}
		
		{
			BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
			if (bubuTips) {
				bubuTips.repeatMessage = delegate(MessageWindow mw) {
					mw_.Message("MES_Opening_BuBu05", null, -1, -1, true, true, true);
				};
			}
		}
		
		EventManager.SetTownOperate(true);
		scrollBg_.MoveScrollPos(false);
		// Hands the attendant back to automatic following before the player walks off.
		myAttendant_.AutoAttendant();
		isEnterMyAvatar_ = false;
		
		this.transform.localPosition = grottoPos_.transform.localPosition;
		while (!isEnterMyAvatar_) {
			yield return null;
		}

		{
			BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
			if (bubuTips) {
				bubuTips.repeatMessage = null;
			}
		}
		EventManager.SetTownOperate(false);
		myAvatar_.StopWalking();
		townScene_.CancelDialog();
		townScene_.FollowingCamera(true);
		
		SoundManager.Play("SP01");
		mw_.Message("MES_Opening_BuBu06", new List<string>(new string[] {
			TextMng.GetTextObj("MES_ingredient_Cocoon").GetDispText(),
			TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText(),
		}), -1, -1, true, true, true);
		
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// InitSituation hid this spot while Opening3 was unset, so it is shown here at the moment
		// the flag is set.
		if (Spot_dungeon_Nappar_SeasideGrotto) {
			Spot_dungeon_Nappar_SeasideGrotto.SetActive(true);
		}
		
		EventFlag.Set("Opening3", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Plays after SecondBattle. The party is placed at the grotto start and the attendant walks a
	/// short path. The scene then re-enables auto battle along with TutoClearFloor.
	/// </summary>
	private IEnumerator Scenario_TutoClearFloor() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		StartPosition.SetPosPartyByGameObject("StartPos_SeasideGrotto");
		myAttendant_.AutoAttendant(false);
		mw_.Message("MES_Tuto_ClearFloor_01", null, -1, -1, true, true, true);

		GameObject posObj = GameObject.Find("bubu_pos10");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		
		// The avatar starts walking one second after the attendant, so the attendant leads.
		yield return new WaitForSeconds(1f);
		
		posObj = GameObject.Find("player_pos10");
		if (posObj) {
			myAvatar_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		yield return new WaitForSeconds(0.2f);
		
		posObj = GameObject.Find("bubu_pos11");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		while (!mw_.isEnd) {
			yield return null;
		}
		
		myAttendant_.AutoAttendant(true);
		
		EventFlag.Set("TutoClearFloor", true);
		EventFlag.Set("DisableAutoBattle", false);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Church walkthrough. Choice 0 ends with a message and requests termination. Any other choice
	/// guides the player to StartPos_Church first. Both paths set TutoChurch.
	/// </summary>
	private IEnumerator Scenario_TutoChurch() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		
		myAttendant_.AutoAttendant(false);
		myAttendant_.StopWalking();
		townScene_.FollowingCamera(true);
		
		mw_.Message("MES_Tuto_Church_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		// The choice bubble is anchored on the avatar, and the anchor is moved back to the
		// attendant afterwards. Every selector in this class follows this pattern.
		mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
		mw_.Selector(string.Empty, null, "MES_Tuto_Church_Choices", true, true);
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAvatar_.transform.localPosition, 1f);
		while (!mw_.isEnd) {
			yield return null;
		}
		mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
		
		if (mw_.dlgResult == DialogWindow.DlgResult.Choice_0) {
			mw_.Message("MES_Tuto_Church_Yes_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			requestTermScenario_ = true;
		}
		else {
			mw_.Message("MES_Tuto_Church_No_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			// With control unlocked but touches on objects forbidden, the player can only walk.
			// The avatar's entry into this object ends the wait.
			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);
			mw_.Message("MES_Tuto_Church_No_02", null, 0, 0, false, true, true);
			
			GameObject posObj = GameObject.Find("StartPos_Church");
			if (posObj) {
				myAttendant_.AutoAttendant(false);
				myAttendant_.Walk(posObj.transform.localPosition, true);
			}
			while (!myAttendant_.isArrived) {
				yield return null;
			}
			isEnterMyAvatar_ = false;
			this.transform.localPosition = myAttendant_.transform.localPosition;
			while (!isEnterMyAvatar_) {
				yield return null;
			}
			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			
			mw_.Message("MES_Tuto_Church_No_03", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		myAttendant_.AutoAttendant(true);
		
		EventManager.SetTownOperate(true);
		
		EventFlag.Set("TutoChurch", true);
		EventFlag.Upload();
	}

	/// <summary>
	/// Plays the second-floor tip once and sets TutoSecondFloor. The floor limits in decidingFloor
	/// are based on the other flags.
	/// </summary>
	private IEnumerator Scenario_TutoSecondFloor() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		townScene_.FollowingCamera(true);
		
		mw_.Message("MES_TutoSecondFloor", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoSecondFloor", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Level-up tip. It first clears the "workshop not ready" repeat message set while this step
	/// was waiting.
	/// </summary>
	private IEnumerator Scenario_TutoLevelUp() {
		InitScenario();
		
		BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
		if (bubuTips) {
			bubuTips.repeatMessage = null;
		}
		
		EventManager.SetTownOperate(false);
		mw_.Message("MES_Tuto_LevelUp", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoLevelUp", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Leads the player to the blacksmith, explains what to make, and clears TrainingPeriodDrop as
	/// it sets TutoWorkShop.
	/// </summary>
	private IEnumerator Scenario_TutoWorkShop() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		mw_.Message("MES_Tuto_WorkShop_Go", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		GameObject posObj = GameObject.Find("bubu_pos_workshop");
		if (posObj) {
			myAttendant_.AutoAttendant(false);
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		yield return new WaitForSeconds(1f);

		EventManager.SetTownOperate(true);
		townScene_.SetForbidTouchObject(true);
		SoundManager.Play("SP01");
		// A non-blocking hint (position 0,0 with the fourth argument false) stays shown while the
		// player walks to the workshop.
		mw_.Message("MES_Tuto_WorkShop_Go_02", null, 0, 0, false, true, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;
		while (!isEnterMyAvatar_) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		townScene_.SetForbidTouchObject(false);
		myAvatar_.StopWalking();
		
		SoundManager.Play("SP01");
		mw_.Message("MES_Tuto_WorkShop_Go_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		mw_.Message("MES_Tuto_WorkShop_toMake", new List<string>(new string[] {
			TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
		}), -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		myAttendant_.AutoAttendant();

		EventFlag.Set("TrainingPeriodDrop", false);
		EventFlag.Set("TutoWorkShop", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// True only while slot 1 of the Nappar blacksmith's synthesis queue is in the Processing
	/// state. IsMakedEquipment checks the same slot for Processed, so at most one of the two is
	/// true at any moment.
	/// </summary>
	bool IsMakingEquipment() {
		SynthesisState state = ShopDataHelper.GetShopSlotSynthesisState(TownType.Nappar, SpotType.Blacksmith, SynthesisType.Synthesis, 1);
		if (state == SynthesisState.Processing) {
			return true;
		}
		return false;
	}
	bool IsMakedEquipment() {
		SynthesisState state = ShopDataHelper.GetShopSlotSynthesisState(TownType.Nappar, SpotType.Blacksmith, SynthesisType.Synthesis, 1);
		if (state == SynthesisState.Processed) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Plays once an item is being made. The player's choice decides whether the reduction present
	/// is given with a follow-up message. Both paths mark TutoWorkShopMaking.
	/// </summary>
	private IEnumerator Scenario_TutoWorkShopMaking() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		SoundManager.Play("SP01");
		mw_.Message("MES_Tuto_WorkShop_Making", new List<string>(new string[] {
			TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
		}), -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
		mw_.Selector(string.Empty, null, "MES_Tuto_WorkShop_choice", true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
		
		// Choice 0 gets the present without the reduction follow-up. Any other choice also shows
		// reduction_02 when the present is newly received, and it sets TutoWorkShopNotWait.
		if (mw_.dlgResult == DialogWindow.DlgResult.Choice_0) {
			mw_.Message("MES_Tuto_WorkShop_notReduction_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			// The present is created only once per save. The Terminate registered on
			// onTermScenario covers the case where the scenario ends early. After a normal receipt
			// it is terminated directly.
			if (!EventPresent.Already("present_TutoReduction")) {
				EventPresent present = new EventPresent("present_TutoReduction");
				onTermScenario += delegate() {
					present.Terminate();
				};
				while (!present.IsReceive()) {
					yield return null;
				}
				present.Terminate();
			}
		}
		else {
			mw_.Message("MES_Tuto_WorkShop_reduction_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			if (!EventPresent.Already("present_TutoReduction")) {
				EventPresent present = new EventPresent("present_TutoReduction");
				onTermScenario += delegate() {
					present.Terminate();
				};
				while (!present.IsReceive()) {
					yield return null;
				}
				present.Terminate();
				mw_.Message("MES_Tuto_WorkShop_reduction_02", new List<string>(new string[] {
					TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
				}), -1, -1, true, true, true);
				while (!mw_.isEnd) {
					yield return null;
				}
			}
			EventFlag.Set("TutoWorkShopNotWait", true);
		}
		
		EventFlag.Set("TutoWorkShopMaking", true);

		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Completion scene. It names the finished item unless the making scene was skipped. If the
	/// item is not yet equipped, it says which job can use it. It then lifts CannotBuyUpperEquip.
	/// </summary>
	private IEnumerator Scenario_TutoWorkShopComplete() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		
		// TutoWorkShopMakingSkip is set by LaunchScenario when the item was found already owned or
		// finished. In that case the announcement is left out.
		if (!EventFlag.Get("TutoWorkShopMakingSkip")) {
			SoundManager.Play("SP01");
			mw_.Message("MES_Tuto_WorkShopComplete", new List<string>(new string[] {
				TextMng.GetTextObj("MES_Equip_" + EventUty.HaveAnySecondaryEquipment()).GetDispText()
			}), -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		if (!EventUty.HaveSecondaryEquipment()) {
			// The held item's ID picks both its name and the job that can equip it.
			string itemID = EventUty.HaveAnySecondaryEquipment();
			PlayerJob job = EventUty.GetJobSecondaryEquipment(itemID);
			mw_.Message("MES_Tuto_WorkShopComplete_notEquip", new List<string>(new string[] {
				TextMng.GetTextObj("MES_Equip_" + itemID).GetDispText(),
				TextMng.GetTextObj("MES_Job_" + job.ToString()).GetDispText(),
				TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
			}), -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		EventFlag.Set("CannotBuyUpperEquip", false);
		EventFlag.Set("TutoWorkShopComplete", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Equip tutorial. The instructions depend on the player's job and on whether the item is a
	/// weapon. The scene then waits until the item is equipped or the inherited haveDisable_ turns
	/// true.
	/// </summary>
	private IEnumerator Scenario_TutoEquip() {
		InitScenario();
		
		BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
		
		EventManager.SetTownOperate(false);
		SoundManager.Play("SP01");
		mw_.Message("MES_Tuto_Equip_02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		List<string> mesParam = new List<string>(new string[] {
			TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryEquipment()).GetDispText()
		});
		string mes;
		// Thief gets its own text. For other jobs, a weapon gets the Right key and anything else
		// gets the Left key.
		if (myPlayerData_.Job == PlayerJob.Thief) {
			mes = "MES_Tuto_Equip_02_Thief";
		}
		else {
			if (EquipmentData.IsWeapon(EventUty.GetSecondaryEquipment())) {
				mes = "MES_Tuto_Equip_02_Right";
			}
			else {
				mes = "MES_Tuto_Equip_02_Left";
			}
		}
		mw_.Message(mes, mesParam, -1, -1, true, true, true);
		
		// The delegate captures mes and mesParam, so tapping the attendant repeats exactly the
		// instruction just shown.
		if (bubuTips) {
			bubuTips.repeatMessage = delegate(MessageWindow mw) {
				mw.Message(mes, mesParam, -1, -1, true, true, true);
			};
		}
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventManager.SetTownOperate(true);
		// haveDisable_ is reset before the wait, so only a change made during this scene can end
		// it without equipping.
		haveDisable_ = false;
		while (!EventUty.DoEquipSecondaryEquipment() && !haveDisable_) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		if (bubuTips) {
			bubuTips.repeatMessage = null;
		}
		// The equipment check runs again, so the success message appears only when equipping, not
		// haveDisable_, ended the wait.
		if (EventUty.DoEquipSecondaryEquipment()) {
			SoundManager.Play("SP01");
			if (myPlayerData_.Job == PlayerJob.Thief) {
				mw_.Message("MES_Tuto_Equip_03_Thief", null, -1, -1, true, true, true);
			}
			else {
				mw_.Message("MES_Tuto_Equip_03", null, -1, -1, true, true, true);
			}
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		EventFlag.Set("TutoEquip", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Grotto clear scene. It shows the clear banner, gives the clear bonus once, offers sharing
	/// and a review prompt, unlocks the world map and the guild trigger, and ends TrainingPeriod.
	/// </summary>
	private IEnumerator Scenario_ClearSeasideGrotto() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		StartPosition.SetPosPartyByGameObject("StartPos_SeasideGrotto");
		myAttendant_.AutoAttendant(false);
		// TheHasty is shown here, matching InitSituation, which shows him from ClearSeasideGrotto
		// onward.
		if (theHasty_) {
			theHasty_.SetActive(true);
		}
		
		SoundManager.Play("SP01");
		mw_.Message("MES_ClearSeasideGrotto", null, -1, -1, true, true, true);
		
		GameObject posObj = GameObject.Find("bubu_pos10");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		
		yield return new WaitForSeconds(1f);
		
		posObj = GameObject.Find("player_pos10");
		if (posObj) {
			myAvatar_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		yield return new WaitForSeconds(0.2f);
		
		posObj = GameObject.Find("bubu_pos11");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		while (!mw_.isEnd) {
			yield return null;
		}

		EffectTelop.DungeonClear();
		while (!EffectTelop.IsEnd()) {
			yield return null;
		}
		
		// The bonus is given only when it has not been received yet. Its PresentFlags entry
		// decides below whether the clear is recorded.
		if (!EventPresent.Already("bonus_dungeon_Nappar_SeasideGrotto")) {
			mw_.Message("MES_ClearSeasideGrotto_present", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			EventPresent present = new EventPresent("bonus_dungeon_Nappar_SeasideGrotto");
			onTermScenario += delegate() {
				present.Terminate();
			};
			while (!present.IsReceive()) {
				yield return null;
			}
			present.Terminate();
		}
		
		// Facebookのシェアを出す
		dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { TextMng.GetTextObj("MES_dungeon_Nappar_SeasideGrotto").GetDispText() });
		while (!dlg_.IsDialogEnd()) {
			yield return null;
		}
		// Only a Decide result posts the clear. YesNoDialogEnd's return value is stored back into
		// dlg_. The other clear scenes share this pattern.
		if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
			FacebookServiceLocator.GetService().DungeonClear("dungeon_Nappar_SeasideGrotto");
		}
		dlg_ = EventUty.YesNoDialogEnd(dlg_);
		
		// The review prompt is skipped once the review reward has been received, or once the
		// player chose never to be asked.
		if (!EventPresent.Already("bonus_RewardForReview") && !EventFlag.Get("NeverReview")) {
			mw_.Message("MES_ClearSeasideGrotto_review", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			mw_.Selector(string.Empty, null, "MES_Review_choice", true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			
			// Choice 0 gives the review reward, then opens the review page. Choice 1 stores
			// NeverReview. Choice 2 only promises to ask later. Any other result does nothing.
			switch (mw_.dlgResult) {
			case DialogWindow.DlgResult.Choice_0:
				{
					EventPresent present = new EventPresent("bonus_RewardForReview");
					onTermScenario += delegate() {
						present.Terminate();
					};
					while (!present.IsReceive()) {
						yield return null;
					}
					present.Terminate();
					
					EventUty.OpenReviewPage();
					mw_.Message("MES_Review_thankYou", null, -1, -1, true, true, true);
					while (!mw_.isEnd) {
						yield return null;
					}
				}
				break;
			case DialogWindow.DlgResult.Choice_1:  // 今後メッセージ表示不要
				EventFlag.Set("NeverReview", true);
				break;
			case DialogWindow.DlgResult.Choice_2:  // 後でプレゼント
				mw_.Message("MES_Review_next", null, -1, -1, true, true, true);
				while (!mw_.isEnd) {
					yield return null;
				}
				break;
			}
		}
		
		mw_.Message("MES_ClearSeasideGrotto_worldMap", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// Both the saved flag and the live EventManager value are cleared, so the world map
		// unlocks without waiting for InitSituation.
		EventFlag.Set("DisableWorldMap", false);
		EventManager.disableWorldMap = false;

		if (openGuild_) {
			openGuild_.SetActive(true);
		}

		EventFlag.Set("TrainingPeriod", false);

		// ClearSeasideGrotto is set only when the bonus present is recorded in PresentFlags.
		// Otherwise LaunchScenario's clear check starts this scene again on a later call.
		if (myPlayerData_.PresentFlags.Contains("bonus_dungeon_Nappar_SeasideGrotto")) {
			EventFlag.Set("ClearSeasideGrotto", true);
		}

		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Follow-up after the first world map visit. It checks the Cocoon stock and lists which armor
	/// ingredients are still missing.
	/// </summary>
	private IEnumerator Scenario_ClearSeasideGrotto1() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		myAttendant_.StopWalking();
		
		if (EventUty.GetIngredientNum("ingredient_Cocoon") > 0) {
			mw_.Message("MES_ClearSeasideGrotto_ingre", new List<string>(new string[] { 
				TextMng.GetTextObj("MES_ingredient_Cocoon").GetDispText()
			}), -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			List<string> presetText = EventUty.NotPossessIngreMes(EventUty.GetEquipmentRecipe(EventUty.GetSecondaryArmor()));
			presetText.Add(TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText());

			// The list holds the missing ingredient names plus the armor name. So a count of 2
			// means one missing ingredient, and 3 means two. For any other count no message is
			// started.
			if (presetText.Count == 2) {
				mw_.Message("MES_ClearSeasideGrotto_needIngre1", presetText, -1, -1, true, true, true);
			}
			else if (presetText.Count == 3) {
				mw_.Message("MES_ClearSeasideGrotto_needIngre2", presetText, -1, -1, true, true, true);
			}
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		else {
			mw_.Message("MES_ClearSeasideGrotto_noCocoon", new List<string>(new string[] { 
				TextMng.GetTextObj("MES_ingredient_Cocoon").GetDispText(),
				TextMng.GetTextObj("MES_ingredient_CottonBall").GetDispText()
			}), -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		EventFlag.Set("ClearSeasideGrotto1", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
		// Tells Scenario_ClearSeasideGrotto2 that this scene has already played in this instance.
		doneScenario_ClearSeasideGrotto_ = true;
	}
	
	/// <summary>
	/// Leads the player to the harbour. It sets the Captain flag and waits for
	/// ClearSeasideGrotto_CaptainEnd, then sets the Watcher flag along with ClearSeasideGrotto2.
	/// </summary>
	private IEnumerator Scenario_ClearSeasideGrotto2() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		myAttendant_.StopWalking();
		
		// The introductory line plays only when ClearSeasideGrotto1 did not run earlier in this
		// instance.
		if (!doneScenario_ClearSeasideGrotto_) {
			doneScenario_ClearSeasideGrotto_ = false;
			mw_.Message("MES_ClearSeasideGrotto_01", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		mw_.Message("MES_ClearSeasideGrotto_gotoTreasureIsland", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventManager.SetTownOperate(true);
		townScene_.SetForbidTouchObject(true);
		mw_.Message("MES_ClearSeasideGrotto_here", null, 0, 0, false, true, true);
		
		GameObject posObj = GameObject.Find("bubu_pos20");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		
		yield return new WaitForSeconds(0.2f);
		
		posObj = GameObject.Find("bubu_pos21");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;
		while (!isEnterMyAvatar_) {
			yield return null;
		}
		
		EventManager.SetTownOperate(false);
		townScene_.SetForbidTouchObject(false);
		myAvatar_.StopWalking();
		
		SoundManager.Play("SP01");		
		mw_.Message("MES_ClearSeasideGrotto_BuBu_02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventManager.SetTownOperate(true);
		townScene_.SetForbidTouchObject(true);
		// Townsman.ResetAll is called right after each of these Townsman-facing flags is set. The
		// coroutine then polls the End flag each frame.
		EventFlag.Set("ClearSeasideGrotto_Captain", true);
		Townsman.ResetAll();
		while (!EventFlag.Get("ClearSeasideGrotto_CaptainEnd")) {
			yield return null;
		}
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
		myAttendant_.AutoAttendant(true);
		
		mw_.Message("MES_ClearSeasideGrotto_BuBu_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("ClearSeasideGrotto_Watcher", true);
		Townsman.ResetAll();
		EventFlag.Set("ClearSeasideGrotto2", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Closing line of the grotto follow-up. It shows the SouthernShoreline spot and sets
	/// ClearSeasideGrotto3, the flag InitSituation uses to gate that spot.
	/// </summary>
	private IEnumerator Scenario_ClearSeasideGrotto3() {
		InitScenario();
		
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
		
		mw_.Message("MES_ClearSeasideGrotto_BuBu_04", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// 次の島の船を表示する
		if (Spot_dungeon_Nappar_SouthernShoreline) {
			Spot_dungeon_Nappar_SouthernShoreline.SetActive(true);
		}
		
		EventFlag.Set("ClearSeasideGrotto3", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Shoreline clear scene: banner, one-time bonus, share offer, then a short walk. It ends with
	/// ClearSouthernShoreline_Captain, which LaunchScenario pairs with the CaptainEnd flag.
	/// </summary>
	private IEnumerator Scenario_ClearSouthernShoreline() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		
		StartPosition.SetPosPartyByGameObject("StartPos_SouthernShoreline");
		
		myAttendant_.AutoAttendant(false);
		yield return new WaitForSeconds(1f);
		EffectTelop.DungeonClear();
		while (!EffectTelop.IsEnd()) {
			yield return null;
		}
		
		// 先に踏破プレゼントを受け取る
		if (!EventPresent.Already("bonus_dungeon_Nappar_SouthernShoreline")) {
			EventPresent present = new EventPresent("bonus_dungeon_Nappar_SouthernShoreline");
			onTermScenario += delegate() {
				present.Terminate();
			};
			while (!present.IsReceive()) {
				yield return null;
			}
			present.Terminate();
		}
		
		// Facebookのシェアを出す
		dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { TextMng.GetTextObj("MES_dungeon_Nappar_SouthernShoreline").GetDispText() });
		while (!dlg_.IsDialogEnd()) {
			yield return null;
		}
		if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
			FacebookServiceLocator.GetService().DungeonClear("dungeon_Nappar_SouthernShoreline");
		}
		dlg_ = EventUty.YesNoDialogEnd(dlg_);

		mw_.Message("MES_ClearSouthernShoreline_BuBu_01", null, -1, -1, true, true, true);
		
		GameObject posObj = GameObject.Find("bubu_pos30");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		
		yield return new WaitForSeconds(1f);
		
		posObj = GameObject.Find("player_pos30");
		if (posObj) {
			myAvatar_.Walk(posObj.transform.localPosition, true);
		}

		while (!myAttendant_.isArrived) {
			yield return null;
		}
		yield return new WaitForSeconds(0.2f);
		
		posObj = GameObject.Find("bubu_pos31");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("ClearSouthernShoreline_Captain", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Shows the TreasureIsland spot. It sets ClearSouthernShoreline before clearing the shoreline
	/// repeat message.
	/// </summary>
	private IEnumerator Scenario_ClearSouthernShoreline2() {
		InitScenario();
		
		mw_.Message("MES_ClearSouthernShoreline_BuBu_02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// 次の島の船を表示する
		if (Spot_dungeon_Nappar_TreasureIsland) {
			Spot_dungeon_Nappar_TreasureIsland.SetActive(true);
		}
		
		EventFlag.Set("ClearSouthernShoreline", true);
		EventFlag.Upload();
		
		BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
		if (bubuTips) {
			bubuTips.repeatMessage = null;
		}

		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Friendship tutorial. The first lines are chosen by the highest friendship level among
	/// followed players. The scene then waits for the player to open the follow menu and leave it
	/// again, and finally offers the guide page.
	/// </summary>
	private IEnumerator Scenario_TutoFriendship() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
		
		FriendshipLevel rank = EventUty.GetHighestFriendshipInFollow();
		mw_.Message("MES_TutoFriendship_01", new List<string>(new string[] {TextMng.GetTextObj("MES_FriendshipLevel_" + rank.ToString()).GetDispText()}), -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// The key is built from the level's enum name, so each FriendshipLevel value needs its own
		// MES_TutoFriendship_ text entry.
		mw_.Message("MES_TutoFriendship_" + rank.ToString(), null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		mw_.Message("MES_TutoFriendship_02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventManager.SetTownOperate(true);

		BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
		if (bubuTips) {
			bubuTips.repeatMessage = delegate(MessageWindow mw) {
				mw.Message("MES_TutoFriendship_02", null, -1, -1, true, true, true);
			};
		}
		
		// Two waits in sequence: first until the home mode becomes FOLLOW, then until it changes
		// away from FOLLOW.
		while (townSeqObj_.GetHomeMode() != HomeScene.MODE.FOLLOW) {
			yield return null;
		}
		
		// 絆メニューの操作完了を待つ
		while (townSeqObj_.GetHomeMode() == HomeScene.MODE.FOLLOW) {
			yield return null;
		}

		// 絆メニューの操作が完了次第、ダイアログシーンに移行
		if (bubuTips) {
			bubuTips.repeatMessage = null;
		}
		EventManager.SetTownOperate(false);
		townScene_.CancelDialog();

		mw_.Message("MES_TutoFriendship_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
		mw_.Selector(string.Empty, null, "MES_TutoFriendship_choice", true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);

		// Only Choice_0 opens the guide URL. Any other result goes straight to the closing line.
		switch (mw_.dlgResult) {
		case DialogWindow.DlgResult.Choice_0:
			Application.OpenURL(GameConst.FRIENDSHIP_GUIDE_URL);
			mw_.Message("MES_TutoFriendship_choiceYes", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			break;
		}
		
		mw_.Message("MES_TutoFriendship_04", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoFriendship", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Armor scene, started from LaunchScenario once the secondary armor is owned. It waits until
	/// the armor is equipped, then notes which island must still be cleared.
	/// </summary>
	private IEnumerator Scenario_SecondaryArmor() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		townScene_.FollowingCamera(true);
		
		mw_.Message("MES_SecondaryArmor_possess", new List<string>(new string[] {
			TextMng.GetTextObj("MES_Equip_" + EventUty.GetSecondaryArmor()).GetDispText()
		}), -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// The "go equip it" hint is skipped when the armor is already equipped. In that case the
		// unlocked wait below also ends at once.
		if (!EventUty.DoEquipEquipment(EventUty.GetSecondaryArmor())) {
			mw_.Message("MES_SecondaryArmor_toEquip", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}

		EventManager.SetTownOperate(true);
		while (!EventUty.DoEquipEquipment(EventUty.GetSecondaryArmor())) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		townScene_.CancelDialog();
		
		mw_.Message("MES_SecondaryArmor_equip", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		// The first uncleared island among TreasureIsland, GhostShip and SeabirdsRoost picks the
		// closing lines. With all three cleared, no extra line plays.
		if (!EventFlag.Get("ClearTreasureIsland")) {
			mw_.Message("MES_SecondaryArmor_youCannot", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			mw_.Message("MES_SecondaryArmor_notClearTreasureIsland", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		else if (!EventFlag.Get("ClearGhostShip")) {
			mw_.Message("MES_SecondaryArmor_youCannot", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			mw_.Message("MES_SecondaryArmor_notClearGhostShip", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		else if (!EventFlag.Get("ClearSeabirdsRoost")) {
			mw_.Message("MES_SecondaryArmor_youCannot_notClearSeabirdsRoost", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		EventFlag.Set("SecondaryArmor", true);

		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Alchemist tutorial, started once TreasureIsland4F is set. A player who already holds Holy
	/// Water skips straight to TutoAlchemist2. Otherwise the player is led to the alchemist and
	/// hint flags are set by ingredient stock.
	/// </summary>
	private IEnumerator Scenario_TutoAlchemist() {
		InitScenario();

		EventManager.SetTownOperate(false);
		townScene_.FollowingCamera(false);
		scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
		// TreasureIsland4FLose picks the opening line that follows a lost battle.
		if (EventFlag.Get("TreasureIsland4FLose")) {
			mw_.Message("MES_TutoAlchemist_01_battleLose", null, -1, -1, true, true, true);
		}
		else {
			mw_.Message("MES_TutoAlchemist_01", null, -1, -1, true, true, true);
		}
		while (!mw_.isEnd) {
			yield return null;
		}
		
		mw_.Message("MES_TutoAlchemist_02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		if (EventUty.GetConsumableNum("consumable_HolyWater") > 0) {
			mw_.Message("MES_TutoAlchemist_BuBu_Already", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			mw_.Message("MES_ItemUsage_repeat", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}
			
			EventFlag.Set("TutoAlchemist2", true);
		}
		else {
			mw_.Message("MES_TutoAlchemist_BuBu_Go", null, -1, -1, true, true, true);
			while (!mw_.isEnd) {
				yield return null;
			}

			GameObject posObj = GameObject.Find("bubu_pos_alchemist");
			if (posObj) {
				myAttendant_.AutoAttendant(false);
				myAttendant_.Walk(posObj.transform.localPosition, true);
			}
			yield return new WaitForSeconds(1f);

			EventManager.SetTownOperate(true);
			townScene_.SetForbidTouchObject(true);
			SoundManager.Play("SP01");
			mw_.Message("MES_TutoAlchemist_BuBu_Go2", null, 0, 0, false, true, true);
			while (!myAttendant_.isArrived) {
				yield return null;
			}
			isEnterMyAvatar_ = false;
			this.transform.localPosition = myAttendant_.transform.localPosition;
			while (!isEnterMyAvatar_) {
				yield return null;
			}

			EventManager.SetTownOperate(false);
			townScene_.SetForbidTouchObject(false);
			myAvatar_.StopWalking();
			
			SoundManager.Play("SP01");
			// No extract sets only the extract hint flag. Extract without droplet sets only the
			// droplet flag. Having both sets both flags, so LaunchScenario's droplet hint does not
			// replay.
			if (EventUty.GetIngredientNum("ingredient_HolyExtract") <= 0) {
				mw_.Message("MES_TutoAlchemist_BuBu_02a", null, -1, -1, true, true, true);
				EventFlag.Set("TutoAlchemist_HolyExtract", true);
			}
			else if (EventUty.GetIngredientNum("ingredient_OceanDroplet") <= 0) {
				mw_.Message("MES_TutoAlchemist_BuBu_02b", null, -1, -1, true, true, true);
				EventFlag.Set("TutoAlchemist_OceanDroplet", true);
			}
			else {
				mw_.Message("MES_TutoAlchemist_BuBu_03", null, -1, -1, true, true, true);
				EventFlag.Set("TutoAlchemist_HolyExtract", true);
				EventFlag.Set("TutoAlchemist_OceanDroplet", true);
			}
			while (!mw_.isEnd) {
				yield return null;
			}
		}
		
		myAttendant_.AutoAttendant();
		EventFlag.Set("TutoAlchemist", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Same check as IsMakingEquipment, but on slot 1 of the Nappar alchemist's alchemy queue.
	/// </summary>
	bool IsMakingConsumableItem() {
		SynthesisState state = ShopDataHelper.GetShopSlotSynthesisState(TownType.Nappar, SpotType.Alchemist, SynthesisType.Alchemy, 1);
		if (state == SynthesisState.Processing) {
			return true;
		}
		return false;
	}
	bool IsMakedConsumableItem() {
		SynthesisState state = ShopDataHelper.GetShopSlotSynthesisState(TownType.Nappar, SpotType.Alchemist, SynthesisType.Alchemy, 1);
		if (state == SynthesisState.Processed) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Droplet hint alone. Setting TutoAlchemist_OceanDroplet stops LaunchScenario from choosing
	/// this scene again.
	/// </summary>
	private IEnumerator Scenario_TutoAlchemist_OceanDroplet() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		mw_.Message("MES_TutoAlchemist_BuBu_02b", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoAlchemist_OceanDroplet", true);

		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// Plays once Holy Water is held. It explains item use and sets TutoAlchemist2, handing over to
	/// the item-use step.
	/// </summary>
	private IEnumerator Scenario_TutoAlchemist2() {
		InitScenario();
		
		EventManager.SetTownOperate(false);

		mw_.Message("MES_TutoAlchemist_Get_BuBu_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		mw_.Message("MES_ItemUsage_repeat", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoAlchemist2", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Treasure Island clear scene: banner, one-time bonus, share offer and review prompt. It then
	/// raises ClearTreasureIsland_Captain and waits for the matching End flag. Finally it shows the
	/// GhostShip spot and the bazaar trigger.
	/// </summary>
	private IEnumerator Scenario_ClearTreasureIsland() {
		InitScenario();
		
		BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
		if (bubuTips) {
			bubuTips.repeatMessage = null;
		}

		EventManager.SetTownOperate(false);
		
		StartPosition.SetPosPartyByGameObject("StartPos_TreasureIsland");
		
		yield return new WaitForSeconds(1f);
		EffectTelop.DungeonClear();
		while (!EffectTelop.IsEnd()) {
			yield return null;
		}
		
		// 先に踏破プレゼントを受け取る
		if (!EventPresent.Already("bonus_dungeon_Nappar_TreasureIsland")) {
			EventPresent present = new EventPresent("bonus_dungeon_Nappar_TreasureIsland");
			onTermScenario += delegate() {
				present.Terminate();
			};
			while (!present.IsReceive()) {
				yield return null;
			}
			present.Terminate();
		}
		
		// Facebookのシェアを出す
		dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { TextMng.GetTextObj("MES_dungeon_Nappar_TreasureIsland").GetDispText() });
		while (!dlg_.IsDialogEnd()) {
			yield return null;
		}
		if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
			FacebookServiceLocator.GetService().DungeonClear("dungeon_Nappar_TreasureIsland");
		}
		dlg_ = EventUty.YesNoDialogEnd(dlg_);

		if (!EventPresent.Already("bonus_RewardForReview") && !EventFlag.Get("NeverReview")) {
			// Unlike the grotto prompt, this review text takes an enemy's display name as its
			// parameter.
			mw_.Message("MES_ClearTreasureIsland_review", new List<string>(new string[] {TextMng.GetTextObj("MES_enemy_SkeletonLeader").GetDispText()}), -1, -1, true, true, true);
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
				{
					EventPresent present = new EventPresent("bonus_RewardForReview");
					onTermScenario += delegate() {
						present.Terminate();
					};
					while (!present.IsReceive()) {
						yield return null;
					}
					present.Terminate();
	
					EventUty.OpenReviewPage();
					mw_.Message("MES_Review_thankYou", null, -1, -1, true, true, true);
					while (!mw_.isEnd) {
						yield return null;
					}
				}
				break;
			case DialogWindow.DlgResult.Choice_1:  // 今後メッセージ表示不要
				EventFlag.Set("NeverReview", true);
				break;
			case DialogWindow.DlgResult.Choice_2:  // 後でプレゼント
				mw_.Message("MES_Review_next", null, -1, -1, true, true, true);
				while (!mw_.isEnd) {
					yield return null;
				}
				break;
			}
		}

		EventFlag.Set("ClearTreasureIsland_Captain", true);
		Townsman.ResetAll();
		
		while (!EventFlag.Get("ClearTreasureIsland_CaptainEnd")) {
			yield return null;
		}

		// 次の島の船を表示する
		if (Spot_dungeon_Nappar_GhostShip) {
			Spot_dungeon_Nappar_GhostShip.SetActive(true);
		}
		if (openBazaar_) {
			openBazaar_.SetActive(true);
		}

		EventFlag.Set("ClearTreasureIsland", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Raises the guild opening request for LaunchScenario to pick up. It does nothing before the
	/// inherited isSetup_ is true.
	/// </summary>
	private void OpenGuild() {
		if (!isSetup_) {
			return;
		}
		Debug.Log("OpenGuild() !!!");
		isOpenGuild_ = true;
	}
	
	/// <summary>
	/// Guild opening walk. The attendant goes to the EventOpenGuild object, and the player follows
	/// into this event object. The scene sets OpenGuild, which also hides the trigger on the next
	/// InitSituation.
	/// </summary>
	private IEnumerator Scenario_OpenGuild() {
		InitScenario();

		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		mw_.Message("MES_OpenGuild_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		GameObject posObj = GameObject.Find("EventOpenGuild");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		yield return new WaitForSeconds(1f);

		EventManager.SetTownOperate(true);
		townScene_.SetForbidTouchObject(true);
		SoundManager.Play("SP01");
		mw_.Message("MES_OpenGuild_02", null, 0, 0, false, true, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;
		while (!isEnterMyAvatar_) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		townScene_.SetForbidTouchObject(false);
		myAvatar_.StopWalking();

		mw_.Message("MES_OpenGuild_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("OpenGuild", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Raises the bazaar request. Like OpenGuild, it is ignored until isSetup_ is true.
	/// </summary>
	private void OpenBazaar() {
		if (!isSetup_) {
			return;
		}
		isOpenBazaar_ = true;
	}
	
	/// <summary>
	/// Same walk-and-enter pattern as the guild opening, aimed at EventOpenBazaar, and it ends with
	/// OpenBazaar.
	/// </summary>
	private IEnumerator Scenario_OpenBazaar() {
		InitScenario();

		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		mw_.Message("MES_OpenBazaar_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		GameObject posObj = GameObject.Find("EventOpenBazaar");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		yield return new WaitForSeconds(1f);

		EventManager.SetTownOperate(true);
		townScene_.SetForbidTouchObject(true);
		SoundManager.Play("SP01");
		mw_.Message("MES_OpenBazaar_02", null, 0, 0, false, true, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;
		while (!isEnterMyAvatar_) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		townScene_.SetForbidTouchObject(false);
		myAvatar_.StopWalking();

		mw_.Message("MES_OpenBazaar_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		EventFlag.Set("OpenBazaar", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Raises the battle league request, also gated on isSetup_.
	/// </summary>
	private void OpenBattleLeague() {
		if (!isSetup_) {
			return;
		}
		isOpenBattleLeague_ = true;
	}
	
	/// <summary>
	/// Same walk-and-enter pattern aimed at EventOpenBattleLeague. It sets the OpenBattleLeague
	/// flag that the bulletin board check in decidingSpot reads.
	/// </summary>
	private IEnumerator Scenario_OpenBattleLeague() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		mw_.Message("MES_OpenBattleLeague_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		GameObject posObj = GameObject.Find("EventOpenBattleLeague");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		yield return new WaitForSeconds(1f);

		EventManager.SetTownOperate(true);
		townScene_.SetForbidTouchObject(true);
		SoundManager.Play("SP01");
		mw_.Message("MES_OpenBattleLeague_02", null, 0, 0, false, true, true);
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		isEnterMyAvatar_ = false;
		this.transform.localPosition = myAttendant_.transform.localPosition;
		while (!isEnterMyAvatar_) {
			yield return null;
		}

		EventManager.SetTownOperate(false);
		townScene_.SetForbidTouchObject(false);
		myAvatar_.StopWalking();

		mw_.Message("MES_OpenBattleLeague_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		EventFlag.Set("OpenBattleLeague", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Ghost Ship clear scene. TheHasty is put into event mode at the attendant's marker, and after
	/// the banner, bonus and share offer he walks over and talks. His fusion present is given once.
	/// The scene then shows the SeabirdsRoost spot.
	/// </summary>
	private IEnumerator Scenario_ClearGhostShip() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		
		StartPosition.SetPosPartyByGameObject("StartPos_GhostShip");
		
		GameObject posObj;
		if (theHasty_) {
			theHasty_.SetActive(true);
			// Event mode is switched on here and is not switched off in this scene. Only
			// TutoFusionPresent_corutine turns it off.
			theHasty_.SetEventMode(true);
			posObj = GameObject.Find("bubu_pos00");
			if (posObj) {
				theHasty_.ac.Stand(posObj.transform.localPosition, true);
			}
		}
		
		yield return new WaitForSeconds(1f);
		EffectTelop.DungeonClear();
		while (!EffectTelop.IsEnd()) {
			yield return null;
		}
		
		// 先に踏破プレゼントを受け取る
		if (!EventPresent.Already("bonus_dungeon_Nappar_GhostShip")) {
			EventPresent present = new EventPresent("bonus_dungeon_Nappar_GhostShip");
			onTermScenario += delegate() {
				present.Terminate();
			};
			while (!present.IsReceive()) {
				yield return null;
			}
			present.Terminate();
		}
		
		// Facebookのシェアを出す
		dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { TextMng.GetTextObj("MES_dungeon_Nappar_GhostShip").GetDispText() });
		while (!dlg_.IsDialogEnd()) {
			yield return null;
		}
		if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
			FacebookServiceLocator.GetService().DungeonClear("dungeon_Nappar_GhostShip");
		}
		dlg_ = EventUty.YesNoDialogEnd(dlg_);
		
		if (theHasty_) {
			posObj = GameObject.Find("theHasty_pos40");
			if (posObj) {
				theHasty_.ac.Walk(posObj.transform.localPosition, true);
			}
			theHasty_.mw.SetDisp(true);
			// His first line starts without blocking, and it is waited on only after both
			// characters have arrived.
			theHasty_.mw.Message("MES_ClearGhostShip_TheHasty_01", null, -1, -1, true, false, true);
			scrollBg_.MoveScrollPos(theHasty_.ac.transform, 1.5f);
			
			while (!theHasty_.ac.isArrived) {
				yield return null;
			}
			scrollBg_.MoveScrollPos(false);

			posObj = GameObject.Find("player_pos40");
			if (posObj) {
				myAvatar_.Walk(posObj.transform.localPosition, true);
			}
			while (!myAvatar_.isArrived) {
				yield return null;
			}
			myAvatar_.SetDirToward(theHasty_.ac.transform.localPosition);
			
			while (!theHasty_.mw.isEnd) {
				yield return null;
			}
			theHasty_.mw.Message("MES_ClearGhostShip_TheHasty_02", null, -1, -1, true, true, true);
			while (!theHasty_.mw.isEnd) {
				yield return null;
			}
		
			if (!EventPresent.Already("present_TutoFusion")) {
				EventPresent present = new EventPresent("present_TutoFusion");
				onTermScenario += delegate() {
					present.Terminate();
				};
				while (!present.IsReceive()) {
					yield return null;
				}
				// An empty error means the present arrived, and the inventory list is refreshed. A
				// full inventory gets a message naming the item. Any other error passes silently.
				if (present.GetError() == string.Empty) {
					townSeqObj_.SetupInventoryList();
				}
				else if (present.GetError() == "error_MaxInventorySizeExceeded") {
					theHasty_.mw.Message("MES_ClearGhostShip_notReceive", new List<string>(new string[] {
						TextMng.GetTextObj("MES_ingredient_PhilosStone_2").GetDispText()
					}), -1, -1, true, true, true);
					while (!theHasty_.mw.isEnd) {
						yield return null;
					}
				}
				present.Terminate();
			}
			while (!theHasty_.mw.isEnd) {
				yield return null;
			}

			theHasty_.mw.Message("MES_ClearGhostShip_TheHasty_03", null, -1, -1, true, true, true);
			while (!theHasty_.mw.isEnd) {
				yield return null;
			}
		}

		// 次の島の船を表示する
		if (Spot_dungeon_Nappar_SeabirdsRoost) {
			Spot_dungeon_Nappar_SeabirdsRoost.SetActive(true);
		}
		
		EventFlag.Set("ClearGhostShip", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Second chance at the fusion present. It returns at once if the present was already received
	/// or TheHasty is missing. Otherwise it locks control and runs the coroutine below, which
	/// reopens control itself.
	/// </summary>
	private void TutoFusionPresent() {
		if (EventPresent.Already("present_TutoFusion")) {
			return;
		}
		if (!theHasty_) {
			return;
		}
		theHasty_.SetEventMode(true);

		EventManager.SetTownOperate(false);
		EventManager.scenario.StartCoroutine(TutoFusionPresent_corutine());
	}
	
	/// <summary>
	/// Same error handling as the Ghost Ship scene. On success it adds a receipt message, and at
	/// the end it returns TheHasty from event mode and reopens town control.
	/// </summary>
	private IEnumerator TutoFusionPresent_corutine() {
		EventPresent present = new EventPresent("present_TutoFusion");
		onTermScenario += delegate() {
			present.Terminate();
		};
		while (!present.IsReceive()) {
			yield return null;
		}
		if (present.GetError() == string.Empty) {
			townSeqObj_.SetupInventoryList();
			
			theHasty_.mw.SetDisp(true);
			theHasty_.mw.Message("MES_ClearGhostShip_receive", null, -1, -1, true, true, true);
			while (!theHasty_.mw.isEnd) {
				yield return null;
			}
		}
		else if (present.GetError() == "error_MaxInventorySizeExceeded") {
			theHasty_.mw.SetDisp(true);
			theHasty_.mw.Message("MES_ClearGhostShip_notReceive", new List<string>(new string[] {
				TextMng.GetTextObj("MES_ingredient_PhilosStone_2").GetDispText()
			}), -1, -1, true, true, true);
			while (!theHasty_.mw.isEnd) {
				yield return null;
			}
		}
		present.Terminate();

		theHasty_.SetEventMode(false);
		EventManager.SetTownOperate(true);
	}
	
	/// <summary>
	/// Seabirds Roost clear scene. TheHasty and his bag are placed before the banner. After the
	/// bonus and share offer, a short walk plays, and the scene sets ClearSeabirdsRoost_TheHasty.
	/// </summary>
	private IEnumerator Scenario_ClearSeabirdsRoost() {
		InitScenario();

		EventManager.SetTownOperate(false);
		
		StartPosition.SetPosPartyByGameObject("StartPos_SeabirdsRoost");
		
		GameObject posObj;
		if (theHasty_) {
			theHasty_.SetActive(true);
		}
		if (theHastysBag_) {
			posObj = GameObject.Find("nappar_bag_pos01");
			// AdjustPosZ is applied to the marker's position before the bag is placed.
			theHastysBag_.transform.localPosition = EventUty.AdjustPosZ(posObj.transform.localPosition);
			theHastysBag_.SetActive(true);
		}
		
		myAttendant_.AutoAttendant(false);
		yield return new WaitForSeconds(1f);
		EffectTelop.DungeonClear();
		while (!EffectTelop.IsEnd()) {
			yield return null;
		}
		
		// 先に踏破プレゼントを受け取る
		if (!EventPresent.Already("bonus_dungeon_Nappar_SeabirdsRoost")) {
			EventPresent present = new EventPresent("bonus_dungeon_Nappar_SeabirdsRoost");
			onTermScenario += delegate() {
				present.Terminate();
			};
			while (!present.IsReceive()) {
				yield return null;
			}
			present.Terminate();
		}
		
		// Facebookのシェアを出す
		dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { TextMng.GetTextObj("MES_dungeon_Nappar_SeabirdsRoost").GetDispText() });
		while (!dlg_.IsDialogEnd()) {
			yield return null;
		}
		if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
			FacebookServiceLocator.GetService().DungeonClear("dungeon_Nappar_SeabirdsRoost");
		}
		dlg_ = EventUty.YesNoDialogEnd(dlg_);
		
		mw_.Message("MES_ClearSeabirdsRoost_BuBu_01", null, -1, -1, true, true, true);
		
		townScene_.FollowingCamera(false);
		posObj = GameObject.Find("bubu_pos51");
		if (posObj) {
			scrollBg_.MoveScrollPos(posObj.transform.localPosition, 2f);
		}
		
		posObj = GameObject.Find("bubu_pos50");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		yield return new WaitForSeconds(0.5f);
		
		posObj = GameObject.Find("player_pos50");
		if (posObj) {
			myAvatar_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		yield return new WaitForSeconds(0.5f);
		
		posObj = GameObject.Find("bubu_pos51");
		if (posObj) {
			myAttendant_.Walk(posObj.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("ClearSeabirdsRoost_TheHasty", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Shows TheHasty and places the bag at its marker. Unlike the clear scene, it checks the
	/// marker for null. LaunchScenario calls this on every pass while ClearSeabirdsRoost is
	/// pending.
	/// </summary>
	private void InitScenario_ClearSeabirdsRoost2() {
		if (theHasty_) {
			theHasty_.SetActive(true);
		}
		if (theHastysBag_) {
			GameObject posObj = GameObject.Find("nappar_bag_pos01");
			if (posObj) {
				theHastysBag_.transform.localPosition = EventUty.AdjustPosZ(posObj.transform.localPosition);
			}
			theHastysBag_.SetActive(true);
		}
	}
	
	/// <summary>
	/// Final story scene. The attendant walks to TheHasty, both he and the bag are hidden, and
	/// ClearSeabirdsRoost is set and uploaded before the closing line plays.
	/// </summary>
	private IEnumerator Scenario_ClearSeabirdsRoost2() {
		InitScenario();
		
		EventManager.SetTownOperate(false);
		myAttendant_.AutoAttendant(false);
		
		yield return new WaitForSeconds(2f);
		mw_.Message("MES_ClearSeabirdsRoost_BuBu_02", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		if (theHasty_) {
			myAttendant_.Walk(theHasty_.transform.localPosition, true);
		}
		while (!myAttendant_.isArrived) {
			yield return null;
		}
		if (theHastysBag_) {
			theHastysBag_.SetActive(false);
		}
		if (theHasty_) {
			theHasty_.SetActive(false);
		}
		
		// With this flag set, InitSituation keeps TheHasty hidden from now on, and
		// LaunchScenario's next pass ends the story chain.
		EventFlag.Set("ClearSeabirdsRoost", true);
		EventFlag.Upload();
		
		mw_.Message("MES_ClearSeabirdsRoost_BuBu_03", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}

		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Sets TutoAutoBattling. This both stops LaunchScenario_AttendantOnly from replaying the scene
	/// and lets LaunchScenario start the return scene.
	/// </summary>
	private IEnumerator Scenario_TutoAutoBattling() {
		InitScenario();
		
		EventManager.SetTownOperate(false);

		mw_.Message("MES_TutoAutoBattling_BuBu_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoAutoBattling", true);

		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// Ends the auto-battle tutorial. Setting TutoAutoBattleReturn stops the top-priority check in
	/// LaunchScenario.
	/// </summary>
	private IEnumerator Scenario_TutoAutoBattleReturn() {
		InitScenario();
		
		mw_.Message("MES_TutoAutoBattleReturn_BuBu_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoAutoBattleReturn", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}
	
	/// <summary>
	/// One message, then TutoTips is set and uploaded.
	/// </summary>
	private IEnumerator Scenario_TutoTips() {
		InitScenario();
		
		mw_.Message("MES_TutoTips_BuBu_01", null, -1, -1, true, true, true);
		while (!mw_.isEnd) {
			yield return null;
		}
		
		EventFlag.Set("TutoTips", true);
		
		EventFlag.Upload();
		requestTermScenario_ = true;
	}

	/// <summary>
	/// TrueSeasideGrotto clear scene: banner, one-time bonus and share offer.
	/// ClearTrueSeasideGrotto stops LaunchScenario from replaying it.
	/// </summary>
	private IEnumerator Scenario_ClearTrueSeasideGrotto() {
    	InitScenario();

		EventManager.SetTownOperate(false);
		
		StartPosition.SetPosPartyByGameObject("StartPos_SeasideGrotto");
		
		yield return new WaitForSeconds(1f);
		EffectTelop.DungeonClear();
		while (!EffectTelop.IsEnd()) {
			yield return null;
		}
		
		// 先に踏破プレゼントを受け取る
		if (!EventPresent.Already("bonus_dungeon_Nappar_TrueSeasideGrotto")) {
			EventPresent present = new EventPresent("bonus_dungeon_Nappar_TrueSeasideGrotto");
			onTermScenario += delegate() {
				present.Terminate();
			};
			while (!present.IsReceive()) {
				yield return null;
			}
			present.Terminate();
		}
		
		// Facebookのシェアを出す
		dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { TextMng.GetTextObj("MES_dungeon_Nappar_TrueSeasideGrotto").GetDispText() });
		while (!dlg_.IsDialogEnd()) {
			yield return null;
		}
		if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
			FacebookServiceLocator.GetService().DungeonClear("dungeon_Nappar_TrueSeasideGrotto");
		}
		dlg_ = EventUty.YesNoDialogEnd(dlg_);
		
		EventFlag.Set("ClearTrueSeasideGrotto", true);
		EventFlag.Upload();
		requestTermScenario_ = true;
    }
	
	/// <summary>
	/// Override for spot taps. It returns false for every spot but the grotto, so the town handles
	/// those normally. For the grotto it always returns true, after opening either the plain enter
	/// dialog or a two-way selector.
	/// </summary>
	private bool SeasideGrottoDialogSelector(Vector3 spotPos, string spotID) {
		if (spotID != "dungeon_Nappar_SeasideGrotto") {
			return false;
		}
		// The selector appears only after WelcomeHojhogg, ClearSeasideGrotto and
		// TrueSeasideGrottoRelease are all set. If any one is missing, the plain enter dialog is
		// used.
		if (!EventFlag.Get("WelcomeHojhogg") || !EventFlag.Get("ClearSeasideGrotto")
			|| !EventFlag.Get("TrueSeasideGrottoRelease")) {
			townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Nappar_SeasideGrotto", spotPos);
		}
		else {
			// No new selector is opened while another dialog is being selected, so
			// isSeasideGrottoSelecting_ never refers to a dialog it did not open.
			if (!townScene_.IsDialogSelecting()) {
				townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_SeasideGrotto_choice", spotPos, true, true);
				isSeasideGrottoSelecting_ = true;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Polled at the end of both launch methods. Once the selector opened above has ended, it acts
	/// on the answer and clears the pending flag.
	/// </summary>
	private void SeasideGrottoDialogResult() {
		if (isSeasideGrottoSelecting_) {
			if (townScene_.GetDlgWin().IsDialogEnd()) {
				// Choice_0 configures the normal grotto and Choice_1 the TrueSeasideGrotto. Any
				// other result only clears the pending flag.
				switch (townScene_.GetDlgWin().GetDialogResult()) {
				case DialogWindow.DlgResult.Choice_0:
					townScene_.StartDungeonConfig("dungeon_Nappar_SeasideGrotto");
					break;
				case DialogWindow.DlgResult.Choice_1:
					townScene_.StartDungeonConfig("dungeon_Nappar_TrueSeasideGrotto");
					break;
				}
				isSeasideGrottoSelecting_ = false;
			}
		}
	}
}

}
