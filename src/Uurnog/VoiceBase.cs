/*
 * Base for pooled voices: a free check, and a volume factor from the main camera's rolloff at the
 * voice's position, or 1 when rolloff is off.
 */
using UnityEngine;

namespace Uurnog
{
    public abstract class VoiceBase : MonoBehaviour
    {
        public bool evaluateRolloff = true;
        private CameraVolumeRolloff cameraVolumeRolloff;
        protected virtual void Awake()
        {
            if(evaluateRolloff)
            {
                // Needs a main camera at Awake when rolloff is on.
                cameraVolumeRolloff = Camera.main.GetComponent<CameraVolumeRolloff>();
            }
        }
        public abstract bool IsFree();
        protected float EvaluateRolloff(CameraVolumeRolloff.Strength strength)
        {
            if(evaluateRolloff)
            {
                return cameraVolumeRolloff.Evaluate(transform.position, strength);
            }
            else
            {
                return 1;
            }
        }
    }
}
