/*
 * Runs the start scene's boot sequence as one coroutine and owns the path that tears a session
 * down to boot again. When no user is logged in, Start fetches server endpoints if none are set
 * and sends the player to the social check. It then waits for the initial bundle downloads and the
 * streaming-asset preload before loading the login or custom-settings scene. When a user is logged
 * in, it starts the required-download task, spawns the intro tutorial, waits for achievements and
 * required bundles and runs one-time setup. It then walks through the GDPR dialog, notifications
 * and store startup before destroying itself. The static download flags outlive scene loads, and
 * RestartGame clears them together with most other global state.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using Core;

using DB;

using DG.Tweening;

using UnityEngine;
using UnityEngine.SceneManagement;

using I2.Loc;
using VALBEVIK;

public class StartSceneManager : MonoBehaviour
{
    public static int m_buildNum = 0;
    /// <summary>
    /// Compared with QualitySettings.GetQualityLevel() in ApplyQualitySettings to choose between
    /// the high and low frame-rate and anti-aliasing properties.
    /// </summary>
    static readonly int HIGH_QUALITY_LEVEL = 1;

    /// <summary>
    /// Property ids looked up through GSProperties.ByIdAsInt, so each string must match the id used
    /// in that data exactly.
    /// </summary>
    private static readonly string HIGH_QUALITY_TARGET_FRAMERATE = "high quality target framerate";
    private static readonly string LOW_QUALITY_TARGET_FRAMERATE = "low quality target framerate";
    private static readonly string HIGH_QUALITY_ANTI_ALIASING = "high quality anti aliasing";
    private static readonly string LOW_QUALITY_ANTI_ALIASING = "low quality anti aliasing";

    /// <summary>
    /// User key checked in Start's logged-in branch: when the user holds it, the streaming bundle
    /// bytes are unloaded at once instead of finishing the preload.
    /// </summary>
    private static readonly int INTRO_BATTLE_KEY = 151;

    bool loadSettingsScene = false;

    public const string SERVER_ADDRESS_DEV       = "http://dev-gameserver.example";
    public const string SERVER_ADDRESS_STABLE1   = "http://stable-gameserver.example";
    public const string SERVER_ADDRESS_STABLE2   = "http://stable2-gameserver.example";
    public const string SERVER_ADDRESS_TEST_LIVE = "http://203.0.113.10";
    public const string SERVER_ADDRESS_LIVE      = "http://gameserver.example";

    public DebugCanvasManager debugCanvas;
    public BlitzPlayerPrefs.GameMode gameMode;
    public SettingsScriptableObject settings;
    public bool autoLoadDemoBattle;
    bool readyToPlay;
    public bool useStreamingAssetBundles;
    public GameObject rockAura;
    public GameObject rockSpiral;
    public Animator rockAnimator;
    public float rockAuraDelay = 3;
    public GameObject loadingManager;

    public GameObject introTutorialPrefab;

    /// <summary>
    /// Starts true and is set true again before each dialog is shown; only onGDPRAgree clears it,
    /// which releases the wait loop in Start.
    /// </summary>
    private bool m_WaitingOnGDPR = true;

    /// <summary>
    /// Static so they survive scene loads. The task is created only while it is null and the flag
    /// is false, the flag turns true at the end of DoRequiredDownloads, and RestartGame stops the
    /// task and clears both.
    /// </summary>
    private static bool s_RequiredDownloadsDone;
    private static TaskManager.Task s_RequiredDownloadsTask;

    /// <summary>
    /// Callback handed to EndpointManager.Initialize in Start. It copies the fetched endpoints into
    /// the static Settings, derives the game mode from the environment name and forwards the values
    /// to analytics. For example, "stable" selects GameMode.Stable, "release" gives Release and
    /// "rc" gives RC, while any other value stays Dev.
    /// </summary>
    public static void InitializeFromEndpoints(string url, EndpointsObject endpointsObj)
    {
        Settings.serverAddress = endpointsObj.gameServer;
        Settings.assetBundleAddress = endpointsObj.assetBundleLocation;
        Settings.jsonAddress = endpointsObj.jsonLocation;
        Settings.enviroment = endpointsObj.enviroment;

        //TESTEST: Verification for end point updates, disable for production releases
        Debug.Log("::::::::::::::::::::: endpoint settings :::::::::::::::::::::");
        Debug.Log(Settings.serverAddress);
        Debug.Log(Settings.assetBundleAddress);
        Debug.Log(Settings.jsonAddress);
        Debug.Log(Settings.enviroment);
        Debug.Log("::::::::::::::::::::::::::::::::::::::::::::::::::::::::::");

        BlitzPlayerPrefs.GameMode gameModeFromServerEndpoints = BlitzPlayerPrefs.GameMode.Dev; // Default

        // A null environment string matches no case, so it also keeps the Dev default.
        switch (Settings.enviroment)
        {
            case "release":
            {
                gameModeFromServerEndpoints = BlitzPlayerPrefs.GameMode.Release;
                break;
            }
            case "stable":
            {
                gameModeFromServerEndpoints = BlitzPlayerPrefs.GameMode.Stable;
                break;
            }
            case "rc":
            {
                gameModeFromServerEndpoints = BlitzPlayerPrefs.GameMode.RC;
                break;
            }
        }

        BlitzPlayerPrefs.setupGameMode(gameModeFromServerEndpoints);

        // These attributes read the Settings fields assigned just above, so they report the new
        // endpoint values.
        Analytics.Instance.UpdateCommonAttribute("environment", Settings.enviroment);
        Analytics.Instance.UpdateCommonAttribute("game_server", Settings.serverAddress);
        Analytics.Instance.UpdateCommonAttribute("assetbundle", Settings.assetBundleAddress);
        AnalyticsManager.Instance.SetUrl(endpointsObj.analyticsServer);
        AnalyticsManager.Instance.DoEndpoints(url,
            Settings.assetBundleAddress,
            Settings.serverAddress,
            Settings.jsonAddress,
            Settings.enviroment
        );
    }

    /// <summary>
    /// Lowers the screen resolution when the native pixel count exceeds the target for the current
    /// quality level, which is 1920x1080 at level 1 and 1280x720 otherwise. It stretches one side
    /// so the native aspect ratio is kept, and it never raises the resolution.
    /// </summary>
    void SetResolution()
    {
        int setWidth = 1280;
        int setHeight = 720;

        // The literal 1 here is the same level as HIGH_QUALITY_LEVEL.
        if (QualitySettings.GetQualityLevel() == 1)
        {
            setWidth = 1920;
            setHeight = 1080;
        }

        Debug.Log("TESTEST Mem: " + SystemInfo.graphicsMemorySize + " Level: " + SystemInfo.graphicsShaderLevel);

        int currentResolution = Screen.width * Screen.height;
        int desiredResolution = setWidth * setHeight;

        // If native resolution is higher than we want
        if (currentResolution > desiredResolution)
        {
            // Taking Util.ASPECT_16_9 as 16/9: a 2960x1440 screen at level 1 has 4,262,400 pixels
            // against 2,073,600. Its aspect of 2.056 divided by 1.778 is 1.15625, so the width
            // becomes ceil(1.15625 * 1920) = 2220, giving 2220x1080.
            float aspectScalar = (float)Screen.width / (float)Screen.height;
            if (!Mathf.Approximately(aspectScalar, Util.ASPECT_16_9))
            {
                if (aspectScalar > Util.ASPECT_16_9)
                {
                    // Use width
                    aspectScalar /= Util.ASPECT_16_9;
                    setWidth = Mathf.CeilToInt(aspectScalar * setWidth);
                    Debug.Log("QualityManager: Stretching horizontally");
                }
                else
                {
                    // Use height
                    aspectScalar /= Util.ASPECT_16_9;
                    // Example: a 2048x1536 screen at a low level has aspect 1.333, and its ratio
                    // to 16/9 is 0.75. The height becomes ceil(720 / 0.75) = 960, so the
                    // resolution set is 1280x960.
                    setHeight = Mathf.CeilToInt((1f / aspectScalar) * setHeight);
                    Debug.Log("QualityManager: Stretching vertically");
                }
            }

            Debug.Log("QualityManager: Setting resolution to " + setWidth + "x" + setHeight + ", native " + Screen.width + "x" + Screen.height);
            // The third argument requests full screen.
            Screen.SetResolution(setWidth, setHeight, true);
        }
    }

    /// <summary>
    /// Picks the quality level, applies the matching target frame rate and anti-aliasing from the
    /// property data, then resizes the screen. It is called near the end of DoRequiredDownloads,
    /// after the required bundles and ClassDB.init.
    /// </summary>
    void ApplyQualitySettings()
    {
        string qualityReason;
        // The player's choice in the profile's options stands unless a dev tool forces a level.
        if (GSQuality.s_ForcedQuality < 0)
        {
            // Reached only when s_ForcedQuality is negative, meaning nothing is forced; the saved
            // option is loaded into it, and it stays -1 when no option was saved.
            GSQuality.s_ForcedQuality = PlayerPrefs.GetInt(menu_Options02.QUALITY_PREF_KEY, -1);
        }
        // GetDeviceQuality returns the level and, through qualityReason, text that is only logged
        // at the end.
        QualitySettings.SetQualityLevel(GSQuality.GetDeviceQuality(out qualityReason));

        int highQualityFrameRate = GSProperties.ByIdAsInt(HIGH_QUALITY_TARGET_FRAMERATE);
        int lowQualityFrameRate = GSProperties.ByIdAsInt(LOW_QUALITY_TARGET_FRAMERATE);
        int highQualityAntiAliasing = GSProperties.ByIdAsInt(HIGH_QUALITY_ANTI_ALIASING);
        int lowQualityAntiAliasing = GSProperties.ByIdAsInt(LOW_QUALITY_ANTI_ALIASING);

        if (QualitySettings.GetQualityLevel() == HIGH_QUALITY_LEVEL)
        {
            Application.targetFrameRate = highQualityFrameRate;
            QualitySettings.antiAliasing = highQualityAntiAliasing;
        }
        else
        {
            Application.targetFrameRate = lowQualityFrameRate;
            QualitySettings.antiAliasing = lowQualityAntiAliasing;
        }

        // Must run after the quality level is set, because SetResolution reads that level to
        // choose its target size.
        SetResolution();

        Debug.Log("StartSceneManager.Start: Set quality level to " + QualitySettings.GetQualityLevel() + "." + "\n" + qualityReason +
           "\nModel Name: \"" + SystemInfo.deviceModel + "\"" +
            "\nGPU Name: \"" + SystemInfo.graphicsDeviceName + "\"");
    }

    /// <summary>
    /// Boot coroutine of the scene. The logged-out branch ends inside itself after loading the next
    /// scene. Only the logged-in branch goes on to the GDPR, notification and store steps, which
    /// end with this object being destroyed.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        Debug.LogWarning("StartScene scene loaded");
        yield return null;

        // Sets the MONO_REFLECTION_SERIALIZER environment variable only on the macOS player.
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        }

        Input.multiTouchEnabled = false;

        // LoginManager.loggedIn picks the branch: the first prepares a fresh boot up to the login
        // scene, the else branch prepares a logged-in user for the intro.
        if (!LoginManager.loggedIn)
        {
            //TESTEST: If no endpoints are set, try to download an endpoint file.
            // Start loading managment at this stage, in certain instances this TS will complete before the loading manager can startup
            if (string.IsNullOrEmpty(Settings.serverAddress))
            {
                // Get the LoadingManager we made for the late PB tutorial
                LoadingManager preExistingLoadingManager = FindObjectOfType<LoadingManager>();
                // A LoadingManager already in the scene is reused; otherwise one is spawned from
                // the prefab and kept across scene loads, so LoadingManager.Instance exists for
                // the calls below.
                if (preExistingLoadingManager == null)
                {
                    // Spawn the new LoadingManager
                    GameObject loadingManagerObj = Instantiate(loadingManager);
                    DontDestroyOnLoad(loadingManagerObj);
                }

                // Fake progress temporarily while we await Endpoint results
                LoadingManager.Instance.ApproachProgress(0.6f, 50f);
                yield return null;
                // The bar is moved toward 0.6 while endpoints are awaited, and this loop then
                // holds until any fade of the loading screen is over.
                while (LoadingManager.Instance.isFading)
                {
                    yield return null;
                }
                yield return null;

                // Start endpoint routine that fills the Settings.serverAddress
                yield return EndpointManager.Instance.Initialize(InitializeFromEndpoints);
                // Initialize runs InitializeFromEndpoints with the fetched data, which is what
                // fills Settings.serverAddress.
                yield return null;

                // If there was nothing there, exit this loop until we get an endpoint file
                if (string.IsNullOrEmpty(Settings.serverAddress)) {
                    // If the address is still empty, Start ends here and the scene stays as it is;
                    // nothing in this method retries.
                    yield break;
                }

                yield return null;
            }

            bool doSocialCheck = true;

            // doSocialCheck is true. Until SocialManager reports its check-in done, the social
            // account scene is loaded and this coroutine stops.
            if (doSocialCheck && !SocialManager.Instance.userCheckinDone)
            {
                SceneManager.LoadScene("SocialAccountCheck");
                yield break;
            }

            // Sets the flag only when it is absent, so a 0 saved earlier is kept; the logged-in
            // branch reads it together with devStart_doIntro.
            if (!PlayerPrefs.HasKey("devStart_newUser"))
            {
                PlayerPrefs.SetInt("devStart_newUser", 1);
            }

            BlitzHelper.internalVersion = settings.internalGameVersion.ToString();

            // Start Big Load
            LoadingManager.Instance.ShowBigLoad();

            yield return null;

            yield return null;

            // Copied before the downloads, so the scene choice made after them uses the value
            // Settings held at this point.
            loadSettingsScene = Settings.loadCustomSettingsScene;
            readyToPlay = false;
            
            yield return null;

            // Grab a set of initial assets before we proceed into the game. We do this on another task
            // in order to asynchronously grab ABM assets, while the StreamingBundlesManager works on a
            // seperate CPU thread. This is done to optimize our loading, as asynchronous cross-threading
            // performs very quickly.
            yield return DoInitialDownloadsAndStreamingAssets();
            
            // Start Auto-Demo battle
            if (autoLoadDemoBattle)
            {
                // With autoLoadDemoBattle, no scene is loaded here; only readyToPlay is set and
                // the scene stays.
                readyToPlay = true;
            }
            else
            {
                if (loadSettingsScene)
                {
                    // Waits half a second before loading the custom settings scene; the login
                    // scene is loaded without that pause.
                    yield return new WaitForSeconds(0.5f);
                    SceneManager.LoadScene("CustomSettings");
                }
                else
                {
                    SceneManager.LoadScene("LoginScene");
                }
            }

            yield break;
        }
        else
        {
            // Holding the intro battle key means the preload does not need finishing; otherwise
            // Start waits for FinishPreloadingStreamingAssets before going on.
            if (BlitzHelper.currentUser.HasKey(INTRO_BATTLE_KEY))
            {
                // The battle bundle is already downloaded, so just unload the streaming bundle bytes immediately.
                StreamingBundlesManager.Instance.UnloadStreamingBundleBytes();
            }
            else
            {
                yield return StartCoroutine(FinishPreloadingStreamingAssets());
            }

            // A rerun of Start while the task is running, or after it has finished, starts no
            // second task. The task runs beside this coroutine, which waits for its flag further
            // down.
            if (s_RequiredDownloadsTask == null && !s_RequiredDownloadsDone)
            {
                s_RequiredDownloadsTask = TaskManager.Instance.CreateTask(DoRequiredDownloads());
                s_RequiredDownloadsTask.Start();
            }

            bool introTakeOver = false;

            // The intro tutorial object is created on each logged-in run, and introTakeOver is set
            // right after.
            GameObject playerOnTutorial = Instantiate(introTutorialPrefab) as GameObject;
            introTakeOver = true;
            // The intro loads its scene while this start goes on (GDPR, notifications, the store):
            // kept until its end.
            DontDestroyOnLoad(gameObject);

            // Dev start preferences: for a new user with devStart_doIntro at 0, the server is
            // asked to grant the experience for level 5. It is also asked to add the win key of
            // every battle on map 2000, and that call is sent only when at least one such battle
            // exists.
            if (PlayerPrefs.HasKey("devStart_newUser") && PlayerPrefs.GetInt("devStart_newUser") == 1
                && PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0)
            {
                ServerManager.Instance.SendMSG_giveUserExp(AccountLevelDB.ExpToLevel(5));

                List<int> newKeys = new List<int>();
                foreach (BattleDB.BattleDBItem battle in BattleDB.GetAllBattles().Values)
                {
                    if (battle.mapID == 2000)
                    {
                        newKeys.Add(battle.winKey);
                    }
                }

                if (newKeys.Count > 0)
                {
                    ServerManager.Instance.SendMSG_addKeys(newKeys.ToArray(), true);
                }
            }

            // When the intro is skipped and the first tutorial-end key is missing, the tutorial is
            // marked completed.
            if (PlayerPrefs.HasKey("devStart_doIntro") && PlayerPrefs.GetInt("devStart_doIntro") == 0 &&
                !BlitzHelper.currentUser.keys.ContainsKey(IntroTutorialManager.KEY_TUTORIAL_END_1))
            {
                TutorialProgressManager.tutorialCompleted();
            }

            AchievementManager.Instance.LoadPlayerAchievementProgress();

            // Polls every frame until achievement progress is loaded; there is no timeout.
            while (!AchievementManager.Instance.IsPlayerProgressLoaded())
            {
                yield return null;
            }

            // Waits for the static flag set by DoRequiredDownloads, whether that task was started
            // above or by an earlier run.
            if (!s_RequiredDownloadsDone)
            {
                Debug.LogWarning("<color=maroon>Wait for required downloads</color>");
                yield return new WaitUntil(() => s_RequiredDownloadsDone);
            }

            // Random background downloads stay off until the user holds the final tutorial
            // checkpoint key. Without it, OnTutorialEnd is subscribed to allow them and queue the
            // tutorial-gated bundles later.
            int tutorialKey = GSProperties.ByIdAsInt("final tutorial checkpoint key");
            bool hasTutorialKey = BlitzHelper.currentUser.HasKey(tutorialKey);
            ABMs.SetRandomDownloadingAllowed(hasTutorialKey);

            if (!hasTutorialKey)
            {
                IntroTutorialManager.OnTutorialEnd += OnTutorialEnd;
            }

            ELog.startTimer("onceOffStuff");

            // startSceneRan makes this setup run once per session; RestartGame sets it back to
            // false.
            if (!BlitzHelper.startSceneRan)
            {
                yield return StartCoroutine(doOnceOffStuff());
            }

            ELog.endTimer("onceOffStuff");

            Resources.UnloadUnusedAssets();

            BlitzHelper.startSceneRan = true;

            LoadingManager.Instance.MarkPartialProgress(0.6f);

            if (!introTakeOver)
            {
                ELog.startTimer("villageLoad");
                PostBattleClearManager.Instance.EnterVillage();
            }
        }

        yield return null;

        // GDPR dialog
        Debug.Log("HI SAM");
        Debug.Log("GDPR: Starting");
        // In an enforced country the dialog is shown repeatedly until the agreement check passes,
        // and each showing waits until onGDPRAgree clears m_WaitingOnGDPR.
        CMPGDPRUtils.Initialize();
        if (CMPGDPRUtils.Instance.checkIsGDPREnforcedCountry())
        {
            Debug.Log("GDPR: IN CORRECT COUNTRY");
            Debug.Log("CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates(): " + CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates());

            bool agreed = CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();

            while (agreed == false)
            {
                Debug.Log("GDPR agreed: " + agreed);

                // The dialog is given this object's name, and onGDPRAgree on this object receives
                // the answer. Whatever the answer says, agreement is read again after it arrives.
                CMPGDPRUtils.Instance.showGDPRDialog(gameObject.name);
                m_WaitingOnGDPR = true;
                while (m_WaitingOnGDPR)
                    yield return null;

                agreed = CMPGDPRUtils.Instance.checkIfGDPRAgreedPolicyUpdates();
            }
        }
        Debug.Log("GDPR: Ending");

        NotificationManager.Instance.Init();

        // Waits up to about one second of unscaled time for the store to initialize, logging a
        // warning when the time runs out. The wait is skipped when there is no IAPPurchaser
        // instance.
        float iapInitTimeout = 1.0f;
        Debug.Log("Initializing IAPPurchaser");
        if (IAPPurchaser.Instance != null)
        {
            while (IAPPurchaser.Instance.IsInitialized() == false && iapInitTimeout > 0f)
            {
                iapInitTimeout -= Time.unscaledDeltaTime;

                if (iapInitTimeout <= 0f)
                {
                    Debug.LogWarning("IAPPurchaser failed to initialize within 2 seconds");
                }

                yield return null;
            }
        }
        // Ends the object kept alive by DontDestroyOnLoad earlier, once the boot sequence is over.
        Destroy(gameObject);
    }

    /// <summary>
    /// Receives the GDPR dialog's answer as a string. The value is only logged; clearing the flag
    /// lets Start check agreement again.
    /// </summary>
    public void onGDPRAgree(string isAgreed)
    {
        Debug.LogWarning("GDPR: " + isAgreed);
        m_WaitingOnGDPR = false;
    }

    /// <summary>
    /// Returns the existing menus ABM or creates one at the given address. The env and char
    /// variants follow the same pattern, so DoInitialDownloads and DoRequiredDownloads share the
    /// same three managers whichever runs first.
    /// </summary>
    private ABM GetOrCreateMenusABM(string address)
    {
        if (MenusABM.Exists())
        {
            return MenusABM.Get();
        }

        return MenusABM.Create(address);
    }

    private ABM GetOrCreateEnvABM(string address)
    {
        if (EnvABM.Exists())
        {
            return EnvABM.Get();
        }

        return EnvABM.Create(address);
    }

    private ABM GetOrCreateCharABM(string address)
    {
        if (CharABM.Exists())
        {
            return CharABM.Get();
        }

        return CharABM.Create(address);
    }

    /// <summary>
    /// Runs the initial downloads and the streaming-asset preload as two TaskManager tasks at the
    /// same time. It returns only when both report Complete, and the Start callbacks only log the
    /// big-load time.
    /// </summary>
    private IEnumerator DoInitialDownloadsAndStreamingAssets()
    {
        // Create two tasks that will run in unity IEnumerators on the same thread
        TaskManager.Task downloads = TaskManager.Instance.CreateTask(DoInitialDownloads());
        TaskManager.Task streamingAssets = TaskManager.Instance.CreateTask(StartPreloadingStreamingAssets());

        // When these finish running, we can print that the task is complete
        downloads.Start(() =>
        {
            Debug.LogWarningFormat("<color=maroon>DOWNLOADS COMPLETE</color> {0}", LoadingManager.Instance.GetBigLoadTime());
        });

        streamingAssets.Start(() =>
        {
            Debug.LogWarningFormat("<color=maroon>PRELOAD COMPLETE</color> {0}", LoadingManager.Instance.GetBigLoadTime());
        });

        // This while loop will run on the main thread, and will not allow the game
        // to continue until both tasks are complete.
        while (!downloads.Complete || !streamingAssets.Complete)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Creates the three ABMs, waits for ABMs to initialize and loads the core menus bundles plus
    /// the env and char base bundles, showing byte progress until all three lists are done. It then
    /// instantiates the audio and language sources from the menus bundles and waits for
    /// DMBundleUtil.
    /// </summary>
    private IEnumerator DoInitialDownloads()
    {
        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Initialize ABMs {0}</color>", LoadingManager.Instance.GetBigLoadTime());

        ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
        ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
        ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);

        while (Core.ABMs.Initialized() == false)
        {
            yield return null;
        }

        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Start downloading required bundles {0}</color>", LoadingManager.Instance.GetBigLoadTime());

        // Even though we should already have them in memory or finish downloading them by
        // the time these bundles start to load, go ahead and do it anyway to make sure.
        List<string> bundles = new List<string>
        {
            "audiosource",
            "languagesource",
            "bindata"
        };

        bundles.Add(DMBundleUtil.ABM_MENUS_BUNDLE);

        BundleListHandle menusAssetLoader = menusABM.LoadBundleList(bundles, true);
        BundleListHandle envAssetLoader = envABM.LoadBundleList(new List<string> { DMBundleUtil.ABM_ENV_BUNDLE }, true);
        BundleListHandle charAssetLoader = charABM.LoadBundleList(new List<string> { DMBundleUtil.ABM_CHAR_BUNDLE }, true);
        // This bundle is requested on the char ABM, but no handle here waits for it.
        charABM.LoadBundle("shardofwhispers_bundle", false, false);
        LoadingManager.Instance.SetDownloadingTextActive(true);

        while (!menusAssetLoader.IsDone() || !envAssetLoader.IsDone() || !charAssetLoader.IsDone())
        {
            long currentBytes = 0;
            long totalBytes = 0;

            // Both counters are filled by reference. A total of 0 hides the download text;
            // otherwise current over total bytes is shown each frame.
            ABMs.GetBytes(ref currentBytes, ref totalBytes);

            if (totalBytes == 0)
            {
                // If there's no bytes to download, then we aren't downloading anything
                LoadingManager.Instance.SetDownloadingTextActive(false);
            }
            else
            {
                LoadingManager.Instance.SetDownloadedBytesText(currentBytes, totalBytes);
            }
            yield return null;
        }

        // Single instance lack of continuity strikes again
        LoadingManager.Instance.SetDownloadingTextActive(false);

        // Both assets come from the audiosource and languagesource bundles listed above, which are
        // loaded by this point. A null result only logs an error inside the two loaders.
        LoadedAudioSource(menusABM.LoadAsset<GameObject>("audiosource", "MasterAudio"));
        LoadedLanguageSource(menusABM.LoadAsset<GameObject>("languagesource", "LanguageSourceMain"));

        DMBundleUtil.Initialize();

        while (!DMBundleUtil.IsInitialized())
        {
            yield return null;
        }

        Debug.LogFormat("<color=maroon>StartSceneManager.DoInitialDownloads() Complete {0}</color>", LoadingManager.Instance.GetBigLoadTime());
    }

    /// <summary>
    /// Starts the streaming-bundle preload and waits for its callback. success stays null until the
    /// callback runs, so WaitWhile blocks until then and success.Value is set for the log. A false
    /// result is logged but does not stop the boot.
    /// </summary>
    private IEnumerator StartPreloadingStreamingAssets()
    {
        Debug.LogWarning("<color=maroon>Start preloading streaming assets</color>");

        bool? success = null;

        StreamingBundlesManager.Instance.StartPreloadingStreamingAssetBundles((bool result) =>
        {
            success = result;
        });

        yield return new WaitWhile(() => success == null);

        Debug.LogFormat("<color=maroon>Started preloading streaming bundles with result: {0}</color>", success.Value);
    }

    /// <summary>
    /// Finishing half of the preload, used by the logged-in branch when the intro battle key is
    /// missing. It also marks the loading bar at 0.5 and moves it toward 0.8 while it waits.
    /// </summary>
    private IEnumerator FinishPreloadingStreamingAssets()
    {
        Debug.LogWarning("<color=maroon>Finish preloading streaming assets</color>");

        bool? success = null;

        LoadingManager.Instance.MarkPartialProgress(0.5f);
        LoadingManager.Instance.ApproachProgress(0.8f, 5f);

        StreamingBundlesManager.Instance.FinishPreloadingStreamingAssetBundles((bool result) =>
        {
            success = result;
        });

        yield return new WaitWhile(() => success == null);

        Debug.LogFormat("<color=maroon>Finished preloading streaming bundles with result: {0}</color>", success.Value);
    }

    /// <summary>
    /// Background task started from Start's logged-in branch. It sets each ABM's download slot
    /// count from properties, marks the queue entries flagged required plus the intro, tutorial and
    /// battle bundles as required and waits for them; everything else is only queued. It then
    /// initializes ClassDB, applies quality settings and sets s_RequiredDownloadsDone, which
    /// releases Start.
    /// </summary>
    private IEnumerator DoRequiredDownloads()
    {
        DMBundleUtil.Initialize();

        while (DMBundleUtil.IsInitialized() == false)
        {
            yield return null;
        }

        Debug.Log("StartSceneManager.doBasicRequirements() Initialize menus ABM " + LoadingManager.Instance.GetBigLoadTime());

        ABM menusABM = GetOrCreateMenusABM(Settings.assetBundleAddress);
        ABM envABM = GetOrCreateEnvABM(Settings.assetBundleAddress);
        ABM charABM = GetOrCreateCharABM(Settings.assetBundleAddress);

        while (Core.ABMs.Initialized() == false)
        {
            yield return null;
        }

        Debug.Log("StartSceneManager.doBasicRequirements() Start downloading required bundles " + LoadingManager.Instance.GetBigLoadTime());

        menusABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("menus ABM download slots"));
        envABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("env ABM download slots"));
        charABM.SetDownloadSlotCount(GSProperties.ByIdAsInt("chars ABM download slots"));

        List<BundleListHandle> requiredLoaders = new List<BundleListHandle>();

        List<GSDownloadQueue> sortedQueue = GSDownloadQueue.sortedDownloadQueue();

        int tutorialKey = GSProperties.ByIdAsInt("final tutorial checkpoint key");
        bool hasTutorialKey = BlitzHelper.currentUser.HasKey(tutorialKey);

        foreach (GSDownloadQueue entry in sortedQueue)
        {
            // An entry whose directory is null or names no existing ABM is logged and skipped, so
            // the other entries still go through.
            if (entry.directory == null || Core.ABMs.Exists(entry.directory) == false)
            {
                Debug.LogError(Str.Build("StartSceneManager.doBasicRequirements: Download entry with id ", entry.id, " has a null directory."));
                continue;
            }

            if (entry.required)
            {
                Core.ABMs.Get(entry.directory).SetBundleRequired(entry.assetbundle);
                requiredLoaders.Add(new BundleListHandle(Core.ABMs.Get(entry.directory), new List<string> { entry.assetbundle }));
            }
            else
            {
                // Optional entries flagged waitForTutorial are held back until the user has the
                // final tutorial checkpoint key; OnTutorialEnd queues them later.
                if (entry.waitForTutorial == false || hasTutorialKey)
                {
                    Core.ABMs.Get(entry.directory).AddBundleToDownloadQueue(entry.assetbundle);
                }
            }
        }

        // The code used to load these assets is currently broken for in our CustomSettings and Intro scenes.
        // Just bundle these assets in the binary for now until we get these larger assets into streaming bundles.
        menusABM.SetBundleRequired("intro_part02");
        menusABM.SetBundleRequired("tutorial");
        menusABM.SetBundleRequired("sprite_intro_tutorial_bundle");

        menusABM.SetBundlesRequired(BattleManager.REQUIRED_BUNDLE_LIST);

        menusABM.SetBundleRequired(BattleManager.BATTLE_SCENE_BUNDLE);

        // The village, tutorial and menus scene bundles are only queued; nothing below waits for
        // them.
        menusABM.AddBundlesToDownloadQueue(VillageManager.REQUIRED_BUNDLE_LIST);
        menusABM.AddBundleToDownloadQueue(VillageManager.VILLAGE_SCENE_BUNDLE);
        menusABM.AddBundleToDownloadQueue(VillageManager.TUTORIAL_SCENE_BUNDLE);
        menusABM.AddBundleToDownloadQueue(VillageManager.MENUS_SCENE_BUNDLE);

        // Lists the same bundles marked required just above, so this handle waits for exactly
        // those.
        List<string> menusRequired = new List<string> { "intro_part02", "tutorial", "sprite_intro_tutorial_bundle", BattleManager.BATTLE_SCENE_BUNDLE };
        menusRequired.AddRange(BattleManager.REQUIRED_BUNDLE_LIST);
        requiredLoaders.Add(new BundleListHandle(menusABM, menusRequired));

        // DMBundleUtil is checked again alongside the handles; Exists stays true while any
        // required handle is unfinished.
        while (DMBundleUtil.IsInitialized() == false || requiredLoaders.Exists(loader => !loader.IsDone()))
        {
            yield return null;
        }

        Debug.Log("StartSceneManager.doBasicRequirements() Required bundles downloaded " + LoadingManager.Instance.GetBigLoadTime());

        yield return null;

        ClassDB.init();

        yield return null;

        ApplyQualitySettings();

        Debug.Log("StartSceneManager.doBasicRequirements() Done " + LoadingManager.Instance.GetBigLoadTime());

        // The flag is set before the task reference is cleared.
        s_RequiredDownloadsDone = true;
        s_RequiredDownloadsTask = null;
    }

    /// <summary>
    /// Instantiates the audio prefab and keeps it across scene loads; a null asset only logs an
    /// error.
    /// </summary>
    public static void LoadedAudioSource(GameObject asset)
    {

        if (asset == null)
        {
            Debug.LogError("Audio Source could not be loaded from asset bundle!");
            return;
        }
        GameObject go = Instantiate(asset);
        DontDestroyOnLoad(go);
        Debug.Log("Successfully loaded " + asset.name);
    }

    /// <summary>
    /// Replaces every localization source with the one on the given asset, then marks the
    /// post-intro source as loaded. A null asset, or one without a LanguageSource, only logs an
    /// error and leaves the current sources as they are.
    /// </summary>
    public static void LoadedLanguageSource(GameObject asset)
    {

        if (asset == null)
        {
            Debug.LogError("Language Source could not be loaded from asset bundle!");
            return;
        }
        LanguageSource source = asset.GetComponent<LanguageSource>();
        if (source != null)
        {
            // The step i--, i++ leaves i at 0, so every pass removes whichever source is first,
            // and the loop stops only once Sources is empty.
            for (var i = 0; i < LocalizationManager.Sources.Count; i--, i++)
            {
                LocalizationManager.RemoveSource(LocalizationManager.Sources[i]);
            }

            LocalizationManager.AddSource(source);
            LocalizationManager.UpdateSources();
            LocalizationManager.postIntroSourceLoaded = true;

            Debug.Log("Successfully loaded " + asset.name);
        }
        else
        {
            Debug.LogError("No language source on bundled asset " + asset.name + ".");
        }
    }

    /// <summary>
    /// One-time setup run by Start while startSceneRan is false. It initializes DOTween,
    /// initializes debugCanvas when D.dcm is null and destroys its object otherwise, then
    /// initializes the battle, crafting and story databases.
    /// </summary>
    IEnumerator doOnceOffStuff()
    {

        DOTween.Init();
        if (D.dcm == null)
        {
            debugCanvas.init();
            D.LogToScreen("debug box initialized");
        }
        else
        {
            Destroy(debugCanvas.gameObject.gameObject);
        }

        BattleDB.init();
        CraftingDB.init();
        StoryDB.Init();

        yield return null;
    }

    /// <summary>
    /// Returns a fixed JSON string of three enemy waves keyed "0" to "2"; the array holds one
    /// entry, and index 0 is returned.
    /// </summary>
    public string getEnemyPreset()
    {
        string[] battles = new string[]
        {
            "{\"0\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Blob 2\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":25,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"1\":[{\"name\":\"Blob\",\"classID\":4,\"maxHP\":15,\"speed\":10,\"skillIDs\":[13],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Evil Barb\",\"classID\":5,\"maxHP\":35,\"speed\":10,\"skillIDs\":[5],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Crab\",\"classID\":2,\"maxHP\":20,\"speed\":10,\"skillIDs\":[4],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}],\"2\":[{\"name\":\"Sand Golem\",\"classID\":13,\"maxHP\":80,\"speed\":10,\"skillIDs\":[1],\"id\":0,\"passiveIDs\":[],\"isBoss\":true}]}",
        };

        return battles[0];
    }

    /// <summary>
    /// Returns a fixed JSON list of three heroes, taken from a one-entry array.
    /// </summary>
    public string getHeroPreset()
    {
        string[] heroes = new string[]
        {
            "[{\"name\":\"Bear\",\"classID\":10,\"maxHP\":100,\"speed\":10,\"skillIDs\":[10,11],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Ivy Druid\",\"classID\":3,\"maxHP\":100,\"speed\":10,\"skillIDs\":[12,14],\"id\":0,\"passiveIDs\":[],\"isBoss\":false},{\"name\":\"Barbarian\",\"classID\":1,\"maxHP\":100,\"speed\":10,\"skillIDs\":[9,2],\"id\":0,\"passiveIDs\":[],\"isBoss\":false}]"
        };

        return heroes[0];
    }

    /// <summary>
    /// Tears the session down so the game can boot from scratch. It stops the required-download
    /// task and every coroutine, then clears login, user and endpoint state and resets DOTween, the
    /// asset managers and every database. After resetting singletons, it destroys all objects
    /// except those with logging, push, store, analytics or ABM components and the two named store
    /// objects. Last, it leaves a new _restartHelper object carrying StartSceneReloadHelper.
    /// </summary>
    public static void RestartGame()
    {
        Debug.Log("-------------RESETTING THE GAME-------------");
        GameStateManager.Reset();

        // Shutdown downloads task.
        if (s_RequiredDownloadsTask != null)
        {
            s_RequiredDownloadsTask.Stop();
            s_RequiredDownloadsTask = null;
        }

        // Stop all coroutines to make sure they don't interrupt, pick up weird data, etc.
        foreach (var mono in FindObjectsOfType<MonoBehaviour>())
        {
            // Covers every active MonoBehaviour, so no boot coroutine resumes against the data
            // cleared below.
            mono.StopAllCoroutines();
        }

        LoginManager.loggedIn = false;
        BlitzHelper.startSceneRan = false;
        BlitzHelper.currentUser = null;
        s_RequiredDownloadsDone = false;

        ServerManager.Instance.ClearData();

        // With serverAddress cleared, the next Start fetches endpoints again.
        Settings.assetBundleAddress = null;
        Settings.jsonAddress = null;
        Settings.language = "EN";
        Settings.loadCustomSettingsScene = false;
        Settings.serverAddress = null;

        DOTween.KillAll(true);
        DOTween.Clear(true);
        IntroTutorialManager.checkpointsCleared = 0;

        DBTimeHelper.initialized = false; //To ensure that login gets run

        LocalizationManager.postIntroSourceLoaded = false;

        ABMs.Reset();
        StreamingBundlesManager.Instance.Restart();

        AccountLevelDB.Reset();
        AwakenDB.Reset();
        BattleDB.Reset();
        ClassDB.Reset();
        CraftingDB.Reset();
        FriendshipDB.Reset();
        GoldMineDB.Reset();
        ItemDB.Reset();
        LocTextDB.Reset();
        MapDB.Reset();
        NewUserKeyDB.Reset();
        PetDB.Reset();
        PvpDB.Reset();
        QuestDB.Reset();
        ResetTimeDB.Reset();
        SideQuestDB.Reset();
        StaminaDB.Reset();
        StoreDB.Reset();
        StoryAvatarDB.Reset();
        StoryDB.Reset();

        DBTimeHelper.Reset();

        GSStaticDataManager.Reset();

        BattleInitData.Reset();
        BattleOverData.Clear();
        QuestManager.Instance.ClearDamageData();

        // Singletons are reset here, before any object is destroyed.
        Singleton[] scripts = GameObject.FindObjectsOfType<Singleton>();

        foreach (var script in scripts)
        {
            script.Reset();
        }

        SocialManager.Instance.Reset();

        // goListPreserved collects the non-singleton objects that will be destroyed; singleton
        // objects go to goListSingleton and are destroyed after them.
        var goListPreserved = new List<GameObject>();
        var goListSingleton = new List<GameObject>();

        foreach (var go in GameObject.FindObjectsOfType<GameObject>())
        {
            bool preserve = false;

            // Don't destroy ELog since it handles checking for high errors on logout, which happens before restarting.
            if (go.GetComponent<ELog>() != null)
                preserve = true;

            if (go.GetComponent<Pushwoosh>() != null)
                preserve = true;

            if (go.GetComponent<PushNotificationsIOS>() != null)
                preserve = true;

            if (go.GetComponent<PushNotificationsAndroid>() != null)
                preserve = true;

            if (go.GetComponent<IAPPurchaser>() != null)
                preserve = true;

            if (go.GetComponent<ca.melvario.analytics.Analytics_TALDAVIO>() != null)
                preserve = true;

            if (go.GetComponent<ShopPurchaseManager>() != null)
                preserve = true;

            if (go.GetComponent<ABM>() != null)
                preserve = true;

            if (string.Equals(go.name, "Unity IAP"))
                preserve = true;

            if (string.Equals(go.name, "IAPUtil"))
                preserve = true;

            if (preserve)
            {
                continue;
            }

            // Destroy the GameObject last so that it doesn't run OnDestroy on its components too early.
            // This matters with our singletons.
            var singleton = go.GetComponent<Singleton>();
            if (singleton != null)
            {
                goListSingleton.Add(go);
            }
            else
            {
                goListPreserved.Add(go);
            }
        }

        // Destroys run in two passes, non-singletons first and then singletons. An exception from
        // any single call is swallowed so the rest still run.
        foreach (var go in goListPreserved)
        {
            try
            {
                Destroy(go);
            }
            catch { }
        }

        foreach (var go in goListSingleton)
        {
            try
            {
                Destroy(go);
            }
            catch{}
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Created after the destroy requests, so it is not among the objects removed above.
        GameObject go2 = new GameObject("_restartHelper");
        go2.AddComponent<StartSceneReloadHelper>();
    }

    /// <summary>
    /// Handler subscribed in Start when the user lacks the final tutorial key. A conditional
    /// tutorial ending is ignored. The first other ending unsubscribes, allows random downloading
    /// and queues every entry flagged waitForTutorial, skipping entries with a bad directory just
    /// as DoRequiredDownloads does.
    /// </summary>
    private static void OnTutorialEnd()
    {
        if (IntroTutorialManager.isConditionalTutorial == false)
        {
            IntroTutorialManager.OnTutorialEnd -= OnTutorialEnd;
            ABMs.SetRandomDownloadingAllowed(true);

            List<GSDownloadQueue> sortedQueue = GSDownloadQueue.sortedDownloadQueue();

            foreach (GSDownloadQueue entry in sortedQueue)
            {
                if (entry.directory == null || Core.ABMs.Exists(entry.directory) == false)
                {
                    Debug.LogError(Str.Build("StartSceneManager.doBasicRequirements: Download entry with id ", entry.id, " has a null directory."));
                    continue;
                }

                if (entry.waitForTutorial)
                {
                    Core.ABMs.Get(entry.directory).AddBundleToDownloadQueue(entry.assetbundle);
                }
            }
        }
    }
}
