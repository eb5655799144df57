/*
 * Passes one MonoData through four field-and-combiner pairs in order: volume, duration, index,
 * accent. A volume or duration that combines to exactly zero returns an empty MonoData at once, so
 * the later fields are skipped for silent notes.
 */
using UnityEngine;

namespace Telravan {

public class PassManipulatorMachine : MonoManipulatorBase {
    [Header("Manipulations")]
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField volume;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField volumeMode;

    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField accent;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField accentMode;

    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField duration;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField durationMode;

    [FloatField(defaultValue = 1, from = -48, to = +48)]
    public FloatField index;
    /// <summary>
    /// Unlike the index combiners in the other machines, this one defaults to Multiply, paired with
    /// a default value of 1.
    /// </summary>
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = -48, clampTo = +48)]
    public CombinerField indexMode;

    public override Color GetColor()
    {
        return new Color(0.2f, 1f, 0.35f);
    }

    public override string GetDescription()
    {
        return "Passes the input data on, while allowing some simple modifications.";
    }

    protected override MonoData OnEvaluate(MonoData data, bool isNewPattern)
    {
        data.volume = volumeMode.Evaluate(data.volume, volume.Evaluate(step));
        // Exact zero test, unlike the Approximately check in the harmonizer, so a tiny nonzero
        // result still passes on.
        if (data.volume == 0) {
            return new MonoData();
        }

        data.duration = durationMode.Evaluate(data.duration, duration.Evaluate(step));
        if (data.duration == 0) {
            return new MonoData();
        }

        data.index = indexMode.Evaluate(data.index, index.Evaluate(step));
        data.accent = accentMode.Evaluate(data.accent, accent.Evaluate(step));

        return data;
    }
}

}
