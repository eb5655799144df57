// Stand-in for the Unity engine: AudioMixer and AudioMixerGroup (exposed parameters kept as values; a group knows its mixer).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private Dictionary<string, float> parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            if (name == null)
            {
                return false;
            }
            parameters[name] = value;
            return true;
        }

        /// <summary>Gives false and 0 for a parameter that was never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (name != null && parameters.TryGetValue(name, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }
    }

    public class AudioMixerGroup : Object
    {
        /// <summary>A group of <paramref name="audioMixer"/>, as the mixer asset holds it.</summary>
        public AudioMixerGroup(AudioMixer audioMixer, string name)
        {
            this.audioMixer = audioMixer;
            this.name = name;
        }

        /// <summary>The mixer this group belongs to.</summary>
        public AudioMixer audioMixer { get; }
    }
}
