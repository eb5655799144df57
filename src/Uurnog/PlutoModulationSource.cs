/*
 * Exposes a fixed list of named float parameters, each with a range, that read the state of the
 * single Pluto in the current zone, plus one-shot action flags that OnPlutoAction sets. Evaluate
 * looks up the Pluto and hands it to the indexed Parameter, whose delegate computes a raw value
 * that is then clamped to that parameter's range. An action flag stays raised from the moment it
 * is reported until OnPlay or OnEndStep clears the whole flag array. Awake must run before
 * anything else, because it fetches the mode manager and allocates the flag array.
 */
using UnityEngine;
using System.Linq;
using DravaVia;

namespace Uurnog
{
    public class PlutoModulationSource : ModulationSourceBase
    {

        /// <summary>
        /// Each member's integer value is an index into actionArray, so enum order and flag
        /// positions line up; adding a member grows the array automatically in Awake.
        /// </summary>
        public enum PlutoAction
        {
            ExtractItem,
            Shoot,
            Explosion,
            FinalExplosion,
        }
        
        /// <summary>
        /// One flag per PlutoAction. OnPlutoAction sets it, ClearActionArray resets it, and the
        /// action parameters report 1 while it is set.
        /// </summary>
        bool[] actionArray;

        ModeManager modeManager;
        
