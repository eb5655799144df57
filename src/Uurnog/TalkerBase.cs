using Gadgets;
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
    /// <summary>
    /// Adds timed chatter to a talkable: greetings when the cluster grows or shrinks, answers and
    /// responses after others speak, and random conversation starters, all gated by distance from
    /// the camera or player.
    /// </summary>
    public abstract class TalkerBase : TalkableBase
    {
        [Header("Talker")]
        public AnimationCurve talkativeGraph = AnimationCurve.Linear(0.0f, 0.0f, 180.0f, 1.0f);

        public float tryStartConversationChance = 0.02f;
        public float superTalkativeConversationChance = 0.3f;

        // ...will try to start a conversation when a topic category is not currently active every interval seconds
        // category gets chosen based on whether QUESTION or NORMAL have more elements in the pool. FLEXIBLE can happen as well.
        public float tryConverseInterval = 0.3f;

        // distance criterium from camera
        public float maxCameraDistance = 25.0f;

        // once enough time has passed (if the lifetime was reset before, for example with changing a room)...
        public float hiMininumZoneTime = 5.0f;

        // ...when it has been this long since the enclosing cluster of talkers grew (connected new clusters)...
        public float greetingWindowTime = 1.0f;

        // ...and if chance...
        public float greetingChance = 0.8f;

        // ...then the talker will say "Hi".

        // when a QUESTION has just been said, this amount of time is counted down...
        public float answerWindowTime = 2.0f;

        // ...until the window is reset. If then chance ...
        public float answerChance = 0.7f;

        // ...the talker will say an ANSWER.

        // the same goes for a topic...
        public float respondWindowTime = 2.0f;

        // ...and RESPOND...
        public float respondChance = 0.7f;

        // ...which can each be QUESTION, ANSWER or FLEXIBLE (and will default to FLEXIBLE if there is no QUESTION or ANSWER topic available)


        private float talkativeGraphCursor;

        private float talkativeGraphLength;

        private float tryConverseCountdown;

        private float sqrMaxCameraDistance;

        private float totalActiveTime;

        private float hiWindow;

        private float goodbyeWindow;

        private float answerWindow;

        private float respondWindow;

        private SingletonManager singletonManager;

        protected TalkerBase() : base()
        {
        }

        protected override void OnSpawn()
        {
            base.OnSpawn();
            // A random start phase keeps talkers spawned together from all trying to converse on
            // the same tick.
            this.tryConverseCountdown = Random.Range(0.0f, this.tryConverseInterval);

            // cycle through the talkative graph
            this.talkativeGraphLength = this.talkativeGraph.keys[this.talkativeGraph.keys.Length - 1].time;
            // A random start point on the curve keeps talkers out of step in how talkative they
            // are. The curve's last key time is the loop length; with the default curve that is
            // 180 seconds.
            this.talkativeGraphCursor = Random.Range(0.0f, this.talkativeGraphLength);

            // The square is cached so the distance checks can use sqrMagnitude and skip a square
            // root.
            this.sqrMaxCameraDistance = this.maxCameraDistance * this.maxCameraDistance;

            this.singletonManager = Octopus.GetManager<SingletonManager>();
        }

        protected override void FixedRotaryUpdate10()
        {
            base.FixedRotaryUpdate10();

            // Talkers without an amplitude tracker never speak or keep any conversation timers.
            if (this.selectedAmplitudeTracker == null)
            {
                return;
            }

            if (!this.willingToTalk || this.cluster.Count == 0)
            {
                return;
            }

            // Being near the camera is enough. Otherwise the player must be within the same range,
            // so an off-screen talker can still chat beside the player.
            if (((Vector2)this.transform.position - (Vector2)Camera.main.transform.position).sqrMagnitude > this.sqrMaxCameraDistance)
            {
                Player player = this.singletonManager.GetSingleton<Player>(true);
                if (player == null)
                {
                    return;
                }

                if (((Vector2)this.transform.position - (Vector2)player.transform.position).sqrMagnitude > this.sqrMaxCameraDistance)
                {
                    return;
                }
            }

            // This runs on one of every ten fixed ticks, so a frame's delta times ten is used as
            // the elapsed time. For example, 0.02 s becomes 0.2 s.
            float seconds = Time.deltaTime * 10.0f;
            this.totalActiveTime += seconds;

            this.hiWindow = Mathf.Max(this.hiWindow - seconds, 0.0f);
            this.goodbyeWindow = Mathf.Max(this.goodbyeWindow - seconds, 0.0f);
            this.answerWindow = Mathf.Max(this.answerWindow - seconds, 0.0f);
            this.respondWindow = Mathf.Max(this.respondWindow - seconds, 0.0f);

            bool tryConverse = false;
            this.tryConverseCountdown = Mathf.Max(this.tryConverseCountdown - seconds, 0.0f);
            // Only a countdown clamped to exactly zero starts an attempt, and it is rearmed at
            // once. This limits tries to one per interval.
            if (this.tryConverseCountdown == 0.0f)
            {
                tryConverse = true;
                this.tryConverseCountdown = this.tryConverseInterval;
            }

            // advance the graph cursor
            this.talkativeGraphCursor = (this.talkativeGraphCursor + seconds) % this.talkativeGraphLength;

            // The cursor and windows keep advancing even when no attempt is made, so timing stays
            // consistent.
            if (!tryConverse || this.IsSomeoneElseTalking())
            {
                return;
            }

            // A greeting needs both enough active time and an open hi window. The window is closed
            // whether or not the roll succeeds, so each cluster change gives only one chance.
            if (this.totalActiveTime > this.hiMininumZoneTime && this.hiWindow > 0.0f)
            {
                if (this.greetingChance > Random.value)
                {
                    this.Speak(Category.Hello, false);
                }
                this.hiWindow = 0.0f;
                return;
            }

            // Goodbye uses the same chance as the greeting but needs no minimum active time.
            if (this.goodbyeWindow > 0.0f)
            {
                if (this.greetingChance > Random.value)
                {
                    this.Speak(Category.Goodbye, false);
                }
                this.goodbyeWindow = 0.0f;
                return;
            }

            // Greetings are checked before this, so they can still be said while movement prevents
            // other talk.
            if (this.IsMovementPreventingTalk())
            {
                return;
            }

            // get a graph value at cursor position
            float graphValue = this.talkativeGraph.Evaluate(this.talkativeGraphCursor);

            // and do a dice roll for the talker for his talkativeness
            if (graphValue < Random.value)
            {
                return;
            }

            // Answer has priority over respond, and respond has priority over starting a topic.
            // Each window is closed after a single roll.
            if (this.answerWindow > 0.0f)
            {
                float balance;
                if (this.answerChance > Random.value && MathTools.TryGetBalance(this.answerPool.Count(), this.flexiblePool.Count(), out balance))
                {
                    // The balance value taken from the two pool sizes decides between the specific
                    // category and Flexible. If the balance cannot be computed, nothing is said.
                    this.Speak(balance < Random.value ? Category.Answer : Category.Flexible, false);
                }
                this.answerWindow = 0.0f;
                return;
            }

            if (this.respondWindow > 0.0f)
            {
                float balance;
                if (this.respondChance > Random.value && MathTools.TryGetBalance(this.questionPool.Count(), this.flexiblePool.Count(), out balance))
                {
                    this.Speak(balance < Random.value ? Category.Question : Category.Flexible, false);
                }
                this.respondWindow = 0.0f;
                return;
            }

            float tryStartConversationChance = this.tryStartConversationChance;

            float balance2;
            if (tryStartConversationChance > Random.value && MathTools.TryGetBalance(this.questionPool.Count(), this.flexiblePool.Count(), out balance2))
            {
                this.Speak(balance2 < Random.value ? Category.Question : Category.Flexible, false);
            }
        }
        protected override void OnSomeoneElseFinishedSpeaking(Category category)
        {
            base.OnSomeoneElseFinishedSpeaking(category);

            if (this.selectedAmplitudeTracker == null)
            {
                return;
            }

            // A Question opens the answer window. An Answer or Flexible line opens the respond
            // window, which leads to a new Question or Flexible line.
            if (category == Category.Question)
            {
                this.answerWindow = this.answerWindowTime;
            }
            if (category == Category.Answer || category == Category.Flexible)
            {
                this.respondWindow = this.respondWindowTime;
            }
        }

        protected override void OnDamageCallback(DestructableBase.DamageType damageType)
        {
            base.OnDamageCallback(damageType);

            if (this.selectedAmplitudeTracker == null)
            {
                return;
            }

            // Only Hurt and Rail damage make the talker speak, using the forced flag.
            if (damageType == DestructableBase.DamageType.Hurt || damageType == DestructableBase.DamageType.Rail)
            {
                this.Speak(Category.Hurt, true);
            }
        }

        protected override void OnClusterGrow()
        {
            base.OnClusterGrow();
            if (this.selectedAmplitudeTracker == null)
            {
                return;
            }
            // Growing and shrinking share greetingWindowTime as the length of the hi and goodbye
            // windows.
            this.hiWindow = this.greetingWindowTime;
        }

        protected override void OnClusterShrink()
        {
            base.OnClusterShrink();
            if (this.selectedAmplitudeTracker == null)
            {
                return;
            }
            this.goodbyeWindow = this.greetingWindowTime;
        }
    }
}
