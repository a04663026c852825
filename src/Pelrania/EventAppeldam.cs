/*
 * Drives the Appeldam town story as a subclass of EventTown. InitSituation finds the scene's
 * spots, townsfolk and props by name and shows or hides them from saved EventFlag values, and
 * SetSpotCallback installs two spot hooks on townScene_. LaunchScenario then reads the flags in a
 * fixed order and starts at most one Scenario_ coroutine on EventManager.scenario. Each coroutine
 * locks town control, plays dialogue and movement, then sets and uploads its own flag, so the next
 * LaunchScenario pass finds the story one step further on. Taps on the Lightning Valley and
 * Deserted Church spots can open selector dialogs, and TruckDialogResult and ChurchDialogResult
 * read their answers back on a later pass, with isTruckSelecting_ and isChurchSelecting_ as the
 * state shared between the two halves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
  /// <summary>
  /// Keeps scene references cached between calls. A lookup in InitSituation is skipped once its
  /// field holds an object, while a lookup that found nothing is tried again on the next pass.
  /// </summary>
  public class EventAppeldam : EventTown
  {
    // Townsman
    private Townsman theMan_;
    /// <summary>
    /// Taken from the Townsman_TruckMan object. In the shown code it speaks only in
    /// Scenario_ClearLightningValley, and that part is skipped when the field is null.
    /// </summary>
    private Townsman theTruckMan_;
    /// <summary>
    /// InitSituation hides this townsman once ExitDesertedChurch or ClearSubglacialPoint is set and
    /// shows him otherwise. He is the speaker in Scenario_GetChurchInformation.
    /// </summary>
    private Townsman theHasty_;

    // Event
    private GameObject eventToLightningValley_;

    // objects
    private GameObject theHastysBag_;
    /// <summary>
    /// Parent of the Appeldam_door object. Hiding this parent is how the door opens, both in
    /// Scenario_OpenWindmillTower and in InitSituation on later loads once OpenWindmillTower is
    /// saved.
    /// </summary>
    private GameObject theWindmillTowerDoor_;
    /// <summary>
    /// A PickupItem that InitSituation adds at run time to the parent of Appeldam_key.
    /// LaunchScenario polls its isPickup to start Scenario_PickupWindmillTowerKey.
    /// </summary>
    private PickupItem theKey_;

    // Dialog
    private bool isTruckSelecting_ = false;
    /// <summary>
    /// ChurchDialogSelector sets this when it opens the two-way church choice, and
    /// ChurchDialogResult clears it once that dialog ends. isTruckSelecting_ plays the same part
    /// for the truck choice.
    /// </summary>
    private bool isChurchSelecting_ = false;

    // Spot
    private GameObject Spot_dungeon_Appeldam_WheatField;
    /// <summary>
    /// InitSituation hides this spot unless GetChurchInformation or ClearSubglacialPoint is set.
    /// LaunchScenario shows it again once GetChurchInformation is set.
    /// </summary>
    private GameObject Spot_dungeon_Appeldam_DesertedChurch;
    /// <summary>
    /// Hidden until ToLightningValley is saved. Scenario_ToLightningValley activates it in the same
    /// step that saves that flag.
    /// </summary>
    private GameObject Spot_dungeon_Appeldam_LightningValley;
    /// <summary>
    /// InitSituation always hides this spot. Only LaunchScenario's open-event section shows it
    /// again, once ClearLightningValley is set, and that section is reached only on passes where no
    /// scenario started earlier in the method.
    /// </summary>
    private GameObject Spot_dungeon_Appeldam_AbandonedMine;
    /// <summary>
    /// Holds one spot per day-of-week set: index 0 is Mon_Tue, 1 is Wed_Thurs and 2 is Fri_Sat_Sun,
    /// matching the suffixes passed to Scenario_ClearSwampOfNoReturn. An entry that was not found
    /// stays null, and every loop over the array skips it.
    /// </summary>
    private GameObject[] Spot_dungeon_Appeldam_SwampOfNoReturn = {null,null,null};
    /// <summary>
    /// InitSituation finds this spot but never hides it. Entry into it is refused in the
    /// decidingSpot hook instead, until OpenWindmillTower is saved.
    /// </summary>
    private GameObject Spot_dungeon_Appeldam_WindmillTower;

    /// <summary>
    /// A one-shot switch raised by ToLightningValley. LaunchScenario clears it before starting
    /// Scenario_ToLightningValley, so one raise starts that scenario once.
    /// </summary>
    private bool isToLightningValley_ = false;

    // RepeatMessage
    static BuBuTips.RepeatMessage m_msgRepeat_0 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      mw.Message("MES_ContactInformer_repeat");
    });

    /// <summary>
    /// Each m_msgRepeat_ delegate is static and shared. LaunchScenario assigns one of them to the
    /// attendant's BuBuTips.repeatMessage to match the story stage: 0 applies before the wheat
    /// field is reached and 6 after the mine is cleared, and 7 is the windmill key hint.
    /// </summary>
    static BuBuTips.RepeatMessage m_msgRepeat_1 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      mw.Message("MES_WheatField_repeat");
    });

    static BuBuTips.RepeatMessage m_msgRepeat_2 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      mw.Message("MES_ClearWheatField_repeat");
    });

    static BuBuTips.RepeatMessage m_msgRepeat_3 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      mw.Message("MES_ToLightningValley_repeat");
    });

    /// <summary>
    /// The flag is read when the message is shown, not when the delegate is assigned. Answering the
    /// informer's question therefore changes the text without LaunchScenario assigning a new
    /// delegate.
    /// </summary>
    static BuBuTips.RepeatMessage m_msgRepeat_4 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      if (!EventFlag.Get("Informer_AnsThunderBird"))
      {
        mw.Message("MES_LightningValley_repeat_a");
      }
      else
      {
        mw.Message("MES_LightningValley_repeat_b");
      }
    });

    /// <summary>
    /// Chooses among three texts in flag order. Without Informer_AnsThunderBird it shows text a.
    /// With that flag but without Informer_AnsTime it shows text b. With both flags it shows text
    /// c.
    /// </summary>
    static BuBuTips.RepeatMessage m_msgRepeat_5 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      if (!EventFlag.Get("Informer_AnsThunderBird"))
      {
        mw.Message("MES_AbandonedMine_repeat_a");
      }
      else if (!EventFlag.Get("Informer_AnsTime"))
      {
        mw.Message("MES_AbandonedMine_repeat_b");
      }
      else
      {
        mw.Message("MES_AbandonedMine_repeat_c");
      }
    });

    static BuBuTips.RepeatMessage m_msgRepeat_6 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      mw.Message("MES_ClearAbandonedMine_repeat");
    });

    /// <summary>
    /// LaunchScenario assigns this only when repeatMessage is null. In the shown code, only the
    /// final else of the story ladder leaves it null, and the key must not be picked up yet and
    /// WindmillTowerKeyHint must be unset.
    /// </summary>
    static BuBuTips.RepeatMessage m_msgRepeat_7 = new BuBuTips.RepeatMessage((MessageWindow mw) =>
    {
      mw.Message("MES_WindmillTowerHint_repeat");
    });

    /// <summary>
    /// 初期化中.
    /// </summary>
    protected override void InitSituation()
    {
      // Find
      if(!Spot_dungeon_Appeldam_WheatField)
      {
        // Each Find runs only while its field is empty, so InitSituation can run again without
        // repeating lookups that already succeeded. An object absent from the scene leaves its
        // field null, and every later use checks for null first.
        Spot_dungeon_Appeldam_WheatField = GameObject.Find("Spot_dungeon_Appeldam_WheatField");
      }
      
      if(!Spot_dungeon_Appeldam_DesertedChurch)
      {
        Spot_dungeon_Appeldam_DesertedChurch = GameObject.Find("Spot_dungeon_Appeldam_DesertedChurch");
      }
      
      if(!Spot_dungeon_Appeldam_LightningValley)
      {
        Spot_dungeon_Appeldam_LightningValley = GameObject.Find("Spot_dungeon_Appeldam_LightningValley");
      }

      if(!Spot_dungeon_Appeldam_AbandonedMine)
      {
        Spot_dungeon_Appeldam_AbandonedMine = GameObject.Find("Spot_dungeon_Appeldam_AbandonedMine");
      }

      // The three swamp variants are looked up under their day suffixes into the fixed slots 0, 1
      // and 2.
      if (!Spot_dungeon_Appeldam_SwampOfNoReturn[0])
      {
        Spot_dungeon_Appeldam_SwampOfNoReturn[0] = GameObject.Find("Spot_dungeon_Appeldam_SwampOfNoReturn_Mon_Tue");
      }

      if (!Spot_dungeon_Appeldam_SwampOfNoReturn[1])
      {
        Spot_dungeon_Appeldam_SwampOfNoReturn[1] = GameObject.Find("Spot_dungeon_Appeldam_SwampOfNoReturn_Wed_Thurs");
      }

      if (!Spot_dungeon_Appeldam_SwampOfNoReturn[2])
      {
        Spot_dungeon_Appeldam_SwampOfNoReturn[2] = GameObject.Find("Spot_dungeon_Appeldam_SwampOfNoReturn_Fri_Sat_Sun");
      }

      if (!Spot_dungeon_Appeldam_WindmillTower)
      {
        Spot_dungeon_Appeldam_WindmillTower = GameObject.Find("Spot_dungeon_Appeldam_WindmillTower");
      }

      // A found object that has no Townsman component leaves theMan_ null, because GetComponent
      // returns null in that case.
      if (!theMan_)
      {
        GameObject obj = GameObject.Find("Townsman_Man");
        if (obj)
        {
          theMan_ = obj.GetComponent<Townsman>();
        }
      }

      if (!theTruckMan_)
      {
        GameObject obj = GameObject.Find("Townsman_TruckMan");
        if (obj)
        {
          theTruckMan_ = obj.GetComponent<Townsman>();
        }
      }

      if(!theWindmillTowerDoor_)
      {
        GameObject obj = GameObject.Find("Appeldam_door");
        if(obj)
        {
          // The named object is only a child. Its parent is stored, so SetActive later hides or
          // shows the parent together with everything under it.
          theWindmillTowerDoor_ = obj.transform.parent.gameObject;
        }
      }

      // Initialize
      if (theWindmillTowerDoor_ && EventFlag.Get("OpenWindmillTower"))
      {
        // Scenario_OpenWindmillTower hides the door once. On later loads this line repeats that
        // from the saved flag.
        theWindmillTowerDoor_.SetActive(false);
      }

      if (!EventFlag.Get("ArrivedWheatField") && Spot_dungeon_Appeldam_WheatField)
      {
        Spot_dungeon_Appeldam_WheatField.SetActive(false);
      }

      // The church spot stays visible if either flag is set. For example, with
      // ClearSubglacialPoint true and GetChurchInformation false, this condition is false and the
      // spot is left as it is.
      if (!EventFlag.Get("GetChurchInformation") && !EventFlag.Get("ClearSubglacialPoint") && Spot_dungeon_Appeldam_DesertedChurch)
      {
        Spot_dungeon_Appeldam_DesertedChurch.SetActive(false);
      }

      if (!EventFlag.Get("ToLightningValley") && Spot_dungeon_Appeldam_LightningValley)
      {
        Spot_dungeon_Appeldam_LightningValley.SetActive(false);
      }

      // Hidden without any flag check. LaunchScenario turns the spot back on once
      // ClearLightningValley is set.
      if(Spot_dungeon_Appeldam_AbandonedMine)
      {
        Spot_dungeon_Appeldam_AbandonedMine.SetActive(false);
      }

      // All three swamp variants stay hidden until Scenario_OpenSwampOfNoReturn saves
      // OpenSwampOfNoReturn.
      if (!EventFlag.Get("OpenSwampOfNoReturn"))
      {
        for (int i = 0; i < Spot_dungeon_Appeldam_SwampOfNoReturn.Length; i++)
        {
          if (Spot_dungeon_Appeldam_SwampOfNoReturn[i])
          {
            Spot_dungeon_Appeldam_SwampOfNoReturn[i].SetActive(false);
          }
        }
      }

      if (!eventToLightningValley_)
      {
        eventToLightningValley_ = GameObject.Find("EventToLightningValley");
      }
      if (eventToLightningValley_)
      {
        // The trigger object is active only between GetInformation and ToLightningValley. With
        // both flags set, or with neither, it is hidden.
        if(EventFlag.Get("GetInformation") && !EventFlag.Get("ToLightningValley"))
        {
          eventToLightningValley_.SetActive(true);
        }
        else
        {
          eventToLightningValley_.SetActive(false);
        }
      }

      if (!theHasty_)
      {
        GameObject obj = GameObject.Find("Townsman_TheHasty");
        if (obj)
        {
          theHasty_ = obj.GetComponent<Townsman>();
        }
      }
      if (theHasty_)
      {
        // The Hasty is hidden after he leaves the church, or once ClearSubglacialPoint is set.
        if(EventFlag.Get("ExitDesertedChurch") || EventFlag.Get("ClearSubglacialPoint"))
        {
          theHasty_.SetActive(false);
        }
        else
        {
          theHasty_.SetActive(true);
        }
      }

      if(!theHastysBag_)
      {
        GameObject obj = GameObject.Find("Appeldam_bag");
        if(obj)
        {
          theHastysBag_ = obj.transform.parent.gameObject;
        }
      }
      if(theHastysBag_)
      {
        // The bag shows only while GetChurchInformation is set and neither GoneTheHasty nor
        // ClearSubglacialPoint is set. This matches Scenario_GetChurchInformation showing it and
        // Scenario_GoneTheHasty hiding it.
        if(EventFlag.Get("GetChurchInformation") && !EventFlag.Get("GoneTheHasty") && !EventFlag.Get("ClearSubglacialPoint"))
        {
          theHastysBag_.SetActive(true);
        }
        else
        {
          theHastysBag_.SetActive(false);
        }
      }

      // The key is built only when theKey_ is still null. On later passes the cached PickupItem is
      // reused and this block is skipped.
      if (!theKey_)
      {
        GameObject obj = GameObject.Find("Appeldam_key");
        if (obj)
        {
          obj = obj.transform.parent.gameObject;
          // The PickupItem goes on the parent of Appeldam_key, not on that object itself. The 20
          // by 20 range is passed straight to SetRange.
          theKey_ = obj.AddComponent<PickupItem>();
          theKey_.SetRange(new Vector2(20f, 20f));
          obj = GameObject.Find("town_Common_object_02");
          if(obj)
          {
            // The object's old parent is remembered before reparenting so it can be destroyed
            // afterwards. Moving the object under the key first keeps it from being destroyed
            // along with that parent. The new local position is the key's origin, offset by -1 on
            // z.
            Transform parent = obj.transform.parent;
            obj.transform.parent = theKey_.transform;
            obj.transform.localPosition = new Vector3(0f, 0f, -1f);
            Destroy(parent.gameObject);

            // 初期化
            if (EventFlag.Get("CatInformation"))
            {
              obj.SetActive(true);
            }
            else
            {
              obj.SetActive(false);
            }
          }

          // 初期化
          if (EventFlag.Get("PickupWindmillTowerKey"))
          {
            // Hides the whole key once PickupWindmillTowerKey is saved, so a collected key does
            // not show again on later loads.
            theKey_.gameObject.SetActive(false);
          }
        }
      }

      // (ザコ!)
      if (!sailor_)
      {
        // Fills sailor_ from the Townsman_Sailor object, using the same look-up-once rule as the
        // other townsfolk.
        GameObject obj = GameObject.Find("Townsman_Sailor");
        if (obj)
        {
          sailor_ = obj.GetComponent<Townsman>();
        }
      }
    }

    /// <summary>
    /// Each hook is installed only while townScene_'s slot is null. A hook already present is kept,
    /// and repeated calls do not replace it.
    /// </summary>
    protected override void SetSpotCallback()
    {
      // イベントスポット
      if (townScene_.eventOverrideSpot == null)
      {
        // Lightning Valley goes to TruckDialogSelector and Deserted Church goes to
        // ChurchDialogSelector. The default case also calls TruckDialogSelector, which returns
        // false for any other spot ID. The two handled IDs return true even when no dialog opens,
        // for example when Lightning Valley is tapped before ToLightningValley is set.
        townScene_.eventOverrideSpot = (Vector3 spotPos, string spotID) =>
        {
          switch (spotID)
          {
            case "dungeon_Appeldam_LightningValley":
              {
                return TruckDialogSelector(spotPos, spotID);
              }
            case "dungeon_Appeldam_DesertedChurch":
              {
                return ChurchDialogSelector(spotPos, spotID);
              }
            default:
              {
                return TruckDialogSelector(spotPos, spotID);
              }
          }
        };
      }

      if (townScene_.decidingSpot == null)
      {
        // Returns false to refuse a spot and true to allow it. In this hook only HidingShop spots
        // and the Windmill Tower dungeon can be refused.
        townScene_.decidingSpot = (SpotType spotType, string spotID) =>
        {
          switch (spotType)
          {
            case SpotType.HidingShop:
              {
                // HidingShop is refused, with a not-ready tip from BuBu, until OpenHidingShop is
                // set.
                if(!EventFlag.Get("OpenHidingShop"))
                {
                  BuBuTipsMessage("MES_HidingShop_notReady", null, 13, 3, true, true);
                  return false;
                }
              }
              break;
            case SpotType.Dungeon:
              {
                if (spotID == "dungeon_Appeldam_WindmillTower"
                && !EventFlag.Get("OpenWindmillTower"))
                {
                  // The tap plays the hint scenario until both WindmillTowerHint and
                  // PickupWindmillTowerKey are set, and plays the door-opening scenario once both
                  // are set. Both branches refuse entry, so the tower can be entered only after
                  // OpenWindmillTower is saved. For example, with the key picked up but no hint
                  // given yet, the tap runs WindmillTowerHint, whose scenario then calls
                  // OpenWindmillTower itself.
                  if(!EventFlag.Get("WindmillTowerHint") || !EventFlag.Get("PickupWindmillTowerKey"))
                  {
                    WindmillTowerHint();
                    return false;
                  }
                  else
                  {
                    OpenWindmillTower();
                    return false;
                  }
                }
              }
              break;
            default:
              {
              }
              break;
          }
          return true;
        };
      }
    }

    /// <summary>
    /// Checks story flags in a fixed order and starts at most one scenario coroutine, because every
    /// start is followed by return. The story stages form an else-if ladder in which only the first
    /// unset flag counts. The windmill, church, swamp and true-church checks after the ladder run
    /// on every pass that gets that far. A dungeon clear is detected by a clear count above zero
    /// from myPlayerData_, or by the matching Test flag.
    /// </summary>
    protected override void LaunchScenario()
    {
      // buBuTips may be null, and every repeatMessage assignment below checks for that.
      BuBuTips buBuTips = myAttendant_.GetComponent<BuBuTips>();

      if (!EventFlag.Get("WelcomeAppeldam"))
      {
        scenarioState_ = "WelcomeAppeldam start";
        EventManager.scenario.StartCoroutine(Scenario_WelcomeAppeldam());
        return;
      }
      else
      { 
        // Example: with WelcomeAppeldam, ArrivedWheatField and ClearWheatField set but
        // GetInformation unset, the third branch runs and repeatMessage becomes m_msgRepeat_2. No
        // scenario starts in that branch, so control falls through to the windmill key checks.
        if (!EventFlag.Get("ArrivedWheatField"))
        {
          if(buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_0;
          }

          // 情報者と接触
          if (EventFlag.Get("ContactInformer"))
          {
            scenarioState_ = "ContactInformer start";
            EventManager.scenario.StartCoroutine(Scenario_FollowMeToWheatField());
            return;
          }
        }
        else if (!EventFlag.Get("ClearWheatField"))
        {
          if(buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_1;
          }

          // 小麦畑突破
          if (0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_WheatField") || EventFlag.Get("ClearWheatFieldTest"))
          {
            scenarioState_ = "ClearWheatField start";
            EventManager.scenario.StartCoroutine(Scenario_ClearWheatField());
            return;
          }
        }
        else if (!EventFlag.Get("GetInformation"))
        {
          // 小麦畑突破後
          if(buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_2;
          }
        }
        else if (!EventFlag.Get("ToLightningValley"))
        {
          // トラックドライバーに会う
          if (buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_3;
          }

          // Keeps the Lightning Valley trigger active throughout this stage, following the same
          // rule InitSituation applies on load.
          if(eventToLightningValley_)
          {
            eventToLightningValley_.SetActive(true);
          }

          // 落雷谷スポットがオープン
          if (isToLightningValley_)
          {
            // Cleared before the start, so the next pass does not start the scenario a second
            // time.
            isToLightningValley_ = false;

            scenarioState_ = "ToLightningValley start";
            EventManager.scenario.StartCoroutine(Scenario_ToLightningValley());
            return;
          }
        }
        else if (!EventFlag.Get("ClearLightningValley"))
        {
          // 落雷谷挑戦中
          if (buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_4;
          }

          // 落雷谷突破
          if (0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_LightningValley") || EventFlag.Get("ClearLightningValleyTest"))
          {
            scenarioState_ = "ClearLightningValley start";
            EventManager.scenario.StartCoroutine(Scenario_ClearLightningValley());
            return;
          }
        }
        else if (!EventFlag.Get("ClearAbandonedMine"))
        {
          // 鉱山挑戦中
          if (buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_5;
          }

          // 鉱山突破
          if (0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_AbandonedMine") || EventFlag.Get("ClearAbandonedMineTest"))
          {
            scenarioState_ = "ClearAbandonedMine start";
            EventManager.scenario.StartCoroutine(Scenario_ClearAbandonedMine());
            return;
          }
        }
        else if (!EventFlag.Get("ClearAbandonedMine_Informer"))
        {
          // 鉱山突破後@情報屋
          if (buBuTips)
          {
            buBuTips.repeatMessage = m_msgRepeat_6;
          }
        }
        else
        {
          // 以降
          if(buBuTips)
          {
            buBuTips.repeatMessage = null;
          }
        }

        // Runs whatever story stage the ladder above reached. The key pickup is checked until it
        // is saved, and the tower clear is checked after that.
        if (!EventFlag.Get("PickupWindmillTowerKey"))
        {
          // 風車塔カギの説明
          if (!EventFlag.Get("WindmillTowerKeyHint") && buBuTips && null == buBuTips.repeatMessage)
          {
            // m_msgRepeat_7 only fills an empty slot, so it never replaces a story-stage message
            // set above.
            buBuTips.repeatMessage = m_msgRepeat_7;
          }

          // 風車塔カギの入手。
          if (theKey_ && theKey_.isPickup)
          {
            // isPickup on the runtime PickupItem is the trigger here; no EventFlag is needed
            // before the pickup.
            scenarioState_ = "PickupWindmillTowerKey start";
            EventManager.scenario.StartCoroutine(Scenario_PickupWindmillTowerKey());
            return;
          }
        }
        else if (!EventFlag.Get("ClearWindmillTower"))
        {
          // 風車塔突破
          if (0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_WindmillTower") || EventFlag.Get("ClearWindmillTowerTest"))
          {
            scenarioState_ = "ClearWindmillTower start";
            EventManager.scenario.StartCoroutine(Scenario_ClearWindmillTower());
            return;
          }
        }

        // 漂流教会
        if (!EventFlag.Get("ClearDesertedChurch"))
        {
          // The church clear is checked on every pass until ClearDesertedChurch is saved,
          // independent of the story ladder.
          if(0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_DesertedChurch") || EventFlag.Get("ClearDesertedChurchTest"))
          {
            scenarioState_ = "ClearDesertedChurch start";
            EventManager.scenario.StartCoroutine(Scenario_ClearDesertedChurch());
            return;
          }
        }

        if (!EventFlag.Get("GetChurchInformation"))
        {
          // Until GetChurchInformation is saved, the MeetAgain flag alone starts the scene at the
          // Hasty's bag.
          if(EventFlag.Get("MeetAgain"))
          {
            // 漂流者情報獲得
            scenarioState_ = "GetChurchInformation start";
            EventManager.scenario.StartCoroutine(Scenario_GetChurchInformation());
            return;
          }
        }
        else if(!EventFlag.Get("GoneTheHasty") && !EventFlag.Get("ClearSubglacialPoint") && EventFlag.Get("ExitDesertedChurch"))
        {
          // Runs only after GetChurchInformation, and only while GoneTheHasty and
          // ClearSubglacialPoint are unset and ExitDesertedChurch is set.
          scenarioState_ = "GoneTheHasty start";
          EventManager.scenario.StartCoroutine(Scenario_GoneTheHasty());
          return;
        }

        // 不帰の湿地
        if (!EventFlag.Get("ClearSwampOfNoReturn_Mon_Tue"))
        {
          // The three day variants are checked in the order Mon_Tue, Wed_Thurs, Fri_Sat_Sun. If
          // two are newly cleared, the first one's scenario starts now and the second starts on a
          // later pass, since its flag is still unset.
          if(0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_SwampOfNoReturn_Mon_Tue") || EventFlag.Get("ClearSwampOfNoReturn_Mon_Tue_Test"))
          {
            scenarioState_ = "ClearSwampOfNoReturn start";
            EventManager.scenario.StartCoroutine(Scenario_ClearSwampOfNoReturn("_Mon_Tue"));
            return;
          }
        }
        if (!EventFlag.Get("ClearSwampOfNoReturn_Wed_Thurs"))
        {
          if (0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_SwampOfNoReturn_Wed_Thurs") || EventFlag.Get("ClearSwampOfNoReturn_Wed_Thurs_Test"))
          {
            scenarioState_ = "ClearSwampOfNoReturn start";
            EventManager.scenario.StartCoroutine(Scenario_ClearSwampOfNoReturn("_Wed_Thurs"));
            return;
          }
        }
        if (!EventFlag.Get("ClearSwampOfNoReturn_Fri_Sat_Sun"))
        {
          if (0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_SwampOfNoReturn_Fri_Sat_Sun") || EventFlag.Get("ClearSwampOfNoReturn_Fri_Sat_Sun_Test"))
          {
            scenarioState_ = "ClearSwampOfNoReturn start";
            EventManager.scenario.StartCoroutine(Scenario_ClearSwampOfNoReturn("_Fri_Sat_Sun"));
            return;
          }
        }

        // オープンイベント
        if(EventFlag.Get("GetChurchInformation") && Spot_dungeon_Appeldam_DesertedChurch && !Spot_dungeon_Appeldam_DesertedChurch.activeSelf)
        {
          // Reached only when no scenario above has started. It re-shows the church spot that
          // InitSituation may have hidden, and the activeSelf test avoids repeating SetActive
          // calls.
          Spot_dungeon_Appeldam_DesertedChurch.SetActive(true);
        }

        if(EventFlag.Get("ClearLightningValley") && Spot_dungeon_Appeldam_AbandonedMine && !Spot_dungeon_Appeldam_AbandonedMine.activeSelf)
        {
          // Opens the abandoned mine spot that InitSituation always hides, once Lightning Valley
          // is cleared.
          Spot_dungeon_Appeldam_AbandonedMine.SetActive(true);
        }

        // 真・漂流教会
        if (!EventFlag.Get("ClearTrueDesertedChurch"))
        {
          if(0 < myPlayerData_.GetDungeonClearTimes("dungeon_Appeldam_TrueDesertedChurch") || EventFlag.Get("ClearTrueDesertedChurchTest"))
          {
            scenarioState_ = "ClearTrueDesertedChurch start";
            EventManager.scenario.StartCoroutine(Scenario_ClearTrueDesertedChurch());
            return;
          }
        }
      }

      // Dialog Result
      TruckDialogResult();
      // The selector results are polled only on passes where no scenario started. A choice is
      // therefore read on the first such pass after its dialog ends.
      ChurchDialogResult();
    }

    /// <summary>
    /// Only polls the two selector dialogs. No story flag is checked and no scenario starts from
    /// here.
    /// </summary>
    protected override void LaunchScenario_AttendantOnly()
    {
      // Dialog Result
      TruckDialogResult();
      ChurchDialogResult();
    }

    /// <summary>
    /// Opening cutscene. It locks town control, places the party at StartPos_Entrance facing right,
    /// frees the camera and moves it to appeldam_camera_pos01. BuBu and the player then walk
    /// between named position objects while BuBu and the man exchange messages. At the end it saves
    /// WelcomeAppeldam, so LaunchScenario moves to the next stage. A position object that is not
    /// found skips that walk.
    /// </summary>
    private IEnumerator Scenario_WelcomeAppeldam()
    {
      // InitScenario runs before any other step of the scenario.
      InitScenario();

      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_Entrance");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(1, 0));
      myAttendant_.SetDir(new Vector2(1, 0));

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      // カメラ固定
      townScene_.FollowingCamera(false);

      // カメラ登場位置
      scrollBg_.MoveScrollPos((Vector2)GameObject.Find("appeldam_camera_pos01").transform.localPosition, 1f);

      // BuBu
      mw_.Message("MES_WelcomeAppeldam_BuBu_01");

      // 男登場
      if (theMan_)
      {
        theMan_.SetActive(true);
        theMan_.SetEventMode(true);
        theMan_.ac.SetDir(new Vector2(-1, 0));
        // The man's window is hidden here and turned back on just before his first line.
        theMan_.mw.SetDisp(false); // メッセージウィンドウ非表示
      }


      // BuBu移動
      GameObject posObj = GameObject.Find("appeldam_bubu_pos01");
      if(posObj)
      {
        myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
      }

      // The half-second delay makes the player start walking after BuBu.
      yield return new WaitForSeconds(0.5f);

      // 私移動
      posObj = GameObject.Find("appeldam_player_pos01");
      if(posObj)
      {
        myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
      }

      while (myAttendant_.isArrived == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // BuBu移動
      posObj = GameObject.Find("appeldam_bubu_pos02");
      if(posObj)
      {
        myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
      }

      while (myAttendant_.isArrived == false) yield return null;

      while (mw_.isEnd == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // 男
      if (theMan_)
      {
        theMan_.mw.SetDisp(true);
        theMan_.mw.Message("MES_WelcomeAppeldam_Man_01");
        // BuBu walks back to pos01 while the man's message is still running. The loop that follows
        // waits only for the message to end, not for the walk.
        yield return new WaitForSeconds(0.5f);
        // BuBu移動
        posObj = GameObject.Find("appeldam_bubu_pos01");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }

        while (theMan_.mw.isEnd == false) yield return null;
      }

      // BuBu
      mw_.Message("MES_WelcomeAppeldam_BuBu_02");
      while (mw_.isEnd == false) yield return null;

      // 男
      if (theMan_)
      {
        theMan_.mw.Message("MES_WelcomeAppeldam_Man_02");
        while (theMan_.mw.isEnd == false) yield return null;
      }

      // BuBu
      mw_.Message("MES_WelcomeAppeldam_BuBu_03");
      while (mw_.isEnd == false) yield return null;

      // 男
      if (theMan_)
      {
        theMan_.mw.Message("MES_WelcomeAppeldam_Man_03");
        while (theMan_.mw.isEnd == false) yield return null;
      }

      // BuBu
      mw_.Message("MES_WelcomeAppeldam_BuBu_04");
      while (mw_.isEnd == false) yield return null;

      // 男
      if (theMan_)
      {
        theMan_.mw.Message("MES_WelcomeAppeldam_Man_04");
        while (theMan_.mw.isEnd == false) yield return null;
      }

      // BuBu
      mw_.Message("MES_WelcomeAppeldam_BuBu_05");
      while (mw_.isEnd == false) yield return null;

      // BuBu goes back to pos02 and must arrive before message 06 starts.
      posObj = GameObject.Find("appeldam_bubu_pos02");
      if (posObj)
      {
        myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
      }

      while (myAttendant_.isArrived == false) yield return null;

      mw_.Message("MES_WelcomeAppeldam_BuBu_06");
      while (mw_.isEnd == false) yield return null;

      // Resets every townsman, then saves WelcomeAppeldam and uploads it.
      Townsman.ResetAll();

      EventFlag.Set("WelcomeAppeldam", true);
      EventFlag.Upload();

      while (myAttendant_.isArrived == false) yield return null;

      // Asks for the scenario to end through requestTermScenario_ rather than calling TermScenario
      // directly.
      requestTermScenario_ = true;
    }

    /// <summary>
    /// Leads the player to the wheat field. BuBu says one line, town control is handed back so the
    /// player can walk, and BuBu walks ahead to appeldam_bubu_pos_WheatField. The scenario then
    /// waits until the player reaches that point, locks control again, opens the wheat field spot
    /// and saves ArrivedWheatField.
    /// </summary>
    private IEnumerator Scenario_FollowMeToWheatField()
    {
      InitScenario();

      EventManager.SetTownOperate(false);

      townScene_.SetForbidTouchObject(true);
      // Passes AvatarController.ExcludeFrom a rect spanning x 538 to 981 and y -473 to -216, which
      // is 443 by 257 units.
      AvatarController.ExcludeFrom(Rect.MinMaxRect(538f, -473f, 981f, -216f));

      yield return new WaitForSeconds(0.5f);

      // BuBu
      mw_.Message("MES_ContactInformer_BuBu_03");
      while (mw_.isEnd == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // Control returns in the middle of the scenario, but SetForbidTouchObject(true) from above
      // stays on until the player arrives.
      EventManager.SetTownOperate(true);

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos_WheatField");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      // 先行歩行解除
      myAttendant_.AutoAttendant(false);

      yield return new WaitForSeconds(0.5f);

      // BuBu
      mw_.Message("MES_ContactInformer_BuBu_here", null, 0, 0, false);
      while (myAttendant_.isArrived == false) yield return null;

      // Attendant Position
      transform.localPosition = myAttendant_.transform.localPosition;
      // This event's own transform is moved onto BuBu's arrival point. isEnterMyAvatar_ is then
      // cleared and polled, so the coroutine resumes only when that flag is set true again after
      // this point.
      isEnterMyAvatar_ = false;
      while (false == isEnterMyAvatar_) yield return null;

      EventManager.SetTownOperate(false);

      // Object touches are allowed again once the player has reached the wheat field.
      townScene_.SetForbidTouchObject(false);

      // 私を止める
      myAvatar_.StopWalking();

      // BuBu
      mw_.Message("MES_ContactInformer_BuBu_04");
      while (mw_.isEnd == false) yield return null;

      // オープンイベント
      if (Spot_dungeon_Appeldam_WheatField)
      {
        // The wheat field spot is shown here first. InitSituation keeps it shown on later loads
        // once ArrivedWheatField is saved.
        Spot_dungeon_Appeldam_WheatField.SetActive(true);
      }

      Townsman.ResetAll();

      EventFlag.Set("ArrivedWheatField", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Post-clear sequence, shaped like the other Scenario_Clear coroutines. It places the party at
    /// the dungeon's StartPos facing left, slows the attendant to a speedMax of 250, waits 1 s and
    /// plays the clear telop. It then gives the one-time bonus present and offers the share dialog,
    /// followed by this dungeon's BuBu walk and the ClearWheatField flag.
    /// </summary>
    private IEnumerator Scenario_ClearWheatField()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // Passes ExcludeFrom a rect spanning x -668 to -230 and y -989 to -643, which is 438 by 346
      // units.
      AvatarController.ExcludeFrom(Rect.MinMaxRect(-668f, -989f, -230f, -643f));

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_WheatField");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_WheatField"))
      {
        // A Terminate call is also added to onTermScenario, so the present is closed if the
        // scenario ends while still waiting for IsReceive. After the present is received, it is
        // terminated directly here.
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_WheatField");
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_WheatField").GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      // Only the Decide result posts the clear through the Facebook service; any other result just
      // closes the dialog. The return value of YesNoDialogEnd replaces dlg_.
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_WheatField");
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      // BuBu 突破後
      mw_.Message("MES_ClearWheatField_BuBu_01");

      // The camera stops following, so MoveScrollPos can pan it independently of the party.
      townScene_.FollowingCamera(false);

      // カメラ移動
      {
        // The camera pan and BuBu's walk both target appeldam_bubu_pos03, which is looked up once
        // for each.
        GameObject posObj = GameObject.Find("appeldam_bubu_pos03");
        if (posObj)
        {
          scrollBg_.MoveScrollPos((Vector2)posObj.transform.localPosition, 2f);
        }
      }

      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos03");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos04");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      while (mw_.isEnd == false) yield return null;

      // Saving ClearWheatField moves LaunchScenario's ladder on to the GetInformation stage.
      EventFlag.Set("ClearWheatField", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    // 落雷谷オープンスイッチ
    private void ToLightningValley()
    {
      // Ignored until isSetup_ is true. It only raises isToLightningValley_; LaunchScenario starts
      // the scenario on a later pass in the ToLightningValley stage.
      if (false == isSetup_)
      {
        return;
      }

      isToLightningValley_ = true;
    }

    /// <summary>
    /// Walks the player to appeldam_player_pos06 with the camera following, then hands the truck
    /// driver's part to another event. After that event signals completion, it opens the Lightning
    /// Valley spot and saves ToLightningValley.
    /// </summary>
    private IEnumerator Scenario_ToLightningValley()
    {
      InitScenario();

      EventManager.SetTownOperate(false);

      townScene_.FollowingCamera(true);

      // 歩き
      {
        GameObject posObj = GameObject.Find("appeldam_player_pos06");
        if (posObj)
        {
          myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAvatar_.isArrived == false) yield return null;

      // その他のイベントで落雷谷オープンイベントを実行してもらう
      EventFlag.Set("ToLightningValley_TruckMan", true);
      // Setting ToLightningValley_TruckMan and resetting the townsmen hands control over. The loop
      // below then polls, with no timeout, until ToLightningValley_TruckManEnd is set.
      Townsman.ResetAll();
      while (EventFlag.Get("ToLightningValley_TruckManEnd") == false) yield return null;

      if (Spot_dungeon_Appeldam_LightningValley)
      {
        Spot_dungeon_Appeldam_LightningValley.SetActive(true);
      }

      EventFlag.Set("ToLightningValley", true);
      EventFlag.Upload();

      // Ends through TermScenario directly rather than through requestTermScenario_.
      TermScenario();
    }

    /// <summary>
    /// The same clear sequence as the wheat field, with its own present and share keys. BuBu's line
    /// depends on Informer_AnsThunderBird. The camera and player head to appeldam_player_pos05
    /// while BuBu walks to pos05 and then pos06, and the truck man speaks twice if he was found.
    /// Saving ClearLightningValley lets LaunchScenario open the mine spot and makes
    /// TruckDialogSelector offer both destinations.
    /// </summary>
    private IEnumerator Scenario_ClearLightningValley()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_LightningValley");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_LightningValley"))
      {
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_LightningValley");
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_LightningValley").GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_LightningValley");
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      // BuBu 突破後
      if (!EventFlag.Get("Informer_AnsThunderBird"))
      {
        mw_.Message("MES_ClearLightningValley_BuBu_01a");
      }
      else
      {
        mw_.Message("MES_ClearLightningValley_BuBu_01b");
      }

      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos05");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      // The short delay lets BuBu start moving before the camera pans and the player walks.
      yield return new WaitForSeconds(0.2f);

      townScene_.FollowingCamera(false);

      // カメラ移動
      {
        GameObject posObj = GameObject.Find("appeldam_player_pos05");
        if (posObj)
        {
          scrollBg_.MoveScrollPos((Vector2)posObj.transform.localPosition, 2f);
          myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      // 私.移動
      while (myAttendant_.isArrived == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos06");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      while (mw_.isEnd == false) yield return null;

      // はやいもの
      if (theTruckMan_)
      {
        theTruckMan_.SetEventMode(true);
        theTruckMan_.mw.Message("MES_TruckMan_ClearLightningValley_01");
        // The player walks to appeldam_player_pos06 while the truck man's first message is
        // playing.
        yield return new WaitForSeconds(0.5f);

        {
          GameObject posObj = GameObject.Find("appeldam_player_pos06");
          if (posObj)
          {
            myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
          }
        }

        while (theTruckMan_.mw.isEnd == false) yield return null;

        theTruckMan_.mw.Message("MES_TruckMan_ClearLightningValley_02");
        while (theTruckMan_.mw.isEnd == false) yield return null;
      }

      EventFlag.Set("ClearLightningValley", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// The same clear and movement sequence as Lightning Valley, with the mine's present and share
    /// keys and no truck man. Saving ClearAbandonedMine moves the ladder on to the
    /// ClearAbandonedMine_Informer stage.
    /// </summary>
    private IEnumerator Scenario_ClearAbandonedMine()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_AbandonedMine");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_AbandonedMine"))
      {
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_AbandonedMine");
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_AbandonedMine").GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_AbandonedMine");
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      // BuBu 突破後
      mw_.Message("MES_ClearAbandonedMine_BuBu_01");

      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos05");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      yield return new WaitForSeconds(0.2f);

      townScene_.FollowingCamera(false);

      // カメラ移動
      {
        GameObject posObj = GameObject.Find("appeldam_player_pos05");
        if (posObj)
        {
          scrollBg_.MoveScrollPos((Vector2)posObj.transform.localPosition, 2f);
          myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      // 私.移動
      while (myAttendant_.isArrived == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos06");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      while (mw_.isEnd == false) yield return null;

      EventFlag.Set("ClearAbandonedMine", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Shows the church spot if it was found, and does nothing when the field is null.
    /// </summary>
    private void OpenDesertedChurch()
    {
      if (Spot_dungeon_Appeldam_DesertedChurch)
      {
        Spot_dungeon_Appeldam_DesertedChurch.SetActive(true);
      }
    }

    /// <summary>
    /// The same clear sequence, using the church's keys and the pos07 and pos08 positions. Saving
    /// ClearDesertedChurch is one of the two flags ChurchDialogSelector needs before it offers the
    /// choice.
    /// </summary>
    private IEnumerator Scenario_ClearDesertedChurch()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_DesertedChurch");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_DesertedChurch"))
      {
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_DesertedChurch");
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_DesertedChurch").GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_DesertedChurch");
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      // BuBu 突破後
      mw_.Message("MES_ClearDesertedChurch_BuBu_01");

      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos07");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      yield return new WaitForSeconds(0.2f);

      townScene_.FollowingCamera(false);

      // カメラ移動
      {
        GameObject posObj = GameObject.Find("appeldam_player_pos07");
        if (posObj)
        {
          scrollBg_.MoveScrollPos((Vector2)posObj.transform.localPosition, 2f);
          myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      // 私.移動
      while (myAttendant_.isArrived == false) yield return null;

      yield return new WaitForSeconds(0.5f);

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos08");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      while (mw_.isEnd == false) yield return null;

      EventFlag.Set("ClearDesertedChurch", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Started by LaunchScenario while MeetAgain is set and GetChurchInformation is not. BuBu walks
    /// to the bag, the bag is shown, and the Hasty and BuBu exchange lines. Saving
    /// GetChurchInformation opens the church spot and its dialog on later passes.
    /// </summary>
    private IEnumerator Scenario_GetChurchInformation()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos_Bag");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      if(theHastysBag_)
      {
        theHastysBag_.SetActive(true);
      }

      if (theHasty_)
      {
        theHasty_.SetEventMode(true);
        theHasty_.mw.Message("MES_TheHasty_DesertedChurch_02");
        while (theHasty_.mw.isEnd == false) yield return null;
      }
      
      mw_.Message("MES_BuBu_DesertedChurch_03");
      while (mw_.isEnd == false) yield return null;

      if (theHasty_)
      {
        theHasty_.mw.Message("MES_TheHasty_DesertedChurch_03");
        while (theHasty_.mw.isEnd == false) yield return null;
      }


      EventFlag.Set("GetChurchInformation", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Started once the party has left the church. BuBu walks to the bag, the bag is hidden, and
    /// GoneTheHasty is saved so InitSituation keeps the bag hidden on later loads.
    /// </summary>
    private IEnumerator Scenario_GoneTheHasty()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_DesertedChurch");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      // This scenario places the party at the church start position but does not wait before
      // BuBu's first line.
      mw_.Message("MES_BuBu_DesertedChurch_11");
      while (mw_.isEnd == false) yield return null;

      // BuBu移動
      {
        GameObject posObj = GameObject.Find("appeldam_bubu_pos_Bag");
        if (posObj)
        {
          myAttendant_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAttendant_.isArrived == false) yield return null;

      // Bag非表示
      if(theHastysBag_)
      {
        theHastysBag_.SetActive(false);
      }

      mw_.Message("MES_BuBu_DesertedChurch_12");
      while (mw_.isEnd == false) yield return null;

      EventFlag.Set("GoneTheHasty", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Refuses to start while a scenario is running or before setup is done. Otherwise it starts
    /// the swamp-opening scenario at once instead of waiting for LaunchScenario.
    /// </summary>
    private void OpenSwampOfNoReturn()
    {
      if(scenarioStart_)
      {
        return;
      }

      if(isSetup_ == false)
      {
        return;
      }

      scenarioState_ = "SuspectOpenSwampOfNoReturn start";
      EventManager.scenario.StartCoroutine(Scenario_OpenSwampOfNoReturn());
    }

    /// <summary>
    /// Stops the player, brings in the man, turns the three characters toward one another and pans
    /// the camera to the man. After his line, it opens all swamp variants and saves
    /// OpenSwampOfNoReturn.
    /// </summary>
    private IEnumerator Scenario_OpenSwampOfNoReturn()
    {
      InitScenario();

      EventManager.SetTownOperate(false);

      myAvatar_.StopWalking();

      // 男登場
      if (theMan_)
      {
        theMan_.SetActive(true);
        theMan_.SetEventMode(true);

        // だめんずの行動が一時停止
        theMan_.ac.SetDirToward(myAvatar_.transform.localPosition);
        // The facings are computed from the positions at this moment. The man turns toward the
        // player, and the player and BuBu turn toward the man.
        myAvatar_.SetDirToward(theMan_.transform.localPosition);
        myAttendant_.SetDirToward(theMan_.transform.localPosition);
      }

      // スピードを下げる
      myAttendant_.speedMax = 250f;

      // アテンダント先行歩行OFF
      myAttendant_.AutoAttendant(false);

      // カメラ移動
      if (theMan_)
      {
        townScene_.FollowingCamera(false);

        // The camera pan happens only when the man was found; otherwise it stays on the party.
        scrollBg_.MoveScrollPos((Vector2)theMan_.transform.localPosition, 2f);
      }

      // 男
      if (theMan_)
      {
        theMan_.mw.SetDisp(true);
        theMan_.mw.Message("MES_Man_AboutSwampOfNoReturn_01");
        while (theMan_.mw.isEnd == false) yield return null;
      }

      // マジで開放
      for (int i = 0; i < Spot_dungeon_Appeldam_SwampOfNoReturn.Length; i++)
      {
        // All three day variants are activated together. The flag saved below keeps InitSituation
        // from hiding them on later loads.
        if (Spot_dungeon_Appeldam_SwampOfNoReturn[i])
        {
          Spot_dungeon_Appeldam_SwampOfNoReturn[i].SetActive(true);
        }
      }

      // カメラ移動
      townScene_.FollowingCamera(true);

      Townsman.ResetAll();

      EventFlag.Set("OpenSwampOfNoReturn", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// addDaysOfWeek is appended to every key. For example, "_Wed_Thurs" gives the present key
    /// bonus_dungeon_Appeldam_SwampOfNoReturn_Wed_Thurs and the flag
    /// ClearSwampOfNoReturn_Wed_Thurs, which is the flag LaunchScenario checks for that variant.
    /// Unlike the other clears, it leaves the attendant's speed and auto-walk unchanged and has no
    /// BuBu walk.
    /// </summary>
    private IEnumerator Scenario_ClearSwampOfNoReturn(string addDaysOfWeek = "")
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_SwampOfNoReturn");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_SwampOfNoReturn"+addDaysOfWeek))
      {
        // The present key, text key and share key all use the same suffix, so each day variant has
        // its own one-time bonus.
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_SwampOfNoReturn"+addDaysOfWeek);
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_SwampOfNoReturn"+addDaysOfWeek).GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_SwampOfNoReturn"+addDaysOfWeek);
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      // Saving the suffixed flag stops LaunchScenario from starting this variant's clear scenario
      // again.
      EventFlag.Set("ClearSwampOfNoReturn" + addDaysOfWeek, true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    // 風車塔開放ヒント
    private void WindmillTowerHint()
    {
      // Uses the same guards as OpenWindmillTower: it does nothing while a scenario runs or before
      // setup.
      if (scenarioStart_)
      {
        return;
      }

      if (isSetup_ == false)
      {
        return;
      }

      scenarioState_ = "WindmillTowerHint start";
      EventManager.scenario.StartCoroutine(Scenario_WindmillTowerHint());
    }

    /// <summary>
    /// The player walks to the windmill door and faces left, and BuBu speaks. The man then explains
    /// while the camera pans to him and the player walks up to him. If the key is already held,
    /// BuBu adds a line. The hint flag is saved once, and the scenario ends and tries to open the
    /// tower.
    /// </summary>
    private IEnumerator Scenario_WindmillTowerHint()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      townScene_.FollowingCamera(true);

      {
        GameObject posObj = GameObject.Find("appeldam_player_pos_Windmill");
        if (posObj)
        {
          myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAvatar_.isArrived == false) yield return null;

      myAvatar_.SetDir(new Vector2(-1, 0));

      // BuBu
      mw_.Message("MES_BuBu_WindmillTowerHint_01");
      while (mw_.isEnd == false) yield return null;

      // 男登場
      if (theMan_)
      {
        theMan_.SetEventMode(true);
        theMan_.ac.SetDir(new Vector2(-1, 0));

        theMan_.mw.Message("MES_Man_WindmillTowerHint_01");

        // The short delay lets the man's message start before the camera pans to him.
        yield return new WaitForSeconds(0.2f);

        // カメラ移動
        scrollBg_.MoveScrollPos((Vector2)theMan_.ac.transform.localPosition, 2f);

        // Windmill_Man 私に近づく
        {
          GameObject posObj = GameObject.Find("appeldam_player_pos_Windmill_Man");
          if (posObj)
          {
            // The player's avatar walks to appeldam_player_pos_Windmill_Man while the man's first
            // message is still running.
            myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
          }
        }

        while (theMan_.mw.isEnd == false) yield return null;

        theMan_.mw.Message("MES_Man_WindmillTowerHint_02");
        while (theMan_.mw.isEnd == false) yield return null;
      }

      // すでにカギゲット
      if (EventFlag.Get("PickupWindmillTowerKey"))
      {
        // This line is shown only when the key was picked up before the hint, which is the case in
        // which decidingSpot sends a first tap here.
        mw_.Message("MES_BuBu_WindmillTowerHint_02");
        while (mw_.isEnd == false) yield return null;
      }

      // 説明したよってフラグたてる
      if (!EventFlag.Get("WindmillTowerHint"))
      {
        // Set and uploaded only the first time. Here Upload receives the flag name, unlike the
        // bare Upload calls elsewhere.
        EventFlag.Set("WindmillTowerHint", true);
        EventFlag.Upload("WindmillTowerHint");
      }

      // OpenWindmillTower is tried only after TermScenario. It returns without starting anything
      // while scenarioStart_ is true or before setup.
      TermScenario();

      // すでにカギゲット
      if (EventFlag.Get("PickupWindmillTowerKey"))
      {
        OpenWindmillTower();
      }
    }

    /// <summary>
    /// Applies the CatInformation rule from InitSituation again to the town_Common_object_02 child
    /// that was moved under the key, found by name under the key's transform. Nothing happens if
    /// the key or that child is missing.
    /// </summary>
    private void ShaineKey()
    {
      Debug.Log("ShaineKey!!");
      if (theKey_)
      {
        Transform cat = theKey_.transform.Find("town_Common_object_02");
        if (cat)
        {
          if (EventFlag.Get("CatInformation"))
          {
            cat.gameObject.SetActive(true);
          }
          else
          {
            cat.gameObject.SetActive(false);
          }
        }
      }
    }

    /// <summary>
    /// Enlarges the key, plays BuBu's line (which depends on whether the hint was given) and walks
    /// the player to the key. It then pans to the key, hides it, plays the collect sound and saves
    /// PickupWindmillTowerKey.
    /// </summary>
    private IEnumerator Scenario_PickupWindmillTowerKey()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // カギがデカくなる
      if (theKey_)
      {
        // Doubles x and y and keeps z at 1.
        theKey_.transform.localScale = new Vector3(2f, 2f, 1f);
      }

      // BuBu
      if (EventFlag.Get("WindmillTowerHint"))
      {
        mw_.Message("MES_OpenWindmillTower_BuBu_01");
      }
      else
      {
        mw_.Message("MES_OpenWindmillTower_BuBu_01_noHint");
      }

      townScene_.FollowingCamera(true);

      {
        GameObject posObj = GameObject.Find("appeldam_player_pos_Key");
        // The arrival wait runs only when the position object exists and Walk returns true;
        // otherwise the scenario goes straight on.
        if (posObj && myAvatar_.Walk(posObj.transform.localPosition, true, 0f))
        {
          while (myAvatar_.isArrived == false) yield return null;
        }
      }

      townScene_.FollowingCamera(false);

      // カメラ移動
      if (theKey_)
      {
        scrollBg_.MoveScrollPos((Vector2)theKey_.transform.localPosition, 1f);
      }
      while (mw_.isEnd == false) yield return null;

      // カギゲットアニメ
      if (theKey_)
      {
        // Hiding the key is the whole pickup effect here. The saved flag keeps it hidden on later
        // loads through InitSituation.
        theKey_.gameObject.SetActive(false);
      }

      SoundManager.Play("SD_COLLECT01");


      EventFlag.Set("PickupWindmillTowerKey", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Does nothing while a scenario is running or before setup. It is called from the decidingSpot
    /// hook and from the end of Scenario_WindmillTowerHint.
    /// </summary>
    private void OpenWindmillTower()
    {
      if (scenarioStart_)
      {
        return;
      }

      if (isSetup_ == false)
      {
        return;
      }

      scenarioState_ = "OpenWindmillTower start";
      EventManager.scenario.StartCoroutine(Scenario_OpenWindmillTower());
    }

    /// <summary>
    /// Walks the player to the door and faces left, plays the knock, then hides the door and plays
    /// the second sound. After BuBu's line it saves OpenWindmillTower, which lets decidingSpot
    /// allow entry to the tower.
    /// </summary>
    private IEnumerator Scenario_OpenWindmillTower()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      townScene_.FollowingCamera(true);

      {
        GameObject posObj = GameObject.Find("appeldam_player_pos_Windmill");
        if (posObj)
        {
          myAvatar_.Walk(posObj.transform.localPosition, true, 0f);
        }
      }

      while (myAvatar_.isArrived == false) yield return null;

      myAvatar_.SetDir(new Vector2(-1, 0));

      // トントン
      SoundManager.Play("SD_KNOCK01");

      // Waits until the knock sound stops before the door disappears.
      while (SoundManager.IsPlaying("SD_KNOCK01"))
      {
        yield return null;
      }

      // 扉が開く
      if (theWindmillTowerDoor_)
      {
        theWindmillTowerDoor_.SetActive(false);
      }
      SoundManager.Play("SD_KNOCK03");

      // BuBu
      mw_.Message("MES_OpenWindmillTower_BuBu_02");
      while (mw_.isEnd == false) yield return null;

      EventFlag.Set("OpenWindmillTower", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// A clear sequence facing right, unlike the others, with no speed change, no BuBu walk and no
    /// closing line.
    /// </summary>
    private IEnumerator Scenario_ClearWindmillTower()
    {
      InitScenario();
      EventManager.SetTownOperate(false);

      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_WindmillTower");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(1, 0));
      myAttendant_.SetDir(new Vector2(1, 0));

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_WindmillTower"))
      {
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_WindmillTower");
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_WindmillTower").GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_WindmillTower");
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      EventFlag.Set("ClearWindmillTower", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Places the party at the ordinary church's start position and runs the shortened clear
    /// sequence with the true church's keys.
    /// </summary>
    private IEnumerator Scenario_ClearTrueDesertedChurch()
    {
      InitScenario();
      EventManager.SetTownOperate(false);
      // 地点の設定
      StartPosition.SetPosPartyByGameObject("StartPos_DesertedChurch");

      // 向きの設定
      myAvatar_.SetDir(new Vector2(-1, 0));
      myAttendant_.SetDir(new Vector2(-1, 0));

      yield return new WaitForSeconds(1f);

      // ダンジョンクリアテロップ
      EffectTelop.DungeonClear();
      while (EffectTelop.IsEnd() == false) yield return null;

      // プレゼント
      if (!EventPresent.Already("bonus_dungeon_Appeldam_TrueDesertedChurch"))
      {
        EventPresent present = new EventPresent("bonus_dungeon_Appeldam_TrueDesertedChurch");
        onTermScenario += () =>
        {
          present.Terminate();
        };
        while (present.IsReceive() == false) yield return null;
        present.Terminate();
      }

      // Shareダイアログ
      dlg_ = EventUty.YesNoDialogStart
      (
        "MES_Facebook_shareDungeon",
        new List<string> { TextMng.GetTextObj("MES_dungeon_Appeldam_TrueDesertedChurch").GetDispText() }
      );
      while (dlg_.IsDialogEnd() == false) yield return null;
      if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide)
      {
        FacebookServiceLocator.GetService().DungeonClear("dungeon_Appeldam_TrueDesertedChurch");
      }
      dlg_ = EventUty.YesNoDialogEnd(dlg_);

      EventFlag.Set("ClearTrueDesertedChurch", true);
      EventFlag.Upload();

      requestTermScenario_ = true;
    }

    /// <summary>
    /// Returns false for any spot other than Lightning Valley, which the default route also relies
    /// on. Before ToLightningValley is set it opens nothing. Once the valley is open but not yet
    /// cleared, it goes straight to the enter dialog. After the clear, it opens a two-way choice
    /// whose answer TruckDialogResult reads later.
    /// </summary>
    private bool TruckDialogSelector(Vector3 spotPos, string spotID)
    {
      if (spotID != "dungeon_Appeldam_LightningValley")
      {
        return false;
      }

      if (EventFlag.Get("ToLightningValley"))
      {
        if(EventFlag.Get("ClearLightningValley"))
        {
          // The choice opens only when no selector dialog is already up, so a repeated tap does
          // not restart it. isTruckSelecting_ tells TruckDialogResult that an answer is pending.
          if (false == townScene_.IsDialogSelecting())
          {
            townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_Truck_choice", spotPos, true, true);
            isTruckSelecting_ = true;
          }
        }
        else
        {
          townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Appeldam_LightningValley", spotPos);
        }
      }

      // Returns true for Lightning Valley in every case, including when nothing was opened.
      return true;
    }

    /// <summary>
    /// Acts only after the selector has ended. Choice_0 configures Lightning Valley and Choice_1
    /// configures the abandoned mine. Any other result starts nothing.
    /// </summary>
    private void TruckDialogResult()
    {
      if (isTruckSelecting_ && townScene_.GetDlgWin().IsDialogEnd())
      {
        switch (townScene_.GetDlgWin().GetDialogResult())
        {
          case DialogWindow.DlgResult.Choice_0:
            townScene_.StartDungeonConfig("dungeon_Appeldam_LightningValley");
            break;
          case DialogWindow.DlgResult.Choice_1:
            townScene_.StartDungeonConfig("dungeon_Appeldam_AbandonedMine");
            break;
        }

        // Cleared for every result, so one selector answer is acted on only once.
        isTruckSelecting_ = false;
      }
    }

    /// <summary>
    /// Returns false for any spot other than Deserted Church. Nothing opens before
    /// GetChurchInformation is set. The two-way choice appears only when both ClearDesertedChurch
    /// and TrueDesertedChurchRelease are set; otherwise it goes straight to the enter dialog for
    /// the ordinary church.
    /// </summary>
    private bool ChurchDialogSelector(Vector3 spotPos, string spotID)
    {
      if (spotID != "dungeon_Appeldam_DesertedChurch")
      {
        return false;
      }

      if (EventFlag.Get("GetChurchInformation"))
      {
        if (EventFlag.Get("ClearDesertedChurch") && EventFlag.Get("TrueDesertedChurchRelease"))
        {
          if (false == townScene_.IsDialogSelecting())
          {
            townScene_.StartSelectorDialog("MES_Spot_ChoiceTitle", "MES_Church_choice", spotPos, true, true);
            // Marks a pending answer for ChurchDialogResult, under the same no-double-open rule as
            // the truck choice.
            isChurchSelecting_ = true;
          }
        }
        else
        {
          townScene_.StartEnterSpotDialog(SpotType.Dungeon, "dungeon_Appeldam_DesertedChurch", spotPos);
        }
      }

      return true;
    }

    /// <summary>
    /// Acts only after the selector has ended. Choice_0 configures the ordinary church and Choice_1
    /// configures the true church, and any other result starts nothing. The flag is cleared in
    /// every case.
    /// </summary>
    private void ChurchDialogResult()
    {
      if (isChurchSelecting_ && townScene_.GetDlgWin().IsDialogEnd())
      {
        switch (townScene_.GetDlgWin().GetDialogResult())
        {
          case DialogWindow.DlgResult.Choice_0:
            townScene_.StartDungeonConfig("dungeon_Appeldam_DesertedChurch");
            break;
          case DialogWindow.DlgResult.Choice_1:
            townScene_.StartDungeonConfig("dungeon_Appeldam_TrueDesertedChurch");
            break;
        }

        isChurchSelecting_ = false;
      }
    }
  }
}   // Pelrania
