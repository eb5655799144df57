/*
 * Base for machines that transform one note's MonoData. Evaluate runs the shared evaluation setup,
 * then passes only the new-pattern flag to the subclass's OnEvaluate.
 */
using UnityEngine;

namespace Telravan
{
    public abstract class MonoManipulatorBase : MachineBase
    {
        protected abstract MonoData OnEvaluate(MonoData data, bool isNewPattern);

        public MonoData Evaluate(MonoData data)
        {
            bool isNewStep;
            bool isNewPattern;
            PrepareEvaluation(out isNewStep, out isNewPattern);
            return OnEvaluate(data, isNewPattern);
        }

        public override bool ShowTypeField()
        {
            return true;
        }
    }
}
