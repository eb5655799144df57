/*
 * Builds sampler settings from the output of brain instead of hand-set values. Each call evaluates
 * the brain and reads its instruments or its samplerConfiguration, while mixerGroup, scale and
 * volume still come from this machine's own fields. EvaluateSoundbank and EvaluatePanning pick an
 * instrument by index. The soundbank is then looked up by name through a ToneManager that is
 * fetched on first use.
 */
namespace Telravan
{
    public class BrainSettingsMachine : SamplerSettingsMachineBase
    {
        private Uurnog.ToneManager toneManager;

        [UnityEngine.Header("Settings")]
        [IntField(defaultValue = 0, from = 0, to = 5)]
        public IntField mixerGroup;
        [IntField(defaultValue = 0, from = 0, to = 3)]
        public IntField scale;
        [FloatField(defaultValue = 0.8f, from = 0f, to = 1f)]
        public FloatField volume;

        [BrainField]
        public BrainField brain;

        private SamplerSettings evaluated = new SamplerSettings();

        public override UnityEngine.Color GetColor()
        {
            return new UnityEngine.Color(1, 0.3f, 0.3f);
        }
        public override string GetDescription()
        {
            return "Settings based on a brain for a MonoSampler or PolySampler.";
        }
        public override Uurnog.SoundbankBase EvaluateSoundbank(int index, out string variation)
        {
            // Fetched lazily on the first soundbank request and kept for all later calls.
            if (this.toneManager == null)
            {
                this.toneManager = DravaVia.Octopus.GetManager<Uurnog.ToneManager>();
            }

            NeuralSequence.Brain b = brain.Evaluate();
            // An index past the end falls back to the last instrument: with three instruments,
            // index 4 gives Min(4, 2) = 2.
            NeuralSequence.Instrument i = b.instruments[UnityEngine.Mathf.Min(index, b.instruments.Count - 1)];
            variation = i.variation;
            return this.toneManager.GetSoundbankByName(i.soundbank);
        }
        public override SamplerSettings EvaluateSettings()
        {
            this.evaluated.mixerGroup = mixerGroup.Evaluate(step);
            this.evaluated.scale = scale.Evaluate(step);
            this.evaluated.volume = volume.Evaluate(step);

            // The remaining seven settings are copied straight from the brain's sampler
            // configuration, which is evaluated afresh on each call.
            NeuralSequence.SamplerConfiguration s = brain.Evaluate().samplerConfiguration;
            this.evaluated.attack = s.attack;
            this.evaluated.decay = s.decay;
            this.evaluated.stereoSeparation = s.stereoSeparation;
            this.evaluated.balance = s.balance;
            this.evaluated.unison = s.unison;
            this.evaluated.stereoOffset = s.stereoOffset;
            this.evaluated.phase = s.phase;

            // The same instance is filled and returned on every call, so a caller holding an
            // earlier result sees it overwritten.
            return evaluated;
        }
        public override float EvaluatePanning(int index)
        {
            NeuralSequence.Brain b = brain.Evaluate();
            NeuralSequence.Instrument i = b.instruments[UnityEngine.Mathf.Min(index, b.instruments.Count - 1)];
            return i.panning;
        }
    }
}
