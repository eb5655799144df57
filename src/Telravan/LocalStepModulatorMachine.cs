/*
 * Counts the steps since the current pattern began and remaps that count from the inFrom..inTo
 * span onto outFrom..outTo, optionally clamping to the output span and rounding. The count and the
 * output are updated only on new steps; other calls return the stored value.
 */
using UnityEngine;

namespace Telravan
{
    public class LocalStepModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Remap")]
        [FloatFieldAttribute(defaultValue = 0, from = 0f, to = float.MaxValue)]    public FloatField           inFrom;
        [FloatFieldAttribute(defaultValue = 32, from = 0f, to = float.MaxValue)]   public FloatField           inTo;
        [FloatFieldAttribute(defaultValue = 0, from = float.MinValue, to = float.MaxValue)]        public FloatField           outFrom;
        [FloatFieldAttribute(defaultValue = 1, from = float.MinValue, to = float.MaxValue)]        public FloatField           outTo;

        [IntFieldAttribute(defaultValue = 1, from = 0, to = 1)]           public IntField             clamp;
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1)]           public IntField             round;



        public override Color GetColor() => new Color(0.8f, 0.3f, 0.5f);
        public override string GetDescription() => "Returns the number of steps since the pattern began.";



        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            // A new pattern sets the count to 0 instead of incrementing it, so the pattern's first
            // step reads 0.
            if (isNewPattern)
            {
                stepCounter = 0;
            }
            else if (isNewStep)
            {
                ++stepCounter;
            }

            if (isNewStep)
            {
                var inF     = inFrom.Evaluate(step);
                var inT     = inTo.Evaluate(step);
                var outF    = outFrom.Evaluate(step);
                var outT    = outTo.Evaluate(step);
                // The remap bounds are read again on every new step, so modulated bounds take
                // effect right away.
                value = Toolbox.MathTools.Remap(stepCounter, inF, inT, outF, outT);

                // Clamp defaults to on, so any remapped value past the output span is held at its
                // nearer end.
                if (clamp.Evaluate(step) == 1)
                {

                    // The output bounds may be reversed: outFrom 1 and outTo 0 still clamp to
                    // 0..1.
                    if (outF < outT)
                    {
                        value = Mathf.Clamp(value, outF, outT);
                    }
                    else
                    {
                        value = Mathf.Clamp(value, outT, outF);
                    }
                }

                if (round.Evaluate(step) == 1)
                {
                    value = Mathf.Round(value);
                }
            }

            // Between new steps the last computed value is returned; it is 0 before the first new
            // step.
            return value;
        }



        /// <summary>
        /// Reset at each new pattern and increased once per new step within it.
        /// </summary>
        private int stepCounter;
        private float value;
    }
}
