/*
 * Turns running reports into two 0/1 parameters that stay at 1 for a short hold time after each
 * report. IsRunningReport refills the wild or tame countdown, Update drains both countdowns by
 * frame time, and the evaluators report whether each countdown is still above zero. The parameter
 * table is built lazily, and an entry's position is its index.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog
{
    public class SpeedyModulationSource : ModulationSourceBase
    {

        /// <summary>
        /// Hold times in seconds. Each report refills the matching countdown to this value, so with
        /// 0.1 the parameter reads 1 for about a tenth of a second after the last report.
        /// </summary>
        public float wildRunTime = 0.1f;
        public float tameRunTime = 0.1f;

        float wildRunCountdown;
        float tameRunCountdown;

        void Update()
        {
            // Mathf.Max stops each countdown at zero: 0.01 minus a frame of 0.016 becomes 0 rather
            // than negative, so the evaluator's greater-than-zero test turns false.
            wildRunCountdown = Mathf.Max(wildRunCountdown - Time.deltaTime, 0);
            tameRunCountdown = Mathf.Max(tameRunCountdown - Time.deltaTime, 0);
        }

        public override int GetParameterCount()
        {
            return parameters.Length;
        }

        public override string GetParameterName(int parameterIndex)
        {
            return parameters[parameterIndex].name;
        }

        public override float Evaluate(int parameterIndex)
        {
            return parameters[parameterIndex].Evaluate();
        }

        public override void GetParameterRange(int parameterIndex, out float from, out float to)
        {
            Parameter param = parameters[parameterIndex];
            from = param.from;
            to = param.to;
        }

        class Parameter
        {
            public delegate float OnEvaluate();

            public string name;
            public float from;
            public float to;
            OnEvaluate onEvaluate;

            public Parameter(string name, float from, float to, OnEvaluate onEvaluate)
            {
                this.name = name;
                this.from = from;
                this.to = to;

                this.onEvaluate = onEvaluate;
            }


            public float Evaluate()
            {
                // Clamping is a formality here because both evaluators return only 0 or 1, which
                // already lie in the 0–1 range.
                return Mathf.Clamp(onEvaluate(), from, to);
            }
        }

        Parameter[] _parameters;

        Parameter[] parameters
        {
            get
            {
                if(_parameters == null)
                {
                    _parameters = new Parameter[]
                    {
                        new Parameter("Is Running Wild",
                                      0,
                                      1,
                                      EvaluateIsRunningWild),
                    
                        new Parameter("Is Running Tame",
                                      0,
                                      1,
                                      EvaluateIsRunningTame)
                    };
                }

                return _parameters;
            }
        }

        float EvaluateIsRunningWild()
        {
            return wildRunCountdown > 0 ? 1 : 0;
        }

        float EvaluateIsRunningTame()
        {
            return tameRunCountdown > 0 ? 1 : 0;
        }

        /// <summary>
        /// Repeated reports keep refreshing the countdown, so a steady stream of reports holds the
        /// parameter at 1. Wild and tame are tracked separately and can both read 1 at once.
        /// </summary>
        public void IsRunningReport(bool isTame)
        {
            if(isTame)
            {
                tameRunCountdown = tameRunTime;
            }

            else
            {
                wildRunCountdown = wildRunTime;
            }
        }
    }
}
