/*
 * A scene-attached singleton coordinates scenario events across the town, battle and world-map
 * scenes. Awake stores the instance in a static field and indexes its direct children by name, so
 * the Start*Event methods can activate a child and EndEvent can hide them all. Each scene reports
 * itself through its Start*Scene method, which stores the scene and invokes an optional callback
 * held on the instance. Every frame, Update makes sure a handler for the dungeon-exit network
 * response is registered; that handler sets story flags from the dungeon, floor count and outcome.
 * Most static members dereference the instance without a null check, so Awake must run first.
 */
namespace Pelrania
{
    using UnityEngine;
    using System.Collections.Generic;

    public class EventManager : MonoBehaviour
    {
        public delegate void OnStartBattleScene(BattleScene battleScene);
        public delegate void OnStartTownScene(TownScene townScene);
        public delegate void OnStartWorldMapScene(WorldMapScene worldMapScene);
        /// <summary>
        /// Assigned in Awake, so when several instances exist the last one to wake is the one every
        /// static member uses.
        /// </summary>
        private static EventManager instance_ = null;
        /// <summary>
        /// True from the moment the exit handler is added until that handler finishes, which stops
        /// Update from registering it again in the meantime.
        /// </summary>
        private bool isCheckingExitDungeon_ = false;
        [SerializeField]
        private bool isScenarioRunning_ = false;
        /// <summary>
        /// Keyed by child GameObject name; filled once in Awake and never changed afterwards.
        /// </summary>
        private Dictionary<string, GameObject> scenes_ = null;
        private TownScene townScene_   = null;
        private BattleScene battleScene_ = null;
        private WorldMapScene worldMapScene_ = null;
        private OnStartTownScene onStartTownScene_ = null;
        private OnStartBattleScene onStartBattleScene_ = null;
        private OnStartWorldMapScene onStartWorldMapScene_ = null;
        private bool disableWorldMap_ = false;
        //******************************************************************************
        // Static function
        public static void StartTownScene(TownScene townScene)
        {
            instance_.townScene_ = townScene;
            // The callback is read through the static property, so it is whatever was last
            // assigned to the instance, and it is skipped when unset.
            if (onStartTownScene != null) onStartTownScene(townScene);
        }

        public static void StartBattleScene(BattleScene battleScene)
        {
            instance_.battleScene_ = battleScene;

            // Until the "SecondBattle" flag is set, every party member is reset to level 1 with
            // primary equipment before the battle begins.
            if (!EventFlag.Get("SecondBattle"))
            {
                EventUty.SetLevelAll(1);
                EventUty.SetPrimaryEquipsAll();

                var   playerCount = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() ;
                for ( var i = 0; i < playerCount; i++ )
                {
                    // Ally index i must hold a PlayerData for each of the party's playerCount
                    // members, or the cast throws.
                    var playerData = (PlayerData)battleScene.GetAlly(i);

                    // Only the first turn of the first battle counts; the value does not depend on
                    // i.
                    bool firstTurn = ( DungeonMng.GetInstance().GetCurrentBattleIndex() == 0 && DungeonMng.GetInstance().GetCurrentTurnIndex()   == 0 );
                    // On the first turn there is no saved progress, so progress stays null and the
                    // parse below is skipped.
                    var  progress  = (System.Collections.IDictionary)null;
                    if ( !firstTurn ) 
                        progress = playerData.GetProgressData();

                    // 倉庫の情報から装備情報を更新
                    playerData.SetupEquipStatus( firstTurn );

                    // 戦闘ターン数の情報はプログレスデータからロード
                    if ( !firstTurn && progress != null )
                        playerData.ParseProgressData( progress );

                    // Essence display is cleared before being refilled so that stale entries from
                    // earlier equipment do not remain.
                    playerData.GetStatusDisplay().ResetEssenceInfo();
                    playerData.GetStatusDisplay().SetEssenceInfo(playerData.GetBattleStatus().Essence);
                    battleScene.GetAvatarModel(i).RefreshEquipment(playerData);
                }
            }

            // Subscribers run after the party setup above, so they see the refreshed levels and
            // equipment.
            if (onStartBattleScene != null) onStartBattleScene(battleScene);
        }

