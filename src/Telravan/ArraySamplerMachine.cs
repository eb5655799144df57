/*
 * Holds one array value for a whole pattern. At each new pattern it reads the array at arrayIndex,
 * clamped into the array bounds, and returns that cached value on every call until the next
 * pattern begins.
 */
using System;
using UnityEngine;

namespace Telravan
{
    public class ArraySamplerMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Array Index")]
        [IntFieldAttribute(defaultValue = 0, from = int.MinValue, to = int.MaxValue)]   public IntField             arrayIndex;

        [HeaderAttribute("Array")]
        [FloatArrayFieldAttribute(defaultValue = 0f, defaultLength = 4,
            minLength = 1, maxLength = 64,
            from = float.MinValue, to = float.MaxValue)]                                public FloatArrayField      array;

        public override Color GetColor() => new Color(0.7f, 0.2f, 0.1f);
        public override string GetDescription() => "Samples an array when a new pattern begins.";

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            // There is no void check, so a void evaluation that starts a pattern still refreshes
            // the sample.
            if (isNewPattern)
            {
                // Clamp, not wrap: with length 4, index 7 reads entry 3 and index -2 reads entry
                // 0.
                sampledValue = array.Evaluate(Mathf.Clamp(arrayIndex.Evaluate(step), 0, array.GetLength() - 1));
            }

            return sampledValue;
        }



        /// <summary>
        /// Kept between calls; it stays at the float default of 0 until the first new pattern.
        /// </summary>
        private float sampledValue;
    }
}
