/*
 * Sequencer that advances playback step by step against the audio DSP clock. Initialize collects
 * the instruments and must run before Update does anything. Play sets the start pattern and step,
 * and each Update then processes every step whose due time the DSP clock has passed, scheduling
 * its sound scheduleAhead seconds later and moving stepTime on by the iterator's delay.
 * PatternSearch fills searchStack with the route from the playing pattern to the pattern the
 * current zone asks for, and the step loop pops from it when the playing pattern's exit conditions
 * are met. The beat flags are cleared every frame and set only while a step is processed, so they
 * are meant to be read during Update.
 */
using System.Collections;
using System.Collections.Generic;
using Toolbox;
using UnityEngine;
using DravaVia;
using Uurnog;
using System.Linq;
using System;
using System.Text;

namespace Telravan
{
    public class MusicPlayer : OctopusManagerBase
    {
        private UpdateManager updateManager;
        private ModeManager modeManager;
        private MusicManager musicManager;
        private ModulationManager modulationManager;
        private ToneManager toneManager;

        private Layout layout;
        private Pattern pattern;
        private Pattern lastPattern;
        /// <summary>
        /// Patterns still to switch to along a search route; the top is the first pattern after the
        /// current one.
        /// </summary>
        private Stack<Pattern> searchStack = new Stack<Pattern>();
        private InstrumentBase[] instruments;

        /// <summary>
        /// lastDspTime is the last DSP time seen; accurateDspTime adds unscaled frame time on top
        /// of it between frames where the DSP clock reports no change.
        /// </summary>
        private double lastDspTime;
        private double accurateDspTime;
        /// <summary>
        /// DSP time at which the next step is due.
        /// </summary>
        private double stepTime;
        private int step;

        /// <summary>
        /// Both counters count steps, not frames; the search counter is held at 0 whenever no route
        /// is pending.
        /// </summary>
        private int stepsSincePatternBegan;
        private int stepsSinceSearchBegan;
        private bool isPlaying;

        private StringBuilder searchStringBuilder = new StringBuilder();

        [Header("Time")]
        public float maxDelayTime = 0.5f;
        public float chaseTime = 0.55f;
        public float scheduleAhead = 0.1f;

        [Header("Instruments")]
        public Transform instrumentRoot;

        [Header("Effects")]
        public EffectHandlerSettings[] effectHandlers;

        /// <summary>
        /// Passed to every voice's LimitDecay on Stop.
        /// </summary>
        [Header("Decay")]
        public float stopDecayTime = 3f;

        private bool _beat;
        /// <summary>
        /// Whether or not the current step triggers a beat.
        /// </summary>
        public bool beat
        {
            get
            {
                // Outside Update this logs an error but still returns the stored value.
                if (!updateManager.isUpdate)
                {
                    Debug.LogError("Beat can only be retrieved during Update!");
                }
                return _beat;
            }
        }

        private bool _significantBeat;
        /// <summary>
        /// Whether or not the current step triggers a significant beat.
        /// </summary>
        public bool significantBeat
        {
            get
            {
                if (!updateManager.isUpdate)
                {
                    Debug.LogError("Significant Beat can only be retrieved during Update!");
                }
                return _significantBeat;
            }
        }

        /// <summary>
        /// Scheduled play time (stepTime plus scheduleAhead) of the most recent beat or significant
        /// beat.
        /// </summary>
        public double beatDspTime { get; private set; }
        public double significantBeatDspTime { get; private set; }

        private bool initialized;

        public override void OnAwake()
        {
            
        }

        /// <summary>
        /// Called from MusicManager.Initialize once the layout is set; every child of
        /// instrumentRoot must carry an InstrumentBase.
        /// </summary>
        public void Initialize()
        {
            modeManager = Octopus.GetManager<ModeManager>();
            musicManager = Octopus.GetManager<MusicManager>();
            modulationManager = Octopus.GetManager<ModulationManager>();
            toneManager = Octopus.GetManager<ToneManager>();
            updateManager = Octopus.GetManager<UpdateManager>();

            layout = musicManager.GetLayout();

            instruments = new InstrumentBase[instrumentRoot.childCount];
            for(int i = 0; i < instrumentRoot.childCount; i++)
            {
                Transform transform = instrumentRoot.GetChild(i);
                InstrumentBase instrument = transform.GetComponent<InstrumentBase>();
                instrument.Initialize();
                instruments[i] = instrument;
            }

            initialized = true;
        }

        public void PlayFromStart(bool randomStep, bool preview = false)
        {
            int step = 0;
            if (randomStep)
            {
                // Random.Range with int bounds excludes the upper bound, giving 0 to 9,999,999.
                step = UnityEngine.Random.Range(0, 1000*1000*10);
            }
            Pattern[] patterns = layout.nodes.Where(s => (s as Pattern) != null).Select(s => (Pattern)s).ToArray();
            string startString = "Start";
            if (preview)
            {
                // "Preview Start" is used only in preview and only if exactly one exists;
                // otherwise playback falls back to "Start".
                if (patterns.Where(n => n.name == "Preview Start").Count() == 1)
                {
                    startString = "Preview Start";
                }
            }
            // Playback needs exactly one pattern with the chosen name; with none or several it
            // logs an error and does not play.
            if (patterns.Where(n => n.name == startString).Count() != 1)
            {
                Debug.LogError("Invalid number of start patterns!", this);
                return;
            }
            Play(patterns.Single(s => s.name == startString), step);
        }

