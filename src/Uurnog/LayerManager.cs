/*
 * Holds layer masks set in the inspector, exposed as a manager for other code to look up.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public class LayerManager : OctopusManagerBase
    {
        public LayerMask tilemaps;
        public LayerMask destructAreas;
        public LayerMask playerColliders;
        public LayerMask humanColliders;
        public LayerMask pickupables;
        public LayerMask doors;
        public LayerMask noGunTrigger;
        public LayerMask uurnog;

        public override void OnAwake()
        {
        }
    }
}
