// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
        Custom = 2
    }

    /// <summary>A sound: name and length (from a .wav header); no samples are played.</summary>
    public sealed class AudioClip : Object
    {
        private float lengthValue;

        private AudioClip()
        {
        }

        public float length
        {
            get { return lengthValue; }
        }

        internal static AudioClip FromWav(string name, byte[] data)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            int byteRate = 0;
            int dataSize = 0;
            int pos = 12;
            while (data.Length >= 12 && pos + 8 <= data.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(data, pos, 4);
                int size = BitConverter.ToInt32(data, pos + 4);
                if (id == "fmt " && pos + 16 <= data.Length) byteRate = BitConverter.ToInt32(data, pos + 16);
                if (id == "data")
                {
                    dataSize = Math.Min(size, data.Length - pos - 8);
                    break;
                }
                if (size < 0) break;
                pos += 8 + size + (size & 1);
            }
            clip.lengthValue = byteRate > 0 ? (float)dataSize / byteRate : 0f;
            return clip;
        }
    }

    /// <summary>
    /// Plays clips as state only: isPlaying is true from Play until Stop, or until the clip's length has passed
    /// (unscaled time) when it does not loop.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        private bool playing;
        private float startedAt;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float reverbZoneMix { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool playOnAwake { get; set; } = true;
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }

        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float t = Time.unscaledTime - startedAt;
                if (loop && clip.length > 0f) t %= clip.length;
                return t;
            }
            set { startedAt = Time.unscaledTime - value; }
        }

        public bool isPlaying
        {
            get
            {
                if (!playing || clip == null) return false;
                if (!loop && Time.unscaledTime - startedAt >= clip.length)
                {
                    playing = false;
                }
                return playing;
            }
        }

        public void Play()
        {
            playing = clip != null;
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
        }

        /// <summary>A one-shot sound does not change this source's state; the stand-in keeps the last one for the host's screen.</summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastOneShotClip = clip;
            lastOneShotVolumeScale = volumeScale;
        }

        /// <summary>Stand-in only (not Unity API): the clip and volume scale of the last PlayOneShot.</summary>
        public AudioClip lastOneShotClip { get; private set; }
        public float lastOneShotVolumeScale { get; private set; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
