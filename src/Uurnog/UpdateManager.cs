/*
 * Exposes flags that are true while the current Update, LateUpdate or FixedUpdate phase lies
 * between UpdateManagerFirst and UpdateManagerLast running.
 */
using DravaVia;
using System;
using UnityEngine;

namespace Uurnog
{
    public class UpdateManager : OctopusManagerBase
    {
        public UpdateManagerFirst first;
        [NonSerialized] public bool isUpdate;
        public UpdateManagerLast last;
        [NonSerialized] public bool isLateUpdate;
        [NonSerialized] public bool isFixedUpdate;

        public override void OnAwake()
        {
        }
    }
}
