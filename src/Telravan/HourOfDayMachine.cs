/*
 * Looks up a 24-entry array by the current hour from musicManager's adjusted date and time. It can
 * blend linearly toward the next hour's entry as the hour goes by. Blending is enabled separately
 * for rising and falling pairs; if the matching flag is off, the plain hour entry is returned.
 * Void evaluations return 0.
 */
using System;
using UnityEngine;

namespace Telravan
{
    public class HourOfDayMachine : ModulatorMachineBase
    {
        [HeaderAttribute("Array")]
        [IntFieldAttribute(defaultValue = 1, from = 0, to = 1)]               public IntField            interpolateIncrease;
        [IntFieldAttribute(defaultValue = 1, from = 0, to = 1)]               public IntField            interpolateDecrease;
        [FloatArrayFieldAttribute(defaultValue = 0f, defaultLength = 24,
            minLength = 24, maxLength = 24,
            from = float.MinValue, to = float.MaxValue)]                      public FloatArrayField    array;



        public override Color GetColor() => new Color(1f, 1f, 0f);
        public override string GetDescription() => "Returns an array index determined by the hour of the day.";



        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation)
        {
            if (isVoidEvaluation)
            {
                return 0f;
            }

            DateTime now = musicManager.GetDateTimeAdjusted();

            bool interolateIncrease = interpolateIncrease.Evaluate(step) == 1;
            bool interolateDecrease = interpolateDecrease.Evaluate(step) == 1;

            if (!interolateIncrease && !interolateDecrease)
            {
                return array.Evaluate(now.Hour);
            }

            float a = array.Evaluate(now.Hour);
            // Hour 23 pairs with entry 0, so the blend wraps across midnight.
            float b = array.Evaluate((now.Hour + 1) % 24);

            // When a equals b neither check applies, and Lerp returns a anyway.
            if ((a < b) && !interolateIncrease)
            {
                return array.Evaluate(now.Hour);
            }

            if ((a > b) && !interolateDecrease)
            {
                return array.Evaluate(now.Hour);
            }

            // Fraction of the hour passed: 14:30:00 gives 0.5, and 14:45:36 gives 0.75 + 0.01 =
            // 0.76. With a = 2 and b = 4, 0.5 yields 3.
            float f = ((float)now.Minute / 60) + ((float)now.Second / 3600);

            return Mathf.Lerp(a, b, f);
        }
    }
}
