/*
 * Generates notes for up to five channels from a trained brain and layers them onto the incoming
 * PolyData. Each evaluation first resynchronizes a private copy of the selected brain. When the
 * gate channel's volume reaches 0.5, it advances the brain one local step and turns its triggers
 * into per-channel PlayData (remaining duration, index offset, accent). On every step those
 * PlayData reshape the incoming MonoData, the result is added to a 16-entry rotary buffer, and the
 * entry picked by the delay field is returned. Update draws a 21 by 21 preview of the brain's
 * sequence vectors, the last compute vector and the compute noise level.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Telravan {

public class BrainMachine : PolyManipulatorBase {
    /// <summary>
    /// Size of the square preview grid; Lerp maps a 0..1 vector coordinate onto pixels 0 to 20.
    /// </summary>
    const int previewResolution = 21; // Should be odd.
    /// <summary>
    /// Durations at or below this count as used up, so float leftovers from subtraction do not keep
    /// a note alive.
    /// </summary>
    const float epsilon = 0.001f;
    /// <summary>
    /// Matches the 0 to 15 range of the delay field.
    /// </summary>
    const int rotaryBufferSize = 16;
    /// <summary>
    /// Created in PlaySetup, so OnEvaluate must not run before it.
    /// </summary>
    ElviVo.RotaryBuffer<PolyData> rotaryBuffer;

    [Header("General")]
    [BrainField]
    public BrainField inputBrain;

    /// <summary>
    /// Private working copy; RefreshBrain overwrites it whenever the input brain's name changes.
    /// </summary>
    private NeuralSequence.Brain brain = new NeuralSequence.Brain();
    /// <summary>
    /// False forces InitializeCompute on the next evaluation; cleared whenever a new brain is
    /// copied.
    /// </summary>
    bool computeInitialized;
    string lastCopiedBrain;
    int brainTrackCount;
    /// <summary>
    /// The last compute vector and noise are kept only for the preview drawn in Update.
    /// </summary>
    Vector2 lastVector;
    float lastComputeNoise;

    /// <summary>
    /// Per channel: set when its last trigger had full duration, which makes the next regeneration
    /// step trigger it again even without a new brain trigger.
    /// </summary>
    bool[] sustains = new bool[5];
    /// <summary>
    /// Brain step counter, advanced only on regeneration steps rather than on every evaluation.
    /// </summary>
    int localStep;

    /// <summary>
    /// Selects which incoming MonoData acts as the gate for regeneration.
    /// </summary>
    [IntField(defaultValue = 0, from = 0, to = 4)]
    public IntField monoDataIndex;
    [FloatField(defaultValue = 0, from = 0, to = 1)]
    public FloatField x;
    [FloatField(defaultValue = 0, from = 0, to = 1)]
    public FloatField y;

    [FloatField(defaultValue = 1, from = 0, to = 128)]
    public FloatField volumeMultiplier;

    [IntField(defaultValue =  0, from = 0, to = 256)]
    public IntField startLocalStep;

    [IntField(defaultValue = 0, from = 0, to = 15)]
    public IntField delay;

    [FloatField(defaultValue = 0, from = 0, to = 1)]
    public FloatField computeNoise;

    public override Color GetColor()
    {
        return new Color(255 / 255f, 153 / 255f, 0 / 255f);
    }

    public override string GetDescription()
    {
        return "Plays music from a trained neural network.";
    }

    public override void PlaySetup()
    {
        base.PlaySetup();

        RefreshBrain();

        rotaryBuffer = new ElviVo.RotaryBuffer<PolyData>(rotaryBufferSize);
    }

    protected override PolyData OnEvaluate(PolyData data, bool isNewPattern)
    {
        RefreshBrain();

        // Restarts the brain at startLocalStep for each new pattern or after a brain change, and
        // clears sustains so no held note carries over.
        if (isNewPattern || !computeInitialized) {
            localStep = startLocalStep.Evaluate(step);
            brain.InitializeCompute(new Vector2(x.Evaluate(step), y.Evaluate(step)), localStep);
            for (int i = 0; i < sustains.Length; i++) {
                sustains[i] = false;
            }
            computeInitialized = true;
        }

        // Regenerate
        if (data.GetData(monoDataIndex.Evaluate(step)).volume >= 0.5f) {
            // Reached only when the gate channel's volume is at least 0.5; noise and vector are
            // stored so Update can draw them.
            brain.computeNoise = lastComputeNoise = computeNoise.Evaluate(step);
            lastVector = new Vector2(x.Evaluate(step), y.Evaluate(step));
            brain.Compute(lastVector, localStep);
            for (int i = 0; i < brain.instruments.Count; i++) {
                var trackStepData = brain.GetComputedTrackStepData(i);
                // A channel plays when the brain triggers it or when it was held at full length on
                // the previous regeneration step.
                if (trackStepData.trigger || sustains[i]) {
                    trackStepData.trigger = true;
                    // Short durations are doubled and kept within 0.01 to 0.99, longer ones become
                    // a full step: 0.3 gives 0.6, 0.6 gives 1.2 clamped to 0.99, 0.8 gives 1.
                    float fixedDuration = trackStepData.duration < 0.75f ? Mathf.Clamp(trackStepData.duration * 2, 0.01f, 0.99f) : 1f;
                    playDatas[i].remainingDuration = fixedDuration;
                    playDatas[i].index = brain.awkwardSet.EvaluateAsIndex(trackStepData.octave, trackStepData.approximation,
                        trackStepData.awkward, brain.approximationAwkwardBalance);
                    playDatas[i].accent = trackStepData.accent;
                    // Exact comparison works because fixedDuration is either the literal 1 or at
                    // most 0.99.
                    sustains[i] = fixedDuration == 1;
                }
            }

            localStep++;
        }

        // Compute from resulting data.
        float volumeMul = volumeMultiplier.Evaluate(step);
        // Fixed at five channels; channels beyond the brain's instrument count are silenced in the
        // else branch.
        for (int i = 0; i < 5; i++) {
            if (i < brain.instruments.Count) {
                var inst = brain.instruments[i];
                var playData = playDatas[i];

                var lastData = data.GetData(i);

                // Sustain.
                if (playData.remainingDuration > epsilon) {
                    if (lastData.duration > epsilon) {
                        float lastDuration = lastData.duration;
                        // Stretches the incoming duration so the note covers what remains, capped
                        // at a full step: remaining 1 against incoming 0.5 gives 2, capped to 1,
                        // leaving 0.5; the next 0.5 step gives 1 and leaves 0.
                        lastData.duration =  playData.remainingDuration / lastData.duration;
                        if (lastData.duration > 0.999f) {
                            lastData.duration = 1f;
                        }
                        playData.remainingDuration -= lastDuration;
                        // Overshoot below epsilon snaps to 0 so the note ends instead of lingering
                        // on a tiny remainder.
                        if (playData.remainingDuration < epsilon) {
                            playData.remainingDuration = 0;
                        }
                    } else {
                        // Incoming duration is zero: the note is held at full length and the
                        // remaining duration is not consumed.
                        lastData.duration = 1f;
                    }
                } else {
                    // Nothing remains, so the channel is silent this step.
                    lastData.duration = 0;
                }
                // Accent.
                lastData.accent *= playData.accent;
                // Index.
                lastData.index += playData.index;
                // Volume.
                lastData.volume = Mathf.Clamp01(inst.volume * volumeMul);

                // Set.
                data.SetData(i, lastData);
            } else {
                var mono = data.GetData(i);
                mono.duration = 0f;
                data.SetData(i, mono);
            }
        }

        // Every evaluation, gated or not, goes into the buffer, so the delay counts evaluations.
        rotaryBuffer.Add(data);

        // Delay picks which buffered entry is returned; its 0 to 15 range stays within the 16
        // entries.
        return rotaryBuffer[delay.Evaluate(step)];
    }

    void RefreshBrain()
    {
        // Compared by name, so a different brain carrying the same name is not recopied.
        var inputBrain = this.inputBrain.Evaluate();
        if (lastCopiedBrain != inputBrain.name) {
            brain.CopyFrom(inputBrain);
            brain.ReinitializeReferences();
            computeInitialized = false;
            lastCopiedBrain = brain.name;
        }
    }

    public override void Update(bool uiChanged)
    {
        // Refreshing here too lets the preview follow brain changes outside playback.
        RefreshBrain();

        Texture2D previewTexture = musicManager.visualizer;

        if (previewTexture.width != previewResolution || previewTexture.height != previewResolution) {
            previewTexture.Resize(previewResolution, previewResolution);
        }

        Color[] pixels = previewTexture.GetPixels();
        for (int x = 0; x < previewResolution; x++) {
            // Columns left of the noise level get random blue noise: with noise 0.5, columns 0 to
            // 9 qualify, since 10/20 is not below 0.5.
            bool noise = lastComputeNoise > (x / ((float)previewResolution - 1));

            for (int y = 0; y < previewResolution; y++) {
                Color useColor = new Color(0, 0, 0, 0.4f);
                if (noise) {
                    useColor = new Color(0, UnityEngine.Random.Range(0f, 0.3f), UnityEngine.Random.Range(0.1f, 1f),
                        UnityEngine.Random.Range(0.3f, 0.9f));
                }

                // Pixels are row-major, at index x + y * 21.
                pixels[x + y * previewResolution] = useColor;
            }
        }

        for (int i = 0; i < brain.sequences.Count; i++) {
            var seq = brain.sequences[i];
            int x = Mathf.RoundToInt(Mathf.Lerp(0, previewResolution - 1, seq.vector.x));
            // Y is flipped so vector y of 1 lands in row 0; vector (0.5, 0.25) maps to column 10,
            // row 15.
            int y = Mathf.RoundToInt(Mathf.Lerp(0, previewResolution - 1, 1 - seq.vector.y));
            // Colors are added, so overlapping markers brighten rather than replace each other.
            pixels[x + y * previewResolution] += new Color(0, 0.5f, 1, 1);
        }

        int previewX = Mathf.RoundToInt(Mathf.Lerp(0, previewResolution - 1, lastVector.x));
        int previewY = Mathf.RoundToInt(Mathf.Lerp(0, previewResolution - 1, 1 - lastVector.y));
        pixels[previewX + previewY * previewResolution] += new Color(1, 0.5f, 0, 1);

        previewTexture.SetPixels(pixels);
        // Apply uploads the changed pixels to the texture.
        previewTexture.Apply();
    }

    /// <summary>
    /// Per-channel note state written on regeneration and read on every evaluation.
    /// </summary>
    class PlayData {
        public float remainingDuration;
        public float index;
        public float accent;
    }
    /// <summary>
    /// Select runs the lambda once per element, giving five separate PlayData objects rather than
    /// one shared instance.
    /// </summary>
    PlayData[] playDatas = new int[5].Select(i => new PlayData()).ToArray();
}

}
