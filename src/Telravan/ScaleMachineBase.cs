// Alla beräkningar blir enklare för mig om jag använder konventionen att C4 = 0, C3 = -12 och C5 = 12.
namespace Telravan
{
    public abstract class ScaleMachineBase : MachineBase
    {
        /// <summary>
        /// Input indices are clamped to the range -48 to 48 before they reach OnEvaluate.
        /// </summary>
        public const int scaleRange = 48;

        private float clampOutputFrom;
        private float clampOutputTo;
        private bool initialized;

        public override bool ShowTypeField()
        {
            return true;
        }

        public float Evaluate(float index)
        {
            // The output bounds are set once, on first use: 2^-4 = 0.0625 and 2^4 = 16, so any
            // ratio a subclass returns is held within four doublings either way of 1.
            if (!this.initialized)
            {
                this.clampOutputFrom = UnityEngine.Mathf.Pow(2, -4);
                this.clampOutputTo = UnityEngine.Mathf.Pow(2, 4);
                this.initialized = true;
            }

            bool isNewStep, isNewPattern;
            // This runs before OnEvaluate so that subclasses learn whether a new step or pattern
            // has started.
            this.PrepareEvaluation(out isNewStep, out isNewPattern);

            // For example, an index of 60 reaches OnEvaluate as 48, and a returned ratio of 20
            // comes back as 16.
            return UnityEngine.Mathf.Clamp(OnEvaluate(UnityEngine.Mathf.Clamp(index, -scaleRange, scaleRange), isNewStep, isNewPattern), this.clampOutputFrom, this.clampOutputTo);
        }

        protected abstract float OnEvaluate(float index, bool isNewStep, bool isNewPattern);
    }
}
