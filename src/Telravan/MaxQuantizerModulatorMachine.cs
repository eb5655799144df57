/*
 * Outputs, on every stepMod-th step, the largest input seen since the previous such step, and 0 on
 * all other steps. The step decision and the sampling happen once per new step and hold for
 * repeated evaluations within it.
 */
using UnityEngine;
using Toolbox;
using Uurnog;

namespace Telravan
{
    public class MaxQuantizerModulatorMachine : ModulatorMachineBase
    {
        [Header("Input")]
        [FloatField(defaultValue = 0f, from = 0f, to = float.MaxValue)]
        public FloatField input;
        
        [Header("Interval")]
        [IntField(defaultValue = 1, from = 1, to = 4096)]
        public IntField stepMod;
        
        private bool isQuantizeStep = false;
        private float sampledValue = 0f;
        private bool resetSampledNext = false;
        
        public override Color GetColor() 
        {
            return new Color(0.4f, 1f, 0.6f);
        }

        public override string GetDescription()
        {
            return "Quantizes the input and returns the maximum value on a given interval, ortherwise 0.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            if (isNewStep)
            {
                // resetSampledNext is true after a quantize step, so the first step after one
                // clears the max. With stepMod 4, steps 1 to 4 are sampled and step 4 returns
                // their max. With stepMod 1, each step returns only its own input.
                isQuantizeStep = step % stepMod.Evaluate(step) == 0;
                if (isQuantizeStep)
                {
                    if (resetSampledNext)
                    {
                        sampledValue = 0f;
                    }
                    resetSampledNext = true;
                }
                else if (resetSampledNext)
                {
                    sampledValue = 0f;
                    resetSampledNext = false;
                }
                sampledValue = Mathf.Max(sampledValue, input.Evaluate(step));
            }
            
            if (isQuantizeStep)
            {
                return sampledValue;
            }
            else
            {
                return 0f;
            }
        }
    }
}
