/*
 * Passes a 0/1 trigger through, but once it fires it blocks further triggers until cooldown
 * seconds of unscaled time have passed. Work happens only on new steps; other calls repeat the
 * cached result. There is no void check, so a void evaluation on a new step can also start a
 * cooldown.
 */
using UnityEngine;

namespace Telravan
{
    public class CooldownModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Settings")]
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1, specialCase = 0)]    public IntField             trigger;
        [FloatFieldAttribute(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]  public FloatField           cooldown;



        public override Color GetColor() => new Color(0.3f, 1f, 0.3f);
        public override string GetDescription() => "Prevents triggers from triggering again during a cooldown time. The input value should be 0 or 1.";



        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            // Within one step every call gets the same result, so a trigger reads as 1 for that
            // whole step.
            if (!isNewStep)
            {
                return cachedResult;
            }

            // While cooling down, the output is 0 and the trigger field is not even evaluated.
            if (Time.unscaledTime < cooldownTime)
            {
                return cachedResult = 0f;
            }

            if (trigger.Evaluate(step) == 1)
            {
                // Example: a trigger at unscaled time 10.0 with cooldown 2 sets the deadline to
                // 12.0; steps before then return 0.
                cooldownTime = Time.unscaledTime + cooldown.Evaluate(step);
                return cachedResult = 1f;
            }
            else
            {
                return cachedResult = 0;
            }
        }



        private float cachedResult;
        /// <summary>
        /// Starts at 0, so the first step is never blocked, because unscaled time is never below 0.
        /// </summary>
        private float cooldownTime;
    }
}
