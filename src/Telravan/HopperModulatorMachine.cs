/*
 * Steps a cursor through an array, moving one slot on each new step where the trigger reads 1 and
 * wrapping at the end. The cursor returns to 0 at each new pattern. Other calls return the value
 * cached at the last new step.
 */
using UnityEngine;

namespace Telravan
{
    public class HopperModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Hop")]
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1, specialCase = 0)]                        public IntField             hopTrigger;
        [FloatArrayFieldAttribute(defaultValue = 0f, defaultLength = 1,
            from = float.MinValue, to = float.MaxValue,
            minLength = 1, maxLength = 1024)]                                                           public FloatArrayField      hopArray;



        public override Color GetColor() => new Color(0.3f, 1f, 0.3f);
        public override string GetDescription() => "Returns a value in the array. On trigger, the cursor jumps to the next array index. The cursor resets to 0 at every new pattern.";



        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            // This reset comes before the new-step check, so it is not lost on a call that starts
            // a pattern without starting a step. The output only shows it at the next new step.
            if (isNewPattern)
            {
                arrayIndex = 0;
            }

            if (!isNewStep)
            {
                return cachedResult;
            }

            if (hopTrigger.Evaluate(step) == 1)
            {
                // It wraps with %: with length 3 the cursor goes 0, 1, 2, 0. A trigger on a
                // pattern's first step moves it straight to 1.
                arrayIndex = (arrayIndex + 1) % hopArray.GetLength();
            }

            return cachedResult = hopArray.Evaluate(arrayIndex);
        }



        private int arrayIndex;
        private float cachedResult;
    }
}
