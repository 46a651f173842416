// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener): written from what this game's
// scripts call, not the engine's source. Nothing is heard; a source plays for its clip's length in real time.
using System;

namespace UnityEngine {
    /// <summary>
    /// AudioSource only tracks a playback position. Each Update, unless AudioListener.pause is set,
    /// it adds the unscaled frame time times the absolute pitch while playing and unpaused. Past
    /// the clip's length it wraps when looping and otherwise stops.
    /// </summary>
    public sealed class AudioClip : Object {
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioListener : Behaviour {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour {
        [NonSerialized] bool playing, paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public bool isPlaying { get { return playing && !paused; } }

        public void Play() {
            if (clip == null) return;
            playing = true;
            paused = false;
            time = 0f;
        }
        public void Stop() {
            playing = paused = false;
            time = 0f;
        }
        public void Pause() { paused = playing; }
        public void UnPause() { paused = false; }

        void OnEnable() {
            if (playOnAwake) Play();
        }
        void OnDisable() { Stop(); }

        void Update() {
            if (AudioListener.pause) return;
            float dt = Time.unscaledDeltaTime * Mathf.Abs(pitch);
            if (!playing || paused) return;
            if (clip == null) { playing = false; return; }
            time += dt;
            if (time < clip.length) return;
            if (loop && clip.length > 0f) time %= clip.length;
            else {
                playing = false;
                time = 0f;
            }
        }
    }
}
