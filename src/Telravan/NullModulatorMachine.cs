/*
 * A modulator that outputs 0 for any step, pattern or evaluation type; it has no fields to
 * configure.
 */
using UnityEngine;
using Toolbox;

namespace Telravan
{
    public class NullModulatorMachine : ModulatorMachineBase
    {        
        public override Color GetColor() 
        {
            return new Color(0.6f, 0.6f, 0.6f);
        }

        public override string GetDescription()
        {
            return "Returns 0";
        }

        protected override float OnEvaluate(bool isNewStep, bool isNewPattern, bool isVoidEvaluation) 
        {
            return 0f;
        }
    }
}
