/*
 * Changes a note's index when it would repeat the previous note's index, shifting it with one of
 * two combiners chosen by chance. Held notes are exempt: while the previous output had full
 * duration, the index is neither checked nor recorded.
 */
using UnityEngine;

namespace Telravan {

public class NoSameIndexMachine : MonoManipulatorBase {
    [Header("Settings")]
    [ChanceField(defaultChance = 0.5f)]
    public ChanceField abChance;
    [FloatField(defaultValue = 1, from = -48, to = +48)]
    public FloatField aIndex;
    [CombinerField(defaultMode = CombinerField.Mode.Subtract, clampFrom = -48, clampTo = +48)]
    public CombinerField aCombineMode;
    [FloatField(defaultValue = 1, from = -48, to = +48)]
    public FloatField bIndex;
    [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48, clampTo = +48)]
    public CombinerField bCombineMode;

    bool sustained;
    MonoData lastMonoData;
    /// <summary>
    /// Starts at float.MaxValue so the first note never matches.
    /// </summary>
    float lastIndex = float.MaxValue;

    public override Color GetColor()
    {
        return new Color(1, 0.6f, 0.4f);
    }

    public override string GetDescription()
    {
        return "Prevents the same index to be played twice.";
    }

    protected override MonoData OnEvaluate(MonoData data, bool isNewPattern)
    {
        if (isNewPattern) {
            lastMonoData = new MonoData();
        }

        // The hold ends as soon as the previous output was not full length, including after
        // silence or a new pattern.
        if (lastMonoData.duration != 1) {
            sustained = false;
        }

        // Silent input clears the history and outputs empty data.
        if (data.volume == 0 || data.duration == 0) {
            lastMonoData = new MonoData();
            return new MonoData();
        }

        if (!sustained && Mathf.Approximately(data.index, lastIndex)) {
            // A passed chance uses the b combiner, otherwise the a combiner.
            if (abChance.Evaluate(step)) {
                data.index = bCombineMode.Evaluate(data.index, bIndex.Evaluate(step));
            } else {
                data.index = aCombineMode.Evaluate(data.index, aIndex.Evaluate(step));
            }
        }

        if (!sustained) {
            lastIndex = data.index;
        }

        if (data.duration == 1) {
            sustained = true;
        }

        lastMonoData = data;

        return data;
    }
}

}
