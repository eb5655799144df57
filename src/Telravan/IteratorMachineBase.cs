/*
 * Abstract base for the machines that drive playback timing. Each public method reads the current
 * step from musicPlayer and passes it to an abstract hook that a subclass implements. EvaluateStep
 * returns both the next step and the delay before it.
 */
using UnityEngine;

namespace Telravan
{
    public abstract class IteratorMachineBase : MachineBase
    {
        protected IteratorMachineBase()
        {

        }



        /// <summary>
        /// Both outputs come from the subclass; this wrapper only supplies the current step.
        /// </summary>
        public void EvaluateStep(out int nextStep, out float delay)
        {
            OnEvaluateStep(musicPlayer.GetStep(), out nextStep, out delay);
        }

        public float EvaluateMasterVolume()
        {
            return OnEvaluateMasterVolume(musicPlayer.GetStep());
        }

        public bool EvaluateBeat()
        {
            return OnEvaluateBeat(musicPlayer.GetStep());
        }

        public bool EvaluateSignificantBeat()
        {
            return OnEvaluateSignificantBeat(musicPlayer.GetStep());
        }

        public override bool ShowTypeField()
        {
            return true;
        }



        protected abstract void OnEvaluateStep(int step, out int nextStep, out float delay);
        protected abstract bool OnEvaluateBeat(int step);
        protected abstract bool OnEvaluateSignificantBeat(int step);
        protected abstract float  OnEvaluateMasterVolume(int step);
    }
}
