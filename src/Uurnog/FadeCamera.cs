/*
 * Drives a full-screen gradient fade on an image effect, with coroutines that fade toward black or
 * back to clear and finish once the fade reaches that end.
 */
using UnityEngine;
using System.Collections;
using FenraRel;
using ZenriLin;

namespace Uurnog
{
    public class FadeCamera : MonoBehaviour
    {
        public ImageEffectFade fadePlayer;
        public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
        public float fadeSpeed = 1.6f;
        public Gradient[] gradients;
        public Blender.Mode blendMode;

        GradientFade _gradientFade;

        GradientFade gradientFade{

            get{
                if(_gradientFade == null){
                    // Created on first use with time 1 and speed 0, so the effect holds at the end
                    // FadeToBlack waits for until a coroutine sets a speed.
                    _gradientFade = new GradientFade(curve, gradients[0], blendMode, layer: 0, addToFront: true);

                    _gradientFade.onReachStart = null;
                    _gradientFade.onReachEnd = null;
                    _gradientFade.time = 1f;
                    _gradientFade.speed = 0f;
                }

                return _gradientFade;
            }
        }

        void Awake()
        {
            gradientFade.Assign(fadePlayer);
        }

        public IEnumerator FadeToBlack()
        {
            gradientFade.speed = fadeSpeed;
            // A random gradient is picked for each fade, so gradients must hold at least one
            // entry.
            gradientFade.gradient = gradients[Random.Range(0, gradients.Length)];

            while(gradientFade.time < 1f)
            {
                yield return null;
            }
        }

        public IEnumerator FadeToClear()
        {
            gradientFade.speed = -fadeSpeed;
            gradientFade.gradient = gradients[Random.Range(0, gradients.Length)];

            while(gradientFade.time > 0f)
            {
                yield return null;
            }
        }
    }

}
