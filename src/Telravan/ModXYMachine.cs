/*
 * Decides on each step whether to emit a note by testing the step against two independent
 * intervals, X and Y, and merging the two booleans with an operator field. OnEvaluate runs that
 * test with modulators on and, on a hit, fills volume, duration, index and accent from the
 * settings fields. Update runs the same test with modulators off across the shared visualizer
 * texture to draw a preview.
 */
using UnityEngine;
using NeuralSequence;

namespace Telravan
{
    public class ModXYMachine : TriggerMachineBase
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
        [Header("XY")]
        [OperatorField(defaultOperation = OperatorField.Operation.Or)]
        public OperatorField xyOperation;

        public override Color GetColor()
        {
            return new Color(1, 0.6f, 0.2f);
        }
        public override string GetDescription()
        {
            return "Triggers on two independent intervals.";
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
                // A zero volume or zero duration throws away the partly filled output and returns
                // a fresh MonoData, the same result as a step that does not trigger.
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
            // An input modulus of 0 leaves the step unchanged; any other value folds the step
            // first, so xInputMod 12 turns step 14 into 2 before the offset and xMod test.
            int modStep = ((xStep == 0) ? step : (step % xStep));
            bool xTriggers = Toolbox.MathTools.Repeat(modStep - xOffset.Evaluate(step, useModulators), xMod.Evaluate(step, useModulators)) == 0;
            // The chance field is read only for steps that already land on the interval, so a miss
            // never consults it.
            if (xTriggers)
                xTriggers = xTriggers && xChance.Evaluate(step, useModulators);

            //Y
            var yStep = yInputMod.Evaluate(step, useModulators);
            // Y repeats the fold, offset and chance steps with its own fields, reusing modStep.
            modStep = ((yStep == 0) ? step : (step % yStep));
            bool yTriggers = Toolbox.MathTools.Repeat(modStep - yOffset.Evaluate(step, useModulators), yMod.Evaluate(step, useModulators)) == 0;
            if (yTriggers)
                yTriggers = yTriggers && yChance.Evaluate(step, useModulators);
            // The operator field alone decides how the X and Y results merge into the final
            // answer.
            return xyOperation.Evaluate(xTriggers, yTriggers);
        }

        public override void Update(bool uiChanged)
        {
            Texture2D tex = musicManager.visualizer;
            // The shared visualizer is kept at 32 by 4 pixels, 128 cells, on every call, even when
            // nothing is redrawn.
            if (tex.width != 32 || tex.height != 4)
                tex.Resize(32, 4);
            if (!uiChanged)
                return;
            Color32[] pixs = tex.GetPixels32();
            // Each pixel index doubles as a step number, so the preview covers steps 0 to 127
            // without modulators. Alpha is 160 on every eighth step, 140 on other multiples of
            // four and 120 elsewhere.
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
