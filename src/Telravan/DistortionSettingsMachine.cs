/*
 * Declares the distortion parameters as fields; level is capped at 0.9, while output can reach 1.
 */
using UnityEngine;

namespace Telravan
{
    public class DistortionSettingsMachine : EffectSettingsMachineBase
    {
        [HeaderAttribute("Settings")]
        [FloatFieldAttribute(defaultValue = 0.5f, from = 0.0f, to = 0.9f)]  public FloatField   level;
        [FloatFieldAttribute(defaultValue = 1.0f, from = 0.0f, to = 1.0f)]  public FloatField   output;

        public override Color GetColor() => new Color(0.5f, 0.8f, 0.4f);
        public override string GetDescription() => "Distortion settings.";
    }
}
