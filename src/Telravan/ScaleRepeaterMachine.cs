/*
 * Maps a possibly fractional scale index to a frequency ratio, using one of sixteen editable
 * scales that repeats up and down past its ends. PlaySetup gathers the scale fields into an array.
 * On each new step, OnEvaluate caches that step's settings and copies the selected scale into a
 * list. GetNoteFromIndex reads this cached state to find a note, and OnEvaluate blends and
 * converts the result, so all calls within one step share the same cached values.
 */
using System.Collections.Generic;

namespace Telravan
{
    public class ScaleRepeaterMachine : ScaleMachineBase
    {
        [UnityEngine.Header("Settings")]
        [IntField(defaultValue = 12, from = 2, to = 48)]
        public IntField notesInScale;

        #region scaleFields
        [UnityEngine.Header("Scale")]
        [IntField(defaultValue = 0, from = 0, to = 15)]
        public IntField selectedScale;

        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale0;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale1;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale2;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale3;

        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale4;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale5;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale6;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale7;

        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale8;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale9;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale10;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale11;

        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale12;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale13;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale14;
        [FloatArrayField(defaultLength = 1, minLength = 1, maxLength = 32, defaultValue = 0f, from = -scaleRange, to = scaleRange)]
        public FloatArrayField scale15;

        /// <summary>
        /// Filled by PlaySetup, so OnEvaluate depends on PlaySetup having run first.
        /// </summary>
        private FloatArrayField[] scales;
        #endregion

        [UnityEngine.Header("Shift & Rotate")]
        [IntField(defaultValue = 0, from = -24, to = 24)]
        public IntField rotate;
        [IntField(defaultValue = 0, from = -24, to = 24)]
        public IntField shift;
        [FloatField(defaultValue = 0, from = -24f, to = 24f)]
        public FloatField transpose;

        [UnityEngine.Header("Repeat")]
        /// <summary>
        /// Controls how much to move the scale when repeating downwards.
        /// </summary>
        [FloatField(defaultValue = -12, from = -24f, to = 24f)]
        public FloatField repeatDown;
        /// <summary>
        /// Controls how much to move the scale when repeating upwards.
        /// </summary>
        [FloatField(defaultValue = 12, from = -24f, to = 24f)]
        public FloatField repeatUp;

        /// <summary>
        /// Per-step copies of the matching fields, refreshed only when OnEvaluate sees a new step.
        /// </summary>
        private float repeatDownEvaluated;
        private float repeatUpEvaluated;

        private int notesInScaleEvaluated;
        private int rotateEvaluated;
        private int shiftEvaluated;

        /// <summary>
        /// Holds the selected scale's values for the current step; every GetNoteFromIndex call
        /// reuses it until the next step.
        /// </summary>
        private List<float> scale = new List<float>();

        public override UnityEngine.Color GetColor()
        {
            return new UnityEngine.Color(1f, 0.5f, 0.8f);
        }
        public override string GetDescription()
        {
            return "Contains a number of scales that are automatically repeated.";
        }
        public override void PlaySetup()
        {
            base.PlaySetup();

            this.scales = new FloatArrayField[] { scale0, scale1, scale2, scale3, scale4, scale5, scale6, scale7, scale8, scale9, scale10, scale11, scale12, scale13, scale14, scale15 };
        }
        protected override float OnEvaluate(float index, bool isNewStep, bool isNewPattern)
        {
            // Transpose is not cached here, because GetNoteFromIndex evaluates it on every call.
            if (isNewStep)
            {
                repeatDownEvaluated = repeatDown.Evaluate(step);
                repeatUpEvaluated = repeatUp.Evaluate(step);

                notesInScaleEvaluated = notesInScale.Evaluate(step);
                rotateEvaluated = rotate.Evaluate(step);
                shiftEvaluated = shift.Evaluate(step);

                FloatArrayField ff = this.scales[selectedScale.Evaluate(step)];
                this.scale.Clear();
                for (int j = 0; j < ff.GetLength(); j++)
                    this.scale.Add(ff.Evaluate(j));
            }

            // A fractional index lies between two scale notes, so both are looked up and blended
            // using a weight from Toolbox.MathTools.Repeat(index, 1); for a whole index, both
            // lookups give the same note.
            float note1 = GetNoteFromIndex(UnityEngine.Mathf.FloorToInt(index));
            float note2 = GetNoteFromIndex(UnityEngine.Mathf.CeilToInt(index));

            // The blended note is divided by notesInScale and used as a power of two: note 12 with
            // 12 notes gives 2^1 = 2, and note 7 gives about 1.498.
            return UnityEngine.Mathf.Pow(2, UnityEngine.Mathf.Lerp(note1, note2, Toolbox.MathTools.Repeat(index, 1)) / notesInScaleEvaluated);
        }

        private float GetNoteFromIndex(int index)
        {
            // Both rotate and shift move which scale entry is read, but only shift also enters
            // repeatStep below, so rotate reorders the notes without changing the repetition.
            int noteIndex = Toolbox.MathTools.Repeat(index + rotateEvaluated + shiftEvaluated, scale.Count);
            // Counts how many whole copies of the scale lie between index + shift and the first
            // copy: with 3 notes, index 4 gives 1 and index -1 gives -1.
            float repeatStep = UnityEngine.Mathf.FloorToInt(((float)(index + shiftEvaluated)) / scale.Count);
            if (repeatStep != 0)
                repeatStep *= repeatStep < 0 ? -repeatDownEvaluated : repeatUpEvaluated;

            // With scale [0, 4, 7], no shift and the default repeats, index 4 wraps to entry 1 and
            // returns 4 + 12 + transpose.
            return scale[noteIndex] + repeatStep + transpose.Evaluate(step);
        }
    }
}