        public static void StartWorldMapScene(WorldMapScene worldMapScene)
        {
            instance_.worldMapScene_ = worldMapScene;
            // Entering the world map resets the recorded entry spot to none.
            StartPosition.EnterSpot(SpotType.None, string.Empty);
            if (onStartWorldMapScene != null) onStartWorldMapScene(worldMapScene);
        }

        public static void StartTownEvent(TownType townType)
        {
            // The enum name is used as the key, so a town's child object must be named exactly
            // like its TownType value.
            instance_.StartEvent(townType.ToString());
        }

        public static void StartBattleEvent()
        {
            instance_.StartEvent("Battle");
        }

        public static void StartWorldMapEvent()
        {
            instance_.StartEvent("WorldMap");
        }

        private void StartEvent(string sceneName)
        {
            // A name with no matching child is ignored without error.
            if (scenes_.ContainsKey(sceneName))
            {
                scenes_[sceneName].SetActive(true);
            }
        }

        public static void EndEvent()
        {
            // The manager object itself is re-enabled, and then every indexed child is hidden.
            instance_.gameObject.SetActive(true);
            foreach (var kv in instance_.scenes_)
            {
                kv.Value.SetActive(false);
            }
        }

        public static TownScene GetTownScene()
        {
            return instance_.townScene_;
        }

        public static BattleScene GetBattleScene()
        {
            return instance_.battleScene_;
        }

        public static WorldMapScene GetWorldMapScene()
        {
            return instance_.worldMapScene_;
        }

        public static bool IsScenarioRunning()
        {
            // Unity's object truth test yields false when no instance exists or it has been
            // destroyed, so this reports false instead of throwing.
            return instance_ ? instance_.isScenarioRunning_ : false;
        }

        public static void ScenarioRunning(bool isScenarioRunning)
        {
            if (instance_)
            {
                instance_.isScenarioRunning_ = isScenarioRunning;
            }
        }

        /// <summary>
        /// Served by EventScenario directly, so it works even before this manager wakes.
        /// </summary>
        public static EventScenario scenario
        {
            get
            {
                return EventScenario.inst;
            }
        }

        public static void SetTownOperate(bool isOperate)
        {
            // The argument is inverted into a forbid flag, and a town scene must already have been
            // registered through StartTownScene.
            instance_.townScene_.SetForbidOperate(!isOperate);
        }

        public static void SetBattleOperate(bool isOperate)
        {
            instance_.battleScene_.SetForbidOperate(!isOperate);
        }

        public static void SetWorldMapOperate(bool isOperate)
        {
            instance_.worldMapScene_.SetForbidOperate(!isOperate);
        }

        public static bool disableWorldMap
        {
            get { return instance_.disableWorldMap_; }
            set { instance_.disableWorldMap_ = value; }
        }

        //******************************************************************************
        // Overrider states

        private void Awake()
        {
            instance_ = this;
            scenes_ = new Dictionary<string, GameObject>();
            // Only direct children are indexed, and Dictionary.Add throws if two children share a
            // name.
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject go = transform.GetChild(i).gameObject;
                scenes_.Add(go.name, go);
            }
        }

        private void Start()
        {
        }

        private void Update()
        {
            // Re-checked every frame; the early returns keep it cheap once the handler is in
            // place.
            CheckingExitDungeon();
        }

