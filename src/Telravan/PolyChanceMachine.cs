/*
 * Silences each of the five channels independently by setting its duration to 0 when that
 * channel's chance check fails. Volume, index and accent are left as they are, and a new PolyData
 * is built from the five copies.
 */
using UnityEngine;

namespace Telravan {

public class PolyChanceMachine : PolyManipulatorBase {
    [Header("Settings")]
    [ChanceField(defaultChance = 1)]
    public ChanceField chanceA;
    [ChanceField(defaultChance = 1)]
    public ChanceField chanceB;
    [ChanceField(defaultChance = 1)]
    public ChanceField chanceC;
    [ChanceField(defaultChance = 1)]
    public ChanceField chanceD;
    [ChanceField(defaultChance = 1)]
    public ChanceField chanceE;

    public override Color GetColor()
    {
        return new Color(0.9f, 0.9f, 0.1f);
    }

    public override string GetDescription()
    {
        return "Passes each MonoData through if passing a chance check.";
    }

    protected override PolyData OnEvaluate(PolyData data, bool isNewPattern)
    {
        var monoA = data.GetData(0);
        var monoB = data.GetData(1);
        var monoC = data.GetData(2);
        var monoD = data.GetData(3);
        var monoE = data.GetData(4);

        // One check per channel per step, run in order A to E.
        if (!chanceA.Evaluate(step)) {
            monoA.duration = 0;
        }
        if (!chanceB.Evaluate(step)) {
            monoB.duration = 0;
        }
        if (!chanceC.Evaluate(step)) {
            monoC.duration = 0;
        }
        if (!chanceD.Evaluate(step)) {
            monoD.duration = 0;
        }
        if (!chanceE.Evaluate(step)) {
            monoE.duration = 0;
        }

        // The changes reach the output only through this constructor; data itself is not updated.
        return new PolyData(monoA, monoB, monoC, monoD, monoE);
    }
}

}
