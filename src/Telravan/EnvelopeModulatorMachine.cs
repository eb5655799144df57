/*
 * Moves a stored value toward targetValue on each new step, rising by at most attack and falling
 * by at most decay, without overshooting the target. At each new pattern the value is reset to
 * initialValue. Between new steps the stored value is returned unchanged.
 */
using UnityEngine;

namespace Telravan
{
    public class EnvelopeModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Envelope")]
        [FloatFieldAttribute(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]                public FloatField targetValue;
        [FloatFieldAttribute(defaultValue = 1f, from = 0f, to = float.MaxValue)]                            public FloatField attack;
        [FloatFieldAttribute(defaultValue = 1f, from = 0f, to = float.MaxValue)]                            public FloatField decay;

        [HeaderAttribute("Pattern Changed")]
        [FloatFieldAttribute(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]                public FloatField initialValue;



        public override Color GetColor() => new Color(0.6f, 1f, 0.3f);
        public override string GetDescription() => "A basic envelope follower.";



        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            // The reset runs before the step update, so if this call is also a new step, the value
            // moves once away from initialValue right away.
            if (isNewPattern)
            {
                currentValue = initialValue.Evaluate(step);
            }

            if (isNewStep)
            {
                float value = targetValue.Evaluate(step);

                // Example: current 0, target 2.5, attack 1 gives 1, 2, 2.5 on successive steps.
                // After Min lands on the target, the falling branch below sees equal values and
                // does nothing.
                if (currentValue < value)
                {
                    currentValue = Mathf.Min(currentValue + attack.Evaluate(step), value);
                }

                if (currentValue > value)
                {
                    currentValue = Mathf.Max(currentValue - decay.Evaluate(step), value);
                }
            }

            return currentValue;
        }



        /// <summary>
        /// Persists across calls; it is 0 until the first pattern reset or step update.
        /// </summary>
        private float currentValue;
    }
}
