/*
 * Holds player progress as public fields on an Octopus manager: whether the backpack is unlocked
 * and its four configuration slots, the cutscenes watched along with the player variation they
 * were watched as, whether the start zone was found, and opened door positions grouped under
 * string keys. OnAwake does nothing.
 */
using System;
using System.Collections.Generic;
using DravaVia;
using Toolbox;
using Gadgets;
using UnityEngine;

namespace Uurnog
{
    public class ProgressManager : OctopusManagerBase
    {
        public bool backpackUnlocked = false;
        public Configuration[] backpackContent = new Configuration[4];
        public enum BackpackDirection
        {
            Down, Left, Up, Right, None
        }

        [Serializable]
        public class WatchedCutscene
        {
            public string cutscene;
            public int watchedAsPlayerVariation;

            /// <summary>
            /// The empty constructor lets serializers that need one, such as XmlSerializer, create
            /// instances.
            /// </summary>
            public WatchedCutscene()
            {
            }

            public WatchedCutscene(string cutscene, int watchedAsPlayerVariation)
            {
                this.cutscene = cutscene;
                this.watchedAsPlayerVariation = watchedAsPlayerVariation;
            }
        }

        public List<WatchedCutscene> watchedCutscenes = new List<WatchedCutscene>();
        public int numberOfCutscenes = 0;
        public bool startZoneDiscovered = false;

        public Dictionary<string, List<IntVector2>> openedDoors = new Dictionary<string, List<IntVector2>>();

        public override void OnAwake()
        {
        }
    }
}
