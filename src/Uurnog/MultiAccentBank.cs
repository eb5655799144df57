/*
 * Holds serialized variations, each a set of clips for accent levels, served by index or by name
 * through a dictionary built once on the first name lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
    public class MultiAccentBank : SoundbankBase
    {
        [Serializable]
        public class Variation
        {
            public string name;
            public bool loop;
            public AudioClip[] accents;
            /// <summary>
            /// Maps accent 0 to the first clip and 1 to the last, rounding in between: with 5
            /// clips, accent 0.6 gives 0.6 × 4 = 2.4, index 2. Values outside 0 to 1 give an
            /// out-of-range index.
            /// </summary>
            public AudioClip GetClip(float accent)
            {
                return accents[Mathf.RoundToInt(Mathf.RoundToInt(accent * (accents.Length - 1)))];
            }
        }
        public Variation[] variations;
        private Dictionary<string, Variation> variationsByName;
        public float minPitch = 0.125f;
        public float maxPitch = 4;

        public override string GetVariationName(int index)
        {
            return variations[index].name;
        }

        public override int GetVariationCount()
        {
            return variations.Length;
        }


        public Variation GetVariation(int variationIndex)
        {
            return variations[variationIndex];
        }

        public Variation GetVariationByName(string name)
        {
            if(variationsByName == null)
            {
                variationsByName = new Dictionary<string, Variation>();
                for(int i = 0; i < variations.Length; i++)
                {
                    variationsByName.Add(variations[i].name, variations[i]);
                }
            }
            return variationsByName[name];
        }
    }
}
