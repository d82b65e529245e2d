// Stand-in for Master Audio's SoundGroupVariation (DarkTonic.MasterAudio): the object that plays a
// sound group, with its AudioSource (VarAudio). It plays nothing; it reports playing from PlaySound
// until it is stopped or faded out (at once).
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : MonoBehaviour
    {
        [NonSerialized] private bool playing;
        [NonSerialized] private AudioSource varAudio;

        public string SoundGroupName { get; internal set; }

        public bool IsPlaying
        {
            get { return playing; }
        }

        public AudioSource VarAudio
        {
            get
            {
                if (varAudio == null) varAudio = GetComponent<AudioSource>();
                return varAudio;
            }
        }

        public bool AudioLoops
        {
            get { return VarAudio != null && VarAudio.loop; }
        }

        public void FadeOutNow()
        {
            Stop();
        }

        public void FadeOutNow(float fadeTime)
        {
            Stop();
        }

        internal void Play()
        {
            playing = true;
        }

        internal void Stop()
        {
            playing = false;
        }
    }
}
