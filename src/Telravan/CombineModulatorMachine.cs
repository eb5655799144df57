/*
 * Merges two float fields into one value with its own combiner. Void evaluations return 0 without
 * reading the fields.
 */
using UnityEngine;

namespace Telravan
{
    public class CombineModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Combine")]
        [CombinerFieldAttribute(defaultMode = CombinerField.Mode.Max, clampFrom = float.MinValue, clampTo = float.MaxValue)]   public CombinerField         combiner;

        [FloatFieldAttribute(defaultValue = 0, from = float.MinValue, to = float.MaxValue)]                                     public FloatField            a;
        [FloatFieldAttribute(defaultValue = 0, from = float.MinValue, to = float.MaxValue)]                                     public FloatField            b;

        public override Color GetColor() => new Color(0.2f, 0.6f, 1f);
        public override string GetDescription() => "Combines two inputs using the selected combiner.";

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            if (isVoidEvaluation)
            {
                return 0f;
            }

            return combiner.Evaluate(a.Evaluate(step), b.Evaluate(step));
        }
    }
}
