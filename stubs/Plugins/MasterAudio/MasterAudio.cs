// Stand-in for Master Audio's MasterAudio class (DarkTonic.MasterAudio): the sound manager. It plays
// nothing. It keeps the group volumes, the buses (music, ambience, battle, ui, movement, voice, each
// routed to one shared AudioMixer, with their paused state) and the groups that
// DynamicSoundGroupCreators created. The groups of the game's MasterAudio prefab are not here, so
// every group name plays: PlaySound gives a result whose variation (a child object named after the
// group) reports playing until it is stopped or faded out; volume fades take effect at once.
// Instance is the MasterAudio in the scene; one is made (kept across scenes) when there is none,
// since the game's prefab comes from an asset bundle that is not here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        private static MasterAudio s_Instance;

        private static readonly string[] DefaultBuses = { "music", "ambience", "battle", "ui", "movement", "voice" };

        [NonSerialized] private List<GroupBus> groupBuses;
        [NonSerialized] private readonly Dictionary<string, float> groupVolumes = new Dictionary<string, float>();
        [NonSerialized] private readonly Dictionary<string, SoundGroupVariation> variations = new Dictionary<string, SoundGroupVariation>();
        [NonSerialized] private readonly HashSet<string> createdGroups = new HashSet<string>();

        public static MasterAudio Instance
        {
            get
            {
                if (s_Instance == null) s_Instance = FindObjectOfType<MasterAudio>();
                if (s_Instance == null)
                {
                    GameObject go = new GameObject("MasterAudio");
                    DontDestroyOnLoad(go);
                    s_Instance = go.AddComponent<MasterAudio>();
                }
                return s_Instance;
            }
        }

        // The MasterAudio in the scene, or null (never makes one).
        internal static MasterAudio Existing
        {
            get
            {
                if (s_Instance == null) s_Instance = FindObjectOfType<MasterAudio>();
                return s_Instance;
            }
        }

        public static List<GroupBus> GroupBuses
        {
            get { return Instance.Buses; }
        }

        private List<GroupBus> Buses
        {
            get
            {
                if (groupBuses == null)
                {
                    groupBuses = new List<GroupBus>();
                    AudioMixer mixer = new AudioMixer();
                    mixer.name = "MasterAudioMixer";
                    foreach (string busName in DefaultBuses)
                    {
                        AudioMixerGroup channel = new AudioMixerGroup();
                        channel.name = busName;
                        channel.audioMixer = mixer;
                        groupBuses.Add(new GroupBus { busName = busName, mixerChannel = channel });
                    }
                }
                return groupBuses;
            }
        }

        public static PlaySoundResult PlaySound(string sType)
        {
            SoundGroupVariation variation = Instance.Play(sType);
            return new PlaySoundResult { SoundPlayed = variation != null, ActingVariation = variation };
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f)
        {
            return Instance.Play(sType) != null;
        }

        // True for the groups a DynamicSoundGroupCreator created and has not removed.
        public static bool SoundGroupExists(string sType)
        {
            return sType != null && Instance.createdGroups.Contains(sType);
        }

        public static float GetGroupVolume(string sType)
        {
            float volume;
            return sType != null && Instance.groupVolumes.TryGetValue(sType, out volume) ? volume : 1f;
        }

        // Sets the volume at once (nothing is heard, so there is no fade to wait for).
        public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime = 1f)
        {
            if (sType == null) return;
            Instance.groupVolumes[sType] = newVolume;
        }

        public static void StopAllOfSound(string sType)
        {
            SoundGroupVariation variation = Instance.Find(sType);
            if (variation != null) variation.Stop();
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            SoundGroupVariation variation = Instance.Find(sType);
            if (variation != null) variation.FadeOutNow(fadeTime);
        }

        public static void PauseBus(string busName)
        {
            GroupBus bus = GrabBusByName(busName);
            if (bus != null) bus.isPaused = true;
        }

        public static void UnpauseBus(string busName)
        {
            GroupBus bus = GrabBusByName(busName);
            if (bus != null) bus.isPaused = false;
        }

        public static GroupBus GrabBusByName(string busName)
        {
            foreach (GroupBus bus in GroupBuses)
                if (bus.busName == busName) return bus;
            return null;
        }

        internal void AddCreatedGroup(string groupName)
        {
            createdGroups.Add(groupName);
        }

        internal void RemoveCreatedGroup(string groupName)
        {
            createdGroups.Remove(groupName);
        }

        private SoundGroupVariation Find(string sType)
        {
            SoundGroupVariation variation;
            return sType != null && variations.TryGetValue(sType, out variation) && variation != null ? variation : null;
        }

        private SoundGroupVariation Play(string sType)
        {
            if (string.IsNullOrEmpty(sType)) return null;
            SoundGroupVariation variation = Find(sType);
            if (variation == null)
            {
                GameObject go = new GameObject(sType);
                go.transform.SetParent(transform, false);
                go.AddComponent<AudioSource>();
                variation = go.AddComponent<SoundGroupVariation>();
                variation.SoundGroupName = sType;
                variations[sType] = variation;
            }
            variation.Play();
            return variation;
        }
    }

    // A bus of the mixer: its name, mixer channel, volume and paused state.
    public class GroupBus
    {
        public string busName;
        public float volume = 1f;
        public bool isPaused;
        public AudioMixerGroup mixerChannel;
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed { get; set; }
        public SoundGroupVariation ActingVariation { get; set; }
    }
}
