/*
 * Holds at most one registered spawnable per concrete type and hands it back by type. A lookup can
 * be limited to the mode manager's current zone, in which case an instance in another zone comes
 * back as null.
 */
using System;
using System.Collections.Generic;
using DravaVia;

namespace Uurnog {
    public class SingletonManager : OctopusManagerBase {
        private Dictionary<Type,SpawnableBase> singletons = new Dictionary<Type, SpawnableBase>();
        private ModeManager modeManager;

        public override void OnAwake() {
        }

        /// <summary>
        /// The mode manager is fetched on the first lookup. A null result means either that no
        /// instance of the type is registered or that it is in a different zone.
        /// </summary>
        public SpawnableBase GetSingleton(Type type, bool onlyInCurrentZone) {
            if (modeManager == null) {
                modeManager = Octopus.GetManager<ModeManager>();
            }
            
            if (!singletons.ContainsKey(type)) {
                return null;
            }

            if (onlyInCurrentZone && singletons[type].zone != modeManager.currentZone) {
                return null;
            }

            return singletons[type];
        }

        public T GetSingleton<T>(bool onlyInCurrentZone = true) where T : SpawnableBase {
            if (modeManager == null) {
                modeManager = Octopus.GetManager<ModeManager>();
            }

            if (!singletons.ContainsKey(typeof(T))) {
                return null;
            }

            if (onlyInCurrentZone && singletons[typeof(T)].zone != modeManager.currentZone) {
                return null;
            }

            return (T)singletons[typeof(T)];
        }

        /// <summary>
        /// Keys by the instance's runtime type, so a subclass instance is not found under its base
        /// type, and a second registration of the same type throws ArgumentException.
        /// </summary>
        public void RegisterSingleton(SpawnableBase spawnable) {
            singletons.Add(spawnable.GetType(), spawnable);
        }

        public void UnregisterSingleton(Type type) {
            singletons.Remove(type);
        }

        public void Clear() {
            singletons.Clear();
        }
    }
}
