#pragma warning disable 162, 108, 114
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using DB;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Awake stores the component in Instance, and Start marks it DontDestroyOnLoad, so it survives the
/// switches between village and battle scenes. The static entry points (IsInitialized,
/// ConditionalTutorialsCheck, ForceConditionalTutorialCheck) go through Instance and return false
/// while no instance exists.
/// </summary>
public class IntroTutorialManager : MonoBehaviour
{
    /// <summary>
    /// Maps each intro checkpoint number (1 to 15) to the user key that records reaching it. The
    /// entry count, 15, also serves as the "intro done" threshold in Start and as the starting
    /// point of Start's downward scan for saved progress, which looks up numbers count..1. The
    /// checkpoint numbers must therefore stay contiguous from 1.
    /// </summary>
    public static readonly Dictionary<int, int> checkpointKeys = new Dictionary<int, int>
    {
        { 1, 151 },
        { 2, 152 },
        { 3, 153 },
        { 4, 154 },
        { 5, 155 },
        { 6, 156 },
        { 7, 157 },
        { 8, 158 },
        { 9, 159 },
        { 10, 160 },
        { 11, 161 },
        { 12, 162 },
        { 13, 163 },
        { 14, 164 },
        { 15, 165 }
    };

    /// <summary>
    /// Conditional tutorials that run only during a battle. DoConditionalTutorial returns at once
    /// for these outside battle, and returns at once for every other type outside the village.
    /// </summary>
    private static readonly HashSet<ConditionalTutType> IN_BATTLE_TUTORIAL_TYPES = new HashSet<ConditionalTutType>
    {
        ConditionalTutType.LOOT_TOKEN,
        ConditionalTutType.SPEED,
        ConditionalTutType.AUTOPLAY
    };

    /// <summary>
    /// Completion key for each conditional tutorial. UserHasConditionalCompletionKey and
    /// AddTutorialKey both stop early for a type missing from this table, so an unmapped type
    /// (NONE) can never be marked done and never counts as done.
    /// </summary>
    private static readonly Dictionary<ConditionalTutType, int> conditonalTutDoneKeys = new Dictionary<ConditionalTutType, int>
    {
        { ConditionalTutType.RANKUP, 167 },
        { ConditionalTutType.FIRST_DEFEAT, 168 },
        { ConditionalTutType.FIRST_PET, 169 },
        { ConditionalTutType.ARENA_START_FIRST_BATTLE, 170 },
        { ConditionalTutType.ARENA_POST_START, 173 },
        { ConditionalTutType.ARENA_END, 171 },
        { ConditionalTutType.SKILL_GEM, 172 },
        { ConditionalTutType.PRE_CAER_PROPERTY, 174 },
        { ConditionalTutType.HARDMODE, 175 },
        { ConditionalTutType.SLOT4UNLOCK, 176 },
        { ConditionalTutType.SUMMONER_REVIEW, 177 },
        { ConditionalTutType.ARENA_START_FIRST_WIN, 17 },
        { ConditionalTutType.SIDEQUEST_PART1START, 191},
        { ConditionalTutType.SIDEQUEST_PART1SPEEDUP, 192},
        { ConditionalTutType.SIDEQUEST_PART1COLLECT, 193},
        { ConditionalTutType.SIDEQUEST_PART1END, 194},
        { ConditionalTutType.SIDEQUEST_PART2START, 195},
        { ConditionalTutType.SIDEQUEST_PART2END,196},
        { ConditionalTutType.SIDEQUEST_FIRSTLOSS,197},
        { ConditionalTutType.DRAFTDUNGEON_PART1START,198},
        { ConditionalTutType.LOOT_TOKEN,199},
        { ConditionalTutType.QUICK_LOOT,200},
        { ConditionalTutType.SPEED,202},
        { ConditionalTutType.AUTOPLAY,-1 },
    };

    public static readonly int PRE_SKEIN_BATTLE_ONE_CHECKPOINT = 2;
    public static readonly int PRE_SKEIN_BATTLE_TWO_CHECKPOINT = 6;
    public static readonly int TUTORIAL_CENTAUR_KEY_ID = 213;
    public static readonly int TUTORIAL_SAP_STUMBLER_KEY_ID = 201;

    /// <summary>
    /// Property names passed to GSProperties.ByIdAsInt to get the battle ID that a conditional
    /// tutorial is tied to. The hard mode, quick loot and speed predicates and the quick loot step
    /// read them.
    /// </summary>
    public static readonly string HARD_MODE_TUTORIAL_BATTLE_PROPERTY = "hard mode tutorial battle id";
    public static readonly string QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY = "quick loot tutorial battle id";
    public static readonly string SPEED_TUTORIAL_BATTLE_PROPERTY = "speed tutorial battle id";
    public static readonly string AUTOPLAY_TUTORIAL_BATTLE_PROPERTY = "auto play tutorial battle id";

    public static int KEY_TUTORIAL_END_1 = 999;

    public static IntroTutorialManager Instance = null;
    public static bool devSkip = false;
    /// <summary>
    /// Number of enterCheckpoint steps run since Start began. The enterCheckpoint step increments
    /// it, and Start compares it with savedIntroProgress to decide whether a step is still being
    /// fast-forwarded.
    /// </summary>
    public static int checkpointsCleared = 0;
    /// <summary>
    /// True while the intro or a conditional tutorial is running. CheckForConditionalTutorials
    /// refuses to start another tutorial while it is set. DoConditionalTutorial ends its step loop
    /// early when a step clears it, as SkipSideQuestTutorial and the draft dungeon fight step do.
    /// </summary>
    public static bool isTutorial = false;
    public static bool isConditionalTutorial = false;
    /// <summary>
    /// Set by the hard mode map step and cleared when the hard mode click step finishes. It is a
    /// static flag so that map code can read it.
    /// </summary>
    public static bool freeMapControl = false;
    /// <summary>
    /// True while the scripted first battle is loaded or playing. Update hides every overhead panel
    /// each frame while it is set, and LoadVillage clears it after leaving that battle.
    /// </summary>
    public static bool isIntroBattle = false;
    public static bool isIntroBattleReady = false;
    /// <summary>
    /// Cleared by the selectMission special action, which then waits until code outside this class
    /// sets it true.
    /// </summary>
    public static bool missionSelected = false;
    /// <summary>
    /// Classes the user may pick. It starts with classes 73 and 125, and each summon step appends
    /// its character's class, both when the step runs and when Start fast-forwards past it.
    /// </summary>
    public static List<int> availableClasses = new List<int> { 73, 125 };
    /// <summary>
    /// Stories queued by queue_battle_speech steps. The next battle step stamps its battle ID onto
    /// every queued story. Nothing in this class removes entries.
    /// </summary>
    public static List<DB.StoryDB.BattleStory> queuedBattleStories = new List<DB.StoryDB.BattleStory>();
    /// <summary>
    /// Set by code outside this class; the waitForLevelUp step waits while it is true.
    /// </summary>
    public static bool isShowingLevelUp = false;
    /// <summary>
    /// Static switch that battle code reads to ignore character selection. The intro battle and the
    /// tap and skill prompts set it true while a prompt is up, and clear it when the player may
    /// tap.
    /// </summary>
    public static bool blockCharacterSelection = false;
    /// <summary>
    /// Class ID that a tap must hit to end Battle_TapToAttackWait. -10 means no lock, and the
    /// method restores -10 when it finishes.
    /// </summary>
    public static int lockSelectionClassID = -10;
    /// <summary>
    /// Waited on by the petTutorial_upgradePet special action; only code outside this class sets
    /// it.
    /// </summary>
    public static bool tutorialStepPetUpgraded = false;
    /// <summary>
    /// Set when Start finishes the intro. Update consumes it once on the first frame that the
    /// village is ready and no tutorial runs.
    /// </summary>
    public static bool pendingConditionalCheck = false;
    /// <summary>
    /// True during battle 106's forced heal section, for battle UI to read.
    /// </summary>
    public static bool hideAutoSkillDescription = false;
    public static bool tutorialTrueStrike = false;
    /// <summary>
    /// True only while a hero drag prompt (map or fourth slot) is waiting for the drag.
    /// </summary>
    public static bool easyHeroPanelDrag = false;

    /// <summary>
    /// Highest intro checkpoint whose key the user held when Start ran; 0 for a new user. It
    /// decides which steps are fast-forwarded and whether enterCheckpoint awards a key.
    /// </summary>
    public int savedIntroProgress;
    public GameObject introTutorialCanvasPrefab;
    public GameObject introTutorialCameraPrefab;
    public GameObject overlayCanvasPrefab;
    public GameObject buttonGlowPrefab2;
    /// <summary>
    /// Despite being inspector fields, these hold the single glow and arrow indicator created by
    /// CreateGlowAndArrowHighlight, and ClearTutorialIndicators destroys them. Unity's null check
    /// treats a destroyed object as null, so the checks there stay valid after a destroy.
    /// </summary>
    public GameObject glowTest;
    public GameObject indicatorTest;
    private Canvas introTutorialCanvas;
    private Camera introTutorialCamera;
    /// <summary>
    /// Found in the loaded scene by Start rather than instantiated; prefab screen steps show and
    /// configure it.
    /// </summary>
    private TutorialPrefabScreen tutorialPrefabScreen;
    private IntroTutorialOverlay overlay;
    /// <summary>
    /// Child named "Background" of the instantiated tutorial canvas. Checkpoint, transition, battle
    /// and intro battle steps hide and show it.
    /// </summary>
    private GameObject background;
    private Canvas fadeCanvas;
    private Camera sceneCam;
    /// <summary>
    /// Fade queued by the intro battle step (shouldFadeIn with queuedFadeInDuration). The next
    /// prefab screen step consumes it by fading the black cover out.
    /// </summary>
    private bool shouldFadeIn;
    /// <summary>
    /// True between an enterCheckpoint and the following leaveCheckpoint step. While it is true,
    /// Start runs steps normally even if it has not yet caught up to savedIntroProgress.
    /// </summary>
    private bool inCheckpoint;
    /// <summary>
    /// Set by the intro battle's skip button listener. Once set, the remaining waits of that step
    /// are bypassed.
    /// </summary>
    private bool skipClicked;
    /// <summary>
    /// Becomes true only after Start has finished the whole intro sequence and the village is
    /// ready. CheckForConditionalTutorials returns false until then.
    /// </summary>
    private bool initialized;
    private float queuedFadeInDuration;
    public string debugMostRecentStep = Str.EMPTY;

    /// <summary>
    /// Whether the last prefab screen step was cut short by a click. The next prefab screen step
    /// passes it to AudioManager before resetting it.
    /// </summary>
    private bool m_wasStepSkipped;
    /// <summary>
    /// UI types enabled for the current intro step through UIStateHelper_SetActiveForStep. Start
    /// disables them after the step and empties the list before the next one; conditional tutorials
    /// do not empty it.
    /// </summary>
    private List<UITutorialType> stepUIStatesToDisable = new List<UITutorialType>();
    /// <summary>
    /// Raised from UIStateHelper_SetAllTutorialEndState, so it fires at the end of the intro, at
    /// the end of every conditional tutorial, and from the dev helper.
    /// </summary>
    public static event TutorialEnded OnTutorialEnd;

    public delegate void TutorialEnded();

    public static bool IsInitialized()
    {
        if (Instance != null)
            return Instance.initialized;
        return false;
    }

    /// <summary>
    /// Awards an intro checkpoint key once. Unknown checkpoint numbers are logged and ignored, and
    /// a key the user already holds is not sent again. The key is added to the local table right
    /// after the send, without waiting for a reply, so later checks in the same frame already see
    /// it.
    /// </summary>
    public static void GiveCheckpointKey(int checkpoint)
    {
        Debug.Log("IntroTutorialManager.ClearedCheckpoint: " + checkpointsCleared + ".");

        if (!checkpointKeys.ContainsKey(checkpoint))
        {
            Debug.LogError("[INTRO TUTORIAL MANAGER] checkpoint key not found for checkpoint:" + checkpoint);
            return;
        }

        if (!BlitzHelper.currentUser.keys.ContainsKey(checkpointKeys[checkpoint]))
        {
            ServerManager.Instance.SendMSG_addKey(checkpointKeys[checkpoint], false);
            BlitzHelper.currentUser.keys.Add(checkpointKeys[checkpoint], 1);
        }
    }

    /// <summary>
    /// True only when the user holds the key of every one of the 15 checkpoints. A gap anywhere
    /// gives false, even when GetIntroTutorialProgress would report 15.
    /// </summary>
    public static bool IsIntroductoryTutorialComplete()
    {
        foreach (int keyName in checkpointKeys.Values)
        {
            if (!BlitzHelper.currentUser.keys.ContainsKey(keyName))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the highest checkpoint number whose key the user holds, or 0 when there is no user,
    /// no key table, or no checkpoint key. It takes the maximum rather than a count, so keys for
    /// checkpoints 1 and 5 give 5, and it does not depend on the dictionary's enumeration order.
    /// </summary>
    public static int GetIntroTutorialProgress()
    {
        int current = 0;
        foreach (int checkpointID in checkpointKeys.Keys)
        {
			// null guard for boot auth/logout after switches
			if( BlitzHelper.currentUser == null )
				return 0;
			if( BlitzHelper.currentUser.keys == null )
				return 0;
			if (BlitzHelper.currentUser.keys.ContainsKey(checkpointKeys[checkpointID]) && checkpointID > current)
            {
                current = checkpointID;
            }
        }
        return current;
    }

    /// <summary>
    /// Instance is assigned here, before any Start runs, so other components' Start methods can
    /// already reach it.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Decides whether resuming at savedIntroProgress needs the village or a battle. It walks the
    /// intro steps and counts enterCheckpoint steps. At every battle or waitForVillage step it
    /// records which of the two was seen last, and it stops at the first such step reached once the
    /// count has caught up with savedIntroProgress. Example: with progress 2 and the steps
    /// enterCheckpoint, battle, enterCheckpoint, waitForVillage, the count is 1 at the battle, so
    /// the loop goes on. The count is 2 at waitForVillage, so the loop stops and returns true. If
    /// no step stops it, the last one seen decides.
    /// </summary>
    bool ShouldLoadVillageScene()
    {
        bool isBattle = false;
        int checkPointNumber = 0;

        // Step ids missing from TutorialData.steps are skipped here; Start logs them.
        for (int stepIndex = 0; stepIndex < TutorialData.Instance.introSequence.Count; stepIndex++)
        {
            string stepId = TutorialData.Instance.introSequence[stepIndex];
            if (!TutorialData.Instance.steps.ContainsKey(stepId))
            {
                continue;
            }

            TutorialStep step = TutorialData.Instance.steps[stepId];

            if (step.type == "battle")
            {
                isBattle = true;

                if (checkPointNumber >= savedIntroProgress)
                    break;
            }
            if (step.type == "waitForVillage")
            {
                isBattle = false;

                if (checkPointNumber >= savedIntroProgress)
                    break;
            }

            if (step.type == "enterCheckpoint")
            {
                checkPointNumber++;
            }
        }

        return !isBattle;
    }

    /// <summary>
    /// Runs the whole intro as one coroutine. It first locks the UI, waits for the loader, and
    /// builds the persistent tutorial canvas, camera and overlay. It then reads the saved
    /// checkpoint from the user's keys and starts loading the first scene. The intro steps then run
    /// in order, skipping or faking those before the saved checkpoint. At the end it waits for a
    /// ready village, restores all UI, sets initialized and arms the first conditional check.
    /// </summary>
    IEnumerator Start()
    {
        isTutorial = true;

        int tutorialProgress = GetIntroTutorialProgress();
        // A user already at the last checkpoint (progress 15 equals the 15 checkpoints) is flagged
        // as outside the tutorial here. The sequence below still runs, with its earlier steps
        // fast-forwarded.
        if (tutorialProgress >= checkpointKeys.Keys.Count)
        {
            isTutorial = false;
        }

        // Every UITutorialType starts disabled, so village and battle buttons stay locked until a
        // step enables them.
        UIStateHelper_SetAllTutorialStartState();

        // Developer PlayerPrefs switch: any value of 1 or more re-enables the combat options
        // button during the tutorial.
        if (PlayerPrefs.GetInt("devStart_forceTutOptionsOn", 0) >= 1)
        {
            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Combat_Options, true);
        }

        // make sure bundle loader has fully initialized and isn't loading an asset before loading this one, or it'll break
        while (Singleton<LoadingManager>.Instance.isFading)
            yield return null;

        // init may finish later; the loop after the prefab setup waits for
        // TutorialData.initialized before the steps are read.
        TutorialData.Instance.init();
        DontDestroyOnLoad(gameObject);

        GameObject canvasGO = Instantiate(introTutorialCanvasPrefab);
        GameObject cameraGO = Instantiate(introTutorialCameraPrefab);
        GameObject overlayGO = Instantiate(overlayCanvasPrefab);
        // All three objects are kept across scene loads, because the intro switches between battle
        // and village scenes.
        DontDestroyOnLoad(canvasGO);
        DontDestroyOnLoad(cameraGO);
        DontDestroyOnLoad(overlayGO);

        introTutorialCanvas = canvasGO.GetComponent<Canvas>();
        introTutorialCamera = cameraGO.GetComponent<Camera>();
        // The tutorial canvas renders through its own camera. The scene's main camera is disabled
        // next, so only tutorial content is drawn until a step re-enables a scene camera.
        introTutorialCanvas.worldCamera = introTutorialCamera;

        tutorialPrefabScreen = GameObject.FindObjectOfType<TutorialPrefabScreen>();
        background = canvasGO.transform.Find("Background").gameObject;

        overlay = overlayGO.GetComponent<IntroTutorialOverlay>();

        Camera.main.enabled = false;

        BlitzHelper.startSceneRan = true;

        while (!TutorialData.Instance.initialized)
        {
            yield return null;
        }

        savedIntroProgress = 0;
        // Scans down from checkpoint 15 and keeps the first key found, so savedIntroProgress is
        // the highest reached checkpoint. Example: keys for checkpoints 1 to 4 give 4, and no keys
        // give 0.
        for (int chapter = checkpointKeys.Count; chapter > 0; --chapter)
        {
            if (checkpointKeys.ContainsKey(chapter) && BlitzHelper.currentUser.keys.ContainsKey(checkpointKeys[chapter]))
            {
                savedIntroProgress = chapter;
                break;
            }
        }

        // A new user starts in the scripted first battle. A returning user gets the village only
        // when ShouldLoadVillageScene says the resume point lies outside a battle; otherwise the
        // next battle step loads its own scene. Both loaders run as separate coroutines beside the
        // step loop below.
        if (savedIntroProgress < 1)
        {
            StartCoroutine(LoadIntroBattle());
        }
        else if (ShouldLoadVillageScene())
        {
            StartCoroutine(LoadVillage());
        }

        // The overlay goes fully black and a frame passes, so the first step starts behind a black
        // screen while a scene may still be loading.
        overlay.SetOverlayBlack();
        yield return new WaitForEndOfFrame();

        foreach (string stepId in TutorialData.Instance.introSequence)
        {
            if (!TutorialData.Instance.steps.ContainsKey(stepId))
            {
                Debug.LogError("IntroTutorialManager.Start: Invalid step id \"" + stepId + "\".");
                continue;
            }

            TutorialStep step = TutorialData.Instance.steps[stepId];
            // The per-step list of enabled UI types is emptied before each step, so only types
            // enabled during this step are disabled after it.
            stepUIStatesToDisable.Clear();

            Debug.LogWarning("[tutorial manager STEP: ] " + stepId + " progress: " + savedIntroProgress + " vs checkCleared: " + checkpointsCleared);

            // Fast-forward rule: while fewer checkpoints have been passed than were saved, and no
            // checkpoint section is open, only enterCheckpoint steps run, so checkpointsCleared
            // climbs back to savedIntroProgress. Every other step is skipped, with two exceptions.
            // Summon steps re-add their class to availableClasses, and battle steps (other than
            // the intro battle) are settled with the server if not yet beaten. Skipped steps are
            // not reported to TutorialProgressManager.
            if (checkpointsCleared < savedIntroProgress && step.type != "enterCheckpoint" && !inCheckpoint)
            {
                if (step.type == "summon")
                {
                    availableClasses.Add(step.character.classID);
                }
                else if (step.type == "battle" || step.type == "introBattle")
                {
                    Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Combat_DefeatScreen, true);

                    if (step.type != "introBattle")
                    {
                        bool battleDone = false;
                        //battles that are already won by the user will hang on the server,
                        //so display a fake battle until we hit one that isnt beaten
                        if (!BattleDB.BattleIsBeaten(step.battleID))
                        {
                            // Starts the battle on the server with the user's first four unit
                            // keys. When the start is confirmed, it reports a win at the current
                            // wave (0 when no BattleManager exists). The reply's rewards are
                            // applied and the battle's win key is stored as the most recent win
                            // before battleDone is set.
                            BattleStart.BattleStartAuthentication(step.battleID, BlitzHelper.currentUser.units.Keys.Take(4).ToList(), delegate
                            {
                                int currentWave = BattleManager.Instance() == null ? 0 : BattleManager.Instance().currentWave;
                                ServerManager.Instance.SendMSG_battleOver(true, new ServerObjects.FriendshipObj[0], null, null, currentWave, delegate (ServerObjects.ServerObj_Response resp2)
                                {
                                    BattleOverData.AddRewardsFromResponse(resp2);
                                    PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, BattleDB.s_Battles[step.battleID].winKey);
                                    battleDone = true;
                                });
                            });

                            // send the user xp reward for the fake battle
                            BattleDB.BattleRewardObj rewards = BattleDB.GetBattleRewards(step.battleID);
                            // User XP for the settled battle is sent separately, and only when
                            // BattleDB has rewards for it.
                            if (rewards != null)
                                ServerManager.Instance.SendMSG_giveUserExp(rewards.userExp);

                            // The step loop does not move on until the battle-over reply has set
                            // battleDone.
                            while (!battleDone)
                            {
                                yield return null;
                            }
                        }
                    }
                }

                // Skipped steps bypass the HUD handling, DoTutorialStep and the progress report
                // below.
                continue;
            }

            // A step may ask for the village HUD to be hidden while it runs. The same top and
            // bottom bars are shown again after the step; the first top-bar flag differs between
            // the two calls.
            if (!step.showVillageHud)
            {
                if (VillageManager.Instance != null)
                {
                    VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
                    VillageManager.Instance.SetBottomVisible(false);
                }
            }

            yield return DoTutorialStep(step);

            if (!step.showVillageHud)
            {
                if (VillageManager.Instance != null)
                {
                    VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false, false, false);
                    VillageManager.Instance.SetBottomVisible(true);
                }
            }

