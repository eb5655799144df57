/*
 * Holds the data behind a neural step sequencer and trains or runs its network. A Brain owns the
 * network, an AwkwardSet of note entries, input timelines, memory buffers, example sequences of
 * per-instrument tracks, and instruments. Train feeds a sequence's 2D vector, the input timeline
 * values and the buffer sums into the network, then back-propagates that sequence's track values
 * at the current step. Compute runs the same input path for any vector and turns the outputs into
 * one TrackStepData per instrument. Memory buffers feed each step's chosen output back as input,
 * so InitializeTraining or InitializeCompute must run before Train or Compute, and
 * ReinitializeReferences must set the back-references used for awkward conversions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;
using System;
using Newtonsoft.Json;
using Gadgets;
using ElviVo;
using Toolbox;

namespace NeuralSequence
{
    [Serializable]
    public class Brain
{
    public string name;
    [Multiline(6)]
    public string description;
    public NeuralNetwork neuralNetwork;
    public AwkwardSet awkwardSet;
    public List<Timeline> inputTimelines;
    public List<MemoryBuffer> memoryBuffers;
    public List<Sequence> sequences;
    public List<Instrument> instruments;
    /// <summary>
    /// Half-width of uniform noise added to every training input before clamping to [0,1]; zero
    /// skips the noise pass.
    /// </summary>
    public float trainNoise;
    /// <summary>
    /// Serves both as the timeline step for training samples and as the clock for error tests;
    /// ReinitializeNeuralNetwork resets it to 0.
    /// </summary>
    public int trainIteration;

    /// <summary>
    /// Supplies the vector and the target tracks for Train; it is replaced at random whenever
    /// changeSequenceCountdown reaches zero.
    /// </summary>
    Sequence currentTrainingSequence;
    /// <summary>
    /// Train switches sequence when this is 0, then reloads it from RandomTools.RandomInRange(32,
    /// 48).
    /// </summary>
    int changeSequenceCountdown;
    const int changeVectorMinInterval = 32;
    const int changeVectorMaxInterval = 48;
    /// <summary>
    /// Error is measured on every 12th training iteration, starting with iteration 0.
    /// </summary>
    const int errorTestInterval = 12;
    /// <summary>
    /// error is the mean of up to this many recent measurements held in errorBuffer.
    /// </summary>
    const int errorBufferLength = 400;
    /// <summary>
    /// Number of errorBuffer slots holding real measurements, capped at 400, so the average skips
    /// unwritten slots early in training.
    /// </summary>
    int errorBufferFilledAmount;

    public float computeNoise;
    [NonSerialized] JsonSerializer serializer = new JsonSerializer();
    public float preferedStepsPerSecond = 8f;
    public SamplerConfiguration samplerConfiguration = new SamplerConfiguration();
    public float decimateLimit = 0.5f;
    /// <summary>
    /// -1 means no error has been measured since the network was last initialized.
    /// </summary>
    public float error = -1f;

    RotaryBuffer<float> errorBuffer = new RotaryBuffer<float>(errorBufferLength);
    /// <summary>
    /// Scratch arrays are sized to the network by InitializeTraining or InitializeCompute and stay
    /// empty until then.
    /// </summary>
    float[] inputData = new float[0];
    float[] outputData = new float[0];
    float[] errorComparisonData = new float[0];

    /// <summary>
    /// Blend weight read by AwkwardSet.EvaluateIndex: 0 picks notes by approximation distance only,
    /// and 1 by awkward distance only.
    /// </summary>
    public float approximationAwkwardBalance = 0.5f;

    /// <summary>
    /// Holds the last Compute result, indexed by instrument and read by GetComputedTrackStepData.
    /// </summary>
    TrackStepData[] computedTrackStepData = new TrackStepData[0];

    public Brain() { }

    /// <summary>
    /// Builds a copy through CopyFrom; the back-references of tracks, the awkward set and the
    /// buffers stay unset, so call ReinitializeReferences before use.
    /// </summary>
    public Brain(Brain source)
    {
        CopyFrom(source);
    }

    public Brain(string source)
    {
        DeserializeFromString(source);
    }

    /// <summary>
    /// Replaces each serialized field with objects built by each type's copy constructor into new
    /// lists, so adding to or removing from source's lists does not affect this brain. Scratch
    /// arrays, error history and sequence-switching state keep their current values.
    /// </summary>
    public void CopyFrom(Brain source)
    {
        name = source.name;
        description = source.description;
        preferedStepsPerSecond = source.preferedStepsPerSecond;
        neuralNetwork = new NeuralNetwork(source.neuralNetwork);
        awkwardSet = new AwkwardSet(source.awkwardSet);
        samplerConfiguration = new SamplerConfiguration(source.samplerConfiguration);
        inputTimelines = new List<Timeline>(source.inputTimelines.Select(t => new Timeline(t)));
        memoryBuffers = new List<MemoryBuffer>(source.memoryBuffers.Select(m => new MemoryBuffer(m)));
        sequences = new List<Sequence>(source.sequences.Select(s => new Sequence(s)));
        instruments = new List<Instrument>(source.instruments.Select(i => new Instrument(i)));
        trainIteration = source.trainIteration;
        error = source.error;
        trainNoise = source.trainNoise;
        computeNoise = source.computeNoise;
        decimateLimit = source.decimateLimit;
        approximationAwkwardBalance = source.approximationAwkwardBalance;
    }

    public string SerializeToString()
    {
        using (var writer = new StringWriter())
        {
            serializer.Serialize(writer, this);
            return writer.ToString();
        }
    }

    /// <summary>
    /// Deserializes into a temporary Brain and copies it into this instance; the result still needs
    /// ReinitializeReferences.
    /// </summary>
    public void DeserializeFromString(string s)
    {
        var reader = new StringReader(s);
        CopyFrom((Brain)serializer.Deserialize(reader, typeof(Brain)));
    }

    /// <summary>
    /// Sets the brain back-reference that Track.EvaluateStep, AwkwardSet.EvaluateIndex and awkward
    /// buffer prewarming read, and calls ConnectNeurons on the network. Call it after constructing,
    /// copying or deserializing, and after adding tracks or buffers.
    /// </summary>
    public void ReinitializeReferences() {
        neuralNetwork.ConnectNeurons();
        foreach (Sequence sequence in sequences) {
            foreach (Track track in sequence.tracks) {
                track.ConnectBrain(this);
            }
        }
        awkwardSet.ConnectBrain(this);
        foreach (MemoryBuffer memoryBuffer in memoryBuffers) {
            memoryBuffer.ConnectBrain(this);
        }
    }

    /// <summary>
    /// Rebuilds the network for the current inputs and instruments; when no sizes are given, the
    /// existing hidden layer sizes are read back and kept.
    /// </summary>
    public void ReinitializeNeuralNetwork(int[] hiddenLayerSizes = null) {
        Debug.Log("Reinitializing neural network!");
        if (hiddenLayerSizes == null) {
            hiddenLayerSizes = new int[neuralNetwork.GetHiddenLayerCount()];
            for (int i = 0; i < hiddenLayerSizes.Length; i++) {
                hiddenLayerSizes[i] = neuralNetwork.GetHiddenLayerSize(i);
            }
        }

        // Input layout shared with Train and Compute: X, Y, then one value per input timeline,
        // then one per memory buffer. For example, 3 timelines and 2 buffers give 7 inputs.
        int inputCount = 2 + inputTimelines.Count + memoryBuffers.Count;
        string[] inputNames = new string[inputCount];
        int inputIndex = 0;
        inputNames[inputIndex++] = "X";
        inputNames[inputIndex++] = "Y";
        for (int i = 0; i < inputTimelines.Count; i++) {
            inputNames[inputIndex++] = "Timeline " + i;
        }
        for (int i = 0; i < memoryBuffers.Count; i++) {
            inputNames[inputIndex++] = "Buffer " + i;
        }

        // Outputs are grouped by instrument: slot j of instrument i sits at i * timelineCount + j,
        // the same index Train, Compute and the buffer feedback use.
        int timelineCount = GetTrackTimelineCount(true);
        string[] outputNames = new string[instruments.Count * timelineCount];
        int outputIndex = 0;
        for (int i = 0; i < instruments.Count; i++) {
            for (int j = 0; j < timelineCount; j++) {
                outputNames[outputIndex++] = instruments[i].variation + ": " + Enum.GetName(typeof(TrackTimelineNames), j);
            }
        }

        neuralNetwork.Initialize(inputNames, hiddenLayerSizes, outputNames);
        // Training progress restarts with the new weights, and error returns to its unmeasured
        // value.
        trainIteration = 0;
        error = -1f;
    }

    /// <summary>
    /// Refills each memory buffer for the given mode from the matching timeline of sequence, ending
    /// just before step. A sourceTimeline of 5 is the calculated awkward slot, which
    /// Track.timelines lacks, so it reads the approximations timeline (index 2) and converts each
    /// value to awkward.
    /// </summary>
    void SetupBuffers(BufferType bufferType, Sequence sequence, int step, bool prewarm) {
        for (int i = 0; i < memoryBuffers.Count; i++) {
            MemoryBuffer memoryBuffer = memoryBuffers[i];
            if (memoryBuffer.sourceTimeline != 5) {
                Timeline source = sequence.tracks[memoryBuffer.sourceTrack].timelines[memoryBuffer.sourceTimeline];
                memoryBuffer.SetupBuffer(bufferType, source, step, prewarm, false);
            } else {
                //The awkward values are calculated from the approximations
                Timeline source = sequence.tracks[memoryBuffer.sourceTrack].timelines[2];
                memoryBuffer.SetupBuffer(bufferType, source, step, prewarm, true);
            }
        }
    }

    /// <summary>
    /// Call after ReinitializeNeuralNetwork and before Train. Training starts on the first
    /// sequence, so sequences must not be empty, and the buffers are prewarmed from it at the
    /// current trainIteration. Later sequence switches in Train do not refill the buffers.
    /// </summary>
    public void InitializeTraining() {
        currentTrainingSequence = sequences[0];
        SetupBuffers(BufferType.Train, currentTrainingSequence, trainIteration, true);
        changeSequenceCountdown = RandomTools.RandomInRange(changeVectorMinInterval, changeVectorMaxInterval);
        inputData = new float[neuralNetwork.GetInputSize()];
        outputData = new float[neuralNetwork.GetOutputSize()];
        errorComparisonData = new float[neuralNetwork.GetOutputSize()];
    }

    /// <summary>
    /// Counts the TrackTimelineNames values; passing false leaves out the last, calculated, name.
    /// </summary>
    public static int GetTrackTimelineCount(bool includeCalculated) {
        return Enum.GetNames(typeof(TrackTimelineNames)).Length - (includeCalculated ? 0 : 1);
    }

    /// <summary>
    /// Linear search by squared distance. On a tie the earlier sequence wins, and an empty list
    /// returns null.
    /// </summary>
    public Sequence GetClosestSequence(Vector2 vector) {
        float closestDistSq = float.MaxValue;
        Sequence closest = null;
        for (int i = 0; i < sequences.Count; i++) {
            float distSq = Vector2.SqrMagnitude(vector - (Vector2)sequences[i].vector);
            if (distSq < closestDistSq) {
                closest = sequences[i];
                closestDistSq = distSq;
            }
        }
        return closest;
    }

    public void Train() {
        // The random pick can return the current sequence again.
        if (changeSequenceCountdown == 0) {
            currentTrainingSequence = sequences[UnityEngine.Random.Range(0, sequences.Count)];
            changeSequenceCountdown = RandomTools.RandomInRange(changeVectorMinInterval, changeVectorMaxInterval);
        }

        inputData[0] = currentTrainingSequence.vector.x;
        inputData[1] = currentTrainingSequence.vector.y;
        int inputIndex = 2;
        for (int i = 0; i < inputTimelines.Count; i++) {
            Timeline timeline = inputTimelines[i];
            inputData[inputIndex] = timeline.Evaluate(trainIteration);
            inputIndex++;
        }
        for (int i = 0; i < memoryBuffers.Count; i++) {
            inputData[inputIndex] = memoryBuffers[i].Evaluate(BufferType.Train);
            inputIndex++;
        }
        // Noise is uniform in [-trainNoise, trainNoise] and also applies to X and Y; the clamp
        // keeps inputs in [0,1], for example 0.95 + 0.1 becomes 1.
        if (trainNoise != 0f) {
            for (int i = 0; i < inputData.Length; i++) {
                inputData[i] = Mathf.Clamp01(inputData[i] + UnityEngine.Random.Range(-trainNoise, trainNoise));
            }
        }

        int outputIndex = 0;
        // Track i of the sequence is the target for instrument i, so each sequence needs at least
        // instruments.Count tracks.
        for (int i = 0; i < instruments.Count; i++) {
            float approximation = 0f;
            for (int j = 0; j < GetTrackTimelineCount(true); j++) {
                // Slots 0–4 come from the track's stored timelines at this step. Slot 5 is the
                // awkward value of the entry nearest the approximation stored at slot 2, which the
                // loop reaches first.
                if (j != 5) {
                    Timeline timeline = currentTrainingSequence.tracks[i].timelines[j];
                    outputData[outputIndex] = timeline.Evaluate(trainIteration);
                    if (j == 2) {
                        approximation = outputData[outputIndex];
                    }
                } else {
                    outputData[outputIndex] = awkwardSet.IndexToAwkward(awkwardSet.ApproximationToIndex(approximation));
                }
                outputIndex++;
            }
        }

        neuralNetwork.Train(inputData);
        neuralNetwork.BackPropagate(outputData);

        // Feedback stores the target value at the buffer's source slot, not the network's
        // prediction; sourceTrack 1 with sourceTimeline 2 reads outputData[timelineCount + 2].
        for (int i = 0; i < memoryBuffers.Count; i++) {
            MemoryBuffer memoryBuffer = memoryBuffers[i];
            memoryBuffer.Add(outputData[memoryBuffer.sourceTrack * GetTrackTimelineCount(true) + memoryBuffer.sourceTimeline], BufferType.Train);
        }

        // Runs the updated network on the same noisy inputs and takes the mean absolute difference
        // per output slot. That value goes into the 400-slot ring, and error becomes the mean of
        // the filled slots.
        if (trainIteration % errorTestInterval == 0) {
            neuralNetwork.Compute(inputData, errorComparisonData);
            float currentError = 0f;
            for (int i = 0; i < outputData.Length; i++) {
                currentError += Mathf.Abs(outputData[i] - errorComparisonData[i]);
            }
            currentError /= outputData.Length;
            errorBuffer.Add(currentError);
            if (errorBufferFilledAmount < errorBufferLength) {
                errorBufferFilledAmount++;
            }
            error = 0f;
            for (int i = 0; i < errorBufferFilledAmount; i++) {
                error += errorBuffer[i];
            }
            error /= errorBufferFilledAmount;
        }

        trainIteration++;
        // The countdown floors at 0, so the switch fires on the first Train call after it reaches
        // zero.
        changeSequenceCountdown = Mathf.Max(changeSequenceCountdown - 1, 0);
    }

    /// <summary>
    /// Prewarms the compute buffers from the sequence nearest vector, ending just before step, and
    /// sizes the scratch arrays. Without this, Compute continues from whatever the compute buffers
    /// already hold.
    /// </summary>
    public void InitializeCompute(Vector2 vector, int step) {
        SetupBuffers(BufferType.Compute, GetClosestSequence(vector), step, true);
        inputData = new float[neuralNetwork.GetInputSize()];
        outputData = new float[neuralNetwork.GetOutputSize()];
    }

    /// <summary>
    /// Uses the same input layout and noise rule as Train, but with the caller's vector and step.
    /// It writes one TrackStepData per instrument and appends the network's outputs to the compute
    /// buffers, so the next step sees them as inputs.
    /// </summary>
    public void Compute(Vector2 vector, int step) {
        int dataCount = instruments.Count * GetTrackTimelineCount(true);
        if (computedTrackStepData.Length != dataCount) {
            computedTrackStepData = new TrackStepData[dataCount];
        }

        inputData[0] = vector.x;
        inputData[1] = vector.y;
        int inputIndex = 2;
        for (int i = 0; i < inputTimelines.Count; i++) {
            Timeline timeline = inputTimelines[i];
            inputData[inputIndex] = timeline.Evaluate(step);
            inputIndex++;
        }
        for (int i = 0; i < memoryBuffers.Count; i++) {
            inputData[inputIndex] = memoryBuffers[i].Evaluate(BufferType.Compute);
            inputIndex++;
        }
        if (computeNoise != 0f) {
            for (int i = 0; i < inputData.Length; i++) {
                inputData[i] = Mathf.Clamp01(inputData[i] + UnityEngine.Random.Range(-computeNoise, computeNoise));
            }
        }

        neuralNetwork.Compute(inputData, outputData);

        for (int i = 0; i < instruments.Count; i++) {
            Instrument instrument = instruments[i];
            int offset = i * GetTrackTimelineCount(true);
            // Slots are read in timeline order: accent, octave, approximation, trigger, duration,
            // awkward. Trigger is on at 0.5 or above, so 0.49 is off.
            TrackStepData data = new TrackStepData(
                outputData[offset],
                outputData[offset + 1],
                outputData[offset + 2],
                outputData[offset + 3] >= 0.5f,
                outputData[offset + 4],
                outputData[offset + 5]);
            // Only accent and octave are clamped to the instrument's range; the other slots pass
            // through as computed.
            data.accent = Mathf.Clamp(data.accent, instrument.clampAccentsFrom, instrument.clampAccentsTo);
            data.octave = Mathf.Clamp(data.octave, instrument.clampOctavesFrom, instrument.clampOctavesTo);
            computedTrackStepData[i] = data;
        }

        // Unlike Train, feedback here is the network's raw output, taken before the 0.5 trigger
        // threshold and the instrument clamps.
        for (int i = 0; i < memoryBuffers.Count; i++) {
            MemoryBuffer memoryBuffer = memoryBuffers[i];
            memoryBuffer.Add(outputData[memoryBuffer.sourceTrack * GetTrackTimelineCount(true) + memoryBuffer.sourceTimeline], BufferType.Compute);
        }
    }

    /// <summary>
    /// Before the first Compute the array is empty, so any index throws.
    /// </summary>
    public TrackStepData GetComputedTrackStepData(int track) {
        return computedTrackStepData[track];
    }

    /// <summary>
    /// Plain x/y pair used for sequence positions; the implicit conversions let it stand in for a
    /// Unity Vector2 in both directions, as GetClosestSequence does.
    /// </summary>
    [Serializable]
    public struct SerializableVector2
    {
        public float x;
        public float y;

        public SerializableVector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector2(SerializableVector2 v) {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator SerializableVector2(Vector2 v) {
            return new SerializableVector2(v.x, v.y);
        }
    }
}

/// <summary>
/// One training example: a position in the 2D control space plus one Track per instrument, in
/// instrument order.
/// </summary>
[Serializable]
public class Sequence
{
    public Brain.SerializableVector2 vector;
    public List<Track> tracks = new List<Track>();
    [NonSerialized] JsonSerializer serializer = new JsonSerializer();

    public Sequence() { }

    public Sequence(Sequence source)
    {
        CopyFrom(source);
    }

    /// <summary>
    /// Resets the position to the origin and creates trackCount freshly initialized tracks.
    /// </summary>
    public void Initialize(int trackCount) {
        vector = Vector2.zero;
        tracks = new List<Track>();
        for (int i = 0; i < trackCount; i++) {
            Track t = new Track();
            t.Initialize();
            tracks.Add(t);
        }
    }

    /// <summary>
    /// Each track is rebuilt with Track's copy constructor, so the copies have no brain reference
    /// until ReinitializeReferences runs.
    /// </summary>
    public void CopyFrom(Sequence source)
    {
        vector = source.vector;
        this.tracks = new List<Track>();
        for (int i = 0; i < source.tracks.Count; i++)
        {
            this.tracks.Add(new Track(source.tracks[i]));
        }
    }

    public string SerializeToString()
    {
        using (var writer = new StringWriter())
        {
            serializer.Serialize(writer, this);
            return writer.ToString();
        }
    }

    public void DeserializeFromString(string s)
    {
        var reader = new StringReader(s);
        CopyFrom((Sequence)serializer.Deserialize(reader, typeof(Sequence)));
    }
}



/// <summary>
/// Five per-step timelines for one instrument. timelines lists them as indices 0–4, the order used
/// by Brain output slots and MemoryBuffer.sourceTimeline.
/// </summary>
[Serializable]
public class Track
{
    public Timeline accents;
    public Timeline octaves;
    public Timeline approximations;
    public Timeline triggers;
    public Timeline durations;
    

    /// <summary>
    /// Set by ConnectBrain; EvaluateStep reads the brain's awkward set through it.
    /// </summary>
    [NonSerialized] Brain brain;

    /// <summary>
    /// Caches the five timeline objects, so it must be reset to null whenever a timeline field is
    /// replaced, as Initialize and CopyFrom do. Otherwise timelines keeps returning the old
    /// objects.
    /// </summary>
    Timeline[] _timelines;
    [NonSerialized] JsonSerializer serializer = new JsonSerializer();

    public Track() { }

    public Track(Track source)
    {
        CopyFrom(source);
    }

    /// <summary>
    /// Each timeline starts with one keyframe entry, so every step evaluates to its start value
    /// until more entries are added.
    /// </summary>
    public void Initialize() {
        accents = new Timeline();
        accents.Initialize(Timeline.Interpolation.Linear, 0f, 1);

        octaves = new Timeline();
        octaves.Initialize(Timeline.Interpolation.ZeroOrder, 0.5f, 1);

        approximations = new Timeline();
        approximations.Initialize(Timeline.Interpolation.ZeroOrder, 0f, 1);

        triggers = new Timeline();
        triggers.Initialize(Timeline.Interpolation.None, 0f, 1);

        durations = new Timeline();
        durations.Initialize(Timeline.Interpolation.None, 0f, 1);

        _timelines = null;
    }

    public void CopyFrom(Track source)
    {
        accents = new Timeline(source.accents);
        octaves = new Timeline(source.octaves);
        approximations = new Timeline(source.approximations);
        triggers = new Timeline(source.triggers);
        durations = new Timeline(source.durations);
        _timelines = null;
    }

    public void ConnectBrain(Brain brain) {
        this.brain = brain;
    }

    /// <summary>
    /// Derived from the five fields and rebuilt on first access after a reset, so it is left out of
    /// the JSON.
    /// </summary>
    [JsonIgnore]
    public Timeline[] timelines {
        get {
            if (_timelines == null) {
                _timelines = new Timeline[] { accents, octaves, approximations, triggers, durations };
            }
            return _timelines;
        }
    }

    /// <summary>
    /// Reads the stored values at step and derives awkward the same way as Train's slot 5. With
    /// triggerIsChance the trigger value acts as a probability against Random.value (0.3 fires on
    /// about 30% of steps); otherwise it uses Compute's 0.5 threshold. ConnectBrain must run first.
    /// </summary>
    public TrackStepData EvaluateStep(int step, bool triggerIsChance) {
        float approximation = approximations.Evaluate(step);
        float awkward = brain.awkwardSet.IndexToAwkward(brain.awkwardSet.ApproximationToIndex(approximation));
        bool trigger = triggerIsChance ? triggers.Evaluate(step) > UnityEngine.Random.value : triggers.Evaluate(step) >= 0.5f;
        return new TrackStepData(
            accents.Evaluate(step),
            octaves.Evaluate(step),
            approximation,
            trigger,
            durations.Evaluate(step),
            awkward);
    }


    public string SerializeToString() {
        using(var writer = new StringWriter()) {
            serializer.Serialize(writer, this);
            return writer.ToString();
        }
    }

    public void DeserializeFromString(string s) {
        var reader = new StringReader(s);
        CopyFrom((Track)serializer.Deserialize(reader, typeof(Track)));
    }
}

[Serializable]
public class SamplerConfiguration
{
    public float attack;
    public float phase;
    public float stereoSeparation;
    public float balance;
    public float stereoOffset;
    public float unison;
    public float decay;

    public SamplerConfiguration()
    { }

    /// <summary>
    /// Field-by-field copy that Brain.CopyFrom relies on; a new field must be added here to survive
    /// copying and deserialization.
    /// </summary>
    public SamplerConfiguration(SamplerConfiguration source)
    {
        attack = source.attack;
        phase = source.phase;
        stereoSeparation = source.stereoSeparation;
        balance = source.balance;
        stereoOffset = source.stereoOffset;
        unison = source.unison;
        decay = source.decay;
    }

    public void Initialize()
    {
        attack = 0;
        phase = 0;
        stereoSeparation = 0;
        balance = 0;
        stereoOffset = 0;
        unison = 0;
        decay = 0.4f;
    }
}

/// <summary>
/// Its constructor takes values in output slot order 0–5, as Compute reads them. As a value type,
/// what GetComputedTrackStepData returns is a copy, so changing it leaves the stored array
/// unchanged.
/// </summary>
public struct TrackStepData
{
    public float accent;
    public float octave;
    public float approximation;
    public bool trigger;
    public float duration;
    public float awkward;

    public TrackStepData(
        float accent, 
        float octave, 
        float approximation, 
        bool trigger, 
        float duration,
        float awkward)
    {
        this.accent = accent;
        this.octave = octave;
        this.approximation = approximation;
        this.trigger = trigger;
        this.duration = duration;
        this.awkward = awkward;
    }
}

/// <summary>
/// Holds playback settings plus the ranges Compute uses to clamp accent and octave.
/// </summary>
[Serializable]
public class Instrument
{
    public float volume;
    public float panning;
    public string soundbank;
    public string variation;
    public float clampAccentsFrom;
    public float clampAccentsTo;
    public float clampOctavesFrom;
    public float clampOctavesTo;
    public Instrument() { }

    /// <summary>
    /// Brain.CopyFrom copies instruments through this constructor, so a new field must be added
    /// here as well.
    /// </summary>
    public Instrument(Instrument source) {
        volume = source.volume;
        panning = source.panning;
        soundbank = source.soundbank;
        variation = source.variation;
        clampAccentsFrom = source.clampAccentsFrom;
        clampAccentsTo = source.clampAccentsTo;
        clampOctavesFrom = source.clampOctavesFrom;
        clampOctavesTo = source.clampOctavesTo;
    }

    /// <summary>
    /// With the default 0..1 clamp ranges, Compute leaves accents and octaves unchanged when the
    /// outputs already lie in [0,1].
    /// </summary>
    public void Initialize() {
        volume = 0.8f;
        panning = 0;
        soundbank = null;
        variation = null;
        clampOctavesFrom = 0;
        clampOctavesTo = 1;
        clampAccentsFrom = 0;
        clampAccentsTo = 1;
    }
}

/// <summary>
/// Feeds the recent values of one output slot back into the network as a single weighted sum. The
/// setupWeights entry count sets the history length and each entry value weights one slot. Training
/// and compute keep separate rings so running one leaves the other's history untouched.
/// </summary>
[Serializable]
public class MemoryBuffer {
    public Timeline setupWeights;
    public int sourceTrack;
    public int sourceTimeline;

    /// <summary>
    /// Neither ring is copied by the copy constructor; SetupBuffer creates them, so Evaluate and
    /// Add for a mode need SetupBuffer for that mode first.
    /// </summary>
    RotaryBuffer<float> trainingBuffer;
    RotaryBuffer<float> computeBuffer;

    [NonSerialized] Brain brain;

    public MemoryBuffer() { }

    public MemoryBuffer(MemoryBuffer source) {
        setupWeights = new Timeline(source.setupWeights);
        sourceTrack = source.sourceTrack;
        sourceTimeline = source.sourceTimeline;
    }

    /// <summary>
    /// All weights start at 1, so Evaluate begins as a plain sum capped at 1; the source defaults
    /// to track 0, timeline 0.
    /// </summary>
    public void Initialize(int numberOfEntries) {
        sourceTrack = 0;
        sourceTimeline = 0;
        setupWeights = new Timeline();
        setupWeights.Initialize(Timeline.Interpolation.None, 1, numberOfEntries);
    }

    public void ConnectBrain(Brain brain) {
        this.brain = brain;
    }

    //For filling the buffer from a timeline's values; then Evaluate will give the weighted sum of the buffer
    public void SetupBuffer(BufferType bufferType, Timeline source, int step, bool prewarm, bool convertToAwkward) {
        if (bufferType == BufferType.Train) {
            trainingBuffer = new RotaryBuffer<float>(setupWeights.entries.Count);
        } else {
            computeBuffer = new RotaryBuffer<float>(setupWeights.entries.Count);
        }
        // Adds the source values for steps step-N to step-1, oldest first. With N = 3 and step 10
        // it adds the values at 7, 8 and 9. Without prewarm the new ring keeps its initial
        // contents.
        if (prewarm) {
            var buffer = GetBuffer(bufferType);
            for (int i = setupWeights.entries.Count - 1; i >= 0; i--) {
                float val = source.Evaluate(step - 1 - i);
                if (convertToAwkward) {
                    val = brain.awkwardSet.IndexToAwkward(brain.awkwardSet.ApproximationToIndex(val));
                }
                buffer.Add(val);
            }
        }
    }

    /// <summary>
    /// Sums each buffer slot times its weight and caps the total at 1 but not below. If slot 0
    /// holds 0.8 and slot 1 holds 0.6 with weights 1 and 0.5, the sum is 1.1, which becomes 1.
    /// </summary>
    public float Evaluate(BufferType bufferType) {
        var buffer = GetBuffer(bufferType);
        float val = 0;
        for (int i = 0; i < setupWeights.entries.Count; i++) {
            val += buffer[i] * setupWeights.entries[i].value;
        }
        val = Mathf.Min(val, 1);
        return val;
    }

    public float ReadBufferIndex(BufferType bufferType, int index) {
        return GetBuffer(bufferType)[index];
    }

    public int GetBufferSize(BufferType bufferType) {
        return GetBuffer(bufferType).Length;
    }


    public void Add(float value, BufferType bufferType) {
        GetBuffer(bufferType).Add(value);
    }

    /// <summary>
    /// Any mode other than Train selects the compute ring.
    /// </summary>
    RotaryBuffer<float> GetBuffer(BufferType bufferType) {
        return bufferType == BufferType.Train ? trainingBuffer : computeBuffer;
    }
}


/// <summary>
/// Cyclic list of per-step values, with steps wrapped around the entry count. Keyframes hold
/// authored values, and ApplyInterpolation fills the others.
/// </summary>
[Serializable]
public class Timeline
{
    public Interpolation interpolation;
    public List<Entry> entries;

    public Timeline() { }

    public Timeline(Timeline source) {
        interpolation = source.interpolation;
        entries = new List<Entry>();
        for (int i = 0; i < source.entries.Count; i++) {
            entries.Add(new Entry(source.entries[i]));
        }
    }

    public void Initialize(Interpolation interpolation, float startValue, int numberOfEntries) {
        this.interpolation = interpolation;
        entries = new List<Entry>();
        for (int i = 0; i < numberOfEntries; i++) {
            entries.Add(new Entry());
            entries[i].Initialize(startValue, isKeyframe: true);
        }
    }

    public int GetIndex(int step) {
        return MathTools.Repeat(step, entries.Count);
    }

    public float Evaluate(int step) {
        return entries[GetIndex(step)].value;
    }

    /// <summary>
    /// Overwrites the non-keyframe values from the keyframes, treating the list as a loop so values
    /// wrap from the last keyframe to the first. Entries before the first keyframe are zeroed
    /// first; with no keyframe at all, every entry ends at zero and nothing more runs.
    /// </summary>
    public void ApplyInterpolation() {
        int firstKeyframeIndex = -1;
        for (int i = 0; i < entries.Count; i++) {
            if (!entries[i].isKeyframe) {
                entries[i].value = 0;
            } else {
                firstKeyframeIndex = i;
                break;
            }
        }
        if (firstKeyframeIndex != -1) {
            int currentIndex = firstKeyframeIndex;
            switch (interpolation) {
                // Every non-keyframe becomes 0.
                case Interpolation.None: {
                    do {
                        if (!entries[currentIndex].isKeyframe) {
                            entries[currentIndex].value = 0;
                        }
                        currentIndex++;
                        currentIndex %= entries.Count;
                    } while (currentIndex != firstKeyframeIndex);
                }
                break;
                // Walks once around from the first keyframe, so entries before it take the last
                // keyframe's value through the wrap. With 8 entries and keyframes at 2 (0.3) and 5
                // (0.7), entries 3–4 get 0.3 and entries 6, 7, 0 and 1 get 0.7.
                case Interpolation.ZeroOrder: {
                    float lastKeyframeVal = 0;
                    do {
                        if (entries[currentIndex].isKeyframe) {
                            lastKeyframeVal = entries[currentIndex].value;
                        } else {
                            entries[currentIndex].value = lastKeyframeVal;
                        }
                        currentIndex++;
                        currentIndex %= entries.Count;
                    } while (currentIndex != firstKeyframeIndex);
                }
                break;
                // Each segment runs from one keyframe to the next, wrapping, and lerps the entries
                // between them. With 8 entries and keyframes at 0 (0) and 4 (1), entries 1–3 get
                // 0.25, 0.5 and 0.75, and entries 5–7 get 0.75, 0.5 and 0.25. A single keyframe
                // forms a segment back to itself, so every entry takes its value.
                case Interpolation.Linear: {
                    do {
                        float firstVal = entries[currentIndex].value;
                        int segmentLength = 0;
                        int nextKeyframeIndex = currentIndex;
                        do {
                            segmentLength++;
                            nextKeyframeIndex++;
                            nextKeyframeIndex %= entries.Count;
                        } while (!entries[nextKeyframeIndex].isKeyframe);
                        float lastVal = entries[nextKeyframeIndex].value;
                        for (int i = 1; i < segmentLength; i++) {
                            float t = (float)i / segmentLength;
                            entries[GetIndex(currentIndex + i)].value = Mathf.Lerp(firstVal, lastVal, t);
                        }
                        currentIndex = nextKeyframeIndex;
                    } while (currentIndex != firstKeyframeIndex);
                }
                break;
                default: {
                    throw new ArgumentOutOfRangeException("Invalid interpolation type!");
                }
            }
        }
    }

    [Serializable]
    public class Entry
    {
        public float value;
        public bool isKeyframe;

        public Entry() { }
        public Entry(Entry source) {
            value = source.value;
            isKeyframe = source.isKeyframe;
        }
        public void Initialize(float value, bool isKeyframe) {
            this.value = value;
            this.isKeyframe = isKeyframe;
        }
    }

    public enum Interpolation
    {
        None,
        ZeroOrder,
        Linear
    }
}

/// <summary>
/// Ordered note entries, each with up to four scale pitches and an awkward value. An approximation
/// in [0,1] picks an entry by position, an awkward value picks by matching the entry's awkward, and
/// EvaluateIndex blends the two using the brain's balance.
/// </summary>
[Serializable]
public class AwkwardSet
{
    public List<Entry> entries;
    public int numberOfScales;
    public int stepsPerScale;

    [NonSerialized] Brain brain;

    /// <summary>
    /// Entries stay null until Initialize or deserialization fills them.
    /// </summary>
    public AwkwardSet() {
        numberOfScales = 1;
        stepsPerScale = 16;
    }

    public AwkwardSet(AwkwardSet source) {
        entries = new List<Entry>();
        numberOfScales = source.numberOfScales;
        stepsPerScale = source.stepsPerScale;
        for (int i = 0; i < source.entries.Count; i++) {
            entries.Add(new Entry(source.entries[i]));
        }
    }

    /// <summary>
    /// Copies only the list container; the Entry objects are shared with the caller's list.
    /// </summary>
    public void Initialize(List<Entry> entries) {
        this.entries = new List<Entry>(entries);
        numberOfScales = 1;
        stepsPerScale = 16;
    }

    public void ConnectBrain(Brain brain) {
        this.brain = brain;
    }

    /// <summary>
    /// The scale changes every stepsPerScale steps and cycles through numberOfScales. With 16 steps
    /// and 2 scales, steps 0–15 use scale 0, steps 16–31 use scale 1, and step 32 returns to 0.
    /// EvaluateAsPitch accepts scale indices 0–3 only.
    /// </summary>
    public int EvaluateScaleIndex(int step) {
        return (step / stepsPerScale) % numberOfScales;
    }

    public float EvaluateAsPitch(float octave, float approximation, float awkward, int step) {
        return EvaluateAsPitch(octave, EvaluateIndex(approximation, awkward), step);
    }

    /// <summary>
    /// Returns the frequency ratio 2^(note/12 + shift), where note is the entry's pitch for the
    /// current scale and shift is octave remapped from 0..1 to -2..2 and rounded. For example, note
    /// 12 with shift 1 gives 4.
    /// </summary>
    public float EvaluateAsPitch(float octave, int index, int step) {
        int scaleIndex = EvaluateScaleIndex(step);
        Entry entry = entries[index];
        float note;
        if (scaleIndex == 0) {
            note = entry.pitch0;
        } else if (scaleIndex == 1) {
            note = entry.pitch1;
        } else if (scaleIndex == 2) {
            note = entry.pitch2;
        } else if (scaleIndex == 3) {
            note = entry.pitch3;
        } else {
            throw new ArgumentOutOfRangeException("Invalid scale!");
        }
        return Mathf.Pow(2, (note / 12) + Mathf.RoundToInt(octave.Remap(0, 1, -2, 2)));
    }

    /// <summary>
    /// Places the index on an extended scale with entries.Count positions per octave: 7 entries,
    /// index 3 and shift -1 give -4.
    /// </summary>
    public float EvaluateAsIndex(float octave, float approximation, float awkward, float balance) {
        return EvaluateIndex(approximation, awkward) + entries.Count * Mathf.RoundToInt(octave.Remap(0, 1, -2, 2));
    }

    public int ApproximationToIndex(float approximation) {
        return Mathf.RoundToInt(approximation.Remap(0, 1, 0, entries.Count - 1));
    }

    public float IndexToAwkward(int index) {
        return entries[index].awkward;
    }

    //Forms a balance between approximation and awkward to determine which note will play
    private int EvaluateIndex(float approximation, float awkward) {
        int bestIndex = 0;
        float bestDistSq = float.MaxValue;
        for (int i = 0; i < entries.Count; i++) {
            // Entry i sits at position i/(Count-1) over 0..1. Both distances are squared and
            // blended by balance, and the first lowest entry wins. With awkward values 0, 1 and
            // 0.15, approximation 0.5, awkward 0.1 and balance 0.5, the scores are 0.13, 0.405 and
            // 0.126, so index 2 wins. A single entry divides 0 by 0; the NaN never compares lower,
            // so index 0 is returned.
            float approximationDistSq = Mathf.Abs(approximation - (float)i / (entries.Count - 1));
            approximationDistSq *= approximationDistSq;
            float awkwardDistSq = Mathf.Abs(awkward - entries[i].awkward);
            awkwardDistSq *= awkwardDistSq;
            float distSq = Mathf.Lerp(approximationDistSq, awkwardDistSq, brain.approximationAwkwardBalance);
            if (distSq < bestDistSq) {
                bestDistSq = distSq;
                bestIndex = i;
            }
        }
        return bestIndex;
    }

    /// <summary>
    /// Pitches are in semitones, one for each of up to four scales, since EvaluateAsPitch divides
    /// them by 12.
    /// </summary>
    [Serializable]
    public class Entry
    {
        public float pitch0;
        public float pitch1;
        public float pitch2;
        public float pitch3;
        public float awkward;

        public Entry() { }

        public Entry(Entry source) {
            pitch0 = source.pitch0;
            pitch1 = source.pitch1;
            pitch2 = source.pitch2;
            pitch3 = source.pitch3;
            awkward = source.awkward;
        }

        public void Initialize(float pitch0, float pitch1, float pitch2, float pitch3, float awkward) {
            this.pitch0 = pitch0;
            this.pitch1 = pitch1;
            this.pitch2 = pitch2;
            this.pitch3 = pitch3;
            this.awkward = awkward;
        }
    }
}
}
