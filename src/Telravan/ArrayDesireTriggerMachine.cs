/*
 * Chooses one of five pattern modules, A to E, by weighted chance and plays it as a short run of
 * triggers. On every step each module's desire grows by its buildup, up to 1. When no module is
 * playing, a hash of the step is rolled against the summed desires to choose one, and that
 * module's desire then drops by its relief. The chosen module waits until its start period lines
 * up, plays its length in steps by cycling through its index, duration and accent arrays, then
 * moves the shared index offset and clears the selection so the next step chooses again. Update
 * draws each module's desire as a bar on the visualizer.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class ArrayDesireTriggerMachine : TriggerMachineBase
    {
        #region Settings
        /// <summary>
        /// Volume is read once, when a module is chosen, and held for that module's whole run.
        /// minIndexOffset and maxIndexOffset bound the shared offset that each finished run moves.
        /// </summary>
        [Header("Settings")]
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField volume;
        [IntField(from = -seedOffsetRange, to = seedOffsetRange, defaultValue = 0)]
        public IntField seedOffset;
        [FloatField(from = -48f, to = 48f, defaultValue = -10f)]
        public FloatField minIndexOffset;
        [FloatField(from = -48f, to = 48f, defaultValue = 10f)]
        public FloatField maxIndexOffset;

        #endregion

        #region A
        /// <summary>
        /// The five lettered groups share one layout: buildup and relief move desire; mod and
        /// modOffset set when a run may start; the arrays hold the values cycled per local step;
        /// length is the run length in steps; offsetIndex and offsetIsAbsolute set how the shared
        /// index offset moves after the run. Only A has a nonzero default buildup, so with default
        /// settings A is the only module ever chosen.
        /// </summary>
        [Header("A")]
        [FloatField(from = 0f, to = 1f, defaultValue = 0.01f)]
        public FloatField aBuildup;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField aRelief;
        [IntField(from = 1, to = 512, defaultValue = 4)]
        public IntField aMod;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField aModOffset;
        [FloatArrayField(from = -48f, to = 48f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField aIndexes;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField aDurations;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, defaultValue = 0.8f, minLength = 1, maxLength = 128)]
        public FloatArrayField aAccents;
        [IntField(from = 1, to = 128, defaultValue = 4)]
        public IntField aLength;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField aOffsetIndex;
        [IntField(from = 0, to = 1, defaultValue = 0)]
        public IntField aOffsetIsAbsolute;
        #endregion

        #region B
        [Header("B")]
        [FloatField(from = 0f, to = 1f, defaultValue = 0f)]
        public FloatField bBuildup;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField bRelief;
        [IntField(from = 1, to = 512, defaultValue = 4)]
        public IntField bMod;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField bModOffset;
        [FloatArrayField(from = -48f, to = 48f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField bIndexes;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField bDurations;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, defaultValue = 0.8f, minLength = 1, maxLength = 128)]
        public FloatArrayField bAccents;
        [IntField(from = 1, to = 128, defaultValue = 4)]
        public IntField bLength;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField bOffsetIndex;
        [IntField(from = 0, to = 1, defaultValue = 0)]
        public IntField bOffsetIsAbsolute;
        #endregion

        #region C
        [Header("C")]
        [FloatField(from = 0f, to = 1f, defaultValue = 0f)]
        public FloatField cBuildup;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField cRelief;
        [IntField(from = 1, to = 512, defaultValue = 4)]
        public IntField cMod;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField cModOffset;
        [FloatArrayField(from = -48f, to = 48f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField cIndexes;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField cDurations;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, defaultValue = 0.8f, minLength = 1, maxLength = 128)]
        public FloatArrayField cAccents;
        [IntField(from = 1, to = 128, defaultValue = 4)]
        public IntField cLength;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField cOffsetIndex;
        [IntField(from = 0, to = 1, defaultValue = 0)]
        public IntField cOffsetIsAbsolute;
        #endregion

        #region D
        [Header("D")]
        [FloatField(from = 0f, to = 1f, defaultValue = 0f)]
        public FloatField dBuildup;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField dRelief;
        [IntField(from = 1, to = 512, defaultValue = 4)]
        public IntField dMod;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField dModOffset;
        [FloatArrayField(from = -48f, to = 48f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField dIndexes;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField dDurations;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, defaultValue = 0.8f, minLength = 1, maxLength = 128)]
        public FloatArrayField dAccents;
        [IntField(from = 1, to = 128, defaultValue = 4)]
        public IntField dLength;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField dOffsetIndex;
        [IntField(from = 0, to = 1, defaultValue = 0)]
        public IntField dOffsetIsAbsolute;
        #endregion

        #region E
        [Header("E")]
        [FloatField(from = 0f, to = 1f, defaultValue = 0f)]
        public FloatField eBuildup;
        [FloatField(from = 0f, to = 1f, defaultValue = 1f)]
        public FloatField eRelief;
        [IntField(from = 1, to = 512, defaultValue = 4)]
        public IntField eMod;
        [IntField(from = 0, to = 512, defaultValue = 0)]
        public IntField eModOffset;
        [FloatArrayField(from = -48f, to = 48f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField eIndexes;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, minLength = 1, maxLength = 128)]
        public FloatArrayField eDurations;
        [FloatArrayField(from = 0f, to = 1f, defaultLength = 1, defaultValue = 0.8f, minLength = 1, maxLength = 128)]
        public FloatArrayField eAccents;
        [IntField(from = 1, to = 128, defaultValue = 4)]
        public IntField eLength;
        [FloatField(from = -48f, to = 48f, defaultValue = 0f)]
        public FloatField eOffsetIndex;
        [IntField(from = 0, to = 1, defaultValue = 0)]
        public IntField eOffsetIsAbsolute;
        #endregion

        #region Internal Data
        /// <summary>
        /// Added to every played index. It is reset to 0 at each new pattern and otherwise changes
        /// only when a run finishes, so a new offset takes effect from the next run.
        /// </summary>
        private float indexOffset;
        /// <summary>
        /// False from selection until the module's start period lines up. The selection is held
        /// while waiting, and those steps return no trigger.
        /// </summary>
        private bool selectedHasBegan;
        /// <summary>
        /// Counts the steps already played in the current run; the run ends when this equals
        /// selectedLength.
        /// </summary>
        private int selectedLocalStep;
        private int selectedLength;
        /// <summary>
        /// The integer settings are read from the chosen module on its selection step, so changes
        /// to mod, modOffset or length during a run apply only to later runs.
        /// </summary>
        private int selectedMod;
        private int selectedModOffset;
        private FloatArrayField selectedIndexes;
        private FloatArrayField selectedDurations;
        private FloatArrayField selectedAccents;
        private float selectedVolume;
        /// <summary>
        /// Built on the first OnEvaluate from the A to E fields. The array order sets both the
        /// order of the selection roll and the visualizer row and color of each module.
        /// </summary>
        private DesireModule[] desireModules;
        /// <summary>
        /// Null between runs; SelectModule sets it and the last step of a run clears it.
        /// </summary>
        private DesireModule selectedModule;

        /// <summary>
        /// Binds one lettered group of fields and keeps its running desire, which starts at 0 and
        /// is held within 0 to 1 by BuildDesire and Relieve.
        /// </summary>
        private class DesireModule
        {
            public DesireModule(string name, FloatField buildup, FloatField relief, IntField mod, IntField modOffset, FloatArrayField indexes, FloatArrayField durations, FloatArrayField accents, IntField length, FloatField offsetIndex, IntField offsetIsAbsolute)
            {
                this.name = name;
                this.buildup = buildup;
                this.relief = relief;
                this.mod = mod;
                this.modOffset = modOffset;
                this.indexes = indexes;
                this.durations = durations;
                this.accents = accents;
                this.length = length;
                this.offsetIndex = offsetIndex;
                this.offsetIsAbsolute = offsetIsAbsolute;
            }


            public string name { get; private set; }
            public float desire { get; private set; }
            private FloatField buildup;
            private FloatField relief;
            private IntField mod;
            private IntField modOffset;
            private FloatArrayField indexes;
            private FloatArrayField durations;
            private FloatArrayField accents;
            private IntField length;
            private FloatField offsetIndex;
            private IntField offsetIsAbsolute;

            /// <summary>
            /// Called on every module on every step, including while another module is playing, so
            /// idle modules keep gaining desire.
            /// </summary>
            public void BuildDesire(int step)
            {
                this.desire = Mathf.Min(this.desire + this.buildup.Evaluate(step), 1f);
            }

            /// <summary>
            /// Applied only to the chosen module, once per selection. For example, desire 0.3 with
            /// relief 0.1 leaves 0.2; with the default relief of 1 the desire drops to 0.
            /// </summary>
            public void Relieve(int step)
            {
                this.desire = Mathf.Max(this.desire - this.relief.Evaluate(step), 0f);
            }

            /// <summary>
            /// The integer settings are evaluated at the selection step. The arrays are handed back
            /// as fields and are evaluated later, one played step at a time.
            /// </summary>
            public void Evaluate(int step, out int mod, out int modOffset, out FloatArrayField indexes, out FloatArrayField durations, out FloatArrayField accents, out int length)
            {
                mod = this.mod.Evaluate(step);
                modOffset = this.modOffset.Evaluate(step);
                indexes = this.indexes;
                durations = this.durations;
                accents = this.accents;
                length = this.length.Evaluate(step);
            }

            /// <summary>
            /// Relative mode (offsetIsAbsolute 0) adds offsetIndex to the current offset; any other
            /// value replaces the offset. Either result is then clamped. Example: offset 8,
            /// offsetIndex 5, range -10 to 10 gives 13 clamped to 10 in relative mode, and 5 in
            /// absolute mode.
            /// </summary>
            public float OffsetIndex(int step, float offset, float clampFrom, float clampTo)
            {
                if (this.offsetIsAbsolute.Evaluate(step) == 0)
                {
                    offset += this.offsetIndex.Evaluate(step);
                }
                else
                {
                    offset = this.offsetIndex.Evaluate(step);
                }

                offset = Mathf.Clamp(offset, clampFrom, clampTo);
                return offset;
            }
        }
        /// <summary>
        /// Matched to modules by array position in Update; the five entries cover the five modules.
        /// </summary>
        private Color32[] visualizerColors = new Color32[]
        {
            new Color32(255, 100, 100, 255),
            new Color32(255, 255, 100, 255),
            new Color32(100, 255, 100, 255),
            new Color32(100, 255, 255, 255),
            new Color32(100, 140, 255, 255)
        };
        #endregion

        public override Color GetColor()
        {
            return new Color(1f, 0.8f, 0.6f);
        }

        public override string GetDescription()
        {
            return "Builds up a desire to trigger in various ways.";
        }

        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            if (isNewPattern)
            {
                this.indexOffset = 0f;
            }

            if (desireModules == null)
            {
                desireModules = new DesireModule[] { new DesireModule("A", aBuildup, aRelief, aMod, aModOffset, aIndexes, aDurations, aAccents, aLength, aOffsetIndex, aOffsetIsAbsolute), new DesireModule("B", bBuildup, bRelief, bMod, bModOffset, bIndexes, bDurations, bAccents, bLength, bOffsetIndex, bOffsetIsAbsolute), new DesireModule("C", cBuildup, cRelief, cMod, cModOffset, cIndexes, cDurations, cAccents, cLength, cOffsetIndex, cOffsetIsAbsolute), new DesireModule("D", dBuildup, dRelief, dMod, dModOffset, dIndexes, dDurations, dAccents, dLength, dOffsetIndex, dOffsetIsAbsolute), new DesireModule("E", eBuildup, eRelief, eMod, eModOffset, eIndexes, eDurations, eAccents, eLength, eOffsetIndex, eOffsetIsAbsolute) };
            }

            // The total is summed after this step's buildup, so a module can be chosen on the same
            // step its desire first rises above 0.
            float totalDesire = 0f;

            for (int i = 0; i < desireModules.Length; i++)
            {
                desireModules[i].BuildDesire(step);
                totalDesire += desireModules[i].desire;
            }

            // Rolling happens only between runs. A chosen module is kept while it waits for its
            // start, so no new roll occurs until its run completes.
            if (selectedModule == null)
            {
                if (!SelectModule(totalDesire))
                {
                    // No module was selected because no module wanted to play
                    return default(MonoData);
                }
                // A module was selected, figure out which step to look for
                selectedHasBegan = false;
                selectedModule.Evaluate(step, out selectedMod, out selectedModOffset, out selectedIndexes, out selectedDurations, out selectedAccents, out selectedLength);
                selectedLocalStep = 0;
                selectedVolume = volume.Evaluate(step);
            }

            // Once set, selectedHasBegan stays true for the rest of the run, so the later steps
            // play back to back whatever their alignment.
            if (!selectedHasBegan)
            {
                // Desired module has not begun, find out if it should begin this step
                selectedHasBegan = Toolbox.MathTools.Repeat(step - selectedModOffset, selectedMod) == 0;
            }

            if (!selectedHasBegan)
            {
                return default(MonoData);
            }

            // Build and return the data for this step
            MonoData data = new MonoData();
            // Each array wraps by its own length, so arrays of different lengths drift against
            // each other. Example: with 3 indexes, local steps 0 to 3 read indexes 0, 1, 2, 0.
            data.index = selectedIndexes.Evaluate(selectedLocalStep % selectedIndexes.GetLength()) + indexOffset;
            data.duration = selectedDurations.Evaluate(selectedLocalStep % selectedDurations.GetLength());
            data.accent = selectedAccents.Evaluate(selectedLocalStep % selectedAccents.GetLength());
            data.volume = selectedVolume;
            selectedLocalStep++;

            // Example: a run of length 4 plays local steps 0 to 3, and the increment after step 3
            // reaches 4. The offset then moves for later runs, and the cleared selection makes the
            // next call roll again.
            if (selectedLocalStep == selectedLength)
            {
                indexOffset = selectedModule.OffsetIndex(step, indexOffset, minIndexOffset.Evaluate(step), maxIndexOffset.Evaluate(step));
                selectedModule = null;
            }

            return data;
        }

        // Selects a module from the totalDesire and assigns it to selectedModule
        // Returns if a module was selected
        private bool SelectModule(float totalDesire)
        {
            // A zero total means every desire is 0. Returning false leaves selectedModule null, so
            // the caller tries again on the next step.
            if (totalDesire == 0f)
            {
                return false;
            }
            // InverseLerp maps the hash from the signed 32-bit range onto 0 to 1, clamped. Scaling
            // by totalDesire then gives a roll from 0 to totalDesire, taken from a hash of step
            // minus seedOffset rather than from a random generator.
            float roll = Mathf.InverseLerp(-Mathf.Pow(2f, 31f), Mathf.Pow(2f, 31f), HashTools.JenkinsHash(step - seedOffset.Evaluate(step))) * totalDesire;
            float localTotal = 0f;
            selectedModule = null;
            // Walks a running sum over every module but the last, which catches any roll beyond
            // the others. Example: desires 0.5, 0.2, 0, 0, 0.3 sum to 1.0. A roll of 0.6 passes A
            // at 0.5 and stops at B at 0.7; a roll of 0.9 passes all four at 0.7 and falls to E.
            for (int i = 0; i < desireModules.Length - 1; i++)
            {
                localTotal += desireModules[i].desire;
                if (roll <= localTotal)
                {
                    selectedModule = desireModules[i];
                    break;
                }
            }

            if (selectedModule == null)
            {
                selectedModule = desireModules[desireModules.Length - 1];
            }

            // Relief is applied when the module is chosen, not when its run ends.
            selectedModule.Relieve(step);

            return true;
        }

        /// <summary>
        /// Draws a 25-column image with one row per module, in array order. Column j is filled when
        /// that module's desire exceeds j/25; for example, desire 0.5 fills columns 0 to 12.
        /// Returns early until OnEvaluate has built the modules.
        /// </summary>
        public override void Update(bool uiChanged)
        {
            if (desireModules == null)
            {
                return;
            }

            Texture2D texture = musicManager.visualizer;

            // The texture is resized only when its size differs, so the steady-state path just
            // rewrites pixels.
            if (texture.width != 25 || texture.height != desireModules.Length)
            {
                texture.Resize(25, desireModules.Length);
            }

            Color32[] buffer = texture.GetPixels32();
            int index = 0;
            for (int i = 0; i < desireModules.Length; i++)
            {
                for (int j = 0; j < 25; j++)
                {
                    float t = j / 25f;

                    if (desireModules[i].desire > t)
                    {
                        buffer[index] = visualizerColors[i];
                    }
                    else
                    {
                        buffer[index] = new Color32(0, 0, 0, 0);
                    }
                    index++;
                }
            }

            texture.SetPixels32(buffer);
            texture.Apply();
        }
    }
}
