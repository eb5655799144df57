/*
 * Folds six modulation sources, A to F, into one value, after combining each with its own
 * constant. Stage X is combineX(sourceX, valueX). The stages are chained left to right through ab,
 * bc, cd, de and ef, so the result is ef(de(cd(bc(ab(A, B), C), D), E), F). The chain runs once
 * per step, and its result is cached for all later evaluations in that step, void ones included.
 */
using UnityEngine;
using Toolbox;
using Uurnog;
using DravaVia;

namespace Telravan
{
    public class MassRelayModulatorMachine : ModulatorMachineBase
    {
        /// <summary>
        /// Holds the current step's result; it stays 0 until the first new step is evaluated.
        /// </summary>
        private float cachedValue = 0f;
        
        [Header("A")]
        [ModulationSourceField]
        public ModulationSourceField sourceA;
        /// <summary>
        /// The float.MinValue to float.MaxValue bounds on these fields and combiners leave values
        /// effectively unclamped.
        /// </summary>
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueA;
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Multiply)]
        public CombinerField combineA;
        /// <summary>
        /// Each link combiner joins the running result on its left with the next stage on its
        /// right. Links default to Add, while stage combiners default to Multiply.
        /// </summary>
        [Header("B")]
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Add)]
        public CombinerField ab;
        [ModulationSourceField]
        public ModulationSourceField sourceB;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueB;
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Multiply)]
        public CombinerField combineB;
        [Header("C")]
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Add)]
        public CombinerField bc;
        [ModulationSourceField]
        public ModulationSourceField sourceC;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueC;
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Multiply)]
        public CombinerField combineC;
        [Header("D")]
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Add)]
        public CombinerField cd;
        [ModulationSourceField]
        public ModulationSourceField sourceD;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueD;
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Multiply)]
        public CombinerField combineD;
        [Header("E")]
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Add)]
        public CombinerField de;
        [ModulationSourceField]
        public ModulationSourceField sourceE;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueE;
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Multiply)]
        public CombinerField combineE;
        [Header("F")]
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Add)]
        public CombinerField ef;
        [ModulationSourceField]
        public ModulationSourceField sourceF;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueF;
        [CombinerField(clampFrom = float.MinValue, clampTo = float.MaxValue, defaultMode = CombinerField.Mode.Multiply)]
        public CombinerField combineF;

        public override Color GetColor() 
        {
            return new Color(1f, 1f, 0.85f);
        }

        public override string GetDescription()
        {
            return "Combines a lot of modulation sources into a single value.";
        }

        /// <summary>
        /// Void evaluations get no special handling and receive the cached value.
        /// </summary>
        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            // Sources are read only on a new step, so repeated evaluations within one step see the
            // same value even if a source changes in the meantime.
            if (isNewStep == false)
            {
                return cachedValue;
            }
            
            // With default modes and every value set to 1, source readings of 0.2, 0.5 and four
            // zeros give 0.7.
            cachedValue = combineA.Evaluate(sourceA.Evaluate(), valueA.Evaluate(step));
            cachedValue = ab.Evaluate(cachedValue, combineB.Evaluate(sourceB.Evaluate(), valueB.Evaluate(step)));
            cachedValue = bc.Evaluate(cachedValue, combineC.Evaluate(sourceC.Evaluate(), valueC.Evaluate(step)));
            cachedValue = cd.Evaluate(cachedValue, combineD.Evaluate(sourceD.Evaluate(), valueD.Evaluate(step)));
            cachedValue = de.Evaluate(cachedValue, combineE.Evaluate(sourceE.Evaluate(), valueE.Evaluate(step)));
            cachedValue = ef.Evaluate(cachedValue, combineF.Evaluate(sourceF.Evaluate(), valueF.Evaluate(step)));
            return cachedValue;
        }
    }
}
