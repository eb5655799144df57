using System;

namespace Uurnog
{
    /// <summary>
    /// A list of states indexed by int, usually an enum cast. Only the current state's callbacks
    /// run. A timed state counts down through StateCountdown and then changes to its next state.
    /// </summary>
    public class StateMachine
    {
        /// <summary>
        /// Callbacks of one state; any of them may be null. A timed state has a duration and the
        /// state that follows when its countdown reaches 0.
        /// </summary>
        public class State
        {
            internal readonly Action enter;
            internal readonly Action updateUpdate;
            internal readonly Action fixedUpdate;
            internal readonly Action exit;

            internal readonly bool isTimed;
            internal readonly float duration;
            internal readonly int nextState;

            public State(Action enter = null, Action updateUpdate = null, Action fixedUpdate = null, Action exit = null)
            {
                this.enter = enter;
                this.updateUpdate = updateUpdate;
                this.fixedUpdate = fixedUpdate;
                this.exit = exit;
            }

            public State(float duration, int nextState, Action enter = null, Action updateUpdate = null, Action fixedUpdate = null, Action exit = null)
                : this(enter, updateUpdate, fixedUpdate, exit)
            {
                this.isTimed = true;
                this.duration = duration;
                this.nextState = nextState;
            }
        }

        private readonly State[] states;
        private int currentState;
        private float countdown;

        /// <summary>
        /// initialStateIsRestored: the initial index is a value read back from saved data (e.g.
        /// configuration.floatB), so it is checked, and an index that names no state starts the
        /// machine in state 0 instead.
        /// enterInitialState: the initial state's enter callback runs now. A restored state
        /// passes false, because its enter would reset the progress that was saved with it.
        /// Either way the initial state's countdown starts at its full duration.
        /// </summary>
        public StateMachine(int initialState, bool initialStateIsRestored, bool enterInitialState, params State[] states)
        {
            this.states = states;

            if (initialStateIsRestored && (initialState < 0 || initialState >= states.Length))
            {
                initialState = 0;
            }

            this.currentState = initialState;
            this.countdown = states[initialState].duration;

            if (enterInitialState && states[initialState].enter != null)
            {
                states[initialState].enter();
            }
        }

        public int GetCurrentState()
        {
            return this.currentState;
        }

        /// <summary>
        /// Changing to the state that is already current does nothing: callers may ask for their
        /// goal state every step without restarting it. Otherwise the old state's exit runs, the
        /// new state becomes current (so GetCurrentState already returns it inside enter), a timed
        /// state's countdown starts at its duration, and then its enter runs.
        /// </summary>
        public void ChangeState(int state)
        {
            if (state == this.currentState)
            {
                return;
            }

            State oldState = this.states[this.currentState];
            if (oldState.exit != null)
            {
                oldState.exit();
            }

            this.currentState = state;
            this.countdown = this.states[state].duration;

            if (this.states[state].enter != null)
            {
                this.states[state].enter();
            }
        }

        public void Update()
        {
            State state = this.states[this.currentState];
            if (state.updateUpdate != null)
            {
                state.updateUpdate();
            }
        }

        public void FixedUpdate()
        {
            State state = this.states[this.currentState];
            if (state.fixedUpdate != null)
            {
                state.fixedUpdate();
            }
        }

        /// <summary>
        /// Counts the current timed state down by deltaTime; at 0 the machine changes to the
        /// state's next state. Untimed states are not affected.
        /// </summary>
        public void StateCountdown(float deltaTime)
        {
            State state = this.states[this.currentState];
            if (!state.isTimed)
            {
                return;
            }

            this.countdown = Math.Max(this.countdown - deltaTime, 0f);

            if (this.countdown == 0f)
            {
                if (state.nextState == this.currentState)
                {
                    // A timed state that follows itself starts over; ChangeState would ignore it.
                    this.countdown = state.duration;
                    return;
                }

                ChangeState(state.nextState);
            }
        }

        /// <summary>
        /// False for an untimed state, whose duration reads 0.
        /// </summary>
        public bool TryGetStateDuration(int state, out float duration)
        {
            duration = this.states[state].duration;
            return this.states[state].isTimed;
        }

        /// <summary>
        /// The countdown runs from the current state's duration down to 0. False when the current
        /// state is untimed.
        /// </summary>
        public bool TryGetStateCountdown(out float countdown)
        {
            countdown = this.countdown;
            return this.states[this.currentState].isTimed;
        }
    }
}
