/*
 * Returns a float field's value, optionally clamped and then rounded, with both options chosen per
 * step through 0/1 int fields. There is no void check, so a void evaluation still reads all the
 * fields.
 */
using UnityEngine;

namespace Telravan
{
    public class FloatModulatorMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Input")]
        [FloatFieldAttribute(from = float.MinValue, to = float.MaxValue)]                       public FloatField               floatField;

        [HeaderAttribute("Clamp")]
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1)]                                 public IntField                 clamp;
        [FloatFieldAttribute(defaultValue = 0, from = float.MinValue, to = float.MaxValue)]     public FloatField               clampFrom;
        [FloatFieldAttribute(defaultValue = 1, from = float.MinValue, to = float.MaxValue)]     public FloatField               clampTo;

        [HeaderAttribute("Round")]
        [IntFieldAttribute(defaultValue = 0, from = 0, to = 1)]                                 public IntField                 round;



        public override Color GetColor() => new Color(0.4f, 0.8f, 1f);
        public override string GetDescription() => "Evaluates a float field and returns the value.";

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            float result = floatField.Evaluate(step);

            if (clamp.Evaluate(step) == 1)
            {
                float from = clampFrom.Evaluate(step);
                float to = clampTo.Evaluate(step);

                // The bounds may be given in either order: from 1 and to 0 still clamp to 0..1.
                // Equal bounds go to the else branch and pin the result to that value.
                if (from < to)
                {
                    result = Mathf.Clamp(result, from, to);
                }
                else
                {
                    result = Mathf.Clamp(result, to, from);
                }
            }

            // Rounding runs after clamping, so it can leave the clamp range: 0.9 clamped to
            // 0.3..0.7 becomes 0.7 and then rounds to 1.
            if (round.Evaluate(step) == 1)
            {
                // Mathf.Round sends .5 to the even integer, so 2.5 becomes 2 and 3.5 becomes 4.
                result = Mathf.Round(result);
            }

            return result;
        }
    }
}
