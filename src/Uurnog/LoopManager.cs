/*
 * Hands out LoopVoice objects from a pool that grows when none is free; new copies of the template
 * are parented here and kept, never removed.
 */
using DravaVia;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
    public class LoopManager : OctopusManagerBase
    {
        public LoopVoice template;
        private List<LoopVoice> loopVoices = new List<LoopVoice>();
        /// <summary>
        /// The returned voice stays free until Take is called, so two calls without Take return the
        /// same voice.
        /// </summary>
        public LoopVoice GetFreeVoice()
        {
            for(int i = 0; i < loopVoices.Count; i++)
            {
                if(loopVoices[i].IsFree())
                {
                    return loopVoices[i];
                }
            }
            var newVoice = UnityEngine.Object.Instantiate(template);
            newVoice.transform.parent = transform;
            newVoice.name = $"Voice {loopVoices.Count}";
            loopVoices.Add(newVoice);
            return newVoice;
        }
        public override void OnAwake()
        {
        }
    }
}
