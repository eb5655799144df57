/*
 * Returns one entry of a float array per evaluation. The index comes from the arrayIndex field,
 * optionally advanced by the current step divided by stepSize, and is passed through
 * Toolbox.MathTools.Repeat against the array length before the lookup. Void evaluations return 0
 * without reading any field.
 */
using System;
using UnityEngine;

namespace Telravan
{
    public class ArrayModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Array Index")]
        [IntFieldAttribute(defaultValue = 0, from = int.MinValue, to = int.MaxValue)]   public IntField             arrayIndex;

        [HeaderAttribute("Step Offset")]
        [IntFieldAttribute(defaultValue = 1, from = 0, to = 1, specialCase = 0)]        public IntField             useStepOffset;
        [IntFieldAttribute(defaultValue = 1, from = 1, to = 65536, specialCase = 1)]    public IntField             stepSize;

        [HeaderAttribute("Array")]
        [FloatArrayFieldAttribute(defaultValue = 0f, defaultLength = 4,
            minLength = 1, maxLength = 64,
            from = float.MinValue, to = float.MaxValue)]                                public FloatArrayField        array;

        public override Color GetColor() => new Color(0.6f, 0.2f, 0.9f);
        public override string GetDescription() => "Returns a value from an array.";

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            // The base class discards the result of a void evaluation, so no field is evaluated
            // here.
            if (isVoidEvaluation)
            {
                return 0f;
            }

            int index = arrayIndex.Evaluate(step);

            if (useStepOffset.Evaluate(step) == 1)
            {
                // Integer division: with stepSize 4, steps 0–3 add 0 and steps 4–7 add 1, so the
                // index moves one slot every stepSize steps; stepSize is limited to 1 or more by
                // its attribute.
                index += step / stepSize.Evaluate(step);
            }

            index = Toolbox.MathTools.Repeat(index, array.GetLength());

            return array.Evaluate(index);
        }
    }
}