        public void PlayFromPattern(Pattern pattern, bool randomStep)
        {
            int step = 0;
            if (randomStep)
            {
                step = UnityEngine.Random.Range(0, 1000 * 1000 * 10);
            }
            Play(pattern, step);
        }

        public void Stop()
        {
            isPlaying = false;
            // The cast assumes every voice is a ToneVoice.
            for (int i = 0; i < toneManager.voices.Length; i++)
            {
                ((ToneVoice)toneManager.voices[i]).LimitDecay(true, stopDecayTime);
            }

            for (int i = 0; i < instruments.Length; i++)
            {
                instruments[i].OnStop();
            }

            modulationManager.OnStop();
        }

        public bool IsPlaying()
        {
            return isPlaying;
        }

        public Pattern GetPlayingPattern()
        {
            if (!isPlaying)
            {
                return null;
            }
            return pattern;
        }

        public int GetStep()
        {
            // -1 signals that nothing is playing.
            if(!isPlaying)
            {
                return -1;
            }
            return step;
        }

        public void PatternSearch()
        {
            if(!isPlaying)
            {
                return;
            }
            // Does nothing while stopped or when the current zone names no pattern.
            string targetName = modeManager.currentZone.GetPattern();
            if (string.IsNullOrEmpty(targetName))
            {
                return;
            }

            // Clearing before the checks below means a failed or redundant search also cancels any
            // route in progress.
            searchStack.Clear();

            int startIndex = layout.nodes.FindIndex(p => p == pattern);
            NodeBase[] potentialTargets = layout.nodes.Where(n => n is Pattern && ((Pattern)n).name == targetName).ToArray();
            // The target name must match exactly one pattern.
            if (potentialTargets.Length != 1)
            {
                Debug.LogError("Pattern search failed! No or too many patterns named " + targetName + " exists.");
                return;
            }
            Pattern targetPattern = (Pattern)potentialTargets[0];
            int targetIndex = layout.nodes.FindIndex(p => p == targetPattern);

            if(pattern==targetPattern)
            {
                Debug.Log("Pattern search: " + pattern.name + " -> " + targetPattern.name); 
                return;
            }

            // Dijkstra runs from the playing pattern's node index; an infinite distance means the
            // target cannot be reached.
            Dijkstra dijkstra = layout.GetSearchPath(startIndex);
            if (dijkstra.dist[targetIndex] == float.PositiveInfinity)
            {
                Debug.LogError("Pattern search failed! No possible path exists.");
                return;
            }

            searchStringBuilder.Length = 0;
            int u = targetIndex;
            // Walks predecessors from the target back to the start, pushing only patterns, so
            // connectors on the route are skipped and the pattern nearest the start ends on top.
            // For the route Start(0) → C(3) → A(5), A is pushed, then C, and the walk stops at 0,
            // so C is popped first. The do-while relies on the target differing from the start,
            // which the check above guarantees.
            do
            {
                NodeBase nodeBase = layout.nodes[u];
                Pattern pattern = nodeBase as Pattern;
                if (pattern!=null)
                {
                    searchStack.Push(pattern);
                    // Inserting at the front builds the log text in forward route order.
                    searchStringBuilder.Insert(0, " -> " + pattern.name);
                }
                u = dijkstra.path[u];
            } while (u != startIndex);
            // this.pattern is needed because the local pattern in the loop shadows the field.
            searchStringBuilder.Insert(0, "Pattern Search: " + this.pattern.name);
            Debug.Log(searchStringBuilder.ToString());
        }

        private void Play(Pattern pattern, int startStep)
        {
            isPlaying = true;
            // Rounds down to a multiple of enterQuantize; for example, 1234567 with enterQuantize
            // 16 gives 1234560.
            step = (startStep/pattern.enterQuantize)*pattern.enterQuantize;
            stepsSincePatternBegan = 0;
            stepsSinceSearchBegan = 0;
            this.pattern = pattern;
            // A null lastPattern makes the first processed step count as a new pattern.
            lastPattern = null;
            searchStack.Clear();
            modulationManager.OnPlay();

            // Setting stepTime to now makes the first step due on the next Update.
            stepTime = AudioSettings.dspTime;

            // Every pattern's machines are set up, not only those of the starting pattern.
            Pattern[] patterns = layout.nodes.Where(p => p as Pattern != null).Select(p => (Pattern)p).ToArray();
            for(int i = 0; i < patterns.Length; i++)
            {
                for(int j = 0; j < patterns[i].machines.Length; j++)
                {
                    patterns[i].machines[j].PlaySetup();
                }
            }
        }