            // Types that this step enabled through UIStateHelper_SetActiveForStep are locked
            // again, and the overlay's required target is cleared, before the next step.
            for (int i = 0; i < stepUIStatesToDisable.Count; i++)
            {
                Singleton<UITutorialStateManager>.Instance.SetEnabled((stepUIStatesToDisable[i]), false);
            }
            overlay.ClearUITutorialRequiredTarget();

            TutorialProgressManager.tutorialStepCompleted(stepId, step.type);
        }

        // The last intro step may leave a battle or a loading screen. The intro only ends once the
        // game is in the village state and VillageManager reports ready.
        while (GameStateManager.GetGameState() != GameState.Village || (VillageManager.Instance == null || !VillageManager.Instance.IsReady()))
        {
            yield return null;
        }

        // Ending order: report completion, remove indicators and the tutorial camera, clear
        // isTutorial, unlock every UI type (raising OnTutorialEnd), then mark initialized. Only
        // after that can conditional tutorials start.
        TutorialProgressManager.tutorialCompleted();
        ClearTutorialIndicators();
        if (introTutorialCamera != null)
        {
            Destroy(introTutorialCamera.gameObject);
        }

        isTutorial = false;
        UIStateHelper_SetAllTutorialEndState();
        initialized = true;

        pendingConditionalCheck = true;
    }

    /// <summary>
    /// Static entry for other systems; returns false when no instance exists, otherwise whatever
    /// CheckForConditionalTutorials returns.
    /// </summary>
    public static bool ConditionalTutorialsCheck()
    {
        if (Instance == null)
            return false;

        return Instance.CheckForConditionalTutorials();
    }

    void Update()
    {
        // During the scripted first battle, overhead panels are hidden again every frame, so any
        // that battle code shows never stay visible.
        if (BattleUIManager.Instance() != null && isIntroBattle)
        {
            BattleUIManager.Instance().hideAllOverheadPanels();
        }

        //let pending conditional tutorial checks happen on the first update after loading village scene & after loading intro tutorial handles battle steps
        if (!isTutorial && GameStateManager.GetGameState() == GameState.Village && pendingConditionalCheck && VillageManager.Instance != null && VillageManager.Instance.IsReady())
        {
            // The flag is cleared before the check, so the check runs once per request even if it
            // starts nothing.
            pendingConditionalCheck = false;
            ConditionalTutorialsCheck();
        }
    }

    /// <summary>
    /// Prepares the scripted first battle. It fills the static BattleInitData with the first battle
    /// step's map, battle ID and single hero, plus one enemy array per wave entry returned by
    /// GSBattleEnemy. It then has PreBattleClearManager enter the battle and waits until that
    /// finishes. The scene camera is then disabled, so the battle stays hidden until a transition
    /// or load_battle step enables it.
    /// </summary>
    IEnumerator LoadIntroBattle()
    {
        TutorialStep battleStep = TutorialData.Instance.steps[TutorialData.Instance.firstBattleStep];
        BattleInitData.map = MapDB.getMap(battleStep.mapID);

        BattleInitData.SetBattleID(battleStep.battleID);

        BattleInitData.heroes = new List<Character> { battleStep.character };

        List<Character[]> enemies = new List<Character[]>();
        foreach (KeyValuePair<int, List<Character>> e in GSBattleEnemy.GetBattleEnemies(battleStep.battleID))
        {
            enemies.Add(e.Value.ToArray());
        }
        BattleInitData.enemies = enemies;

        isIntroBattle = true;

        // Force this since it's locked in the tutorial
        PlayerPrefs.SetInt("BattleOptions_AutoBattle", 0);

        // The loading bar is moved to 60 percent before the scene switch starts.
        LoadingManager.Instance.MarkPartialProgress(0.6f);
        PreBattleClearManager.Instance.EnterBattle();

        while (!PreBattleClearManager.Instance.IsDone())
        {
            yield return null;
        }

        if (Camera.main != null)
        {
            sceneCam = Camera.main;
            sceneCam.enabled = false;
        }

        // The base time scale is reset to normal speed for the tutorial battle.
        Core.TimeScaleManager.SetBaseTimeScale(1f);
    }

    /// <summary>
    /// Moves to the village. After the scripted first battle, it leaves the battle first, marks 60
    /// percent progress, clears both intro battle flags, then waits for the village's main camera
    /// and disables it, because tutorial content is still on screen. Without an intro battle, it
    /// only marks progress and enters the village.
    /// </summary>
    private IEnumerator LoadVillage()
    {
        if (isIntroBattle)
        {
            PostBattleClearManager.Instance.EnterVillage();
            while (!PostBattleClearManager.Instance.IsDone())
            {
                yield return null;
            }

            LoadingManager.Instance.MarkPartialProgress(0.6f);

            isIntroBattle = false;
            isIntroBattleReady = false;

            // Camera.main is null until the village scene's camera exists, so the loop waits
            // before disabling it.
            while (Camera.main == null)
            {
                yield return null;
            }

            sceneCam = Camera.main;
            sceneCam.enabled = false;
        }
        else
        {
            LoadingManager.Instance.MarkPartialProgress(0.6f);

            PostBattleClearManager.Instance.EnterVillage();
            while (!PostBattleClearManager.Instance.IsDone())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Shows a centred focus with a text and waits for the overlay button, with character selection
    /// blocked meanwhile. overlayButtonPressed is reset before the button appears, so an earlier
    /// press cannot end the wait at once.
    /// </summary>
    private IEnumerator Battle_GradientHighlightWait(Vector2 pos, string txt)
    {
        blockCharacterSelection = true;

        overlay.Focus(pos, Vector2.one * 0.5f, Vector2.one * 0.5f, Vector2.one * 0.5f, Vector3.one, txt);
        overlay.overlayButtonPressed = false;

        overlay.overlayButton.gameObject.SetActive(true);

        while (!overlay.overlayButtonPressed)
        {
            yield return null;
        }

        overlay.overlayButton.gameObject.SetActive(false);
        overlay.HideFocus();

        blockCharacterSelection = false;
    }

    /// <summary>
    /// Shows the tap-to-attack prompt at pos with txt, optionally points the player at one class,
    /// and waits for a tap. Both class parameters use -10, or any value of 0 or less, for "none".
    /// The wait ends only when a tapped character's class ID equals lockSelectionClassID, so a call
    /// that should end needs a lockClassID above 0. The lock is reset to -10 afterwards.
    /// </summary>
    private IEnumerator Battle_TapToAttackWait(Vector2 pos, string txt, int forceSelectClassID = -10, int lockClassID = -10)
    {
        overlay.tapToAttack.SetActive(true);
        overlay.tapToAttack.GetComponent<RectTransform>().anchoredPosition = pos;
        ZoopAnimation.StartZoop(overlay.zoopTapToAttack.gameObject, true);
        overlay.zoopTapToAttack.gameObject.GetComponentInChildren<Text>().text = txt;
        bool firstTap = false;

        // forceSelectClassID searches heroes first and then every enemy wave, and keeps the first
        // match. That character is clicked only when some character has the turn and it is not
        // already the skill target, so it is never clicked twice.
        if (forceSelectClassID > 0)
        {
            BattleCharacter fChar = null;
            foreach (BattleCharacter item in BattleManager.Instance().characterManager.heroes.Values)
            {
                if (item.character.classID == forceSelectClassID)
                {
                    fChar = item;
                    break;
                }
            }
            if (fChar == null)
            {
                foreach (Dictionary<int, BattleCharacter> item2 in BattleManager.Instance().characterManager.enemies.Values)
                {
                    List<BattleCharacter> enemyBCharList = item2.Values.ToList();
                    foreach (BattleCharacter item3 in enemyBCharList)
                    {
                        if (item3.character.classID == forceSelectClassID)
                        {
                            fChar = item3;
                            break;
                        }
                    }
                }
            }
            if (fChar != null)
            {
                blockCharacterSelection = false;
                if ((BattleManager.Instance().characterTurnManager.activeCharacter != null) && (BattleManager.Instance().skillManager.m_TargetedCharacter != fChar))
                {
                    BattleManager.Instance().charClicked(fChar);
                }
            }
        }
        if (lockClassID > 0)
        {
            lockSelectionClassID = lockClassID;
        }
        // The delegate is stored in a variable so exactly the same instance can be removed from
        // onCharacterTapped when the wait ends.
        BattleManager.characterTapped tapCallback = null;
        tapCallback = delegate (BattleCharacter target)
        {
            if (target.character.classID == lockSelectionClassID)
            {
                firstTap = true;
            }
        };

        BattleManager.onCharacterTapped += tapCallback;

        blockCharacterSelection = false;
        yield return new WaitForEndOfFrame();
        while (!firstTap)
        {
            // Any mouse release while waiting hides the focus highlight; the tap prompt stays
            // until the wait ends.
            if (Input.GetMouseButtonUp(0))
            {
                overlay.HideFocus();
            }
            yield return null;
        }

        BattleManager.onCharacterTapped -= tapCallback;
        overlay.tapToAttack.SetActive(false);
        lockSelectionClassID = -10;
    }

    /// <summary>
    /// Restricts the skill panel until it reports tutorialSkillSelected. With skillIndex 1, button
    /// 0 is disabled and greyed; any other value disables button 1 instead. The glow always goes on
    /// button 1's icon, whatever skillIndex is. The disabling, the hidden selection indicator and
    /// the popup are reapplied every frame while waiting.
    /// </summary>
    private IEnumerator Battle_ForceSkillSelect(int skillIndex, string txtHead, string txtBody)
    {
        ZoopAnimation.StartZoop(overlay.zoopUseAoe.gameObject, true);

        blockCharacterSelection = true;
        BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected = false;

        overlay.zoopUseAoeTextHead.text = txtHead;
        overlay.zoopUseAoeTextBody.text = txtBody;

        GameObject targetGo = BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].mIconMask.gameObject;

        CreateGlowAndArrowHighlight(true, targetGo.gameObject, null);

        while (!BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected)
        {
            if (BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[(skillIndex == 1) ? (0) : (1)] != null)
            {
                BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[(skillIndex == 1) ? (0) : (1)].interactable = false;
                BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[(skillIndex == 1) ? (0) : (1)].GetComponentInChildren<UIDesaturater>().SetGreyscaled(true);
                BattleUIManager.Instance().skillSelectionPanel.mSelectionIndicator.gameObject.SetActive(false);
            }
            if (!overlay.zoopUseAoe.gameObject.activeInHierarchy)
            {
                overlay.zoopUseAoe.gameObject.SetActive(true);
            }
            yield return null;
        }
        blockCharacterSelection = false;
        overlay.zoopUseAoe.gameObject.SetActive(false);
        ClearTutorialIndicators();
    }

    /// <summary>
    /// targetWave counts from 1: the first loop ends when currentWave + 1 equals it, so
    /// WaitForBattleWave(1) matches currentWave 0. It also waits while no BattleManager exists, and
    /// afterwards while the battle is in its TRANSITION state. The test is equality, so a battle
    /// already past targetWave keeps it waiting.
    /// </summary>
    private IEnumerator WaitForBattleWave(int targetWave)
    {
        while (BattleManager.Instance() == null || BattleManager.Instance().currentWave + 1 != targetWave)
        {
            yield return null;
        }

        while (BattleManager.GetCurrentState() == BattleManager.BattleState.TRANSITION)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs the interaction named by step.specialAction. An empty name returns at once, and an
    /// unknown name is logged as an error. Most branches enable or highlight one element, poll
    /// every frame until a menu opens or a flag flips, and then return. The speech and
    /// waitForAction step types call it, and waitForAction clears indicators afterwards.
    /// </summary>
    private IEnumerator SpecialAction(TutorialStep step)
    {
        if (Str.IsEmpty(step.specialAction))
        {
            yield break;
        }

        Debug.LogWarning("[tutorial] starting special action: " + step.specialAction);

        // Summon-related actions (and any action of a summon-type step) are skipped entirely when
        // the user has no items in category 4.
        if (step.specialAction == "enableSummonerMenu" || step.specialAction == "clickSummoner" || step.type == "summon" || step.specialAction == "dragKey")
        {
            //skip summon tutorials intended for earlier users
            if (BlitzHelper.currentUser.GetItemCategoryCount(4) <= 0)
            {
                yield break;
            }
        }

        if (Str.Equals(step.specialAction, "focusGradient"))
        {
            // Focuses the overlay on the anchors from the step's tip arrow data and waits for the
            // overlay button. The pressed flag is reset first, so an earlier press cannot end it.
            overlay.Focus(step.tipArrowData.arrowAnchorPos, step.tipArrowData.arrowAnchorMin, step.tipArrowData.arrowAnchorMax, step.tipArrowData.arrowAnchorPivot, step.tipArrowData.scale);
            overlay.overlayButtonPressed = false;
            overlay.overlayButton.gameObject.SetActive(true);
            while (!overlay.overlayButtonPressed)
            {
                yield return null;
            }
            overlay.overlayButton.gameObject.SetActive(false);
            overlay.HideFocus();
        }

        else if (step.specialAction.StartsWith("waitWave"))
        {
            // The wave number is the last character of the action name, so "waitWave2" waits for
            // wave 2. Only 0 to 9 can be expressed, and a name ending in a non-digit makes
            // Convert.ToInt32 throw.
            int wave = Convert.ToInt32(step.specialAction.Substring(step.specialAction.Length - 1, 1));
            yield return WaitForBattleWave(wave);
        }
        else if (step.specialAction == "petTutorial_openPets")
        {
            // The pet steps end without any prompt when any unit already has an active pet,
            // clearing the overlay's required target first.
            bool userHasPet = false;

            //if user already has pet, abort tut
            foreach (Character cs in BlitzHelper.currentUser.units.Values)
            {
                if (cs.activePet != null)
                    userHasPet = true;
            }
            if (userHasPet == true)
            {
                overlay.ClearUITutorialRequiredTarget();
                yield break;
            }

            // Only the pets tab button accepts input. The wait polls by object name until the tab
            // exists, highlights it, and then waits until the pets submenu object appears.
            UITutorialType[] allowRankupButtons = { UITutorialType.HeroMenu_PetsButton };
            overlay.SetAllowedButtons(allowRankupButtons);

            GameObject targetGo = null;

            while (targetGo == null)
            {
                targetGo = GameObject.Find("But_Tab5Pets");
                yield return null;
            }

            CreateGlowAndArrowHighlight(true, targetGo, step.tipArrowData);
            UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_PetsButton);


            GameObject targetGoPets = null;
            while (targetGoPets == null)
            {
                targetGoPets = GameObject.Find("Submenu_Pets");
                yield return null;
            }
            overlay.ClearUITutorialRequiredTarget();
        }
        else if (step.specialAction == "petTutorial_selectPet")
        {
            bool userHasPet = false;

            //if user already has pet, abort tut
            foreach (Character cs in BlitzHelper.currentUser.units.Values)
            {
                if (cs.activePet != null)
                    userHasPet = true;
            }
            if (userHasPet == true)
            {
                overlay.ClearUITutorialRequiredTarget();
                yield break;
            }

            // The glow goes on the object named by step.glowFocus. The step ends when an object
            // named "EquipButtonBG" exists, which is how the pet detail screen is detected.
            GameObject targetGo = GameObject.Find(step.glowFocus);

            CreateGlowAndArrowHighlight(true, targetGo, step.tipArrowData);

            UITutorialType[] allowPetListButton = { UITutorialType.Village_PetListItemButton };
            overlay.SetAllowedButtons(allowPetListButton);

            GameObject targetGoPetEquip = null;
            while (targetGoPetEquip == null)
            {
                targetGoPetEquip = GameObject.Find("EquipButtonBG");
                yield return null;
            }
            overlay.ClearUITutorialRequiredTarget();
        }
        else if (step.specialAction == "petTutorial_equipPet")
        {
            bool userHasPet = false;

            //if user already has pet, abort tut
            foreach (Character cs in BlitzHelper.currentUser.units.Values)
            {
                if (cs.activePet != null)
                    userHasPet = true;
            }
            if (userHasPet == true)
            {
                overlay.ClearUITutorialRequiredTarget();
                yield break;
            }



            // Both the submenu and its equip button must exist before the submenu's equip target
            // is highlighted. The step ends when an "UpgradeButtonBG" object appears, that is,
            // once the pet is equipped.
            GameObject targetGoPets = null;
            while (targetGoPets == null)
            {
                targetGoPets = GameObject.Find("Submenu_Pets");
                yield return null;
            }
            GameObject targetGoPetEquip = null;
            while (targetGoPetEquip == null)
            {
                targetGoPetEquip = GameObject.Find("EquipButtonBG");
                yield return null;
            }

            CreateGlowAndArrowHighlight(true, targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip, step.tipArrowData);

            UITutorialType[] allowPetEquipButton = { UITutorialType.Village_PetEquipButton };
            UIStateHelper_SetActiveForStep(UITutorialType.Village_PetEquipButton);
            overlay.SetAllowedButtons(allowPetEquipButton);

            GameObject targetGoPetUpgrade = null;
            while (targetGoPetUpgrade == null)
            {
                targetGoPetUpgrade = GameObject.Find("UpgradeButtonBG");
                yield return null;
            }

            ClearTutorialIndicators();
            overlay.ClearUITutorialRequiredTarget();
        }
        else if (step.specialAction == "petTutorial_upgradePet")
        {
            // Gives up silently if the pets submenu does not appear within about 2 seconds: safety
            // drops by each frame's Time.deltaTime, so at 60 frames per second that is about 120
            // frames.
            GameObject targetGoPets = null;
            float safety = 2;
            while (targetGoPets == null)
            {
                targetGoPets = GameObject.Find("Submenu_Pets");
                safety -= Time.deltaTime;
                if (safety < 0)
                    yield break;
                yield return null;
            }

            CreateGlowAndArrowHighlight(true, targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetEquip, step.tipArrowData);

            UITutorialType[] allowPetEquipButton = { UITutorialType.Village_PetEquipButton };

            UIStateHelper_SetActiveForStep(UITutorialType.Village_PetUpgradeButton);
            overlay.SetAllowedButtons(allowPetEquipButton);


            GameObject targetGoPetUpgrade = null;
            while (targetGoPetUpgrade == null)
            {
                targetGoPetUpgrade = GameObject.Find("UpgradeButtonBG");
                yield return null;
            }

            CreateGlowAndArrowHighlight(true, targetGoPets.GetComponent<submenu_Pets>().petInfo.tutorialTargetUpgrade, step.tipArrowData);

            UITutorialType[] allowPetUpgradeButton = { UITutorialType.Village_PetUpgradeButton };
            overlay.SetAllowedButtons(allowPetUpgradeButton);

            // tutorialStepPetUpgraded is set outside this class. Afterwards the allowed-button
            // filter is removed, the upgrade button is locked again, and a one-second pause
            // follows.
            while (!tutorialStepPetUpgraded)
            {
                yield return null;
            }

            overlay.SetAllowedButtons(null);
            ClearTutorialIndicators();
            overlay.ClearUITutorialRequiredTarget();
            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_PetUpgradeButton, false, true);

            yield return new WaitForSeconds(1.0f);
        }
        else if (step.specialAction == "closeHeroMenu")
        {
            if (VillageManager.TryGetMenu<menu_HeroCollections>() != null)
                VillageManager.TryGetMenu<menu_HeroCollections>().CloseMenu();
            yield return new WaitForSeconds(0.5f);
        }
        else if (step.specialAction == "dragHero_MapFourthSlot")
        {
            // Skipped for users with fewer than 4 units, since there is nothing to drag into a
            // fourth slot.
            if (BlitzHelper.currentUser.units.Count < 4)
            {
                yield break;
            }

            subMenu_HeroPicker heroPicker = null;

            // The fight button stays disabled while the picker waits for the drag.
            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false);

            while (heroPicker == null)
            {
                heroPicker = GameObject.FindObjectOfType<subMenu_HeroPicker>();
                yield return null;
            }

            heroPicker.SetTutorialLock_FourthSlot();

            easyHeroPanelDrag = true;
            overlay.dragHero_MapFourthSlot.SetActive(true);
            while (!heroPicker.tutorialFourthSlotDone)
            {
                yield return null;
            }
            easyHeroPanelDrag = false;
            overlay.dragHero_MapFourthSlot.SetActive(false);
        }
        else if (step.specialAction == "dragHero_Map")
        {
            // The fight button is disabled until the picker reports its tutorial slot filled. It
            // is then enabled, the picker is locked to fighting, and the step lasts until the game
            // is in the battle state.
            subMenu_HeroPicker heroPicker = null;

            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, false);

            while (heroPicker == null)
            {
                heroPicker = GameObject.FindObjectOfType<subMenu_HeroPicker>();
                yield return null;
            }

            heroPicker.SetTutorialLock();

            easyHeroPanelDrag = true;
            overlay.dragHero_Map.SetActive(true);
            while (!heroPicker.tutorialSlotDone)
            {
                yield return null;
            }

            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, true, true);

            easyHeroPanelDrag = false;
            overlay.dragHero_Map.SetActive(false);

            heroPicker.SetTutorialFightLock();

            while (GameStateManager.GetGameState() != GameState.Battle)
            {
                yield return null;
            }
        }
        else if (step.specialAction == "dragHero_SideQuest")
        {
            submenu_sideQuestTeamSelect heroPicker = null;

            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, false);

            while (heroPicker == null)
            {
                heroPicker = GameObject.FindObjectOfType<submenu_sideQuestTeamSelect>();
                yield return null;
            }

            overlay.dragHero_SideQuest.SetActive(true);
            // Waits until the team's second slot (index 1) holds a unit. The drag hint is hidden
            // while the mouse button is held and shown again when it is released.
            while (heroPicker.m_SelectedUnits[1] == submenu_sideQuestTeamSelect.INVALID_ID)
            {
                if (Input.GetMouseButton(0))
                    overlay.dragHero_SideQuest.SetActive(false);
                else
                    overlay.dragHero_SideQuest.SetActive(true);
                yield return null;
            }
            overlay.dragHero_SideQuest.SetActive(false);

            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, true, true);
        }
        else if (step.specialAction == "waitForBattleStart")
        {
            while (GameStateManager.GetGameState() != GameState.Battle)
            {
                yield return null;
            }
        }
        else if (step.specialAction == "clickMap")
        {
            while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
            {
                yield return null;
            }
        }
        else if (step.specialAction == "clickHeroButton")
        {
            VillageManager.Instance.CloseAllMenus();
            while (VillageManager.Instance.m_ButtonHeroes == null || !VillageManager.Instance.m_ButtonHeroes.IsActive() || (VillageManager.TryGetMenu<menu_Pvp>() != null))
            {
                yield return null;
            }
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonShop, false);

            if (introTutorialCamera != null)
            {
                Destroy(introTutorialCamera.gameObject);
            }
            while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroGrid))
            {
                yield return null;
            }
            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
            VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, delegate (menu_HeroCollections menu)
            {
                menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID(86).unitID);
            });
        }
        else if (step.specialAction == "clickSilverKey")
        {
            // Waits for the shop and then for its buy confirmation window, puts that window in
            // tutorial mode, and highlights its buy button with fixed arrow settings. After the
            // press it waits for the shop's key-bought flag and a 1.2 second pause, then closes
            // the shop.
            menu_Shop aShop = null;
            while (aShop == null)
            {
                aShop = VillageManager.TryGetMenu<menu_Shop>();
                yield return null;
            }
            menu_ShopBuyConfirm buyConfirmRef = null;
            while (buyConfirmRef == null)
            {
                buyConfirmRef = aShop.GetConfirmMenu();
                yield return null;
            }
            buyConfirmRef.SetupTutorialState();
            Button buyButton = buyConfirmRef.GetBuyButton();
            CreateGlowAndArrowHighlight(true, buyButton.gameObject, new TipArrowData(new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(2, -20), default(Vector2)));

            while (!buyConfirmRef.tutorialButtonPressed)
            {
                yield return null;
            }
            ClearTutorialIndicators();
            while (!aShop.tutorialKeyBought)
            {
                yield return null;
            }
            yield return new WaitForSeconds(1.2f);
            aShop.CloseMenu();
        }
        else if (step.specialAction == "clickHero")
        {
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);

            while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection))
            {
                yield return null;
            }
        }
        else if (step.specialAction == "clickBack")
        {
            // Does nothing at the village home screen. Otherwise it shows the back prompt and
            // waits for the overlay's SpecialActionComplete event, then closes both hero menus and
            // unsubscribes the handler.
            if (VillageManager.Instance.AtVillageHome())
            {
                yield break;
            }
            overlay.specialActionBack.SetActive(true);

            bool backClicked = false;

            IntroTutorialOverlay.OnSpecialActionComplete backCallback = delegate
            {
                backClicked = true;
            };

            overlay.SpecialActionComplete += backCallback;

            while (!backClicked)
            {
                yield return null;
            }

            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroGrid);
            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);

            overlay.SpecialActionComplete -= backCallback;
        }
        else if (step.specialAction == "clickSkill")
        {
            menu_HeroCollections heromenuRef = null;
            while (heromenuRef == null)
            {
                heromenuRef = VillageManager.TryGetMenu<menu_HeroCollections>();
                yield return null;
            }
            UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_SkillsButton);
            // These steps glow and point through UITutorialStateManager instead of
            // CreateGlowAndArrowHighlight, so they turn glow and arrow off themselves once the
            // target menu opens.
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_SkillsButton, true);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_SkillsButton, true, step.tipArrowData.arrowText);
            while (!heromenuRef.IsSkillMenuOpen())
            {
                yield return null;
            }
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_SkillsButton, false);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_SkillsButton, false);
        }
        else if (step.specialAction == "clickXP")
        {
            menu_HeroCollections heroCollection = VillageManager.Instance.GetMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection);
            UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_ExpMenuButton);

            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_ExpMenuButton, true);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_ExpMenuButton, true, step.tipArrowData.arrowText);
            while (!heroCollection.IsXPItemMenuOpen())
            {
                yield return null;
            }
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_ExpMenuButton, false);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_ExpMenuButton, false);
        }
        else if (step.specialAction == "applyXP")
        {
            // Skipped when the user has no items in category 9. XP use is detected by summing
            // displayExp over all units before and on each frame after. Any change to the total
            // ends the wait. Example: units at 100 and 250 give 350; applying a 50 XP item gives
            // 400 and ends the loop. A 4 second pause follows.
            if (BlitzHelper.currentUser.GetItemCategoryCount(9) <= 0)
            {
                yield break;
            }
            int startingTotalHeroXP = 0;
            foreach (KeyValuePair<int, Character> item in BlitzHelper.currentUser.units)
            {
                startingTotalHeroXP += item.Value.displayExp;
            }

            UIStateHelper_SetActiveForStep(UITutorialType.HeroMenu_UseExpButton);
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, true);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, true, step.tipArrowData.arrowText);

            int currentTotalHeroXP = 0;
            do
            {
                currentTotalHeroXP = 0;
                foreach (KeyValuePair<int, Character> item2 in BlitzHelper.currentUser.units)
                {
                    currentTotalHeroXP += item2.Value.displayExp;
                }
                yield return null;
            }
            while (currentTotalHeroXP == startingTotalHeroXP);

            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.HeroMenu_UseExpButton, false);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.HeroMenu_UseExpButton, false);

            yield return new WaitForSeconds(4f);
        }
        else if (step.specialAction == "closeXpMenu")
        {
            VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
        }
        else if (step.specialAction == "clickSummoner")
        {
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonSummon);

            // The summon portal effect plays only when a SummonPortalBehaviour is in the scene.
            // The step waits until the summoner menu exists.
            if (FindObjectOfType<SummonPortalBehaviour>() != null)
            {
                FindObjectOfType<SummonPortalBehaviour>().TutorialShowFx();
            }

            CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonSummon.gameObject, step.tipArrowData);
            while (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
            {
                yield return null;
            }
            Debug.LogWarning("summoner clicked");
        }
        else if (step.specialAction == "showPotion")
        {
            overlay.potion.SetActive(true);
        }
        else if (step.specialAction == "givePotion")
        {
            // Asks the server to add one of item 453 and hides the potion shown by showPotion. No
            // reply is awaited.
            ServerManager.Instance.SendMSG_addItem(453, 1, false, null);
            overlay.potion.SetActive(false);
        }
        else if (step.specialAction == "forceMapLocationCaer1")
        {
            // Saved map choices are overwritten so the map opens on location 1, mission 0.
            PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 1);
            PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
        }
        else if (step.specialAction == "realClickMap")
        {
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
            menu_Map mmap = null;
            while (mmap == null)
            {
                mmap = VillageManager.TryGetMenu<menu_Map>();
                yield return null;
            }
        }
        else if (step.specialAction == "realClickQuests")
        {
            bool goalCompleteResponse = false;
            int activeGoalID = 0;

            // Marks the first active quest with questID 1 as fully progressed, locally and on the
            // server, and waits for the reply. With no such quest, activeGoalID stays 0 and
            // progress for ID 0 is sent.
            for (int i = 0; i < BlitzHelper.currentUser.activeQuests.Length; i++)
            {
                if (BlitzHelper.currentUser.activeQuests[i].questID == 1)
                {
                    BlitzHelper.currentUser.activeQuests[i].progress = 1f;
                    activeGoalID = BlitzHelper.currentUser.activeQuests[i].ID;
                    break;
                }
            }

            ServerManager.Instance.SendMSG_setDailyGoalProgress(
                new ServerManager.GoalProgressObj[] { new ServerManager.GoalProgressObj(activeGoalID, 1f) },
                delegate (ServerObj_Response resp)
                {
                    goalCompleteResponse = true;
                }
                );
            while (!goalCompleteResponse)
            {
                yield return null;
            }
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonGoals);

            // The goals button gets a text label, glow and arrow until the goals menu opens. The
            // highlight then moves to the collect button, and the menu's tutorial setup runs one
            // frame later.
            PointText(ScriptLocalization.Tutorial_GOALS_OpenTheGoalsMenu.ToUpper(), new Vector2(-235, -11));
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, true);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, true, "Tutorial_GOALS_OpenTheGoalsMenu");
            menu_DailyGoalsAndAchievements dqMenu = null;
            while (dqMenu == null)
            {
                dqMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
                yield return null;
            }
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonGoals, false);
            Singleton<UITutorialStateManager>.Instance.SetIndicated(UITutorialType.Village_ButtonGoals, false);

            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonCollectGoals, true, true);
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonCollectGoals, true);

            yield return new WaitForEndOfFrame();
            dqMenu.SetupForTutorial();
            yield return new WaitForEndOfFrame();
        }
        else if (step.specialAction == "realClickStore")
        {
            CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonStore.gameObject, step.tipArrowData);
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonShop);
            while (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Shop))
            {
                yield return null;
            }
            yield return new WaitForEndOfFrame();
            menu_Shop aShop = null;
            while (aShop == null)
            {
                aShop = VillageManager.TryGetMenu<menu_Shop>();
                yield return null;
            }
            // Once the shop is open, it is switched to the keys category and flagged as a tutorial
            // shop.
            aShop.SetMenuState(menu_Shop.StoreCategory.keys);
            aShop.isTutorial = true;
        }
        else if (step.specialAction == "waitForMapUnlock")
        {
            // Waits only when the map is already open: first for its carousel, then for any island
            // unlock animation to finish.
            if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
            {
                menu_Map mapMenu = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
                while (!mapMenu.m_CarouselReady)
                {
                    yield return null;
                }

                while (menu_Map.s_PlayingIslandUnlockSequence)
                {
                    yield return null;
                }
            }
        }
        else if (step.specialAction == "selectMission")
        {
            Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapMissionSelect, true, true);
            UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);

            missionSelected = false;
            // Hero slots 1 and 2 are pre-filled in PlayerPrefs with the user's class 86 and class
            // 183 units before the map reads them.
            int timUnitID = BlitzHelper.currentUser.GetUnitByClassID(86).unitID;
            int natUnitID = BlitzHelper.currentUser.GetUnitByClassID(183).unitID;
            PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 1), timUnitID);
            PlayerPrefs.SetInt(string.Format("SelectUnitIDInSlot{0}", 2), natUnitID);

            menu_Map menuMapRef = null;

            while (menuMapRef == null)
            {
                menuMapRef = VillageManager.TryGetMenu<menu_Map>();
                if (menuMapRef == null)
                    yield return null;
            }
            // A forceMissionIndex above 0 selects that mission and locks selection. The step ends
            // when missionSelected is set elsewhere, and it unlocks selection and clears the flag
            // again.
            if (step.forceMissionIndex > 0)
            {
                menuMapRef.TutorialSetMission(step.forceMissionIndex);
                menuMapRef.TutorialLockMissionSelection();
            }
            while (!missionSelected)
            {
                yield return null;
            }
            menuMapRef.TutorialUnlockMissionSelection();
            missionSelected = false;
        }
        else if (step.specialAction == "collectReaverQuest")
        {
            submenu_DailyGoals dqMenu = null;
            while (dqMenu == null)
            {
                dqMenu = FindObjectOfType<submenu_DailyGoals>();
                yield return null;
            }
            // The collect button glow is turned off once the daily goals submenu reports the
            // tutorial goal collected.
            while (!dqMenu.TutorialGoalIsCollected)
            {
                yield return null;
            }
            Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_ButtonCollectGoals, false);
        }
        else if (step.specialAction == "leaveDailyQuests")
        {
            menu_DailyGoalsAndAchievements dqMenu = null;
            // Looks for the goals menu for about 3 seconds of frame time, waits one more second,
            // and closes it if found. A missing menu ends the action without error.
            float timeouttest = 3f;
            while (dqMenu == null)
            {
                dqMenu = VillageManager.TryGetMenu<menu_DailyGoalsAndAchievements>();
                timeouttest -= Time.deltaTime;
                if (timeouttest < 0)
                {
                    break;
                }
                yield return null;
            }
            yield return new WaitForSeconds(1f);
            if (dqMenu != null)
                dqMenu.CloseMenu();
        }
        else
        {
            Debug.LogError(string.Format("IntroTutorialManager.SpecialAction: Unknown special action {0}.", step.specialAction));
        }
    }

    /// <summary>
    /// Waits up to durationSeconds of real time, unaffected by Time.timeScale, and ends early on a
    /// fresh click. The unskippable part runs first and counts toward the total, since the start
    /// time is sampled before it. A button held when the skippable part begins must be released
    /// first, so a held press from the previous step cannot skip this one. Example: duration 5 and
    /// unskippable 2: nothing ends it before 2 seconds, a click at 3 seconds ends it, and with no
    /// click it ends at 5 seconds.
    /// </summary>
    private IEnumerator SkippableWait(float durationSeconds, float nonSkipableDuration = 0f)
    {
        float time = Time.realtimeSinceStartup;

        if (nonSkipableDuration > 0)
        {
            yield return new WaitForSecondsRealtime(nonSkipableDuration);
        }

        while (Input.GetMouseButton(0) && ((Time.realtimeSinceStartup - time) < durationSeconds))
        {
            yield return null;
        }

        while (!Input.GetMouseButtonDown(0) && ((Time.realtimeSinceStartup - time) < durationSeconds))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs one step by switching on its type string. Before the switch it applies the step's
    /// safe-zone setting, its allowed-button list when present, and every UI type it asks to
    /// enable. Each case either acts at once or polls every frame until a game condition holds.
    /// Start and DoConditionalTutorial wait for it before the next step. Unknown non-empty types
    /// are logged, and an empty type does nothing.
    /// </summary>
    private IEnumerator DoTutorialStep(TutorialStep step)
    {
        Debug.Log("IntroTutorialManager.DoTutorialStep() " + step.name + " " + step.type);
        debugMostRecentStep = step.name + " " + step.type;

        overlay.SetUseSafeZone(step.useSafeZone);
        if (step.allowedUIButtons != null)
        {
            overlay.SetAllowedButtons(step.allowedUIButtons);
        }
        if (step.enabledUITypes != null)
        {
            for (int i = 0; i < step.enabledUITypes.Length; i++)
            {
                Singleton<UITutorialStateManager>.Instance.SetEnabled(step.enabledUITypes[i], true, true);
            }
        }

        switch (step.type)
        {
            case "preventSleepTimeout":
                // Keeps the device screen awake during long unattended parts; a later
                // reenableSleepTimeout step hands control back to the system setting.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                Debug.Log("Sleep Timeout Disabled");
                break;

            case "reenableSleepTimeout":
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                Debug.Log("Sleep Timeout Re-enabled");
                break;

            case "enterCheckpoint":
                // A key is awarded only for checkpoints beyond the saved progress, so replaying
                // earlier checkpoints sends nothing. Example: with savedIntroProgress 3, the
                // fourth enterCheckpoint makes checkpointsCleared 4 and awards checkpoint 4's key.
                checkpointsCleared++;
                if (this.savedIntroProgress < checkpointsCleared)
                    GiveCheckpointKey(checkpointsCleared);
                inCheckpoint = true;
                break;

            case "leaveCheckpoint":
                inCheckpoint = false;

                if (background != null)
                {
                    if (background.gameObject.activeInHierarchy)
                    {
                        background.gameObject.SetActive(false);
                    }
                }

                // When this is the checkpoint the user resumed at (and not the first), the black
                // cover that Start raised is removed if it is still more than half opaque.
                if (checkpointsCleared > 1 && this.savedIntroProgress == checkpointsCleared)
                {
                    if (overlay.blackCover.color.a > 0.5f)
                        overlay.blackCover.gameObject.SetActive(false);
                }
                break;

            case "selectUserName":
                // The HUD is hidden while the account name menu is open. Any callback from the
                // name change ends the wait, whatever its result, and the HUD is shown again.
                bool nameSelected = false;
                VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
                VillageManager.Instance.SetBottomVisible(false);

                VillageManager.Instance.OpenMenu<menu_AccountName>(VillageManager.MenuType.Menu_AccountName, delegate (menu_AccountName menu)
                {
                    menu.Setup(false);
                    menu.SetNameChangeCallback(delegate (bool resp)
                    {
                        Debug.Log("name selected!");
                        nameSelected = true;
                    });
                });
                while (!nameSelected)
                {
                    yield return null;
                }

                VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false, false, false);
                VillageManager.Instance.SetBottomVisible(true);
                break;

            case "prefab screen":
                // The prefab's asset bundle is requested only if it is not yet loaded, and a
                // missing bundle name is logged. The step then waits until the bundle reports
                // loaded before using the prefab.
                if (!DMBundleUtil.IsAssetsBundleLoaded(step.prefab))
                {
                    if (!DMBundleUtil.LoadBundleForAsset(step.prefab))
                    {
                        Debug.LogWarningFormat("COULD NOT FIND BUNDLE NAME FOR ASSET {0}", step.prefab);
                    }
                }

                while (!DMBundleUtil.IsAssetsBundleLoaded(step.prefab))
                {
                    yield return null;
                }

                // Audio receives whether the previous prefab screen was skipped; m_wasStepSkipped
                // is updated after this call.
                Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.INTRO, step.prefab.ToLower(), m_wasStepSkipped);
                tutorialPrefabScreen.Setup(step.prefab, step.prefabScale, step.texts, step.prefabTimescale);
                tutorialPrefabScreen.gameObject.SetActive(true);

                List<UITutorialLabel> labels = new List<UITutorialLabel>();
                if (step.labels != null)
                {
                    foreach (TutorialLabelData labelData in step.labels)
                    {
                        // Labels are created over the fullscreen parent and destroyed once the
                        // wait below ends.
                        labels.Add(UITutorialLabel.StartTutorialLabel(overlay.labelPrefab, overlay.m_FullscreenParent, labelData));
                    }
                }

                overlay.blackCover.gameObject.SetActive(false);

                // A "clearLoad" special action on this type removes the big loading screen once
                // the prefab is up.
                if (step.specialAction == "clearLoad")
                {
                    Singleton<LoadingManager>.Instance.HideBigLoad(false);
                }

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false);

                // Consumes the fade queued by the intro battle: the black cover is shown again and
                // faded to transparent over queuedFadeInDuration before the timed wait starts.
                if (shouldFadeIn)
                {
                    shouldFadeIn = false;
                    overlay.blackCover.gameObject.SetActive(true);
                    yield return overlay.FadeOverlay(0f, queuedFadeInDuration);
                }

                float beginStepTime = Time.realtimeSinceStartup;

                m_wasStepSkipped = false;
                // Duration and unskippable time are both multiplied by TutorialData.timescale.
                // Example: duration 6 with timescale 0.5 waits 3 seconds, and a click at 1.2
                // seconds ends it early, which marks the step skipped below.
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale, step.nonSkipableDuration * TutorialData.Instance.timescale);

                if (Time.realtimeSinceStartup - beginStepTime < step.duration * TutorialData.Instance.timescale)
                {
                    m_wasStepSkipped = true; //CRITICAL - must skip out of this prefab delay early and let the steps below it run to completion if the user skips early
                }

                foreach (var label in labels)
                {
                    if (label != null)
                        Destroy(label.gameObject);
                }

                // blackoutAfter leaves a black cover for the next step to lift; otherwise the
                // cover is removed.
                if (step.blackoutAfter)
                {
                    overlay.SetOverlayBlack();
                    overlay.blackCover.gameObject.SetActive(true);
                }
                else
                {
                    overlay.blackCover.gameObject.SetActive(false);
                }
                break;

            case "transition":
                // The black cover is raised only when the overlay object itself is inactive. The
                // scene camera is taken from Camera.main if not known, and switched off and on
                // again so it renders. The overlay then fades to transparent over half the scaled
                // duration.
                if (!overlay.gameObject.activeSelf)
                {
                    overlay.blackCover.gameObject.SetActive(true);
                    overlay.SetOverlayBlack();
                }

                tutorialPrefabScreen.gameObject.SetActive(false);

                if (sceneCam == null)
                {
                    sceneCam = Camera.main;
                }
                if (sceneCam != null)
                {
                    sceneCam.enabled = false;
                    sceneCam.enabled = true;
                }
                else
                {
                    Debug.LogError("TutorialManager.DoTutorialStep() In step 'transition' sceneCam is null, is this bad?");
                }

                tutorialPrefabScreen.gameObject.SetActive(false);
                background.gameObject.SetActive(false);

                yield return overlay.FadeOverlay(0f, step.duration * 0.5f * TutorialData.Instance.timescale);
                overlay.blackCover.gameObject.SetActive(false);
                break;

            case "load_battle":
                tutorialPrefabScreen.gameObject.SetActive(false);

                // Loading counts as complete only when a BattleManager exists and reports
                // loadingComplete. The big loading screen is shown only if that is not yet the
                // case, and the scene camera is enabled once loading completes.
                Func<bool> isLoadingComplete = () => BattleManager.Instance() != null && BattleManager.Instance().loadingComplete;

                if (!isLoadingComplete())
                    Singleton<LoadingManager>.Instance.ShowBigLoad(null, 0, null, GameState.Battle, GameMode.Story);

                while (!isLoadingComplete())
                    yield return null;

                if (sceneCam == null)
                {
                    sceneCam = Camera.main;
                }
                if (sceneCam != null)
                {
                    sceneCam.enabled = true;
                }
                else
                {
                    Debug.LogError("TutorialManager.DoTutorialStep() In step 'load_battle' sceneCam is null, is this bad?");
                }
                break;

            // Plays the scripted first battle. The skip button stays clickable but fully
            // transparent; pressing it ends the battle as a win and bypasses the remaining waits.
            // After wave 1 any tap ends the first prompt. Unless skipped, wave 2 then walks the
            // player through skill 1 on an enemy. After the battle the screen fades to black, the
            // prefab screen returns, a fade-in is queued for the next prefab screen, and
            // LoadVillage starts.
            case "introBattle":
                IntroTutorialManager.isIntroBattle = true;
                IntroTutorialManager.isIntroBattleReady = true;
                tutorialPrefabScreen.UnloadTextures();
                blockCharacterSelection = true;

                overlay.blackCover.gameObject.SetActive(false);

                Singleton<LoadingManager>.Instance.HideBigLoad(false);

                skipClicked = false;
                // Alpha 0 on every renderer under the skip button hides it without deactivating
                // it, so it still takes clicks.
                overlay.skipButton.transform.ApplyRecursively((t) => t.GetComponent<CanvasRenderer>().SetAlpha(0f));
                overlay.skipButton.onClick.AddListener(() =>
                {
                    skipClicked = true;
                    BattleManager.Instance().EndBattle(true);
                });
                // The one-second pause after wave 1 is dropped when the battle was skipped.
                yield return WaitForBattleWave(1);

                if (!skipClicked)
                {
                    yield return new WaitForSeconds(1);
                }

                overlay.tapToAttack.SetActive(true);
                ZoopAnimation.StartZoop(overlay.zoopTapToAttack.gameObject, true);

                bool firstTap = false;

                BattleManager.characterTapped targetCallback = null;
                targetCallback = delegate (BattleCharacter target)
                {
                    firstTap = true;
                };

                BattleManager.onCharacterTapped += targetCallback;

                IntroTutorialManager.blockCharacterSelection = false;

                while (!firstTap)
                {
                    yield return null;
                }

                BattleManager.onCharacterTapped -= targetCallback;
                overlay.tapToAttack.SetActive(false);


                bool battleOver = false;

                // The battle-over handler is subscribed before the wave 2 section, so a battle
                // that ends during that section is not missed.
                BattleManager.battleOver battleOverCallback = delegate
                {
                    battleOver = true;
                };

                BattleManager.onBattleOver += battleOverCallback;

                overlay.tapToAttack.SetActive(false);

                if (!skipClicked)
                {
                    IntroTutorialManager.blockCharacterSelection = true;

                    yield return WaitForBattleWave(2);
                    yield return new WaitForSeconds(0.5f);

                    overlay.SelectEnemiesArrows.SetActive(true);

                    bool nmyTap = false;
                    BattleManager.characterTapped nmyCallback = delegate (BattleCharacter target)
                    {
                        // Tapping an enemy makes it the skill target and counts as the selection
                        // below.
                        BattleManager.Instance().skillManager.m_TargetedCharacter = target;
                        nmyTap = true;
                    };

                    BattleManager.onCharacterTapped += nmyCallback;

                    // Skill 0 is made non-interactable before the highlight on skill 1. It stays
                    // so every frame while waiting and is restored after the section.
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;

                    IntroTutorialManager.blockCharacterSelection = false;

                    if (skipClicked == false)
                    {
                        CreateGlowAndArrowHighlight(true, BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].mIconMask.gameObject);

                        if (BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0] != null)
                        {
                            BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;
                            if (BattleUIManager.Instance().skillSelectionPanel.mSelectionIndicator != null)
                            {
                                BattleUIManager.Instance().skillSelectionPanel.mSelectionIndicator.gameObject.SetActive(false);
                            }
                        }

                        BattleUIManager.Instance().tutorialSkillSelect(1);

                        BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected = false;
                        // The loop ends on the panel's own selection flag, or on any character
                        // tap, because nmyTap forces that flag. A skip click also ends it.
                        while (!BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected && skipClicked == false)
                        {
                            BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = false;
                            if (nmyTap)
                            {
                                BattleUIManager.Instance().skillSelectionPanel.tutorialSkillSelected = true;
                            }
                            yield return null;
                        }
                        ClearTutorialIndicators();
                    }

                    BattleManager.onCharacterTapped -= nmyCallback;
                    overlay.SelectEnemiesArrows.SetActive(false);
                    IntroTutorialManager.blockCharacterSelection = false;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[0].interactable = true;
                }

                while (!battleOver && skipClicked == false)
                {
                    yield return null;
                }

                BattleManager.onBattleOver -= battleOverCallback;

                overlay.blackCover.gameObject.SetActive(true);
                // Fades to black over half the scaled duration before the prefab screen and
                // background return behind the cover.
                yield return overlay.FadeOverlay(1f, step.duration * 0.5f * TutorialData.Instance.timescale);
                tutorialPrefabScreen.gameObject.SetActive(true);
                background.gameObject.SetActive(true);

                overlay.skipButton.transform.ApplyRecursively((t) => t.GetComponent<CanvasRenderer>().SetAlpha(0f));
                overlay.skipButton.gameObject.SetActive(false);

                if (sceneCam != null)
                {
                    sceneCam.enabled = false;
                }
                else
                {
                    Debug.LogError("TutorialManager.DoTutorialStep() In step 'introBattle' sceneCam is null, is this bad?");
                }

                // The fade back in is queued for the next prefab screen step rather than run here,
                // using the same half-duration.
                shouldFadeIn = true;
                queuedFadeInDuration = step.duration * 0.5f * TutorialData.Instance.timescale;

                IntroTutorialManager.blockCharacterSelection = false;

                // LoadVillage runs as its own coroutine, so this step ends at once; a later
                // waitForVillage step waits for the scene.
                StartCoroutine(LoadVillage());

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Combat_HeroInfo, true);
                break;

            case "waitForVillage":

                // The big loading screen is shown only when the village is not ready and the game
                // is not in battle. The step then waits for the village state and for
                // VillageManager to be ready, and switches audio to the village state.
                if (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                {
                    if (GameStateManager.GetGameState() != GameState.Battle)
                    {
                        Singleton<LoadingManager>.Instance.ShowBigLoad(null, 0, null, GameState.Village, GameMode.None);
                    }
                }

                while (GameStateManager.GetGameState() != GameState.Village)
                {
                    yield return null;
                }

                while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                {
                    yield return null;
                }

                Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.VILLAGE);

                break;

            case "waitForLevelUp":
                while (isShowingLevelUp)
                {
                    yield return null;
                }
                break;

            case "queue_battle_speech":
                // The story's battle ID is -1 here; the next battle step replaces it with its own
                // battle ID.
                DB.StoryDB.BattleStory queuedStory = new DB.StoryDB.BattleStory(-1, -1, step.storyGroup, step.storySpawnOn, -1, -1, step.story.ToArray());
                queuedBattleStories.Add(queuedStory);
                break;

            case "dragKey":
                // Shows the key drag hint, then ends at once if the user has no category 4 items.
                // Otherwise it waits for the summoner menu and starts its drag tutorial. It ends
                // when the drag is done, when the summoner menu closes, or when the user no longer
                // holds one of item 201 (the same ID as TUTORIAL_SAP_STUMBLER_KEY_ID).
                overlay.specialActionKey.SetActive(true);

                if (BlitzHelper.currentUser.GetItemCategoryCount(4) <= 0)
                {
                    yield break;
                }

                menu_HeroSummoner summoner = null;

                while (summoner == null)
                {
                    summoner = VillageManager.TryGetMenu<menu_HeroSummoner>();
                    yield return null;
                }

                summoner.DoTutorialWaitForDrag(true);

                Dictionary<int, int> keyItemDict = new Dictionary<int, int>
				{
					{201,1}
				};

                while (summoner.isDoingTutorialDrag && summoner != null)
                {
                    if (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
                    {
                        yield break;
                    }

                    if (!BlitzHelper.currentUser.HasItems(keyItemDict))
                    {
                        yield break;
                    }
                    yield return null;
                }

                overlay.specialActionKey.SetActive(false);
                break;

            case "dragKey2":
                overlay.specialActionKey2.SetActive(true);
                // Reuses the summoner variable declared in the dragKey case, which shares the
                // switch's scope. The menu is fetched by type and flagged for the second drag
                // before the wait.
                summoner = null;

                while (summoner == null)
                {
                    summoner = VillageManager.Instance.GetMenu<menu_HeroSummoner>(VillageManager.MenuType.Menu_HeroSummoner);
                    yield return null;
                }

                summoner.isTutorialCentuar = true;
                summoner.DoTutorialWaitForDrag(false);

                while (summoner.isDoingTutorialDrag)
                {
                    yield return null;
                }

                overlay.specialActionKey2.SetActive(false);
                break;

            case "speech":
                // Waits for any loading screen to finish before the speech appears. The step named
                // "Story_VillageIntro00" also turns on the village camera.
                while (Singleton<LoadingManager>.Instance != null && Singleton<LoadingManager>.Instance.IsLoading())
                {
                    yield return null;
                }
                tutorialPrefabScreen.gameObject.SetActive(false);
                DB.StoryDB.BattleStory speechStory = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                if (step.name == "Story_VillageIntro00")
                {
                    VillageManager.Instance.EnableVillageCamera();
                }
                // Without a special action, the popup reports completion through its callback, and
                // the step waits for it. With one, the popup is opened through the other overload
                // and stays up while SpecialAction runs, then is closed.
                if (string.IsNullOrEmpty(step.specialAction))
                {
                    bool storyCompleted = false;
                    PopupManager.Instance().NewStoryPopup(speechStory, delegate
                    {
                        storyCompleted = true;
                    }, step.hideBattleUI);
                    while (!storyCompleted)
                    {
                        yield return null;
                    }
                }
                else
                {
                    PopupManager.Instance().NewStoryPopup(speechStory, true, step.hideBattleUI);
                    yield return StartCoroutine(SpecialAction(step));
                    PopupManager.Instance().CloseStoryPopup();
                }
                break;

            case "WaitForFirstCutscene":
                bool cutscenePlaying = false;
                // Shows a village world-map story if StoryDB has one and waits for its callback;
                // with none, the step ends at once.
                DB.StoryDB.BattleStory villageStory = DB.StoryDB.CheckForVillageStory(DB.StoryDB.storyType.villageWorldMap);
                if (villageStory != null)
                {
                    cutscenePlaying = true;
                    PopupManager.Instance().NewStoryPopup(villageStory, delegate
                    {
                        cutscenePlaying = false;
                    }, true);
                }
                while (cutscenePlaying)
                {
                    yield return null;
                }
                break;

            case "giveFirstDefeatPotions":
                // Shows the defeat potions animation for 3.3 seconds, then sends a village craft
                // request; no reply is awaited.
                overlay.specialActionDefeatPotions.SetActive(true);
                ZoopAnimation.StartZoop(overlay.zoopDefeatPotions.gameObject, true);
                yield return new WaitForSeconds(3.3f);
                overlay.specialActionDefeatPotions.SetActive(false);
                ServerManager.Instance.SendMSG_villageCraft(38, "tut first defeat", -10, null, 1);
                break;

            case "waitForAction":
                tutorialPrefabScreen.gameObject.SetActive(false);
                // Three glowFocus names also enable their UI type for this step. The named object
                // is highlighted, or its absence is logged. The special action then runs, and
                // indicators are cleared when it returns.
                if (!Str.IsEmpty(step.glowFocus))
                {
                    if (step.glowFocus == "Butt_World")
                        UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonWorld);
                    if (step.glowFocus == "Heroes")
                        UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonHeroes);
                    if (step.glowFocus == "Butt_Shop")
                        UIStateHelper_SetActiveForStep(UITutorialType.Village_ButtonShop);

                    GameObject targetGo = GameObject.Find(step.glowFocus);

                    if (targetGo != null)
                    {
                        CreateGlowAndArrowHighlight(step.showGlow, targetGo, step.tipArrowData);
                    }
                    else
                    {
                        Debug.LogError("[TUTORIAL ERROR] Gameobject not found for tutorial step: " + step.id + " glowfocus object: " + step.glowFocus);
                    }
                }

                yield return StartCoroutine(SpecialAction(step));
                ClearTutorialIndicators();

                break;

            case "summon":
                menu_HeroSummoner summonerMenu = null;
                // Waits about 3 seconds of frame time for the summoner menu. On timeout it hides
                // the key hint and ends the step without summoning or adding the class.
                float summonTimeout = 3f;

                while (summonerMenu == null)
                {
                    summonerMenu = VillageManager.TryGetMenu<menu_HeroSummoner>();
                    summonTimeout -= Time.deltaTime;
                    if (summonTimeout < 0)
                    {
                        overlay.specialActionKey.SetActive(false);
                        yield break;
                    }
                    yield return null;
                }

                tutorialPrefabScreen.gameObject.SetActive(false);
                // Plays the summon of the step's character with its piece quantity, waits 5
                // seconds, and then adds the class to availableClasses.
                summonerMenu.SummonHero(step.character, step.heroPieceQuantity, string.Empty);
                yield return new WaitForSeconds(5f);
                availableClasses.Add(step.character.classID);
                break;

            case "summonReal":
                Debug.LogWarning("summoning");
                // Waits until the user owns a class 41 unit, then for step.duration seconds, which
                // timescale does not scale here.
                while (BlitzHelper.currentUser.GetUnitByClassID(41) == null)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(step.duration);
                break;

            case "WaitForSummonerClose":
                subMenu_SummonResult summonResult = null;
                // Looks for the summon result screen for about 0.5 seconds. If it appears, the
                // step waits until it is hidden. The summoner menu is closed and its hitbox locked
                // in either case.
                float summonResultTimeout = 0.5f;

                while (summonResult == null && summonResultTimeout >= 0)
                {
                    summonResult = FindObjectOfType<subMenu_SummonResult>();
                    summonResultTimeout -= Time.deltaTime;
                    yield return null;
                }

                UIStateHelper_SetActiveForStep(UITutorialType.Back_Button);

                while (summonResult != null && summonResult.gameObject.activeInHierarchy)
                {
                    yield return null;
                }

                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false);
                break;

            case "leaveSummoner":
                tutorialPrefabScreen.gameObject.SetActive(false);
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroSummoner);
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonSummonHitbox, false);

                // The leave steps close their menu first and then run a skippable wait scaled by
                // timescale.
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale);
                break;

            case "leaveMap":
                tutorialPrefabScreen.gameObject.SetActive(false);
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Map);
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale);
                break;

            case "leaveHeroCollection":
                tutorialPrefabScreen.gameObject.SetActive(false);
                PopupManager.Instance().CloseStoryPopup();
                VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
                yield return SkippableWait(step.duration * TutorialData.Instance.timescale);
                break;

            // Sets up and plays one scripted story battle. It shows the loading screen, fills
            // BattleInitData with map, battle, names and enemy waves, and picks the heroes. Every
            // hero gets a unit ID, then the scene is entered. Battles 105, 106, 107 and 203 get
            // extra scripted prompts. Every battle then waits for BattleManager to report it over.
            case "battle":
                Singleton<LoadingManager>.Instance.ShowBigLoad(null, -1, null, GameState.Battle, GameMode.Story);

                while (Singleton<LoadingManager>.Instance.isFading)
                {
                    yield return null;
                }
                tutorialPrefabScreen.gameObject.SetActive(false);
                PopupManager.Instance().CloseStoryPopup();
                background.gameObject.SetActive(false);
                BattleInitData.map = MapDB.getMap(step.mapID);
                BattleInitData.SetBattleID(step.battleID);
                BattleDB.BattleDBItem battle = BattleDB.GetAllBattles()[step.battleID];
                BattleInitData.levelName = battle.localizedDisplayName;
                BattleInitData.areaName = BattleDB.s_BattleZones[battle.zoneID].localizedName;

                // Every story queued by earlier queue_battle_speech steps is tied to this battle's
                // ID.
                foreach (DB.StoryDB.BattleStory item in queuedBattleStories)
                {
                    item.battleID = step.battleID;
                }

                // If we should use the player's hero picker (and side-step our clever trickery)
                if (step.useHeroPicker)
                {
                    BattleInitData.heroes = BattleInitData.heroes.Where(x => step.playerCharacters.Contains(x.id)).ToList();
                }
                // Otherwise force this mishegas: get the units from the character list
                else
                {
                    IEnumerable<Character> heroes = BlitzHelper.currentUser.units.Values.Where(x => step.playerCharacters.Contains(x.id));
                    BattleInitData.heroes = heroes.ToList();
                }

                List<Character[]> enemies = new List<Character[]>();
                foreach (KeyValuePair<int, List<Character>> e in GSBattleEnemy.GetBattleEnemies(step.battleID))
                {
                    enemies.Add(e.Value.ToArray());
                }
                BattleInitData.enemies = enemies;

                // Each hero takes the unit ID of a user unit of the same class; if several share
                // the class, the last one enumerated wins. Heroes whose class the user does not
                // own get 0, -1, -2 and so on in order. Example: two unowned heroes get 0 and -1.
                int next = 0;
                foreach (Character c in BattleInitData.heroes)
                {
                    bool isInUserList = false;
                    foreach (KeyValuePair<int, Character> pair in BlitzHelper.currentUser.units)
                    {
                        if (c.classID == pair.Value.classID)
                        {
                            c.unitID = pair.Key;
                            isInUserList = true;
                        }
                    }
                    if (!isInUserList)
                    {
                        c.unitID = next--;
                    }
                }

                // Force this since it's locked in the tutorial
                PlayerPrefs.SetInt("BattleOptions_AutoBattle", 0);

                // The battle scene is entered only when the game is not already in battle. The
                // code waits for the clear either way.
                if (GameStateManager.GetGameState() != GameState.Battle)
                {
                    PreBattleClearManager.Instance.EnterBattle();
                }

                while (!PreBattleClearManager.Instance.IsDone())
                {
                    yield return null;
                }

                Core.TimeScaleManager.SetBaseTimeScale(1f);

                // A "delayEnemies" action holds the battle start until a later startWave step
                // clears delayStart.
                BattleManager.Instance().delayStart = step.specialAction == "delayEnemies";
                BattleManager.Instance().isTutorialBattle = true;

                if (battle.ID == 105)
                {
                    DialogueManager.s_Enabled = false; //disable pip action dialogue in battle 105

                    // Battle 105 is started on the server with the chosen heroes' unit IDs, and no
                    // callback is used.
                    BattleStart.BattleStartAuthentication(step.battleID, BattleInitData.heroes.Select(c => c.unitID).ToList(), null);

                    while (CombatHelper_IsBattleScene() && !BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled)
                    {
                        yield return null;
                    }

                    // Hero crits and friendship combos are suppressed for the scripted section.
                    // The first callout marks class 277 as strong against.
                    CombatHelper_DisableHeroCrits();
                    CombatHelper_SetForcedHeroFriendshipChance(0f);
                    yield return TutorialAffinityBit(true, 277);

                    DialogueManager.s_Enabled = true;
                    yield return WaitForBattleWave(2);
                    yield return new WaitForSeconds(0.2f);

                    while (CombatHelper_IsBattleScene() && PopupManager.Instance().IsPopupActive())
                    {
                        yield return null;
                    }

                    // After wave 2 and any popups, the step waits for class 183's turn, then shows
                    // the weak callout on class 35 and sets tutorialTrueStrike. Every wait here
                    // also ends as soon as the game leaves the battle state.
                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().characterTurnManager.activeCharacter.character.classID != 183)
                    {
                        yield return null;
                    }

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().currentWave < 1)
                    {
                        Debug.LogWarning("starting group: " + BattleManager.Instance().currentWave);
                        yield return null;
                    }

                    yield return new WaitForSeconds(0.1f);

                    yield return TutorialAffinityBit(false, 35);
                    tutorialTrueStrike = true;

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().characterTurnManager.activeCharacter.character.classID == 183)
                    {
                        yield return null;
                    }


                    Debug.LogWarning("step ended");
                }
                else if (battle.ID == 106)
                {
                    // Forces a heal: it waits for class 155's turn, focuses a fixed point over the
                    // skill panel and forces skill 1. The player must then tap class 183, which is
                    // both pre-selected and required. Afterwards it restores the skill greying and
                    // descriptions, waits for wave index 2 plus 6 seconds and the end of the
                    // heroes' turn, then waits for a class 89 character in getChars(2).
                    while (CombatHelper_IsBattleScene() && !BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled)
                    {
                        yield return null;
                    }

                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 106, wave 1", 101061);

                    CombatHelper_DisableHeroCrits();
                    CombatHelper_SetForcedHeroFriendshipChance(0f);
                    hideAutoSkillDescription = true;

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().characterTurnManager.activeCharacter.character.classID != 155)
                    {
                        yield return null;
                    }

                    overlay.Focus(new Vector2(183.5f, 63f), Vector2.zero, Vector2.zero, Vector2.one * 0.5f, Vector3.one * 2.5f);
                    yield return Battle_ForceSkillSelect(1, ScriptLocalization.TXT_SCRIPTS_Tutorial_UseYourHeal, "");

                    overlay.HideFocus();
                    yield return Battle_TapToAttackWait(new Vector2(-767, 291), ScriptLocalization.TXT_SCRIPTS_Tutorial_HealNatalia, 183, 183);

                    overlay.tapToAttack.SetActive(false);
                    yield return new WaitForSeconds(3f);

                    hideAutoSkillDescription = false;
                    BattleUIManager.Instance().skillSelectionPanel.mSkillButtons[1].GetComponentInChildren<UIDesaturater>().SetGreyscaled(false);
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 106, wave 2", 101062);

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().currentWave < 2)
                    {
                        yield return null;
                    }

                    yield return new WaitForSeconds(6f);

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().isHeroesTurn)
                    {
                        yield return null;
                    }

                    while (CombatHelper_IsBattleScene() && !BattleManager.Instance().characterManager.getChars(2).Any(bc => (bc.character.classID == 89)))
                    {
                        yield return null;
                    }
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 106, wave 3", 101063);

                    // Friendship combos are forced on (value 1) once every class 89 character in
                    // getChars(2) has 8 HP or less.
                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().characterManager.getChars(2).Any(bc => (bc.character.classID == 89 && bc.character.hp > 8)))
                    {
                        yield return null;
                    }

                    CombatHelper_SetForcedHeroFriendshipChance(1f);
                }
                else if (battle.ID == 107)
                {
                    // Battle 107 only reports analytics at the start of each of its three waves.
                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 107, wave 1", 101071);

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().currentWave < 1)
                    {
                        yield return null;
                    }

                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 107, wave 2", 101072);

                    while (CombatHelper_IsBattleScene() && BattleManager.Instance().currentWave < 2)
                    {
                        yield return null;
                    }

                    Singleton<AnalyticsManager>.Instance.DoTutorialStep("battle 107, wave 3", 101073);
                }
                else if (battle.ID == 203)
                {
                    // Battle 203 unlocks the combat options button and waits for the skill panel
                    // before the general end wait.
                    Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Combat_Options, true, true);

                    while (CombatHelper_IsBattleScene() && !BattleUIManager.Instance().skillSelectionPanel.isActiveAndEnabled)
                    {
                        yield return null;
                    }
                }

                //wait for battle to end
                while (!BattleManager.IsBattleOver())
                {
                    yield return null;
                }
                // After the battle ends, the forced friendship value set by the 105 and 106
                // branches is overwritten with float.MinValue, whichever branch ran.
                CombatHelper_SetForcedHeroFriendshipChance(float.MinValue);
                break;

            case "startWave":
                // Releases the start that delayEnemies held back, and closes any open story popup.
                FindObjectOfType<BattleManager>().delayStart = false;
                PopupManager.Instance().CloseStoryPopup();
                break;

            case "hideSpeech":
                PopupManager.Instance().CloseStoryPopup();
                break;

            case "tracking":
                Singleton<AnalyticsManager>.Instance.DoTutorialStep(step.specialAction, step.stepNumber);
                break;

            case "rankupTutorial":
                // Destroys the tutorial camera and opens the hero collection on the user's class
                // 86 unit. Only the rank-up button accepts input until the menu reports
                // rankupTutDone, and a 5 second pause follows.
                if (introTutorialCamera != null)
                {
                    Destroy(introTutorialCamera.gameObject);
                }
                VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, delegate (menu_HeroCollections menu)
                {
                    menu.Setup(true, BlitzHelper.currentUser.GetUnitByClassID(86).unitID);
                });
                menu_HeroCollections tutheroCollection = null;
                while (tutheroCollection == null)
                {
                    tutheroCollection = VillageManager.TryGetMenu<menu_HeroCollections>();
                    yield return null;
                }
                UITutorialType[] allowRankupButton = { UITutorialType.Village_HeroRankupButton };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_HeroRankupButton, true, true);
                overlay.SetAllowedButtons(allowRankupButton);
                CreateGlowAndArrowHighlight(true, tutheroCollection.m_ButtonRankup.gameObject, step.tipArrowData);
                while (!tutheroCollection.rankupTutDone)
                {
                    yield return null;
                }
                ClearTutorialIndicators();

                yield return new WaitForSeconds(5.0f);
                break;

            case "ARENASTART_unlockArenaButton":
                yield return new WaitForSeconds(0.1f);
                // The arena button is enabled, then hidden and shrunk to half scale so the zoop
                // animation can reveal it.
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonArena, true, true);
                VillageManager.Instance.m_ButtonArena.gameObject.SetActive(false);
                VillageManager.Instance.m_ButtonArena.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                ZoopAnimation.StartZoop(VillageManager.Instance.m_ButtonArena.gameObject, true);
                yield return new WaitForSeconds(0.5f);
                break;

            case "ARENASTART_forceClickArena":
                //do random arena picks first, ensure valid picks are selected
                List<int> autoUnitIDs = new List<int>();
                // Fills each of the MAX_SELECTABLE_UNITS saved PvP slots. A saved unit the user
                // still owns is kept. Otherwise the loop walks the user's units, skips those
                // already chosen for earlier slots, and takes any unit stronger than the current
                // pick. The result is the strongest unused unit, and the earlier unit wins ties.
                // The choice is saved back. When every owned unit is already used, INVALID_ID is
                // saved.
                for (int i = 0; i < subMenu_HeroPicker.MAX_SELECTABLE_UNITS; i++)
                {
                    int unitID = PlayerPrefs.GetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, i), subMenu_HeroPicker.INVALID_ID);

                    if (!BlitzHelper.currentUser.units.ContainsKey(unitID))
                    {
                        foreach (Character item2 in BlitzHelper.currentUser.units.Values)
                        {
                            if (autoUnitIDs.Contains(item2.unitID))
                            {
                                continue;
                            }
                            if (BlitzHelper.currentUser.units.ContainsKey(unitID) && BlitzHelper.currentUser.units[unitID].displayPower >= item2.displayPower)
                            {
                                continue;
                            }
                            unitID = item2.unitID;
                        }
                        PlayerPrefs.SetInt(string.Format(SubMenu_PvpTeamSelect.REMEMBER_SELECTED_UNIT_KEY, i), unitID);
                    }
                    autoUnitIDs.Add(unitID);
                }

                UITutorialType[] allowArenaButton = { UITutorialType.Village_ButtonArena };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonArena, true, true);
                overlay.SetAllowedButtons(allowArenaButton);

                CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonArena.gameObject, step.tipArrowData);

                menu_Pvp tutArenaMenu = null;
                while (tutArenaMenu == null)
                {
                    tutArenaMenu = VillageManager.TryGetMenu<menu_Pvp>();
                    yield return null;
                }
                ClearTutorialIndicators();
                overlay.ClearUITutorialRequiredTarget();
                break;

            case "ARENASTART_forceClickFight":
                menu_Pvp tutArenaMenu2 = null;
                // Gives up silently if the PvP menu does not appear within about 2 seconds of
                // frame time. Otherwise it allows only the fight button, highlights it, and waits
                // for the versus menu.
                float safety2 = 2f;
                while (tutArenaMenu2 == null)
                {
                    tutArenaMenu2 = VillageManager.TryGetMenu<menu_Pvp>();
                    safety2 -= Time.deltaTime;
                    if (safety2 < 0)
                        yield break;
                    yield return null;
                }

                UITutorialType[] allowFightButton = { UITutorialType.Arena_Fight };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Arena_Fight, true, true);
                overlay.SetAllowedButtons(allowFightButton);
                CreateGlowAndArrowHighlight(true, tutArenaMenu2.fightButton.gameObject, step.tipArrowData);

                menu_PvpVersusMenu SUBTutArenaMenu2 = null;
                while (SUBTutArenaMenu2 == null)
                {
                    SUBTutArenaMenu2 = VillageManager.TryGetMenu<menu_PvpVersusMenu>();
                    yield return null;
                }
                ClearTutorialIndicators();
                overlay.ClearUITutorialRequiredTarget();
                break;

            case "ARENASTART_forceClickTeamSelectFight":
                SubMenu_PvpTeamSelect subTutArenaMenu3 = null;
                while (subTutArenaMenu3 == null)
                {
                    subTutArenaMenu3 = FindObjectOfType<SubMenu_PvpTeamSelect>();
                    yield return null;
                }

                UITutorialType[] allowStartFightButton = { UITutorialType.Arena_Fight };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Arena_Fight, true, true);
                overlay.SetAllowedButtons(allowStartFightButton);
                CreateGlowAndArrowHighlight(true, subTutArenaMenu3.m_StartGameButton.gameObject, step.tipArrowData);

                // Auto battle is forced off before the fight starts. The step lasts until the game
                // is in battle, plus a 3 second pause.
                PlayerPrefs.SetInt(menu_BattleOptions.GAME_AUTOBATTLE_KEY, 0);
                while (GameStateManager.GetGameState() != GameState.Battle)
                {
                    yield return null;
                }
                ClearTutorialIndicators();
                overlay.ClearUITutorialRequiredTarget();
                yield return new WaitForSeconds(3.0f);
                break;

            case "ARENASTART_storyBattle":
                DB.StoryDB.BattleStory arenaStoryStart = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                bool arenaStartStoryCompleted = false;
                PopupManager.Instance().NewStoryPopup(arenaStoryStart, delegate
                {
                    arenaStartStoryCompleted = true;
                }, true);
                while (!arenaStartStoryCompleted)
                {
                    yield return null;
                }
                break;

            case "ARENASTART_battleEnd":
                // Does nothing outside battle. Inside a battle it waits until currentWave is 1 or
                // the battle scene is left, then pauses 1.5 seconds.
                if (GameStateManager.GetGameState() != GameState.Battle)
                    break;

                while (GameStateManager.GetGameState() == GameState.Battle && BattleManager.Instance().currentWave != 1)
                {
                    yield return null;
                }
                yield return new WaitForSeconds(1.5f);
                break;

            case "ARENASTART_storyBattleEnd":
                DB.StoryDB.BattleStory arenaBattleEndStory = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                bool arenaEndStoryCompleted = false;
                PopupManager.Instance().NewStoryPopup(arenaBattleEndStory, delegate
                {
                    arenaEndStoryCompleted = true;
                }, true);
                while (!arenaEndStoryCompleted)
                {
                    yield return null;
                }
                overlay.ClearUITutorialRequiredTarget();
                break;

            case "POSTARENA_OpenPvpAnimTrophy":
                while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                {
                    yield return null;
                }

                // Waits about 0.5 seconds for a PvP menu to appear on its own and opens one if
                // none did. It then waits until the menu exists, plus 0.6 seconds.
                float safety = 0.5f;
                menu_Pvp pvpMenu = null;
                while (pvpMenu == null && safety > 0)
                {
                    safety -= Time.deltaTime;
                    pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
                    yield return null;
                }
                if (pvpMenu == null)
                {
                    VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, delegate (menu_Pvp menu)
                    {
                        menu.Setup();
                    });
                }
                while (pvpMenu == null)
                {
                    pvpMenu = VillageManager.TryGetMenu<menu_Pvp>();
                    yield return null;
                }
                yield return new WaitForSeconds(0.6f);
                break;

            case "Wait_HeroPickSkill":
                subMenu_HeroSkills pvpTrophyTutMenu = null;
                while (pvpTrophyTutMenu == null)
                {
                    pvpTrophyTutMenu = FindObjectOfType<subMenu_HeroSkills>();
                    yield return null;
                }

                // The skill named "protector 01" is unlocked for the tutorial. Only skill list
                // items accept input, and the step ends when a SkillInfoPopup opens.
                pvpTrophyTutMenu.TutorialUnlockSpecificSkill("protector 01");

                UITutorialType[] pvpTrophySkill = { UITutorialType.HeroMenu_SkillListItem };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.HeroMenu_SkillListItem, true, true);
                overlay.SetAllowedButtons(pvpTrophySkill);

                CreateGlowAndArrowHighlight(true, pvpTrophyTutMenu.GetLevelableSkillListItem().gameObject, step.tipArrowData);
                SkillInfoPopup skillpop = null;
                while (skillpop == null)
                {
                    skillpop = FindObjectOfType<SkillInfoPopup>();
                    yield return null;
                }
                break;

            case "Wait_HeroUpgradeSkill":
                SkillInfoPopup skillpop2 = null;
                while (skillpop2 == null)
                {
                    skillpop2 = FindObjectOfType<SkillInfoPopup>();
                    yield return null;
                }
                // When the user cannot afford the upgrade, the step only clears indicators and the
                // required target. The upgrade prompt is not shown.
                if (!skillpop2.TutorialCanAffordUpgrade())
                {
                    ClearTutorialIndicators();
                    overlay.ClearUITutorialRequiredTarget();
                    break;
                }
                UITutorialType[] skillUpgrade = { UITutorialType.HeroMenu_SkillUpradeButton };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.HeroMenu_SkillUpradeButton, true, true);
                overlay.SetAllowedButtons(skillUpgrade);
                CreateGlowAndArrowHighlight(true, skillpop2.m_Button.gameObject, step.tipArrowData);
                while (!skillpop2.tutSkillIsUpgraded)
                {
                    yield return null;
                }
                ClearTutorialIndicators();

                yield return new WaitForSeconds(1.5f);
                overlay.ClearUITutorialRequiredTarget();
                break;

            case "PRECAER_ShowWheel":
                while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                {
                    yield return null;
                }
                menu_Map mapRef = null;
                while (mapRef == null)
                {
                    mapRef = VillageManager.TryGetMenu<menu_Map>();
                    yield return null;
                }

                overlay.overlayButtonPressed = false;
                overlay.overlayButton.gameObject.SetActive(true);

                overlay.specialActionPropertyWheel.SetActive(true);
                // The black cover is tinted half transparent so the property wheel stays visible
                // behind it. The step ends on the overlay button, and cover, button and wheel are
                // then hidden.
                overlay.blackCover.color = new Color(0, 0, 0, 0.50f);
                overlay.blackCover.gameObject.SetActive(true);
                overlay.specialActionPropertyWheel.SetActive(true);

                while (!overlay.overlayButtonPressed)
                {
                    yield return null;
                }

                overlay.blackCover.gameObject.SetActive(false);
                overlay.overlayButton.gameObject.SetActive(false);
                overlay.specialActionPropertyWheel.SetActive(false);
                break;

            case "PRECAER_ClickProperties":
                while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                {
                    yield return null;
                }

                subMenu_HeroPicker heroSelectRef = null;
                while (heroSelectRef == null)
                {
                    heroSelectRef = FindObjectOfType<subMenu_HeroPicker>();
                    yield return null;
                }

                overlay.arrowGeneral.gameObject.SetActive(true);
                overlay.arrowGeneralTextBox.gameObject.SetActive(false);
                // The general arrow is anchored to the top-right corner and rotated toward the
                // properties button. Only that button accepts input until its "PropertyToolTip"
                // object appears. The tooltip is then deactivated and the arrow rotation reset.
                overlay.arrowGeneral.anchorMin = new Vector2(1f, 1f);
                overlay.arrowGeneral.anchorMax = new Vector2(1f, 1f);
                overlay.arrowGeneral.pivot = new Vector2(1f, 1f);
                overlay.arrowGeneral.anchoredPosition = new Vector2(-297, -81);
                overlay.arrowParent.eulerAngles = new Vector3(1, 1, 133.14f);
                PointText(ScriptLocalization.Tutorial_PROPERTIES_CheckOutProperties.ToUpper(), new Vector2(0, -104));

                overlay.Focus(new Vector2(1323, 387), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1f, 1f), new Vector3(3.6f, 1, 1));

                overlay.overlayButtonPressed = false;

                UITutorialType[] propertyButton = { UITutorialType.Village_MapPropertyButton };
                overlay.SetAllowedButtons(propertyButton);

                while (GameObject.Find("PropertyToolTip") == null)
                {
                    yield return null;
                }

                GameObject.Find("PropertyToolTip").SetActive(false);

                PopupManager.Instance().CloseStoryPopup();
                yield return new WaitForSeconds(0.15f);

                overlay.HideFocus();
                overlay.ClearUITutorialRequiredTarget();
                overlay.overlayButton.gameObject.SetActive(false);
                overlay.arrowParent.eulerAngles = new Vector3(0, 0, 0);
                overlay.arrowGeneral.gameObject.SetActive(false);
                break;

            case "HARDMODE_OpenAndScrollMap":

                while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
                {
                    yield return null;
                }

                // freeMapControl stays on until the hard mode click step finishes. The saved and
                // current map selections are reset to location 0 and mission 0.
                freeMapControl = true;
                PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, 0);
                PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
                menu_Map mapForHardHide = null;

                VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);

                while (mapForHardHide == null)
                {
                    mapForHardHide = VillageManager.TryGetMenu<menu_Map>();
                    yield return null;
                }

                mapForHardHide.SetLocation(0);
                mapForHardHide.SetMission(0);
                yield return new WaitForSeconds(0.1f);
                break;

            case "HARDMODE_WaitClickHard":
                // Only the hard mode button accepts input. The step ends when the map's static
                // selected difficulty becomes 1, then removes the focus, arrow and story popup and
                // clears freeMapControl.
                menu_Map map = null;
                overlay.overlayButtonPressed = false;

                UITutorialType[] heroSelectButton = { UITutorialType.Village_MapHardMode };
                overlay.SetAllowedButtons(heroSelectButton);

                overlay.Focus(new Vector2(101, 368), new Vector2(1, 1), new Vector2(1, 1), new Vector2(1f, 1f), Vector3.one);

                VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);

                while (map == null)
                {
                    map = VillageManager.TryGetMenu<menu_Map>();
                    yield return null;
                }

                overlay.arrowGeneral.gameObject.SetActive(true);
                overlay.arrowGeneralTextBox.gameObject.SetActive(false);
                overlay.arrowGeneral.anchorMin = new Vector2(1f, 1f);
                overlay.arrowGeneral.anchorMax = new Vector2(1f, 1f);
                overlay.arrowGeneral.pivot = new Vector2(1f, 1f);
                overlay.arrowGeneral.anchoredPosition = new Vector2(-537, -167);
                overlay.arrowGeneral.eulerAngles = new Vector3(1, 1, 133.14f);

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHardMode, true, true);

                DB.StoryDB.BattleStory hardSelectStory = new DB.StoryDB.BattleStory(-1, -1, -1, -1, -1, -1, step.story.ToArray());
                PopupManager.Instance().NewStoryPopup(hardSelectStory, false);


                while (menu_Map.s_SelectedDifficulty != 1)
                {
                    yield return null;
                }

                overlay.HideFocus();
                overlay.ClearUITutorialRequiredTarget();
                overlay.overlayButton.gameObject.SetActive(false);
                overlay.arrowGeneral.eulerAngles = new Vector3(0, 0, 0);
                overlay.arrowGeneral.gameObject.SetActive(false);

                PopupManager.Instance().CloseStoryPopup();
                freeMapControl = false;
                break;

            case "slot4Unlock":

                MapHeroWindows heroPicker4Slot = null;
                while (heroPicker4Slot == null)
                {
                    heroPicker4Slot = FindObjectOfType<MapHeroWindows>();
                    yield return null;
                }
                // The fourth slot briefly shows its lock, with text built from the "fourth slot"
                // unlock level. After 0.3 seconds the unlock animation replaces it, and after
                // another second the fight button is enabled and the picker's count refreshed.
                heroPicker4Slot.m_FourthWindowLockIcon.SetActive(true);
                heroPicker4Slot.m_FourthWindowLockText.gameObject.SetActive(true);
                heroPicker4Slot.m_FourthWindowLockText.text = ScriptLocalization.TXT_SCRIPTS_HeroPicker_UnlocksAt + "\n" + ScriptLocalization.TXT_UI_Generic_Level + " " + GSLevelUnlock.ByFeature("fourth slot");

                yield return new WaitForSeconds(0.3f);

                overlay.specialActionSlot4UnlockAnim.SetActive(true);
                heroPicker4Slot.m_FourthWindowLockIcon.SetActive(false);
                heroPicker4Slot.m_FourthWindowLockText.gameObject.SetActive(false);
                yield return new WaitForSeconds(1.0f);

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_MapHeroSelectFight, true, true);
                VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map).heroPicker.UpdateCount();

                break;

            case "SIDEQUEST_PART1START_forceClickSideQuest":
                // Only the quests button is allowed and highlighted. The step ends once
                // VillageManager returns a side quests menu.
                UITutorialType[] sideQuestButton = { UITutorialType.Village_ButtonQuests };
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_ButtonQuests, true, true);
                overlay.SetAllowedButtons(sideQuestButton);
                CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonQuests.gameObject, step.tipArrowData);
                menu_SideQuests SideQuestMenu = null;
                while (SideQuestMenu == null)
                {
                    SideQuestMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                    yield return null;

                }
                ClearTutorialIndicators();
                overlay.ClearUITutorialRequiredTarget();
                break;

            case "SIDEQUEST_PART1START_forceClickFindQuest":
                //click the "find quest" button
                menu_SideQuests sideQuestMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                while (sideQuestMenu.questFrames == null || sideQuestMenu.questFrames.Count == 0)
                {
                    yield return null;
                }
                // A negative slot means no free quest slot. The whole side quest chain is then
                // marked done and isTutorial cleared, so DoConditionalTutorial ends after this
                // step.
                int questslot = sideQuestMenu.GetOpenQuestSlot();
                if (questslot < 0)
                {
                    SkipSideQuestTutorial();
                    break;
                }
                // The slot's pick button is re-tagged with the tutorial UI type, so enabling that
                // type below unlocks only this button.
                UITutorialStateHandler questtut1 = sideQuestMenu.questFrames[questslot].pickQuestButton.GetComponent<UITutorialStateHandler>();
                if (questtut1 != null)
                {
                    questtut1.SetUIType(UITutorialType.Village_SideQuestPickQuestTutorial);
                }
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestPickQuestTutorial, true, true);
                CreateGlowAndArrowHighlight(true, sideQuestMenu.questFrames[questslot].pickQuestButton.gameObject, step.tipArrowData);

                while (sideQuestMenu.currentState != menu_SideQuests.ScreenState.questList)
                {
                    yield return null;
                }
                ClearTutorialIndicators();
                break;

            case "SIDEQUEST_PART1START_forceClickGo":
                //put the tutorial quests first
                menu_SideQuests questListMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                while (questListMenu.questListItems.Count == 0)
                {
                    yield return null;
                }
                SideQuestListItem sideQuestListItem = null;
                // Items of quest type 4 get the tutorial Go type. All other items get the normal
                // Go type and are moved to the end one by one, which leaves every type 4 item
                // ahead of them. The first type 4 item is moved to the top and becomes the
                // highlight target.
                for (int j = 0; j < questListMenu.questListItems.Count; j++)
                {
                    UITutorialStateHandler questtut = questListMenu.questListItems[j].buttonGO.GetComponent<UITutorialStateHandler>();
                    if (questListMenu.questListItems[j].GetCurrentSideQuest().type == 4)
                    {
                        if (questtut != null)
                        {
                            questtut.SetUIType(UITutorialType.Village_SideQuestGoTutorial);
                        }

                        if (sideQuestListItem == null)
                        {
                            sideQuestListItem = questListMenu.questListItems[j];
                            questListMenu.questListItems[j].transform.SetAsFirstSibling();
                        }
                    }
                    else
                    {
                        questListMenu.questListItems[j].transform.SetAsLastSibling();
                        if (questtut != null)
                        {
                            questtut.SetUIType(UITutorialType.Village_SideQuestGo);
                        }
                    }
                }

                if (sideQuestListItem == null)
                {
                    SkipSideQuestTutorial();
                    break;
                }

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestGoTutorial, true, true);
                CreateGlowAndArrowHighlight(true, sideQuestListItem.button.gameObject, step.tipArrowData);

                while (questListMenu.currentState != menu_SideQuests.ScreenState.teamSelect)
                {
                    yield return null;
                }
                ClearTutorialIndicators();

                // After team select opens, its list is filtered to the user's class 183 unit.
                submenu_sideQuestTeamSelect goTeamSelect = questListMenu.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
                int natFilterUnitID = BlitzHelper.currentUser.GetUnitByClassID(183).unitID;
                goTeamSelect.ApplyTutorialFilter(natFilterUnitID);
                break;

            case "SIDEQUEST_PART1START_forceClickStartQuest":
                submenu_sideQuestTeamSelect sideQuestTeamMenu2 = null;
                menu_SideQuests questListMenu2 = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                sideQuestTeamMenu2 = questListMenu2.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();

                CreateGlowAndArrowHighlight(true, sideQuestTeamMenu2.m_StartGameButton.gameObject, step.tipArrowData);
                bool fightPressed = false;
                // Wraps the team select's existing fightButtonCb, so the original still runs
                // before fightPressed is set. The wrapper remains installed after the step.
                System.Action<ServerObjects.UserSideQuest> fightButtonAction = sideQuestTeamMenu2.fightButtonCb;
                sideQuestTeamMenu2.fightButtonCb = delegate (ServerObjects.UserSideQuest obj)
                {
                    fightButtonAction(obj);
                    fightPressed = true;
                };
                while (!fightPressed)
                {
                    yield return null;
                }
                ClearTutorialIndicators();

                while (questListMenu2.currentState != menu_SideQuests.ScreenState.questList)
                {
                    yield return null;
                }
                break;

            case "SIDEQUEST_PART1SPEEDUP_forceClickSpeedUp":
                //force the first timer side quest to be a 0 credit speed up!
                menu_SideQuests questTier0Speed = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                // Frame 0's speed-up cost is set to 0 and its text refreshed. The step ends when
                // frame 0's quest reports complete as non-zero.
                questTier0Speed.questFrames[0].tutorialFixedcost = 0;
                questTier0Speed.questFrames[0].SetCostText();
                CreateGlowAndArrowHighlight(true, questTier0Speed.questFrames[0].speedUpButton.gameObject, step.tipArrowData);

                while (questTier0Speed.questFrames[0].currentUserSideQuest.complete == 0)
                {
                    yield return null;
                }
                ClearTutorialIndicators();
                break;

            case "SIDEQUEST_PART1COLLECT_forceClickCollect":

                menu_SideQuests questCollect = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestCollect, true, true);
                Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_SideQuestCollect, true);
                // With a null target, CreateGlowAndArrowHighlight only clears existing indicators;
                // the collect glow here comes from UITutorialStateManager.
                CreateGlowAndArrowHighlight(false, null, step.tipArrowData);

                bool collectPressed = false;
                UnityEngine.Events.UnityAction collectAction = delegate
                {
                    collectPressed = true;
                };
                // A temporary listener on frame 0's chest button detects the press and is removed
                // afterwards. The step then waits for the reward sequence's completion event.
                questCollect.questFrames[0].openChestButton.onClick.AddListener(collectAction);

                while (!collectPressed)
                {
                    yield return null;
                }
                questCollect.questFrames[0].openChestButton.onClick.RemoveListener(collectAction);
                Singleton<UITutorialStateManager>.Instance.SetGlowing(UITutorialType.Village_SideQuestCollect, false);

                ClearTutorialIndicators();

                bool rewardSequenceCompleted = false;
                RewardSequenceScreen.RewardSquenceCompleted tutSideChestRewardSequenceCallback = null;
                tutSideChestRewardSequenceCallback = delegate
                {
                    rewardSequenceCompleted = true;
                };

                RewardSequenceScreen.OnRewardSquenceCompleted += tutSideChestRewardSequenceCallback;

                while (!rewardSequenceCompleted)
                {
                    yield return null;
                }

                RewardSequenceScreen.OnRewardSquenceCompleted -= tutSideChestRewardSequenceCallback;
                break;

            case "SIDEQUEST_PART2START_waitClickGo":

                // Orders and tags the list exactly as the forceClickGo step does, but shows no
                // highlight. The step ends when the menu reaches team select.
                menu_SideQuests questListMenuPart1End = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                while (questListMenuPart1End.questListItems.Count == 0)
                {
                    yield return null;
                }
                SideQuestListItem sideQuestListItem2Part1End = null;
                for (int j = 0; j < questListMenuPart1End.questListItems.Count; j++)
                {
                    UITutorialStateHandler questtut2Part1End = questListMenuPart1End.questListItems[j].buttonGO.GetComponent<UITutorialStateHandler>();
                    if (questListMenuPart1End.questListItems[j].GetCurrentSideQuest().type == 4)
                    {
                        if (questtut2Part1End != null)
                        {
                            questtut2Part1End.SetUIType(UITutorialType.Village_SideQuestGoTutorial);
                        }

                        if (sideQuestListItem2Part1End == null)
                        {
                            sideQuestListItem2Part1End = questListMenuPart1End.questListItems[j];
                            questListMenuPart1End.questListItems[j].transform.SetAsFirstSibling();
                        }
                    }
                    else
                    {
                        if (questtut2Part1End != null)
                        {
                            questtut2Part1End.SetUIType(UITutorialType.Village_SideQuestGo);
                        }
                        questListMenuPart1End.questListItems[j].transform.SetAsLastSibling();
                    }
                }

                if (sideQuestListItem2Part1End == null)
                {
                    SkipSideQuestTutorial();
                    break;
                }

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestGoTutorial, true, true);

                while (questListMenuPart1End.currentState != menu_SideQuests.ScreenState.teamSelect)
                {
                    yield return null;
                }
                break;

            case "SIDEQUEST_PART2START_waitClickStartQuest":
                //wait for auto team, then start quest
                menu_SideQuests autoTeamQuestMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
                submenu_sideQuestTeamSelect sideQuestTeamMenu5 = autoTeamQuestMenu.teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
                // The team is filled automatically first. The step ends when the screen leaves
                // team select, whether the player starts the quest or goes back.
                sideQuestTeamMenu5.ButtonAutoTeam();

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestSelectFight, true, true);
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_SideQuestAutoTeam, true, true);
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Back_Button, true, true);

                CreateGlowAndArrowHighlight(false, null, step.tipArrowData);

                while (autoTeamQuestMenu.currentState == menu_SideQuests.ScreenState.teamSelect)
                {
                    yield return null;
                }
                ClearTutorialIndicators();
                break;

            case "DRAFTDUNGEON_PART1START_forceClickDraftDungeon":
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_DraftDungeon, true, true);
                // The draft dungeon button is enabled and highlighted. The step ends once the menu
                // exists.
                CreateGlowAndArrowHighlight(true, VillageManager.Instance.m_ButtonDraftDungeon.gameObject, step.tipArrowData);
                menu_DraftDungeon draftDungeonMenu = null;
                while (draftDungeonMenu == null)
                {
                    draftDungeonMenu = VillageManager.Instance.GetMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon);
                    yield return null;

                }
                ClearTutorialIndicators();
                overlay.ClearUITutorialRequiredTarget();
                break;

            case "DRAFTDUNGEON_PART1START_forceClickFight":
                menu_DraftDungeon draftDungeonFightMenu = null;

                while (draftDungeonFightMenu == null)
                {
                    draftDungeonFightMenu = VillageManager.Instance.GetMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon);
                    yield return null;

                }

                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Village_DraftDungeonFight, true, true);
                Singleton<UITutorialStateManager>.Instance.SetEnabled(UITutorialType.Back_Button, true, true);
                CreateGlowAndArrowHighlight(true, draftDungeonFightMenu.m_FightButton.gameObject, step.tipArrowData);

                while (GameStateManager.GetGameState() != GameState.Battle)
                {
                    // If the draft dungeon menu closes before a battle starts, isTutorial is
                    // cleared and the loop exits, so DoConditionalTutorial stops after this step.
                    if (VillageManager.Instance != null && !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_DraftDungeon))
                    {
                        IntroTutorialManager.isTutorial = false;
                        break;
                    }
                    yield return null;
                }
                ClearTutorialIndicators();
                break;

            case "QUICKLOOT_forceQuickLoot":
                if (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
                {
                    VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);
                }
                menu_Map mMap1 = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
                // The map must accept the configured quick loot battle; if it does not, the step
                // ends without any prompt.
                if (!mMap1.TutorialSelectBattle(GSProperties.ByIdAsInt(IntroTutorialManager.QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY)))
                {
                    break;
                }
                // The carousel must stop before the quick button is highlighted. Then the start
                // button in the quick loot panel is highlighted and awaited through a temporary
                // listener. The step ends with the reward sequence, after which mission selection
                // is unlocked.
                while (!mMap1.m_LocationCarousel.IsStopped())
                {
                    yield return null;
                }
                CreateGlowAndArrowHighlight(true, mMap1.m_QuickButton, step.tipArrowData);

                while (!mMap1.m_QuickLoot.activeSelf)
                {
                    yield return null;
                }
                ClearTutorialIndicators();
                SubMenu_QuickLoot quickLootClass = mMap1.m_QuickLoot.GetComponent<SubMenu_QuickLoot>();
                CreateGlowAndArrowHighlight(true, quickLootClass.m_ButtonStart.gameObject, step.tipArrowData);
                bool waitForQuickLoot = true;
                UnityEngine.Events.UnityAction clickAction = delegate
                {
                    waitForQuickLoot = false;
                };

                quickLootClass.m_ButtonStart.onClick.AddListener(clickAction);

                while (waitForQuickLoot)
                {
                    yield return null;
                }

                quickLootClass.m_ButtonStart.onClick.RemoveListener(clickAction);
                ClearTutorialIndicators();
                waitForQuickLoot = true;

                bool completedQuickLootReward = false;
                RewardSequenceScreen.RewardSquenceCompleted quickLootRewardSequenceCallback = null;

                quickLootRewardSequenceCallback = delegate
                {
                    completedQuickLootReward = true;
                };

                RewardSequenceScreen.OnRewardSquenceCompleted += quickLootRewardSequenceCallback;

                while (!completedQuickLootReward)
                {
                    yield return null;
                }

                RewardSequenceScreen.OnRewardSquenceCompleted -= quickLootRewardSequenceCallback;
                mMap1.TutorialUnlockMissionSelection();
                break;

            case "waitForPlayerTurn":
                // Auto battle is switched off, so the battle stops at the player's skill
                // selection, which ends the step.
                menu_BattleOptions.ToggleAutoBattle(false);
                while (BattleManager.GetCurrentState() != BattleManager.BattleState.PLAYER_SKILL_SELECTION)
                {
                    yield return null;
                }
                break;

            default:
                if (!Str.IsEmpty(step.type))
                {
                    Debug.LogError("unhandled tutorial step type: \"" + step.type + "\".");
                }
                break;
        }

        yield break;
    }

    /// <summary>
    /// Finds the first current battle character of targetClass. If it exists and has a UI handler,
    /// the step focuses its affinity anchor and shows the strong (true) or weak (false) property
    /// dialog there until any mouse release. A missing character or handler returns at once.
    /// </summary>
    IEnumerator TutorialAffinityBit(bool strongOrWeak, int targetClass)
    {
        BattleCharacter targetCharacter = BattleManager.GetAllCurrentCharacters().Find(x => x.character.classID == targetClass);

        if (targetCharacter != null)
        {
            if (targetCharacter.currentUIHandler != null)
            {
                overlay.specialActionPropertyDialog.SetActive(true);

                Vector2 anchoredPostion = targetCharacter.currentUIHandler.GetTutorialAffinityAnchor();

                overlay.Focus(anchoredPostion, new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.5f, 0.5f), new Vector3(0.5f, 0.5f, 1), null);

                overlay.ShowSpecialActionPropertyDialog(strongOrWeak, anchoredPostion);

                while (!Input.GetMouseButtonUp(0))
                {
                    yield return null;
                }

                overlay.specialActionPropertyDialog.SetActive(false);
                overlay.HideFocus();
            }
        }
    }

    /// <summary>
    /// Destroys the current glow and arrow and hides the overlay's general arrow. The fields keep
    /// their destroyed references, which Unity's null checks treat as null.
    /// </summary>
    private void ClearTutorialIndicators()
    {
        if (glowTest != null)
        {
            Destroy(glowTest);
        }
        if (indicatorTest != null)
        {
            Destroy(indicatorTest);
        }
        overlay.arrowGeneral.gameObject.SetActive(false);
    }

    /// <summary>
    /// Marks the six side quest chain tutorials done, but not SIDEQUEST_FIRSTLOSS, so none of them
    /// is offered again. It clears isTutorial, which makes DoConditionalTutorial end after the
    /// current step.
    /// </summary>
    private void SkipSideQuestTutorial()
    {
        Debug.Log("IntroTutorialManager.SkipSideQuestTutorial: User is not in a state where they can successfully complete the side quest tutorial. Skipping it.");
        ConditionalTutType[] sideQuestTuts = { ConditionalTutType.SIDEQUEST_PART1START, ConditionalTutType.SIDEQUEST_PART1SPEEDUP, ConditionalTutType.SIDEQUEST_PART1COLLECT, ConditionalTutType.SIDEQUEST_PART1END, ConditionalTutType.SIDEQUEST_PART2START, ConditionalTutType.SIDEQUEST_PART2END };
        for (int i = 0; i < sideQuestTuts.Length; i++)
        {
            AddTutorialKey(sideQuestTuts[i]);
        }
        isTutorial = false;
    }

    /// <summary>
    /// Runs one conditional tutorial's step list. A mismatched game state returns at once without a
    /// key. Otherwise it locks all UI, waits for the village when there, hides the summoner click
    /// box and may close every menu. It runs steps until the list ends or a step clears isTutorial.
    /// Either way it then adds the completion key, unlocks all UI, adjusts the HUD for the open
    /// menu, and a frame later checks for the next tutorial, so tutorials can chain.
    /// </summary>
    IEnumerator DoConditionalTutorial(ConditionalTutType tutType, List<string> tutSteps, bool closeAllMenusAfter = true, bool closeAllMenusBefore = true)
    {

        if (GameStateManager.GetGameState() != GameState.Village && !IN_BATTLE_TUTORIAL_TYPES.Contains(tutType))
        {
            yield break; //don't do tutorials in battle
        }

        if (GameStateManager.GetGameState() != GameState.Battle && IN_BATTLE_TUTORIAL_TYPES.Contains(tutType))
        {
            yield break; //don't do in-battle tutorials outside of battle
        }

        Debug.Log("IntroTutorialManager.DoConditionalTutorial: Starting conditional tutorial " + tutType.ToString() + ".");

        isTutorial = true;
        isConditionalTutorial = true;
        UIStateHelper_SetAllTutorialStartState();

        if (GameStateManager.GetGameState() == GameState.Village)
        {
            while (VillageManager.Instance == null || !VillageManager.Instance.IsReady())
            {
                yield return null;
            }

            VillageManager.Instance.m_SummonerClickBox.SetActive(false);
            if (closeAllMenusBefore)
            {
                VillageManager.Instance.CloseAllMenus();
            }
        }

        // Unknown step ids are logged and skipped instead of ending the tutorial.
        foreach (string stepId in tutSteps)
        {
            if (!TutorialData.Instance.steps.ContainsKey(stepId))
            {
                Debug.LogError(tutType.ToString() + ": Invalid step id \"" + stepId + "\".");
                continue;
            }

            TutorialStep step = TutorialData.Instance.steps[stepId];


            yield return DoTutorialStep(step);
            if (!isTutorial)
            {
                break;
            }
        }

        isTutorial = false;
        // The completion key is added even when a step ended the loop early, so a tutorial
        // abandoned that way is not offered again.
        AddTutorialKey(tutType);
        UIStateHelper_SetAllTutorialEndState();

        isConditionalTutorial = false;

        // The menu checks run in order, so a later matching menu's HUD settings replace an earlier
        // one's. The village home check has the final say after the optional close of all menus.
        if (VillageManager.Instance != null)
        {
            if (GameStateManager.GetGameState() == GameState.Village)
            {
                VillageManager.Instance.m_SummonerClickBox.SetActive(true);
            }
            menu_Map mapMenu = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
            if (mapMenu != null)
            {
                VillageManager.Instance.SetBottomVisible(false);
                VillageManager.Instance.SetTopVisible(true, false, false, false, false, false, false, false, false, false);
                if (mapMenu.heroPicker != null)
                {
                    mapMenu.heroPicker.SetupOpponentProperties();
                }
            }
            if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroCollection))
            {
                VillageManager.Instance.SetBottomVisible(false);
                VillageManager.Instance.SetTopVisible(false, false, true, false, false, false, false, false, false, false);
            }
            if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_HeroSummoner))
            {
                VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
                VillageManager.Instance.SetLeftVisible(false);
                VillageManager.Instance.SetBottomVisible(false);
            }
            if (VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests))
            {
                VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false);
            }
            if (closeAllMenusAfter)
            {
                if (GameStateManager.GetGameState() == GameState.Village)
                {
                    VillageManager.Instance.CloseAllMenus();
                }
            }
            if (VillageManager.Instance.AtVillageHome())
            {
                VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, false);
                VillageManager.Instance.SetBottomVisible(true);
            }
        }
        // The next check runs one frame after this tutorial has fully finished.
        yield return null;
        CheckForConditionalTutorials();
    }


    /// <summary>
    /// Static entry that lets a caller run a check restricted to one tutorial type. Some types
    /// start only through this forced path.
    /// </summary>
    public static bool ForceConditionalTutorialCheck(ConditionalTutType tut)
    {
        if (IntroTutorialManager.Instance == null)
            return false;
        return IntroTutorialManager.Instance.CheckForConditionalTutorials(tut);
    }

    /// <summary>
    /// Starts at most one conditional tutorial: the first in this fixed priority order whose
    /// predicate passes. It does nothing before the intro has finished or while a tutorial runs.
    /// With NONE every type is eligible except HARDMODE, SLOT4UNLOCK, SUMMONER_REVIEW, LOOT_TOKEN,
    /// SPEED and AUTOPLAY, which start only when forced. Each predicate runs before the forced-type
    /// test, so its side effects, such as adding keys, happen even during a forced check for
    /// another type.
    /// </summary>
    bool CheckForConditionalTutorials(ConditionalTutType forceTutCheck = ConditionalTutType.NONE)
    {
        if (!initialized || isTutorial)
        {
            return false;
        }

        if (RankupTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.RANKUP))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.RANKUP, TutorialData.Instance.rankupSequence, false, false)); //make it not close all village menus
        }
        else if (FirstDefeatTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.FIRST_DEFEAT))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FIRST_DEFEAT, TutorialData.Instance.firstDefeatSequence));
        }
        else if (FirstPetTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.FIRST_PET))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.FIRST_PET, TutorialData.Instance.petSequence));
        }
        else if (ArenaFirstBattleTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_START_FIRST_BATTLE))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_START_FIRST_BATTLE, TutorialData.Instance.arenaFirstBattleSequence, false));
        }
        else if (ArenaFirstWinTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_START_FIRST_WIN))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_START_FIRST_WIN, TutorialData.Instance.arenaFirstWinSequence));
        }
        else if (ArenaPostStartTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_POST_START))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_POST_START, TutorialData.Instance.arenaPostFirstBattle, false));
        }
        else if (ArenaEndTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.ARENA_END))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.ARENA_END, TutorialData.Instance.arenaEndSequence, false));
        }
        else if (SkillGemTutorialConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SKILL_GEM))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SKILL_GEM, TutorialData.Instance.skillGemSequence));
        }
        else if (PreCaerPropertiesConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.PRE_CAER_PROPERTY))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.PRE_CAER_PROPERTY, TutorialData.Instance.preCaerProperties, false, false));
        }
        else if (HardModeConditionsMet() && forceTutCheck == ConditionalTutType.HARDMODE)
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.HARDMODE, TutorialData.Instance.hardmode, false));
        }
        else if (Slot4ConditionsMet() && forceTutCheck == ConditionalTutType.SLOT4UNLOCK)
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SLOT4UNLOCK, TutorialData.Instance.slot4unlock, false, false));
        }
        else if (SummonerReviewConditionsMet() && forceTutCheck == ConditionalTutType.SUMMONER_REVIEW)
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SUMMONER_REVIEW, TutorialData.Instance.summonerReview, false, false));
        }
        else if (SideQuestPart1StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1START))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1START, TutorialData.Instance.sideQuest_Part1Start, false));
        }
        else if (SideQuestPart1SpeedUpConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1SPEEDUP, TutorialData.Instance.sideQuest_Part1SpeedUp, false, false));
        }
        else if (SideQuestPart1CollectConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1COLLECT))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1COLLECT, TutorialData.Instance.sideQuest_Part1Collect, false, false));
        }
        else if (SideQuestPart1EndConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART1END))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART1END, TutorialData.Instance.sideQuest_Part1End, true, false));
        }
        else if (SideQuestPart2StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART2START))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART2START, TutorialData.Instance.sideQuest_Part2Start, false, false));
        }
        else if (SideQuestPart2EndConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_PART2END))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_PART2END, TutorialData.Instance.sideQuest_Part2End, false, false));
        }
        else if (SideQuestFirstLossConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.SIDEQUEST_FIRSTLOSS))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SIDEQUEST_FIRSTLOSS, TutorialData.Instance.sideQuest_FirstLoss, false, false));
        }
        else if (DraftDungeonPart1StartConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.DRAFTDUNGEON_PART1START))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.DRAFTDUNGEON_PART1START, TutorialData.Instance.draftDungeon_Part1Start, false));
        }
        else if (LootTokenConditionsMet() && forceTutCheck == ConditionalTutType.LOOT_TOKEN)
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.LOOT_TOKEN, TutorialData.Instance.lootToken));
        }
        else if (QuickLootConditionsMet() && (forceTutCheck == ConditionalTutType.NONE || forceTutCheck == ConditionalTutType.QUICK_LOOT))
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.QUICK_LOOT, TutorialData.Instance.quickLoot, false, false));
        }
        else if (SpeedConditionsMet() && forceTutCheck == ConditionalTutType.SPEED)
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.SPEED, TutorialData.Instance.speed, false, false));
        }
        else if (AutoPlayConditionsMet() && forceTutCheck == ConditionalTutType.AUTOPLAY)
        {
            StartCoroutine(DoConditionalTutorial(ConditionalTutType.AUTOPLAY, TutorialData.Instance.autoPlay, false, false));
        }

        // StartCoroutine runs DoConditionalTutorial up to its first yield, so isTutorial is
        // already true here when a tutorial started. It is false when the coroutine returned early
        // on game state or nothing matched.
        return isTutorial;
    }

    /// <summary>
    /// Runs once in the village when the user owns any pet.
    /// </summary>
    private bool FirstPetTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.FIRST_PET))
            return false;

        if (BlitzHelper.currentUser.pets != null && BlitzHelper.currentUser.pets.Values.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs in the village when the last battle recorded in BattleInitData has an ID above 0 and
    /// was not won.
    /// </summary>
    private bool FirstDefeatTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.FIRST_DEFEAT))
            return false;

        if (BattleInitData.GetBattleID() > 0 && !BattleInitData.lastBattleWon) //a battle has been attempted and was lost
        {
            return true;
        }

        return false;
    }

    private bool ArenaFirstBattleTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        // A user who already holds the first placement match key gets this tutorial marked done
        // without running it. Otherwise the user level must reach the "pvp" unlock level.
        if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[0]))
        {
            AddTutorialKey(ConditionalTutType.ARENA_START_FIRST_BATTLE);
            return false;
        }

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_BATTLE))
            return false;

        return BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp");
    }
    private bool ArenaFirstWinTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_WIN))
            return false;

        // When the second placement match key is held, this adds the ARENA_START_FIRST_BATTLE key
        // and returns false. Otherwise it needs the first placement key plus a finished
        // first-battle tutorial.
        if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[1]))
        {
            AddTutorialKey(ConditionalTutType.ARENA_START_FIRST_BATTLE);
            return false;
        }
        return BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[0]) && UserHasConditionalCompletionKey(ConditionalTutType.ARENA_START_FIRST_BATTLE);
    }

    private bool ArenaPostStartTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_POST_START))
            return false;

        // Needs the pvp unlock level and the first placement match key.
        return BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("pvp") && BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[0]);
    }
    private bool ArenaEndTutorialConditionsMet()
    {
        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (UserHasConditionalCompletionKey(ConditionalTutType.ARENA_END))
            return false;

        // Runs once the third placement match key (index 2) is held.
        return BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[2]);
    }


    private bool SkillGemTutorialConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SKILL_GEM))
            return false;

        // A class 86 unit that already has unit key 101 gets this tutorial marked done without
        // running it. Otherwise it needs a ready village without the PvP menu open, and HasItems
        // must accept item 341 with quantity 5.
        if (BlitzHelper.currentUser.GetUnitByClassID(86).unitKeys.ContainsKey(101))
        {
            AddTutorialKey(ConditionalTutType.SKILL_GEM);
            return false;
        }

        if (VillageManager.Instance == null || !VillageManager.Instance.IsReady() || VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Pvp))
            return false;

        if (BlitzHelper.currentUser.HasItems(new Dictionary<int, int>() { { 341, 5 } }))
        {
            return true;
        }

        return false;
    }

    private bool PreCaerPropertiesConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.PRE_CAER_PROPERTY))
            return false;

        // Runs when a hero picker is open with a selected mission whose battle ID is 203.
        if (GameObject.FindObjectOfType<subMenu_HeroPicker>() != null && GameObject.FindObjectOfType<subMenu_HeroPicker>().m_SelectedMission != null && GameObject.FindObjectOfType<subMenu_HeroPicker>().m_SelectedMission.m_BattleID == 203)
        {
            return true;
        }

        return false;
    }

    private bool Slot4ConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SLOT4UNLOCK))
            return false;

        // Needs the map menu open with hero windows, the "fourth slot" unlock level, and a picker
        // not in PvP mode.
        if (GameObject.FindObjectOfType<MapHeroWindows>() == null || VillageManager.Instance == null || !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
            return false;

        if (BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("fourth slot") && !GameObject.FindObjectOfType<subMenu_HeroPicker>().IsPVPMode())
        {
            return true;
        }

        return false;
    }

    private bool SummonerReviewConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SUMMONER_REVIEW))
            return false;

        // Runs whenever the summoner menu exists and the key is not yet held;
        // CheckForConditionalTutorials offers it only when it is forced.
        if (VillageManager.TryGetMenu<menu_HeroSummoner>() == null)
            return false;

        return true;
    }

    private bool HardModeConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.HARDMODE))
        {
            return false;
        }

        // Runs while the map is open, once the configured hard mode battle is beaten and the first
        // skein hard battle is not.
        if (BattleDB.BattleIsBeaten(GSProperties.ByIdAsInt(HARD_MODE_TUTORIAL_BATTLE_PROPERTY)))
        {
            if (!BattleDB.BattleIsBeaten(BattleDB.HARD_BATTLE_ID_SKEIN_1))
            {
                return VillageManager.Instance != null && VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map);
            }
        }

        return false;
    }

    /// <summary>
    /// Needs the user's class 86 unit to hold enough rank-up tokens and the user to afford the coin
    /// cost. Example: 30 tokens against a cost of 20 gives a ratio of 1.5 and passes, while 10
    /// gives 0.5 and fails. With no cost data the token check is already false, and the coin test
    /// uses int.MaxValue.
    /// </summary>
    private bool RankupTutorialConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.RANKUP))
        {
            return false;
        }

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        int classIdToCheck = 86;

        if (BlitzHelper.currentUser.GetUnitByClassID(classIdToCheck) != null)
        {
            Character timCs = BlitzHelper.currentUser.GetUnitByClassID(classIdToCheck);
            GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(timCs);

            bool itemCheck = false;

            if (rankUpCosts != null && BlitzHelper.currentUser.items.ContainsKey(timCs.tokenItemID))
            {
                float percent = (float)BlitzHelper.currentUser.items[timCs.tokenItemID] / (float)rankUpCosts.tokenQuantity;

                if (percent >= 1)
                {
                    itemCheck = true;
                }
            }

            int costToCheck = rankUpCosts != null ? rankUpCosts.coinCost : int.MaxValue;
            if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, costToCheck))
            {
                itemCheck = false;
            }

            return itemCheck;
        }

        return false;
    }

    private bool SideQuestPart1StartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        // Depends only on the user level reaching the "side quests" unlock level, once the village
        // is active.
        bool levelMet = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("side quests");

        return levelMet;
    }

    private bool SideQuestPart1SpeedUpConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        // Needs the first chain step done and a quest in frame 0. A quest already complete gets
        // this step marked done without running it.
        menu_SideQuests sideMenuRef = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

        if (sideMenuRef == null || sideMenuRef.questFrames[0].currentUserSideQuest == null)
        {
            return false;
        }
        if (sideMenuRef.questFrames[0].currentUserSideQuest.complete != 0)
        {
            AddTutorialKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP);
            return false;
        }

        return true;
    }

    private bool SideQuestPart1CollectConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1COLLECT))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1SPEEDUP))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideMenuRef = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

        if (sideMenuRef == null)
            return false;

        // Needs the speed-up step done. A missing or already collected quest in frame 0 gets this
        // step marked done without running it.
        if (sideMenuRef.questFrames[0].currentUserSideQuest == null || sideMenuRef.questFrames[0].currentUserSideQuest.collected != 0)
        {
            AddTutorialKey(ConditionalTutType.SIDEQUEST_PART1COLLECT);
            return false;
        }

        return true;
    }

    private bool SideQuestPart1EndConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1END))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1COLLECT))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        // Runs right after the collect step, while the side quests menu is still open.
        return VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests);
    }

    private bool SideQuestPart2StartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2START))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART1END))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideMenuRef = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideMenuRef == null)
            return false;

        // Runs only while the side quests menu shows its quest list.
        return sideMenuRef.currentState == menu_SideQuests.ScreenState.questList;
    }

    private bool SideQuestPart2EndConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2END))
            return false;

        if (!UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_PART2START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        menu_SideQuests sideMenuRef = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);
        if (sideMenuRef == null)
            return false;

        // Runs when frame 0's quest reports complete equal to 1 after the part 2 start step.
        if (sideMenuRef.questFrames[0].currentUserSideQuest == null || sideMenuRef.questFrames[0].currentUserSideQuest.complete != 1)
        {
            return false;
        }
        return true;
    }

    private bool SideQuestFirstLossConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SIDEQUEST_FIRSTLOSS))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        if (!VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_SideQuests))
            return false;

        menu_SideQuests sideQuestMenu = VillageManager.Instance.GetMenu<menu_SideQuests>(VillageManager.MenuType.Menu_SideQuests);

        // Runs when any frame's quest is complete (1) but not won (0), while the side quests menu
        // is open.
        for (int i = 0; i < sideQuestMenu.questFrames.Count; i++)
        {
            if (sideQuestMenu.questFrames[i].currentUserSideQuest != null && sideQuestMenu.questFrames[i].currentUserSideQuest.complete == 1 && sideQuestMenu.questFrames[i].currentUserSideQuest.won == 0)
            {
                return true;
            }
        }

        return false;
    }

    private bool DraftDungeonPart1StartConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.DRAFTDUNGEON_PART1START))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village)
            return false;

        // Needs an unlocked DraftDungeonManager and the "draft dungeon" unlock level.
        if (Singleton<DraftDungeonManager>.Instance == null || Singleton<DraftDungeonManager>.Instance.IsLocked())
        {
            return false;
        }

        bool levelMet = BlitzHelper.currentUser.GetLevel() >= GSLevelUnlock.ByFeature("draft dungeon");

        return levelMet;
    }

    private bool LootTokenConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.LOOT_TOKEN))
            return false;

        // Runs on a finished, won battle that had been beaten before, when at least one point of
        // quick loot stamina is available. It is offered only when forced, and only in battle.
        if (GameStateManager.GetGameState() != GameState.Battle || !BattleManager.IsBattleOver() || !BattleManager.DidPlayerWin())
            return false;

        if (!BattleInitData.battleHasBeenBeatenBefore || Singleton<QuickLootStaminaManager>.Instance.GetQuickLootStamina() < 1f)
            return false;


        return true;
    }

    private bool QuickLootConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.QUICK_LOOT))
            return false;

        if (GameStateManager.GetGameState() != GameState.Village || VillageManager.Instance == null || !VillageManager.Instance.IsMenuOpen(VillageManager.MenuType.Menu_Map))
            return false;

        menu_Map mapMenu = VillageManager.Instance.GetMenu<menu_Map>(VillageManager.MenuType.Menu_Map);
        // Needs the open map to show neither the hero picker nor the quick loot panel, and the
        // configured quick loot battle to be beaten.
        if (mapMenu.heroPicker.gameObject.activeSelf || mapMenu.m_QuickLoot.gameObject.activeSelf)
            return false;

        int battleId = GSProperties.ByIdAsInt(IntroTutorialManager.QUICK_LOOT_TUTORIAL_BATTLE_PROPERTY);
        return BattleDB.BattleIsBeaten(battleId);
    }

    private bool SpeedConditionsMet()
    {
        if (UserHasConditionalCompletionKey(ConditionalTutType.SPEED))
            return false;

        int battleId = GSProperties.ByIdAsInt(IntroTutorialManager.SPEED_TUTORIAL_BATTLE_PROPERTY);
        // Once the configured speed battle is beaten, the tutorial is marked done without running.
        // Before that, it runs only during an unfinished battle with that ID.
        if (BattleDB.BattleIsBeaten(battleId))
        {
            AddTutorialKey(ConditionalTutType.SPEED);
            return false;
        }

        if (GameStateManager.GetGameState() != GameState.Battle || BattleManager.IsBattleOver())
            return false;

        return BattleInitData.GetBattleID() == battleId;
    }
    /// <summary>
    /// Always false, so AUTOPLAY never starts even when forced.
    /// </summary>
    private bool AutoPlayConditionsMet()
    {
        return false;
    }

    /// <summary>
    /// True only for a mapped type whose key the user holds with a count above 0.
    /// </summary>
    private static bool UserHasConditionalCompletionKey(ConditionalTutType tutType)
    {
        return conditonalTutDoneKeys.ContainsKey(tutType) && BlitzHelper.currentUser.keys.ContainsKey(conditonalTutDoneKeys[tutType]) && BlitzHelper.currentUser.keys[conditonalTutDoneKeys[tutType]] > 0;
    }

    /// <summary>
    /// Marks a conditional tutorial done once. Unmapped types and keys already counted as done are
    /// ignored. The key is sent to the server and added locally with count 1 without waiting for a
    /// reply, so the next predicate check already sees it.
    /// </summary>
    public static void AddTutorialKey(ConditionalTutType tutType)
    {
        if (!conditonalTutDoneKeys.ContainsKey(tutType))
            return;

        if (UserHasConditionalCompletionKey(tutType))
            return;

        ServerManager.Instance.SendMSG_addKey(conditonalTutDoneKeys[tutType], false);
        BlitzHelper.currentUser.keys.Add(conditonalTutDoneKeys[tutType], 1);
    }

    /// <summary>
    /// Shows the general arrow's text box at textBoxPosition with the given text; it does not move
    /// or show the arrow itself.
    /// </summary>
    private void PointText(string text, Vector2 textBoxPosition)
    {
        overlay.arrowGeneralTextBox.gameObject.SetActive(true);
        overlay.arrowGeneralTextBox.anchoredPosition = textBoxPosition;
        overlay.arrowGeneralText.text = text;
    }

    /// <summary>
    /// Places the general arrow, pivot at bottom centre, at the target's screen-rect centre divided
    /// by the canvas scale, plus offset. Example: centre (600, 400) at canvas scale 2 with offset
    /// (0, 50) gives (300, 250).
    /// </summary>
    private void PointAt(RectTransform rectTransform, Vector2 offset, Vector3 scale)
    {
        overlay.arrowGeneral.gameObject.SetActive(true);
        overlay.arrowGeneralTextBox.gameObject.SetActive(false);
        overlay.arrowGeneral.anchorMin = Vector3.zero;
        overlay.arrowGeneral.anchorMax = Vector3.zero;
        overlay.arrowGeneral.pivot = new Vector2(0.5f, 0f);
        overlay.arrowGeneral.anchoredPosition = Util.ScreenRectForRectTransform(rectTransform).center / Util.GetCanvasScale(overlay.arrowGeneral) + offset;
        overlay.arrowGeneral.localScale = scale;
    }

    /// <summary>
    /// Clears the previous glow and arrow first, so only one of each exists. A glow needs showGlow
    /// and a RectTransform on the target. An arrow needs arrowData and a target, and shows
    /// arrowData.arrowText. A null target only clears.
    /// </summary>
    void CreateGlowAndArrowHighlight(bool showGlow, GameObject targetGo, TipArrowData arrowData = null)
    {
        ClearTutorialIndicators();

        if (targetGo != null)
        {
            RectTransform targetTransform = targetGo.GetComponent<RectTransform>();


            if (showGlow && targetTransform != null)
            {
                glowTest = UITutorialIndicator.CreateGlowIndicator(targetGo.transform, Vector2.zero, Vector2.zero);
            }
        }

        if (arrowData != null && targetGo != null)
        {
            indicatorTest = UITutorialIndicator.CreateArrowIndicator(targetGo.transform as RectTransform, Vector2.zero, arrowData.arrowText);
        }
    }

    /// <summary>
    /// Enables a UI type for the current intro step and records it once, so Start can lock it again
    /// after the step.
    /// </summary>
    void UIStateHelper_SetActiveForStep(UITutorialType uiType)
    {
        Singleton<UITutorialStateManager>.Instance.SetEnabled(uiType, true, true);
        if (!stepUIStatesToDisable.Contains(uiType))
        {
            stepUIStatesToDisable.Add(uiType);
        }
    }

    /// <summary>
    /// Hides every top bar element when a village exists and disables every UITutorialType value,
    /// which starts a tutorial from a fully locked UI.
    /// </summary>
    void UIStateHelper_SetAllTutorialStartState()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false);
        }
        foreach (UITutorialType type in System.Enum.GetValues(typeof(UITutorialType)))
        {
            Singleton<UITutorialStateManager>.Instance.SetEnabled(type, false, true);
        }
    }

    /// <summary>
    /// Developer helper: locks all UI for 4 seconds, then restores it (raising OnTutorialEnd) and
    /// clears isTutorial.
    /// </summary>
    public void DEVUIStateHelper_SetAllTutorialEndState()
    {
        StartCoroutine(destest());
    }

    IEnumerator destest()
    {
        isTutorial = true;
        UIStateHelper_SetAllTutorialStartState();
        yield return new WaitForSeconds(4);
        UIStateHelper_SetAllTutorialEndState();
        isTutorial = false;
        yield return null;
    }

    /// <summary>
    /// Enables every UITutorialType value. The village top bar is shown unless a PvP menu is open,
    /// the store button is made interactable, and badge tracking starts. OnTutorialEnd is then
    /// raised.
    /// </summary>
    void UIStateHelper_SetAllTutorialEndState()
    {
        foreach (UITutorialType type in System.Enum.GetValues(typeof(UITutorialType)))
        {
            Singleton<UITutorialStateManager>.Instance.SetEnabled(type, true, true);
        }
        if (VillageManager.Instance != null)
        {
            if (VillageManager.TryGetMenu<menu_Pvp>() == null)
            {
                VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, true, false, true);
            }
            VillageManager.Instance.m_ButtonStore.interactable = true;

            VillageManager.Instance.m_TrackingBadgeList.SetReadyToTrack();
        }

        if (OnTutorialEnd != null)
        {
            OnTutorialEnd();
        }
    }

    void CombatHelper_DisableHeroCrits()
    {
        // Sets tutorialCantCrit on every hero of the current battle; nothing in this class sets it
        // back.
        foreach (BattleCharacter battleCharacter in BattleManager.Instance().characterManager.heroes.Values)
        {
            battleCharacter.tutorialCantCrit = true;
        }
    }

    /// <summary>
    /// Writes the static value that SpecialMoveStarter reads for forced friendship combos. The
    /// battle step uses 0, 1, and float.MinValue after each battle.
    /// </summary>
    void CombatHelper_SetForcedHeroFriendshipChance(float val)
    {
        SpecialMoveStarter.tutorialFriendComboForceVal = val;
    }

    bool CombatHelper_IsBattleScene()
    {
        return GameStateManager.GetGameState() == GameState.Battle;
    }

    /// <summary>
    /// True when any of the user's units has an active pet.
    /// </summary>
    bool UserHasPet()
    {
        foreach (Character cs in BlitzHelper.currentUser.units.Values)
        {
            if (cs.activePet != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// NONE is the default argument of CheckForConditionalTutorials and means "no forced type"; it
    /// has no completion key.
    /// </summary>
    public enum ConditionalTutType
    {
        RANKUP,
        FIRST_DEFEAT,
        FIRST_PET,
        ARENA_START_FIRST_BATTLE,
        ARENA_POST_START,
        ARENA_END,
        SKILL_GEM,
        PRE_CAER_PROPERTY,
        NONE,
        HARDMODE,
        SLOT4UNLOCK,
        SUMMONER_REVIEW,
        ARENA_START_FIRST_WIN,
        SIDEQUEST_PART1START,
        SIDEQUEST_PART1SPEEDUP,
        SIDEQUEST_PART1COLLECT,
        SIDEQUEST_PART1END,
        SIDEQUEST_PART2START,
        SIDEQUEST_PART2END,
        SIDEQUEST_FIRSTLOSS,
        DRAFTDUNGEON_PART1START,
        LOOT_TOKEN,
        QUICK_LOOT,
        SPEED,
        AUTOPLAY
    }
}
