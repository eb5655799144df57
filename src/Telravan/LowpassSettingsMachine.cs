/*
 * Declares the lowpass parameters as fields; it adds no evaluation logic of its own.
 */
using UnityEngine;

namespace Telravan
{
    public class LowpassSettingsMachine : EffectSettingsMachineBase
    {
        [HeaderAttribute("Settings")]
        [FloatFieldAttribute(defaultValue = LowpassEffectHandler.defaultFrequency, from = LowpassEffectHandler.minFrequency, to = LowpassEffectHandler.maxFrequency)]   public FloatField   frequency;
        [FloatFieldAttribute(defaultValue = 0f, from = 0f, to = 20f)]           public FloatField   smoothTime;
        /// <summary>
        /// Resonance may not go below 1; smoothTime runs from 0 to 20.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 1f, from = 1f, to = 4f)]            public FloatField   resonance;

        public override Color GetColor() => new Color(1f, 0.4f, 0.4f);
        public override string GetDescription() => "Lowpass settings.";
    }
}
