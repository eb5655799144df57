/*
 * Reads two modulation sources and merges them with a local combiner. The base class then combines
 * that result with the incoming value. Void evaluations return 0 without reading either source.
 */
using UnityEngine;

namespace Telravan
{
    public class DoubleRelayModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Source")]
        [ModulationSourceFieldAttribute]                                                                        public ModulationSourceField    modulationSourceA;
        [ModulationSourceFieldAttribute]                                                                        public ModulationSourceField    modulationSourceB;
        /// <summary>
        /// Defaults to Max; it is applied before, and separately from, the inherited combineMode.
        /// </summary>
        [CombinerFieldAttribute(defaultMode = CombinerField.Mode.Max, clampFrom = float.MinValue, clampTo = float.MaxValue)]    public CombinerField            combiner;



        public override Color GetColor() => new Color(1f, 1f, 0.7f);
        public override string GetDescription() => "Returns the value of a modulation source.";



        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            if (isVoidEvaluation)
            {
                return 0f;
            }

            // The sources are read without the step argument, unlike the field evaluations in the
            // other machines.
            return combiner.Evaluate(modulationSourceA.Evaluate(), modulationSourceB.Evaluate());
        }
    }
}
