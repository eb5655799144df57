/*
 * Gives trigger machines one public Evaluate entry: it prepares the step through
 * PrepareEvaluation, then passes only isNewPattern to the subclass's OnEvaluate.
 */
namespace Telravan
{
    public abstract class TriggerMachineBase : MachineBase
    {
        protected abstract MonoData OnEvaluate(bool isNewPattern);

        public MonoData Evaluate()
        {
            bool isNewStep, isNewPattern;
            PrepareEvaluation(out isNewStep, out isNewPattern);
            return OnEvaluate(isNewPattern);
        }

        public override bool ShowTypeField()
        {
            return true;
        }
    }
}
