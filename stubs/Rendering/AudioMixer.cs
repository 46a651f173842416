// Stand-in for the Unity engine's UnityEngine.Audio mixer types: written from what this game's scripts call,
// not the engine's source. Exposed parameters are kept by name and read back.
using System.Collections.Generic;

namespace UnityEngine.Audio {
    public class AudioMixer : Object {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
        public bool ClearFloat(string name) { return parameters.Remove(name); }
    }

    public class AudioMixerGroup : Object {
        public AudioMixer audioMixer { get; internal set; }
    }
}
