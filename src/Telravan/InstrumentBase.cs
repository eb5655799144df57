/*
 * Abstract base for instruments that are driven one step at a time with a pattern. Initialize must
 * run before any subclass uses toneManager, which it fetches through DravaVia.Octopus.GetManager.
 */
using Uurnog;
using UnityEngine;

namespace Telravan
{
    public abstract class InstrumentBase : MonoBehaviour 
    {
        protected ToneManager toneManager;

        public abstract void OnNewPattern();
        public abstract void Step(Pattern pattern, int step, float stepDuration, double dspTime, float masterVolume);

        public virtual void Initialize()
        {
            toneManager = DravaVia.Octopus.GetManager<ToneManager>();
        }

        public virtual void OnStop()
        {
            
        }
    }
}
