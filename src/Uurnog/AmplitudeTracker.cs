/*
 * Asset that stores a sampled amplitude curve, a category and a beat flag for each audio clip, and
 * answers lookups by clip or by category. The three lookup caches are built lazily from entries on
 * first request and then reused. ClearCache drops them only when the asset is enabled or disabled
 * outside play mode, so in play mode, edits to entries made after the first lookup are not
 * reflected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using DravaVia;
using Toolbox;

namespace Uurnog {
    [CreateAssetMenu(fileName = "Amplitude Tracker", menuName = "GarnoBex/Amplitude Tracker")]
    public class AmplitudeTracker : ScriptableObject {

        [Serializable]
        public class Entry {
            [SerializeField]
            [HideInInspector]
            private float sampleRate;
            [SerializeField]
            [HideInInspector]
            private float[] sampledData = new float[0];
            public AudioClip audioClip;
            public string category;
            public bool playOnSignificantBeat;

            /// <summary>
            /// Turns time t into an index by rounding t * sampleRate and clamping it into the
            /// array, so times past the end return the last sample. Example: sampleRate 30 and t =
            /// 0.5 give index 15, and t = -1 gives index 0. Needs at least one sample, or the index
            /// is out of range.
            /// </summary>
            public float Evaluate(float t) {
                return sampledData[Mathf.Clamp(Mathf.RoundToInt(t * sampleRate), 0, sampledData.Length - 1)];
            }

            public int GetDataSize(){
                return sampledData.Length;
            }
        }

        private const float maxSampleRate = 100f;
        public float defaultSampleRate = 30f;
        public List<Entry> entries = new List<Entry>();
        private AudioClip[] audioClips;
        private Dictionary<AudioClip, Entry> entryByAudioClip;
        private Dictionary<string, List<Entry>> entriesByCategory;

        void OnEnable() {
            if(Application.isPlaying){
                return;
            }

            ClearCache();
        }

        void OnDisable() {
            if(Application.isPlaying){
                return;
            }

            ClearCache();
        }

        private void ClearCache(){
            audioClips = null;
            entryByAudioClip = null;
            entriesByCategory = null;
        }

        public AudioClip[] GetAudioClips(){
            if(audioClips == null){
                audioClips = new AudioClip[entries.Count];

                for(var i = 0; i < entries.Count; i++){
                    audioClips[i] = entries[i].audioClip;
                }
            }

            return audioClips;
        }

        /// <summary>
        /// Dictionary.Add throws if two entries share a clip or a clip is null, and asking for a
        /// clip with no entry throws KeyNotFoundException.
        /// </summary>
        public Entry GetEntryByAudioClip(AudioClip audioClip){
            if(entryByAudioClip == null){
                entryByAudioClip = new Dictionary<AudioClip, Entry>();

                for(var i = 0; i < entries.Count; i++){
                    entryByAudioClip.Add(entries[i].audioClip, entries[i]);
                }
            }

            return entryByAudioClip[audioClip];
        }

        /// <summary>
        /// Returns the cached list itself, so a caller that changes it alters later results. An
        /// unknown category gives null, not an empty list.
        /// </summary>
        public List<Entry> GetEntriesByCategory(string category){
            if(entriesByCategory == null){
                entriesByCategory = new Dictionary<string, List<Entry>>();

                for(var i = 0; i < entries.Count; i++){
                    if(!entriesByCategory.ContainsKey(entries[i].category)){
                        entriesByCategory.Add(entries[i].category, new List<Entry>());
                    }

                    entriesByCategory[entries[i].category].Add(entries[i]);
                }
            }

            if(entriesByCategory.ContainsKey(category)) {
                return entriesByCategory[category];
            }

            return null;
        }
    }
}
