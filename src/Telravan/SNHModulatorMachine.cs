/*
 * Samples a value and holds it. On the first evaluation of a step whose sample flag is 1, the
 * value is stored, and each evaluation returns the stored value.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class SNHModulatorMachine : ModulatorMachineBase
    {
        [Header("Sample & Hold")]
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField value;
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField sample;
        
        /// <summary>
        /// Starts at 0, so the output is 0 until the first sample; void evaluations also return
        /// this held value.
        /// </summary>
        private float sampledValue = 0f;
        
        public override Color GetColor() 
        {
            return new Color(1f, 1f, 0.3f);
        }

        public override string GetDescription()
        {
            return "Samples and holds a value.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            if (isNewStep)
            {
                if (sample.Evaluate(step) == 1)
                {
                    sampledValue = value.Evaluate(step);
                }
            }
            
            return sampledValue;
        }
    }
}
