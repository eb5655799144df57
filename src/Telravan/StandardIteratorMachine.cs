/*
 * Drives playback at a steady rate: each step moves to the next step after a delay set by
 * stepsPerSecond and scaled by groove. Beats and significant beats are steps whose offset position
 * falls on a multiple of their own period. All fields are read at the given step, so each can be
 * modulated.
 */
using UnityEngine;

namespace Telravan
{
    public class StandardIteratorMachine : IteratorMachineBase
    {
        [HeaderAttribute("Tempo")]
        [FloatFieldAttribute(defaultValue = 16f, from = 8f, to = 64f)]              public FloatField   stepsPerSecond;
        [FloatFieldAttribute(defaultValue = 0f, from = -1f, to = 1f)]               public FloatField   groove;
        [FloatFieldAttribute(defaultValue = 1f, from = 0f, to = 1f)]                public FloatField   grooveMultiplier;

        [HeaderAttribute("Volume")]
        [FloatFieldAttribute(defaultValue = 1f, from = 0f, to = 1f)]                public FloatField   masterVolume;

        [HeaderAttribute("Beat")]
        [IntFieldAttribute(defaultValue = 8, from = 1, to = 1024)]                  public IntField     beatMod;
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1024)]                  public IntField     beatModOffset;

        [HeaderAttribute("Significant Beat")]
        [IntFieldAttribute(defaultValue = 64, from = 1, to = 1024)]                 public IntField     significantBeatMod;
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1024)]                  public IntField     significantBeatModOffset;



        public override Color GetColor() => new Color(0.6f, 0.7f, 1f);
        public override string GetDescription() => "Iterates normally at a specific BPM.";

        protected override void OnEvaluateStep(int step, out int nextStep, out float delay)
        {
            // The step always advances by exactly one.
            nextStep = step + 1;
            // At the default 16 steps per second the base delay is 0.0625. Groove times its
            // multiplier, within -1..1, is remapped onto a 0.5..1.5 factor that stretches or
            // shortens that delay.
            delay = (1f / stepsPerSecond.Evaluate(step)) * Toolbox.MathTools.Remap(groove.Evaluate(step) * grooveMultiplier.Evaluate(step), -1f, 1f, 0.5f, 1.5f);
        }

        protected override float OnEvaluateMasterVolume(int step)
        {
            return masterVolume.Evaluate(step);
        }

        protected override bool OnEvaluateBeat(int step)
        {
            // Beats are checked after subtracting the offset: with beatMod 8 and offset 2, steps
            // 2, 10 and 18 give 0, 8 and 16 before the Repeat by 8.
            return Toolbox.MathTools.Repeat(step - beatModOffset.Evaluate(step), beatMod.Evaluate(step)) == 0;
        }

        protected override bool OnEvaluateSignificantBeat(int step)
        {
            // This is the same test as the beat, using a longer default period of 64 and its own
            // offset.
            return Toolbox.MathTools.Repeat(step - significantBeatModOffset.Evaluate(step), significantBeatMod.Evaluate(step)) == 0;
        }
    }
}
