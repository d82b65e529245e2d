/*
 * Drives all game audio on top of MasterAudio: background music, ambience and voice-over tracks
 * that follow the game's state, one-shot effects, UI button sounds, per-character sound groups,
 * and the user's music and SFX volume settings. SetGameState is the main entry point; it picks
 * mixer snapshots and starts or fades tracks through TransitionToMusic, TransitionToAmbience and
 * PlayVoiceOver, which all go through PlaySound and keep the current handle in m_music, m_ambience
 * or m_voiceover. Update reads those handles and the current state each frame to restart village
 * music, follow slow-motion and bend world SFX pitch. Other code reads m_music too: chord-matched
 * skill sounds and boss-fight endings. Every public playback call does nothing until Awake has
 * found a MasterAudio instance and set m_isInitialized.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : Singleton<AudioManager>
{
    private const float m_introSkipFadeTime = 0.5f;
    private const float m_backgroundAmbienceFadeTime = 1f;
    /// <summary>
    /// Minimum gap in unscaled seconds (3 * 60 = 180) between two starts of the village music in
    /// Update.
    /// </summary>
    private const float m_villageMusicMinDelay = 3 * 60f;

    /// <summary>
    /// Cached mixer taken from the first MasterAudio group bus. It stays null until a bus with a
    /// mixer channel exists, so the getter tries again on every access until one is found.
    /// </summary>
    private AudioMixer m_Mixer;
    private AudioMixer Mixer
    {
        get
        {
            if (m_Mixer == null && MasterAudio.GroupBuses != null && MasterAudio.GroupBuses.Count > 0 && MasterAudio.GroupBuses[0].mixerChannel != null)
            {
                m_Mixer = MasterAudio.GroupBuses[0].mixerChannel.audioMixer;
                if (m_Mixer != null)
                {
                    // Unscaled update mode lets snapshot transitions and exposed parameters keep
                    // moving while Time.timeScale is slowed or zero.
                    m_Mixer.updateMode = AudioMixerUpdateMode.UnscaledTime;
                }
            }

            return m_Mixer;
        }
    }

    /// <summary>
    /// Set only by Awake once MasterAudio is present, and cleared by Reset. Every method that
    /// checks it returns early while it is false.
    /// </summary>
    private bool m_isInitialized = false;
    private GameState m_gameState;
    /// <summary>
    /// Handles to the currently tracked music, ambience and voice-over. Each is replaced on the
    /// next transition; reading ActingVariation on them gives the variation that is playing now.
    /// </summary>
    private PlaySoundResult m_music;
    private PlaySoundResult m_ambience;
    private PlaySoundResult m_voiceover;
    /// <summary>
    /// True between the frame the audio time scale fell to 75% of the base scale or lower and the
    /// frame it rose back above it; keeps the slow-motion cue sounds to one per change.
    /// </summary>
    private bool m_isSlomoActive;

    public enum ButtonType
    {
        NONE,
        GENERIC,
        START_BATTLE,
        BACK,
        TABSWITCH,
        TOGGLE,
        SELECT_GENERIC,
        SELECT_MISSION,
        SELECT_SKILL,
        SELECT_HERO,
        SELECT_PET,
        SELECT_ENEMY,
        CONFIRM_DIALOGUE,
        NOTIFICATION
    }

    public enum GameState
    {
        STOP,
        TEST,
        LOADING,
        INTRO,
        INTRO_BATTLE,
        BATTLE,
        BATTLE_WON,
        BATTLE_LOST,
        BATTLE_FLEE,
        VILLAGE,
        VILLAGE_SUMMONER,
        VILLAGE_MAP
    }

    public enum GroundType
    {
        HARD,
        DIRT,
        COUNT
    }

    /// <summary>
    /// Volume in dB for each stored volume level: level 0 maps to -106, level 1 to 0. The highest
    /// level is VOLUMES.Length - 1, used as the default everywhere.
    /// </summary>
    public readonly static float[] VOLUMES = new float[2] { -106f, 0 };
    public readonly static string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";
    public readonly static string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";

    static AudioManager m_instance = null;

    /// <summary>
    /// Reference counts and owning creators for per-character sound groups, keyed by sound group
    /// id; see LoadSoundGroup and UnloadSoundGroup.
    /// </summary>
    private Dictionary<string, int> m_soundGroupReferenceCount = new Dictionary<string, int>();
    private Dictionary<string, DynamicSoundGroupCreator> m_soundGroupReferences = new Dictionary<string, DynamicSoundGroupCreator>();

    private static readonly string[] MUSIC_BUSES = new string[] { "music" };
    /// <summary>
    /// Buses paused and resumed by PauseSFX and UnPauseSFX; the music bus is not among them.
    /// </summary>
    private static readonly string[] SFX_BUSES = new string[] { "ambience", "battle", "ui", "movement", "voice" };

    /// <summary>
    /// Cleared when any INTRO step starts and set again by intro_10 or the summon note steps.
    /// BATTLE reads it to choose the first-battle setup, and VILLAGE is ignored while it is false.
    /// </summary>
    private bool m_isIntroComplete = true;
    private string m_gameStateParam = string.Empty;
    private float m_stateTime;
    /// <summary>
    /// Starts far in the past so the first frame in a village state passes the 180 s gap at once.
    /// </summary>
    private float m_lastVillageMusicTriggerTime = -1000f;

    /// <summary>
    /// Suffix appended to effect names when a caller asks for the ground-specific variant; set by
    /// SetGroundType.
    /// </summary>
    private string m_groundType = "_hard";

    private bool debug = false;

    /// <summary>
    /// Smoothed audio time scale fed to the WorldSfxPitch mixer parameter.
    /// </summary>
    private float m_curTimeScale = 1f;
    private float m_originalMaxFrameTime = 0.33f;

    public void Awake()
    {
        // Any second instance destroys its own GameObject, so the first AudioManager is kept
        // across scene loads.
        if (m_instance != null && m_instance != this)
        {
            Destroy(gameObject);
            return;
        }

        m_instance = this;
        // Without MasterAudio, m_isInitialized stays false and every guarded method becomes a
        // no-op for the life of this object.
        if (MasterAudio.Instance == null)
        {
            Debug.LogError("MasterAudio instance missing from scene. It has to be instantiated before the first call to AudioManager. AUDIO SYSTEM DISABLED. If this is an isolated debug/test scene, just drop a MasterAudio prefab instance in there (from AssetsBlitz/Audio).");
            return;
        }

        // Mixer can be null here if no bus has a mixer channel, in which case it is skipped.
        if (Mixer != null)
        {
            Mixer.updateMode = AudioMixerUpdateMode.UnscaledTime;
        }
        DontDestroyOnLoad(gameObject);
        m_isInitialized = true;
        SetGameState(GameState.STOP);

        // Saved so intro_10 can restore the frame time cap that the INTRO state raises to 10
        // seconds.
        m_originalMaxFrameTime = Time.maximumDeltaTime;
    }

    void Start()
    {
        AdjustVolume();
    }

    public override void Reset()
    {
        // After Reset, guarded methods return early; only Awake sets the flag back to true.
        m_isInitialized = false;
        base.Reset();
    }

    void Update()
    {
        if (MasterAudio.GroupBuses.Count > 0 && MasterAudio.GroupBuses[0].mixerChannel == null && !debug)
        {
            debug = true;
            Debug.LogError("AUDIO MIXER CHANNEL JUST BECAME NULL!");
        }

        if (!m_isInitialized)
        {
            return;
        }

        // Scaled time since the last accepted SetGameState call, which zeroes it.
        m_stateTime += Time.deltaTime;

        // Transition to next piece of village music if one-shot finished.
        if (m_gameState == GameState.VILLAGE || m_gameState == GameState.VILLAGE_SUMMONER || m_gameState == GameState.VILLAGE_MAP)
        {
            // Village music is played as a one-shot. A new piece starts only when at least 180
            // unscaled seconds have passed since the last start and no non-looping music is still
            // playing. A looping or stopped track therefore does not hold it back.
            if (m_lastVillageMusicTriggerTime < Time.unscaledTime - m_villageMusicMinDelay && !IsOneShotMusicPlaying())
            {
                TransitionToMusic("ms_village", 0f);
                m_lastVillageMusicTriggerTime = Time.unscaledTime;
            }
        }

        if (Core.TimeScaleManager.Get() != null)
        {
            float audioTimeScale = Core.TimeScaleManager.GetAudioTimeScale();
            // Slow motion counts as active at or below 75% of the base time scale; for a base of 1
            // that is an audio time scale of 0.75 or less.
            if (audioTimeScale <= Core.TimeScaleManager.GetBaseTimeScale() * 0.75f)
            {
                if (!m_isSlomoActive)
                {
                    m_isSlomoActive = true;
                    PlaySoundAndForget("ui_slomo_downer");
                }
            }
            else if (m_isSlomoActive)
            {
                m_isSlomoActive = false;
                PlaySoundAndForget("ui_slomo_upper");
            }

            // Per-frame exponential smoothing toward the audio time scale. Going from 1 to 0.5,
            // the pitch runs 0.9, 0.82, 0.756 and so on. It moves once per frame, so it settles
            // faster at higher frame rates.
            m_curTimeScale = 0.8f * m_curTimeScale + 0.2f * audioTimeScale;
            SetMixerFloat("WorldSfxPitch", m_curTimeScale);

            // Sped-up battle audio is made quieter by 6 dB per unit of time scale above 1, capped
            // at -6 dB. A scale of 1.5 gives -3 dB and anything from 2 up gives -6 dB.
            if (m_curTimeScale > 1f && m_gameState == GameState.BATTLE)
            {
                SetMixerFloat("WorldSfxVolume", -6f * Mathf.Min(m_curTimeScale - 1f, 1f));
            }
            else
            {
                SetMixerFloat("WorldSfxVolume", 0f);
            }
        }
    }

    private bool IsOneShotMusicPlaying()
    {
        // True only for music that is playing and not set to loop; Update uses it to avoid cutting
        // off a village piece.
        return m_music != null && m_music.ActingVariation != null && m_music.ActingVariation.IsPlaying && !m_music.ActingVariation.AudioLoops;
    }

    private void TransitionToMusic(string newId, float fadeInTime, float fadeOutTime = -1f)
    {
        if (m_music != null && m_music.ActingVariation != null)
        {
            // A negative fadeOutTime means the caller gave none; the old music then still fades,
            // over 0.1 s, so two music tracks never stay tracked at once.
            if (fadeOutTime >= 0f)
            {
                m_music.ActingVariation.FadeOutNow(fadeOutTime);
            }
            else
            {
                m_music.ActingVariation.FadeOutNow(0.1f);
            }
        }

        m_music = PlaySound(newId, fadeInTime);
    }

    private void TransitionToAmbience(string newId, float fadeInTime, float fadeOutTime = -1f)
    {
        // Unlike music, the old ambience is faded here only when fadeOutTime is zero or more. With
        // the default -1 nothing is done to it, and only the stored handle is replaced.
        if (m_ambience != null && m_ambience.ActingVariation != null && fadeOutTime >= 0f)
        {
            m_ambience.ActingVariation.FadeOutNow(fadeOutTime);
        }

        m_ambience = PlaySound(newId, fadeInTime);
    }

    private void StopVoiceOver()
    {
        if (m_voiceover != null && m_voiceover.ActingVariation != null)
        {
            m_voiceover.ActingVariation.FadeOutNow(m_introSkipFadeTime);
        }
    }

    private void PlayVoiceOver(string newId)
    {
        // Stopping first keeps at most one tracked voice-over; the old one fades over
        // m_introSkipFadeTime.
        StopVoiceOver();
        m_voiceover = PlaySound(newId);
    }

    /// <summary>
    /// Returns a note-name suffix matching the harmony at the current playback time of the tracked
    /// music. Bounds are in seconds of AudioSource time. Any other music, or no music, gives "d".
    /// Example: ms_battle at 20 s is past 17.44 and below 34.99, so "f".
    /// </summary>
    private string GetCurrentChord()
    {
        string note = "d";
        if (m_music != null && m_music.ActingVariation != null)
        {
            float time = m_music.ActingVariation.VarAudio.time;
            if (m_music.ActingVariation.SoundGroupName == "ms_battle")
            {
                if (time < 17.44f)
                {
                    note = "d";
                }
                else if (time < 34.99f)
                {
                    note = "f";
                }
                else
                {
                    note = "d";
                }
            }
            else if (m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop")
            {
                if (time < 14.77f)
                {
                    note = "gs";
                }
                else if (time < 18.46f)
                {
                    note = "e";
                }
                else if (time < 20.38f)
                {
                    note = "b";
                }
                else if (time < 22.16f)
                {
                    note = "a";
                }
                else if (time < 25.65f)
                {
                    note = "b";
                }
                else if (time < 33.216f)
                {
                    note = "fs";
                }
                else if (time < 36.93f)
                {
                    note = "e";
                }
                else if (time < 38.82f)
                {
                    note = "b";
                }
                else if (time < 40.71f)
                {
                    note = "a";
                }
                else
                {
                    note = "gs";
                }
            }
        }
        return note;
    }

    /// <summary>
    /// Resolves names that begin with '!' into concrete group names. The two chord sounds get the
    /// note from GetCurrentChord: "!cx_rolanda_sk1_horn" during ms_firstbattle_loop at 16 s gives
    /// "cx_rolanda_sk1_horn_e". The level-up sound gets "_boss" while ms_bossfight_win is the
    /// tracked music. Any other name just loses its '!'.
    /// </summary>
    private string ResolveSound(string name)
    {
        if (name == "!cx_duncanvalesong_skill1_chord")
        {
            string note = GetCurrentChord();
            return "cx_duncanvalesong_skill1_chord_" + note;
        }
        else if (name == "!cx_rolanda_sk1_horn")
        {
            string note = GetCurrentChord();
            return "cx_rolanda_sk1_horn_" + note;
        }
        else if (name == "!ui_victorypanel_character_levelup")
        {
            string bossParam = string.Empty;
            if (m_music != null && m_music.ActingVariation != null && m_music.ActingVariation.SoundGroupName == "ms_bossfight_win")
            {
                bossParam = "_boss";
            }

            return "ui_victorypanel_character_levelup" + bossParam;
        }

        return name.Substring(1);
    }

    public void SetGameState(GameState state, string param = "", bool isForcedTransition = false)
    {
        if (!m_isInitialized)
        {
            return;
        }

        // Repeats are ignored only when both state and param match the last stored values. Some
        // branches below leave m_gameState unchanged, so the comparison is then made against the
        // earlier state.
        if (state == m_gameState && param == m_gameStateParam)
        {
            return;
        }

        // Only the listed states have a branch. INTRO_BATTLE, LOADING and VILLAGE_SUMMONER change
        // no audio, though param and m_stateTime are still updated at the end.
        switch (state)
        {
        case GameState.STOP:
            {
                MixerTransitionTo("Loading", m_introSkipFadeTime);
            }
            break;

        case GameState.TEST:
            {
                MixerTransitionTo("Battle", m_introSkipFadeTime);
            }
            break;

        case GameState.INTRO:
            {
                m_isIntroComplete = false;
                // Every INTRO step, including the summon notes, raises the frame time cap to 10 s.
                // Only intro_10 puts back the value saved in Awake.
                Time.maximumDeltaTime = 10f;

                switch (param)
                {
                case "intro_01":
                    MixerTransitionTo("Intro", m_introSkipFadeTime);
                    // isForcedTransition picks a 0.5 s fade-out of the old track. Otherwise -1 is
                    // passed: no fade for ambience, a 0.1 s fade for music.
                    TransitionToAmbience("am_intro1", 0f, isForcedTransition ? m_introSkipFadeTime : -1f);
                    TransitionToMusic("ms_intro1", 0f);
                    PlayVoiceOver("vo_intro1");
                    m_gameState = GameState.INTRO;
                    break;

                case "intro_02":
                    MixerTransitionTo("Intro", m_introSkipFadeTime);
                    TransitionToAmbience("am_intro2", 0f, isForcedTransition ? m_introSkipFadeTime : -1f);
                    TransitionToMusic("ms_intro2", 0f, isForcedTransition ? m_introSkipFadeTime : -1f);
                    PlayVoiceOver("vo_intro2");
                    m_gameState = GameState.INTRO;
                    break;

                // Steps that only add a voice-over or a one-shot leave the mixer snapshot, music
                // and ambience from the previous step running.
                case "intro_03":
                    PlayVoiceOver("vo_intro3");
                    break;

                case "intro_04":
                    MasterAudio.PlaySoundAndForget("am_intro2_scream", 1f, null, 0.8f);
                    PlayVoiceOver("vo_intro4");
                    break;

                case "intro_05":
                    MixerTransitionTo("Intro", m_introSkipFadeTime);
                    TransitionToMusic("ms_intro_pre3", 0f, 1f);
                    PlayVoiceOver("vo_intro5");
                    m_gameState = GameState.INTRO;
                    break;

                case "intro_06":
                    MixerTransitionTo("Intro", m_introSkipFadeTime);
                    TransitionToAmbience("am_intro3", 0f, 1f);
                    TransitionToMusic("ms_intro3", 0f, 3f);
                    PlayVoiceOver("vo_intro6");
                    m_gameState = GameState.INTRO;
                    break;

                case "intro_07":
                    MixerTransitionTo("Intro", m_introSkipFadeTime);
                    TransitionToAmbience("am_intro5", 0f, isForcedTransition ? m_introSkipFadeTime : -1f);
                    TransitionToMusic("ms_intro4", 0f, 1f);
                    PlayVoiceOver("vo_intro7");
                    m_gameState = GameState.INTRO;
                    break;

                case "intro_08":
                    PlaySoundAndForget("am_intro4");
                    PlayVoiceOver("vo_intro8");
                    break;

                case "intro_09":
                    // No audio this step
                    break;

                case "intro_10":
                    MixerTransitionTo("Intro", m_introSkipFadeTime);
                    TransitionToMusic("ms_intro5", 0f, 1f);
                    StopVoiceOver();
                    m_gameState = GameState.INTRO;
                    Time.maximumDeltaTime = m_originalMaxFrameTime;
                    // The intro counts as finished here, so a later BATTLE request takes the
                    // normal battle path and VILLAGE requests are accepted.
                    m_isIntroComplete = true;
                    break;

                case "summonnote1":
                    MasterAudio.PlaySoundAndForget("ui_letter_appear");
                    m_isIntroComplete = true;
                    break;

                case "summonnote2":
                    MasterAudio.PlaySoundAndForget("ui_letter_open");
                    m_isIntroComplete = true;
                    break;

                default:
                    break;
                }
            }
            break;

        case GameState.BATTLE:
            {
                // A battle requested during an unfinished intro becomes the scripted first battle
                // and is stored as INTRO_BATTLE. Further BATTLE calls are then ignored until
                // another state is set.
                if (m_gameState == GameState.INTRO && !m_isIntroComplete)
                {
                    MixerTransitionTo("BattleIntro", m_introSkipFadeTime);
                    SetGroundType(GroundType.HARD);
                    MasterAudio.PlaySoundAndForget("ms_firstbattle_start");
                    TransitionToMusic("ms_firstbattle_loop", 0.15f, 0.5f);
                    TransitionToAmbience("am_stormy", m_backgroundAmbienceFadeTime, m_backgroundAmbienceFadeTime);

                    m_gameState = GameState.INTRO_BATTLE;
                }
                else if (m_gameState != GameState.INTRO_BATTLE)
                {
                    // Full battle setup runs on entering battle from another state, or on a BATTLE
                    // call with an empty param. While already in BATTLE, the params "bossintro"
                    // and "bossfight" only change the music, and m_gameState stays BATTLE.
                    if (param == string.Empty || m_gameState != GameState.BATTLE)
                    {
                        MixerTransitionTo("Battle", m_introSkipFadeTime);
                        SetGroundType(GroundType.DIRT);
                        TransitionToMusic("ms_battle", 0.1f, m_introSkipFadeTime);
                        TransitionToAmbience("am_windy", m_backgroundAmbienceFadeTime, m_backgroundAmbienceFadeTime);

                        m_gameState = GameState.BATTLE;
                    }
                    else if (param == "bossintro")
                    {
                        if (m_music != null && m_music.ActingVariation != null)
                        {
                            m_music.ActingVariation.FadeOutNow(5f);
                        }
                    }
                    else if (param == "bossfight")
                    {
                        MasterAudio.PlaySoundAndForget("ms_firstbattle_start");
                        // The boss fight reuses ms_firstbattle_loop. BATTLE_WON and BATTLE_LOST
                        // recognise a boss fight by that group outside INTRO_BATTLE.
                        TransitionToMusic("ms_firstbattle_loop", 0.15f, m_introSkipFadeTime);
                    }
                }
            }
            break;

        case GameState.BATTLE_WON:
            {
                // Picks the ending music: boss win if the boss loop is tracked outside the
                // scripted first battle, the first-battle ending during INTRO_BATTLE, or the
                // normal win otherwise.
                if (m_music != null && m_music.ActingVariation != null && m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop" && m_gameState != GameState.INTRO_BATTLE)
                {
                    TransitionToMusic("ms_bossfight_win", 0f, m_introSkipFadeTime);
                }
                else
                {
                    TransitionToMusic((m_gameState == GameState.INTRO_BATTLE) ? "ms_firstbattle_end" : "ms_battle_win", 0f, m_introSkipFadeTime);
                }

                m_gameState = state;
            }
            break;

        case GameState.BATTLE_LOST:
            {
                if (m_music != null && m_music.ActingVariation != null && m_music.ActingVariation.SoundGroupName == "ms_firstbattle_loop" && m_gameState != GameState.INTRO_BATTLE)
                {
                    TransitionToMusic("ms_bossfight_loose", 0f, m_introSkipFadeTime);
                }
                else
                {
                    // The normal and first-battle loss stingers fade out the old music faster
                    // (0.15 s) than the boss loss (0.5 s).
                    TransitionToMusic((m_gameState == GameState.INTRO_BATTLE) ? "ms_firstbattle_end" : "ms_battle_loose", 0f, 0.15f);
                }

                m_gameState = state;
            }
            break;

        case GameState.BATTLE_FLEE:
            {
                if (m_music != null && m_music.ActingVariation != null)
                {
                    m_music.ActingVariation.FadeOutNow(m_backgroundAmbienceFadeTime);
                }
                m_gameState = state;
            }
            break;

        case GameState.VILLAGE:
            {
                // No music is started here. Update starts ms_village on its next frame in a
                // village state, once no one-shot music is playing.
                if (m_isIntroComplete)
                {
                    if (m_gameState == GameState.BATTLE && m_music != null && m_music.ActingVariation != null)
                    {
                        m_music.ActingVariation.FadeOutNow(m_backgroundAmbienceFadeTime);
                    }

                    MixerTransitionTo("Village", m_introSkipFadeTime);
                    TransitionToAmbience("am_village", m_backgroundAmbienceFadeTime, m_backgroundAmbienceFadeTime);
                    SetGroundType(GroundType.DIRT);

                    m_gameState = GameState.VILLAGE;
                }
            }
            break;

        case GameState.VILLAGE_MAP:
            {
                // The "story" param only switches music; neither branch changes m_gameState, so
                // the village music logic in Update runs only if the previous state was a village
                // state.
                if (param == "story")
                {
                    TransitionToMusic("ms_intro5", 0f, 1f);
                }
                else
                {
                    MixerTransitionTo("Village", m_introSkipFadeTime);
                }
            }
            break;
        }

        // Runs for every accepted call, including branches that changed nothing, so param and
        // state time always reflect the latest request.
        m_stateTime = 0f;
        m_gameStateParam = param;
    }

    public void SetGroundType(GroundType type)
    {
        if (!m_isInitialized)
        {
            return;
        }

        // COUNT leaves the current suffix unchanged.
        switch (type)
        {
        case GroundType.DIRT:
            m_groundType = "_dirt";
            break;

        case GroundType.HARD:
            m_groundType = "_hard";
            break;
        }
    }

    /// <summary>
    /// Plays a group and fades it in from silence over fadeInTime. An empty name, or an
    /// uninitialized manager, returns a new PlaySoundResult rather than null, so callers can test
    /// ActingVariation without a null check on the result. name must not be null.
    /// </summary>
    public PlaySoundResult PlaySound(string name, float fadeInTime = 0f, bool appendGroundType = false)
    {
        if (!m_isInitialized || name.Length == 0)
        {
            return new PlaySoundResult();
        }

        if (name[0] == '!')
        {
            name = ResolveSound(name);
        }

        PlaySoundResult result = null;
        // The ground-specific group, for example "step_dirt" for "step", is used only when the
        // caller asks and the group exists; otherwise the plain name plays.
        if (appendGroundType && MasterAudio.SoundGroupExists(name + m_groundType))
        {
            result = MasterAudio.PlaySound(name + m_groundType);
        }
        else
        {
            result = MasterAudio.PlaySound(name);
        }

        // The group's current volume is read first, then the group is set to 0 and faded back up
        // to that volume, which gives the fade-in.
        float normalVolume = MasterAudio.GetGroupVolume(name);
        MasterAudio.FadeSoundGroupToVolume(name, 0f);
        MasterAudio.FadeSoundGroupToVolume(name, normalVolume, fadeInTime);

        return result;
    }

    /// <summary>
    /// Same name resolution and ground suffix rules as PlaySound, but no handle is returned and no
    /// fade-in is applied.
    /// </summary>
    public void PlaySoundAndForget(string name, bool appendGroundType = false)
    {
        if (!m_isInitialized || name.Length == 0)
        {
            return;
        }

        if (name[0] == '!')
        {
            name = ResolveSound(name);
        }

        if (appendGroundType && MasterAudio.SoundGroupExists(name + m_groundType))
        {
            MasterAudio.PlaySoundAndForget(name + m_groundType);
        }
        else
        {
            MasterAudio.PlaySoundAndForget(name);
        }
    }

    public void PlayButtonSound(ButtonType buttonType)
    {
        if (!m_isInitialized)
        {
            return;
        }

        // NONE and any unlisted value play nothing. Several button types share one clip.
        switch (buttonType)
        {
        case ButtonType.BACK:
            MasterAudio.PlaySoundAndForget("ui_btn_confirmdialogue");
            break;

        case ButtonType.GENERIC:
        case ButtonType.START_BATTLE:
            MasterAudio.PlaySoundAndForget("ui_btn_attacktype");
            break;

        case ButtonType.SELECT_SKILL:
            MasterAudio.PlaySoundAndForget("ui_btn_attacktype");
            break;

        case ButtonType.TABSWITCH:
        case ButtonType.TOGGLE:
        case ButtonType.SELECT_GENERIC:
        case ButtonType.SELECT_MISSION:
            MasterAudio.PlaySoundAndForget("ui_btn_tabswitch");
            break;

        case ButtonType.SELECT_HERO:
        case ButtonType.SELECT_PET:
        case ButtonType.SELECT_ENEMY:
            MasterAudio.PlaySoundAndForget("ui_btn_selectenemy");
            break;

        case ButtonType.CONFIRM_DIALOGUE:
            MasterAudio.PlaySoundAndForget("ui_btn_confirmdialogue");
            break;

        case ButtonType.NOTIFICATION:
            MasterAudio.PlaySoundAndForget("ui_btn_selectenemy");
            break;
        }
    }

    public void PlayStoryVoiceOver(int storyId, int storyIndex)
    {
        // Builds ids such as "vo_story_3_2" for story 3, index 2. If no such group exists, nothing
        // plays and any current voice-over keeps going.
        string uniqueId = "vo_story_" + storyId + "_" + storyIndex;
        if (MasterAudio.SoundGroupExists(uniqueId))
        {
            PlayVoiceOver(uniqueId);
        }
    }

    public void StopStoryVoiceOver()
    {
        StopVoiceOver();
    }

    public void StopSound(PlaySoundResult playSoundResult, float fadeOutTime = 0f)
    {
        if (!m_isInitialized)
        {
            return;
        }

        // Only a variation that is still playing is faded; fadeOutTime 0 is passed straight to
        // FadeOutNow. The handle itself must not be null.
        if (playSoundResult.ActingVariation != null && playSoundResult.ActingVariation.IsPlaying)
        {
            playSoundResult.ActingVariation.FadeOutNow(fadeOutTime);
        }
    }

    public void StopSound(string name, float fadeOutTime = 0f)
    {
        if (!m_isInitialized)
        {
            return;
        }

        // A positive time fades every playing instance of the group; zero or less stops them at
        // once.
        if (fadeOutTime > 0f)
        {
            MasterAudio.FadeOutAllOfSound(name, fadeOutTime);
        }
        else
        {
            MasterAudio.StopAllOfSound(name);
        }
    }

    
    public void PlayStatusEffectIn(EffectType type)
    {
        // Effect types without a case play nothing.
        switch (type)
        {
            case EffectType.Shield:
                PlaySoundAndForget("fx_shield_passive");
                break;
            case EffectType.WyldShield:
                PlaySoundAndForget("fx_shield_thorn_passive");
                break;
            case EffectType.Revive:
                PlaySoundAndForget("fx_revive");
                break;
            case EffectType.Heal:
                PlaySoundAndForget("fx_heal");
                break;
            case EffectType.Freeze:
                PlaySoundAndForget("fx_freeze_passive");
                break;
            case EffectType.Buff:
                PlaySoundAndForget("fx_buff_passive");
                break;
            case EffectType.Burning:
                PlaySoundAndForget("fx_burning_passive");
                break;
            case EffectType.ChargeUp:
                PlaySoundAndForget("fx_chargeup_passive");
                break;
            case EffectType.Cleanse:
                PlaySoundAndForget("fx_cleanse");
                break;
            case EffectType.Regenerate:
                PlaySoundAndForget("fx_regenerate_passive");
                break;
            case EffectType.Debuff:
                PlaySoundAndForget("fx_debuff_passive");
                break;
            case EffectType.Mark:
                PlaySoundAndForget("fx_mark_passive");
                break;
            case EffectType.Reflect:
                PlaySoundAndForget("fx_reflect_passive");
                break;
        }
    }

    public void PlayStatusEffectOut(EffectType type)
    {
        // Only Debuff, Tangle and Poison have an end sound; ChargeUp and every other type are
        // silent.
        switch (type)
        {
            case EffectType.ChargeUp:
                break;
            case EffectType.Debuff:
                PlaySoundAndForget("fx_status_end");
                break;
            case EffectType.Tangle:
                PlaySoundAndForget("fx_tangle_end");
                break;
            case EffectType.Poison:
                PlaySoundAndForget("fx_poison_end");
                break;
            default:
                break;
        }
    }

    public void PlayStatusEffectFail(EffectType type)
    {
    }

    /// <summary>
    /// Shares one sound group per id among all its users through a reference count. The first load
    /// keeps the given creator, moves it under this persistent object and creates the group's
    /// items. Later loads destroy the extra creator they bring. Each load must be paired with one
    /// UnloadSoundGroup call.
    /// </summary>
    public void LoadSoundGroup(string soundGroupId, DynamicSoundGroupCreator soundGroupCreator, ActionStateHandler actionStateHandler)
    {
        if (soundGroupCreator != null)
        {
            // Applied even before the initialization check, so the creator never builds its groups
            // on its own or removes them on a scene change; this manager decides when they exist.
            soundGroupCreator.createOnAwake = false;
            soundGroupCreator.removeGroupsOnSceneChange = false;
        }
        if (!m_isInitialized)
        {
            return;
        }

        // An empty id or "character" is never counted; the handler's sounds are switched off
        // instead.
        if (soundGroupId == string.Empty || soundGroupId == "character")
        {
            if (actionStateHandler != null)
            { 
                actionStateHandler.SetSoundsEnabled(false);
            }
            return;
        }

        if (!m_soundGroupReferenceCount.ContainsKey(soundGroupId))
        {
            m_soundGroupReferenceCount[soundGroupId] = 0;
        }

        if (m_soundGroupReferenceCount[soundGroupId] == 0)
        {
            // First to load - create it.
            if (soundGroupCreator == null)
            {
                Debug.LogWarning("Character " + soundGroupId + " has no sound group");
            }
            else
            {
                // Parenting under this object keeps the creator alive across scene loads along
                // with the manager.
                soundGroupCreator.gameObject.transform.SetParent(gameObject.transform);
                m_soundGroupReferences[soundGroupId] = soundGroupCreator;
                soundGroupCreator.CreateItems();
            }
        }
        else
        {
            // Already loaded - remove this temp one.
            if (soundGroupCreator != null)
            {
                Destroy(soundGroupCreator.gameObject);
            }
        }

        ++m_soundGroupReferenceCount[soundGroupId];
    }

    public void UnloadSoundGroup(string soundGroupId)
    {
        if (!m_isInitialized)
        {
            return;
        }

        if (soundGroupId == string.Empty || soundGroupId == "character")
        {
            return;
        }

        if (m_soundGroupReferenceCount.ContainsKey(soundGroupId))
        {
            // The count never goes below zero, so extra unloads are harmless.
            if (m_soundGroupReferenceCount[soundGroupId] > 0)
            {
                --m_soundGroupReferenceCount[soundGroupId];
            }
        }
        else
        {
            // Unload called before load - sure, why not.
            m_soundGroupReferenceCount[soundGroupId] = 0;
        }

        // When the count reaches zero, the shared group's items are removed and its creator is
        // destroyed. The dictionary entry stays in place.
        if (m_soundGroupReferenceCount[soundGroupId] == 0 && m_soundGroupReferences.ContainsKey(soundGroupId) && m_soundGroupReferences[soundGroupId] != null)
        {
            // Last one to unload - get rid of it.
            m_soundGroupReferences[soundGroupId].RemoveItems();
            Destroy(m_soundGroupReferences[soundGroupId].gameObject);
        }
    }

    public void PauseSFX()
    {
        foreach (string bus in SFX_BUSES)
        {
            MasterAudio.PauseBus(bus);
        }
    }

    public void UnPauseSFX()
    {
        foreach (string bus in SFX_BUSES)
        {
            MasterAudio.UnpauseBus(bus);
        }
    }

    /// <summary>
    /// The level is stored as given and saved right away; AdjustVolume caps it at the highest level
    /// when it is applied to the mixer.
    /// </summary>
    public void SetSFXVolume(int level)
    {
        PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, level);
        PlayerPrefs.Save();
        AdjustVolume();
    }

    public void SetMusicVolume(int level)
    {
        PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, level);
        PlayerPrefs.Save();
        AdjustVolume();
    }

    public void SetMusicEnabled(bool enable)
    {
        // Enabled maps to the highest level (1), disabled to 0.
        SetMusicVolume(enable ? (VOLUMES.Length - 1) : 0);
    }

    public void SetSFXEnabled(bool enable)
    {
        SetSFXVolume(enable ? (VOLUMES.Length - 1) : 0);
    }

    private void AdjustVolume()
    {
        // If either key is missing, both are reset to the highest level, so a first run starts
        // with music and SFX at full volume.
        if (!PlayerPrefs.HasKey(GAME_SFXVOLUME_KEY) || !PlayerPrefs.HasKey(GAME_MUSICVOLUME_KEY))
        {
            PlayerPrefs.SetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1);
            PlayerPrefs.SetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1);
        }

        // A stored level above the range is capped. For example, a stored 5 becomes 1 and sets 0
        // dB.
        int volLevel = Mathf.Min(VOLUMES.Length - 1, PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1));
        Debug.Log("SFX Volume Level: " + volLevel);
        SetMixerFloat("SfxVolume", VOLUMES[volLevel]);

        volLevel = Mathf.Min(VOLUMES.Length - 1, PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1));
        Debug.Log("Music Volume Level: " + volLevel);
        SetMixerFloat("MusicVolume", VOLUMES[volLevel]);
    }

    public bool IsMusicEnabled()
    {
        // An unset key counts as enabled, because the default is the highest level.
        return PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY, VOLUMES.Length - 1) > 0;
    }

    public bool IsSFXEnabled()
    {
        return PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY, VOLUMES.Length - 1) > 0;
    }

    public string CurrentMusicLevel()
    {
        // Unlike the other reads, no default is given here, so an unset key reads as 0 and shows
        // the Off label.
        return string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AudioManager_Music + " {0}", NameForVolumeLevel(PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY)));
    }

    public string CurrentSFXLevel()
    {
        return string.Format(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AudioManager_SFX + " {0}", NameForVolumeLevel(PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY)));
    }

    private string NameForVolumeLevel(int level)
    {
        // Only levels 0 and 1 have labels; any other stored value shows "?".
        switch (level)
        {
        case 0: return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AudioManager_Off;
        case 1: return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AudioManager_On;
        default: return "?";
        }
    }

    private void SetMixerFloat(string name, float value)
    {
        // Mixer parameters are skipped without error while no mixer is available.
        if (Mixer == null)
        {
            return;
        }

        Mixer.SetFloat(name, value);
    }

    private void MixerTransitionTo(string snapshotName, float timeToReach)
    {
        if (Mixer == null)
        {
            return;
        }

        AudioMixerSnapshot snapshot = Mixer.FindSnapshot(snapshotName);
        // An unknown snapshot name is ignored and the current mix stays as it is.
        if (snapshot == null)
        {
            return;
        }

        snapshot.TransitionTo(timeToReach);
    }
}
