/*
 * Steps through two user-set arrays to offset each sounding note's index and accent, like an
 * arpeggio. Each note with nonzero duration and volume advances an index counter and an accent
 * counter, and each counter wraps at its own array's length, so arrays of different lengths drift
 * against each other. Both counters restart at the start of each pattern, and a reset rule can
 * force them back to entry 0 on chosen steps.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class ArpeggiatorMachine : MonoManipulatorBase
    {
        [Header("Reset")]
        [IntField(defaultValue = 1, from = 1, to = 1024)]
        public IntField resetMod;
        [IntField(defaultValue = 0, from = 0, to = 1024)]
        public IntField resetOffset;
        [ChanceField(defaultChance = 0f)]
        public ChanceField resetChance;
        
        [Header("Indexes")]
        [CombinerField(defaultMode = CombinerField.Mode.Add, clampFrom = -48f, clampTo = 48f)]
        public CombinerField indexCombiner;
        [FloatArrayField(defaultLength = 4, minLength = 1, maxLength = 32, defaultValue = 0f, from = -48f, to = 48f)]
        public FloatArrayField indexes;
        
        [Header("Accents")]
        [CombinerField(defaultMode = CombinerField.Mode.Multiply, clampFrom = 0f, clampTo = 1f)]
        public CombinerField accentCombiner;
        [FloatArrayField(defaultLength = 4, minLength = 1, maxLength = 32, defaultValue = 1f, from = 0f, to = 1f)]
        public FloatArrayField accents;
        
        /// <summary>
        /// These start at -1 so the first increment lands on entry 0; with 4 indexes, five notes
        /// use entries 0, 1, 2, 3 and then 0 again.
        /// </summary>
        private int indexIteration = -1;
        private int accentIteration = -1;

        public override Color GetColor() 
        {
            return new Color(0.35f, 0.45f, 1f);
        }

        public override string GetDescription()
        {
            return "An arpeggiator. Resets every new pattern.";
        }

        protected override MonoData OnEvaluate(MonoData data, bool isNewPattern) 
        {
            if (isNewPattern)
            {
                indexIteration = -1;
                accentIteration = -1;
            }
            
            // Rests return unchanged and do not advance the counters, so silent steps don't use up
            // arpeggio entries.
            if ((data.duration == 0f) || (data.volume == 0f))
            {
                return data;
            }
            
            indexIteration++;
            indexIteration %= indexes.GetLength();
            
            accentIteration++;
            accentIteration %= accents.GetLength();
            
            // The reset test runs after the increment, so on a matching step the note itself
            // already plays entry 0.
            if (MathTools.Repeat(step - resetOffset.Evaluate(step), resetMod.Evaluate(step)) == 0)
            {
                if (resetChance.Evaluate(step))
                {
                    indexIteration = 0;
                    accentIteration = 0;
                }
            }
            
            data.index = indexCombiner.Evaluate(data.index, indexes.Evaluate(indexIteration));
            data.accent = accentCombiner.Evaluate(data.accent, accents.Evaluate(accentIteration));

            return data;
        }
    }
}
