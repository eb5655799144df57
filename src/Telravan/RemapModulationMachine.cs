/*
 * Maps a value from an input range to an output range, with optional absolute input, clamping and
 * rounding. The input is inValue combined with a modulation source, and the combiner's default
 * mode is Second. Every setting is read fresh on each non-void call.
 */
using UnityEngine;
using Uurnog;
using Toolbox;

namespace Telravan
{
    public class RemapModulationMachine : ModulatorMachineBase
    {
        [Header("Source")]
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField inValue;
        [ModulationSourceField]
        public ModulationSourceField modulationSource;
        [CombinerField(defaultMode = CombinerField.Mode.Second, clampFrom = float.MinValue, clampTo = float.MaxValue)]
        public CombinerField inCombineMode;
        
        [Header("In")]
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField inAbsolute;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField inFrom;
        [FloatField(defaultValue = 1f, from = float.MinValue, to = float.MaxValue)]
        public FloatField inTo;
        
        [Header("Out")]
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField outFrom;
        [FloatField(defaultValue = 1f, from = float.MinValue, to = float.MaxValue)]
        public FloatField outTo;
        [IntField(defaultValue = 1, from = 0, to = 1)]
        public IntField clamp;
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField round;

        public override Color GetColor() 
        {
            return new Color(0.7f, 0.8f, 1f);
        }

        public override string GetDescription()
        {
            return "Remaps a modulation source to an output range.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            if (isVoidEvaluation)
            {
                return 0f;
            }
            
            float inVal = inCombineMode.Evaluate(inValue.Evaluate(step), modulationSource.Evaluate());
            // The absolute value is taken before remapping, so -0.5 and 0.5 give the same output.
            if (inAbsolute.Evaluate(step) == 1)
            {
                inVal = Mathf.Abs(inVal);
            }
            float inFromVal = inFrom.Evaluate(step);
            float inToVal = inTo.Evaluate(step);
            float outFromVal = outFrom.Evaluate(step);
            float outToVal = outTo.Evaluate(step);
            
            // For example, with input range 0 to 1 and output range 0 to 10, 0.25 maps to 2.5.
            // Values outside the input range land outside the output range unless clamped.
            float returnVal = MathTools.Remap(inVal, inFromVal, inToVal, outFromVal, outToVal);
            
            if (clamp.Evaluate(step) == 1)
            {
                // Mathf.Clamp takes min then max, so a reversed output range such as 10 to 0 has
                // its bounds swapped; 12 then clamps to 10.
                if (outFromVal < outToVal)
                {
                    returnVal = Mathf.Clamp(returnVal, outFromVal, outToVal);
                }
                else
                {
                    returnVal = Mathf.Clamp(returnVal, outToVal, outFromVal);
                }
            }
            
            // Rounding comes after clamping. Mathf.Round sends halves to the even integer, so 2.5
            // becomes 2.
            if (round.Evaluate(step) == 1)
            {
                returnVal = Mathf.Round(returnVal);
            }
            
            return returnVal;
        }
    }
}
