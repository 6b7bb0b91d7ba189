// Stand-in for the Unity engine: audio with no sound device. Every sound that starts goes to
// Host.Heard with its clip and volume; a source that does not ignore the listener's pause is silent
// while AudioListener.pause is set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float pitch = 1f;
        public float spatialBlend;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        [NonSerialized] bool playing;
        [NonSerialized] double startedAt;

        public bool isPlaying => playing && isActiveAndEnabled && clip != null && (loop || Time.unscaledNow - startedAt < clip.length);

        static bool Start(AudioClip clip, float volume, bool ignoresPause)
        {
            if (clip == null || (AudioListener.pause && !ignoresPause)) return false;
            Host.Heard.Add((clip, volume));
            return true;
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            playing = Start(clip, volume, ignoreListenerPause);
            startedAt = Time.unscaledNow;
        }

        public void Stop() => playing = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (isActiveAndEnabled) Start(clip, volume * volumeScale, ignoreListenerPause);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) => Start(clip, volume, false);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