        private void CheckingExitDungeon()
        {
            if (isCheckingExitDungeon_)
            {
                return;
            }

            // Registration waits until a network service exists.
            if (NetServiceLocator.GetService() == null)
            {
                return;
            }

            // If any handler is already held under this key, nothing is added.
            if (NetServiceLocator.GetService().Callbacks.ContainsKey(NetRequestURL.ExitDungeon))
            {
                return;
            }

            // EXIT時の通信：クリア/全滅、ダンジョン階層数の取得
            NetServiceLocator.GetService().Callbacks.Add(NetRequestURL.ExitDungeon, (data) =>
            {
                string dungeonID = data["dungeonID"].ToString();
                // Numbers and booleans arrive as strings, and malformed values make Parse throw,
                // e.g. "3" becomes 3.
                int numFloor = int.Parse( data["numFloors"].ToString() );
                bool bVictory = bool.Parse( data["victory"].ToString() );
                Debug.Log(dungeonID + " EXIT 勝利："+bVictory+", フロア数："+numFloor);

                // これら3つのイベント用ダンジョンはフロアー大魔神ではないのでクリアフラグ管理

                // dungeonID="dungeon_Nappar_SeasideGrotto" と numFloor="2" で クリア      
                if ( dungeonID == "dungeon_Nappar_SeasideGrotto" )
                {
                    if ( !bVictory )
                    {
                        // A loss counts only after the second battle has started, and the flag is
                        // set and uploaded just once.
                        if (EventFlag.Get("SecondBattle") && !EventFlag.Get("LoseSecondFloor"))
                        {
                            EventFlag.Set("LoseSecondFloor", true);
                            EventFlag.Upload("LoseSecondFloor");
                        }
                    }
                    else
                    {
                        // For example, a win reporting 1 floor sets nothing, while a win reporting
                        // 2 or more floors sets the clear flag once.
                        if (numFloor >= 2 && !EventFlag.Get("ClearSecondFloor"))
                        {
                            EventFlag.Set("ClearSecondFloor", true);
                            EventFlag.Upload("ClearSecondFloor");
                        }
                    }
                    
                }

                // dungeonID="dungeon_Nappar_TreasureIsland" と numFloor="4" で クリア
                if ( dungeonID == "dungeon_Nappar_TreasureIsland") {
                    // Reaching floor 4 sets the flag whatever the outcome; a loss also sets the
                    // lose flag, and both are uploaded in one call.
                    if ( 4 <= numFloor && !EventFlag.Get( "TreasureIsland4F" ) ) {
                        EventFlag.Set( "TreasureIsland4F", true );
                        if(bVictory)
                        {
                            EventFlag.Upload( "TreasureIsland4F" );
                        }
                        else
                        {
                            EventFlag.Set("TreasureIsland4FLose", true);
                            EventFlag.Upload(new List<string> { "TreasureIsland4F", "TreasureIsland4FLose" });
                        }
                           

                    }
                }

                // dungeon_Darban_UndergroundTemple で クリアもしくはダウンしたら
                if (dungeonID == "dungeon_Darban_UndergroundTemple")
                {
                    // With 8 floors, a victory sets the flag and a defeat does not; with 9 or more
                    // floors, either outcome sets it.
                    if (((numFloor == 8 && bVictory) || numFloor > 8) && !EventFlag.Get("HalfExitUndergroundTemple"))
                    {
                       
                        EventFlag.Set("HalfExitUndergroundTemple", true);
                        EventFlag.Upload( "HalfExitUndergroundTemple" );
                    }
                }

                // dungeonID="dungeon_Appeldam_DesertedChurch" で ダンジョン出た
                if ( dungeonID == "dungeon_Appeldam_DesertedChurch" && !EventFlag.Get( "ExitDesertedChurch" ) ) {
                    // Any exit from this dungeon, win or lose, sets the flag the first time.
                    EventFlag.Set( "ExitDesertedChurch", true );
                    EventFlag.Upload( "ExitDesertedChurch" );
                }


                // Clearing the guard lets a later Update register the handler again once the
                // service no longer holds it.
                isCheckingExitDungeon_ = false;
            });
            // Set after the handler is added, so later frames return at the first check.
            isCheckingExitDungeon_ = true;
        }

        //---

        public static OnStartTownScene onStartTownScene
        {
            // A delegate assigned here replaces any earlier one; because the property has both get
            // and set, += combines handlers.
            get { return instance_.onStartTownScene_; }
            set { instance_.onStartTownScene_ = value; }
        }
        public static OnStartBattleScene onStartBattleScene
        {
            get { return instance_.onStartBattleScene_; }
            set { instance_.onStartBattleScene_ = value; }
        }
        public static OnStartWorldMapScene onStartWorldMapScene
        {
            get { return instance_.onStartWorldMapScene_; }
            set { instance_.onStartWorldMapScene_ = value; }
        }
        //******************************************************************************
    }
} // namespace Pelrania