        private void Update()
        {
            if(!initialized)
            {
                return;
            }

            // Cleared every frame, even when stopped, so the flags are true only in the frame that
            // processed the step.
            _beat = false;
            _significantBeat = false;

            if (!isPlaying)
            {
                return;
            }

            if(lastDspTime!=AudioSettings.dspTime)
            {
                accurateDspTime = lastDspTime = AudioSettings.dspTime;
            } else
            {
                accurateDspTime += Time.unscaledDeltaTime;
            }
            
            // Processes every step whose due time has passed, so a slow frame can handle several
            // steps.
            while (stepTime < AudioSettings.dspTime)
            {
                // With chaseTime 0.55, a step due more than 0.55 s in the past makes stepTime jump
                // to now, dropping the missed steps; the current step is still processed.
                if (stepTime < AudioSettings.dspTime - chaseTime)
                {
                    stepTime = AudioSettings.dspTime;
                    Debug.Log("The music player couldn't catch up with the DSP time!", this);
                }
                ModulatorMachineBase.ResetFeedbackCheck();
                // Sounds are scheduled ahead of the step time so instruments can queue them before
                // they are due.
                double stepPlayTime = stepTime + scheduleAhead;

                modulationManager.OnBeginStep(step);

                bool retryMachine = true;
                // After a switch the counters are 0, so another switch in the same step happens
                // only when the new pattern's minimum times are 0 and the step also lies on its
                // exit grid.
                while (retryMachine)
                {
                    retryMachine = false;
                    if (stepsSincePatternBegan >= pattern.minimumPlayTime &&
                        stepsSinceSearchBegan >= pattern.minimumSearchTime &&
                        MathTools.Repeat(step - pattern.exitModOffset, pattern.exitMod) == 0 &&
                        searchStack.Count >= 1)
                    {
                        Pattern lastPattern = searchStack.Pop();
                        // Rounds up to the next multiple of enterQuantize; for example, step 37
                        // with enterQuantize 16 becomes 53 and then 48, while 48 stays 48.
                        if(step%lastPattern.enterQuantize!=0)
                        {
                            step += lastPattern.enterQuantize;
                        }
                        step = (step / lastPattern.enterQuantize) * lastPattern.enterQuantize;
                        stepsSincePatternBegan = 0;
                        stepsSinceSearchBegan = 0;
                        pattern = lastPattern;
                        retryMachine = true;
                    }
                }

                // this.lastPattern is the field; the local of the same name exists only inside the
                // switch block.
                bool newPattern = this.lastPattern != pattern;
                this.lastPattern = pattern;
                if (newPattern)
                {
                    for (int i = 0; i < instruments.Length; i++)
                    {
                        instruments[i].OnNewPattern();
                    }
                }

                for (int i = 0; i < pattern.machines.Length; i++)
                {
                    pattern.machines[i].StepSetup(step, pattern, newPattern);
                }

                // A fixed 50 modulator slots are visited on every step.
                for(int i = 0; i < 50; i++)
                {
                    ModulatorMachineBase modulatorMachine = pattern.GetModulatorMachine(i);
                    modulatorMachine.VoidEvaluation();
                }

                IteratorMachineBase iterator = (IteratorMachineBase)pattern.GetMachine(Pattern.MachineEnum.Iterator);

                // The iterator supplies the next step index and the delay in seconds until it is
                // due.
                iterator.EvaluateStep(out int nextStep, out float delayTime);
                if (iterator.EvaluateBeat())
                {
                    _beat = true;
                    beatDspTime = stepPlayTime;
                }
                if (iterator.EvaluateSignificantBeat())
                {
                    _significantBeat = true;
                    significantBeatDspTime = stepPlayTime;
                }
                if(delayTime>maxDelayTime)
                {
                    Debug.LogWarning("Step delay was longer than the maximum delay time!", this);
                }
                // The delay is applied even when it exceeds maxDelayTime.
                stepTime += delayTime;

                float volume = iterator.EvaluateMasterVolume();
                for (int i = 0; i < effectHandlers.Length; i++)
                {
                    // The enum value of each setting indexes the pattern's machines array to
                    // choose which machine the handler reads.
                    effectHandlers[i].effectHandler.Step(step, pattern.machines[(int)effectHandlers[i].machine]);
                }
                for (int i = 0; i < instruments.Length; i++)
                {
                    instruments[i].Step(pattern, step, delayTime, stepPlayTime, volume);
                }

                modulationManager.OnEndStep(step);

                // Counters advance by the step difference, since the iterator can skip steps; for
                // example, going from 40 to 44 adds 4.
                stepsSincePatternBegan += nextStep - step;
                if (searchStack.Count != 0)
                {
                    stepsSinceSearchBegan += nextStep - step;
                } else
                {
                    // The search timer only runs while a route is pending, so minimumSearchTime
                    // counts from the step after a search leaves a route in place.
                    stepsSinceSearchBegan = 0;
                }
                step = nextStep;
            }
        }

        /// <summary>
        /// Serializable pairing of a pattern machine slot with the effect handler that reads it.
        /// </summary>
        [Serializable]
        public class EffectHandlerSettings
        {
            public Pattern.MachineEnum machine;
            public EffectHandlerBase effectHandler;
        }
    }
}
