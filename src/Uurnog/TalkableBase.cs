/*
 * Gives pickupables voices that chat with nearby compatible talkables. OnSpawn picks one
 * AmplitudeTracker and splits its entries into six category pools. FixedRotaryUpdate10 refills
 * emptied pools and tracks recent movement, while FixedRotaryUpdate40 refreshes the connected
 * list, rebuilds the cluster by walking other talkables' connected lists, then fires the grow or
 * shrink hooks. Speak draws an unused random entry from a pool and hands it to TalkManager, and
 * OnFinishedSpeaking notifies the cluster. With no tracker selected, Speak and the pool updates
 * return early and the pools stay null.
 */
using UnityEngine;
using System.Collections.Generic;
using DravaVia;
using System;

namespace Uurnog
{
    public abstract class TalkableBase : PickupableBase
    {
        /// <summary>
        /// Values are used as bit positions, so group n matches bit 1 &lt;&lt; n of
        /// compatibleTalkGroups.
        /// </summary>
        public enum TalkGroup
        {
            Plopp,
            Blargh,
            Hopper
        }

        public enum Category
        {
            Hello,
            Goodbye,
            Hurt,
            Question,
            Answer,
            Flexible
        }

        [Header("Talkable")]
        public float expressionPoolResetTime = 10;
        public float conversationPoolResetTime = 90;
        public float connectDistance = 3;
        public float disconnectDistance = 5;
        public float clusterVerifyDistance = 12;
        public float clusterTalkDistance = 7;
        /// <summary>
        /// Talkables this one links to directly; other instances read it through GetConnected
        /// during their own cluster walk.
        /// </summary>
        private List<TalkableBase> connected = new List<TalkableBase>();
        private List<TalkableBase> searched = new List<TalkableBase>();
        /// <summary>
        /// Talkables reached through connections and lying within clusterTalkDistance; rebuilt on
        /// every FixedRotaryUpdate40.
        /// </summary>
        protected List<TalkableBase> cluster = new List<TalkableBase>();
        public AmplitudeTracker[] amplitudeTrackers;
        public AmplitudeTracker selectedAmplitudeTracker { get; private set; }

        /// <summary>
        /// Recomputed by RefreshCluster; false when any talkable verified during the walk uses the
        /// same AmplitudeTracker.
        /// </summary>
        protected bool willingToTalk;
        /// <summary>
        /// Cached zone lookup; set to null on adoption so the next refresh fetches the new zone's
        /// list.
        /// </summary>
        private List<SpawnableBase> talkablesInZone;
        private float sqrConnectDistance;
        private float sqrDisconnectDistance;
        private float sqrClusterVerifyDistance;
        private float sqrClusterTalkDistance;

        public TalkGroup talkGroup;
        [EnumFlag]
        public TalkGroup compatibleTalkGroups;

        public float movePreventTalkDistance = 0.1f;
        public float movePreventTalkTime = 3;
        private float sqrMovePreventTalkDistance;
        private float movePreventTalkCountdown;
        private Vector2 lastPosition;

        public AnimationCurve amplitudeAnimationMapping;

        /// <summary>
        /// This class never assigns talkVoice; it only tests and stops it, and a non-null value
        /// counts as talking.
        /// </summary>
        [NonSerialized]
        public TalkVoice talkVoice;

        protected TalkManager talkManager;

        protected Pool helloPool;
        protected Pool goodbyePool;
        protected Pool questionPool;
        protected Pool answerPool;
        protected Pool flexiblePool;
        protected Pool hurtPool;
        private Pool[] pools;

