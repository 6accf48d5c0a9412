// Stand-in for Unity's audio (UnityEngine, UnityEngine.Audio): AudioClip, AudioSource, AudioMixer and
// its groups. There is no sound output: they keep their values, and a source knows whether it plays.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// Length in seconds; a clip with no sound data is 0 long.
        public float length;

        public bool UnloadAudioData() { return true; }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        bool paused;

        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float time;

        public bool isPlaying { get { return playing && !paused; } }

        public void Play() { playing = true; paused = false; time = 0f; }
        public void Stop() { playing = false; paused = false; time = 0f; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }

        /// Plays a clip over the source's own; without sound output nothing is kept of it.
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }

        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
    }
}
