/*
 * Base for all modulators. Evaluate counts calls against a static per-step limit, gets the
 * new-step and new-pattern flags from PrepareEvaluation, runs the subclass's OnEvaluate, and
 * merges that result with the incoming value through combineMode. VoidEvaluation runs OnEvaluate
 * only on new steps, discards the result and is not counted. ResetFeedbackCheck must be called
 * each step to reset the shared counter.
 */
using DravaVia;
using UnityEngine;

namespace Telravan
{
    public abstract class ModulatorMachineBase : MachineBase
    {
        [HeaderAttribute("Combine")]
        [CombinerFieldAttribute(defaultMode = CombinerField.Mode.Add, clampFrom = float.MinValue, clampTo = float.MaxValue)]   public CombinerField         combineMode;



        protected ModulatorMachineBase()
        {

        }

        public override bool ShowTypeField()
        {
            return true;
        }



        public static void ResetFeedbackCheck()
        {
            callsThisStep = 0;
        }

        public float Evaluate(float inputValue)
        {
            // Post-increment: calls whose earlier count is 0 through 512 pass, which is 513 calls.
            // The next call stops the MusicPlayer and returns 0.
            if (callsThisStep++ > maxCallsPerStep)
            {
                Octopus.GetManager<MusicPlayer>().Stop();
                Debug.LogWarning("Modulator feedback loop detected!");
                return 0f;
            }

            PrepareEvaluation(out var isNewStep, out var isNewPattern);
            return combineMode.Evaluate(inputValue, OnEvaluate(isNewStep, isNewPattern, false));
        }

        public void VoidEvaluation()
        {
            PrepareEvaluation(out var isNewStep, out var isNewPattern);

            if (isNewStep)
            {
                OnEvaluate(isNewStep, isNewPattern, true);
            }
        }

        protected abstract float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation);



        private static int maxCallsPerStep = 512;
        /// <summary>
        /// Static, so every modulator instance shares this count until ResetFeedbackCheck clears
        /// it.
        /// </summary>
        private static int callsThisStep = 0;
    }
}
