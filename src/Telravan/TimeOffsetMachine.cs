/*
 * Delays one MonoData stream by the offset field, 0 to 15, using a 16-entry buffer created in
 * PlaySetup. Each evaluation adds the input and returns the entry at the offset. A new pattern
 * first adds 15 empty entries, so that together with the current data they make up the 16 entries.
 */
using UnityEngine;

namespace Telravan {

public class TimeOffsetMachine : MonoManipulatorBase {
    const int rotaryBufferSize = 16;
    ElviVo.RotaryBuffer<MonoData> rotaryBuffer;

    [Header("Settings")]
    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField offset;

    public override void PlaySetup()
    {
        base.PlaySetup();

        rotaryBuffer = new ElviVo.RotaryBuffer<MonoData>(rotaryBufferSize);
    }

    public override Color GetColor()
    {
        return new Color(0.2f, 1f, 0.3f);
    }

    public override string GetDescription()
    {
        return "Returns the data from earlier in the buffer.";
    }

    protected override MonoData OnEvaluate(MonoData data, bool isNewPattern)
    {
        if (isNewPattern) {
            for (int i = 0; i < rotaryBufferSize - 1; i++) {
                rotaryBuffer.Add(new MonoData());
            }
        }

        rotaryBuffer.Add(data);

        return rotaryBuffer[offset.Evaluate(step)];
    }
}

}
