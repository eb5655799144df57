/*
 * Reports a grey colour and returns a fresh MonoData from every evaluation, without reading the
 * step or any setting.
 */
using UnityEngine;
using NeuralSequence;

namespace Telravan
{
    public class NullTriggerMachine : TriggerMachineBase
    {
        public override Color GetColor()
        {
            return new Color(0.6f, 0.6f, 0.6f);
        }
        public override string GetDescription()
        {
            return "Never triggers.";
        }
        protected override MonoData OnEvaluate(bool isNewPattern)
        {
            return new MonoData();
        }
    }
}
