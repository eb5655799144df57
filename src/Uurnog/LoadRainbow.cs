/*
 * Cycles a Text color through a gradient, looping every 1/speed seconds; t is static, so all
 * instances share one phase.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Uurnog
{
    public class LoadRainbow : MonoBehaviour {
        public Text text;
        private static float t;
       
        public Gradient gradient;
        public float speed = 0.2f;

        void Update(){
            t = Toolbox.MathTools.Repeat(t + Time.deltaTime * speed, 1f);
            this.text.color = this.gradient.Evaluate(t);
        }
    }
}
