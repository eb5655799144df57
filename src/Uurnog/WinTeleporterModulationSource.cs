/*
 * Provides one 0/1 parameter that reads 1 once OnCollectItem has been called, until OnPlay or
 * OnEndStep resets it to 0. The index argument is ignored, so every index maps to that single
 * parameter.
 */
using UnityEngine;
using System.Linq;
using DravaVia;

namespace Uurnog
{
    public class WinTeleporterModulationSource : ModulationSourceBase
    {
        bool itemCollected;
        
        public void OnCollectItem()
        {
            itemCollected = true;
        }

        public override int GetParameterCount()
        {
            return 1;
        }

        public override string GetParameterName(int parameterIndex)
        {
            return "On Item Collected";
        }

        public override float Evaluate(int parameterIndex)
        {
            return itemCollected ? 1 : 0;
        }

        public override void GetParameterRange(int parameterIndex, out float from, out float to)
        {
            from = 0;
            to = 1;
        }

        public override void OnPlay()
        {
            itemCollected = false;
        }

        public override void OnEndStep(int step)
        {
            itemCollected = false;
        }
    }
}