        /// <summary>
        /// Sizes the flag array from the number of enum names, so the four actions give four flags.
        /// OnPlutoAction, OnPlay and OnEndStep index into this array and rely on Awake having run
        /// first.
        /// </summary>
        void Awake()
        {
            modeManager = Octopus.GetManager<ModeManager>();

            actionArray = new bool[System.Enum.GetNames(typeof(PlutoAction)).Length];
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
        /// Counts as "no Pluto" unless exactly one Pluto spawnable is in the current zone. Zero
        /// matches and two matches both pass null, and each Parameter decides what null means.
        /// </summary>
        public override float Evaluate(int parameterIndex)
        {
            var list = modeManager.currentZone.GetSpawnablesByType(typeof(Pluto));

            Pluto pluto = null;
            if(list.Count == 1)
            {
                pluto = (Pluto)list[0];
            }

            return parameters[parameterIndex].Evaluate(pluto, modeManager);
        }

        /// <summary>
        /// The range reported here is the same one Parameter.Evaluate clamps to, so consumers can
        /// normalise results against it.
        /// </summary>
        public override void GetParameterRange(int parameterIndex, out float from, out float to)
        {
            Parameter param = parameters[parameterIndex];
            from = param.from;
            to = param.to;
        }

        /// <summary>
        /// Pairs a display name and range with a delegate that reads one value from a Pluto. An
        /// optional fallback value covers the times when there is no Pluto to read.
        /// </summary>
        class Parameter
        {
            public delegate float OnEvaluate(Pluto pluto);

            public string name;
            public float from;
            public float to;

            /// <summary>
            /// True only when built with the five-argument constructor. It decides whether Evaluate
            /// checks for a missing Pluto before calling the delegate.
            /// </summary>
            bool useNoPlutoValue;
            float noPlutoValue;
            OnEvaluate onEvaluate;

            public Parameter(string name, float from, float to, OnEvaluate onEvaluate, float noPlutoValue)
            {
                this.name = name;
                this.from = from;
                this.to = to;

                this.noPlutoValue = noPlutoValue;

                this.onEvaluate = onEvaluate;

                useNoPlutoValue = true;
            }


            /// <summary>
            /// Without a fallback the delegate is called even when pluto is null. That suits only
            /// delegates that do not touch the Pluto, such as the action-flag entries.
            /// </summary>
            public Parameter(string name, float from, float to, OnEvaluate onEvaluate)
            {
                this.name = name;
                this.from = from;
                this.to = to;

                this.onEvaluate = onEvaluate;

                useNoPlutoValue = false;
            }


            /// <summary>
            /// With a fallback, a null Pluto or a mode change returns the fallback value unclamped.
            /// Otherwise the delegate's result is clamped: an X velocity of 15 becomes 10, and a
            /// health ratio of 0.5 passes through unchanged.
            /// </summary>
            public float Evaluate(Pluto pluto, ModeManager modeManager)
            {
                if(useNoPlutoValue)
                {
                    if((pluto == null) || (modeManager.IsChangingModeOrExiting()))
                    {
                        return noPlutoValue;
                    }
                }
                return Mathf.Clamp(onEvaluate(pluto), from, to);
            }
        }

        Parameter[] _parameters;

        /// <summary>
        /// Builds the table on first access so the lambdas can capture this instance's actionArray
        /// and IsDamaged. An entry's position in the array is its parameter index, so reordering or
        /// inserting entries shifts the indices callers use.
        /// </summary>
        Parameter[] parameters
        {
            get
            {
                if(_parameters == null)
                {
                    // Health is current over starting health, so 30 of 120 gives 0.25. The
                    // damaged-state entries read 1 only while the Pluto is in the Damaged state
                    // and damagedState matches; Falure/Shutdown reads 1 for either of two
                    // sub-states.
                    _parameters = new Parameter[]
                    {
                        new Parameter("Pluto Exists",
                                      0,
                                      1,
                                      (pluto) => { return 1; },
                                      0),
                    
                        new Parameter("X Velocity",
                                      -10f,
                                      10f,
                                      (pluto) => { return pluto.rigidbody2D.velocity.x; },
                                      0),

                        new Parameter("Y Velocity",
                                      -10f,
                                      10f,
                                      (pluto) => { return pluto.rigidbody2D.velocity.y; },
                                      0),

                        new Parameter("On Extract Item",
                                      0,
                                      1,
                                      (pluto) => { return actionArray[(int)PlutoAction.ExtractItem] ? 1 : 0; }),

                        new Parameter("On Shoot",
                                      0,
                                      1,
                                      (pluto) => { return actionArray[(int)PlutoAction.Shoot] ? 1 : 0; }),

                        new Parameter("On Explosion",
                                      0,
                                      1,
                                      (pluto) => { return actionArray[(int)PlutoAction.Explosion] ? 1 : 0; }),

                        new Parameter("Final Explosion",
                                      0,
                                      1,
                                      (pluto) => { return actionArray[(int)PlutoAction.FinalExplosion] ? 1 : 0; }),

                        new Parameter("Shield Active",
                                      0,
                                      1,
                                      (pluto) => { return pluto.shieldIsActive ? 1 : 0; },
                                      0),

                        new Parameter("Health",
                                      0,
                                      1,
                                      (pluto) => { return (float) pluto.health / (float) pluto.startHealth; },
                                      0),

                        new Parameter("Initialization",
                                      0,
                                      1,
                                      (pluto) => { return (pluto.GetCurrentState() == Pluto.State.Initialization) ? 1 : 0; },
                                      0),

                        new Parameter("Stalking",
                                      0,
                                      1,
                                      (pluto) => { return (pluto.GetCurrentState() == Pluto.State.Stalk) ? 1 : 0; },
                                      0),

                        new Parameter("Extracting",
                                      0,
                                      1,
                                      (pluto) => { return pluto.IsExtracting() ? 1 : 0; },
                                      0),

                        new Parameter("Extract State",
                                      0,
                                      1,
                                      (pluto) => { return (pluto.GetCurrentState() == Pluto.State.Extract) ? 1 : 0; },
                                      0),

                        new Parameter("Attacking",
                                      0,
                                      1,
                                      (pluto) => { return pluto.IsAttacking() ? 1 : 0; },
                                      0),

                        new Parameter("Attack State",
                                      0,
                                      1,
                                      (pluto) => { return (pluto.GetCurrentState() == Pluto.State.Attack) ? 1 : 0; },
                                      0),

                        new Parameter("Shield Shutdown",
                                      0,
                                      1,
                                      (pluto) => { return (pluto.GetCurrentState() == Pluto.State.ShutdownShield) ? 1 : 0; },
                                      0),

                        new Parameter("Damaged",
                                      0,
                                      1,
                                      (pluto) => { return IsDamaged(pluto) ? 1 : 0; },
                                      0),

                        new Parameter("Winning",
                                      0,
                                      1,
                                      (pluto) => { return (pluto.GetCurrentState() == Pluto.State.WinPosition) ? 1 : 0; },
                                      0),

                        new Parameter("Thruster Failure",
                                      0,
                                      1,
                                      (pluto) => { return (IsDamaged(pluto) && (pluto.damagedState == Pluto.DamagedState.ThrusterFailure)) ? 1 : 0; },
                                      0),
                        
                        new Parameter("Engine Shutdown",
                                      0,
                                      1,
                                      (pluto) => { return (IsDamaged(pluto) && (pluto.damagedState == Pluto.DamagedState.EngineShutdown)) ? 1 : 0; },
                                      0),
                        
                        new Parameter("Falure/Shutdown",
                                      0,
                                      1,
                                      (pluto) => { return (IsDamaged(pluto) && (pluto.damagedState == Pluto.DamagedState.ThrusterFailure || pluto.damagedState == Pluto.DamagedState.EngineShutdown)) ? 1 : 0; },
                                      0),
                        
                        new Parameter("Explosion",
                                      0,
                                      1,
                                      (pluto) => { return (IsDamaged(pluto) && (pluto.damagedState == Pluto.DamagedState.Explosion)) ? 1 : 0; },
                                      0),
                        
                        new Parameter("Activate Shield",
                                      0,
                                      1,
                                      (pluto) => { return (IsDamaged(pluto) && (pluto.damagedState == Pluto.DamagedState.ActivateShield)) ? 1 : 0; },
                                      0),
                        
                        new Parameter("Activate Shield",
                                      0,
                                      1,
                                      (pluto) => { return (IsDamaged(pluto) && (pluto.damagedState == Pluto.DamagedState.Restart)) ? 1 : 0; },
                                      0)
                        
                    };
                }

                return _parameters;
            }
        }
        
        /// <summary>
        /// The damaged-state parameters require this check to hold before they compare
        /// damagedState, so a leftover damagedState outside the Damaged state reads 0.
        /// </summary>
        bool IsDamaged(Pluto pluto)
        {
            return pluto.GetCurrentState() == Pluto.State.Damaged;
        }

        /// <summary>
        /// Setting a flag is idempotent: reporting the same action twice in one step still reads 1,
        /// and the flag stays set until the next clear.
        /// </summary>
        public void OnPlutoAction(PlutoAction plutoAction)
        {
            actionArray[(int)plutoAction] = true;
        }

        /// <summary>
        /// Clears at playback start so actions reported before play do not show in the first step.
        /// </summary>
        public override void OnPlay()
        {
            ClearActionArray();
        }

        /// <summary>
        /// Clears after each step, so a reported action reads 1 until the step in which it was
        /// reported ends, then 0.
        /// </summary>
        public override void OnEndStep(int step)
        {
            ClearActionArray();
        }

        /// <summary>
        /// Resets every flag in place rather than reallocating, keeping the array sized by Awake.
        /// </summary>
        void ClearActionArray()
        {
            for(int i = 0; i < actionArray.Length; ++i)
            {
                actionArray[i] = false;
            }
        }
    }
}
