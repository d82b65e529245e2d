/*
 * Runs a turn-based battle as a chain of coroutines on one scene object. StartInitialization
 * starts MainBattleLoop, which runs Initialize and then, for each enemy wave, StartWave and
 * WaveBattleLoop. WaveBattleLoop repeats rounds, and each round RoundBattleLoop walks the turn
 * order, running PreTurnPhase, SelectAction, StartAction and PostTurnPhase for each living
 * character. SelectAction hands off through the selectedAction field, which UseSkill writes for
 * both CPU and tapped choices. EndBattle records the outcome in battleEnded and
 * battleEndedWinFlag, which every loop rechecks, and OnBattleEnd raises onBattleOver; Update ends
 * select-animation waits and prunes earlier waves each frame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using ServerObjects;
using Core;

public class BattleManager : MonoBehaviour
{
    public static readonly List<string> REQUIRED_BUNDLE_LIST = new List<string>()
    {
            "sprite_shared_ui",
            "sprite_storyavatar_bundle",
            "sprite_hero_bundle",
            "sprite_property_bundle",
            "sprite_skill_bundle",
            "sprite_status_bundle",
            "sprite_background_bundle",
            "sprite_itemandcurrency_bundle",
            "sprite_pet_bundle",
            "sprite_healthbars_bundle",
            "shared_menus_battle"
    };

    public static readonly string BATTLE_SCENE_BUNDLE = "scene_battle";

    /// <summary>
    /// Hashes of the animator states that end the select wait. Update compares the active
    /// character's current state hash against these, so reaching either state counts as the select
    /// animation having played.
    /// </summary>
    private static readonly List<int> HASHED_SELECT_STATE_NAMES = new List<int>() { Animator.StringToHash("Select_Loop"), Animator.StringToHash("idle2") };
    /// <summary>
    /// Seconds Update allows the select animation before it gives up. A character whose animator
    /// never enters a listed state therefore stalls its turn by at most this long.
    /// </summary>
    private static readonly float FAIL_SAFE_SELECT_WAIT_TIME = 2.0f;
    /// <summary>
    /// Upper bound in seconds on the WaitForAnimation and camera punch waits in OnBattleEnd and
    /// StartWave. Past it, a warning is logged and the flow moves on.
    /// </summary>
    private static readonly float FAIL_SAFE_ANIMATION_WAIT_TIME = 5.0f;
    #region Singleton
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. The static accessors read it through Instance() and
    /// return a neutral value while it is null, so they can be called before the battle object
    /// exists or after it is gone.
    /// </summary>
    static       public BattleManager s_Singleton = null;
    #endregion

    /// <summary>
    /// The phase the manager is in. StartWave sets TRANSITION, SelectAction sets one of the two
    /// selection states, StartAction sets ACTION_IN_PROGRESS and PostTurnPhase sets ACTION_DONE.
    /// INITIALIZING is only the starting value and the fallback of GetCurrentState. Update and
    /// AutoBattleActivated act only on the selection states.
    /// </summary>
    public enum BattleState
    {
        INITIALIZING,
        TRANSITION,
        CPU_SKILL_SELECTION,
        PLAYER_SKILL_SELECTION,
        ACTION_IN_PROGRESS,
        ACTION_DONE
    }

    public delegate void battleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies);
    public delegate void characterTapped(BattleCharacter target);
    public delegate void rewardsReceived(ServerObj_Response response, bool playerWin);
    /// <summary>
    /// StartWave raises this with a one-based wave number, passing currentWave + 1, so the first
    /// wave arrives as 1.
    /// </summary>
    public delegate void waveStart(int wave);

    #region FIELDS
    #region EVENTS
    /// <summary>
    /// The events are static and outlive the instance. OnDestroy resets onWaveStart,
    /// onRewardsReceived and onCharacterTapped to null.
    /// </summary>
    public static event waveStart onWaveStart;
    public static event battleOver onBattleOver;
    public static event rewardsReceived onRewardsReceived;
    public static event characterTapped onCharacterTapped;
    #endregion

    #region PUBLIC VARIABLES
    #region BOOLS
    /// <summary>
    /// Set once enemies and heroes are set up in Initialize. CharacterSetupError reads it to choose
    /// between fleeing at once and flagging the battle as canceled.
    /// </summary>
    [NonSerialized]
    public bool loadingComplete;

    [NonSerialized]
    public bool delayStart;

    /// <summary>
    /// When set, the OK button of the setup-error popup leaves the battle running. Together with
    /// the intro flag, it also sends tutorial wave analytics in StartWave.
    /// </summary>
    [NonSerialized]
    public bool isTutorialBattle;

    /// <summary>
    /// Copied from the active character's team at the start of every SelectAction.
    /// </summary>
    [NonSerialized]
    public bool isHeroesTurn;
    #endregion

    public HashSet<string> loadedAssetNames = new HashSet<string>();

    // Maintain a collection of fx effects that need to be stopped after the player selects a taunted character.
    private List<Effect> loopingFxEffects = new List<Effect>();

    /// <summary>
    /// Zero-based index of the wave in play, and -1 until the first StartWave. It is the key into
    /// the character manager's per-wave groups and enemy dictionaries.
    /// </summary>
    [NonSerialized]
    public int currentWave = -1;

    /// <summary>
    /// Holds the sorted turn order, the active index and character, and the round counter. It is
    /// not assigned in this class, yet the wave and round loops read it without a null check.
    /// </summary>
    public CharTurnManager characterTurnManager;

    [SerializeField]
    private BattleUIManager battleUIManager;

    [NonSerialized]
    public RailManager map;

    [NonSerialized]
    public CharManager characterManager;

    [NonSerialized]
    public SkillManager skillManager;

    /// <summary>
    /// Characters that died during the current turn or weather step. ResolveCharacterDeaths drains
    /// it after turn-end processing, so all deaths from one step share a single wait.
    /// </summary>
    [NonSerialized]
    public List<BattleCharacter> charactersKilledThisTurn = new List<BattleCharacter>();

    /// <summary>
    /// Targets of the skill being aimed, set by setupTargetIndicators and reset to null when
    /// StartAction begins each sequence step.
    /// </summary>
    [NonSerialized]
    public List<BattleCharacter> possibleTargets;

    /// <summary>
    /// Enemies killed across the whole battle, added once each by OnCharacterKilled. The list goes
    /// to onBattleOver and is cleared by CleanUp.
    /// </summary>
    [NonSerialized]
    public List<BattleCharacter> defeatedEnemies = new List<BattleCharacter>();

    /// <summary>
    /// Reset to false at the start of each wave that goes ahead.
    /// </summary>
    [NonSerialized]
    public bool endOfBattlePunch = false;
    #endregion
    #endregion

    #region PRIVATE VARIABLES
    /// <summary>
    /// Start times keyed by timer name, in scaled game time and in real time. EndDebugTimer can
    /// then report both, which differ when the game speed changes Time.timeScale.
    /// </summary>
    private Dictionary<string, float> debugScaledTimers = new Dictionary<string, float>();
    private Dictionary<string, float> debugUnscaledTimers = new Dictionary<string, float>();

    private CharLoader charLoader;

    private BattleManager.BattleState currentState = BattleManager.BattleState.INITIALIZING;

    /// <summary>
    /// Becomes true through EndBattle, or directly in OnBattleEnd. MainBattleLoop,
    /// CheckWaveEndConditions, StartWave and both draft loops stop once it is set.
    /// </summary>
    private bool battleEnded = false;
    /// <summary>
    /// The battle's outcome. It has meaning only once battleEnded is true, and each EndBattle call
    /// overwrites it.
    /// </summary>
    private bool battleEndedWinFlag = false;

    /// <summary>
    /// Set by StartSelectAnimation, cleared only by Update, and polled by WaitForSelectAnimation.
    /// selectTimer counts the seconds since the start for the fail-safe.
    /// </summary>
    private bool playingSelectAnimation = false;
    private float selectTimer;
    /// <summary>
    /// The game speed saved before delayed heroes walk in during StartWave, restored at the end of
    /// that wave's setup.
    /// </summary>
    private int formerGameSpeed = 0;

    private Dictionary<int, BundleAssetHandle<GameObject>> m_ModelHandles = new Dictionary<int, BundleAssetHandle<GameObject>>(20);
    private Dictionary<int, List<BundleAssetHandle<GameObject>>> m_SkillHandles = new Dictionary<int, List<BundleAssetHandle<GameObject>>>(20);
    #endregion

    #region EVENT HANDLERS

    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// Returns the object set in Awake. The result is null before Awake runs and after OnDestroy.
    /// </summary>
    public static BattleManager Instance()
    {
        return s_Singleton;
    }

    public static BattleManager.BattleState GetCurrentState()
    {
        if(Instance() == null) return BattleManager.BattleState.INITIALIZING;

        return Instance().currentState;
    }

    /// <summary>
    /// With no instance, this reports the battle as not over rather than throwing.
    /// </summary>
    public static bool IsBattleOver()
    {
        if (Instance() == null) return false;

        return Instance().battleEnded;
    }

    public static bool DidPlayerWin()
    {
        if (Instance() == null) return false;

        return Instance().battleEndedWinFlag;
    }

    public static BattleCharacter GetActiveCharacter()
    {
        if (Instance() == null) return null;

        if (Instance().characterTurnManager == null) return null;

        return Instance().characterTurnManager.activeCharacter;
    }

    /// <summary>
    /// Returns the character manager's group for currentWave. The result is null when either the
    /// manager or the character manager is missing.
    /// </summary>
    public static List<BattleCharacter> GetAllCurrentCharacters()
    {
        if (Instance() == null) return null;

        if (Instance().characterManager == null) return null;

        return Instance().characterManager.getChars(Instance().currentWave);
    }

    /// <summary>
    /// Only damage to a boss is counted; all other damage is ignored here. target is dereferenced
    /// before any check, so it must not be null.
    /// </summary>
    public static void OnDamageApplied(BattleCharacter caster, BattleCharacter target, int amount)
    {
        if (Instance() == null) return;

        if (target.character.isBoss)
        {
            Instance().OnBossDamageDealt(amount);
        }
    }

    /// <summary>
    /// A running total for this instance. Only OnBossDamageDealt changes it, and nothing in this
    /// class resets it.
    /// </summary>
    private int bossDamageDealt;
    public int GetBossDamageDealt()
    {
        return bossDamageDealt;
    }

    private void OnBossDamageDealt(int amount)
    {
        bossDamageDealt += amount;

        // The counter animates to the new total, not to the increment. Hits of 300 and then 200
        // animate to 300 and then to 500.
        battleUIManager.damageCounter.StartDamageCountAnimation(bossDamageDealt);
    }

    /// <summary>
    /// Entry point for the caller that has the map prefab and loader ready. The loop runs as a
    /// coroutine of this object, so Unity stops it if the object is destroyed or its GameObject is
    /// deactivated.
    /// </summary>
    public void StartInitialization(GameObject mapPrefab, CharLoader charLoader)
    {
        StartCoroutine(MainBattleLoop(mapPrefab, charLoader));
    }

    private IEnumerator MainBattleLoop(GameObject mapPrefab, CharLoader charLoader)
    {
        yield return Initialize(mapPrefab, charLoader);

        if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Initialization complete.");

        // For a scripted battle this loop ends after setup. It runs no waves, and OnBattleEnd and
        // onBattleOver are never reached from here.
        if (BattleScripter.s_ScriptedBattle)
            yield break;

        // One iteration per enemy wave, stopping as soon as the battle ends. With three waves and
        // the heroes wiped in the second, waves 0 and 1 run and wave 2 never starts.
        int waveCount = BattleInitData.enemies.Count;
        for (int i = 0; i < waveCount && !battleEnded; i++)
        {
            yield return StartWave(i);
            if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Wave started.");
            yield return WaveBattleLoop(i);
        }

        // Clearing every wave without EndBattle having been called counts as a win.
        if (!battleEnded)
        {
            EndBattle(true);
        }

        yield return OnBattleEnd(battleEndedWinFlag);
    }

    /// <summary>
    /// Returns true while the current wave should keep going. It returns false in three cases: the
    /// battle has already ended; the wave's enemies are all dead, which ends the wave but not the
    /// battle; or all heroes are dead or the round limit is exceeded, which records a loss. Enemies
    /// are checked before heroes, so when both sides fall in one turn the wave counts as cleared.
    /// With roundLimit 10, the loss triggers once currentRound reaches 11.
    /// </summary>
    private bool CheckWaveEndConditions()
    {
        // Battle in End Loop
        if (battleEnded)
        {
            return false;
        }

        // Wave in End Loop
        if (characterManager.isEnemyGroupDead(currentWave))
        {
            return false;
        }

        // Wave and Battle in End Loop
        if (characterManager.areAllHeroesDead() || (BattleInitData.map.HasRoundLimit() && characterTurnManager.currentRound > BattleInitData.map.roundLimit))
        {
            EndBattle(false);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Hands the wave's characters to the turn manager, then plays rounds, raising the round
    /// counter after each one. RoundBattleLoop also checks the end conditions before every turn, so
    /// a wave can end in the middle of a round.
    /// </summary>
    private IEnumerator WaveBattleLoop(int waveNumber)
    {
        characterTurnManager.OnWaveStart(characterManager.getChars(waveNumber));

        while (CheckWaveEndConditions())
        {
            yield return OnRoundStart();

            yield return RoundBattleLoop();

            characterTurnManager.currentRound++;
        }

        yield return OnWaveEnd();
    }

    private IEnumerator OnWaveEnd()
    {
        // Clear any effects that shouldn't persist between battles here.
        // This is currently mostly used for effects that render a character inactive.
        foreach (var hero in characterManager.heroes.Values)
        {
            if (!hero.character.isDead)
            {
                hero.character.RemoveEffectsWhere(x => x.rendersInactive);
            }
        }

        // The wave-end story and draft steps run unless the battle has ended in a loss.
        if (!battleEnded || battleEndedWinFlag)
        {
            yield return WaitForWaveEndStory();
        }
    }

    private IEnumerator WaitForWaveEndStory()
    {
        // Uses the same battle id and wave as StartWave's pre-wave lookup, but passes 1 as the
        // last argument where StartWave passes 0.
        bool hasStory = DB.StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 1);

        if (hasStory)
        {
            yield return StartCoroutine(PlayStory(DB.StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 1)));
        }

        // Event stories are skipped in draft dungeons. The entry is looked up once to test for
        // null and again to play it.
        bool hasEventStory = BattleInitData.eventStories.ContainsKey(currentWave) && !BattleInitData.isDraftDungeon;

        if (hasEventStory && DB.StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0) != null)
        {
            yield return StartCoroutine(PlayStory(DB.StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].endId, currentWave, 0)));
        }

        // Reports the finished battle to the draft dungeon, waits out any camera punch, then opens
        // the post-battle panel and blocks until it is no longer active and enabled.
        if (BattleInitData.isDraftDungeon)
        {
            DraftDungeonManager.Instance.CompleteBattle(Instance().characterManager.heroes,true);

            while (CameraMovementController.Instance().IsInPunch())
            {
                yield return null;
            }

            battleUIManager.draftDungeonPostBattle.Initialize();
            while (battleUIManager.draftDungeonPostBattle.isActiveAndEnabled)
            {
                yield return null;
            }
        }
    }

    private IEnumerator OnRoundStart()
    {
        // Weather runs only when the map names a weather skill.
        if (!Core.Str.IsEmpty(BattleInitData.map.weatherSkillID))
        {
            // A negative duration means every round. Otherwise weather runs while currentRound is
            // at most duration + 1, so a duration of 2 applies in every round up to 3.
            if (BattleInitData.map.weatherDuration < 0 || characterTurnManager.currentRound <= BattleInitData.map.weatherDuration + 1)
            {
                yield return ApplyWeather();
            }
        }

        battleUIManager.updateProgressText(currentWave, characterTurnManager.currentRound);

        // The round banner appears only on maps with a round limit. StartWave shows its wave
        // banner only on maps without one, so exactly one kind of banner is used.
        if (BattleInitData.map.HasRoundLimit())
        {
            yield return battleUIManager.ShowRoundIndicator(BattleInitData.areaName, BattleInitData.levelName, characterTurnManager.currentRound, BattleInitData.map.roundLimit);
        }
    }

    /// <summary>
    /// Builds one multi-line message through Core.Str and marks the entry at activeCharacterIndex
    /// as the current turn.
    /// </summary>
    private void TurnOrderDebugLog()
    {
        if (DebugLogSettings.BattleManagerTurnOrderLogs)
        {
            int index = 0;
            Core.Str.AddLine("DEBUG.BattleManager.TurnOrderLogs: Turn Order:");
            foreach (BattleCharacter character in characterTurnManager.sortedCharacters)
            {
                if(index == characterTurnManager.activeCharacterIndex)
                {
                    Core.Str.AddLine("   ",character.name," ",character.character.Speed.ToString()," - Current Turn");
                    ++index;
                    continue;
                }
                Core.Str.AddLine("   ",character.name," ",character.character.Speed.ToString());
                ++index;
            }    
            Debug.Log(Core.Str.Finish());
        }        
    }
    /// <summary>
    /// Restarts at index 0 every round. The loop rereads sortedCharacters.Count each pass, so
    /// characters that SwapCharacter adds to or removes from the order take effect within the same
    /// round.
    /// </summary>
    private IEnumerator RoundBattleLoop()
    {
        characterTurnManager.activeCharacterIndex = 0;

        while (characterTurnManager.activeCharacterIndex < characterTurnManager.sortedCharacters.Count && CheckWaveEndConditions())
        {
            characterTurnManager.activeCharacter = characterTurnManager.sortedCharacters[characterTurnManager.activeCharacterIndex];
            // Null or dead entries are passed over without StartTurn or any phase.
            if (characterTurnManager.activeCharacter == null || characterTurnManager.activeCharacter.character.isDead)
            {
                characterTurnManager.activeCharacterIndex++;
                continue;
            }
            TurnOrderDebugLog();
            characterTurnManager.StartTurn();

            PreTurnPhase();

            // A character rendered inactive skips selection and action but still goes through
            // PostTurnPhase and its turn-end processing.
            if (!characterTurnManager.activeCharacter.character.IsRenderedInactive())
            {
                yield return SelectAction();

                // StartAction receives whatever SelectAction left in selectedAction, and does
                // nothing when that is still null.
                yield return StartAction(selectedAction);
            }

            StartDebugTimer("PostTurnPhase");
            yield return PostTurnPhase();
            EndDebugTimer("PostTurnPhase");
            characterTurnManager.activeCharacterIndex++;
        }
    }

    /// <summary>
    /// Tells every available character of the current wave that the active character's turn is
    /// starting.
    /// </summary>
    private void PreTurnPhase()
    {
        var characters = characterManager.getAvailableChars(currentWave);
        foreach (BattleCharacter character in characters)
        {
            character.newTurnStarting(characterTurnManager.activeCharacter);
        }
    }

    /// <summary>
    /// The handoff between choosing an action and the loop. SelectAction clears it at the start of
    /// each turn, UseSkill writes it, and the player branch polls it each frame.
    /// </summary>
    ActionUseData selectedAction = null;
    private IEnumerator SelectAction()
    {
        selectedAction = null;

        // Waits as long as the active character is hiding.
        while (characterTurnManager.activeCharacter.battleChar.IsHiding())
        yield return null;

        // A pending charged skill fires by itself and skips normal selection. If
        // FinishChargedSkill finds no valid target it returns false, and normal selection goes
        // ahead.
        if (characterTurnManager.activeCharacter.character.HasEffect(EffectType.ChargeUp) && FinishChargedSkill(characterTurnManager.activeCharacter))
        {
            yield break;
        }

        DialogueManager.Get().TurnStarting();

        characterManager.SetTargettingColors(characterTurnManager.activeCharacter, currentWave);

        isHeroesTurn = characterTurnManager.activeCharacter.isHeroTeam;

        // The select animation starts before the state changes. Both happen in the same frame, so
        // Update sees a selection state and does not release the wait early.
        StartSelectAnimation();

        // Enemies, and heroes while auto battle is on, wait for the select animation and then hand
        // control to their CPU controller. These branches return without waiting for
        // selectedAction.
        if (!isHeroesTurn) {
            currentState = BattleManager.BattleState.CPU_SKILL_SELECTION;

            yield return WaitForSelectAnimation();

            characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
        else if (menu_BattleOptions.IsAutoBattleOn())
        {
            currentState = BattleManager.BattleState.CPU_SKILL_SELECTION;
            yield return WaitForSelectAnimation();
            characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
        else
        {
            // A manual hero turn opens the skill menu and polls until selectedAction is set
            // through charClicked or UseSkill. AutoBattleActivated can switch to the CPU during
            // this wait, and the poll ends whichever source fills the field.
            currentState = BattleManager.BattleState.PLAYER_SKILL_SELECTION;

            battleUIManager.initSkillMenu(characterTurnManager.activeCharacter.activeSkills, characterTurnManager.activeCharacter.character);

            // wait for player selection
            while (selectedAction == null)
            {
                yield return null;
            }
        }
    }

    private IEnumerator PostTurnPhase()
    {
        currentState = BattleManager.BattleState.ACTION_DONE;

        // Clears the flag that StartWave set, so later turns are no longer treated as first turns.
        characterTurnManager.activeCharacter.isFirstTurn = false;
        StartDebugTimer("currentTurnEnding");
        List<BattleCharacter> characters = characterManager.getAvailableChars(currentWave);
        foreach (BattleCharacter character in characters)
        {
            // Each character's turn-end coroutine runs to completion before the next one starts,
            // so they play one after another rather than in parallel.
            yield return character.currentTurnEnding(characterTurnManager.activeCharacter);
        }
        EndDebugTimer("currentTurnEnding");

        // If a character is killed the effect processor to destroy their fx (at which point if the
        // effect had a looping animation clip, the fx will start blowing up). This coroutine will wait the
        // effects destruction time + some extra before allowing anything else to process forward in the main
        // battle loop.
        StartDebugTimer("ResolveCharacterDeaths");
        // Deaths are resolved after the turn-end coroutines, so characters killed by end-of-turn
        // processing are included in the same wait.
        float wait = ResolveCharacterDeaths();
        if (wait > Core.Util.EPSILON)
            yield return new WaitForSeconds(wait);
        EndDebugTimer("ResolveCharacterDeaths");

        StartDebugTimer("updateDraftDungeonBattleSelect");
        // Draft dungeon replacements come after deaths are resolved, so the dead heroes are
        // already marked dead when the replacement scan runs.
        if (BattleInitData.isDraftDungeon) {
            yield return updateDraftDungeonBattleSelect();
        }
        EndDebugTimer("updateDraftDungeonBattleSelect");

        // Everything else that occurs after killed characters are removed from the game should be after this point.
    }

    /// <summary>
    /// Drops references to the managers and UI so they can be collected. battleUIManager becomes
    /// null first, so nothing that uses it may run afterwards. The garbage collection runs before
    /// the unload so newly unreferenced assets can be released. The returned operation lets a
    /// caller wait for the unload to finish.
    /// </summary>
    public AsyncOperation CleanUp(bool fullCleanUp=false)
    {
        battleUIManager = null;

        if (characterManager != null)
        {
            characterManager.CleanUp(fullCleanUp);
            characterManager = null;
        }

        if (characterTurnManager != null)
        {
            characterTurnManager.CleanUp();
            characterTurnManager = null;
        }

        if (skillManager != null)
        {
            skillManager.m_TargetedCharacter = null;
            skillManager = null;
        }

        defeatedEnemies.Clear();

        // Only destroy the map object if being called from OnDestroy. Used when reloading a battle from deep link.
        if (fullCleanUp && map != null)
        {
            Destroy(map.gameObject);
            map = null;
        }

        System.GC.Collect();
        return Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Static forwarder that lets outside code raise onRewardsReceived without holding the
    /// instance.
    /// </summary>
    public static void RewardsReceived(ServerObj_Response response, bool playerWin)
    {
        if (onRewardsReceived != null)
        {
            onRewardsReceived(response,playerWin);
        }
    }

    /// <summary>
    /// Only records the outcome. The loops notice it at their next check, so the current action and
    /// turn still finish, and a later call replaces the result.
    /// </summary>
    public void EndBattle(bool win)
    {
        battleEnded = true;
        battleEndedWinFlag = win;
    }

    public void playBattleOverAudio(bool win)
    {
        Singleton<AudioManager>.Instance.SetGameState(win ? AudioManager.GameState.BATTLE_WON : AudioManager.GameState.BATTLE_LOST);
    }

    /// <summary>
    /// Does nothing unless timer logging is on and an instance exists. Starting a name again
    /// overwrites its earlier start times.
    /// </summary>
    public static void StartDebugTimer(string name)
    {
        if (DebugLogSettings.BattleManagerTimers)
        {

            if (s_Singleton == null)
            {
                return;
            }
            s_Singleton.debugScaledTimers[name] = Time.time;
            s_Singleton.debugUnscaledTimers[name] = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Logs both elapsed times as a warning. The start entries are kept, so ending the same name
    /// twice measures from the same start. While logging, the active character must not be null,
    /// because its id is read.
    /// </summary>
    public static void EndDebugTimer(string name)
    {
        if (DebugLogSettings.BattleManagerTimers)
        {
            if (s_Singleton == null)
            {
                return;
            }

            if (s_Singleton.debugScaledTimers.ContainsKey(name) && s_Singleton.debugUnscaledTimers.ContainsKey(name))
            {
                float scaledElapsedTime = Time.time - s_Singleton.debugScaledTimers[name];
                float unscaledElapsedTime = Time.realtimeSinceStartup - s_Singleton.debugUnscaledTimers[name];

                Debug.LogWarning("DEBUG.BattleManager.Timer: "
                    + "\nActive character: \""
                    + s_Singleton.characterTurnManager.activeCharacter.character.id
                    + "\", "
                    + "\nTimer: "
                    + name
                    + " took "
                    + scaledElapsedTime.ToString()
                    + " scaled seconds and "
                    + unscaledElapsedTime.ToString()
                    + " unscaled seconds.");
            }
        }
    }

    #endregion

    #region GAME CONTROL METHODS

    /// <summary>
    /// The most recently awakened instance becomes the singleton.
    /// </summary>
    void Awake()
    {
        s_Singleton = this;
    }

    void OnDestroy()
    {
        // A full cleanup also destroys the map object.
        CleanUp(true);
        s_Singleton = null;
        // Clear all the events, just in case
        onWaveStart = null;
        onRewardsReceived = null;
        onCharacterTapped = null;
    }

    void OnDisable()
    {
        Debug.Log("Battle \"" + BattleInitData.areaName + " " + BattleInitData.levelName + "\" Ended");
    }

    /// <summary>
    /// Drafts heroes before the first wave. The number of picks is MAX_UNITS minus the heroes
    /// already chosen: with three chosen and room for five, up to two rounds run. It does nothing
    /// when the draft pool is empty or the team is full.
    /// </summary>
    private IEnumerator PerformInitialDraft()
    {
        List<Character> draftList = DraftDungeonManager.Instance.GenerateAvailableDraftList(true);
        List<Character> draftedCharacters = new List<Character>(BattleInitData.heroes);

        int draftCount = subMenu_HeroPicker.MAX_UNITS - draftedCharacters.Count;

        if (draftList.Count <= 0 || draftCount <= 0)
        {
            yield break;
        }

        // Pre-Map draft
        foreach (BattleCharacter opponent in characterManager.enemies[0].Values)
        {
            if (!opponent.isHeroTeam)
            {
                opponent.gameObject.SetActive(true);
            }
        }

        float movementDuration = map.StartOpponentMovement(0);

        if (movementDuration > Core.Util.LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(movementDuration);
        }

        while (IntroTutorialManager.isTutorial)
        {
            yield return null;
        }

        // The two lists are handed to the menu, and each pick waits for it to close.
        // draftList.Count is checked again each round, so drafting stops early if the pool runs
        // out or the battle ends.
        for (int i = 0; i < draftCount; i++)
        {
            if (draftList.Count <= 0 || battleEnded)
            {
                break;
            }

            battleUIManager.draftDungeonMenu.DraftForCharacterSetup(draftedCharacters, draftList);
            while (battleUIManager.draftDungeonMenu.isActiveAndEnabled)
            {
                yield return null;
            }
        }

        // Written back so that setupHeroes in Initialize builds the drafted team.
        BattleInitData.heroes = draftedCharacters;
    }

    /// <summary>
    /// Builds the battle in a fixed order. It creates the managers, spawns the map, loads static
    /// data, and sets up every enemy group. It then hides the loading screen, handles a cancel or a
    /// draft, and sets up heroes and cooldowns before marking loading complete. Last come the intro
    /// wait, the pre-battle story and the map rule.
    /// </summary>
    IEnumerator Initialize(GameObject mapPrefab, CharLoader charLoader)
    {
        Debug.Log("BattleManager.Initialize() "+Singleton<LoadingManager>.Instance.GetBigLoadTime());
        this.charLoader = charLoader;

        #region the static resource data
        characterManager = new CharManager();
        characterManager.cs = new CharSetup();
        skillManager = SkillManager.createSkillManager();
        #endregion

        // Without a prefab only an error is logged, and the null map is passed on to the setup
        // calls that follow.
        if (mapPrefab != null)
        {
            GameObject map = Instantiate(mapPrefab);
            this.map = map.GetComponent<RailManager>();
        } else
        {
            Debug.LogError("Couldn't load the map prefab \"" 
                + BattleInitData.map.assetName 
                + "\" for map \"" 
                + BattleInitData.map.name
                + "\" with id \""
                + BattleInitData.mapID.ToString() + "\"");
        }

        Singleton<LoadingManager>.Instance.progress = 0.98f;

        // Effect types, effects and skills are loaded before any character setup.
        GSStaticData<GSEffectType>.EnsureLoadedFromBinary();
        GSStaticData<GSEffect>.EnsureLoadedFromBinary();
        GSStaticData<GSSkill>.EnsureLoadedFromBinary();


        // Enemy groups are set up from index 0 until the character manager reports no group at the
        // next index.
        for (int i = 0; characterManager.doesEnemyGroupExist(i); i++)
        {
            characterManager.setupEnemies(map, i, CharacterSetupError);
        }
        // One frame passes before the loading screen is hidden.
        yield return null;

        Debug.Log("BattleManager.Initialize() Start Battle "+Singleton<LoadingManager>.Instance.GetBigLoadTime());

        Singleton<LoadingManager>.Instance.progress = 1.0f;
        Singleton<LoadingManager>.Instance.HideBigLoad(false);

        Singleton<AnalyticsManager>.Instance.area = "battle";

        if (!BattleInitData.isRaidEvent)
        {
            // Init game speed to normal unless raid event. Raid event can start battle on auto and needs the button to show properly updated.
            battleUIManager.battleOptionsMenu.InitGameSpeed();
        }

        // A setup error confirmed before loading completed sets battleCanceled, and the battle
        // flees here. Initialize itself keeps running after the call.
        if (BattleInitData.battleCanceled)
        {
            if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Battle cancelled.");

            battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
        }

        // The draft runs before setupHeroes because it replaces BattleInitData.heroes.
        if(BattleInitData.isDraftDungeon)
        {
            if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Draft dungeon initial draft.");

            yield return PerformInitialDraft();
        }

        if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Setting up heroes.");
        characterManager.setupHeroes(BattleInitData.heroes, map, CharacterSetupError);

        if (BattleInitData.gameMode == GameMode.DraftDungeon)
        {
            if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Draft dungeon applying cooldowns.");
            DraftDungeonManager.Instance.ApplyCooldowns(characterManager.heroes);
        }
        else if (BattleInitData.gameMode == GameMode.Tournament)
        {
            if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Tournament applying cooldowns.");
            TournamentEvent.currentEvent.ApplyCooldowns(characterManager.heroes, characterManager.enemies);
        }


        loadingComplete = true;

        if(DebugLogSettings.BattleManagerInitializationLogs && IntroTutorialManager.isIntroBattle) Debug.Log("DEBUG.BattleManager.InitializationLogs: Waiting for intro battle.");

        // Holds an intro battle until the tutorial marks it ready.
        while (IntroTutorialManager.isIntroBattle && !IntroTutorialManager.isIntroBattleReady)
        {
            yield return null;
        }

        Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.BATTLE);
        bool hasStory = DB.StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), -1, 0);

        if (hasStory)
        {
            if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Playing pre battle story.");
            yield return StartCoroutine(PlayStory(DB.StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), -1, 0)));
        }

        IntroTutorialManager.ForceConditionalTutorialCheck(IntroTutorialManager.ConditionalTutType.SPEED);

        if (BattleInitData.map.HasRuleToShow())
        {
            if(DebugLogSettings.BattleManagerInitializationLogs) Debug.Log("DEBUG.BattleManager.InitializationLogs: Displaying map rule.");
            yield return battleUIManager.DisplayMapRule(BattleInitData.map);
        }

        // Keeps the screen awake during auto battle or the intro battle. OnBattleEnd restores the
        // system setting, except in the intro battle.
        Screen.sleepTimeout = (menu_BattleOptions.IsAutoBattleOn() || IntroTutorialManager.isIntroBattle) ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }

    public void DownloadSingleCharacter(Character c)
    {
        charLoader.DownloadSingleCharacter(c);
    }

    /// <summary>
    /// Puts a new hero in the dead hero's team slot. The newcomer joins the turn order before the
    /// dead hero leaves it, and it gets passives, its UI handler is cleared and its loaded model is
    /// released. The UI handler for the dead hero must exist, since it is used without a check.
    /// </summary>
    public void SwapCharacter(Character character, BattleCharacter deadCharacter)
    {
        characterManager.removeHero(deadCharacter.character);

        BattleCharacter newCharacter = characterManager.setupHero(character, map, deadCharacter.teamIndex, false);
        newCharacter.ApplyPassives(true, false);

        characterTurnManager.AddCharacter(newCharacter);
        characterTurnManager.RemoveCharacter(deadCharacter);

        DMCharacterUIHandler handler = BattleUIManager.Instance().FindCharacterUIHandler(deadCharacter);
        handler.ClearBattleCharacter();

        charLoader.Unload(deadCharacter);
    }

    /// <summary>
    /// Logs the error and shows a popup. On OK, tutorial battles carry on. Otherwise the battle
    /// flees at once if loading has completed, or sets battleCanceled for Initialize to act on.
    /// </summary>
    void CharacterSetupError(string error)
    {
        Debug.LogError("failed to set up characters: " + error);
        PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ErrorLoadingCharacters, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_PleaseRetryBattleLater, delegate ()
        {
            if (!isTutorialBattle)
            {
                if (loadingComplete)
                {
                    battleUIManager.battleOptionsMenu.FleeNoQuestionsAsked();
                }
                else
                {
                    BattleInitData.battleCanceled = true;
                }
            }
        });
    }

    /// <summary>
    /// Waits up to FAIL_SAFE_ANIMATION_WAIT_TIME for animations and camera punches to finish. It
    /// then plays the result audio, pauses a fixed second, and on a win plays the battle's closing
    /// story. Setting battleEnded here covers paths that reach this coroutine without EndBattle.
    /// </summary>
    IEnumerator OnBattleEnd(bool win)
    {
        battleEndedWinFlag = win;

        if(!IntroTutorialManager.isIntroBattle)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }

        if(DebugLogSettings.BattleManagerGeneralLogs) Core.Str.Add("DEBUG.BattleManager.GeneralLogs: Battle done sequence started.\n");

        float animationStartTime = Time.time;
        while (WaitForAnimation.waiting || CameraMovementController.Instance().IsInPunch())
        {
            if(Time.time - animationStartTime > FAIL_SAFE_ANIMATION_WAIT_TIME)
            {
                Debug.LogWarning("BattleManager.OnBattleEnd: Wait for animation timed out after " + (Time.time - animationStartTime).ToString() + " seconds.");
                break;
            }
            yield return null;
        }

        playBattleOverAudio(win);

        yield return new WaitForSeconds(1.0f);

        if (DebugLogSettings.BattleManagerGeneralLogs) Core.Str.Add("DEBUG.BattleManager.GeneralLogs: Check for battle end story.\n");

        if (win)
        {
            bool hasStory = DB.StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 1);

            if (hasStory)
            {
                yield return StartCoroutine(PlayStory(DB.StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 1)));
            }
        }

        battleEnded = true;

        if(DebugLogSettings.BattleManagerGeneralLogs) {
            Core.Str.Add("DEBUG.BattleManager.GeneralLogs: Start setting up rewards sequence.\n");
            Debug.Log(Core.Str.Finish());
        }

        if (onBattleOver != null)
        {
            // Subscribers receive the whole hero team, whether alive or dead, together with every
            // enemy defeated over the battle.
            onBattleOver(win, GetHeroTeam(), defeatedEnemies);
        }
    }

    /// <summary>
    /// Prepares the wave. It activates the wave's enemies, moves the teams into place, removes the
    /// previous wave's enemies, and waits out movement and animations. It then brings in delayed
    /// heroes, plays the stories and banners, and plays and applies passives.
    /// </summary>
    IEnumerator StartWave(int waveNumber)
    {
        currentState = BattleManager.BattleState.TRANSITION;

        currentWave = waveNumber;

        // have to check for battleEnded here in the beginning since a couple characters could have died at the end of last wave
        if (battleEnded)
        {
            StartCoroutine(OnBattleEnd(battleEndedWinFlag));
            yield break;
        }

        endOfBattlePunch = false;

        if (isTutorialBattle || IntroTutorialManager.isIntroBattle)
        {
            Singleton<AnalyticsManager>.Instance.DoTutorialWave(BattleInitData.GetBattleID(), currentWave + 1);
        }

        // A boss wave sets up its intro before movement starts; the boss is shown and its passives
        // played after the movement wait.
        bool isBossWave = map.IsBossWave(currentWave);

        if (isBossWave)
        {
            map.SetupBossIntro();
        }

        if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Setting enemies active.");

        var characters = characterManager.getChars(currentWave);
        // Setup new characters when they enter the battle.
        foreach (BattleCharacter bc in characters)
        {
            if (!bc.isHeroTeam)
            {
                bc.gameObject.SetActive(true);
                if (bc.character.classID == 294)
                    bc.gameObject.SetActive(false);
            }
        }
        // Every character in the wave is marked as on its first turn. PostTurnPhase clears the
        // flag once each one has acted.
        foreach (BattleCharacter character in characters)
        {
            character.isFirstTurn = true;
        }

        float moveTime = 0;
        float enemyInstantiaionDelay = 0;

        battleUIManager.hideAllOverheadPanels();

        if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Start movement.");
        // After the first wave the heroes walk to the next group. On the first wave the opponents
        // walk in instead. Either way, the returned duration sets the wait that follows.
        if (currentWave > 0)
        {
            moveTime = characterManager.moveHeroesToNextGroup(map, currentWave);
        }
        else
        {
            moveTime = map.StartOpponentMovement(0);
        }

        if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Remove previous enemies.");
        // Removes the enemies of the previous wave; on the first wave the index passed is -1.
        characterManager.removeEnemies(currentWave - 1);

        // The wave banner takes 1.5 seconds, so the wait ends that long before movement does and
        // the banner overlaps the end of the walk. A move time of 4 gives a 2.5 second wait, and a
        // move time of 1 gives none.
        float waveIndicatorDuration = 1.5f;
        float moveWaitTime = moveTime - enemyInstantiaionDelay;
        if (moveWaitTime - waveIndicatorDuration > Core.Util.SUPER_LOW_PRECISION_EPSILON)
        {
            yield return new WaitForSeconds(moveWaitTime - waveIndicatorDuration);
        }

        // Waits for the boss intro to finish, then shows the boss and plays its passives. The
        // passive animation loop later skips bosses, so they do not play twice.
        if (isBossWave)
        {
            while (!IntroManager.IsFinished())
            {
                yield return null;
            }
            BattleCharacter boss = IntroManager.Get().m_Boss.GetComponent<BattleCharacter>();
            if (boss != null)
            {
                boss.gameObject.SetActive(true);
                yield return boss.PlayPassives();
            }
        }

        if (BattleInitData.isRaidEvent)
        {
            battleUIManager.battleOptionsMenu.InitGameSpeed();
        }

        if (onWaveStart != null)
        {
            onWaveStart(currentWave + 1);
        }

        battleUIManager.updateProgressText(currentWave, characterTurnManager.currentRound);

        if (DebugLogSettings.BattleManagerWaveStartLogs && WaitForAnimation.waiting) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Waiting for animation.");

        float animationStartTime = Time.time;
        while (WaitForAnimation.waiting)
        {
            if (Time.time - animationStartTime > FAIL_SAFE_ANIMATION_WAIT_TIME)
            {
                Debug.LogWarning("BattleManager.StartWave: Wait for animation timed out after " + (Time.time - animationStartTime).ToString() + " seconds.");
                break;
            }
            yield return null;
        }

        if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Waited " + (Time.time - animationStartTime).ToString() + " seconds for animation.");

        // Heroes that join on this wave turn auto battle off and set the game speed to 0 while
        // they walk in from offscreen. The earlier speed is restored at the end of this coroutine.
        bool battleSpeedReduced = false;
        if (currentWave > 0 && characterManager.addDelayedHeroes(currentWave, map, characterManager.heroes.Count()))
        {
            if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Adding delayed heroes.");
            if (menu_BattleOptions.IsAutoBattleOn())
            {
                menu_BattleOptions.ToggleAutoBattle(false);
                formerGameSpeed = menu_BattleOptions.Get().GetGameSpeed();
                menu_BattleOptions.Get().ChangeGameSpeed(0);
                battleSpeedReduced = true;
            }

            moveTime = map.EnterFromOffscreen();
            yield return new WaitForSeconds(moveTime);
        }

        bool hasStory = DB.StoryDB.BattleWaveHasPreCutscene(BattleInitData.GetBattleID(), currentWave, 0);

        if (hasStory)
        {
            if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Playing pre wave story.");
            yield return StartCoroutine(PlayStory(DB.StoryDB.GetStoryEntry(BattleInitData.GetBattleID(), currentWave, 0)));
        }

        if (!BattleInitData.map.HasRoundLimit())
        {
            yield return battleUIManager.ShowWaveIndicator(BattleInitData.areaName, BattleInitData.levelName, currentWave + 1, BattleInitData.enemies.Count);
        }

        if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Applying passives.");

        // The first wave gives passives to both teams; later waves give them only to the enemies
        // and to heroes joining on this wave. entersOnWave is one-based, so a value of 3 joins at
        // currentWave 2.
        List<BattleCharacter> needPassives = (currentWave == 0 ? GetHeroTeam().Concat(GetEnemyTeam()) : GetEnemyTeam()).ToList();
        // Heroes that join the battle on this wave also need their passives.
        foreach (BattleCharacter hero in GetHeroTeam())
        {
            if (hero.character.entersOnWave > 0 && hero.character.entersOnWave - 1 == currentWave)
            {
                needPassives.Add(hero);
            }
        }

        // Every animation plays in turn before any passive is applied, so no effect lands in the
        // middle of the intro animations. Bosses skip the animation here but are still applied
        // below.
        foreach (BattleCharacter bc in needPassives)
        {
            if (bc.character.isBoss)
                continue;

            bc.gameObject.SetActive(true);

            yield return bc.PlayPassives();
        }

        foreach (BattleCharacter bc in needPassives)
        {
            bc.ApplyPassives(false, false);
        }

        bool hasEventStory = BattleInitData.eventStories.ContainsKey(currentWave) && !BattleInitData.isDraftDungeon;

        if (hasEventStory && DB.StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].startId, currentWave, 0) != null)
        {
            DB.StoryDB.BattleStory story = DB.StoryDB.GetEventStoryEntry(BattleInitData.eventStories[currentWave].startId, currentWave, 0);

            // The event story is skipped for a user who already holds its hide key.
            if (!BlitzHelper.currentUser.HasKey(story.hideKey))
            {
                if(DebugLogSettings.BattleManagerWaveStartLogs) Debug.Log("DEBUG.BattleManager.WaveStartLogs: Playing event story.");
                yield return StartCoroutine(PlayStory(story));
            }
        }

        if (battleSpeedReduced)
        {
            menu_BattleOptions.Get().ChangeGameSpeed(formerGameSpeed);
        }
    }

    /// <summary>
    /// Each dead hero is reported to the draft dungeon. Then, one at a time, the loop waits for
    /// that hero's death animation and any camera punch before opening the replacement menu and
    /// waiting for it to close. It stops early if the draft pool empties or the battle ends.
    /// </summary>
    private IEnumerator updateDraftDungeonBattleSelect()
    {
        int activeCharacterCount = 0;

        List<BattleCharacter> deadCharacters = new List<BattleCharacter>(4);
        foreach (BattleCharacter character in characterManager.heroes.Values)
        {
            if (character.character.isDead)
            {
                deadCharacters.Add(character);
                DraftDungeonManager.Instance.UpdateBattleCharacter(character);
            }
            else
            {
                activeCharacterCount++;
            }
        }

        List<Character> draftList = DraftDungeonManager.Instance.GenerateAvailableDraftList(false);

        if (deadCharacters.Count == 0 || draftList.Count == 0)
        {
            yield break;
        }

        for (int i = 0; i < deadCharacters.Count; i++)
        {
            if (draftList.Count <= 0 || battleEnded)
            {
                break;
            }

            while (deadCharacters[i].deathHandler.IsDying() || CameraMovementController.Instance().IsInPunch())
            {
                yield return null;
            }

            BattleUIManager.Instance().draftDungeonMenu.ReplaceDeadCharacter(deadCharacters[i], draftList);
            while (BattleUIManager.Instance().draftDungeonMenu.isActiveAndEnabled)
            {
                yield return null;
            }
        }
    }

    /// <returns>amount of time to wait in seconds for VFX based death animations to finish</returns>
    float ResolveCharacterDeaths()
    {
        if (charactersKilledThisTurn.Count <= 0)
            return 0f;

        string message = Core.Str.EMPTY;
        if(DebugLogSettings.BattleManagerGeneralLogs) message = "DEBUG.BattleManager.GeneralLogs: Resolved deaths: ";

        float delay = 0f;

        for (int i = 0; i < charactersKilledThisTurn.Count; ++i)
        {
            if(DebugLogSettings.BattleManagerGeneralLogs)
            {
                message += "\n" + charactersKilledThisTurn[i].character.id;
            }

            BattleCharacter character = charactersKilledThisTurn[i];

            delay = Mathf.Max(character.Killed(), delay);

            charactersKilledThisTurn.RemoveAt(i);
            --i;
        }

        if(DebugLogSettings.BattleManagerGeneralLogs) Debug.Log(message);
        return delay;
    }

    /// <summary>
    /// Battle tests skip stories. Otherwise the popup's completion callback sets a local flag, and
    /// the coroutine polls that flag each frame.
    /// </summary>
    IEnumerator PlayStory(DB.StoryDB.BattleStory story)
    {
        if (BattleInitData.isBattleTest)
        {
            yield break;
        }

        bool storyComplete = false;
        PopupManager.Instance().NewStoryPopup(story, delegate ()
        {
            storyComplete = true;
        }, true);

        while (!storyComplete)
        {
            yield return null;
        }
    }

    /// <summary>
    /// An unknown weather skill id does nothing. The skill waits for any visible activation panel
    /// to close. With numTargets 0 it hits every available character; otherwise it picks up to
    /// numTargets random characters per side without repeats. Two targets against three heroes and
    /// one enemy hit two heroes and that one enemy.
    /// </summary>
    IEnumerator ApplyWeather()
    {
        GSSkill weatherStaticSkill = GSStaticData<GSSkill>.ByID(BattleInitData.map.weatherSkillID);
        if (weatherStaticSkill == null)
            yield break;

        while (battleUIManager.skillActivationPanel.isActiveAndEnabled)
        {
            yield return null;
        }

        battleUIManager.ShowSkillActivation(weatherStaticSkill);

        SpawnWeatherFX(weatherStaticSkill);


        var characters = characterManager.getAvailableChars(currentWave);

        // If there are skill targets, we're going to randomize who the skill hits at the round start.
        List<BattleCharacter> playerCharacters = new List<BattleCharacter>(characters.Count);
        List<BattleCharacter> opponentCharacters = new List<BattleCharacter>(characters.Count);

        foreach (var character in characters)
        {
            if (weatherStaticSkill.numTargets > 0)
            {
                if (character.isHeroTeam)
                {
                    playerCharacters.Add(character);
                }
                else
                {
                    opponentCharacters.Add(character);
                }
            }
            else
            {
                ApplyWeather(weatherStaticSkill, character);
            }
        }

        if (weatherStaticSkill.numTargets > 0)
        {
            for (int i = 0; i < weatherStaticSkill.numTargets; ++i)
            {
                if (playerCharacters.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, playerCharacters.Count);
                    ApplyWeather(weatherStaticSkill, playerCharacters[index]);
                    playerCharacters.RemoveAt(index);
                }

                if (opponentCharacters.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, opponentCharacters.Count);
                    ApplyWeather(weatherStaticSkill, opponentCharacters[index]);
                    opponentCharacters.RemoveAt(index);
                }
            }
        }

        float waitTime = ResolveCharacterDeaths();

        float weatherDelay = GSProperties.ByIdAsFloat("weather round delay");
        // The wait is the longer of the death delay and the configured weather delay, so each
        // weather round pauses at least that long.
        waitTime = Mathf.Max(waitTime, weatherDelay);
        if (waitTime > Core.Util.EPSILON)
        {
            yield return new WaitForSeconds(waitTime);
        }
    }

    /// <summary>
    /// Places the effect at the player movement controller's position and rotation. A timed Destroy
    /// removes it after its calculated lifetime.
    /// </summary>
    void SpawnWeatherFX(GSSkill weatherStaticSkill)
    {
        if (weatherStaticSkill == null || Core.Str.IsEmpty(weatherStaticSkill.controller))
            return;
        GameObject weatherFXPrefab = DMBundleUtil.LoadAsset<GameObject>(weatherStaticSkill.controller);
        if (weatherFXPrefab == null)
        {
            Debug.LogError("BattleManager.SpawnWeatherFX: Could not load weather vfx named \"" + weatherStaticSkill.controller + "\", for weather skill with id \"" + weatherStaticSkill.id + "\".");
        }
        else
        {
            CharacterMovementController playerMovementController = map.GetPlayerMovementController();
            GameObject newFX = Instantiate(weatherFXPrefab);
            newFX.transform.position = playerMovementController.transform.position;
            newFX.transform.rotation = playerMovementController.transform.rotation;
            // Visual Effects should be setup to destroy themselves (I.E. setup with Destroy Self Component). This is a safety net
            // just in case we forget.
            Destroy(newFX, GameUtil.CalculateEffectLifetime(newFX));
        }
    }

    /// <summary>
    /// The target acts as both caster and target. Caster-side effects are processed before the
    /// target-side ones.
    /// </summary>
    void ApplyWeather(GSSkill weatherStaticSkill, BattleCharacter target)
    {
        Skill weatherSkill = Skill.FromStaticSkill(weatherStaticSkill, target.character, -1);
        EffectProcessor targetCasterEffectProcessor = new EffectProcessor(weatherSkill.SpawnCasterEffects(target, target), true);
        EffectProcessor targetEffectProcessor = new EffectProcessor(weatherSkill.SpawnEffects(target, target), true);
        targetCasterEffectProcessor.processEverything(target, target, true);
        targetEffectProcessor.processEverything(target, target, true);
    }

    /// <summary>
    /// Arms the select wait, which Update ends when a select state is reached, the phase leaves
    /// selection, or the timer runs out.
    /// </summary>
    void StartSelectAnimation()
    {
        characterTurnManager.activeCharacter.battleChar.TriggerAnimatorSelect();
        playingSelectAnimation = true;
        selectTimer = 0;
    }

    IEnumerator WaitForSelectAnimation()
    {
        StartDebugTimer("WaitForSelectAnimation");
        while (playingSelectAnimation)
        {
            yield return null;
        }
        EndDebugTimer("WaitForSelectAnimation");
    }

    /// <summary>
    /// Targets come from the active character's selectedSkill; the skill argument decides only the
    /// multi-target display and the taunt handling. For single-target enemy skills, the first taunt
    /// effect on each possible target starts its looping animation and is recorded. Other skills
    /// clear those loops.
    /// </summary>
    public List<BattleCharacter> setupTargetIndicators(Character character, Skill skill)
    {
        possibleTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(this.characterTurnManager.activeCharacter, this.characterTurnManager.activeCharacter.selectedSkill));
        characterManager.UpdateValidTargets();
        characterTurnManager.indicatorManager.addTargetIndicators(possibleTargets, character, skillManager.m_TargetedCharacter, skill.numTargets != 1);

        // Each enemy that has taunt, regardless of whether or not that target is selectable, should play its loop animation.
        if (skill.targetType.Equals(SkillTargetType.Enemies) && skill.numTargets == 1)
        {
            foreach (BattleCharacter character2 in possibleTargets)
            {
                foreach (Effect effect in character2.character.GetAllEffects())
                {
                    if (effect.type == EffectType.Taunt)
                    {
                        effect.caster.StartCoroutine(effect.PlayInAnimation(true));
                        loopingFxEffects.Add(effect);
                        break;
                    }
                }
            }
        }
        else
        {
            ClearTauntFX();
        }
        return possibleTargets;
    }

    /// <summary>
    /// Uses the first ChargeUp effect found. If its stored target is no longer valid, a random
    /// valid target replaces it. It returns false when there are no targets, so the caller falls
    /// back to normal selection.
    /// </summary>
    public bool FinishChargedSkill(BattleCharacter battleCharacter)
    {
        var chargeUpEffects = battleCharacter.character.GetEffectsOfType(EffectType.ChargeUp);

        if (chargeUpEffects.Count == 0)
        {
            Debug.LogError(gameObject.name + "." + GetType().Name + ".FinishChargedSkill: Trying to finish a charged skill with no charge up effect.");
            return false;
        }

        ChargeUpEffect chargeUpEffect = (ChargeUpEffect)chargeUpEffects[0];

        var targets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(battleCharacter, chargeUpEffect.chargeUpSkill));
        if (targets.Count > 0)
        {
            if (!targets.Contains(chargeUpEffect.target))
            {
                chargeUpEffect.target = targets[UnityEngine.Random.Range(0, targets.Count)];
            }

            UseSkill(battleCharacter, chargeUpEffect.target, chargeUpEffect.chargeUpSkill, true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only records the choice. The turn loop picks it up, either through the poll in SelectAction
    /// or when StartAction runs.
    /// </summary>
    public void UseSkill(BattleCharacter battleCharacter, BattleCharacter target, Skill skill, bool chargedSkill = false)
    {
        selectedAction = new ActionUseData(battleCharacter, target, skill, chargedSkill);        
    }

    /// <summary>
    /// Returns quietly if the action or any of its parts is null. Each skill in the sequence runs
    /// in order, with two seconds between steps. Before each step the targeting UI and menus are
    /// hidden.
    /// </summary>
    public IEnumerator StartAction(ActionUseData action)
    {
        if (action == null)
        {
            yield break;
        }

        if (action.battleCharacter == null)
        {
            yield break;
        }

        if (action.primaryTarget == null)
        {
            yield break;
        }

        if (action.skill == null)
        {
            yield break;
        }

		currentState = BattleManager.BattleState.ACTION_IN_PROGRESS;

		var isFirstSkill = true;
		foreach (var sequenceSkill in action.skill.sequence)
		{
            if(!isFirstSkill)
            {
                yield return new WaitForSeconds(2);
            }

            isFirstSkill = false;

            // The activation banner appears for every step except the character's basic attack.
            if (sequenceSkill != action.battleCharacter.character.attackSkill)
            {
                battleUIManager.ShowSkillActivation(sequenceSkill);
            }

			possibleTargets = null;
            characterManager.UpdateValidTargets();
            ClearTauntFX();
			characterTurnManager.indicatorManager.hideTurnIndicator();
            characterTurnManager.indicatorManager.hideTargetIndicators();
            battleUIManager.hideSkillMenu();
            battleUIManager.clearBottomBar();
            battleUIManager.minimizeOverheadPanels();

            yield return skillManager.startSkill(action.battleCharacter, action.primaryTarget, sequenceSkill, this, true);
		}

        // Make sure the last action is stored so AI can be smart about some skills.
        if (!action.skill.isPassive)
            action.battleCharacter.lastUsedSkill = action;
    }

    public void ClearTauntFX()
    {
        if (loopingFxEffects.Count > 0)
        {
            foreach (Effect effect in loopingFxEffects)
            {
                effect.StopInAnimation();
            }
            loopingFxEffects.Clear();
        }
    }

    /// <summary>
    /// Takes effect only during manual selection. It hands the turn to the CPU, while the
    /// SelectAction poll keeps waiting for selectedAction.
    /// </summary>
    public void AutoBattleActivated()
    {
        if (currentState == BattleManager.BattleState.PLAYER_SKILL_SELECTION)
        {
            currentState = BattleManager.BattleState.CPU_SKILL_SELECTION;
            characterTurnManager.activeCharacter.cpuController.startCPUTurn();
        }
    }
    /// <summary>
    /// Ignored until the skill manager has a current target, and while the tutorial blocks or locks
    /// selection to another class. Tapping a different unit retargets it. Tapping the current
    /// target again, during manual selection, uses the selected skill on it. Units are compared by
    /// unitID.
    /// </summary>
    public void charClicked(BattleCharacter target)
    {
        if (skillManager == null) {
            return;
        }

        if (skillManager.m_TargetedCharacter == null)
        {
            return;
        }        

        if (IntroTutorialManager.blockCharacterSelection)
        {
            return;
        }

        if (IntroTutorialManager.lockSelectionClassID > 0 && IntroTutorialManager.lockSelectionClassID != target.character.classID)
        {
            return;
        }

        if (onCharacterTapped != null)
        {
            onCharacterTapped(target);
        }

        if (skillManager.m_TargetedCharacter.character.unitID != target.character.unitID)
        {
            skillManager.m_TargetedCharacter = target;
            BattleUIManager.Instance().SetTarget(target, true);
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_ENEMY);
        }
        else
        {
            if (currentState == BattleManager.BattleState.PLAYER_SKILL_SELECTION)
            {
                UseSkill(characterTurnManager.activeCharacter, target, characterTurnManager.activeCharacter.selectedSkill);
            }
        }
    }

    public void OnCharacterKilled(BattleCharacter target)
    {
        // Heroes are not recorded, and an enemy reported twice is stored only once.
        if (!target.isHeroTeam && !defeatedEnemies.Contains(target))
        {
            defeatedEnemies.Add(target);
        }
    }

    public List<BattleCharacter> GetHeroTeam()
    {
        return characterManager.heroes.Values.ToList();
    }

    /// <summary>
    /// Returns an empty list when there are no enemy groups. Otherwise it copies the current wave's
    /// enemies, so currentWave must be a valid key.
    /// </summary>
    public List<BattleCharacter> GetEnemyTeam()
    {
        if (characterManager.enemies == null)
        {
            return new List<BattleCharacter>();
        }

        return characterManager.enemies[currentWave].Values.ToList();
    }
    #endregion

    #region Update
    void Update()
    {
        // The select wait ends when the phase leaves selection, when the animator reaches a listed
        // select state, or after FAIL_SAFE_SELECT_WAIT_TIME seconds with a warning.
        if (playingSelectAnimation)
        {
            selectTimer += Time.deltaTime;

            // If the battle's moved onto the next phase of intro or skills, but the character is stuck in the select animation, let them go
            if (currentState != BattleManager.BattleState.CPU_SKILL_SELECTION && currentState != BattleManager.BattleState.PLAYER_SKILL_SELECTION)
            {
                playingSelectAnimation = false;
            }

            if (HASHED_SELECT_STATE_NAMES.Contains(characterTurnManager.activeCharacter.battleChar.GetAnimatorCurrentStateHash()))
            {
                playingSelectAnimation = false;
            }

            if(selectTimer > FAIL_SAFE_SELECT_WAIT_TIME)
            {
                Debug.LogWarning("BattleManager.Update: Wait for select animation timed out for character with id \"" + characterTurnManager.activeCharacter.character.id + "\" after " + selectTimer.ToString() + " seconds.");
                playingSelectAnimation = false;
            }
        }

        // Runs every frame once the character manager exists, passing the current wave so the
        // manager can clean up the groups before it.
        if (characterManager != null)
        {
            characterManager.CleanUpPreviousWaves(currentWave);
        }
    }
    #endregion
}