        protected override void OnSpawn()
        {
            base.OnSpawn();
            sqrConnectDistance = connectDistance * connectDistance;
            sqrDisconnectDistance = disconnectDistance * disconnectDistance;
            sqrClusterVerifyDistance = clusterVerifyDistance * clusterVerifyDistance;
            sqrClusterTalkDistance = clusterTalkDistance * clusterTalkDistance;

            sqrMovePreventTalkDistance = movePreventTalkDistance * movePreventTalkDistance;
            lastPosition = transform.position;

            talkManager = Octopus.GetManager<TalkManager>();

            if (amplitudeTrackers.Length > 0)
            {
                // floatA selects the tracker: 0 picks one from configuration.hash passed through
                // Repeat over the array length, and 1 uses floatB rounded as an index. Any other
                // value leaves no tracker, and the talkable stays silent.
                if (configuration.floatA == 0)
                {
                    selectedAmplitudeTracker = amplitudeTrackers[Toolbox.MathTools.Repeat(configuration.hash, amplitudeTrackers.Length)];
                }
                if (configuration.floatA == 1)
                {
                    selectedAmplitudeTracker = amplitudeTrackers[Mathf.RoundToInt(configuration.floatB)];
                }
            }

            if (selectedAmplitudeTracker != null)
            {
                // Greetings, goodbyes and hurt lines reset on the shorter expressionPoolResetTime
                // (10 by default), conversational ones on conversationPoolResetTime (90).
                helloPool = new Pool(expressionPoolResetTime, selectedAmplitudeTracker.GetEntriesByCategory("Hello"));
                goodbyePool = new Pool(expressionPoolResetTime, selectedAmplitudeTracker.GetEntriesByCategory("Goodbye"));
                hurtPool = new Pool(expressionPoolResetTime, selectedAmplitudeTracker.GetEntriesByCategory("Hurt"));
                questionPool = new Pool(conversationPoolResetTime, selectedAmplitudeTracker.GetEntriesByCategory("Question"));
                answerPool = new Pool(conversationPoolResetTime, selectedAmplitudeTracker.GetEntriesByCategory("Answer"));
                flexiblePool = new Pool(conversationPoolResetTime, selectedAmplitudeTracker.GetEntriesByCategory("Flexible"));

                // The order must match Category (Hello 0, Goodbye 1, Hurt 2, Question 3, Answer 4,
                // Flexible 5), since Speak indexes pools by the category's integer value.
                pools = new Pool[] { helloPool, goodbyePool, hurtPool, questionPool, answerPool, flexiblePool };
            }
        }

        /// <summary>
        /// Hands out random entries without repeats until all are used, then brings them all back
        /// once the pool has stayed empty for resetTime.
        /// </summary>
        protected class Pool
        {
            private float resetTime;
            private float resetCountdown;
            private List<AmplitudeTracker.Entry> pool;
            private List<AmplitudeTracker.Entry> consumed;

            public Pool(float resetTime, List<AmplitudeTracker.Entry> entries)
            {
                this.resetTime = resetCountdown = resetTime;
                // Entries are copied into a new list so consuming them never changes the tracker's
                // own list; null yields an empty pool.
                pool = entries != null ? new List<AmplitudeTracker.Entry>(entries) : new List<AmplitudeTracker.Entry>();
                consumed = new List<AmplitudeTracker.Entry>();
            }

            public void Update(float deltaTime)
            {
                // The countdown runs only while the pool is empty: with resetTime 10, the used
                // entries return after 10 seconds of Update time following the last take, and the
                // countdown restarts at 10.
                if (pool.Count == 0)
                {
                    resetCountdown -= deltaTime;
                }
                if (resetCountdown <= 0)
                {
                    for (int i = 0; i < consumed.Count; i++)
                    {
                        pool.Add(consumed[i]);
                    }
                    consumed.Clear();

                    resetCountdown = resetTime;
                }
            }

            public int Count()
            {
                return pool.Count;
            }

            public AmplitudeTracker.Entry ConsumeRandomEntry()
            {
                if (pool.Count == 0)
                {
                    return null;
                }
                // Random.Range with integer bounds excludes the upper bound, so any index from 0
                // to Count - 1 can be chosen.
                AmplitudeTracker.Entry consumed = pool[UnityEngine.Random.Range(0, pool.Count)];
                pool.Remove(consumed);
                this.consumed.Add(consumed);
                return consumed;
            }
        }

