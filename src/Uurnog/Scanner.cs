/*
 * Drives a carried scanner that steers its holder toward the nearest thing matching the selected
 * child configuration, or, in orb mode, toward an unrevealed magical door. After a setup delay,
 * ZoneSetup records which neighbouring zones hold matches and which doors lead to them. A sweep
 * spread over 40 fixed steps then records the closest in-zone match and the closest stack output.
 * FixedRotaryUpdate40 turns those results into a target through GetBestTarget and restarts the
 * sweep. Update animates the screen, bleeps and pings the indicator according to the target's
 * distance. configuration.floatA holds the selected child index and floatB the orb recharge time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Uurnog
{
    public class Scanner : PickupableBase
    {
        [Header("Scanner")]

        public GroundController groundController;

        public bool isOrb;

        public MeshFilter meshFilter;
        public MeshFilter displayMeshFilter;
        public CycleAnimator backgroundCycleAnimator;
        public CycleAnimator adjacentCycleAnimator;
        public CycleAnimator thisCycleAnimator;

        public Mesh[] noSignal;
        public Mesh[] adjacentZoneSignal;
        public Mesh[] thisZoneSignal;
        public Mesh[] searchingSignal;
        public Mesh[] buzzSignal;

        /// <summary>
        /// Indexed by backgroundCycleAnimator's frame, so every signal array must hold at least as
        /// many meshes as that animator has frames.
        /// </summary>
        private Mesh[] currentAnimation;

        [Header("Sound")]

        public Bleep adjacentBleep;
        public Bleep thisBleep;
        public Bleep zoneSetupBleep;
        public Bleep buzzBleep;
        public Bleep reenableOrbBleep;

        [Header("Indicator")]

        public ScannerIndicator indicator;

        public bool scansAdjacentZones = true;

        public Vector3 displayScale = new Vector3(0.5f, 0.5f, 0.5f);

        [Header("Distance Curves")]

        public AnimationCurve adjacentDistanceInterval = AnimationCurve.Linear(2, 0.6f, 200, 4f);
        public AnimationCurve thisDistanceInterval = AnimationCurve.Linear(2, 0.15f, 200, 2f);
        public AnimationCurve adjacentPitch = AnimationCurve.Linear(2, 2, 200, 0.5f);
        public AnimationCurve thisPitch = AnimationCurve.Linear(2, 2, 200, 0.5f);

        [Header("Setup")]

        public float zoneSetupTime = 1f;
        /// <summary>
        /// Counts down from zoneSetupTime to 0, then one more fixed step runs ZoneSetup and sets it
        /// to -1. Every "setup finished" check compares against -1.
        /// </summary>
        private float zoneSetupCountdown;
        public float useBuzzTime = 0.2f;
        /// <summary>
        /// NextItem sets this to useBuzzTime. Update plays the buzz only while it still equals
        /// useBuzzTime exactly, then subtracts deltaTime at its end, so each switch gives one bleep
        /// followed by buzz frames until it reaches 0.
        /// </summary>
        private float useBuzzCountdown;

        [Header("Orb")]

        public Explosion useExplosion;
        /// <summary>
        /// Written to configuration.floatB on use. The orb is usable again once Update has counted
        /// floatB back down to 0.
        /// </summary>
        public float orbUseRecharge = 0.3f;

        protected override void OnSpawn()
        {
            base.OnSpawn();

            // A non-orb scanner has nothing to search for without children, so it is deactivated
            // and despawned.
            if (configuration.children.Count == 0 && !isOrb)
            {
                Debug.LogError("A Scanner must have at least one child!");
                gameObject.SetActive(false);
                Despawn(false);
                return;
            }

            // floatA is stored as a float, so it is rounded before being used as an index into
            // children.
            if (!isOrb) { currentChild = configuration.children[Mathf.RoundToInt(configuration.floatA)]; }

            stackRelayManager = DravaVia.Octopus.GetManager<StackRelayManager>();
            zoneSetupCountdown = zoneSetupTime;

            UpdateDisplayMesh();
        }

        protected override bool OnIsUsableByPlayer()
        {
            // An orb needs its recharge finished. A non-orb needs setup finished and at least two
            // children, because using it only switches the child.
            return isOrb && configuration.floatB == 0 || !isOrb && zoneSetupCountdown == -1f && configuration.children.Count >= 2;
        }

        protected override void OnUse()
        {
            if (isOrb && configuration.floatB == 0)
            {
                Explosion.Create(useExplosion, zone, transform.position, Color.white, transform, this, GetCarryingHuman(), -1);
                configuration.floatB = orbUseRecharge;
            }
            else
            {
                NextItem();
            }
        }

        private void NextItem()
        {
            // Switching during setup, or with fewer than two children, would have no effect or no
            // alternative, so the method returns unchanged.
            if (zoneSetupCountdown != -1f || configuration.children.Count < 2) { return; }

            // Wraps around. With 3 children and floatA 2, (2+1)%3 gives 0.
            configuration.floatA = (Mathf.RoundToInt(configuration.floatA) + 1) % configuration.children.Count;
            currentChild = configuration.children[Mathf.RoundToInt(configuration.floatA)];

            UpdateDisplayMesh();

            // Drops the old target and the partial sweep results, so nothing found for the
            // previous child is pointed at. The ongoing sweep keeps collecting for the new child.
            ClearMatchAndTarget(true);

            useBuzzCountdown = useBuzzTime;
        }

        private void UpdateDisplayMesh()
        {
            if (isOrb) { return; }
            bool isCrateRotate;
            displayMeshFilter.sharedMesh = currentChild.spawnableInfo.configurationCop.GetPreviewMesh(currentChild, out isCrateRotate);
            if (!isCrateRotate)
            {
                displayMeshFilter.transform.localScale = displayScale;
            }
            else
            {
                // For crate-rotate previews the x scale takes the child's direction, so direction
                // -1 gives (-0.5, 0.5, 0.5) and mirrors the preview.
                displayMeshFilter.transform.localScale = Vector3.Scale(displayScale, new Vector3(currentChild.direction, 1, 1));
            }
        }

        public override void OnAdopted()
        {
            base.OnAdopted();
            // Restarts the setup countdown so ZoneSetup runs again and rebuilds the adjacent-zone
            // data.
            zoneSetupCountdown = zoneSetupTime;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            zoneSetupCountdown = zoneSetupTime;
        }

        protected override void Update()
        {
            base.Update();

            if (configuration.floatB != 0)
            {
                // Clamped at 0 so the equality check below fires once and plays the re-enable
                // bleep a single time.
                configuration.floatB = Mathf.Max(configuration.floatB - Time.deltaTime, 0);

                if (configuration.floatB == 0)
                {
                    bleepManager.AllocateAndPlay(reenableOrbBleep, transform, 1, -1);
                }
            }

            if (useBuzzCountdown == useBuzzTime && buzzBleep != null)
            {
                bleepManager.AllocateAndPlay(buzzBleep, transform, 1, -1);
            }

            if (displayMeshFilter != null)
            { displayMeshFilter.gameObject.SetActive(zoneSetupCountdown == -1f); }

            // Priority, highest first: searching during setup, buzz while the orb recharges, buzz
            // after a switch, then the target signal. noSignal is left when none of these applies.
            currentAnimation = noSignal;

            if (zoneSetupCountdown != -1f)
            {
                currentAnimation = searchingSignal;
            }
            else if (configuration.floatB != 0)
            {
                currentAnimation = buzzSignal;
            }
            else if (useBuzzCountdown != 0)
            {
                currentAnimation = buzzSignal;
            }
            else if (target != null)
            {
                float d = 0;
                Blink blink = Scanner.Blink.None;
                // Non-door targets, and for the orb a MagicalDoor whose floatA is 0, count as
                // "this zone" and blink on thisCycleAnimator. Other doors lead to an adjacent zone
                // and blink on adjacentCycleAnimator.
                if
                (
                    !(target is DoorBase)
                    || isOrb && target.GetType() == typeof(MagicalDoor) && target.GetConfiguration(false).floatA == 0
                )
                {
                    d = Vector2.Distance(transform.position, target.transform.position);

                    adjacentCycleAnimator.frameInterval = adjacentDistanceInterval.Evaluate(d);
                    thisCycleAnimator.frameInterval = thisDistanceInterval.Evaluate(d);

                    // A blink is signalled only on frame 0 of the cycle. The distance curves
                    // shorten the interval as d shrinks, so blinks come faster near the target.
                    if (thisCycleAnimator.GetFrame() == 0) { blink = Scanner.Blink.This; }
                }
                else
                {
                    //DOOR
                    d = Vector2.Distance(transform.position, target.transform.position);

                    adjacentCycleAnimator.frameInterval = adjacentDistanceInterval.Evaluate(d);

                    if (adjacentCycleAnimator.GetFrame() == 0) { blink = Scanner.Blink.Adjacent; }
                }

                if (blink == Scanner.Blink.Adjacent) { currentAnimation = adjacentZoneSignal; }
                else if (blink == Scanner.Blink.This) { currentAnimation = thisZoneSignal; }

                // Acts only on a change of blink state, so each blink pings and bleeps once rather
                // than every frame it lasts.
                if (lastBlink != blink)
                {
                    if (indicator != null && blink != Blink.None && IsCarried())
                    {
                        // Angle from the scanner to the target in degrees, for example 90 when the
                        // target is straight above, so the indicator points along that line.
                        float a = Mathf.Atan2(target.transform.position.y - transform.position.y, target.transform.position.x - transform.position.x) * Mathf.Rad2Deg;
                        indicator.transform.eulerAngles = new Vector3(0, 0, a);
                        indicator.Ping(d, blink == Blink.This);
                    }

                    if (IsCarried())
                    {
                        if (blink == Scanner.Blink.Adjacent) { bleepManager.AllocateAndPlay(adjacentBleep, transform, adjacentPitch.Evaluate(d), -1); }
                        else if (blink == Scanner.Blink.This) { bleepManager.AllocateAndPlay(thisBleep, transform, thisPitch.Evaluate(d), -1); }
                    }
                    lastBlink = blink;
                }
            }

            meshFilter.sharedMesh = currentAnimation[backgroundCycleAnimator.GetFrame()];

            // Decremented after the buzz check above, so the equality test with useBuzzTime
            // succeeds only on the first frame after a switch.
            useBuzzCountdown = Mathf.Max(useBuzzCountdown - Time.deltaTime, 0);
        }

        public override bool IsGrounded()
        {
            return groundController.IsGrounded();
        }

        /// <summary>
        /// One entry per destination zone, filled by ZoneSetup and read by GetBestTarget.
        /// </summary>
        private List<AdjacentZone> adjacentZones = new List<AdjacentZone>();

        private Blink lastBlink;

        private enum Blink
        {
            None,
            Adjacent,
            This
        }

        /// <summary>
        /// matches is indexed like configuration.children, so GetBestTarget can look up the
        /// selected child directly. orbMatch is used instead in orb mode.
        /// </summary>
        private class AdjacentZone
        {
            public Zone zone;
            public bool[] matches;
            public bool orbMatch;
            public bool zoneCanOutputFromStack;
            public List<DoorBase> doorsToThisZone = new List<DoorBase>();
        }

        private Configuration currentChild;

        private SpawnableBase target;

        /// <summary>
        /// Resets both distances to float.MaxValue so the first candidate the sweep finds always
        /// wins.
        /// </summary>
        private void ClearMatchAndTarget(bool clearTarget)
        {
            if (clearTarget) { target = null; }

            closestMatchInZone = null;
            closestMatchInZoneSqrDistance = float.MaxValue;

            closestStackOutputInZone = null;
            closestStackOutputInZoneSqrDistance = float.MaxValue;
        }


        /// <summary>
        /// The sweep state. rotaryUpdateIndex counts fixed steps from 0 to 39, and
        /// iterationsPerFrame is the share of the spawnable list checked per step.
        /// </summary>
        private int rotaryUpdateIndex;
        private int totalIterations;
        private float iterationsPerFrame;
        private float closestMatchInZoneSqrDistance;
        private SpawnableBase closestMatchInZone;

        private float closestStackOutputInZoneSqrDistance;
        private SpawnableBase closestStackOutputInZone;
        private StackRelayManager stackRelayManager;

        protected override void FixedRotaryUpdate40()
        {
            base.FixedRotaryUpdate40();

            if (zoneSetupCountdown != -1) { return; }

            // Reads the results of the sweep that just ended before they are cleared, so the
            // target stays unchanged until the next sweep completes.
            target = GetBestTarget();

            totalIterations = (isOrb ? zone.GetSpawnablesByType(typeof(MagicalDoor)) : zone.spawnables).Count;
            // With 100 spawnables each step covers 2.5. Step 0 checks indices 0 to 1, step 1
            // checks 2 to 4, and step 39 checks 97 to 99.
            iterationsPerFrame = ((float)totalIterations) / 40f;
            rotaryUpdateIndex = 0;
            ClearMatchAndTarget(false);
        }

        private SpawnableBase GetBestTarget()
        {
            SpawnableBase bestTarget = closestMatchInZone;

            // Items already in the relay stack can be output at stack outputs, so for a non-orb
            // scanner those outputs count as targets only when the stack holds a match.
            bool foundInStack = isOrb ? false : StackContainsMatch(currentChild);

            // A stack output replaces the direct match only if no match was found or the output is
            // strictly closer.
            if (!isOrb && foundInStack && closestStackOutputInZone != null)
            {
                if (bestTarget == null)
                { bestTarget = closestStackOutputInZone; }
                else if (closestStackOutputInZoneSqrDistance < closestMatchInZoneSqrDistance)
                { bestTarget = closestStackOutputInZone; }
            }

            if (bestTarget != null) { return bestTarget; }

            // Reached only when nothing in the current zone qualifies. The nearest door among all
            // zones flagged as containing a match is returned.
            if (scansAdjacentZones)
            {
                DoorBase adjacentDoor = null;
                float adjacentSqrDistance = float.MaxValue;

                for (int i = 0; i < adjacentZones.Count; i++)
                {
                    AdjacentZone z = adjacentZones[i];
                    bool zoneContainsMatch;

                    if (!isOrb)
                    {
                        // Uses the matches snapshot taken at setup for the selected child. A zone
                        // also counts if the stack holds a match and something there can output
                        // from the stack.
                        zoneContainsMatch = z.matches[Mathf.RoundToInt(configuration.floatA)] || (foundInStack && z.zoneCanOutputFromStack);
                    }
                    else
                    {
                        zoneContainsMatch = z.orbMatch;
                    }

                    if (zoneContainsMatch)
                    {
                        for (int k = 0; k < z.doorsToThisZone.Count; k++)
                        {
                            DoorBase d = z.doorsToThisZone[k];
                            float sqrDistance = Vector2.SqrMagnitude(transform.position - d.transform.position);

                            if (sqrDistance < adjacentSqrDistance) { adjacentDoor = d; adjacentSqrDistance = sqrDistance; }
                        }
                    }
                }

                if (adjacentDoor != null) { return adjacentDoor; }
            }

            return null;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            // The setup bleep plays only on the first fixed step after the countdown was reset,
            // and only while carried.
            if (zoneSetupCountdown == zoneSetupTime && IsCarried())
            {
                bleepManager.AllocateAndPlay(zoneSetupBleep, transform, 1, -1);
            }
            if (zoneSetupCountdown != -1)
            {
                // Hitting 0 takes one more fixed step to run ZoneSetup, after which -1 marks setup
                // as done.
                if (zoneSetupCountdown == 0)
                {
                    ZoneSetup();
                    zoneSetupCountdown = -1f;
                }
                else
                {
                    zoneSetupCountdown = Mathf.Max(zoneSetupCountdown - Time.deltaTime, 0);
                }
            }

            if (zoneSetupCountdown == -1)
            {
                // Slice for this step. Step 39 runs to totalIterations so the rounding remainder
                // is not skipped.
                int startIndex = (int)(iterationsPerFrame * rotaryUpdateIndex);
                int endIndex = rotaryUpdateIndex == 39 ? totalIterations : (int)(iterationsPerFrame * (rotaryUpdateIndex + 1));

                List<SpawnableBase> beingIteratedUpon = isOrb ? zone.GetSpawnablesByType(typeof(MagicalDoor)) : zone.spawnables;

                for (int i = startIndex; i < endIndex; i++)
                {
                    // The list may have shrunk since totalIterations was counted at the start of
                    // the sweep.
                    if (i >= beingIteratedUpon.Count) { break; }

                    SpawnableBase s = beingIteratedUpon[i];

                    if (s == null) { continue; }

                    if (isOrb)
                    {
                        // For the orb, only unrevealed magical doors count as candidates.
                        if (!((MagicalDoor)s).IsRevealed())
                        {
                            float sqrDistance = Vector2.SqrMagnitude(transform.position - s.transform.position);
                            if (sqrDistance < closestMatchInZoneSqrDistance)
                            {
                                closestMatchInZone = s;
                                closestMatchInZoneSqrDistance = sqrDistance;
                            }
                        }
                        continue;
                    }

                    if (s == this) { continue; }

                    // -1 marks the distance as not yet computed, so a spawnable that is both a
                    // match and a stack output is measured once.
                    float sD = -1;

                    if (IsOrContainsMatch(s.GetConfiguration(false), currentChild))
                    {
                        if (sD == -1) { sD = Vector2.SqrMagnitude(transform.position - s.transform.position); }

                        if (sD < closestMatchInZoneSqrDistance)
                        {
                            closestMatchInZone = s;
                            closestMatchInZoneSqrDistance = sD;
                        }
                    }

                    if (CanOutputFromStack(s.GetConfiguration(false)))
                    {
                        if (sD == -1) { sD = Vector2.SqrMagnitude(transform.position - s.transform.position); }

                        if (sD < closestStackOutputInZoneSqrDistance)
                        {
                            closestStackOutputInZone = s;
                            closestStackOutputInZoneSqrDistance = sD;
                        }
                    }
                }
                rotaryUpdateIndex++;
            }
        }

        private void ZoneSetup()
        {
            ClearMatchAndTarget(true);

            if (scansAdjacentZones)
            {
                adjacentZones.Clear();

                for (int i = 0; i < zone.spawnables.Count; i++)
                {
                    DoorBase d = zone.spawnables[i] as DoorBase;

                    // Only doors leading to a different zone count, and only if they are not
                    // exit-only and do not block the scanner.
                    if (d != null && d.exitDoor.zone != d.zone && !d.IsExitOnly() && !d.BlocksScanner())
                    {
                        // Doors leading to an already-recorded zone are added to that entry
                        // instead of creating a new one.
                        AdjacentZone aZone = adjacentZones.FirstOrDefault(a => a.zone == d.exitDoor.zone);
                        if (aZone == null)
                        {
                            aZone = new AdjacentZone();
                            aZone.zone = d.exitDoor.zone;

                            if (!isOrb)
                            {
                                // Match flags for every child are computed once here, so switching
                                // children needs no rescan. Changes in the neighbouring zone after
                                // setup are not reflected until the next setup.
                                aZone.matches = new bool[configuration.children.Count];

                                for (int k = 0; k < aZone.zone.spawnables.Count; k++)
                                {
                                    FullMatchTest(aZone.zone.spawnables[k].GetConfiguration(false), aZone.matches);
                                    // Once a spawnable that can output from the stack has been
                                    // found, the rest are not tested for it.
                                    if (!aZone.zoneCanOutputFromStack)
                                    {
                                        aZone.zoneCanOutputFromStack = CanOutputFromStack(aZone.zone.spawnables[k].GetConfiguration(false));
                                    }
                                }
                            }
                            else
                            {
                                List<SpawnableBase> doors = aZone.zone.GetSpawnablesByType(typeof(MagicalDoor));

                                for (int k = 0; k < doors.Count; k++)
                                {
                                    if (!((MagicalDoor)doors[k]).IsRevealed())
                                    {
                                        aZone.orbMatch = true;
                                        break;
                                    }
                                }
                            }

                            adjacentZones.Add(aZone);
                        }

                        aZone.doorsToThisZone.Add(d);
                    }
                }
            }
        }

        /// <summary>
        /// True if this configuration can output from the stack, or if it can output from its
        /// children and any child, searched recursively, can.
        /// </summary>
        private bool CanOutputFromStack(Configuration searchIn)
        {
            if (searchIn.spawnableInfo.canOutputFromStack) { return true; }

            if (searchIn.spawnableInfo.canOutputFromItsChildren)
            {
                for (int i = 0; i < searchIn.children.Count; i++)
                {
                    if (CanOutputFromStack(searchIn.children[i]))
                    { return true; }
                }
            }
            return false;
        }

        private bool StackContainsMatch(Configuration searchFor)
        {
            var stack = stackRelayManager.GetRawStack();

            foreach (var s in stack)
            {
                if (IsOrContainsMatch(s, searchFor)) { return true; }
            }

            return false;
        }

        /// <summary>
        /// A configuration matches on equal prefabID when the searched-for item treats variations
        /// as minor or the variations are equal. Otherwise it recurses into children of containers
        /// that can output from their children.
        /// </summary>
        private bool IsOrContainsMatch(Configuration searchIn, Configuration searchFor)
        {
            if (searchIn.prefabID == searchFor.prefabID)
            {
                if (searchFor.spawnableInfo.variationsAreMinor || searchIn.variation == searchFor.variation) { return true; }
            }

            if (searchIn.spawnableInfo.canOutputFromItsChildren)
            {
                for (int i = 0; i < searchIn.children.Count; i++)
                {
                    if (IsOrContainsMatch(searchIn.children[i], searchFor)) { return true; }
                }
            }

            return false;
        }

        /// <summary>
        /// ORs match results for every child of this scanner into results. Entries already true are
        /// skipped, so calling it across many spawnables accumulates the zone's matches.
        /// </summary>
        private void FullMatchTest(Configuration searchIn, bool[] results)
        {
            for (int z = 0; z < results.Length; z++)
            {
                if (results[z]) { continue; }

                Configuration searchFor = configuration.children[z];

                if (searchIn.prefabID == searchFor.prefabID)
                {
                    if (searchFor.spawnableInfo.variationsAreMinor || searchIn.variation == searchFor.variation)
                    {
                        results[z] = true;
                        continue;
                    }
                }

                if (searchIn.spawnableInfo.canOutputFromItsChildren)
                {
                    for (int i = 0; i < searchIn.children.Count; i++)
                    {
                        if (IsOrContainsMatch(searchIn.children[i], searchFor))
                        {
                            results[z] = true;
                            continue;
                        }
                    }
                }
            }
        }
    }
}
