/*
 * Runs the snowfield town's story events: it wires up scene objects and spot gates at setup, then
 * starts at most one scripted scenario per launch, chosen from saved event flags. InitSituation
 * caches townspeople, spots and effects by scene name and hides whatever the flags have not yet
 * unlocked, while SetSpotCallback installs the enter checks and the Subglacial Point override.
 * LaunchScenario picks a coroutine in a fixed priority order. Each scenario steps message windows
 * frame by frame, sets and uploads its flag, then sets requestTermScenario_ to finish. Six clear
 * flags feed a shared trouble counter whose thresholds steer the dogsled, elder and attendant
 * dialogue. The two-way Subglacial Point choice is split between the selector callback and
 * SubglacialPointDialogResult, linked by isSubglacialPointSelecting_.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	public class EventHojhogg : EventTown
	{
		/// <summary>
		/// Number of cleared troubles that meets the quota. IsClearTrouble compares
		/// GetClearTroubleCount against it, and the dogsled dialogue treats 3 minus the count above
		/// zero as troubles still remaining.
		/// </summary>
		const int TROUBLE_COUNT = 3;
		/// <summary>
		/// Total number of clear flags GetClearTroubleCount can add up, so reaching 6 means every
		/// trouble is cleared; IsClearTroubleAll compares against it.
		/// </summary>
		const int TROUBLE_COUNT_ALL = 6;

		public float		iceLightMoveSpeed_	=  0.005f;

		/// <summary>
		/// Material whose main texture offset EffectUpdate recomputes every update from the
		/// background scroll position; InitSituation looks it up once.
		/// </summary>
		private Material	effect_IceRiver_;		//	氷河川エフェクト

		private Townsman	theWoodcutter_;			//	木こりのジョン
		private Townsman	theDogsled_;			//	犬ぞり乗りの男
		private Townsman	nina_;					//	赤鼻のニーナ
		private Townsman	theElder_;				//	村の長老

		/// <summary>
		/// Holds the parent of the bag_01 object, so toggling it shows or hides the whole bag
		/// group. InitSituation always starts it hidden, and only the Subglacial Point clear
		/// scenario shows it and hides it again.
		/// </summary>
		private GameObject	theHastysBag_;			//	愚者の足跡（袋）

		/// <summary>
		/// Dungeon spot objects looked up by scene name. Each stays inactive until its HeardInfoOf
		/// flag is set; the SpotActive methods and the dogsled dialogue switch them back on during
		/// play.
		/// </summary>
		private GameObject	Spot_dungeon_Hojhogg_IceForest;
		private GameObject	Spot_dungeon_Hojhogg_TrollsPlankRoad;
		private GameObject	Spot_dungeon_Hojhogg_SubglacialPoint;
		private GameObject	Spot_dungeon_Hojhogg_RedNosedsHouse;
		private GameObject	Spot_dungeon_Hojhogg_TownOfIcePickled;

		/// <summary>
		/// Scene object hidden as soon as AlreadyOpenTrueSubglacialPoint or OpenTrueSubglacialPoint
		/// is set, both at setup and when Nina's talk or the Subglacial Point clear sets those
		/// flags mid-scene.
		/// </summary>
		private GameObject	openPelraniaProto_;

		/// <summary>
		/// Set when the two-way Subglacial Point selector opens, so SubglacialPointDialogResult
		/// knows the shared town dialog's result belongs to that choice and not to some other
		/// dialog; cleared once the result is read.
		/// </summary>
		private bool		isSubglacialPointSelecting_		= false;

		/// <summary>
		/// Separate dialog window for the clear-count and item-received popups. It is created once
		/// in InitSituation and reused, and each scenario that shows it waits on IsDialogEnd before
		/// moving on.
		/// </summary>
		private DialogWindow	dialog_;

		/// <summary>
		/// Filled by the claim request's success callback with the granted item's ID and quantity,
		/// then read after the request finishes to build the received-item popup.
		/// </summary>
		private string	itemID_ = string.Empty;
		private int		itemNum_;

		/// <summary>
		/// Request raised by OpenTrueSubglacialPoint and consumed by LaunchScenario, which starts
		/// the opening scenario and clears the request so it plays once per request.
		/// </summary>
		private bool	isOpenTrueSubglacialPoint_ = false;

		public EventHojhogg()
		{
		}

		/// <summary>
		/// Every lookup is guarded by a null check, so repeated calls reuse the cached references
		/// and only re-apply the flag-driven visibility rules below.
		/// </summary>
		protected override void InitSituation()
		{
			//	地面によって足音を替える
			myAvatar_ = AvatarController.myAvatar;
			if (myAvatar_ != null)
			{
				myAvatar_.ChangeFootstep(AvatarController.FootstepType.Snow);
				// The avatar is turned left only when entering through the player spot; other
				// entry types keep the avatar's current facing.
				if (StartPosition.enterSpotType == SpotType.Player)
				{
					myAvatar_.SetDir(new Vector2(-1.0f, 0.0f));
				}
			}

			GameObject scrollBg = GameObject.Find("ScrollBg_");
			if (scrollBg)
			{
				scrollBg_ = scrollBg.GetComponent<ScrollBg>();
			}

			// The effect object is expected in the scene with a MeshRenderer, because the Find
			// result is chained straight into GetComponent.
			if (effect_IceRiver_ == null)
			{
				effect_IceRiver_ = GameObject.Find("effect_iceriver_01").GetComponent<MeshRenderer>().material;
			}

			if (theWoodcutter_ == null)
			{
				GameObject townsman = GameObject.Find("Townsman_Woodcutter");
				if (townsman)
				{
					theWoodcutter_ = townsman.GetComponent<Townsman>();
				}
			}

			if (theDogsled_ == null)
			{
				GameObject townsman = GameObject.Find("Townsman_Dogsled");
				if (townsman)
				{
					theDogsled_ = townsman.GetComponent<Townsman>();
				}
			}

			if (nina_ == null)
			{
				GameObject townsman = GameObject.Find("Townsman_Nina");
				if (townsman)
				{
					nina_ = townsman.GetComponent<Townsman>();
				}
			}

			if (theElder_ == null)
			{
				GameObject townsman = GameObject.Find("Townsman_TheElder");
				if (townsman)
				{
					theElder_ = townsman.GetComponent<Townsman>();
				}
			}

			if (sailor_ == null)
			{
				GameObject townsman = GameObject.Find("Townsman_Sailor");
				if (townsman)
				{
					sailor_ = townsman.GetComponent<Townsman>();
				}
				// The sailor stays hidden until the frozen town is cleared; the frozen town clear
				// scenario activates it at its start.
				if (sailor_ && !EventFlag.Get("ClearTownOfIcePickled"))
				{
					sailor_.SetActive(false);
				}
			}

			if (theHastysBag_ == null)
			{
				GameObject bag = GameObject.Find("bag_01");
				if (bag)
				{
					// bag_01 is found only to reach its parent, and the parent is the object that
					// is shown and hidden later.
					theHastysBag_ = bag.transform.parent.gameObject;
				}
			}
			if (theHastysBag_)
			{
				theHastysBag_.SetActive(false);
			}

			if (dialog_ == null)
			{
				// Created only on the first setup, so later setups keep using the same window.
				dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, "ClearEvent");
			}

			if (Spot_dungeon_Hojhogg_IceForest == null)
			{
				Spot_dungeon_Hojhogg_IceForest = GameObject.Find("Spot_dungeon_Hojhogg_IceForest");
			}
			if (Spot_dungeon_Hojhogg_TrollsPlankRoad == null)
			{
				Spot_dungeon_Hojhogg_TrollsPlankRoad = GameObject.Find("Spot_dungeon_Hojhogg_TrollsPlankRoad");
			}
			if (Spot_dungeon_Hojhogg_SubglacialPoint == null)
			{
				Spot_dungeon_Hojhogg_SubglacialPoint = GameObject.Find("Spot_dungeon_Hojhogg_SubglacialPoint");
			}
			if (Spot_dungeon_Hojhogg_RedNosedsHouse == null)
			{
				Spot_dungeon_Hojhogg_RedNosedsHouse = GameObject.Find("Spot_dungeon_Hojhogg_RedNosedsHouse");
			}
			if (Spot_dungeon_Hojhogg_TownOfIcePickled == null)
			{
				Spot_dungeon_Hojhogg_TownOfIcePickled = GameObject.Find("Spot_dungeon_Hojhogg_TownOfIcePickled");
			}

			// Each dungeon spot is hidden until its HeardInfoOf flag is set. Setting that flag
			// later does not show the spot by itself, so code that sets it mid-scene also
			// activates the spot, as the dogsled dialogue does.
			if (!EventFlag.Get("HeardInfoOfIceForest") && Spot_dungeon_Hojhogg_IceForest)
			{
				Spot_dungeon_Hojhogg_IceForest.SetActive(false);
			}
			if (!EventFlag.Get("HeardInfoOfTrollsPlankRoad") && Spot_dungeon_Hojhogg_TrollsPlankRoad)
			{
				Spot_dungeon_Hojhogg_TrollsPlankRoad.SetActive(false);
			}
			if (!EventFlag.Get("HeardInfoOfSubglacialPoint") && Spot_dungeon_Hojhogg_SubglacialPoint)
			{
				Spot_dungeon_Hojhogg_SubglacialPoint.SetActive(false);
			}
			if (!EventFlag.Get("HeardInfoOfRedNosedsHouse") && Spot_dungeon_Hojhogg_RedNosedsHouse)
			{
				Spot_dungeon_Hojhogg_RedNosedsHouse.SetActive(false);
			}
			if (!EventFlag.Get("HeardInfoOfTownOfIcePickled") && Spot_dungeon_Hojhogg_TownOfIcePickled)
			{
				Spot_dungeon_Hojhogg_TownOfIcePickled.SetActive(false);
			}

			if (!openPelraniaProto_)
			{
				openPelraniaProto_ = GameObject.Find("EventOpenPelraniaProto");
			}
			if (openPelraniaProto_)
			{
				// Either flag means the path to the prototype is already open, so its marker
				// object is hidden.
				if (EventFlag.Get("AlreadyOpenTrueSubglacialPoint") || EventFlag.Get("OpenTrueSubglacialPoint"))
				{
					openPelraniaProto_.SetActive(false);
				}
			}
		}

		protected override void SetSpotCallback()
		{
			//	スポットを選んで決定したときのコールバックを決めておく

			//	エンター許可判定のコールバック
			if (townScene_.decidingSpot == null)
			{
				// Both callbacks are assigned only while their slot on townScene_ is still null,
				// so a callback that is already installed is kept as it is.
				townScene_.decidingSpot = delegate(SpotType spotType, string spotID)
				{
					switch (spotType)
					{
					case SpotType.HidingShop:
						//	隠された店：OpenHidingShopが立っている間はエンター可能
						if (!EventFlag.Get("OpenHidingShop"))
						{
							// Returning false refuses the enter, and the tip message tells the
							// player the shop is not ready yet.
							BuBuTipsMessage("MES_HidingShop_notReady", null, 13, 3);
							return false;
						}
						// With OpenHidingShop set the shop enters like any other spot.
						return true;
					case SpotType.Dungeon:
						//	ダンジョン：エンター可能
						return true;
					default:
						return true;
					}
				};
			}

			//	スポットにエンターしたときの独自処理
			if (townScene_.eventOverrideSpot == null)
			{
				// Returns true for the Subglacial Point spot, which takes over its handling, and
				// false for every other spot, which leaves the default enter flow in charge.
				townScene_.eventOverrideSpot = delegate(Vector3 spotPos, string spotID)
				{
					return SubglacialPointDialogSelector(spotPos, spotID);
				};
			}
		}

		/// <summary>
		/// Scrolls the ice river texture along with the background: offset y = (scrollY + 1024) /
		/// 2048 - 0.5, so scrollY 0 gives 0, 1024 gives 0.5 and -1024 gives -0.5. Returns early
		/// until InitSituation has found ScrollBg_.
		/// </summary>
		protected override void EffectUpdate()
		{
			if (scrollBg_ == null)
			{
				return;
			}

			//	氷河川エフェクト
			effect_IceRiver_.SetTextureOffset("_MainTex", new Vector2(0.0f, (scrollBg_.GetScrollPos().y + 1024.0f) / 2048.0f - 0.5f));
		}

		/// <summary>
		/// Runs on each launch. It sets the attendant's repeat hint from story progress, then
		/// starts at most one scenario in a fixed priority order and returns. A dungeon clear
		/// scenario fires once the dungeon has been cleared at least once, or its test flag is set,
		/// while its Clear flag is still false, so each one plays a single time. When nothing
		/// starts, a pending Subglacial Point choice is resolved instead.
		/// </summary>
		protected override void LaunchScenario()
		{
			BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();

			// The welcome scenario pre-empts everything else, including setting a repeat hint.
			if (!EventFlag.Get("WelcomeHojhogg"))
			{
				//	「ようこそヨックル雪原へ」
				scenarioState_ = "WelcomeHojhogg start";
				EventManager.scenario.StartCoroutine(Scenario_WelcomeHojhogg());
				return;
			}
			else if (!EventFlag.Get("ContactDogsled"))
			{
				//	「まずはヨックル村の橇乗りに会おう」
				if (bubuTips)
				{
					bubuTips.repeatMessage = delegate(MessageWindow mw)
					{
						mw.Message("MES_ContactDogsled_repeat");
					};
				}
			}
			else if (!EventFlag.Get("ClearTroubleQuota"))
			{
				// Before the quota is reported, the hint switches from looking for troubles to
				// reporting to the elder once 3 troubles are cleared.
				if (!IsClearTrouble())
				{
					//	「困りごとがあれば取り除こう」
					if (bubuTips)
					{
						bubuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_LookingTrouble_repeat");
						};
					}
				}
				else
				{
					//	「村長に困りごとを取り除いたことを報告しよう」
					if (bubuTips)
					{
						bubuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_BuBu_ClearTrouble_repeat");
						};
					}
				}
			}
			else
			{
				// After the quota is reported the attendant has no repeat hint at all.
				if (bubuTips)
				{
					bubuTips.repeatMessage = null;
				}
			}

			// Order matters when several dungeons are cleared before returning to town: only the
			// first unflagged one plays now, and the rest play on later launches.
			if (!EventFlag.Get("ClearIceForest"))
			{
				//	挑戦済み・テストモードのチェック
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Hojhogg_IceForest") > 0 || EventFlag.Get("ClearIceForestTest"))
				{
					//	ヨックル雪原に行こう
					scenarioState_ = "ClearIceForest start";
					EventManager.scenario.StartCoroutine(Scenario_ClearIceForest());
					return;
				}
			}

			if (!EventFlag.Get("ClearTrollsPlankRoad"))
			{
				//	挑戦済み・テストモードのチェック
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Hojhogg_TrollsPlankRoad") > 0 || EventFlag.Get("ClearTrollsPlankRoadTest"))
				{
					//	一緒に座礁船に行こう
					scenarioState_ = "ClearTrollsPlankRoad start";
					EventManager.scenario.StartCoroutine(Scenario_ClearTrollsPlankRoad());
					return;
				}
			}

			if (!EventFlag.Get("ClearSubglacialPoint"))
			{
				//	挑戦済み・テストモードのチェック
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Hojhogg_SubglacialPoint") > 0 || EventFlag.Get("ClearSubglacialPointTest"))
				{
					//	トロルの調査団を帰還させに行こう
					scenarioState_ = "ClearSubglacialPoint start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSubglacialPoint());
					return;
				}
			}

			if (!EventFlag.Get("ClearTownOfIcePickled"))
			{
				//	挑戦済み・テストモードのチェック
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Hojhogg_TownOfIcePickled") > 0 || EventFlag.Get("ClearTownOfIcePickledTest"))
				{
					//	一緒に凍った街に行こう
					scenarioState_ = "ClearTownOfIcePickled start";
					EventManager.scenario.StartCoroutine(Scenario_ClearTownOfIcePickled());
					return;
				}
			}

			if (!EventFlag.Get("ClearRedNosedsHouse"))
			{
				//	挑戦済み・テストモードのチェック
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Hojhogg_RedNosedsHouse") > 0 || EventFlag.Get("ClearRedNosedsHouseTest"))
				{
					//	赤鼻の家のトラブルを解決しに行こう
					scenarioState_ = "ClearRedNosedsHouse start";
					EventManager.scenario.StartCoroutine(Scenario_ClearRedNosedsHouse());
					return;
				}
			}

			if (!EventFlag.Get("ClearTrueSubglacialPoint"))
			{
				//	挑戦済み・テストモードのチェック
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Hojhogg_TrueSubglacialPoint") > 0 || EventFlag.Get("ClearTrueSubglacialPointTest"))
				{
					//	グレイシャルポイントに戻ろう
					scenarioState_ = "ClearTrueSubglacialPoint start";
					EventManager.scenario.StartCoroutine(Scenario_ClearTrueSubglacialPoint());
					return;
				}
			}

			// The request is consumed here, so the opening scenario starts once per request.
			if (isOpenTrueSubglacialPoint_ && !EventFlag.Get("OpenTrueSubglacialPoint"))
			{
				//	「トキドラ試作機を見に行こう」
				scenarioState_ = "OpenTrueSubglacialPoint start";
				EventManager.scenario.StartCoroutine(Scenario_OpenTrueSubglacialPoint());
				isOpenTrueSubglacialPoint_ = false;
				return;
			}

			// Reached only when no scenario started, so a pending selector result is never handled
			// while a scenario is starting.
			SubglacialPointDialogResult();
		}

		protected override void LaunchScenario_AttendantOnly()
		{
			// Without a scenario pass, only the pending Subglacial Point choice is checked.
			SubglacialPointDialogResult();
		}

		private IEnumerator Scenario_WelcomeHojhogg()
		{
			// Intro cutscene. The attendant walks between two markers while the woodcutter and the
			// attendant alternate lines, and each line waits for the previous window to end before
			// the next starts.
			InitScenario();
			if (theWoodcutter_)
			{
				theWoodcutter_.SetActive(true);
				theWoodcutter_.SetEventMode(true);
				theWoodcutter_.ac.SetDir(new Vector2(1.0f, 0.0f));
				theWoodcutter_.mw.SetDisp(false);
			}

			//	斧に近づくと不味いので突入禁止
			AvatarController.ExcludeFrom(Rect.MinMaxRect(391.0f, -866.0f, 940.0f, -234.0f));

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_Entrance");
			myAvatar_.SetDir(new Vector2(-1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(-1.0f, 0.0f));

			// Automatic following is switched off and the speed raised so Walk can steer the
			// attendant between the scripted markers.
			myAttendant_.speedMax = 250.0f;
			myAttendant_.AutoAttendant(false);

			GameObject walkPos = GameObject.Find("hojhogg_bubu_pos01");
			if (walkPos)
			{
				myAttendant_.Walk(walkPos.transform.localPosition, true);
			}

			//	「新天地かぁ」
			mw_.Message("MES_WelcomeHojhogg_BuBu_01");

			//	指定位置に達したら喋る
			while (!myAttendant_.isArrived)
			{
				// The first line is shown while walking; its end is awaited only after the second
				// walk.
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);

			walkPos = GameObject.Find("hojhogg_bubu_pos02");
			if (walkPos)
			{
				myAttendant_.Walk(walkPos.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived)
			{
				yield return null;
			}

			while (!mw_.isEnd)
			{
				yield return null;
			}

			yield return new WaitForSeconds(0.5f);

			// Detaches the camera and pans it to the marker over 1 second so the woodcutter is in
			// view for the exchange.
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos((Vector2)GameObject.Find("hojhogg_camera_pos01").transform.localPosition, 1.0f);

			if (theWoodcutter_)
			{
				theWoodcutter_.mw.SetDisp(true);

				//	「どうも、お客さん」
				theWoodcutter_.mw.Message("MES_WelcomeHojhogg_Woodcutter_01");

				yield return new WaitForSeconds(0.5f);

				//	指定位置に達したら喋る
				walkPos = GameObject.Find("hojhogg_bubu_pos01");
				if (walkPos)
				{
					myAttendant_.Walk(walkPos.transform.localPosition, true);
				}

				// The woodcutter's first line plays while the attendant walks back to the first
				// marker.
				while (!theWoodcutter_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「きみは」
			mw_.Message("MES_WelcomeHojhogg_BuBu_02");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			if (theWoodcutter_)
			{
				//	「まあ、優しく出迎えられるほどこの土地は大したところじゃない」
				theWoodcutter_.mw.Message("MES_WelcomeHojhogg_Woodcutter_02");

				while (!theWoodcutter_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「ずいぶんさっぱりと」
			mw_.Message("MES_WelcomeHojhogg_BuBu_03");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			if (theWoodcutter_)
			{
				//	「ここはヨックル雪で出来た、ヨックル雪原ってトコさ」
				theWoodcutter_.mw.Message("MES_WelcomeHojhogg_Woodcutter_03");

				while (!theWoodcutter_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「なるほど」
			mw_.Message("MES_WelcomeHojhogg_BuBu_04");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			if (theWoodcutter_)
			{
				//	「何をやるにしても、ヒマな場所だよ」
				theWoodcutter_.mw.Message("MES_WelcomeHojhogg_Woodcutter_04");

				while (!theWoodcutter_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「とりあえず」
			mw_.Message("MES_WelcomeHojhogg_BuBu_05");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			// Pans the camera back to the avatar over 1 second before the attendant's closing
			// walk.
			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 1.0f);

			walkPos = GameObject.Find("hojhogg_bubu_pos02");
			if (walkPos)
			{
				myAttendant_.Walk(walkPos.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived)
			{
				yield return null;
			}

			mw_.Message("MES_WelcomeHojhogg_BuBu_06");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			// Resets the townspeople, then marks the welcome as seen and uploads the flags, so
			// LaunchScenario skips this cutscene on later launches.
			Townsman.ResetAll(null);
			EventFlag.Set("WelcomeHojhogg", true);
			EventFlag.Upload();

			while (!myAttendant_.isArrived)
			{
				yield return null;
			}

			// Setting this flag is how every scenario here signals that it has finished.
			requestTermScenario_ = true;
		}

		//	犬ぞりの男の困りごとの話
		void DogsledTrouble()
		{
			//	シナリオ開始中は何もさせない
			if (scenarioStart_)
			{
				// Ignored while a scenario runs, so a second conversation cannot start over a
				// running one.
				return;
			}

			if (!theDogsled_)
			{
				return;
			}

			//	会話ウィンドウの閉じ待ち中はしゃべらせない
			if (townScene_.IsDialogSelecting())
			{
				return;
			}

			// The avatar speaks if one exists; otherwise the attendant stands in as the speaker.
			AvatarController ac;
			if (AvatarController.myAvatar)
			{
				ac = myAvatar_;
			}
			else
			{
				ac = myAttendant_;
			}

			// Within 100 units (squared distance below 10000) the character only turns to face the
			// dogsled driver. Farther away it walks to the point 100 units from the driver on the
			// line toward itself. Example: character at (300, 0) and driver at (0, 0) gives
			// toCharacter (300, 0) and a target of (100, 0).
			Vector3 toCharacter = ac.transform.localPosition - theDogsled_.transform.localPosition;
			if (toCharacter.sqrMagnitude < 100.0f * 100.0f)
			{
				// Negating x makes the character face the NPC: a character to the right (positive
				// x) turns left.
				ac.SetDir(new Vector2(-toCharacter.x, 0.0f));
			}
			else
			{
				ac.Walk(toCharacter.normalized * 100.0f + theDogsled_.transform.localPosition, true);
			}

			// The driver's current facing is saved so the scenario can restore it when it ends.
			theDogsled_.SetKeepDir(theDogsled_.ac.GetDir());
			theDogsled_.ac.SetDirToward(ac.transform.localPosition);

			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos((Vector2)theDogsled_.transform.localPosition, 1.0f);

			// The scenario runs on the shared scenario runner and not on this object.
			EventManager.scenario.StartCoroutine(Scenario_DogsledTrouble());
		}

		private IEnumerator Scenario_DogsledTrouble()
		{
			InitScenario();

			// Marks the selector as owned by a scenario while it is open; the mark is cleared
			// right after the selector ends.
			townScene_.SetScenarioDialogSelecting(true);

			AvatarController ac;
			if (AvatarController.myAvatar)
			{
				ac = myAvatar_;
			}
			else
			{
				ac = myAttendant_;
			}

			// The speech offset depends on whether the avatar or the attendant is speaking.
			Vector3 mwOffset = ac == myAvatar_ ? EventUty.mwOffsetAvatar : EventUty.mwOffsetAttendant;

			//	「手が足りないんだ」
			townScene_.StartSelectorDialog("", !EventFlag.Get("ClearTroubleQuota") ? "MES_Dogsled_DogsledTrouble_Q01" : "MES_Dogsled_DogsledTrouble_Q02", ac.transform.localPosition + mwOffset, true, false);

			while (!townScene_.GetDlgWin().IsDialogEnd())
			{
				// Each frame keeps the selector attached to the moving character and clamps it to
				// the visible scroll area.
				townScene_.GetDlgWin().SetPos(ac.transform.localPosition + EventUty.mwOffsetAvatar);
				townScene_.GetDlgWin().FixPos(townScene_.GetSceneBg().GetScrollBg().dispArea);

				yield return null;
			}

			townScene_.SetScenarioDialogSelecting(false);

			EventManager.SetTownOperate(false);
			// Townsman control is off and the driver is put in event mode only after the choice,
			// for the answer lines.
			theDogsled_.SetEventMode(true);

			//	回答
			if (townScene_.GetDlgWin().GetDialogResult() == DialogWindow.DlgResult.Choice_0)
			{
				//	Ａ：いくぞ、困りごと退治
				if (TROUBLE_COUNT - GetClearTroubleCount() > 0)
				{
					//	「まだまだ困りごとがあるんだ」（%1は解決済みの件数）
					theDogsled_.mw.dialogWindow.SetPresetText(0, GetClearTroubleCount().ToString());
					// With fewer than 3 cleared, the count fills placeholder 0 of the message; for
					// example, 2 cleared shows 2.
					theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_01");
					while (!theDogsled_.mw.isEnd)
					{
						yield return null;
					}

					//	困りごと解決数に応じた相槌
					switch (GetClearTroubleCount())
					{
					// Only counts 0, 1 and 2 can reach this switch, since the branch needs fewer
					// than 3. The wait after the switch also covers the case 0 message.
					case 0:
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_01_A");
						break;
					case 1:
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_01_B");
						while (!theDogsled_.mw.isEnd)
						{
							yield return null;
						}
						break;
					case 2:
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_01_C");
						while (!theDogsled_.mw.isEnd)
						{
							yield return null;
						}
						break;
					}

					while (!theDogsled_.mw.isEnd)
					{
						yield return null;
					}
				}
				else
				{
					// Six cleared with the quota already reported gives the all-cleared reply. Any
					// other case in this branch, including the first time the quota is met, shows
					// the count instead.
					if (IsClearTroubleAll() && EventFlag.Get("ClearTroubleQuota"))
					{
						//	「なに、困りごとを退治した順番だと」
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_01_all");
						while (!theDogsled_.mw.isEnd)
						{
							yield return null;
						}
					}
					else
					{
						//	「なんだい。困りごと退治を全て済ませたというのかい」
						theDogsled_.mw.dialogWindow.SetPresetText(0, GetClearTroubleCount().ToString());
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_05");
						while (!theDogsled_.mw.isEnd)
						{
							yield return null;
						}
					}

					//	初めて
					if (!EventFlag.Get("ClearTroubleQuota"))
					{
						//	「あたしが言うのもなんだけど、まさか本当に、この短期間で達成しちまうなんてね」
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_02");
						while (!theDogsled_.mw.isEnd)
						{
							yield return null;
						}

						//	「村長に報告しておくれ」
						theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A01_03");
						while (!theDogsled_.mw.isEnd)
						{
							yield return null;
						}

						// Once this is set, LaunchScenario drops the repeat hint and the prompt
						// switches to its second wording.
						EventFlag.Set("ClearTroubleQuota", true);
						EventFlag.Upload();
					}
				}
			}
			//	回答
			else if (townScene_.GetDlgWin().GetDialogResult() == DialogWindow.DlgResult.Choice_1)
			{
				//	Ｂ：凍った街って?
				//	「すでにヒーローが調査済みだが、凍った家が多すぎて調査が追い付いていない場所なんだ。集められるだけの仲間を集めて、じっくり調べる」
				theDogsled_.mw.Message(!EventFlag.Get("ClearTownOfIcePickled") ? "MES_Dogsled_DogsledTrouble_A02_01" : "MES_Dogsled_DogsledTrouble_A02_02");
				while (!theDogsled_.mw.isEnd)
				{
					yield return null;
				}

				//	凍らされた街の初見
				if (!EventFlag.Get("HeardInfoOfTownOfIcePickled"))
				{
					// The frozen town spot is unlocked and shown at once, matching what
					// InitSituation would do on the next setup.
					EventFlag.Set("HeardInfoOfTownOfIcePickled", true);
					EventFlag.Upload();

					if (Spot_dungeon_Hojhogg_TownOfIcePickled)
					{
						Spot_dungeon_Hojhogg_TownOfIcePickled.SetActive(true);
					}
				}
			}
			//	回答
			else if (townScene_.GetDlgWin().GetDialogResult() == DialogWindow.DlgResult.Choice_2)
			{
				//	Ｃ：まだ大丈夫……
				//	「気になるのなら無理をしちゃいけないよ。でも、そのうち寒さに耐えかねて麓の村に帰ってしまう人もいたから、困るときはどうかあたしを頼るんだよ」
				theDogsled_.mw.Message("MES_Dogsled_DogsledTrouble_A03_01");
				while (!theDogsled_.mw.isEnd)
				{
					yield return null;
				}
			}

			Townsman.ResetAll(null);
			// Restores the facing the driver had before the talk.
			theDogsled_.ac.SetDir(theDogsled_.GetKeepDir());
			requestTermScenario_ = true;
		}


		//	ニーナへの雑談
		void QuestionToNina()
		{
			//	シナリオ開始中は何もさせない
			if (scenarioStart_)
			{
				return;
			}

			if (!nina_)
			{
				return;
			}

			//	会話ウィンドウの閉じ待ち中はしゃべらせない
			if (townScene_.IsDialogSelecting())
			{
				return;
			}

			//	キャラクターの場所
			AvatarController ac;
			if (AvatarController.myAvatar)
			{
				ac = myAvatar_;
			}
			else
			{
				ac = myAttendant_;
			}

			// Same approach rule as the dogsled talk: face Nina within 100 units, otherwise walk
			// to the point 100 units from her.
			Vector3 toCharacter = ac.transform.localPosition - nina_.transform.localPosition;
			if (toCharacter.sqrMagnitude < 100.0f * 100.0f)
			{
				ac.SetDir(new Vector2(-toCharacter.x, 0.0f));
			}
			else
			{
				ac.Walk(toCharacter.normalized * 100.0f + nina_.transform.localPosition, true);
			}

			// Nina's facing is saved so the scenario can restore it afterwards.
			nina_.SetKeepDir(nina_.ac.GetDir());
			nina_.ac.SetDirToward(ac.transform.localPosition);

			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos((Vector2)nina_.transform.localPosition, 1.0f);

			EventManager.scenario.StartCoroutine(Scenario_QuestionToNina());
		}

		private IEnumerator Scenario_QuestionToNina()
		{
			InitScenario();

			AvatarController ac;
			if (AvatarController.myAvatar)
			{
				ac = myAvatar_;
			}
			else
			{
				ac = myAttendant_;
			}

			// Town control is off while Nina's opening line plays.
			EventManager.SetTownOperate(false);

			nina_.SetEventMode(true);
			nina_.mw.SetDisp(true);

			//	「見ての通り、凍った街を見つけた」
			nina_.mw.Message("MES_Nina_ClearedTroubleNina_01");

			while (!nina_.mw.isEnd)
			{
				yield return null;
			}

			// Town control is re-enabled only while the selector is open, then disabled again for
			// the answer lines.
			EventManager.SetTownOperate(true);

			Vector3 mwOffset = ac == myAvatar_ ? EventUty.mwOffsetAvatar : EventUty.mwOffsetAttendant;

			//	「どういうこと」
			if (EventFlag.Get("HeardClearedTroubleNina_A") && EventFlag.Get("HeardClearedTroubleNina_B"))
			{
				// The question variant follows what has been heard: A and B both heard gives
				// Q02_C, A alone gives Q02_B, anything else gives Q02_A.
				townScene_.StartSelectorDialog("", "MES_Nina_ClearedTroubleNina_Q02_C", ac.transform.localPosition + mwOffset, true, false);
			}
			else if (EventFlag.Get("HeardClearedTroubleNina_A"))
			{
				townScene_.StartSelectorDialog("", "MES_Nina_ClearedTroubleNina_Q02_B", ac.transform.localPosition + mwOffset, true, false);
			}
			else
			{
				townScene_.StartSelectorDialog("", "MES_Nina_ClearedTroubleNina_Q02_A", ac.transform.localPosition + mwOffset, true, false);
			}

			while (!townScene_.GetDlgWin().IsDialogEnd())
			{
				townScene_.GetDlgWin().SetPos(ac.transform.localPosition + EventUty.mwOffsetAvatar);
				townScene_.GetDlgWin().FixPos(townScene_.GetSceneBg().GetScrollBg().dispArea);

				yield return null;
			}

			EventManager.SetTownOperate(false);

			//	回答
			if (townScene_.GetDlgWin().GetDialogResult() == DialogWindow.DlgResult.Choice_0)
			{
				//	Ａ：地面が凍らないよう、暖められていた街ってこと
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A01_01");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				//	相槌
				mw_.Message("MES_BuBu_ClearedTroubleNina_A01_01");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				//	「さすが、まるで見てきたようなことを言うね」
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A01_02");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				//	相槌
				mw_.Message("MES_BuBu_ClearedTroubleNina_A01_02");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				//	「きっとこの土地には、あんた達を呼ぶ何かがまだ隠されてるんだよ」
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A01_03");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				// The release flag alone decides whether this line plays; the check below actually
				// opens the path.
				bool isOpen = EventFlag.Get("TrueSubglacialPointRelease");
				if (isOpen && !EventFlag.Get("ClearTrueSubglacialPoint"))
				{
					//	「どうやらあたしたちの知らない間に、誰かが氷漬けの街までの道を開いたみたいなんだ。きっとこの土地に伝わる秘密をカギにしたんだと思うけど、もうあたしたちが入れるようになってた」
					nina_.mw.Message("MES_Nina_ClearedTroubleNina_A01_04");

					while (!nina_.mw.isEnd)
					{
						yield return null;
					}
				}

				if (EventFlag.Get("TrueSubglacialPointRelease"))
				{
					// Runs while either open flag is still false and sets both, so the prototype
					// marker is hidden and the two-way Subglacial Point choice can become
					// available.
					if (!EventFlag.Get("AlreadyOpenTrueSubglacialPoint") || !EventFlag.Get("OpenTrueSubglacialPoint"))
					{
						EventFlag.Set("AlreadyOpenTrueSubglacialPoint", true);
						EventFlag.Set("OpenTrueSubglacialPoint", true);
						EventFlag.Upload();

						if (openPelraniaProto_ && openPelraniaProto_.activeSelf)
						{
							openPelraniaProto_.SetActive(false);
						}
					}
				}

				// Records answer A, which both OpenTrueSubglacialPoint and the two-way selector
				// require.
				if (!EventFlag.Get("HeardClearedTroubleNina_A"))
				{
					EventFlag.Set("HeardClearedTroubleNina_A", true);
					EventFlag.Upload();
				}
			}
			//	回答
			else if (townScene_.GetDlgWin().GetDialogResult() == DialogWindow.DlgResult.Choice_1)
			{
				//	Ｂ：トキドラ試作機について
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A02_01");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				// Three-state reply: path not open, open but the true dungeon not cleared, or open
				// and cleared.
				bool isOpen = EventFlag.Get("OpenTrueSubglacialPoint");
				if (!isOpen)
				{
					//	まだ入れない
					nina_.mw.Message("MES_Nina_ClearedTroubleNina_A02_01_A");

					while (!nina_.mw.isEnd)
					{
						yield return null;
					}
				}
				else if (!EventFlag.Get("ClearTrueSubglacialPoint"))
				{
					//	入れるようになったが行ってない
					nina_.mw.Message("MES_Nina_ClearedTroubleNina_A02_01_B");

					while (!nina_.mw.isEnd)
					{
						yield return null;
					}
				}
				else
				{
					//	いれるようになっていて、行ったことがある
					nina_.mw.Message("MES_Nina_ClearedTroubleNina_A02_01_C");

					while (!nina_.mw.isEnd)
					{
						yield return null;
					}
				}

				//	相槌
				mw_.Message("MES_BuBu_ClearedTroubleNina_A02_01");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				//	「ひょっとすると、あんた達だけでなく、キドラも、自然が持つ大きな力に導かれているのかも知れないね」
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A02_02");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				// Recording B changes which question variant is offered on the next talk.
				if (!EventFlag.Get("HeardClearedTroubleNina_B"))
				{
					EventFlag.Set("HeardClearedTroubleNina_B", true);
					EventFlag.Upload();
				}
			}
			//	回答
			else if (townScene_.GetDlgWin().GetDialogResult() == DialogWindow.DlgResult.Choice_2)
			{
				//	Ｃ：そう，あなた達だけではないの……
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A03_01");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				//	相槌
				mw_.Message("MES_BuBu_ClearedTroubleNina_A03_01");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				//	「あんた達ヒーロー一行の真似だとしたら、怪しい気配がするけどね」
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A03_02");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				//	相槌
				mw_.Message("MES_BuBu_ClearedTroubleNina_A03_02");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				//	「ただ、武術を背負う者として、道を切り開こうとする熱い気持ちは分かるよ。あたしだって鼻が真っ赤だが意志は熱いからね」
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A03_03");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				//	相槌
				mw_.Message("MES_BuBu_ClearedTroubleNina_A03_03");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				//	「トキドラだなんて名前つけてる奴らが、あたしなんかと同じように寒空の下で頑張ってるんだね。この土地の人たちの代わりに、あたしも一言礼を言っておくよ（フェードアウト）」
				nina_.mw.Message("MES_Nina_ClearedTroubleNina_A03_04");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}

				if (!EventFlag.Get("HeardClearedTroubleNina_C"))
				{
					EventFlag.Set("HeardClearedTroubleNina_C", true);
					EventFlag.Upload();
				}
			}

			Townsman.ResetAll(null);
			// Restores Nina's facing saved before the talk.
			nina_.ac.SetDir(nina_.GetKeepDir());
			requestTermScenario_ = true;
		}

		//	村長様への報告
		void ReportToTheElder()
		{
			//	シナリオ開始中は何もさせない
			if (scenarioStart_)
			{
				return;
			}

			if (!theElder_)
			{
				return;
			}

			//	会話ウィンドウの閉じ待ち中はしゃべらせない
			if (townScene_.IsDialogSelecting())
			{
				return;
			}

			AvatarController ac;
			if (AvatarController.myAvatar)
			{
				ac = myAvatar_;
			}
			else
			{
				ac = myAttendant_;
			}

			Vector3 toCharacter = ac.transform.localPosition - theElder_.transform.localPosition;
			if (toCharacter.sqrMagnitude < 100.0f * 100.0f)
			{
				ac.SetDir(new Vector2(-toCharacter.x, 0.0f));
			}
			else
			{
				ac.Walk(toCharacter.normalized * 100.0f + theElder_.transform.localPosition, true);
			}

			// Unlike the other talks, the saved facing is fixed to the right, so the elder always
			// ends facing right.
			theElder_.SetKeepDir(new Vector2(1.0f, 0.0f));
			theElder_.ac.SetDirToward(ac.transform.localPosition);

			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos((Vector2)theElder_.transform.localPosition, 1.0f);

			EventManager.scenario.StartCoroutine(Scenario_ReportToTheElder());
		}

		private IEnumerator Scenario_ReportToTheElder()
		{
			InitScenario();

			EventManager.SetTownOperate(false);

			theElder_.SetEventMode(true);
			theElder_.mw.SetDisp(true);

			// The current sequence is cast to the town sequence, and the follow scene's selected
			// timeline events are copied into an array.
			TownSeqObj seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			FollowScene.TimelineEventInfo[] selectItemIDs = seqObj.GetFollowScene().GetSelectItemIDs().ToArray();

			//! 指定つながりを持っているかどうか
			if (selectItemIDs.Length >= 2 &&
				selectItemIDs[0].type == TimelineEventType.BuyItemPrice &&
				selectItemIDs[1].type == TimelineEventType.BuyItemPrice &&
				selectItemIDs[0].itemID != string.Empty && selectItemIDs[1].itemID != string.Empty &&
				selectItemIDs[0].itemID.Equals(selectItemIDs[1].itemID))
			{
				// Qualifies only when the first two selected events are both BuyItemPrice for the
				// same non-empty item ID. That item's display name fills placeholder 0 of the
				// elder's line.
				theElder_.mw.dialogWindow.SetPresetText(0, EquipmentData.GetDispName(selectItemIDs[0].itemID));
				theElder_.mw.Message("MES_TheElder_TouchedTimeline_01");
				while (!theElder_.mw.isEnd)
				{
					yield return null;
				}

				//	「ヨックル雪で凍った家々を解放し、広場へ集め捧げろ」の報告
				Dictionary<string, object> sendFlag = new Dictionary<string, object>();
				// The claim carries the ClearTheEldersTrouble flag together with the item ID.
				sendFlag.Add("ClearTheEldersTrouble", true);
				NetRequest request = NetRequestFactory.BuildClaimEventPresentRequest(selectItemIDs[0].itemID, sendFlag);
				// Block doubles as the completion signal: the coroutine loops until the success
				// callback sets it back to false.
				request.Block = true;
				request.Callback += delegate(IDictionary<string, object> response)
				{
					// Each response key that is a valid ID of any of the four item kinds
					// overwrites itemID_ and itemNum_, so with several matches the last one
					// enumerated wins.
					foreach (KeyValuePair<string, object> pair in response)
					{
						//	アイテムのIDかどうかでやる　-- idだけが返ってくるように修正された
						if (EquipmentData.IsValidID(pair.Key) ||
							AccessoryItemData.IsValidID(pair.Key) ||
							IngredientItemData.IsValidID(pair.Key) ||
							ConsumableItemData.IsValidID(pair.Key))
						{
							itemID_ = pair.Key.ToString();
							itemNum_ = int.Parse(pair.Value.ToString());
						}
					}

					//! 成功したら改めてインベントリー情報を取得する。
					NetRequest inventoryRequest = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
					// The inventory refresh is sent from inside the claim callback, so it only
					// follows a successful claim; its own callback rebuilds the town inventory
					// list.
					inventoryRequest.Block = true;
					inventoryRequest.Callback += delegate (IDictionary<string, object> invResponse) {
						//! インベントリのリスト更新。
						TownSeqObj tsObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						tsObj.SetupInventoryList();
					};
					NetServiceLocator.GetService().SendRequest(inventoryRequest);

					// Releases the wait loop right after the refresh is sent, without waiting for
					// the refresh to return.
					request.Block = false;
				};
				request.ErrorResultCallback += delegate (IDictionary<string, object> response, DialogWindow.DlgResult result) {
					// An error that the user confirmed with Decide resets the townspeople and asks
					// the scenario to end.
					if (response.ContainsKey("error") == true && response["error"] != null && result == DialogWindow.DlgResult.Decide)
					{
						Townsman.ResetAll(null);
						theElder_.ac.SetDir(theElder_.GetKeepDir());
						requestTermScenario_ = true;
					}
				};
				NetServiceLocator.GetService().SendRequest(request);
				while (request.Block)
				{
					yield return null;
				}

				//	数秒まって（フェードアウトして）
				yield return new WaitForSeconds(1.0f);

				//! ウィンドウ表示する
				if (dialog_ != null)
				{
					// The popup runs asynchronously with game operation disabled until its OK
					// callback ends the dialog and re-enables operation.
					dialog_.Async = true;
					dialog_.SetFullWidth(false);
					GameMain.SetOperate(false);
					// A quantity of 0 or 1 uses the single-item text; 2 or more also passes the
					// count. The item name key is MES_Equip_ plus the ID for equipment, otherwise
					// MES_ plus the ID.
					if (itemNum_ < 2)
					{
						dialog_.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveItem", null, null, new List<string> { TextMng.GetTextObj((!EquipmentItemData.IsValidID(itemID_) ? "MES_" : "MES_Equip_") + itemID_).GetDispText(0) });
					}
					else
					{
						dialog_.StartDialog(DialogWindow.DlgType.OK, "MES_ReceiveItems", null, null, new List<string> { TextMng.GetTextObj((!EquipmentItemData.IsValidID(itemID_) ? "MES_" : "MES_Equip_") + itemID_).GetDispText(0), itemNum_.ToString()});
					}
					dialog_.Callback += delegate (DialogWindow.DlgResult result, DialogWindow window)
					{
						dialog_.EndDialog();
						GameMain.SetOperate(true);
					};
					// Centred at the origin with no tail, shown in front and opaque.
					dialog_.SetPos(Vector3.zero);
					dialog_.SetTailAlign(DialogWindow.TailAlign.Center);
					dialog_.SetTailDisp(false);
					dialog_.SetForefront(true);
					dialog_.SetTransparent(false);
					dialog_.SetEnterType(DialogWindow.EnterType.None);
					while (!dialog_.IsDialogEnd())
					{
						yield return null;
					}

				}

				yield return new WaitForSeconds(0.5f);

				//	困りごとを解決していたら
				StartClearTroubleCountDialog("MES_TheElder_ClearTrouble");
				// The count popup shows cleared troubles plus one, because ClearTheEldersTrouble
				// is set only afterwards; with 2 already cleared it reads 3.
				while (!dialog_.IsDialogEnd())
				{
					yield return null;
				}

				//	解決した
				EventFlag.Set("ClearTheEldersTrouble", true);
				// Uploaded right after the popup, so the counter and the quota checks below
				// already include the elder's trouble.
				EventFlag.Upload();

				//	規定数解決での報告
				if (IsClearTrouble() && !EventFlag.Get("ClearTroubleBuBuReport"))
				{
					//	「村長に困りごとを取り除いたことを報告しよう」
					mw_.Message("MES_BuBu_ClearTrouble_repeat");

					while (!mw_.isEnd)
					{
						yield return null;
					}

					// The attendant's quota line plays once across all clear scenarios, guarded by
					// ClearTroubleBuBuReport.
					EventFlag.Set("ClearTroubleBuBuReport", true);
					EventFlag.Upload();
				}
			}
			else
			{
				// Without the matching pair of purchases the elder gives the not-yet reply and no
				// flag changes.
				theElder_.mw.Message("MES_TheElder_NotTouchTimeline_01");
				while (!theElder_.mw.isEnd)
				{
					yield return null;
				}
			}

			Townsman.ResetAll(null);
			theElder_.ac.SetDir(theElder_.GetKeepDir());
			requestTermScenario_ = true;
		}

		//	ダンジョン「ヨックル雪原」シナリオ
		private IEnumerator Scenario_ClearIceForest()
		{
			// Shared shape of the clear scenarios: place the party at the dungeon's start marker,
			// show the clear telop, hand out the one-time bonus, offer to share the clear, show
			// the trouble count, then set and upload the Clear flag.
			InitScenario();
			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_IceForest");
			myAvatar_.SetDir(new Vector2(1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(1.0f, 0.0f));

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd())
			{
				yield return null;
			}

			// EventPresent.Already keeps the bonus one-time. The onTermScenario handler terminates
			// the present if the scenario ends while it is still waiting for receipt.
			if (!EventPresent.Already("bonus_dungeon_Hojhogg_IceForest"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Hojhogg_IceForest");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while (!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			// Yes-or-no prompt: only Decide sends the clear to the share service, and
			// YesNoDialogEnd's return value replaces dlg_.
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { 
				TextMng.GetTextObj("MES_dungeon_Hojhogg_IceForest").GetDispText(0)
			});

			while (!dlg_.IsDialogEnd())
			{
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Hojhogg_IceForest");
			}

			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			//	困りごとを解決していたら
			StartClearTroubleCountDialog("MES_Woodcutter_ClearTrouble");
			// The shown count is cleared troubles plus one, since ClearIceForest is set only after
			// this popup.
			while (!dialog_.IsDialogEnd())
			{
				yield return null;
			}

			//	解決した
			EventFlag.Set("ClearIceForest", true);
			// With the Clear flag saved, LaunchScenario does not replay this scenario.
			EventFlag.Upload();

			//	規定数解決での報告
			if (IsClearTrouble() && !EventFlag.Get("ClearTroubleBuBuReport"))
			{
				//	「村長に困りごとを取り除いたことを報告しよう」
				mw_.Message("MES_BuBu_ClearTrouble_repeat");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				EventFlag.Set("ClearTroubleBuBuReport", true);
				EventFlag.Upload();
			}
			// Ends the scenario whether or not the quota line played.
			requestTermScenario_ = true;
		}

		//	ダンジョン「橇道」シナリオ
		private IEnumerator Scenario_ClearTrollsPlankRoad()
		{
			// Same sequence as the ice forest clear, with its own start marker, bonus and dungeon
			// ID; the woodcutter's count message is reused.
			InitScenario();
			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_TrollsPlankRoad");
			myAvatar_.SetDir(new Vector2(1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(1.0f, 0.0f));

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd())
			{
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Hojhogg_TrollsPlankRoad"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Hojhogg_TrollsPlankRoad");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while (!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { 
				TextMng.GetTextObj("MES_dungeon_Hojhogg_TrollsPlankRoad").GetDispText(0)
			});

			while (!dlg_.IsDialogEnd())
			{
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Hojhogg_TrollsPlankRoad");
			}

			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			//	困りごとを解決していたら
			StartClearTroubleCountDialog("MES_Woodcutter_ClearTrouble");
			while (!dialog_.IsDialogEnd())
			{
				yield return null;
			}

			//	解決した
			EventFlag.Set("ClearTrollsPlankRoad", true);
			// Saved after the popup, so the quota check below counts this dungeon.
			EventFlag.Upload();

			//	規定数解決での報告
			if (IsClearTrouble() && !EventFlag.Get("ClearTroubleBuBuReport"))
			{
				//	「村長に困りごとを取り除いたことを報告しよう」
				mw_.Message("MES_BuBu_ClearTrouble_repeat");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				EventFlag.Set("ClearTroubleBuBuReport", true);
				EventFlag.Upload();
			}
			requestTermScenario_ = true;
		}

		//	ダンジョン「グレイシャルポイント」シナリオ
		private IEnumerator Scenario_ClearSubglacialPoint()
		{
			InitScenario();

			// Blocks the player from x -375 to 300 and y -239 to 530 during this scenario.
			AvatarController.ExcludeFrom(Rect.MinMaxRect(-375.0f, -239.0f, 300.0f, 530.0f));

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_SubglacialPoint");
			myAvatar_.SetDir(new Vector2(1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(1.0f, 0.0f));

			if (nina_ != null)
			{
				// Nina is shown and turned left here, ahead of the conversation that follows the
				// rewards.
				nina_.SetActive(true);
				nina_.ac.SetDir(new Vector2(-1.0f, 0.0f));
			}

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd())
			{
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Hojhogg_SubglacialPoint"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Hojhogg_SubglacialPoint");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while (!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { 
				TextMng.GetTextObj("MES_dungeon_Hojhogg_SubglacialPoint").GetDispText(0)
			});

			while (!dlg_.IsDialogEnd())
			{
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Hojhogg_SubglacialPoint");
			}

			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			//	困りごとを解決していたら
			StartClearTroubleCountDialog("MES_Nina_ClearTrouble");
			// Count popup first, then the camera pans to Nina for the talk.
			while (!dialog_.IsDialogEnd())
			{
				yield return null;
			}

			if (nina_ != null)
			{
				// The camera pans only when Nina exists; her lines are skipped without her while
				// the attendant's lines still play.
				townScene_.FollowingCamera(false);
				scrollBg_.MoveScrollPos((Vector2)nina_.transform.localPosition, 1.0f);
			}

			//	「ヨックル雪原の調査団として来たんだけど」
			if (nina_)
			{
				nina_.SetEventMode(true);
				nina_.mw.Message("MES_Nina_ClearTroubleNina_01");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「凍る前に調べたほうがよさげだな」
			mw_.Message("MES_BuBu_ClearTroubleNina_01");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「駄目だよ。洞窟の中にいる人達は、ヨックル雪原でモグラ汁を食べた人に着いて来ただけだろ」
			if (nina_)
			{
				nina_.mw.Message("MES_Nina_ClearTroubleNina_02");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「じゃ、どうやってここまで来て、あのボスと戦わせたんだ」
			mw_.Message("MES_BuBu_ClearTroubleNina_02");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「彼らが冒険者だとしても、このグレイシャルポイントはヒーローの情報にすら記録されてないよ。そうよね、チョモラン」
			if (nina_)
			{
				nina_.mw.Message("MES_Nina_ClearTroubleNina_03");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	こちらを調査していたら
			if (!EventFlag.Get("GetChurchInformation") || EventFlag.Get("GoneTheHasty"))
			{
				//	「んじゃ、これは何だ」
				mw_.Message("MES_BuBu_ClearTroubleNina_03_A");

				// This branch runs when GetChurchInformation is unset or GoneTheHasty is set: the
				// attendant walks to the bag marker and the bag appears on arrival. In the other
				// branch the bag appears only after Nina's reply.
				while (!mw_.isEnd)
				{
					yield return null;
				}

				// Automatic following is turned off so the attendant can walk to the scripted bag
				// marker.
				myAttendant_.AutoAttendant(false);

				GameObject bagPos = GameObject.Find("hojhogg_bubu_pos_Bag");
				if (bagPos)
				{
					myAttendant_.Walk(bagPos.transform.localPosition, true);
				}

				while (!myAttendant_.isArrived)
				{
					yield return null;
				}

				//	愚者の足跡の出現
				if (theHastysBag_)
				{
					theHastysBag_.SetActive(true);
				}

				yield return new WaitForSeconds(0.5f);

				if (nina_)
				{
					//	「赤い鼻の家のトラブル参照」
					nina_.mw.Message("MES_Nina_ClearTroubleNina_04_A");

					while (!nina_.mw.isEnd)
					{
						yield return null;
					}
				}
			}
			//	こちらを回収していたら
			else
			{
				//	「たぶん役に立つモン」
				mw_.Message("MES_BuBu_ClearTroubleNina_03_B");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				if (nina_)
				{
					//	「赤い鼻の家のトラブル参照」
					nina_.mw.Message("MES_Nina_ClearTroubleNina_04_B");

					while (!nina_.mw.isEnd)
					{
						yield return null;
					}
				}

				yield return new WaitForSeconds(0.2f);

				//	愚者の足跡の出現
				if (theHastysBag_)
				{
					theHastysBag_.SetActive(true);
				}

				yield return new WaitForSeconds(0.5f);
			}
	
			//	「なんでこんなとこに」
			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			// The selector speaks from the avatar; the reference is moved back to the attendant
			// right after.
			mw_.Selector("", null, "MES_Nina_ClearTroubleNina_Q01");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「”捨てられた”って書いてあるんだよ」
			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			mw_.Message("MES_BuBu_ClearTroubleNina_04");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			myAttendant_.AutoAttendant(false);
			GameObject bag02Pos = GameObject.Find("hojhogg_bubu_pos_Bag02");
			if (bag02Pos)
			{
				myAttendant_.Walk(bag02Pos.transform.localPosition, true);
			}

			while (!myAttendant_.isArrived)
			{
				yield return null;
			}

			if (theHastysBag_)
			{
				// The bag is hidden again once the attendant reaches the second marker.
				theHastysBag_.SetActive(false);
			}

			yield return new WaitForSeconds(0.5f);

			//	「…なんだ、これ」
			mw_.Message("MES_BuBu_ClearTroubleNina_05");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			if (nina_)
			{
				//	「んと、足跡みたいだね。ヒーローの声を聞き取ったと思ったら、まず足跡が見えるように見えるか見えないかのギリギリの色が地面についてるんだ。そしたら、ヒーローの目には、よく見えた」
				nina_.mw.Message("MES_Nina_ClearTroubleNina_05");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	カメラを画面中央に戻す
			townScene_.FollowingCamera(true);
			// Camera following is restored before the flags are saved.
			scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 1.0f);

			//	トキドラ試作機への道が開放されていたら
			if (EventFlag.Get("TrueSubglacialPointRelease"))
			{
				// These two flags go out with the same Upload as ClearSubglacialPoint below.
				EventFlag.Set("AlreadyOpenTrueSubglacialPoint", true);
				EventFlag.Set("OpenTrueSubglacialPoint", true);

				if (openPelraniaProto_ && openPelraniaProto_.activeSelf)
				{
					openPelraniaProto_.SetActive(false);
				}
			}

			// Saved after the conversation, so the quota check below counts this dungeon.
			EventFlag.Set("ClearSubglacialPoint", true);
			EventFlag.Upload();

			//	規定数解決での報告
			if (IsClearTrouble() && !EventFlag.Get("ClearTroubleBuBuReport"))
			{
				//	「村長に困りごとを取り除いたことを報告しよう」
				mw_.Message("MES_BuBu_ClearTrouble_repeat");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				EventFlag.Set("ClearTroubleBuBuReport", true);
				EventFlag.Upload();
			}
			requestTermScenario_ = true;
		}

		//	ダンジョン「凍った街」シナリオ
		private IEnumerator Scenario_ClearTownOfIcePickled()
		{
			InitScenario();

			if (sailor_)
			{
				// The sailor becomes visible here, in line with InitSituation hiding it until this
				// clear.
				sailor_.SetActive(true);
			}

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_TownOfIcePickled");
			myAvatar_.SetDir(new Vector2(1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(1.0f, 0.0f));

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd())
			{
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Hojhogg_TownOfIcePickled"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Hojhogg_TownOfIcePickled");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while (!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { 
				TextMng.GetTextObj("MES_dungeon_Hojhogg_TownOfIcePickled").GetDispText(0)
			});

			while (!dlg_.IsDialogEnd())
			{
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Hojhogg_TownOfIcePickled");
			}

			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			//	困りごとを解決していたら
			StartClearTroubleCountDialog("MES_Dogsled_ClearTrouble");
			while (!dialog_.IsDialogEnd())
			{
				yield return null;
			}

			//	解決した
			EventFlag.Set("ClearTownOfIcePickled", true);
			// Saved after the popup, so the quota check below counts the frozen town.
			EventFlag.Upload();

			//	規定数解決での報告
			if (IsClearTrouble() && !EventFlag.Get("ClearTroubleBuBuReport"))
			{
				//	「村長に困りごとを取り除いたことを報告しよう」
				mw_.Message("MES_BuBu_ClearTrouble_repeat");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				EventFlag.Set("ClearTroubleBuBuReport", true);
				EventFlag.Upload();
			}
			requestTermScenario_ = true;
		}

		//	ダンジョン「赤鼻の家」シナリオ
		private IEnumerator Scenario_ClearRedNosedsHouse()
		{
			InitScenario();
			// Blocks the player from x 144 to 1026 and y -392 to 706 during this scenario.
			AvatarController.ExcludeFrom(Rect.MinMaxRect(144.0f, -392.0f, 1026.0f, 706.0f));

			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_RedNosedsHouse");
			myAvatar_.SetDir(new Vector2(-1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(-1.0f, 0.0f));

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd())
			{
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Hojhogg_RedNosedsHouse"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Hojhogg_RedNosedsHouse");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while (!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { 
				TextMng.GetTextObj("MES_dungeon_Hojhogg_RedNosedsHouse").GetDispText(0)
			});

			while (!dlg_.IsDialogEnd())
			{
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Hojhogg_RedNosedsHouse");
			}

			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			//	数秒まって（フェードアウトして）
			yield return new WaitForSeconds(0.5f);

			//	困りごとを解決していたら
			StartClearTroubleCountDialog("MES_TheElder_ClearTrouble");
			while (!dialog_.IsDialogEnd())
			{
				yield return null;
			}

			//	村長に状況を伝える
			if (theElder_ != null)
			{
				// The camera pans to the elder only when he exists; his lines are also skipped
				// without him.
				townScene_.FollowingCamera(false);
				scrollBg_.MoveScrollPos((Vector2)theElder_.transform.localPosition, 1.0f);
			}

			//	「手当先の奥に、”挑戦者”の文字が記されていて、そこに群がっていたよ」
			if (theElder_)
			{
				theElder_.SetEventMode(true);
				theElder_.mw.Message("MES_TheElder_ClearRedNosedsHouse_01");
				while (!theElder_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「作った人が、この土地を守ることを期待している人間がまだいる」
			mw_.Message("MES_BuBu_ClearRedNosedsHouse_01");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「結局、ヨックル雪原に坐す存在として、門番を創った人ですら、土地を守りたいと思ったんだろうな…」
			if (theElder_)
			{
				theElder_.mw.Message("MES_TheElder_ClearRedNosedsHouse_02");
				while (!theElder_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	カメラを画面中央に戻す
			townScene_.FollowingCamera(true);
			scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 1.0f);

			// Saved after the elder's talk, so the quota check below counts this dungeon.
			EventFlag.Set("ClearRedNosedsHouse", true);
			EventFlag.Upload();

			//	規定数解決での報告
			if (IsClearTrouble() && !EventFlag.Get("ClearTroubleBuBuReport"))
			{
				//	「村長に困りごとを取り除いたことを報告しよう」
				mw_.Message("MES_BuBu_ClearTrouble_repeat");

				while (!mw_.isEnd)
				{
					yield return null;
				}

				EventFlag.Set("ClearTroubleBuBuReport", true);
				EventFlag.Upload();
			}
			requestTermScenario_ = true;
		}

		//	トキドラ試作機への道を開く
		void OpenTrueSubglacialPoint()
		{
			//	セットアップ前
			if (!isSetup_)
			{
				return;
			}

			//	グレイシャルポイント, トキドラ試作機への道が開いているか
			if (!EventFlag.Get("ClearSubglacialPoint") ||
				!EventFlag.Get("TrueSubglacialPointRelease") ||
				!EventFlag.Get("TrueSubglacialPointRelease") ||
				!EventFlag.Get("HeardClearedTroubleNina_A"))
			{
				// Needs the Subglacial Point clear, the release flag and Nina's answer A. When
				// these are met, the open dialog is cancelled and the request is left for
				// LaunchScenario to start.
				return;
			}

			townScene_.CancelDialog();
			// Nothing starts here; the next LaunchScenario pass picks up the request.
			isOpenTrueSubglacialPoint_ = true;
		}

		private IEnumerator Scenario_OpenTrueSubglacialPoint()
		{
			InitScenario();
			EventManager.SetTownOperate(false);

			townScene_.FollowingCamera(false);
			if (nina_)
			{
				scrollBg_.MoveScrollPos((Vector2)nina_.transform.localPosition, 1.0f);
			}

			//	調べ始める前にそばに来る
			AvatarController ac;
			if (AvatarController.myAvatar)
			{
				ac = myAvatar_;
			}
			else
			{
				ac = myAttendant_;
			}

			// Same approach rule: within 100 units the character turns, otherwise it walks to the
			// point 100 units from Nina. Arrival is awaited only after Nina's first line.
			Vector3 toCharacter = ac.transform.localPosition - nina_.transform.localPosition;
			if (toCharacter.sqrMagnitude < 100.0f * 100.0f)
			{
				ac.SetDir(new Vector2(-toCharacter.x, 0.0f));
			}
			else
			{
				ac.Walk(toCharacter.normalized * 100.0f + nina_.transform.localPosition, true);
			}

			if (nina_)
			{
				nina_.ac.SetDirToward(ac.transform.localPosition);
			}

			//	「洞窟の中で相棒が見つけたよ」
			if (nina_)
			{
				nina_.SetEventMode(true);
				nina_.mw.Message("MES_Nina_OpenPelraniaProto_01");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			// Waits for the approach walk started above, which may already be over if the
			// character only turned.
			while (!ac.isArrived)
			{
				yield return null;
			}

			//	調査開始
			myAttendant_.AutoAttendant(false);

			//	「さっきニーナが言ってたトキドラ試作機行くんだろ」
			mw_.Message("MES_BuBu_OpenPelraniaProto_01");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「見に行く価値はあると思うわ」
			if (nina_)
			{
				nina_.mw.Message("MES_Nina_OpenPelraniaProto_02");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	カメラを戻す
			townScene_.FollowingCamera(true);
			scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 1.0f);

			// Only OpenTrueSubglacialPoint is set here. AlreadyOpenTrueSubglacialPoint comes from
			// Nina's talk or the Subglacial Point clear.
			EventFlag.Set("OpenTrueSubglacialPoint", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}

		//	ダンジョン「グレイシャルポイント」へ戻って来るシナリオ
		private IEnumerator Scenario_ClearTrueSubglacialPoint()
		{
			// Return visit to the Subglacial Point start marker after the true dungeon clears: it
			// grants the rewards, then plays Nina's conversation with no trouble count popup.
			InitScenario();
			EventManager.SetTownOperate(false);

			StartPosition.SetPosPartyByGameObject("StartPos_SubglacialPoint");
			myAvatar_.SetDir(new Vector2(1.0f, 0.0f));
			myAttendant_.SetDir(new Vector2(1.0f, 0.0f));

			if (nina_ != null)
			{
				// Nina is shown and turned left for the conversation after the rewards.
				nina_.SetActive(true);
				nina_.ac.SetDir(new Vector2(-1.0f, 0.0f));
			}

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while (!EffectTelop.IsEnd())
			{
				yield return null;
			}

			if (!EventPresent.Already("bonus_dungeon_Hojhogg_TrueSubglacialPoint"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Hojhogg_TrueSubglacialPoint");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while (!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string> { 
				TextMng.GetTextObj("MES_dungeon_Hojhogg_TrueSubglacialPoint").GetDispText(0)
			});

			while (!dlg_.IsDialogEnd())
			{
				yield return null;
			}

			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Hojhogg_TrueSubglacialPoint");
			}

			dlg_ = EventUty.YesNoDialogEnd(dlg_);

			if (nina_ != null)
			{
				townScene_.FollowingCamera(false);
				scrollBg_.MoveScrollPos((Vector2)nina_.transform.localPosition, 1.0f);
			}

			//	「トキドラ試作機で見つかったのはトキドラの設計図だった。誰にも盗まれないように隠したか、下手に触ったら誤作動するようになってるのかもしれないね」
			if (nina_)
			{
				nina_.SetEventMode(true);
				nina_.mw.Message("MES_Nina_ClearPelraniaProto_01");

				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「誰かヒーローでないのに、トキドラを作ろうとしていた人間がいるみたいだな」
			mw_.Message("MES_BuBu_ClearPelraniaProto_01");

			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「ずいぶんヒーローのことを知り尽くしてる人みたいだよね（腕組み）」
			if (nina_)
			{
				nina_.SetEventMode(true);
				nina_.mw.Message("MES_Nina_ClearPelraniaProto_02");
				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	仲間不在ならば
			if (!EventFlag.Get("WelcomeBrigia") && nina_)
			{
				//	「トキドラのことなんて知りえないから、（”革”と書いてある）革袋だって見逃してしまいそうだ」
				nina_.SetEventMode(true);
				// This extra line plays only while WelcomeBrigia is unset.
				nina_.mw.Message("MES_Nina_ClearPelraniaProto_03");
				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「あ、そう……（素朴に凄い）」
			if (nina_)
			{
				nina_.SetEventMode(true);
				nina_.mw.Message("MES_Nina_ClearPelraniaProto_04");
				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	「んじゃ、これ」
			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			// The selector speaks from the avatar; the reference moves back to the attendant
			// before Nina's last line.
			mw_.Selector("", null, "MES_Player_ClearPelraniaProto_04");
			while (!mw_.isEnd)
			{
				yield return null;
			}

			//	「確信が持ちにくいから、ファルネウスの魔女にも伝えておいたらいいんじゃない」
			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			if (nina_)
			{
				nina_.SetEventMode(true);
				nina_.mw.Message("MES_Nina_ClearPelraniaProto_05");
				while (!nina_.mw.isEnd)
				{
					yield return null;
				}
			}

			//	カメラを画面中央に戻す
			townScene_.FollowingCamera(true);
			scrollBg_.MoveScrollPos((Vector2)myAvatar_.transform.localPosition, 1.0f);

			// Saved last, so LaunchScenario does not replay this return scenario.
			EventFlag.Set("ClearTrueSubglacialPoint", true);
			EventFlag.Upload();

			requestTermScenario_ = true;
		}

		//	スポット選んで決定したときの、グレイシャルポイント・トキドラ試作機への道の独自処理
		private bool SubglacialPointDialogSelector(Vector3 spotPos, string spotID)
		{
			// Other spots return false so the default enter flow handles them.
			if (spotID != "dungeon_Hojhogg_SubglacialPoint")
			{
				return false;
			}

			// Before the spot's info is heard nothing opens, but true is still returned, so the
			// default enter flow is skipped for this spot.
			if (EventFlag.Get("HeardInfoOfSubglacialPoint"))
			{
				//	トキドラ試作機への道が開いていない間は通常の選択
				if (!EventFlag.Get("ClearSubglacialPoint") ||
					!EventFlag.Get("TrueSubglacialPointRelease") ||
					!EventFlag.Get("HeardClearedTroubleNina_A") ||
					!EventFlag.Get("OpenTrueSubglacialPoint"))
				{
					// If any of the four flags is unset, the normal single-dungeon enter dialog
					// opens.
					townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Hojhogg_SubglacialPoint", spotPos);
				}
				//	会話ウィンドウが開いている間はスポットを選べない
				else if (!townScene_.IsDialogSelecting())
				{
					// With all four flags set, the two-way choice opens unless a dialog is already
					// selecting. The flag tells SubglacialPointDialogResult to read the result
					// later.
					townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_SubglacialPoint_choice", spotPos);
					isSubglacialPointSelecting_ = true;
				}
			}

			return true;
		}

		//	スポット決定したときの、グレイシャルポイント・トキドラ試作機への道の結果処理
		private void SubglacialPointDialogResult()
		{
			// Acts only once the selector has ended. Choice_0 opens the normal dungeon setup and
			// Choice_1 the true one; any other result just clears the flag.
			if (isSubglacialPointSelecting_ && townScene_.GetDlgWin().IsDialogEnd())
			{
				switch (townScene_.GetDlgWin().GetDialogResult())
				{
				case DialogWindow.DlgResult.Choice_0:
					townScene_.StartDungeonConfig("dungeon_Hojhogg_SubglacialPoint");
					break;
				case DialogWindow.DlgResult.Choice_1:
					townScene_.StartDungeonConfig("dungeon_Hojhogg_TrueSubglacialPoint");
					break;
				}

				isSubglacialPointSelecting_ = false;
			}
		}

		//	ヨックル雪原の出現
		void IceForestSpotActive()
		{
			// The null check covers a spot that was not found in the scene.
			if (Spot_dungeon_Hojhogg_IceForest != null)
			{
				Spot_dungeon_Hojhogg_IceForest.SetActive(true);
			}
		}

		//	橇道の出現
		void TrollsPlankRoadSpotActive()
		{
			if (Spot_dungeon_Hojhogg_TrollsPlankRoad != null)
			{
				Spot_dungeon_Hojhogg_TrollsPlankRoad.SetActive(true);
			}
		}

		//	グレイシャルポイントの出現
		void SubglacialPointSpotActive()
		{
			if (Spot_dungeon_Hojhogg_SubglacialPoint != null)
			{
				Spot_dungeon_Hojhogg_SubglacialPoint.SetActive(true);
			}
		}

		//	赤鼻の家の出現
		void RedNosedsHouseSpotActive()
		{
			if (Spot_dungeon_Hojhogg_RedNosedsHouse != null)
			{
				Spot_dungeon_Hojhogg_RedNosedsHouse.SetActive(true);
			}
		}


		//	困りごと解決数のメッセージ開始
		void StartClearTroubleCountDialog(string messageID)
		{
			// Without a dialog window no popup opens, and the method simply returns.
			if (dialog_ == null)
			{
				return;
			}

			// Runs asynchronously with game operation disabled until the OK callback ends the
			// dialog and re-enables it.
			dialog_.Async = true;
			dialog_.SetFullWidth(false);
			GameMain.SetOperate(false);

			//	Ｘ件解決
			dialog_.StartDialog(DialogWindow.DlgType.OK, messageID, null, null, new List<string> { (GetClearTroubleCount() + 1).ToString() });

			// Placeholder 0 gets the cleared count plus one. Callers set their Clear flag after
			// the popup, so the figure includes the trouble just finished.
			dialog_.Callback += delegate (DialogWindow.DlgResult result, DialogWindow window)
			{
				dialog_.EndDialog();
				GameMain.SetOperate(true);
			};
			// Same placement as the item popup: centred, no tail, in front and opaque.
			dialog_.SetPos(Vector3.zero);
			dialog_.SetTailAlign(DialogWindow.TailAlign.Center);
			dialog_.SetTailDisp(false);
			dialog_.SetForefront(true);
			dialog_.SetTransparent(false);
			dialog_.SetEnterType(DialogWindow.EnterType.None);
		}

		private int GetClearTroubleCount()
		{
			// Adds one for each of six flags that is set, so the result ranges from 0 to 6 and
			// equals TROUBLE_COUNT_ALL only when every flag is set.
			int c = 0;
			if (EventFlag.Get("ClearIceForest"))
			{
				c++;
			}
			if (EventFlag.Get("ClearTrollsPlankRoad"))
			{
				c++;
			}
			if (EventFlag.Get("ClearSubglacialPoint"))
			{
				c++;
			}
			if (EventFlag.Get("ClearRedNosedsHouse"))
			{
				c++;
			}
			if (EventFlag.Get("ClearTheEldersTrouble"))
			{
				c++;
			}
			if (EventFlag.Get("ClearTownOfIcePickled"))
			{
				c++;
			}
			return c;
		}

		private bool IsClearTrouble()
		{
			// True from 3 cleared; for example, the ice forest, the red nose house and the elder's
			// trouble give exactly 3.
			return GetClearTroubleCount() >= TROUBLE_COUNT;
		}

		private bool IsClearTroubleAll()
		{
			// True only when all six clear flags are set.
			return GetClearTroubleCount() >= TROUBLE_COUNT_ALL;
		}
	}
}
