/*
 * Turns an index into a frequency ratio from the harmonic series. A non-negative index multiplies
 * the base ratio by index + 1, and a negative one divides it by |index| + 1.
 */
namespace Telravan
{
    public class HarmonicSeriesMachine : ScaleMachineBase
    {
        private const float onebylogtwo = 1.442695f; // 1 / Mathf.Log(2);

        [UnityEngine.Header("Settings")]
        [FloatField(defaultValue = 0, from = -48f, to = 48f)]
        public FloatField baseNote;
        [IntField(defaultValue = 12, from = 2, to = 48)]
        public IntField notesInScale;

        public override UnityEngine.Color GetColor()
        {
            return new UnityEngine.Color(1, 0f, 0.8f);
        }
        public override string GetDescription()
        {
            return "Plays harmonics and subharmonics to the base note.";
        }
        protected override float OnEvaluate(float index, bool isNewStep, bool isNewPattern)
        {
            float extra = 0;
            // onebylogtwo times a natural log gives log2, so index 1 adds one octave (x2), index 2
            // adds log2 3 (x3), and index -1 subtracts one octave (x0.5); both branches give 0 at
            // index 0.
            if (index >= 0)
                extra = onebylogtwo * UnityEngine.Mathf.Log(index + 1);
            else
                extra = -(onebylogtwo * UnityEngine.Mathf.Log(UnityEngine.Mathf.Abs(index) + 1));

            return UnityEngine.Mathf.Pow(2, (baseNote.Evaluate(step) / notesInScale.Evaluate(step)) + extra);
        }
    }
}
