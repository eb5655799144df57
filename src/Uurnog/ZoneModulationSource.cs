/*
 * Provides one parameter, the number of pickupable spawnables in the current zone, capped at
 * maxItems. It reads 0 outside Play mode, while the mode is changing, or when there is no current
 * zone.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public class ZoneModulationSource : ModulationSourceBase
    {
        /// <summary>
        /// Serves as both the count cap and the top of the reported range, so results can be
        /// normalised against it.
        /// </summary>
        const int maxItems = 1024;

        ModeManager modeManager;

        void Awake()
        {
            modeManager = Octopus.GetManager<ModeManager>();
        }

        public override int GetParameterCount()
        {
            return 1;
        }

        public override string GetParameterName(int parameterIndex)
        {
            return "Pickupable Count";
        }

        public override float Evaluate(int parameterIndex)
        {
            // Use consistent 0 value when in music edits mode
            if(modeManager.IsChangingModeOrExiting() || modeManager.GetMode() != ModeManager.Mode.Play)
            {
                return 0;
            }

            // Guards the zone lookup, since there is no zone to query without a current zone.
            if(modeManager.currentZone == null)
            {
                return 0;
            }

            // Example: 1500 pickupables read as 1024 and 12 read as 12, keeping the result inside
            // the reported range.
            return Mathf.Min(modeManager.currentZone.GetSpawnablesByType(typeof(PickupableBase)).Count, maxItems);
        }

        public override void GetParameterRange(int parameterIndex, out float from, out float to)
        {
            from = 0;
            to = maxItems;
        }
    }
}
