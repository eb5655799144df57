/*
 * Exposes named float parameters that read proximity, distance and module-loss values from the
 * single TheUurnog in the current zone, plus one-shot action flags set through OnUurnogAction.
 * Evaluate looks up the Uurnog and passes it to the indexed Parameter, which returns a fallback
 * when there is none, or otherwise clamps its delegate's result to the declared range. Action
 * flags stay raised until OnPlay or OnEndStep clears them. Awake must run first, because it
 * fetches the mode manager and sizes the flag array.
 */
using UnityEngine;
using System.Linq;
using DravaVia;

namespace Uurnog
{
    public class UurnogModulationSource : ModulationSourceBase
    {
        /// <summary>
        /// Member values index actionArray. The parameter table refers to members by name, so enum
        /// order and table order do not have to match.
        /// </summary>
        public enum UurnogAction
        {
            FireCannon,
            BalloonStarted,
            ModuleExplosion,
            FinalExplosion,
            FireGun
        }
        
        bool[] actionArray;

        ModeManager modeManager;
        
        /// <summary>
        /// Allocates one flag per enum name, so the five actions give five flags. Flag calls before
        /// Awake would find no array.
        /// </summary>
        void Awake()
        {
            modeManager = Octopus.GetManager<ModeManager>();

            actionArray = new bool[System.Enum.GetNames(typeof(UurnogAction)).Length];
        }

        public override int GetParameterCount()
        {
            return parameters.Length;
        }

        public override string GetParameterName(int parameterIndex)
        {
            return parameters[parameterIndex].name;
        }

        /// <summary>
        /// Treats anything other than exactly one TheUurnog spawnable as "no Uurnog" and passes
        /// null, so zero or several matches both fall back.
        /// </summary>
        public override float Evaluate(int parameterIndex)
        {
            var list = modeManager.currentZone.GetSpawnablesByType(typeof(TheUurnog));

            TheUurnog uurnog = null;
            if(list.Count == 1)
            {
                uurnog = (TheUurnog)list[0];
            }

            return parameters[parameterIndex].Evaluate(uurnog, modeManager);
        }

        public override void GetParameterRange(int parameterIndex, out float from, out float to)
        {
            Parameter param = parameters[parameterIndex];
            from = param.from;
            to = param.to;
        }

        class Parameter
        {
            public delegate float OnEvaluate(TheUurnog uurnog);

            public string name;
            public float from;
            public float to;

            bool useNoUurnogValue;
            float noUurnogValue;
            OnEvaluate onEvaluate;

            /// <summary>
            /// Entries built this way return noUurnogValue, without clamping, when the Uurnog is
            /// missing or the mode is changing.
            /// </summary>
            public Parameter(string name, float from, float to, OnEvaluate onEvaluate, float noUurnogValue)
            {
                this.name = name;
                this.from = from;
                this.to = to;

                this.noUurnogValue = noUurnogValue;

                this.onEvaluate = onEvaluate;

                useNoUurnogValue = true;
            }


            /// <summary>
            /// Entries without a fallback call the delegate even with a null Uurnog, which is only
            /// sound for the flag entries that ignore their argument.
            /// </summary>
            public Parameter(string name, float from, float to, OnEvaluate onEvaluate)
            {
                this.name = name;
                this.from = from;
                this.to = to;

                this.onEvaluate = onEvaluate;

                useNoUurnogValue = false;
            }


            /// <summary>
            /// Example: "Player Distance" with no Uurnog returns its fallback of 512. With an
            /// Uurnog at distance 700, the delegate's 700 is clamped to 512.
            /// </summary>
            public float Evaluate(TheUurnog uurnog, ModeManager modeManager)
            {
                if(useNoUurnogValue)
                {
                    if((uurnog == null) || (modeManager.IsChangingModeOrExiting()))
                    {
                        return noUurnogValue;
                    }
                }
                return Mathf.Clamp(onEvaluate(uurnog), from, to);
            }
        }

        Parameter[] _parameters;

        /// <summary>
        /// Built on first access so the flag lambdas can capture actionArray. Array position is the
        /// parameter index that consumers use.
        /// </summary>
        Parameter[] parameters
        {
            get
            {
                if(_parameters == null)
                {
                    // Player Distance maps the -1 value to 512, the top of its range, so -1 reads
                    // the same as the farthest distance. Lost Module Count caps at 100, so 150
                    // lost modules read 100.
                    _parameters = new Parameter[]
                    {
                        new Parameter("Uurnog Exists",
                                      0,
                                      1,
                                      (u) => { return 1; },
                                      0),

                        new Parameter("Minimal Proximity",
                                      0,
                                      1,
                                      (u) => { return u.minimalProximity; },
                                      0),
                        
                        new Parameter("Weak Proximity",
                                      0,
                                      1,
                                      (u) => { return u.weakProximity; },
                                      0),

                        new Parameter("Medium Proximity",
                                      0,
                                      1,
                                      (u) => { return u.mediumProximity; },
                                      0),

                        new Parameter("Strong Proximity",
                                      0,
                                      1,
                                      (u) => { return u.strongProximity; },
                                      0),

                        new Parameter("Player Distance",
                                      0,
                                      512,
                                      (u) => { return u.playerDistance == -1 ? 512 : u.playerDistance; },
                                      512),

                        new Parameter("Lost Module Count",
                                      0,
                                      100,
                                      (u) => { return Mathf.Min(u.lostModuleCount, 100); },
                                      0),

                        new Parameter("On Gun Fire",
                                      0,
                                      1,
                                      (u) => { return actionArray[(int)UurnogAction.FireGun] ? 1 : 0; }),

                        new Parameter("On Fire Cannon",
                                      0,
                                      1,
                                      (u) => { return actionArray[(int)UurnogAction.FireCannon] ? 1 : 0; }),

                        new Parameter("On Balloon Started",
                                      0,
                                      1,
                                      (u) => { return actionArray[(int)UurnogAction.BalloonStarted] ? 1 : 0; }),

                        new Parameter("On Module Explosion",
                                      0,
                                      1,
                                      (u) => { return actionArray[(int)UurnogAction.ModuleExplosion] ? 1 : 0; }),

                        new Parameter("On Final Explosion",
                                      0,
                                      1,
                                      (u) => { return actionArray[(int)UurnogAction.FinalExplosion] ? 1 : 0; }),
                    };
                }

                return _parameters;
            }
        }

        /// <summary>
        /// Idempotent: a second report in the same step leaves the flag at true until it is
        /// cleared.
        /// </summary>
        public void OnUurnogAction(UurnogAction uurnogAction)
        {
            actionArray[(int)uurnogAction] = true;

        }

        public override void OnPlay()
        {
            ClearActionArray();
        }

        /// <summary>
        /// Clears after each step, so an action reads 1 only until the step in which it was
        /// reported ends.
        /// </summary>
        public override void OnEndStep(int step)
        {
            ClearActionArray();
        }

        void ClearActionArray()
        {
            for(int i = 0; i < actionArray.Length; ++i)
            {
                actionArray[i] = false;
            }
        }
    }
}
