/*
 * Declares the reverb parameters as fields with defaults and ranges. It adds no evaluation logic,
 * so whatever reads these fields applies them.
 */
using UnityEngine;

namespace Telravan
{
    // https://docs.unity3d.com/Manual/AudioReverbFilterXref.html

    public class ReverbSettingsMachine : EffectSettingsMachineBase
    {
        [HeaderAttribute("Settings")]
        [FloatFieldAttribute(defaultValue = 1, from = 0, to = 1)]           public FloatField   dryLevel;
        /// <summary>
        /// Level-style fields such as dryLevel, room, roomHF and roomLF all use a 0–1 range.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 0.5f, from = 0, to = 1)]        public FloatField   room;
        [FloatFieldAttribute(defaultValue = 1, from = 0, to = 1)]           public FloatField   roomHF;
        /// <summary>
        /// decayTime runs from 0.1 to 20 with a default of 3; decayRatioHF also has a floor of 0.1.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 3, from = 0.1f, to = 20)]       public FloatField   decayTime;
        [FloatFieldAttribute(defaultValue = 0.5f, from = 0.1f, to = 1)]     public FloatField   decayRatioHF;
        [FloatFieldAttribute(defaultValue = 0, from = 0, to = 1)]           public FloatField   reflections;
        /// <summary>
        /// The two delays have different caps: reflectDelay goes up to 0.3 and reverbDelay up to
        /// 0.1.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 0.03f, from = 0, to = 0.3f)]    public FloatField   reflectDelay;
        [FloatFieldAttribute(defaultValue = 0.2f, from = 0, to = 1)]        public FloatField   reverb;
        [FloatFieldAttribute(defaultValue = 0.04f, from = 0, to = 0.1f)]    public FloatField   reverbDelay;
        /// <summary>
        /// Diffusion and density use a 0–100 scale and both default to the top of it.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 100, from = 0, to = 100)]       public FloatField   diffusion;
        [FloatFieldAttribute(defaultValue = 100, from = 0, to = 100)]       public FloatField   density;
        /// <summary>
        /// The HF reference runs from 20 to 20000 with a default of 4000; the LF reference below
        /// runs from 20 to 1000 with a default of 140.
        /// </summary>
        [FloatFieldAttribute(defaultValue = 4000, from = 20, to = 20000)]   public FloatField   referenceHF;
        [FloatFieldAttribute(defaultValue = 1, from = 0, to = 1)]           public FloatField   roomLF;
        [FloatFieldAttribute(defaultValue = 140, from = 20, to = 1000)]     public FloatField   referenceLF;

        public override Color GetColor() => new Color(.2f, 0.6f, 1);
        public override string GetDescription() => "Reverb settings.";
    }
}
