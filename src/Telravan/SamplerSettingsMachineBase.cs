/*
 * Defines the contract shared by sampler settings machines: a soundbank with its variation name, a
 * panning value for each index, and a SamplerSettings bundle of mixer, scale, volume and
 * sound-shaping values. bankIndex and panningIndex select which index is asked for.
 * Implementations either reject or clamp indices they cannot serve.
 */
namespace Telravan
{
    public abstract class SamplerSettingsMachineBase : MachineBase
    {
        public class SamplerSettings
        {
            public int mixerGroup;
            public int scale;
            public float volume;
            public float attack;
            public float decay;
            public float stereoSeparation;
            public float balance;
            public float unison;
            public float stereoOffset;
            public float phase;
        }

        [UnityEngine.Header("Selected Bank & Panning")]
        [IntField(defaultValue = -1, from = -1, to = 4, specialCase = -1)]
        public IntField bankIndex;
        [IntField(defaultValue = 0, from = -1, to = 4, specialCase = -1)]
        public IntField panningIndex;

        public abstract Uurnog.SoundbankBase EvaluateSoundbank(int index, out string variation);
        public abstract float EvaluatePanning(int index);

        public abstract SamplerSettings EvaluateSettings();

        public override bool ShowTypeField()
        {
            return true;
        }
    }
}
