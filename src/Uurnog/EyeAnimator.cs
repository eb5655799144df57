/*
 * Blink timer: a randomly drawn countdown runs down, the eyes count as closed from zero until the
 * countdown passes -closeEyesTime, and then a new interval is drawn. Example: drawing 3 keeps the
 * eyes open for 3 s and closed for 0.2 s.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Uurnog {
    public class EyeAnimator : MonoBehaviour {
        public bool useCurve;
        public Vector2 closeEyesInterval = new Vector2(2f, 4f);
        public AnimationCurve closeEyesIntervalCurve = AnimationCurve.Linear(0f, 2f, 1f, 4f);
        public float closeEyesTime = 0.2f;
        
        private float closeEyesCountdown;

        void Awake() {
            closeEyesCountdown = Randomize();
        }

        void Update() {
            closeEyesCountdown -= Time.deltaTime;

            if(closeEyesCountdown < -closeEyesTime){
                closeEyesCountdown = Randomize();
            }
        }

        public bool IsEyesClosed(){
            return closeEyesCountdown <= 0f;
        }

        private float Randomize(){
            if(useCurve) {
                // The curve is sampled at a uniform random value from 0 to 1, so its outputs are
                // the intervals. The default curve spans the same 2 to 4 as the range.
                return closeEyesIntervalCurve.Evaluate(UnityEngine.Random.value);   
            }

            return UnityEngine.Random.Range(closeEyesInterval.x, closeEyesInterval.y);
        }
    }
}
