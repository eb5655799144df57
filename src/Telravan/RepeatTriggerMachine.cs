/*
 * Fires on every step of a play window, then stays silent for a pause window, and repeats. Both
 * window lengths are read from int fields, and the position in the cycle is the step modulo their
 * sum. On a playing step, volume, duration, index and accent come from the settings fields.
 */
using UnityEngine;
using NeuralSequence;

namespace Telravan
{
    public class RepeatTriggerMachine : TriggerMachineBase
    {
        [Header("Settings")]
        [FloatField(defaultValue = 0.5f, from = 0f, to = 1f)]
        public FloatField duration;
        [FloatField(defaultValue = 0.6f, from = 0f, to = 1f)]
        public FloatField accent;
        [FloatField(defaultValue = 1f, from = 0f, to = 1f)]
        public FloatField volume;
        [FloatField(defaultValue = 0f, from = -48f, to = 48f)]
        public FloatField index;
        [Header("Length")]
        [IntField(defaultValue = 1, from = 1, to = 1024)]
        public IntField playSteps;
        [IntField(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]
        public IntField pauseSteps;

        public override Color GetColor()
        {
            return new Color(0.2f, 1, 0.5f);
        }
        public override string GetDescription()
        {
            return "Triggers every step for a period of time, then pauses for before starting over.";
        }
        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            var output = new MonoData();
            // Both lengths are evaluated at the current step.
            int playAmount = playSteps.Evaluate(step, true);
            int pauseAmount = pauseSteps.Evaluate(step, true);
            // One cycle is play plus pause. With play 3 and pause 2 the loop is 5, so steps 0 to 2
            // fire, 3 and 4 are silent, and step 5 starts over. Because both lengths are read per
            // step, modulating them moves the cycle boundary.
            int loopSteps = playAmount + pauseAmount;
            int modStep = step % loopSteps;
            if (modStep < playAmount)
            {
                output.volume = volume.Evaluate(step, true);
                // A zero volume or zero duration returns a fresh MonoData, so the step is silent
                // even inside the play window.
                if (output.volume == 0)
                    return new MonoData();
                output.duration = duration.Evaluate(step, true);
                if (output.duration == 0)
                    return new MonoData();
                output.index = index.Evaluate(step, true);

                output.accent = accent.Evaluate(step, true);
            }
            return output;
        }
    }
}
