/*
 * Passes the value of a chosen modulation source straight through as this modulator's output.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class RelayModulatorMachine : ModulatorMachineBase
    {
        [Header("Source")]
        [ModulationSourceField]
        public ModulationSourceField modulationSource;
        
        public override Color GetColor() 
        {
            return new Color(1f, 1f, 0.7f);
        }

        public override string GetDescription()
        {
            return "Returns the value of a modulation source.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            // Void evaluations return 0 without reading the source.
            if (isVoidEvaluation)
            {
                return 0f;
            }
            // The source is read on every evaluation, not just on new steps, unlike the caching
            // modulators.
            return modulationSource.Evaluate();
        }
    }
}
