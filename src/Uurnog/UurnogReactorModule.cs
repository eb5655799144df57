/*
 * Module whose explosion ends the whole Uurnog. It adds its child configurations to the explosion,
 * which must be an ItemExplosion when there are children, and if it is attached to an Uurnog it
 * despawns it and reports FinalExplosion.
 */
using UnityEngine;

namespace Uurnog {
    public class UurnogReactorModule : UurnogModuleBase {
        protected override void OnSpawn() {
            base.OnSpawn();
        }
        protected override void OnActivate() {
            base.OnActivate();
        }

        protected override void OnModuleExplosion(Explosion explosion) {
            base.OnModuleExplosion(explosion);

            if(configuration.children.Count > 0) {
                ((ItemExplosion)explosion).AddConfigurations(configuration.children);
            }

            if(uurnog != null) {
                uurnog.Despawn(true);
                modulationSource.OnUurnogAction(UurnogModulationSource.UurnogAction.FinalExplosion);
            }
        }
    }
}
