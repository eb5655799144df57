/*
 * Pools ToneVoice objects, finds soundbanks under a root transform, and provides a smoother DSP
 * clock. RefreshAccurateDspTime does its work at most once per frame, from Update or
 * GetAccurateDspTime, whichever runs first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
namespace Uurnog
{
    public class ToneManager : VoiceManagerBase
    {
        public AudioMixerGroup[] mixerGroups;
        private ToneVoice[] toneVoices;
        private int lastDspTimeCheck;
        private double lastDspTime;
        private double accurateDspTime;
        public Transform soundbankRoot;
        private SoundbankBase[] _soundbanks;
        /// <summary>
        /// Cached on first access from soundbankRoot's children in child order; children added
        /// later are not seen, and each child needs a SoundbankBase component.
        /// </summary>
        public SoundbankBase[] soundbanks
        {
            get
            {
                if(_soundbanks == null)
                {
                    int childCount = soundbankRoot.childCount;
                    _soundbanks = new SoundbankBase[childCount];
                    for(int i = 0; i < childCount; i++)
                    {
                        _soundbanks[i] = soundbankRoot.GetChild(i).GetComponent<SoundbankBase>();
                    }
                }
                return _soundbanks;
            }
        }
        private Dictionary<string, SoundbankBase> soundbanksByName;

        protected override void Initialize()
        {
            toneVoices = voices.Select(v => (ToneVoice)v).ToArray();
        }

        /// <summary>
        /// Returns null when every voice is busy.
        /// </summary>
        public ToneVoice GetFreeVoiceOrNull()
        {
            for(int i = 0; i < numberOfVoices; i++)
            {
                if(toneVoices[i].IsFree())
                {
                    return toneVoices[i];
                }
            }
            return null;
        }

        void Update()
        {
            RefreshAccurateDspTime();
        }

        void RefreshAccurateDspTime()
        {
            // The frame-count gate keeps several calls in one frame from adding time twice.
            if(lastDspTimeCheck >= Time.frameCount)
            {
                return;
            }

            // AudioSettings.dspTime can stay the same across frames, and while it does, unscaled
            // frame time is added: dspTime held at 10.0 over frames of 0.016 s reads 10.0, then
            // 10.016. Once dspTime changes, the estimate snaps to it.
            if(lastDspTime != AudioSettings.dspTime)
            {
                accurateDspTime = lastDspTime = AudioSettings.dspTime;
            }
            else
            {
                accurateDspTime += Time.unscaledDeltaTime;
            }

            lastDspTimeCheck = Time.frameCount;
        }

        public double GetAccurateDspTime()
        {
            RefreshAccurateDspTime();
            return accurateDspTime;
        }

        /// <summary>
        /// Counts over the whole voices array, whose length is numberOfVoices.
        /// </summary>
        public int CountAllocatedVoices()
        {
            int i = 0;

            for(int v = 0; v < voices.Length; v++)
            {
                if(!voices[v].IsFree())
                    i++;
            }

            return i;
        }
        public SoundbankBase GetSoundbankByName(string name)
        {
            if(soundbanksByName == null)
            {
                soundbanksByName = new Dictionary<string, SoundbankBase>();
                for(int i = 0; i < soundbanks.Length; i++)
                {
                    soundbanksByName.Add(soundbanks[i].name, soundbanks[i]);
                }
            }
            // Unknown names log an error and return null instead of throwing; a duplicate
            // soundbank name makes the first build throw.
            if(!soundbanksByName.ContainsKey(name))
            {
                Debug.LogError($"Missing Soundbank: {name}!");
                return null;
            }
            return soundbanksByName[name];
        }
    }
}
