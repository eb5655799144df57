/*
 * Manager that holds an audio mixer reference set in the inspector; its lifecycle hooks do
 * nothing.
 */
using UnityEngine;
using DravaVia;
using UnityEngine.Audio;

namespace Uurnog
{
    public class DebugManager : OctopusManagerBase
    {
        public AudioMixer audioMixer;


        public override void OnAwake()
        {
        }

        void Start()
        {
        }
    }
}
