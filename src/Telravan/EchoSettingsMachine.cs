/*
 * Declares the echo parameters as fields with defaults and ranges; it adds no evaluation logic.
 */
using UnityEngine;

namespace Telravan
{
    public class EchoSettingsMachine : EffectSettingsMachineBase
    {
        [HeaderAttribute("Settings")]
        [FloatFieldAttribute(defaultValue = 375f, from = 40f, to = 5000f)]   public FloatField   delay;
        /// <summary>
        /// Decay is capped at 0.8, below the 1.0 limit of the level fields.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 0.5f, from = 0.0f, to = 0.8f)]   public FloatField   decay;
        [FloatFieldAttribute(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]   public FloatField   dryLevel;
        [FloatFieldAttribute(defaultValue = 0.3f, from = 0.0f, to = 1.0f)]   public FloatField   wetLevel;

        public override Color GetColor() => new Color(1, 0.9f, 0.3f);
        public override string GetDescription() => "Echo settings.";
    }
}
