/*
 * Turns a step pattern into one of two values. A step triggers when its wrapped position minus an
 * offset is a multiple of xMod, and then only if the chance also passes. The status is decided
 * once per new step, and void evaluations return 0. Update draws a 32 by 4 preview of steps 0 to
 * 127.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class ModXModulatorMachine : ModulatorMachineBase
    {
        [Header("Return")]
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfFalse;
        [FloatField(defaultValue = 1f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfTrue;
        [Header("X")]
        [IntField(defaultValue = 0, from = 0, to = 1024, specialCase = 0)]
        public IntField xInputMod;
        [IntField(defaultValue = 16, from = 1, to = 1024)]
        public IntField xMod;
        [IntField(defaultValue = 0, from = 0, to = 1024)]
        public IntField xOffset;
        [ChanceField(defaultChance = 1f)]
        public ChanceField xChance;
        
        private bool status = false;

        public override Color GetColor() 
        {
            return new Color(0.9f, 0.5f, 0.15f);
        }

        public override string GetDescription()
        {
            return "Returns false or true on a given interval.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            if (isNewStep)
            {
                status = GetTriggerStatus(step, true);
            }
            
            if (isVoidEvaluation)
            {
                return 0f;
            }
            
            return status ? valueIfTrue.Evaluate(step) : valueIfFalse.Evaluate(step);
        }
        
        private bool GetTriggerStatus(int step, bool useModulators)
        {
            int input = xInputMod.Evaluate(step, useModulators);
            // An xInputMod of 0 uses the raw step; any other value wraps the step first. With
            // xInputMod 10, xMod 4 and no offset, stepIn runs 0 to 9 and triggers at steps 0, 4,
            // 8, 10, 14, 18, 20.
            int stepIn = input == 0 ? step : step % input;
            bool result = MathTools.Repeat(stepIn - xOffset.Evaluate(step, useModulators), xMod.Evaluate(step, useModulators)) == 0;
            if (result == true)
            {
                // Chance is only rolled for steps that already match.
                result &= xChance.Evaluate(step, useModulators);
            }
            return result;
        }

        public override void Update(bool uiChanged)
        {
            Texture2D tex = musicManager.visualizer;
            if (tex.width != 32 || tex.height != 4)
            {
                tex.Resize(32, 4);
            }
            
            // The texture size is checked on every call, but the pixels are redrawn only when the
            // UI changed.
            if (uiChanged == false)
            {
                return;
            }
            
            Color32[] pixels = tex.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
            {
                // Every 4th cell is brighter and every 8th brighter still, marking beat groups.
                // Statuses use unmodulated values, with the pixel index as the step.
                byte opacity = 120;
                if (i % 8 == 0)
                {
                    opacity = 160;
                }
                else if (i % 4 == 0)
                {
                    opacity = 140;
                }
                pixels[i] = GetTriggerStatus(i, false) ? new Color32(255, 255, 255, opacity) : new Color32(  0, 100, 200, opacity);
            }
            tex.SetPixels32(pixels);
            tex.Apply();
        }
    }
}