        protected override void FixedRotaryUpdate10()
        {
            base.FixedRotaryUpdate10();
            if (selectedAmplitudeTracker == null)
            {
                return;
            }
            // Time.deltaTime is scaled by 10, so timers here advance as if ten steps had passed
            // per call.
            float dt = Time.deltaTime * 10;

            // Pools
            for (int i = 0; i < pools.Length; i++)
            {
                pools[i].Update(dt);
            }

            // Talk prevention
            if (Vector2.SqrMagnitude((Vector2)transform.position - lastPosition) > sqrMovePreventTalkDistance)
            {
                movePreventTalkCountdown = movePreventTalkTime;
                lastPosition = transform.position;
            }
            // For example, with movePreventTalkTime 3, talk stays blocked until 3 seconds of
            // scaled time pass without another such move.
            movePreventTalkCountdown = Mathf.Max(movePreventTalkCountdown - dt, 0);
        }

        protected void Speak(Category category, bool allowInterruptSelf)
        {
            if (selectedAmplitudeTracker == null)
            {
                return;
            }

            // An existing voice is either cut off and replaced or, without allowInterruptSelf,
            // this call does nothing.
            if (talkVoice != null)
            {
                if (allowInterruptSelf)
                {
                    talkVoice.StopAndRelease();
                }
                else
                {
                    return;
                }
            }

            // A drained pool returns null, and the call stays silent until that pool refills.
            AmplitudeTracker.Entry entry = pools[(int)category].ConsumeRandomEntry();
            if (entry != null)
            {
                talkManager.AllocateAndPlay(this, entry, category);
            }
        }

        /// <summary>
        /// Every non-null member of this talkable's cluster is told, which runs their
        /// OnSomeoneElseFinishedSpeaking hook.
        /// </summary>
        public virtual void OnFinishedSpeaking(Category category)
        {
            for (int i = 0; i < cluster.Count; i++)
            {
                if (cluster[i] != null)
                {
                    cluster[i].OnSomeoneElseFinishedSpeaking(category);
                }
            }
        }

        protected virtual void OnSomeoneElseFinishedSpeaking(Category category)
        {

        }

        protected bool IsMovementPreventingTalk()
        {
            return movePreventTalkCountdown != 0;
        }

        protected bool IsTalking()
        {
            return talkVoice != null;
        }

        protected int GetTalkFrame()
        {
            if (!IsTalking())
            {
                return 0;
            }
            // The voice's amplitude is mapped through amplitudeAnimationMapping and rounded to a
            // whole frame; the result is 0 when silent.
            return Mathf.RoundToInt(amplitudeAnimationMapping.Evaluate(talkVoice.GetAmplitude()));
        }

        protected bool IsSomeoneElseTalking()
        {
            for (int i = 0; i < cluster.Count; i++)
            {
                if (cluster[i] != null && cluster[i].IsTalking())
                {
                    return true;
                }
            }
            return false;
        }

        public override void Despawn(bool wasDamaged)
        {
            // The voice is stopped before the base despawn so nothing keeps playing for a
            // despawned talkable.
            if (selectedAmplitudeTracker != null && talkVoice != null)
            {
                talkVoice.StopAndRelease();
            }

            base.Despawn(wasDamaged);
        }

