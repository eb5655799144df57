/*
 * Declares the chorus parameters as editable fields with defaults and ranges. It adds no
 * evaluation of its own, so whatever reads these fields decides how they are applied.
 */
using UnityEngine;

namespace Telravan
{
    public class ChorusSettingsMachine : EffectSettingsMachineBase
    {
        [HeaderAttribute("Settings")]
        [FloatFieldAttribute(defaultValue = 1.0f, from = 0f, to = 1f)]     public FloatField dryLevel;
        [FloatFieldAttribute(defaultValue = 0.75f, from = 0f, to = 1f)]    public FloatField wetTap1;
        [FloatFieldAttribute(defaultValue = 0.75f, from = 0f, to = 1f)]    public FloatField wetTap2;
        [FloatFieldAttribute(defaultValue = 0.75f, from = 0f, to = 1f)]    public FloatField wetTap3;
        /// <summary>
        /// Delay may not go below 0.2; the default is 12.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 12f, from = 0.2f, to = 100f)]  public FloatField delay;
        [FloatFieldAttribute(defaultValue = 1f, from = 0f, to = 20f)]      public FloatField rate;
        [FloatFieldAttribute(defaultValue = 0.2f, from = 0f, to = 1f)]     public FloatField depth;

        public override Color GetColor() => new Color(1f, 0.7f, 0.1f);
        public override string GetDescription() => "Chorus settings.";
    }
}
