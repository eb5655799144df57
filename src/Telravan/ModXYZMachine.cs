/*
 * Same per-step trigger test as the two-interval machine, extended with a third interval, Z. X and
 * Y merge through xyOperation, and that result merges with Z through xyzOperation, so the grouping
 * is always (X op Y) op Z. OnEvaluate uses the test with modulators on to decide whether to fill
 * volume, duration, index and accent. Update uses it with modulators off to paint a 128-step
 * preview into the shared visualizer texture.
 */
using UnityEngine;
using NeuralSequence;

namespace Telravan
{
    public class ModXYZMachine : TriggerMachineBase
    {
        [Header("Settings")]
        [FloatField(defaultValue = 0.5f, from = 0f, to = 1f)]
        public MachineBase.FloatField duration;
        [FloatField(defaultValue = 0.6f, from = 0f, to = 1f)]
        public MachineBase.FloatField accent;
        [FloatField(defaultValue = 1f, from = 0f, to = 1f)]
        public MachineBase.FloatField volume;
        [FloatField(defaultValue = 0f, from = -48f, to = 48f)]
        public MachineBase.FloatField index;
        [Header("X")]
        [IntField(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]
        public IntField xInputMod;
        [IntField(defaultValue = 16, from = 1, to = 1024)]
        public IntField xMod;
        [IntField(defaultValue = 0, from = 0, to = 1024)]
        public IntField xOffset;
        [ChanceField(defaultChance = 1f)]
        public ChanceField xChance;
        [Header("Y")]
        [IntField(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]
        public IntField yInputMod;
        [IntField(defaultValue = 8, from = 1, to = 1024)]
        public IntField yMod;
        [IntField(defaultValue = 0, from = 0, to = 1024)]
        public IntField yOffset;
        [ChanceField(defaultChance = 1f)]
        public ChanceField yChance;
        [Header("Z")]
        [IntField(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]
        public IntField zInputMod;
        [IntField(defaultValue = 8, from = 1, to = 1024)]
        public IntField zMod;
        [IntField(defaultValue = 0, from = 0, to = 1024)]
        public IntField zOffset;
        [ChanceField(defaultChance = 1f)]
        public ChanceField zChance;
        [Header("Operators")]
        [OperatorField(defaultOperation = OperatorField.Operation.Or)]
        public OperatorField xyOperation;
        [OperatorField(defaultOperation = OperatorField.Operation.Or)]
        public OperatorField xyzOperation;
        public override Color GetColor()
        {
            return new Color(1, 0.8f, 0.4f);
        }
        public override string GetDescription()
        {
            return "Triggers on three independent intervals.";
        }

        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            var output = new MonoData();
            bool triggers = GetTriggerStatus(step, true);
            if (!triggers)
                return output;
            else
            {
                output.volume = volume.Evaluate(step, true);
                // A zero volume or zero duration discards what was set so far and returns a fresh
                // MonoData, so it behaves like a step that does not trigger.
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
        bool GetTriggerStatus(int step, bool useModulators)
        {
            //X
            var xStep = xInputMod.Evaluate(step, useModulators);
            // With xInputMod 0 the raw step is used; otherwise the step is reduced first, so
            // xInputMod 10 maps step 23 to 3 before the offset is subtracted.
            int modStep = ((xStep == 0) ? step : (step % xStep));
            bool xTriggers = Toolbox.MathTools.Repeat(modStep - xOffset.Evaluate(step, useModulators), xMod.Evaluate(step, useModulators)) == 0;
            // The chance is checked only after the interval test passes, so steps that miss the
            // interval never read xChance.
            if (xTriggers)
                xTriggers = xTriggers && xChance.Evaluate(step, useModulators);
            //Y
            var yStep = yInputMod.Evaluate(step, useModulators);
            modStep = ((yStep == 0) ? step : (step % yStep));
            bool yTriggers = Toolbox.MathTools.Repeat(modStep - yOffset.Evaluate(step, useModulators), yMod.Evaluate(step, useModulators)) == 0;
            if (yTriggers)
                yTriggers = yTriggers && yChance.Evaluate(step, useModulators);
            // X and Y are combined here, before Z is computed; the intermediate result feeds the
            // second operator.
            var xyTriggers = xyOperation.Evaluate(xTriggers, yTriggers);
            //Z
            var zStep = zInputMod.Evaluate(step, useModulators);
            // Z uses the same fold, offset, modulus and chance pattern with its own fields,
            // overwriting modStep.
            modStep = ((zStep == 0) ? step : (step % zStep));
            bool zTriggers = Toolbox.MathTools.Repeat(modStep - zOffset.Evaluate(step, useModulators), zMod.Evaluate(step, useModulators)) == 0;
            if (zTriggers)
                zTriggers = zTriggers && zChance.Evaluate(step, useModulators);
            // The final answer is xyzOperation applied to the X and Y result and to Z.
            return xyzOperation.Evaluate(xyTriggers, zTriggers);
        }

        public override void Update(bool uiChanged)
        {
            Texture2D tex = musicManager.visualizer;
            // The texture is resized to 32 by 4 on every call, even when uiChanged is false and no
            // redraw follows.
            if (tex.width != 32 || tex.height != 4)
                tex.Resize(32, 4);
            if (!uiChanged)
                return;
            Color32[] pixs = tex.GetPixels32();
            // Pixel index stands in for step number, covering steps 0 to 127 with modulators off.
            // Alpha is 160 on every eighth step, 140 on other multiples of four and 120 elsewhere.
            // Hits are white and misses blue.
            for (int i = 0; i < pixs.Length; i++)
            {
                byte a = 120;
                if (i % 8 == 0)
                    a = 160;
                else if (i % 4 == 0)
                    a = 140;
                if (GetTriggerStatus(i, false))
                    pixs[i] = new Color32(255, 255, 255, a);
                else
                    pixs[i] = new Color32(0, 100, 200, a);
            }
            tex.SetPixels32(pixs);
            tex.Apply();
        }
    }
}
