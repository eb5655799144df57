/*
 * Plays a hand-entered pattern. Each of the five arrays is indexed by the step wrapped to that
 * array's own length, so arrays of different lengths cycle independently. Lengths 4 and 3, for
 * example, line up again every 12 steps.
 */
using UnityEngine;
using NeuralSequence;

namespace Telravan
{
    public class RawTriggerMachine : TriggerMachineBase
    {
        [FloatArrayField(defaultValue = 0f, from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 512)]
        public FloatArrayField durations;
        [FloatArrayField(defaultValue = 0f, from = -48f, to = 48f, defaultLength = 1, minLength = 1, maxLength = 512)]
        public FloatArrayField indexes;
        [FloatArrayField(defaultValue = 0f, from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 512)]
        public FloatArrayField accents;
        [FloatArrayField(defaultValue = 1f, from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 512)]
        public FloatArrayField volumes;
        [FloatArrayField(defaultValue = 1f, from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 512)]
        public FloatArrayField chances;
        public override Color GetColor()
        {
            return new Color(0.9f, 0.9f, 1);
        }
        public override string GetDescription()
        {
            return "Lets you craft specific patterns.";
        }

        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            var output = new MonoData();
            // The step fires only when its chance entry is strictly above Random.value, so a
            // chance of 0 never fires. With three chance entries, step 7 reads entry 1.
            if (chances.Evaluate(step % chances.GetLength(), true) > Random.value)
            {
                // On a miss these fields stay as the fresh MonoData left them.
                output.duration = durations.Evaluate(step % durations.GetLength(), true);
                output.index = indexes.Evaluate(step % indexes.GetLength(), true);
                output.accent = accents.Evaluate(step % accents.GetLength(), true);
                output.volume = volumes.Evaluate(step % volumes.GetLength(), true);
            }
            return output;
        }
    }
}
