/*
 * Applies a separate set of duration, volume, index and accent changes to each of the five
 * MonoData channels of a PolyData. Each channel has four value fields, and each is paired with a
 * combiner that merges the field's per-step value into the incoming value under a chosen mode and
 * clamp range. Channels 0 to 4 are processed in order with identical logic; each is read, changed
 * and written back independently, and the same PolyData is returned. Duration is combined first
 * and gates the rest: volume changes only if duration is not near zero, and index and accent only
 * if the resulting volume is not near zero.
 */
using UnityEngine;

namespace Telravan {

public class HarmonizerMachine : PolyManipulatorBase {
    /// <summary>
    /// Channel 0 settings; its index defaults to 0, while channels 1 to 4 default to 1 to 4, all
    /// with Add as the default index mode.
    /// </summary>
    [Header("0")]
    [FloatField(defaultValue = 0, from = -48, to = +48)]
    public FloatField index0;
    /// <summary>
    /// Index combining is clamped to -48..48, matching the index field range; accent, duration and
    /// volume clamp to 0..1.
    /// </summary>
    [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48, clampTo = +48)]
    public CombinerField indexMode0;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField accent0;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField accentMode0;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField duration0;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField durationMode0;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField volume0;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField volumeMode0;

    /// <summary>
    /// Channel 1 uses the same layout as channel 0, with a default index of 1.
    /// </summary>
    [Header("1")]
    [FloatField(defaultValue = 1, from = -48, to = +48)]
    public FloatField index1;
    [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48, clampTo = +48)]
    public CombinerField indexMode1;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField accent1;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField accentMode1;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField duration1;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField durationMode1;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField volume1;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField volumeMode1;

    /// <summary>
    /// Channel 2 uses the same layout, with a default index of 2.
    /// </summary>
    [Header("2")]
    [FloatField(defaultValue = 2, from = -48, to = +48)]
    public FloatField index2;
    [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48, clampTo = +48)]
    public CombinerField indexMode2;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField accent2;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField accentMode2;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField duration2;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField durationMode2;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField volume2;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField volumeMode2;

    /// <summary>
    /// Channel 3 uses the same layout, with a default index of 3.
    /// </summary>
    [Header("3")]
    [FloatField(defaultValue = 3, from = -48, to = +48)]
    public FloatField index3;
    [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48, clampTo = +48)]
    public CombinerField indexMode3;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField accent3;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField accentMode3;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField duration3;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField durationMode3;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField volume3;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField volumeMode3;

    /// <summary>
    /// Channel 4 uses the same layout, with a default index of 4.
    /// </summary>
    [Header("4")]
    [FloatField(defaultValue = 4, from = -48, to = +48)]
    public FloatField index4;
    [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48, clampTo = +48)]
    public CombinerField indexMode4;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField accent4;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField accentMode4;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField duration4;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField durationMode4;
    [FloatField(defaultValue = 1, from = 0, to = 1)]
    public FloatField volume4;
    [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0, clampTo = 1)]
    public CombinerField volumeMode4;

    public override Color GetColor()
    {
        return new Color(1, 0.2f, 0);
    }

    public override string GetDescription()
    {
        return "Manipulates the index, accent and duration of each MonoData independently.";
    }

    protected override PolyData OnEvaluate(PolyData data, bool isNewPattern)
    {
        // Mono 0.
        var mono0 = data.GetData(0);
        // Duration comes first because a near-zero result leaves volume, index and accent
        // untouched for this channel.
        mono0.duration = durationMode0.Evaluate(mono0.duration, duration0.Evaluate(step));
        // Approximately tolerates float rounding left by combining, where an exact zero test would
        // not.
        if (!Mathf.Approximately(mono0.duration, 0)) {
            mono0.volume = volumeMode0.Evaluate(mono0.volume, volume0.Evaluate(step));
            // A channel that its volume mutes keeps its incoming index and accent.
            if (!Mathf.Approximately(mono0.volume, 0)) {
                mono0.index = indexMode0.Evaluate(mono0.index, index0.Evaluate(step));
                mono0.accent = accentMode0.Evaluate(mono0.accent, accent0.Evaluate(step));
            }
        }
        // Writing back is what puts the changed values into data.
        data.SetData(0, mono0);

        // Mono 1.
        var mono1 = data.GetData(1);
        // Same gating as channel 0, driven by the channel 1 fields.
        mono1.duration = durationMode1.Evaluate(mono1.duration, duration1.Evaluate(step));
        if (!Mathf.Approximately(mono1.duration, 0)) {
            mono1.volume = volumeMode1.Evaluate(mono1.volume, volume1.Evaluate(step));
            if (!Mathf.Approximately(mono1.volume, 0)) {
                mono1.index = indexMode1.Evaluate(mono1.index, index1.Evaluate(step));
                mono1.accent = accentMode1.Evaluate(mono1.accent, accent1.Evaluate(step));
            }
        }
        data.SetData(1, mono1);

        // Mono 2.
        var mono2 = data.GetData(2);
        // Same gating as channel 0, driven by the channel 2 fields.
        mono2.duration = durationMode2.Evaluate(mono2.duration, duration2.Evaluate(step));
        if (!Mathf.Approximately(mono2.duration, 0)) {
            mono2.volume = volumeMode2.Evaluate(mono2.volume, volume2.Evaluate(step));
            if (!Mathf.Approximately(mono2.volume, 0)) {
                mono2.index = indexMode2.Evaluate(mono2.index, index2.Evaluate(step));
                mono2.accent = accentMode2.Evaluate(mono2.accent, accent2.Evaluate(step));
            }
        }
        data.SetData(2, mono2);

        // Mono 3.
        var mono3 = data.GetData(3);
        // Same gating as channel 0, driven by the channel 3 fields.
        mono3.duration = durationMode3.Evaluate(mono3.duration, duration3.Evaluate(step));
        if (!Mathf.Approximately(mono3.duration, 0)) {
            mono3.volume = volumeMode3.Evaluate(mono3.volume, volume3.Evaluate(step));
            if (!Mathf.Approximately(mono3.volume, 0)) {
                mono3.index = indexMode3.Evaluate(mono3.index, index3.Evaluate(step));
                mono3.accent = accentMode3.Evaluate(mono3.accent, accent3.Evaluate(step));
            }
        }
        data.SetData(3, mono3);

        // Mono 4.
        var mono4 = data.GetData(4);
        // Same gating as channel 0, driven by the channel 4 fields.
        mono4.duration = durationMode4.Evaluate(mono4.duration, duration4.Evaluate(step));
        if (!Mathf.Approximately(mono4.duration, 0)) {
            mono4.volume = volumeMode4.Evaluate(mono4.volume, volume4.Evaluate(step));
            if (!Mathf.Approximately(mono4.volume, 0)) {
                mono4.index = indexMode4.Evaluate(mono4.index, index4.Evaluate(step));
                mono4.accent = accentMode4.Evaluate(mono4.accent, accent4.Evaluate(step));
            }
        }
        data.SetData(4, mono4);

        // The input PolyData is returned after the five writes; no new PolyData is built.
        return data;
    }
}

}
