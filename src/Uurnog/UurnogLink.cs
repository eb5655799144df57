/*
 * One-shot spawnable that joins two Uurnog modules and then removes itself. After spawning it
 * finds, among the zone's modules, the one under parentSamplePoint and the one under
 * childSamplePoint, and calls AddChildModule on the parent. It despawns in every case, logging a
 * warning if either module is missing or both points hit the same module.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog {
    public class UurnogLink : SpawnableBase {
        [Header("Link")]
        public Transform parentSamplePoint;
        public Transform childSamplePoint;

        protected override void OnSpawn() {
            base.OnSpawn();
        }

        protected override void OnPostSpawn() {
            base.OnPostSpawn();

            var allModules = zone.GetSpawnablesByType(typeof(UurnogModuleBase));

            var parentModule = GetClosestModuleAtPoint(parentSamplePoint.position, allModules);
            if(parentModule == null) {
                Debug.LogWarning("Uurnog Link: Parent not found in zone " + zone.name + "!");
                Despawn(false);
                return;
            }

            var childModule = GetClosestModuleAtPoint(childSamplePoint.position, allModules);
            if(childModule == null) {
                Debug.LogWarning("Uurnog Link: Child not found in zone " + zone.name + "!");
                Despawn(false);
                return;
            }

            if(parentModule == childModule) {
                Debug.LogWarning("Uurnog Link: Parent and child are the same object in zone " + zone.name + "!");
                Despawn(false);
                return;
            }

            parentModule.AddChildModule(childModule);
            Despawn(false);
        }

        /// <summary>
        /// Returns the first module in list order whose mesh bounds, in that module's local space,
        /// contain the point, or null if none does. The bounds are given a depth of 1 so that only
        /// x and y decide for a flat mesh.
        /// </summary>
        private UurnogModuleBase GetClosestModuleAtPoint(Vector2 point, List<SpawnableBase> modules) {
            for(var l = 0; l < modules.Count; l++) {
                Vector2 local = modules[l].transform.InverseTransformPoint(point);
                var bounds = ((UurnogModuleBase)modules[l]).meshFilter.sharedMesh.bounds;
                bounds.size = new Vector3(bounds.size.x, bounds.size.y, 1f);
                if(bounds.Contains(local)) {
                    return (UurnogModuleBase)modules[l];
                }
            }
            return null;
        }
    }
}
