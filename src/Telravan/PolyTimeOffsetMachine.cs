/*
 * Delays each of the five channels independently by picking it from a 16-entry buffer of past
 * PolyData. Every evaluation adds the input, then each channel reads the buffered entry at its own
 * offset, 0 to 15, and the five channels are reassembled into a new PolyData.
 */
using UnityEngine;

namespace Telravan {

public class PolyTimeOffsetMachine : PolyManipulatorBase {
    const int rotaryBufferSize = 16;
    /// <summary>
    /// Created in PlaySetup, so OnEvaluate must not run before it.
    /// </summary>
    ElviVo.RotaryBuffer<PolyData> rotaryBuffer;
    [Header("Settings")]
    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField offsetA;
    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField offsetB;
    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField offsetC;
    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField offsetD;
    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField offsetE;

    public override Color GetColor()
    {
        return new Color(0.2f, 1f, 0.3f);
    }

    public override string GetDescription()
    {
        return "Returns the data from earlier in the buffer.";
    }

    public override void PlaySetup()
    {
        base.PlaySetup();

        rotaryBuffer = new ElviVo.RotaryBuffer<PolyData>(rotaryBufferSize);
    }

    protected override PolyData OnEvaluate(PolyData data, bool isNewPattern)
    {
        // On a new pattern, 15 empty entries are added before the current data, which together
        // make up the buffer's 16 entries.
        if (isNewPattern) {
            for (int i = 0; i < rotaryBufferSize - 1; i++) {
                rotaryBuffer.Add(new PolyData());
            }
        }

        rotaryBuffer.Add(data);

        var poly = rotaryBuffer[offsetA.Evaluate(step)];
        var monoA = poly.GetData(0);
        var monoB = rotaryBuffer[offsetB.Evaluate(step)].GetData(1);
        var monoC = rotaryBuffer[offsetC.Evaluate(step)].GetData(2);
        var monoD = rotaryBuffer[offsetD.Evaluate(step)].GetData(3);
        var monoE = rotaryBuffer[offsetE.Evaluate(step)].GetData(4);

        return new PolyData(monoA, monoB, monoC, monoD, monoE);
    }
}

}
