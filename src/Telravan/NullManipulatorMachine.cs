/*
 * Mono manipulator with no fields that returns its input MonoData unchanged.
 */
using UnityEngine;

namespace Telravan {

public class NullManipulatorMachine : MonoManipulatorBase {
    public override Color GetColor()
    {
        return new Color(0.6f, 0.6f, 0.6f);
    }

    public override string GetDescription()
    {
        return "Returns the buffer unchanged.";
    }

    protected override MonoData OnEvaluate(MonoData data, bool isNewPattern)
    {
        return data;
    }
}

}
