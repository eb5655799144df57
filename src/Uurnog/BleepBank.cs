/*
 * Holds a serialized array of Bleep variations and serves them by index or by name, the name
 * lookup being a dictionary built once from the array on first use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
    public class BleepBank : SoundbankBase
    {
        public Bleep[] bleeps;
        private Dictionary<string, Bleep> variationsByName;
        public float minPitch = 0.125f;
        public float maxPitch = 4;

        public override string GetVariationName(int index)
        {
            return bleeps[index].name;
        }

        public override int GetVariationCount()
        {
            return bleeps.Length;
        }

        public Bleep GetVariation(int variationIndex)
        {
            return bleeps[variationIndex];
        }

        /// <summary>
        /// The dictionary is built on the first call and never rebuilt; duplicate names make the
        /// build throw, and an unknown name throws KeyNotFoundException.
        /// </summary>
        public Bleep GetVariationByName(string name)
        {
            if(variationsByName == null)
            {
                variationsByName = new Dictionary<string, Bleep>();
                for(int i = 0; i < bleeps.Length; i++)
                {
                    variationsByName.Add(bleeps[i].name, bleeps[i]);
                }
            }
            return variationsByName[name];
        }
        
    }
}
