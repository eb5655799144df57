/*
 * Poly manipulator with no fields that returns its input PolyData unchanged.
 */
using UnityEngine;

namespace Telravan {

public class NullPolyManipulatorMachine : PolyManipulatorBase {
    public override Color GetColor()
    {
        return new Color(0.7f, 0.7f, 0.5f);
    }

    public override string GetDescription()
    {
        return "Returns the buffer unchanged.";
    }

    protected override PolyData OnEvaluate(PolyData data, bool isNewPattern)
    {
        return data;
    }
}

}