        public override void OnAdopted()
        {
            base.OnAdopted();
            // Dropping the cached list makes the next RefreshConnected query the zone the talkable
            // now belongs to.
            talkablesInZone = null;

            if (selectedAmplitudeTracker == null)
            {
                return;
            }

            if (talkVoice != null)
            {
                talkVoice.StopAndRelease();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (talkVoice != null)
            {
                talkVoice.StopAndRelease();
            }
        }

        protected override void FixedRotaryUpdate40()
        {
            base.FixedRotaryUpdate40();
            // Connections are refreshed before the cluster because the cluster walk reads
            // connected lists.
            RefreshConnected();
            RefreshCluster();

            int nClusterSize = cluster.Count;
            // Only the size is compared, so a cluster that swaps members without changing size
            // fires neither hook. lastClusterSize starts at 0, so the first non-empty cluster
            // counts as growth.
            if (nClusterSize < lastClusterSize)
            {
                OnClusterShrink();
            }
            if (nClusterSize > lastClusterSize)
            {
                OnClusterGrow();
            }
            lastClusterSize = nClusterSize;
        }

        private int lastClusterSize;

        protected virtual void OnClusterGrow()
        {

        }

        protected virtual void OnClusterShrink()
        {

        }

        public List<TalkableBase> GetConnected()
        {
            return connected;
        }

        private void RefreshConnected()
        {
            if (talkablesInZone == null)
            {
                talkablesInZone = zone.GetSpawnablesByType(typeof(TalkableBase));
            }

            // Add in range, compatible, not already connected
            for (int i = 0; i < talkablesInZone.Count; i++)
            {
                TalkableBase talkable = talkablesInZone[i] as TalkableBase;
                if (talkable == null)
                {
                    continue;
                }
                if (talkable == this)
                {
                    continue;
                }
                if (connected.Contains(talkable))
                {
                    continue;
                }
                // Compatibility is one-sided: only this talkable's compatibleTalkGroups is
                // checked. For example, a Blargh (1) needs bit 1 << 1 = 2 set.
                if ((compatibleTalkGroups & (TalkGroup)(1 << (int)talkable.talkGroup)) == 0)
                {
                    continue;
                }
                float sqrDistance = Vector2.SqrMagnitude(transform.position - talkable.transform.position);
                // Joining needs connectDistance (3 by default), but leaving needs more than
                // disconnectDistance (5), so a talkable between 3 and 5 stays connected once
                // linked but is not newly added.
                if (sqrDistance > sqrConnectDistance)
                {
                    continue;
                }
                connected.Add(talkable);
            }

            // Remove out of range
            for (int i = 0; i < connected.Count; i++)
            {
                // Destroyed talkables compare equal to null and are dropped; i-- keeps the loop
                // from skipping the element shifted into slot i.
                if (connected[i] == null)
                {
                    connected.RemoveAt(i);
                    i--;
                }
                else
                {
                    float sqrDistance = Vector2.SqrMagnitude(transform.position - connected[i].transform.position);
                    if (sqrDistance > sqrDisconnectDistance)
                    {
                        connected.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        private void RefreshCluster()
        {
            searched.Clear();
            cluster.Clear();
            willingToTalk = true;
            for (int i = 0; i < connected.Count; i++)
            {
                GetClusterRecursively(connected[i]);
            }
        }

        /// <summary>
        /// Depth-first walk over the connection graph; searched stops revisits, so cycles end.
        /// </summary>
        private void GetClusterRecursively(TalkableBase other)
        {
            if (other == this)
            {
                return;
            }
            if (searched.Contains(other))
            {
                return;
            }
            if ((compatibleTalkGroups & (TalkGroup)(1 << (int)other.talkGroup)) == 0)
            {
                return;
            }
            float sqrDistance = Vector2.SqrMagnitude(transform.position - other.transform.position);
            // Distances are always measured from this talkable, not from the link. Beyond
            // clusterVerifyDistance (12) the walk neither searches nor passes through that
            // talkable, and within clusterTalkDistance (7) it joins the cluster.
            if (sqrDistance > sqrClusterVerifyDistance)
            {
                return;
            }
            // Sharing this talkable's AmplitudeTracker with any verified talkable sets
            // willingToTalk to false for this refresh.
            if (other.selectedAmplitudeTracker == selectedAmplitudeTracker)
            {
                willingToTalk = false;
            }

            sqrDistance = Vector2.SqrMagnitude(transform.position - other.transform.position);
            if (sqrDistance < sqrClusterTalkDistance)
            {
                cluster.Add(other);
            }

            searched.Add(other);
            List<TalkableBase> otherConnected = other.GetConnected();
            for (int i = 0; i < otherConnected.Count; i++)
            {
                if (otherConnected[i] != null)
                {
                    GetClusterRecursively(otherConnected[i]);
                }
            }
        }

        /// <summary>
        /// Editor gizmo: draws a line to the midpoint with each cluster member, green when willing
        /// to talk and red otherwise, so two members that include each other meet in the middle.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = willingToTalk ? new Color(0, 1, 0.4f, 0.6f) : new Color(1, 0.5f, 0.5f, 0.6f);
            for (int i = 0; i < cluster.Count; i++)
            {
                if (cluster[i] != null)
                {
                    Gizmos.DrawLine(transform.position, (transform.position + cluster[i].transform.position) / 2f);
                }
            }
        }
    }
}
