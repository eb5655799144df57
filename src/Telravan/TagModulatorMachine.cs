/*
 * Outputs one of two values, depending on whether the tag field reports that the current zone has
 * its music tag.
 */
using UnityEngine;
using Toolbox;
using Uurnog;

namespace Telravan
{
    public class TagModulatorMachine : ModulatorMachineBase
    {
        [Header("Tag")]
        [TagField]
        public TagField tag;
        [FloatField(defaultValue = 0f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfFalse;
        [FloatField(defaultValue = 1f, from = float.MinValue, to = float.MaxValue)]
        public FloatField valueIfTrue;
        [IntField(defaultValue = 0, from = 0, to = 1)]
        public IntField allowPatternMismatch;
        
        public override Color GetColor() 
        {
            return new Color(0.7f, 1f, 0.2f);
        }

        public override string GetDescription()
        {
            return "Returns a value determined by whether the current zone has a specific music tag.";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            // Void evaluations return 0 without querying the tag.
            if (isVoidEvaluation)
            {
                return 0f;
            }
            
            // allowPatternMismatch is stored as 0 or 1 and is turned into the flag passed to the
            // tag check. Both outcome values are read fresh on each call.
            return tag.Evaluate(allowPatternMismatch.Evaluate(step) == 1) ? valueIfTrue.Evaluate(step) : valueIfFalse.Evaluate(step);
        }
    }
}
