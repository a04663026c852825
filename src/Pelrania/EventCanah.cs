/*
 * Runs the Canah town's story events as a flag-driven state machine on top of EventTown.
 * InitSituation binds scene objects by name and uses saved EventFlag values to hide or place the
 * dungeon spots, the key and the rock. SetSpotCallback installs the spot-tap handlers.
 * LaunchScenario reads the flags, dungeon clear counts and how many of the three requested
 * ingredients are held, sets the attendant's repeatMessage, and starts at most one scenario
 * coroutine on EventManager.scenario. Most scenarios play a scripted sequence, set their
 * completion flag, call EventFlag.Upload and end through requestTermScenario_ or TermScenario, so
 * the next LaunchScenario call moves on to the next stage. The pyramid spot uses two steps:
 * PyramidDialogSelector opens a selector and PyramidDialogResult later reads the answer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

namespace Pelrania
{
	public class EventCanah : EventTown
	{
		// 属性

		// イベント用オブジェクト
		Townsman theHasty_;
		/// <summary>
		/// Holds the parent of the Canah_bag object rather than the bag itself, so the whole group
		/// is moved and toggled together. It starts hidden and is shown only during
		/// Scenario_ClearSandDunes.
		/// </summary>
		GameObject theHastysBag_;
		/// <summary>
		/// PickupItem added at runtime to the parent of Canah_key. While OpenLakesidePalace is
		/// unset, LaunchScenario starts Scenario_OpenLakesidePalace when its isPickup is true.
		/// </summary>
		PickupItem theKey_;
		/// <summary>
		/// PickupItem added to Canah_rock. Its isPickup starts the spell-entry scenario, and
		/// theRockOpenPos_ is where the rock rests once the cave is open.
		/// </summary>
		PickupItem theRock_;
		
		// ダンジョン
		GameObject Spot_dungeon_Canah_OasissSource;
		/// <summary>
		/// Each spot is looked up once and cached, and stays deactivated until the flag that
		/// unlocks it is set.
		/// </summary>
		GameObject Spot_dungeon_Canah_LakesidePalace;
		GameObject Spot_dungeon_Canah_ThievesCave;
		GameObject Spot_dungeon_Canah_Pyramid;
		
		// 要求アイテム一覧
		List<string> reqItems_ = new List<string>();

		// 2択
		bool isCamelSelecting_;

		// 巨石 
		static Vector3 theRockOpenPos_ = new Vector3( 50f,  -40f, 0f);

		// 要求アイテムID
		static string itemID_RequestNo1 = "ingredient_MermaidTear";
		/// <summary>
		/// The three requested ingredient IDs. Display names are looked up as "MES_" + ID, and
		/// every list shown to the player uses the order No1, No2, No3.
		/// </summary>
		static string itemID_RequestNo2 = "ingredient_FateStone";
		static string itemID_RequestNo3 = "ingredient_Mithril";
		
		
		//==========
		// 各種状態設定
		protected override void InitSituation()
		{
			// Every lookup here runs only when its field is still unset, so a repeated call keeps
			// the cached reference. This matters because GameObject.Find only returns active
			// objects, and several of these objects are deactivated right after they are found.
			if (!Spot_dungeon_Canah_OasissSource)
			{
				Spot_dungeon_Canah_OasissSource = GameObject.Find("Spot_dungeon_Canah_OasissSource");
			}
			
			if (!Spot_dungeon_Canah_LakesidePalace)
			{
				Spot_dungeon_Canah_LakesidePalace = GameObject.Find("Spot_dungeon_Canah_LakesidePalace");
			}

			if (!Spot_dungeon_Canah_ThievesCave)
			{
				Spot_dungeon_Canah_ThievesCave = GameObject.Find("Spot_dungeon_Canah_ThievesCave");
			}
			
			if (!Spot_dungeon_Canah_Pyramid)
			{
				Spot_dungeon_Canah_Pyramid = GameObject.Find("Spot_dungeon_Canah_Pyramid");
			}
			
			// sailor_ is inherited; it is filled only when unset and an active Townsman_Sailor
			// object exists.
			if (!sailor_) 
			{
				GameObject obj;
				obj = GameObject.Find("Townsman_Sailor");
				if (obj)
				{
					sailor_ = obj.GetComponent<Townsman>();
				}
			}

			if (!theHasty_) 
			{
				GameObject obj;
				obj = GameObject.Find("Townsman_TheHasty");
				if (obj)
				{
					theHasty_ = obj.GetComponent<Townsman>();
					// Hidden at once. Only Scenario_ClearSandDunes reactivates this townsman.
					theHasty_.SetActive(false);
				}
			}
			
			if (!theHastysBag_) 
			{
				GameObject obj;
				obj = GameObject.Find("Canah_bag");
				if (obj)
				{
					theHastysBag_ = obj.transform.parent.gameObject;
					theHastysBag_.SetActive(false);
				}
			}

			if (!theKey_)
			{
				GameObject obj;
				obj = GameObject.Find("Canah_key");
				if (obj)
				{
					// The key's parent is moved to a fixed position and becomes the pickup target,
					// with a 20 by 20 range.
					obj = obj.transform.parent.gameObject;
					obj.transform.localPosition = new Vector3(-98f, -645f, -17f);
					theKey_ = obj.AddComponent<PickupItem>();
					theKey_.SetRange(new Vector2(20f, 20f));
					// town_Common_object_02 is moved under the key at local z -1 and its old
					// parent is destroyed. Afterwards it exists only as a child of the key, which
					// is where ShaineKey looks for it with transform.Find.
					obj = GameObject.Find("town_Common_object_02");
					if (obj)
					{
						Transform parent_t = obj.transform.parent;
						obj.transform.parent = theKey_.transform;
						obj.transform.localPosition = new Vector3(0f, 0f, -1f);
						GameObject.Destroy(parent_t.gameObject);

						// Shown only once HintLakesidePalace is set; ShaineKey applies the same
						// rule.
						if (EventFlag.Get("HintLakesidePalace"))
						{
							obj.SetActive(true);
						}
						else
						{
							obj.SetActive(false);
						}
					}

					// Once OpenLakesidePalace is set the key is hidden. LaunchScenario also checks
					// its isPickup only while that flag is unset.
					if (EventFlag.Get("OpenLakesidePalace"))
					{
						theKey_.gameObject.SetActive(false);
					}
				}
			}

			if (!theRock_)
			{
				GameObject obj;
				obj = GameObject.Find("Canah_rock");
				if (obj)
				{
					theRock_ = obj.AddComponent<PickupItem>();
					theRock_.SetRangeOffset(new Vector2(140f, 180f), new Vector2(0f, 40f));
				}
			}

			// The oasis spot stays hidden until ClearSandDunes2. Scenario_ClearSandDunes2 sets
			// that flag and reactivates the spot in the same step.
			if (!EventFlag.Get("ClearSandDunes2") && Spot_dungeon_Canah_OasissSource)
			{
				Spot_dungeon_Canah_OasissSource.SetActive(false);
			}

			if (!EventFlag.Get("OpenLakesidePalace") && Spot_dungeon_Canah_LakesidePalace)
			{
				Spot_dungeon_Canah_LakesidePalace.SetActive(false);
			}

			// When the cave is not yet open, its spot is hidden. When it is open, the rock is
			// placed directly at theRockOpenPos_, the end point of the slide in
			// Scenario_OpenThievesCave, with no animation.
			if (!EventFlag.Get("OpenThievesCave"))
			{
				if (Spot_dungeon_Canah_ThievesCave)
				{
					Spot_dungeon_Canah_ThievesCave.SetActive(false);
				}
			}
			else
			{
				if (theRock_)
				{
					theRock_.transform.localPosition = theRockOpenPos_;
				}
			}

			if (!EventFlag.Get("OpenPyramid") && Spot_dungeon_Canah_Pyramid)
			{
				Spot_dungeon_Canah_Pyramid.SetActive(false);
			}
		}
		
		
		//==========
		// スポットアクセス時コールバック設定
		protected override void SetSpotCallback()
		{
			// Each handler is installed only when its slot is empty, so an existing delegate is
			// never replaced.
			if (townScene_.decidingSpot == null)
			{
				townScene_.decidingSpot = delegate(SpotType spotType, string spotID)
				{
					switch (spotType)
					{
					case SpotType.Dungeon:
						// The first entry into the palace records VisitedLakesidePalace and
						// uploads only that flag. LaunchScenario uses it to stop showing the
						// MES_OpenLakesidePalace_repeat text.
						if (spotID == "dungeon_Canah_LakesidePalace" && !EventFlag.Get("VisitedLakesidePalace"))
						{
							EventFlag.Set("VisitedLakesidePalace", true);
							EventFlag.Upload("VisitedLakesidePalace");
						}
						break;

					case SpotType.HidingShop:
						// Returning false refuses the hidden shop, after a tips message, until
						// OpenHidingShop is set. Every other spot type and ID falls through to
						// true.
						if (!EventFlag.Get("OpenHidingShop"))
						{
							BuBuTipsMessage("MES_HidingShop_notReady", null, 13, 3, true, true);
							return false;
						}
						break;
					}
					
					return true;
				};
			}
			
			if (townScene_.eventOverrideSpot == null)
			{
				townScene_.eventOverrideSpot = delegate(Vector3 spotPos, string spotID)
				{
					// Every override decision goes through PyramidDialogSelector, which returns
					// false for any spot other than the pyramid.
					return PyramidDialogSelector(spotPos, spotID);
				};
			}
		}
		
		
		//==========
		// スタックキャライベント・シナリオ設定
		protected override void LaunchScenario()
		{
			// The component may be absent, so every repeatMessage assignment below is guarded by a
			// null check.
			BuBuTips buBuTips = myAttendant_.GetComponent<BuBuTips>();
			// Counted once up front: the number of distinct requested ingredients held, from 0 to
			// 3. It drives both the hint texts and the item-announcement scenarios below.
			int numRequestItem = this.CountGainedRequestItem();

			// たどり着いた街
			if (! EventFlag.Get("WelcomeCanah"))
			{
				// The if-else chain tests story flags in order and handles only the first unset
				// one. Any branch that starts a scenario returns at once, so nothing after it runs
				// in this call. Scenarios run on EventManager.scenario, and scenarioState_ is
				// given a label before each start.
				scenarioState_ = "WelcomeCanah start";
				EventManager.scenario.StartCoroutine(Scenario_WelcomeCanah());
				return;
			}
			// ダンジョン「サンドドゥーン」クリア シーン
			else if (! EventFlag.Get("ClearSandDunes"))
			{
				// リピートメッセージ
				if (buBuTips)
				{
					buBuTips.repeatMessage = delegate(MessageWindow mw)
					{
						mw.Message("MES_SandDunes_repeat");
					};
				}

				// ダンジョンクリア
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Canah_SandDunes") > 0 || EventFlag.Get("ClearSandDunesTest"))
				{
					// A dungeon counts as cleared when its clear count is above zero or its
					// matching ...Test flag is set. Every dungeon below uses the same test.
					scenarioState_ = "ClearSandDunes start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSandDunes());
					return;
				}
			}
			// ダンジョン「ハラシャの遺跡」クリア シーン
			else if (! EventFlag.Get("ClearSandDunes2"))
			{
				// リピートメッセージ
				if (buBuTips)
				{
					buBuTips.repeatMessage = delegate(MessageWindow mw)
					{
						// SelectToDarban holds the route chosen at the end of
						// Scenario_ClearSandDunes.
						if (EventFlag.Get("SelectToDarban"))
						{
							mw.Message("MES_ClearSandDunes_toDarban_repeat");
						}
						else
						{
							mw.Message("MES_ClearSandDunes_toPyramid_repeat");
						}
					};
				}

				// 導入イベント後
				if (EventFlag.Get("ClearSandDunes_LeaderEnd"))
				{
					scenarioState_ = "ClearSandDunes2 start";
					EventManager.scenario.StartCoroutine(Scenario_ClearSandDunes2());
					return;
				}
			}
			// ピラミッドの話を聞く
			else if (! EventFlag.Get("OpenPyramid"))
			{
				// リピートメッセージ
				if (numRequestItem == 0)
				{
					if (buBuTips)
					{
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_WhereRequestItem_01_repeat");
						};
					}
				}
				else
				{
					if (buBuTips)
					{
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_WhereRequestItem_02_repeat");
						};
					}
				}

				// These checks run after the general hint and overwrite it, so the most specific
				// text wins. For example, with both the palace and the cave opened and neither
				// itemID_RequestNo2 nor itemID_RequestNo3 held, the thieves-cave text is the one
				// left set.
				if (EventFlag.Get("OpenLakesidePalace") && GetIngredientNum(itemID_RequestNo2) == 0)
				{
					if (buBuTips)
					{
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_HintLakesidePalace_notGet_repeat");
						};
					}
				}

				if (EventFlag.Get("OpenThievesCave") && GetIngredientNum(itemID_RequestNo3) == 0)
				{
					if (buBuTips)
					{
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_HintThievesCave_notGet_repeat");
						};
					}
				}
			}
			// ダンジョン「ピラミッド」クリア シーン
			else if (! EventFlag.Get("ClearPyramid"))
			{
				// リピートメッセージ
				if (buBuTips)
				{
					buBuTips.repeatMessage = delegate(MessageWindow mw)
					{
						mw.Message("MES_OpenPyramid_repeat");
					};
				}
			}
			// ダンジョン「大ピラミッド」クリア シーン
			else if (! EventFlag.Get("WelcomeDarban"))
			{
				// リピートメッセージ
				if (buBuTips)
				{
					buBuTips.repeatMessage = delegate(MessageWindow mw)
					{
						mw.Message("MES_ClearPyramid_repeat");
					};
				}
			}
			else
			{
				// リピートメッセージ
				if (buBuTips)
				{
					// After WelcomeDarban there is no stage hint, so the repeat message is cleared
					// here. The side-quest blocks below can still set one.
					buBuTips.repeatMessage = null;
				}
			}
			
			//===== アクション起こす必要あるもの

			if (! EventFlag.Get("ClearOasissSource"))
			{
				// 探索ヒント
				if (EventFlag.Get("HintOasissSource"))
				{
					// リピートメッセージ
					if (buBuTips)
					{
						// This and the later side-quest hints run after the stage chain, so they
						// replace whatever repeat message the chain set.
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_HintOasissSource_repeat");
						};
					}
				}
				
				// ダンジョンクリア
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Canah_OasissSource") > 0 || EventFlag.Get("ClearOasissSourceTest"))
				{
					scenarioState_ = "ClearOasissSource start";
					EventManager.scenario.StartCoroutine(Scenario_ClearOasissSource());
					return;
				}
			}

			if (! EventFlag.Get("OpenLakesidePalace"))
			{
				// 探索ヒント
				if (EventFlag.Get("HintLakesidePalace"))
				{
					// リピートメッセージ
					if (buBuTips)
					{
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_HintLakesidePalace_repeat");
						};
					}
				}

				// 鍵を拾う
				if (theKey_ && theKey_.isPickup)
				{
					// Picking up the key matters only while OpenLakesidePalace is unset. Once it
					// is set, the else branch below tracks the palace clear instead.
					scenarioState_ = "OpenLakesidePalace start";
					EventManager.scenario.StartCoroutine(Scenario_OpenLakesidePalace());
					return;
				}
			}
			else
			{
				if (! EventFlag.Get("ClearLakesidePalace"))
				{
					// リピートメッセージ
					if (!EventFlag.Get("VisitedLakesidePalace") && buBuTips)
					{
						// This reminder is set only until the palace has been entered, using the
						// flag written by the decidingSpot handler.
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_OpenLakesidePalace_repeat");
						};
					}

					// ダンジョンクリア
					if (myPlayerData_.GetDungeonClearTimes("dungeon_Canah_LakesidePalace") > 0 || EventFlag.Get("ClearLakesidePalaceTest"))
					{
						scenarioState_ = "ClearLakesidePalace start";
						EventManager.scenario.StartCoroutine(Scenario_ClearLakesidePalace());
						return;
					}
				}
			}
			
			if (! EventFlag.Get("OpenThievesCave"))
			{
				// 探索ヒント
				if (EventFlag.Get("HintThievesCave") && EventFlag.Get("ClearLakesidePalace"))
				{
					// リピートメッセージ
					if (buBuTips)
					{
						// This hint needs both HintThievesCave and ClearLakesidePalace.
						buBuTips.repeatMessage = delegate(MessageWindow mw)
						{
							mw.Message("MES_HintThievesCave_repeat");
						};
					}
				}
				
				// 巨石を動かす
				if (theRock_ && theRock_.isPickup)
				{
					// Touching the rock starts spell entry. A wrong spell ends that scenario
					// without setting OpenThievesCave, so this branch stays active.
					scenarioState_ = "OpenThievesCave start";
					EventManager.scenario.StartCoroutine(Scenario_OpenThievesCave());
					return;
				}
			}
			// 洞窟テリトリをクリア
			else
			{
				if (! EventFlag.Get("ClearThievesCave"))
				{
					// ダンジョンクリア
					if (myPlayerData_.GetDungeonClearTimes("dungeon_Canah_ThievesCave") > 0 || EventFlag.Get("ClearThievesCaveTest"))
					{
						scenarioState_ = "ClearThievesCave start";
						EventManager.scenario.StartCoroutine(Scenario_ClearThievesCave());
						return;
					}
				}
			}

			//===== アクション起こす必要ないもの

			if (EventFlag.Get("ClearSandDunes2"))
			{
				// The checks go from three down to one, so the highest matching scene wins and
				// sets every lower GainRequestItem flag. For example, with a count of 2 and no
				// flags set, the test for 3 fails, Scenario_GainRequestItem2 runs and sets flags 1
				// and 2, and Scenario_GainRequestItem1 never plays.
				if (! EventFlag.Get("GainRequestItem3"))
				{
					if (numRequestItem >= 3)
					{
						scenarioState_ = "GainRequestItem3 start";
						EventManager.scenario.StartCoroutine(Scenario_GainRequestItem3());
						return;
					}
				}
				
				if (! EventFlag.Get("GainRequestItem2"))
				{
					if (numRequestItem >= 2)
					{
						scenarioState_ = "GainRequestItem2 start";
						EventManager.scenario.StartCoroutine(Scenario_GainRequestItem2());
						return;
					}
				}

				if (! EventFlag.Get("GainRequestItem1"))
				{
					if (numRequestItem >= 1)
					{
						scenarioState_ = "GainRequestItem1 start";
						EventManager.scenario.StartCoroutine(Scenario_GainRequestItem1());
						return;
					}
				}
			}

			// Before OpenPyramid the only task left is the all-items reminder. After it, the
			// pyramid clear and then the true pyramid clear are checked in order.
			if (! EventFlag.Get("OpenPyramid"))
			{
				// リピートメッセージ
				if (numRequestItem >= 3 && buBuTips)
				{
					// The delegate rebuilds the shared reqItems_ on every call and clears it
					// first, so repeated calls do not grow the list.
					buBuTips.repeatMessage = delegate(MessageWindow mw)
					{
						reqItems_.Clear();
						reqItems_.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo1).GetDispText());
						reqItems_.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo2).GetDispText());
						reqItems_.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo3).GetDispText());
						mw.Message("MES_GainRequestItem3_repeat", reqItems_);
					};
				}
			}
			else if (! EventFlag.Get("ClearPyramid"))
			{
				// ダンジョンクリア
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Canah_Pyramid") > 0 || EventFlag.Get("ClearPyramidTest"))
				{
					scenarioState_ = "ClearPyramid start";
					EventManager.scenario.StartCoroutine(Scenario_ClearPyramid());
					return;
				}
			}
			else if (! EventFlag.Get("ClearTruePyramid"))
			{
				// ダンジョンクリア
				if (myPlayerData_.GetDungeonClearTimes("dungeon_Canah_TruePyramid") > 0 || EventFlag.Get("ClearTruePyramidTest"))
				{
					scenarioState_ = "ClearTruePyramid start";
					EventManager.scenario.StartCoroutine(Scenario_ClearTruePyramid());
					return;
				}
			}

			// ピラミッドの話を聞く
			PyramidDialogResult();
		}
		
		// スタックキャライベント・シナリオ設定 (アテンダントのみ)
		protected override void LaunchScenario_AttendantOnly()
		{
			// ピラミッドの話を聞く
			PyramidDialogResult();
		}
		
		//==========
		// 0. WelcomeCanah
		IEnumerator Scenario_WelcomeCanah()
		{
			// Shared scenario pattern: InitScenario first, then town input off, then scripted
			// moves and messages, and finally the completion flag, EventFlag.Upload and
			// requestTermScenario_.
			InitScenario();
			EventManager.SetTownOperate(false);

			// Rect.MinMaxRect takes xMin, yMin, xMax, yMax, so this box runs from (-957, -580) to
			// (-64, -175) and is 893 by 405 units.
			AvatarController.ExcludeFrom(Rect.MinMaxRect(-957, -580, -64, -175));

			StartPosition.SetPosPartyByGameObject("StartPos_Entrance");
			myAvatar_.SetDir(new Vector2(1,0));
			myAttendant_.SetDir(new Vector2(1,0));
			myAttendant_.speedMax = 250f;
			// AutoAttendant(false) is called before the scripted Walk calls.
			// Scenario_ClearSandDunes calls AutoAttendant() again before it ends.
			myAttendant_.AutoAttendant(false);
			// Message returns at once: the text plays while the characters walk, and the isEnd
			// loops further down hold the sequence.
			mw_.Message("MES_WelcomCanah_BuBu_01");
			GameObject obj;
			obj = GameObject.Find("canah_bubu_pos01");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_player_pos01");
			if (obj)
			{
				myAvatar_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_bubu_pos02");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}

			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			
			// Both the attendant's walk and the first message must finish before the next message
			// starts.
			while(!mw_.isEnd)
			{
				yield return null;
			}
			mw_.Message("MES_WelcomCanah_BuBu_01b");
			while(!mw_.isEnd)
			{
				yield return null;
			}

			mw_.Message("MES_WelcomCanah_BuBu_02");

			obj = GameObject.Find("canah_bubu_pos01");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}

			while(!mw_.isEnd)
			{
				yield return null;
			}

			mw_.Message("MES_WelcomCanah_BuBu_03");

			// Camera following is turned off so MoveScrollPos can pan to the target over 2
			// seconds. The loop below waits until the pan ends.
			townScene_.FollowingCamera(false);
			obj = GameObject.Find("canah_bubu_pos03");
			if (obj)
			{
				scrollBg_.MoveScrollPos(obj.transform.localPosition, 2f);
			}
			
			while (scrollBg_.isMovingScrollPos)
			{
				yield return null;
			}

			// obj still holds canah_bubu_pos03, so the attendant walks to the point the camera
			// just panned to.
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			yield return new WaitForSeconds(1.0f);

			obj = GameObject.Find("canah_player_pos02");
			if (obj)
			{
				myAvatar_.Walk(obj.transform.localPosition);
			}

			while(!mw_.isEnd)
			{
				yield return null;
			}

			// Control goes back to the player while this coroutine keeps polling
			// WelcomeCanah_LeaderEnd every frame. The rest of the welcome runs only after that
			// flag is set.
			EventManager.SetTownOperate(true);

			townScene_.SetForbidTouchObject(true);
			Townsman.ResetAll();
			
			while(!EventFlag.Get("WelcomeCanah_LeaderEnd"))
			{
				yield return null;
			}
			
			mw_.Message("MES_WelcomCanah_BuBu_04");
			
			while(!mw_.isEnd)
			{
				yield return null;
			}

			obj = GameObject.Find("canah_bubu_pos_SandDunes");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}

			yield return new WaitForSeconds(0.5f);

			mw_.Message("MES_WelcomCanah_BuBu_05", null, 0, 0, false, true);

			while(!myAttendant_.isArrived)
			{
				yield return null;
			}

			mw_.Message("MES_WelcomCanah_BuBu_06");
			while(!mw_.isEnd)
			{
				yield return null;
			}

			// WelcomeCanah is set only here, so if the coroutine stops before this line,
			// LaunchScenario starts the whole welcome again next time.
			EventFlag.Set("WelcomeCanah");

			EventFlag.Upload();
			
			requestTermScenario_ = true;
		}
		
		//==========
		// ダンジョン「サンドドゥーン」クリア
		IEnumerator Scenario_ClearSandDunes()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			StartPosition.SetPosPartyByGameObject("StartPos_SandDunes");
			myAvatar_.SetDir(new Vector2(-1,0));
			myAttendant_.SetDir(new Vector2(-1,0));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);

			// The townsman hidden by InitSituation appears only for this scene and is deactivated
			// again after the route choice.
			if (theHasty_)
			{
				theHasty_.SetActive(true);

				theHasty_.SetEventMode(true);

				theHasty_.SetInitPos();
			}

			yield return new WaitForSeconds(1.0f);
			
			EffectTelop.DungeonClear();
			while(!EffectTelop.IsEnd())
			{
				yield return null;
			}

			// ダンジョンクリア報酬
			if (! EventPresent.Already("bonus_dungeon_Canah_SandDunes"))
			{
				// The bonus is granted only while EventPresent.Already reports it has not been
				// given. Terminate is also queued on onTermScenario, so it runs if that event
				// fires before IsReceive, and it is called directly once the present is received.
				EventPresent present = new EventPresent("bonus_dungeon_Canah_SandDunes");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while(!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}
			
			// FB報告
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>{TextMng.GetTextObj("MES_dungeon_Canah_SandDunes").GetDispText()});
			// The share prompt's result is read before YesNoDialogEnd, whose return value replaces
			// dlg_. Only a Decide answer calls DungeonClear on the FacebookServiceLocator service.
			while (! dlg_.IsDialogEnd())
			{
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				// フェイスブックサービス
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Canah_SandDunes");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);
			
			mw_.Message("MES_ClearSandDunes_BuBu_01");
			GameObject obj;
			obj = GameObject.Find("canah_bubu_pos10");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_player_pos10");
			if (obj)
			{
				myAvatar_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_bubu_pos11");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			// モブハスティ
			if (theHasty_)
			{
				theHasty_.mw.SetDisp(true);
				theHasty_.mw.Message("MES_ClearSandDunes_TheHasty_01");

				townScene_.FollowingCamera(false);
				obj = GameObject.Find("canah_bubu_pos12");
				if (obj)
				{
					scrollBg_.MoveScrollPos(obj.transform.localPosition, 2f);
				}
				
				while (scrollBg_.isMovingScrollPos)
				{
					yield return null;
				}

				obj = GameObject.Find("canah_bubu_pos10");
				if (obj)
				{
					myAttendant_.Walk(obj.transform.localPosition);
				}
				yield return new WaitForSeconds(0.5f);

				obj = GameObject.Find("canah_player_pos11");
				if (obj)
				{
					myAvatar_.Walk(obj.transform.localPosition);
				}

				while(!theHasty_.mw.isEnd)
				{
					yield return null;
				}

				obj = GameObject.Find("canah_bubu_pos12");
				if (obj)
				{
					myAttendant_.Walk(obj.transform.localPosition);
				}

				while(!myAttendant_.isArrived)
				{
					yield return null;
				}

				if (theHastysBag_)
				{
					// z is derived from y, so objects lower on screen get a smaller z. For y =
					// -354, z = -10 + (-354 × 0.005) = -11.77.
					Vector3 pos = new Vector3(418f, -354f, 0f);
					pos.z = -10f + pos.y * 0.005f;
					theHastysBag_.transform.localPosition = pos;
					theHastysBag_.SetActive(true);
				}

				theHasty_.mw.Message("MES_ClearSandDunes_TheHasty_02");

				while(!theHasty_.mw.isEnd)
				{
					yield return null;
				}

				obj = GameObject.Find("StartPos_ThievesCave");
				if (obj)
				{
					// The townsman walks toward the thieves' cave start position, and the
					// one-second wait lets him get under way before the attendant speaks.
					theHasty_.ac.Walk(obj.transform.localPosition);
				}
				yield return new WaitForSeconds(1.0f);
			}
			
			mw_.Message("MES_ClearSandDunes_BuBu_02");

			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			// モブハスティ 撤収
			if (theHastysBag_)
			{
				// Only the bag is hidden here; the townsman stays until after the route choice.
				theHastysBag_.SetActive(false);
			}
			
			mw_.Message("MES_ClearSandDunes_BuBu_03");
			yield return new WaitForSeconds(0.5f);
			obj = GameObject.Find("canah_bubu_pos10");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			
			townScene_.FollowingCamera(false);
			if (obj)
			{
				scrollBg_.MoveScrollPos(obj.transform.localPosition, 2f);
			}
			
			while (scrollBg_.isMovingScrollPos)
			{
				yield return null;
			}

			while(!mw_.isEnd)
			{
				yield return null;
			}

			// SetReference is pointed at the avatar only for the selector and set back to the
			// attendant with its offset right afterwards.
			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			mw_.Selector(string.Empty, null, "MES_ClearSandDunes_choice");
			
			while(!mw_.isEnd)
			{
				yield return null;
			}

			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			
			// Choice_0 picks Darban. Every other result, not only Choice_1, takes the pyramid
			// route. SelectToDarban later chooses the repeat text in LaunchScenario.
			if (mw_.dlgResult == DialogWindow.DlgResult.Choice_0)
			{
				mw_.Message("MES_ClearSandDunes_toDarban");
				
				EventFlag.Set("ExplainToDarban");
				EventFlag.Set("SelectToDarban", true);
			}
			else
			{
				mw_.Message("MES_ClearSandDunes_toPyramid");
				
				EventFlag.Set("ExplainToPyramid");
				EventFlag.Set("SelectToDarban", false);
			}
			
			while(!mw_.isEnd)
			{
				yield return null;
			}

			// モブハスティ 撤収
			if (theHasty_)
			{
				theHasty_.SetActive(false);
			}

			EventManager.SetTownOperate(true);
			myAttendant_.AutoAttendant();
			
			EventFlag.Set("ClearSandDunes");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// ダンジョン「サンドドゥーン」クリア後の2回目の訪問
		IEnumerator Scenario_ClearSandDunes2()
		{
			InitScenario();
			
			// The leader is looked up by name here, and LeaderRequestItems repeats that lookup. If
			// Townsman_Leader is absent, both the request and the wait are skipped.
			Townsman theLeader = null;
			GameObject obj;
			obj = GameObject.Find("Townsman_Leader");
			if (obj)
			{
				theLeader = obj.GetComponent<Townsman>();
			}

			if (theLeader)
			{
				theLeader.SetEventMode(true);

				// 要求アイテムを入手してきてほしい
				LeaderRequestItems();
				
				while(!theLeader.mw.isEnd)
				{
					yield return null;
				}
			}

			townScene_.FollowingCamera(false);
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
			
			mw_.Message("MES_ClearSandDunes_BuBu_04");
			while(!mw_.isEnd)
			{
				yield return null;
			}

			if (theLeader)
			{
				theLeader.SetEventMode(false);
			}

			//オアシスへの道を調べる
			if (Spot_dungeon_Canah_OasissSource)
			{
				// Reveals the oasis spot in the running scene; on later loads InitSituation
				// applies the same rule through ClearSandDunes2.
				Spot_dungeon_Canah_OasissSource.SetActive(true);
			}
			
			EventFlag.Set("ClearSandDunes2");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// Leaderの「要求アイテム」演出
		void LeaderRequestItems()
		{
			Townsman theLeader = null;
			GameObject obj;
			obj = GameObject.Find("Townsman_Leader");
			if (obj)
			{
				theLeader = obj.GetComponent<Townsman>();
			}

			if (theLeader)
			{
				theLeader.mw.SetDisp(true);

				// Builds the three display names in No1..No3 order and passes them as the message
				// arguments. The caller waits on the leader's isEnd afterwards.
				List<string> items = new List<string>();
				
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo1).GetDispText());
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo2).GetDispText());
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo3).GetDispText());
				
				theLeader.mw.Message("MES_ClearSandDunes_Leader_02", items);
			}
		}
		
		//==========
		// 所持アイテム数取得
		int GetIngredientNum(string itemID)
		{
			// Callers treat any count above zero as held, whatever the quantity.
			return InventoryData.Inventory.GetPossessNum(itemID);
		}
		
		//==========
		// アイテム３種入手した数
		int CountGainedRequestItem()
		{
			// Counts kinds, not quantities. Holding 5 of itemID_RequestNo3 and none of the others
			// gives 1, and the result is always between 0 and 3.
			int count = 0;
			if (GetIngredientNum(itemID_RequestNo1) > 0)
			{
				++count;
			}
			if (GetIngredientNum(itemID_RequestNo2) > 0)
			{
				++count;
			}
			if (GetIngredientNum(itemID_RequestNo3) > 0)
			{
				++count;
			}
			
			return count;
		}
		
		//==========
		// テキスト追加「入手したアイテム」
		void AddGainRequestItemTexts(List<string> items)
		{
			// 最初に入手した１つを表示

			// おばあさんからのアイテムを先に入手したら
			if (!EventFlag.Get("GainRequestItem_RequestNo1") && GetIngredientNum(itemID_RequestNo1) > 0)
			{
				// Adds exactly one name, the item being announced. The first two branches also set
				// a per-item flag so that item is not announced again. For example, with item 1
				// already announced and items 1 and 2 held, the second branch adds item 2 and sets
				// its flag.
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo1).GetDispText());
				EventFlag.Set("GainRequestItem_RequestNo1");
			}

			// オアシスに行って入手したアイテムを先に入手したら
			else if (!EventFlag.Get("GainRequestItem_RequestNo2") && GetIngredientNum(itemID_RequestNo2) > 0)
			{
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo2).GetDispText());
				EventFlag.Set("GainRequestItem_RequestNo2");
			}

			// 洞窟テリトリに行って入手したアイテムを先に入手したら
			else if (GetIngredientNum(itemID_RequestNo3) > 0)
			{
				// Item 3 has no announce flag. It is picked whenever items 1 and 2 are each either
				// already announced or not held.
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo3).GetDispText());
			}
			else
			{
				// If none of the three is held, a log line is written and item 1's name is used,
				// so the list still has a first entry.
				Debug.Log("Scenario Error: GainRequestItem");
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo1).GetDispText());
			}
		}
		
		//==========
		// テキスト追加「まだ入手していないアイテム」
		void AddRequestingItemsTexts(List<string> items)
		{
			// おばあさんからのアイテムを入手
			if (GetIngredientNum(itemID_RequestNo1) <= 0)
			{
				// Appends the name of every requested item not held, in No1..No3 order. With all
				// three held it adds nothing.
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo1).GetDispText());
			}
			
			// オアシスに行って入手したアイテムを入手
			if (GetIngredientNum(itemID_RequestNo2) <= 0)
			{
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo2).GetDispText());
			}
			
			// 洞窟テリトリに行って入手したアイテムを入手
			if (GetIngredientNum(itemID_RequestNo3) <= 0)
			{
				items.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo3).GetDispText());
			}
		}
		
		//==========
		// アイテム入手時
		IEnumerator Scenario_GainRequestItem1()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			// The shared buffer is cleared, then filled with the announced item first and the
			// items not yet held after it. For example, holding only item 3 gives [item 3, item 1,
			// item 2].
			reqItems_.Clear();
			AddGainRequestItemTexts(reqItems_ );
			AddRequestingItemsTexts(reqItems_ );
			mw_.Message("MES_GainRequestItem1_BuBu_01", reqItems_);
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			EventFlag.Set("GainRequestItem1");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// 2つ目のアイテム入手時 レビュー依頼
		IEnumerator Scenario_GainRequestItem2()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			reqItems_.Clear();
			AddGainRequestItemTexts(reqItems_ );
			AddRequestingItemsTexts(reqItems_ );
			mw_.Message("MES_GainRequestItem2_BuBu_01", reqItems_);
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			// Rwd済みか、レビューしない設定でなければレビューを勧める
			if (! EventPresent.Already("bonus_RewardForReview") && ! EventFlag.Get("NeverReview"))
			{
				// This prompt appears only while bonus_RewardForReview has not been received and
				// NeverReview is unset.
				mw_.Message("MES_Review_01");
				while(!mw_.isEnd)
				{
					yield return null;
				}
				
				mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
				mw_.Selector(string.Empty, null, "MES_Review_choice");
				while(!mw_.isEnd)
				{
					yield return null;
				}
				mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);

				// Choice_0 grants bonus_RewardForReview and then opens the page through EventUty.
				// Choice_1 sets NeverReview, which both prompts in this class check. Choice_2 only
				// shows a message, so the prompt can come back in Scenario_ClearPyramid.
				switch (mw_.dlgResult)
				{
				// OK！
				case DialogWindow.DlgResult.Choice_0:
					EventPresent present = new EventPresent("bonus_RewardForReview");
					onTermScenario += delegate()
					{
						present.Terminate();
					};
					while(!present.IsReceive())
					{
						yield return null;
					}
					present.Terminate();
					
					// レビューページを開く
					EventUty.OpenReviewPage();
					
					mw_.Message("MES_Review_thankYou");
					while(!mw_.isEnd)
					{
						yield return null;
					}
					break;
					
				// もう表示しないで
				case DialogWindow.DlgResult.Choice_1:
					EventFlag.Set("NeverReview");
					break;
					
				// また今度
				case DialogWindow.DlgResult.Choice_2:
					mw_.Message("MES_Review_next");
					while(!mw_.isEnd)
					{
						yield return null;
					}
					break;
				}
			}
			
			
			// GainRequestItem1 is set as well, so the single-item scene cannot play after this
			// one.
			EventFlag.Set("GainRequestItem1");
			EventFlag.Set("GainRequestItem2");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// 3つ目のアイテム入手時
		IEnumerator Scenario_GainRequestItem3()
		{
			InitScenario();
			EventManager.SetTownOperate(false);

			reqItems_.Clear();
			AddGainRequestItemTexts(reqItems_ );
			// All three names follow the announced item, so the list has four entries, for example
			// [item 2, item 1, item 2, item 3].
			reqItems_.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo1).GetDispText());
			reqItems_.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo2).GetDispText());
			reqItems_.Add(TextMng.GetTextObj("MES_" + itemID_RequestNo3).GetDispText());
			
			mw_.Message("MES_GainRequestItem3_BuBu_01", reqItems_);
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			// All three flags are set, so neither lower-numbered scene can run afterwards.
			EventFlag.Set("GainRequestItem1");
			EventFlag.Set("GainRequestItem2");
			EventFlag.Set("GainRequestItem3");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}

		
		//==========
		// ダンジョン「オアシスの水源」クリア
		IEnumerator Scenario_ClearOasissSource()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			StartPosition.SetPosPartyByGameObject("StartPos_OasissSource");
			myAvatar_.SetDir(new Vector2(-1,0));
			myAttendant_.SetDir(new Vector2(-1,0));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);
			yield return new WaitForSeconds(1.0f);
			
			EffectTelop.DungeonClear();
			while(!EffectTelop.IsEnd())
			{
				yield return null;
			}
			
			// ダンジョンクリア報酬
			if (! EventPresent.Already("bonus_dungeon_Canah_OasissSource"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Canah_OasissSource");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while(!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}
			
			// FB報告
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>{TextMng.GetTextObj("MES_dungeon_Canah_OasissSource").GetDispText()});
			while (! dlg_.IsDialogEnd())
			{
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				// フェイスブックサービス
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Canah_OasissSource");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);
			
			mw_.Message("MES_ClearOasissSource_BuBu_01");
			GameObject obj;
			obj = GameObject.Find("canah_bubu_pos20");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_player_pos20");
			if (obj)
			{
				myAvatar_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_bubu_pos21");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			
			while(!mw_.isEnd)
			{
				yield return null;
			}

			// アイテムtype1 (1回目)はまだ 
			if (GetIngredientNum(itemID_RequestNo1) == 0)
			{
				// The extra message plays only while itemID_RequestNo1 is not held. isGreeted_
				// ends up true in that case and false otherwise.
				mw_.Message("MES_ClearOasissSource_notGet");
				while(!mw_.isEnd)
				{
					yield return null;
				}

				isGreeted_ = true;
			}
			else
			{
				isGreeted_ = false;
			}
			
			EventFlag.Set("ClearOasissSource");

			EventFlag.Upload();

			// This scenario ends by calling TermScenario directly instead of setting
			// requestTermScenario_.
			TermScenario();
		}
		
		
		//==========
		// 鍵の「引き寄せ」演出
		void ShaineKey()
		{
			// Reapplies InitSituation's visibility rule to town_Common_object_02, which
			// InitSituation moved under the key. transform.Find also finds inactive children, so
			// the child can be switched back on.
			if (theKey_)
			{
				Transform t;
				t = theKey_.transform.Find("town_Common_object_02");
				if (t)
				{
					if (EventFlag.Get("HintLakesidePalace"))
					{
						t.gameObject.SetActive(true);
					}
					else
					{
						t.gameObject.SetActive(false);
					}
				}
			}
		}
		
		//==========
		// 「湖上の王宮」入口アクセス可能に
		IEnumerator Scenario_OpenLakesidePalace()
		{
			InitScenario();
			
			// 前から持っていた鍵はちょっと光らせる
			if (theKey_)
			{
				// Scaling x and y by 2 enlarges the key while the message plays; z stays at 1.
				theKey_.transform.localScale = new Vector3(2,2,1);
			}

			// ヒントをもらっていた
			if (EventFlag.Get("HintLakesidePalace"))
			{
				// The text depends on whether HintLakesidePalace was received before the key was
				// found.
				mw_.Message("MES_OpenLakesidePalace_BuBu_01");
			}

			// ヒントなしで見つけた
			else
			{
				mw_.Message("MES_OpenLakesidePalace_BuBu_01_noHint");
			}
			while(!mw_.isEnd)
			{
				yield return null;
			}

			// 鍵を拾って、開けて、湖上の王宮へ
			if (theKey_)
			{
				// The key is hidden, a sound plays and the palace spot is enabled in the running
				// scene. InitSituation reproduces the same state from OpenLakesidePalace on later
				// loads.
				theKey_.gameObject.SetActive(false);
			}
			SoundManager.Play("SD_COLLECT01");
			if (Spot_dungeon_Canah_LakesidePalace)
			{
				Spot_dungeon_Canah_LakesidePalace.SetActive(true);
			}
			
			EventFlag.Set("OpenLakesidePalace");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// ダンジョン「湖上の王宮」クリア
		IEnumerator Scenario_ClearLakesidePalace()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			StartPosition.SetPosPartyByGameObject("StartPos_LakesidePalace");

			yield return new WaitForSeconds(1.0f);

			EffectTelop.DungeonClear();
			while(!EffectTelop.IsEnd())
			{
				yield return null;
			}
			
			// ダンジョンクリア報酬
			if (! EventPresent.Already("bonus_dungeon_Canah_LakesidePalace"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Canah_LakesidePalace");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while(!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			// FB報告
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>{TextMng.GetTextObj("MES_dungeon_Canah_LakesidePalace").GetDispText()});
			while (! dlg_.IsDialogEnd())
			{
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				// フェイスブックサービス
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Canah_LakesidePalace");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);
			
			// ClearLakesidePalace is also one of the two flags LaunchScenario needs before it
			// shows the thieves-cave hint.
			EventFlag.Set("ClearLakesidePalace");

			EventFlag.Upload();

			TermScenario();
			// isGreeted_ is cleared after TermScenario has returned.
			isGreeted_ = false;
		}
		
		
		//==========
		// 「洞窟テリトリ」の入口が光っていると判明する
		void SuspectThievesCave()
		{
			if(scenarioStart_)
			{
				return;
			}
			
			if(! isSetup_)
			{
				return;
			}

			scenarioState_ = "SuspectThievesCave start";
			EventManager.scenario.StartCoroutine(Scenario_SuspectThievesCave());
		}
		
		//==========
		// 「洞窟テリトリ」
		IEnumerator Scenario_SuspectThievesCave()
		{
			// Shows one caution message with town input off and sets no flag, so it can be shown
			// any number of times.
			InitScenario();

			EventManager.SetTownOperate(false);
			
			myAvatar_.StopWalking();
			mw_.Message("MES_ThievesCave_caution01");
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			requestTermScenario_ = true;
		}
		
		
		
		// 「洞窟テリトリ」呪文入力に成功
		IEnumerator Scenario_OpenThievesCave()
		{
			InitScenario();
			
			EventManager.SetTownOperate(false);
			// The camera is set to follow here while the avatar walks to StartPos_ThievesCave,
			// unlike most scenes, which turn following off first.
			townScene_.FollowingCamera(true);
			
			GameObject obj;
			
			obj = GameObject.Find("StartPos_ThievesCave");
			if (obj)
			{
				myAvatar_.Walk(obj.transform.localPosition);
			}
			
			// The text is find01 or find02 depending on HintThievesCave; the same flag later picks
			// the wrong-spell text.
			if (! EventFlag.Get("HintThievesCave"))
			{
				mw_.Message("MES_ThievesCave_find01");
			}
			else
			{
				mw_.Message("MES_ThievesCave_find02");
			}
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			//===
			string inputSpell = string.Empty;
			
			mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
			
			// 入力画面
			string inputMes = TextMng.GetTextObj("MES_ThievesCave_InputSpell").GetDispText();
			// The message's first preset text slot is rewritten every frame by the loop below to
			// show what has been typed.
			mw_.Message("MES_ThievesCave_InputField", new List<string>{inputMes}, -1, -1, false, true);
			
			// UIKeyboard.Terminate is queued on onTermScenario and also called directly once the
			// text has been read.
			UIKeyboard input = new UIKeyboard(string.Empty);
			onTermScenario += delegate()
			{
				input.Terminate();
			};
			// Input ends when the keyboard reports done or when a touch is detected. A tap
			// therefore ends entry with whatever has been typed, which may be an empty string.
			while (! input.done && !solritor.Pad.IsTouchOn())
			{
				if (input.text == string.Empty && input.ime == string.Empty)
				{
					// With nothing typed and no IME composition, the prompt text is shown instead.
					mw_.dw.SetPresetText(0, inputMes);
				}
				else
				{
					// The cursor runs on a 60-frame cycle. Frames 0 to 29 draw the underscore
					// plainly, and frames 30 to 59 wrap it in the Transparency color tag. For
					// example, frameCount 95 gives 35, so the wrapped form is used. Pending IME
					// text is drawn in DimGray after the committed text.
					bool cursor = Time.frameCount % 60 < 30;
					mw_.dw.SetPresetText(0, input.text + "<color=DimGray>" + input.ime + "</color>" + ((!cursor) ? "<color=Transparency>" : string.Empty) + "_" + ((!cursor) ? "</color>" : string.Empty));
				}
				mw_.dw.UpdateText(0, 0);
				yield return null;
			}
			inputSpell = input.text;
			input.Terminate();
			
			mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
			
			// あってる？
			bool comfirm = false;
			// The answer is compared case-insensitively with every page of MES_ThievesCave_Spell,
			// and a match on any page accepts it, so more than one spelling can be valid.
			TextObj textObj = TextMng.GetTextObj("MES_ThievesCave_Spell");
			int pageNum = textObj.GetPageNum();
			for (int i = 0; i < pageNum; ++i)
			{
				if (inputSpell.ToLower() == textObj.GetDispText(i).ToLower())
				{
					comfirm = true;
					break;
				}
			}
			
			if (! comfirm)
			{
				if (! EventFlag.Get("HintThievesCave"))
				{
					mw_.Message("MES_ThievesCave_incorrect01");
				}
				else
				{
					mw_.Message("MES_ThievesCave_incorrect02");
				}
				while(!mw_.isEnd)
				{
					yield return null;
				}
				
				// A wrong spell ends the scenario without setting OpenThievesCave, which leaves
				// LaunchScenario's rock check in place.
				TermScenario();	// やり直しはできないのでシナリオ終了
				yield break;
			}
			
			
			townScene_.FollowingCamera(false);
			
			scrollBg_.MoveScrollPos(myAttendant_.transform.localPosition, 1f);
			
			mw_.Message("MES_OpenThievesCave_BuBu_01");
			SoundManager.Play("SD_ROCK01").Loop();
			// The rock slides from its current position toward theRockOpenPos_ over 4 seconds.
			// After each frame's yield its position is set from timer / end_time, so timer 2.0
			// puts it halfway. Vector2.Lerp drops z, so the assigned position has z = 0.
			Vector3 start_pos = theRock_.transform.localPosition;
			Vector3 end_pos = theRockOpenPos_;
			float end_time = 4.0f;
			float timer = 0;
			while (timer < end_time)
			{
				yield return null;
				theRock_.transform.localPosition = Vector2.Lerp(start_pos, end_pos, timer / end_time);
				timer += Time.deltaTime;
			}
			SoundManager.Stop("SD_ROCK01", 0.1f);
			
			while(!mw_.isEnd)
			{
				yield return null;
			}

			// The cave spot is enabled now; InitSituation does the same from OpenThievesCave on
			// later loads.
			if (Spot_dungeon_Canah_ThievesCave)
			{
				Spot_dungeon_Canah_ThievesCave.SetActive(true);
			}
			
			EventFlag.Set("OpenThievesCave");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		
		//==========
		// ダンジョン「洞窟テリトリ」クリア
		IEnumerator Scenario_ClearThievesCave()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			StartPosition.SetPosPartyByGameObject("StartPos_ThievesCave");
			
			yield return new WaitForSeconds(1.0f);
			
			EffectTelop.DungeonClear();
			while(!EffectTelop.IsEnd())
			{
				yield return null;
			}
			
			// ダンジョンクリア報酬
			if (! EventPresent.Already("bonus_dungeon_Canah_ThievesCave"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Canah_ThievesCave");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while(!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			// FB報告
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>{TextMng.GetTextObj("MES_dungeon_Canah_ThievesCave").GetDispText()});
			while (! dlg_.IsDialogEnd())
			{
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				// フェイスブックサービス
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Canah_ThievesCave");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);
			
			// Setting ClearThievesCave stops LaunchScenario from playing this clear scene again.
			EventFlag.Set("ClearThievesCave");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// ピラミッド開放
		void LeaderOpenPyramid()
		{
			// Picks the OK or NG leader scene depending on whether all three requested ingredient
			// kinds are held.
			if (CountGainedRequestItem() >= 3)
			{
				scenarioState_ = "OpenPyramidOK start";
				EventManager.scenario.StartCoroutine(Scenario_OpenPyramidOK());
			}
			else
			{
				scenarioState_ = "OpenPyramidNG start";
				EventManager.scenario.StartCoroutine(Scenario_OpenPyramidNG());
			}
		}

		//==========
		// ピラミッド入口で呼ばれる 開放NG
		IEnumerator Scenario_OpenPyramidNG()
		{
			// Sets no flag, so it can play again any number of times until all items are held.
			InitScenario();
			EventManager.SetTownOperate(false);
			
			Townsman theLeader = null;
			GameObject obj;
			obj = GameObject.Find("Townsman_Leader");
			if (obj)
			{
				theLeader = obj.GetComponent<Townsman>();
			}
			
			if (theLeader)
			{
				theLeader.SetEventMode(true);

				theLeader.mw.SetDisp(true);
				
				theLeader.mw.Message("MES_Leader_Pyramid_01NG");
				while(!theLeader.mw.isEnd)
				{
					yield return null;
				}
			}
			
			if (theLeader)
			{
				theLeader.SetEventMode(false);
			}

			requestTermScenario_ = true;
		}
		
		//==========
		// ピラミッド入口で呼ばれる 解放OK
		IEnumerator Scenario_OpenPyramidOK()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			Townsman theLeader = null;
			GameObject obj;
			obj = GameObject.Find("Townsman_Leader");
			if (obj)
			{
				theLeader = obj.GetComponent<Townsman>();
			}
			
			if (theLeader)
			{
				theLeader.SetEventMode(true);

				theLeader.mw.SetDisp(true);
				
				theLeader.mw.Message("MES_Leader_Pyramid_01OK");
				while(!theLeader.mw.isEnd)
				{
					yield return null;
				}
			}
			
			mw_.Message("MES_BuBu_Pyramid_01");
			while(!mw_.isEnd)
			{
				yield return null;
			}

			if (theLeader)
			{
				theLeader.SetEventMode(false);
			}
			
			// Enables the pyramid spot and sets OpenPyramid. From then on, PyramidDialogSelector
			// acts on taps of the pyramid spot.
			if (Spot_dungeon_Canah_Pyramid)
			{
				Spot_dungeon_Canah_Pyramid.SetActive(true);
			}
			
			EventFlag.Set("OpenPyramid");

			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		//==========
		// ダンジョン「ピラミッド」クリア
		IEnumerator Scenario_ClearPyramid()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			StartPosition.SetPosPartyByGameObject("StartPos_Pyramid");
			myAvatar_.SetDir(new Vector2(-1,0));
			myAttendant_.SetDir(new Vector2(-1,0));
			myAttendant_.speedMax = 250f;
			myAttendant_.AutoAttendant(false);
			yield return new WaitForSeconds(1.0f);
			
			EffectTelop.DungeonClear();
			while(!EffectTelop.IsEnd())
			{
				yield return null;
			}
			
			// ダンジョンクリア報酬
			if (! EventPresent.Already("bonus_dungeon_Canah_Pyramid"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Canah_Pyramid");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while(!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			// FB報告
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>{TextMng.GetTextObj("MES_dungeon_Canah_Pyramid").GetDispText()});
			while (! dlg_.IsDialogEnd())
			{
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				// フェイスブックサービス
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Canah_Pyramid");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);
			
			mw_.Message("MES_ClearPyramid_BuBu_01");
			townScene_.FollowingCamera(false);

			GameObject obj;
			obj = GameObject.Find("canah_bubu_pos31");
			if (obj)
			{
				// The camera pans toward canah_bubu_pos31 while the attendant walks first to pos30
				// and then on to pos31.
				scrollBg_.MoveScrollPos(obj.transform.localPosition, 2f);
			}

			obj = GameObject.Find("canah_bubu_pos30");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_player_pos30");
			if (obj)
			{
				myAvatar_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.5f);
			
			obj = GameObject.Find("canah_bubu_pos31");
			if (obj)
			{
				myAttendant_.Walk(obj.transform.localPosition);
			}
			
			while(!myAttendant_.isArrived)
			{
				yield return null;
			}
			
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			// Same prompt and choice handling as in Scenario_GainRequestItem2. It is shown only if
			// the bonus was not received and NeverReview was not set there.
			if (! EventPresent.Already("bonus_RewardForReview") && ! EventFlag.Get("NeverReview"))
			{
				mw_.Message("MES_Review_01");
				while(!mw_.isEnd)
				{
					yield return null;
				}
				
				mw_.SetReference(myAvatar_, EventUty.mwOffsetAvatar);
				mw_.Selector(string.Empty, null, "MES_Review_choice");
				while(!mw_.isEnd)
				{
					yield return null;
				}
				mw_.SetReference(myAttendant_, EventUty.mwOffsetAttendant);
				
				switch (mw_.dlgResult)
				{
				// OK！
				case DialogWindow.DlgResult.Choice_0:
					EventPresent present = new EventPresent("bonus_RewardForReview");
					onTermScenario += delegate()
					{
						present.Terminate();
					};
					while(!present.IsReceive())
					{
						yield return null;
					}
					present.Terminate();

					// レビューページを開く
					EventUty.OpenReviewPage();
					
					mw_.Message("MES_Review_thankYou");
					while(!mw_.isEnd)
					{
						yield return null;
					}
					break;
					
				// もう表示しないで
				case DialogWindow.DlgResult.Choice_1:
					EventFlag.Set("NeverReview");
					break;
					
				// また今度
				case DialogWindow.DlgResult.Choice_2:
					mw_.Message("MES_Review_next");
					while(!mw_.isEnd)
					{
						yield return null;
					}
					break;
				}
			}
			
			mw_.Message("MES_ClearPyramid_BuBu_02");
			while(!mw_.isEnd)
			{
				yield return null;
			}
			
			EventFlag.Set("ClearPyramid");

			EventFlag.Upload();
			
			requestTermScenario_ = true;
		}
		
		//==========
		// ダンジョン「大ピラミッド」クリア
		IEnumerator Scenario_ClearTruePyramid()
		{
			InitScenario();
			EventManager.SetTownOperate(false);
			
			// Reuses the pyramid start position; unlike Scenario_ClearPyramid it leaves
			// AutoAttendant and speedMax unchanged.
			StartPosition.SetPosPartyByGameObject("StartPos_Pyramid");
			myAvatar_.SetDir(new Vector2(-1,0));
			myAttendant_.SetDir(new Vector2(-1,0));
			yield return new WaitForSeconds(1.0f);
			
			EffectTelop.DungeonClear();
			while(!EffectTelop.IsEnd())
			{
				yield return null;
			}
			
			// ダンジョンクリア報酬
			if (! EventPresent.Already("bonus_dungeon_Canah_TruePyramid"))
			{
				EventPresent present = new EventPresent("bonus_dungeon_Canah_TruePyramid");
				onTermScenario += delegate()
				{
					present.Terminate();
				};
				while(!present.IsReceive())
				{
					yield return null;
				}
				present.Terminate();
			}

			// FB報告
			dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareDungeon", new List<string>{TextMng.GetTextObj("MES_dungeon_Canah_TruePyramid").GetDispText()});
			while (! dlg_.IsDialogEnd())
			{
				yield return null;
			}
			if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
			{
				// フェイスブックサービス
				FacebookServiceLocator.GetService().DungeonClear("dungeon_Canah_TruePyramid");
			}
			dlg_ = EventUty.YesNoDialogEnd(dlg_);
			
			// ClearTruePyramid is the last dungeon flag LaunchScenario checks, so afterwards only
			// the pyramid dialog polling remains.
			EventFlag.Set("ClearTruePyramid");
			EventFlag.Upload();

			requestTermScenario_ = true;
		}
		
		
		//==========
		// ピラミッドのダイアログセレクター
		bool PyramidDialogSelector(Vector3 spotPos, string spotID)
		{
			// Every other spot returns false. The pyramid always returns true, even before
			// OpenPyramid, when no dialog is shown at all.
			if (spotID != "dungeon_Canah_Pyramid")
			{
				return false;
			}


			if (EventFlag.Get("OpenPyramid"))
			{
				// クリアしていない▲
				if (! EventFlag.Get("ClearPyramid") || ! EventFlag.Get("TruePyramidRelease"))
				{
					// The plain enter dialog is used until both ClearPyramid and
					// TruePyramidRelease are set; only then is the two-way choice offered.
					townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Canah_Pyramid", spotPos);
				}

				// クリア済みの▲
				else
				{
					// 選択肢がまだ表示されていない
					if (! townScene_.IsDialogSelecting())
					{
						// IsDialogSelecting stops a repeated tap from opening a second selector.
						// isCamelSelecting_ marks that PyramidDialogResult must collect the
						// answer.
						townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_Pyramid_choice", spotPos);
						
						isCamelSelecting_ = true;
					}
				}
			}
			return true;
		}
		
		//==========
		// ピラミッドの選択肢の返答を得る
		void PyramidDialogResult()
		{
			// 2択の返事を得ていない
			if (isCamelSelecting_ && townScene_.GetDlgWin().IsDialogEnd())
			{
				// Polled from the end of LaunchScenario and from LaunchScenario_AttendantOnly, it
				// acts only after the selector opened by PyramidDialogSelector has ended. Choice_0
				// opens the normal pyramid's config, Choice_1 the true pyramid's, and any other
				// result opens neither.
				switch (townScene_.GetDlgWin().GetDialogResult())
				{
				case DialogWindow.DlgResult.Choice_0:
					townScene_.StartDungeonConfig("dungeon_Canah_Pyramid");
					break;
					
				case DialogWindow.DlgResult.Choice_1:
					townScene_.StartDungeonConfig("dungeon_Canah_TruePyramid");
					break;
				}
				// The flag is cleared whatever the result, so each answer is handled only once.
				isCamelSelecting_ = false;
			}
		}
	}
}
