/*
 * Base for machines that transform a PolyData each step: both Evaluate overloads run
 * PrepareEvaluation to learn whether a new pattern started, then hand the data to OnEvaluate. The
 * MonoData overload converts its input to PolyData first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Telravan {
public abstract class PolyManipulatorBase : MachineBase {
    protected abstract PolyData OnEvaluate(PolyData inputData, bool isNewPattern);

    public PolyData Evaluate(PolyData data)
    {
        bool isNewPattern, shouldReset;
        PrepareEvaluation(out shouldReset, out isNewPattern);

        return OnEvaluate(data, isNewPattern);
    }

    public PolyData Evaluate(MonoData data)
    {
        bool isNewPattern, shouldReset;
        PrepareEvaluation(out shouldReset, out isNewPattern);

        return OnEvaluate((PolyData)data, isNewPattern);
    }

    public override bool ShowTypeField()
    {
        return true;
    }
}

}
