/*
 * Builds a fixed pool of voice copies from a template in OnAwake, parents them here and names them
 * by index, then calls Initialize so subclasses can cast the pool.
 */
using System;
using UnityEngine;

namespace Uurnog
{
    public abstract class VoiceManagerBase : DravaVia.OctopusManagerBase
    {
        public VoiceBase template;
        /// <summary>
        /// Read once in OnAwake; the pool never grows.
        /// </summary>
        public int numberOfVoices = 8;
        [NonSerialized] public VoiceBase[] voices;
        public override void OnAwake()
        {
            voices = new VoiceBase[numberOfVoices];

            for(int i = 0; i < numberOfVoices; i++)
            {
                voices[i] = UnityEngine.Object.Instantiate(template);
                voices[i].transform.parent = transform;
                voices[i].name = $"Voice {i}";
            }

            Initialize();
        }
        protected abstract void Initialize();
    }
}
