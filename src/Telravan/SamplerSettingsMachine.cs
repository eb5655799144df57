/*
 * Holds hand-set sampler settings: five bank slots and five panning values addressed by an index
 * from 0 to 4, plus one field per SamplerSettings member. Every field is evaluated at the
 * inherited step each time it is requested. EvaluateSettings writes the results into a single
 * reused SamplerSettings object.
 */
namespace Telravan
{
    public class SamplerSettingsMachine : SamplerSettingsMachineBase
    {
        [UnityEngine.Header("Banks & Variations")]
        [BankField(new System.Type[] { typeof(Uurnog.MultiAccentBank), typeof(Uurnog.BleepBank) })]
        public BankField bank0;
        [BankField(new System.Type[] { typeof(Uurnog.MultiAccentBank), typeof(Uurnog.BleepBank) })]
        public BankField bank1;
        [BankField(new System.Type[] { typeof(Uurnog.MultiAccentBank), typeof(Uurnog.BleepBank) })]
        public BankField bank2;
        [BankField(new System.Type[] { typeof(Uurnog.MultiAccentBank), typeof(Uurnog.BleepBank) })]
        public BankField bank3;
        [BankField(new System.Type[] { typeof(Uurnog.MultiAccentBank), typeof(Uurnog.BleepBank) })]
        public BankField bank4;

        [UnityEngine.Header("Panning")]
        [FloatField(defaultValue = 0, from = -2f, to = 2f)]
        public FloatField panning0;
        [FloatField(defaultValue = 0, from = -2f, to = 2f)]
        public FloatField panning1;
        [FloatField(defaultValue = 0, from = -2f, to = 2f)]
        public FloatField panning2;
        [FloatField(defaultValue = 0, from = -2f, to = 2f)]
        public FloatField panning3;
        [FloatField(defaultValue = 0, from = -2f, to = 2f)]
        public FloatField panning4;

        [UnityEngine.Header("Settings")]
        [IntField(defaultValue = 0, from = 0, to = 5)]
        public IntField mixerGroup;
        [IntField(defaultValue = 0, from = 0, to = 3)]
        public IntField scale;
        [FloatField(defaultValue = 0.8f, from = 0f, to = 1f)]
        public FloatField volume;
        [FloatField(defaultValue = 0, from = 0f, to = 99f)]
        public FloatField attack;
        [FloatField(defaultValue = 8, from = 0f, to = 99f)]
        public FloatField decay;
        /// <summary>
        /// stereoSeparation and unison are the only settings here whose attribute sets a
        /// specialCase, and both set it to 0.
        /// </summary>
        [FloatField(defaultValue = 0, from = 0f, to = 1f, specialCase = 0)]
        public FloatField stereoSeparation;
        [FloatField(defaultValue = 0, from = -1f, to = 1f)]
        public FloatField balance;
        [FloatField(defaultValue = 0, from = -12f, to = 12f, specialCase = 0)]
        public FloatField unison;
        [FloatField(defaultValue = 0, from = -1f, to = 1f)]
        public FloatField stereoOffset;
        [FloatField(defaultValue = 0, from = 0, to = 1f)]
        public FloatField phase;

        private SamplerSettings evaluated = new SamplerSettings();

        public override UnityEngine.Color GetColor()
        {
            return new UnityEngine.Color(0.4f, 0.8f, 0.6f);
        }
        public override string GetDescription()
        {
            return "Settings for a MonoSampler or PolySampler.";
        }
        public override Uurnog.SoundbankBase EvaluateSoundbank(int index, out string variation)
        {
            // Only indices 0 to 4 map to a slot. Any other index, including the -1 that bankIndex
            // in the base class allows, throws ArgumentOutOfRangeException.
            BankField bf;
            if (index == 0)
                bf = this.bank0;
            else if (index == 1)
                bf = this.bank1;
            else if (index == 2)
                bf = this.bank2;
            else if (index == 3)
                bf = this.bank3;
            else if (index == 4)
                bf = this.bank4;
            else
                throw new System.ArgumentOutOfRangeException("This index doesn't exist!");

            // The chosen BankField yields both the soundbank and its variation name through the
            // out parameter.
            return bf.Evaluate(out variation);
        }
        public override SamplerSettings EvaluateSettings()
        {
            // Every value is evaluated again on each call rather than cached per step.
            this.evaluated.mixerGroup = mixerGroup.Evaluate(step);
            this.evaluated.scale = scale.Evaluate(step);
            this.evaluated.volume = volume.Evaluate(step);
            this.evaluated.attack = attack.Evaluate(step);
            this.evaluated.decay = decay.Evaluate(step);
            this.evaluated.stereoSeparation = stereoSeparation.Evaluate(step);
            this.evaluated.balance = balance.Evaluate(step);
            this.evaluated.unison = unison.Evaluate(step);
            this.evaluated.stereoOffset = stereoOffset.Evaluate(step);
            this.evaluated.phase = phase.Evaluate(step);

            // The same instance is returned on every call, and each call overwrites the values a
            // caller received before.
            return evaluated;
        }
        public override float EvaluatePanning(int index)
        {
            FloatField ff;
            // Uses the same index-to-slot mapping as EvaluateSoundbank; an index outside 0 to 4
            // throws ArgumentOutOfRangeException.
            if (index == 0)
                ff = this.panning0;
            else if (index == 1)
                ff = this.panning1;
            else if (index == 2)
				ff = this.panning2;
            else if (index == 3)
				ff = this.panning3;
            else if (index == 4)
                ff = this.panning4;
            else
                throw new System.ArgumentOutOfRangeException("This index doesn't exist!");

            return ff.Evaluate(step);
        }
    }
}
