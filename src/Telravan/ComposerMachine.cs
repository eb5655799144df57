/*
 * Builds a fixed-length sequence from the building-block arrays and loops it. While compose
 * evaluates to 1, every step rebuilds the sequence. Each array is copied into a buffer, then
 * blocks are formed by drawing one random value from each buffer without putting it back. Each
 * block is padded with empty steps until its start period lines up, and its duration is spread
 * over whole steps. Empty buffers fall back to the default fields. OnEvaluate reads the stored
 * sequence, PlaySetup clears it, and Update redraws the visualizer after each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Toolbox;
using System;

namespace Telravan
{
    public class ComposerMachine : TriggerMachineBase
    {
        #region Settings
        [Header("Settings")]
        [IntField(specialCase = 0, from = 0, to = 1)]
        public IntField compose;
        [IntField(from = 1, to = 512, defaultValue = 32)]
        public IntField sequenceLength;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField sequenceOffset;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField volume;

        [Header("Building Blocks")]
        [FloatArrayField(from = 0f, to = 512f, defaultValue = 0.5f, defaultLength = 0, minLength = 0, maxLength = 64)]
        public FloatArrayField durations;
        [FloatArrayField(from = -48f, to = 48f, defaultValue = 0f, defaultLength = 0, minLength = 0, maxLength = 64)]
        public FloatArrayField indexes;
        [FloatArrayField(from = -48f, to = 48f, defaultValue = 0f, defaultLength = 0, minLength = 0, maxLength = 64)]
        public FloatArrayField offsetIndexes;
        [FloatArrayField(from = 0f, to = 1f, defaultValue = 0.8f, defaultLength = 0, minLength = 0, maxLength = 64)]
        public FloatArrayField accents;
        [IntArrayField(from = 1, to = 512, defaultValue = 4, defaultLength = 0, minLength = 0, maxLength = 64)]
        public IntArrayField startMods;
        [IntArrayField(from = 0, to = 512, defaultValue = 0, defaultLength = 0, minLength = 0, maxLength = 64)]
        public IntArrayField startModOffsets;

        [Header("Defaults")]
        [FloatField(from = 0f, to = 512f, defaultValue = 0.5f)]
        public FloatField defaultDuration;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField defaultIndex;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField defaultOffsetIndex;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField defaultAccent;
        [IntField(from = 1, to = 512, defaultValue = 4)]
        public IntField defaultStartMod;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField defaultStartModOffset;
        #endregion

        #region Internal Data
        private List<MonoData> sequence = new List<MonoData>();
        private List<float> durationBuffer = new List<float>();
        private List<float> indexBuffer = new List<float>();
        private List<float> offsetIndexBuffer = new List<float>();
        private List<float> accentBuffer = new List<float>();
        private List<int> startModBuffer = new List<int>();
        private List<int> startModOffsetBuffer = new List<int>();
        private bool redrawTexture;
        #endregion


        public override Color GetColor()
        {
            return new Color(0.9f, 0.5f, 0.15f);
        }

        public override string GetDescription()
        {
            return "Composes a sequence based on the building block values when Compose is 1, then plays it repeatidly. Note: Durations can go beyond 1.";
        }

        /// <summary>
        /// Clearing the sequence keeps the machine silent until compose next evaluates to 1.
        /// </summary>
        public override void PlaySetup()
        {
            base.PlaySetup();
            sequence.Clear();
        }

        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            // Compose runs on every step where this is 1, each time with a fresh random draw.
            if (compose.Evaluate(step) == 1)
            {
                Compose();
            }

            if (sequence.Count == 0)
            {
                return default(MonoData);
            }

            // The step, shifted by sequenceOffset, is wrapped into the sequence length so the
            // sequence loops.
            return sequence[MathTools.Repeat(step - sequenceOffset.Evaluate(step), sequence.Count)];
        }

        private void Compose()
        {
            //BUILD SEQUENCE

            #region Create Buffer Copies
            indexBuffer.Clear();
            offsetIndexBuffer.Clear();
            accentBuffer.Clear();
            startModBuffer.Clear();
            startModOffsetBuffer.Clear();

            durationBuffer.Clear();

            // Copying into lists lets GetAndRemoveRandom remove entries without touching the
            // fields. Each array value is used at most once per compose; after that, the attribute
            // takes its default value.
            for (int i = 0; i < durations.GetLength(); i++)
            {
                durationBuffer.Add(durations.Evaluate(i));
            }
            for (int i = 0; i < indexes.GetLength(); i++)
            {
                indexBuffer.Add(indexes.Evaluate(i));
            }
            for (int i = 0; i < offsetIndexes.GetLength(); i++)
            {
                offsetIndexBuffer.Add(offsetIndexes.Evaluate(i));
            }
            for (int i = 0; i < accents.GetLength(); i++)
            {
                accentBuffer.Add(accents.Evaluate(i));
            }
            for (int i = 0; i < startMods.GetLength(); i++)
            {
                startModBuffer.Add(startMods.Evaluate(i));
            }
            for (int i = 0; i < startModOffsets.GetLength(); i++)
            {
                startModOffsetBuffer.Add(startModOffsets.Evaluate(i));
            }
            #endregion

            sequence.Clear();
            int targetLength = sequenceLength.Evaluate(step);
            float currentVolume = volume.Evaluate(step);
            // A running transpose added to every later block and clamped to -48 to 48 after each
            // block.
            float localIndexOffset = 0f;

            // Each pass adds at least one entry until the sequence is full: the padding stops at
            // the target length, and the note loop always runs at least once.
            while (sequence.Count < targetLength)
            {
                bool wasDefault;

                // In these draws wasDefault is true when a value was drawn. False means the buffer
                // was empty, and the default field is used instead.
                float duration = GetAndRemoveRandom(durationBuffer, out wasDefault);
                if (!wasDefault)
                {
                    duration = defaultDuration.Evaluate(step);
                }

                float index = GetAndRemoveRandom(indexBuffer, out wasDefault);
                if (!wasDefault)
                {
                    index = defaultIndex.Evaluate(step);
                }

                float offsetIndex = GetAndRemoveRandom(offsetIndexBuffer, out wasDefault);
                if (!wasDefault)
                {
                    offsetIndex = defaultOffsetIndex.Evaluate(step);
                }

                float accent = GetAndRemoveRandom(accentBuffer, out wasDefault);
                if (!wasDefault)
                {
                    accent = defaultAccent.Evaluate(step);
                }

                int startMod = GetAndRemoveRandom(startModBuffer, out wasDefault);
                if (!wasDefault)
                {
                    startMod = defaultStartMod.Evaluate(step);
                }

                int startModOffset = GetAndRemoveRandom(startModOffsetBuffer, out wasDefault);
                if (!wasDefault)
                {
                    startModOffset = defaultStartModOffset.Evaluate(step);
                }

                // Pads with empty steps until the count lines up with startMod and startModOffset,
                // stopping at the target length. Example: startMod 4, offset 0 and 5 entries adds
                // three empty steps, reaching 8.
                while (MathTools.Repeat(sequence.Count - startModOffset, startMod) != 0)
                {
                    if (sequence.Count == targetLength)
                    {
                        break;
                    }
                    sequence.Add(default(MonoData));
                }

                // All steps but the last get duration 1, and the last gets the remainder. Example:
                // 2.5 gives 1, 1, 0.5; 2 gives 1, 1; and 0 gives one step of 0, which Update draws
                // as empty.
                int count = Mathf.Max(Mathf.CeilToInt(duration), 1);
                for (int i = 0; i < count; i++)
                {
                    if (sequence.Count == targetLength)
                    {
                        break;
                    }

                    MonoData data = new MonoData();
                    data.volume = currentVolume;
                    data.index = Mathf.Clamp(index + localIndexOffset, -48f, 48f);
                    data.accent = accent;
                    if (i < count - 1)
                    {
                        data.duration = 1f;
                    }
                    else
                    {
                        data.duration = duration - (count - 1);
                    }
                    sequence.Add(data);
                }

                // The offset is applied after the block is written, so it shifts the following
                // blocks only.
                localIndexOffset += offsetIndex;
                localIndexOffset = Mathf.Clamp(localIndexOffset, -48f, 48f);
            }

            redrawTexture = true;
        }

        /// <summary>
        /// Range with int arguments excludes the upper bound, so any entry can be drawn. success is
        /// false only for an empty list.
        /// </summary>
        private T GetAndRemoveRandom<T>(List<T> list, out bool success)
        {
            if (list.Count == 0)
            {
                success = false;
                return default(T);
            }
            int i = UnityEngine.Random.Range(0, list.Count);
            T data = list[i];
            list.RemoveAt(i);
            success = true;
            return data;
        }

        /// <summary>
        /// Redraws only after Compose. The image has one column per sequence step and 97 rows for
        /// the whole indexes from -48 to 48.
        /// </summary>
        public override void Update(bool uiChanged)
        {
            if (!redrawTexture)
            {
                return;
            }

            redrawTexture = false;

            Texture2D texture = musicManager.visualizer;

            if (sequence.Count == 0)
            {
                texture.Resize(1, 1);
                texture.SetPixel(0, 0, Color.clear);
                texture.Apply();
                return;
            }

            if (texture.width != sequence.Count || texture.height != 97)
            {
                texture.Resize(sequence.Count, 97);
            }

            Color32[] buffer = new Color32[texture.width * texture.height];
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = new Color32(0, 0, 0, 0);
            }

            for (int i = 0; i < sequence.Count; i++)
            {
                // The index is negated, so index 48 lands on row 0 and -48 on row 96, with
                // rounding to the nearest row. Example: index 3.4 maps to row 45.
                int index = Mathf.RoundToInt(-sequence[i].index) + 48;
                byte accent = (byte)Mathf.RoundToInt(sequence[i].accent * 255f);
                // The accent sets red and green at full blue, so a low accent shows deep blue and
                // accent 1 shows white. Steps with duration 0 stay clear.
                Color32 color = sequence[i].duration == 0f ? new Color32(0, 0, 0, 0) : new Color32(accent, accent, 255, 255);
                buffer[i + index * sequence.Count] = color;
            }

            texture.SetPixels32(buffer);
            texture.Apply();
        }
    }
}
