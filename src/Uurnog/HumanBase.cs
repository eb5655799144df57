/*
 * Base class for a character that walks, jumps and carries one pickupable at a time. Its
 * fixed-step work is in OnNormalFixedUpdate: it clamps speed, keeps two grounded-leniency
 * counters, reads the input manager and then calls Jump, PickUp, PutDown, Throw and
 * UseCarriedPickupable. OnNormalUpdate picks the mesh and footstep sounds; neither of these two is
 * called in this class, so they run only when something else calls them. A short delay window
 * after some actions queues further Jump, PickUp, PutDown and Use requests for replay. A flag
 * reset every FixedUpdate lets only one carry-changing action succeed per fixed step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Toolbox;
using CallaLia;
using DravaVia;

namespace Uurnog
{
    public abstract class HumanBase : DestructableBase
    {
        /// <summary>
        /// Requests that arrive while delayActionCountdown is nonzero are stored as one of these
        /// and replayed by OnDelayedAction.
        /// </summary>
        private enum DelayedAction { Jump, PickUp, PutDown, Use }

        /// <summary>
        /// Precise asks only the ground controller; Generous also accepts the two leniency
        /// counters, see IsGrounded.
        /// </summary>
        public enum GroundTestMode { Generous, Precise }
        #region Fields

        /// <summary>
        /// Starts full at maxHearts; GiveHeart never raises it above that cap.
        /// </summary>
        private int _numberOfHearts = maxHearts;

        [Header("Variations")]
        public HumanVariations humanVariations;
        /// <summary>
        /// Picked in OnSpawn by indexing humanVariations.variations with configuration.variation,
        /// and read for speeds, jump strength, throw vector, meshes and sounds.
        /// </summary>
        protected HumanVariations.Variation variation;

        public PickupHilight pickupHilight;
        public ColliderDetector spawnPickupBlocker;
        public PickupDetector pickupDetector;
        /// <summary>
        /// Bodies these two detectors report get an upward push when the human jumps: the first
        /// while empty-handed, the second while carrying.
        /// </summary>
        public PickupDetector jumpPushDetector;
        public PickupDetector carryJumpPushDetector;

        [Header("Input")]
        public bool controlledByInputManager = true;

        /// <summary>
        /// The carrying methods switch these two together: pickUpCollider is active while something
        /// is carried, regularCollider otherwise.
        /// </summary>
        [Header("Colliders")]
        public GameObject regularCollider;
        public GameObject pickUpCollider;

        [Header("Pickupables")]
        public float carryHeight = 1.28f;
        public float jumpPushMultiplier = 1.15f;
        public float throwMargin = 0.1f;

        [Header("Animation")]
        public MeshFilter meshFilter;
        protected EyeAnimator eyeAnimator;
        protected CycleAnimator cycleAnimator;

        [Header("Ground Test")]
        public Collider2D groundedTestCollider;
        public Collider2D airTestCollider;
        /// <summary>
        /// Refilled each fixed step the ground controller reports ground and counted down
        /// otherwise, so the Generous test stays true for a few fixed steps after the ground is
        /// left.
        /// </summary>
        public int groundedExtraFrames = 4;
        private int groundedExtraCountdown;
        /// <summary>
        /// If the height stays within failsafeGroundedThreshold of failsafeY for
        /// failsafeGroundedFrames fixed steps, the countdown hits 0 and the Generous test reports
        /// grounded; with 0.1 and 23, a y that moves less than 0.1 over 23 steps counts as
        /// grounded.
        /// </summary>
        public float failsafeGroundedThreshold = 0.1f;
        public int failsafeGroundedFrames = 23;
        private float failsafeY;
        private int failsafeGroundedCountdown;

        [Header("Delayed Actions")]
        public int delayActionDuration = 3;
        public int delayActionFixedFrames = 3;
        private int delayActionCountdown;
        private QueueDelayMachine<DelayedAction> delayedActions;

        [Header("Debug")]
        public ControlsVisualizer controlsVisualizerPrefab;
        private ControlsVisualizer controlsVisualizer;
        #endregion

        #region Variables
        public int numberOfHearts
        {
            get
            {
                return _numberOfHearts;
            }
            protected set
            {
                _numberOfHearts = value;
            }
        }

        public bool blockControls { get; set; }
        protected HumanInputManagerBase inputManager { get; private set; }

        public PickupableBase carriedPickupable { get; protected set; }

        protected ModeManager modeManager;
        protected LayerManager layerManager;

        /// <summary>
        /// Caps enforced by GiveCoins and GiveHeart.
        /// </summary>
        public const int maxCoins = 99, maxHearts = 2;

        public int numberOfCoins { get; private set; }

        /// <summary>
        /// Target horizontal speed from the last SetSpeed call; its sign turns the human and zero
        /// selects the standing mesh.
        /// </summary>
        private float speed;

        protected PickupableBase hilightedPickupable;

        private GroundController _groundController;

        /// <summary>
        /// Looked up on first use and cached afterwards.
        /// </summary>
        public GroundController groundController
        {
            get
            {
                if (_groundController == null)
                {
                    _groundController = GetComponent<GroundController>();
                }
                return _groundController;
            }
        }

        #endregion

        #region Methods
        #region Spawn / Despawn

        protected override void OnSpawn()
        {
            base.OnSpawn();
            cycleAnimator = GetComponent<CycleAnimator>();
            eyeAnimator = GetComponent<EyeAnimator>();

            layerManager = Octopus.GetManager<LayerManager>();
            modeManager = Octopus.GetManager<ModeManager>();
            inputManager = Octopus.GetManager<HumanInputManagerBase>();

            // configuration.variation must be a valid index into the variations list.
            variation = humanVariations.variations[configuration.variation];
            // Starts the failsafe at its full count so it does not report a freshly spawned human
            // as grounded right away.
            failsafeGroundedCountdown = failsafeGroundedFrames;

            delayedActions = new QueueDelayMachine<DelayedAction>(delayActionFixedFrames, OnDelayedAction);
        }
        #endregion
        #region Updates

        void LateUpdate()
        {
            // Only an empty-handed human gets a highlight, and PickUp acts only on the pickupable
            // chosen here, the closest one pickupDetector reports.
            hilightedPickupable = carriedPickupable == null ? pickupDetector.GetClosestPickupable(pickupDetector.transform.position) : null;
            if (hilightedPickupable == null)
            {
                pickupHilight.Disable();
            }
            else
            {
                pickupHilight.Enable();
                pickupHilight.transform.SetPositionXY(hilightedPickupable.transform.position);
                pickupHilight.transform.rotation = hilightedPickupable.transform.rotation;
            }

            if (carriedPickupable != null)
            {
                // Each frame the carried pickupable is put back at (0, carryHeight) in local space
                // with no rotation, holding it above the human whatever its physics did.
                carriedPickupable.transform.SetPositionXYLocal(new Vector2(0, carryHeight));
                carriedPickupable.transform.localRotation = Quaternion.identity;
            }
        }

        protected void OnNormalUpdate()
        {
            // An x scale of -1 mirrors the mesh to face left.
            meshFilter.transform.localScale = new Vector2(configuration.direction, 1);

            HumanVariations.AnimationState animationState = carriedPickupable == null ? variation.normalState : variation.carryingState;

            if (!IsGrounded(GroundTestMode.Generous))
            {
                meshFilter.sharedMesh = animationState.jumping;
                // Resetting lastWalkFrame makes the first walk frame after landing or stopping
                // count as a change, so its footstep can play.
                lastWalkFrame = -1;
            }
            else if (speed == 0)
            {
                meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? animationState.eyesClosed : animationState.standing;
                lastWalkFrame = -1;
            }
            else
            {
                int frame = cycleAnimator.GetFrame();
                // A footstep plays once when the cycle enters frame 0 or 2, not on every update
                // spent on that frame.
                if (lastWalkFrame != frame)
                {
                    if (frame == 0 || frame == 2)
                    {
                        int pitchesPerBasePitch = variation.footstepSFX.GetNumberOfClipsPerBasePitch();

                        int clipIndex = UnityEngine.Random.Range(0, pitchesPerBasePitch);
                        // Frame 0 always ends with an even clip index, frame 2 with an odd one or
                        // 0: with 4 clips, a roll of 1 or 3 on frame 0 becomes 0 or 2, and a roll
                        // of 2 on frame 2 becomes 1.
                        if (clipIndex >= 1 && ((clipIndex % 2 == 0) ^ (frame == 0)))
                        {
                            clipIndex--;
                        }

                        bleepManager.AllocateAndPlay(variation.footstepSFX, clipIndex, transform, 1, -1);
                    }
                    lastWalkFrame = frame;
                }

                meshFilter.sharedMesh = animationState.walkCycle[frame];
            }
        }
        private int lastWalkFrame = -1;

        protected void OnNormalFixedUpdate()
        {
            // Clamps horizontal velocity to plus or minus maxSpeed while keeping vertical
            // velocity.
            if (rigidbody2D.velocity.x > variation.maxSpeed)
            {
                rigidbody2D.velocity = new Vector2(variation.maxSpeed, rigidbody2D.velocity.y);
            }
            if (rigidbody2D.velocity.x < -variation.maxSpeed)
            {
                rigidbody2D.velocity = new Vector2(-variation.maxSpeed, rigidbody2D.velocity.y);
            }

            // Only one of the two test colliders is enabled at a time, chosen by the Generous
            // ground test.
            groundedTestCollider.enabled = IsGrounded(GroundTestMode.Generous);
            airTestCollider.enabled = !groundedTestCollider.enabled;

            if (groundController.IsGrounded())
            {
                groundedExtraCountdown = groundedExtraFrames;
            }
            else
            {
                groundedExtraCountdown = Mathf.Max(groundedExtraCountdown - 1, 0);
            }

            // failsafeY follows the height only in jumps of at least failsafeGroundedThreshold;
            // smaller drift lets the countdown run down.
            if (Mathf.Abs(transform.position.y - failsafeY) >= failsafeGroundedThreshold)
            {
                failsafeGroundedCountdown = failsafeGroundedFrames;
                failsafeY = transform.position.y;
            }
            else
            {
                failsafeGroundedCountdown = Mathf.Max(failsafeGroundedCountdown - 1, 0);
            }

            // Inputs are read only when the input manager drives this human and controls are not
            // blocked; buttons are handled in this order, then SetSpeed.
            if (controlledByInputManager && !blockControls)
            {
                if (inputManager.PressedJump())
                {
                    Jump();
                }
                if (inputManager.PressedPickup())
                {
                    PickUp();
                }
                if (inputManager.PressedPutdown())
                {
                    PutDown();
                }
                if (inputManager.PressedThrow())
                {
                    Throw();
                }
                if (inputManager.PressedUse())
                {
                    UseCarriedPickupable(true);
                }

                SetSpeed(inputManager.GetHorizontal(), inputManager.IsWalkingSlow());
            }

            // A zero speed leaves the facing unchanged.
            if (configuration.direction == 1 && speed < 0)
            {
                configuration.direction = -1;
            }
            if (configuration.direction == -1 && speed > 0)
            {
                configuration.direction = 1;
            }

            // A carried pickupable facing the other way is turned to face like the human.
            if (carriedPickupable != null)
            {
                Configuration carriedConfiguration = carriedPickupable.GetConfiguration(false);
                if (carriedConfiguration.direction == -configuration.direction)
                {
                    carriedConfiguration.direction = configuration.direction;
                }
            }
            // Give priority to the regular collider
            if (pickUpCollider.activeSelf && carriedPickupable == null)
            {
                regularCollider.SetActive(true);
                pickUpCollider.SetActive(false);
            }

            // Counted down before the queue is updated, so a replay in this step already sees the
            // lowered count.
            delayActionCountdown = Mathf.Max(delayActionCountdown - 1, 0);
            // Advances the queue by one fixed step.
            delayedActions.Update(1);
        }
        #endregion
        #region Functions

        private void DelayActions()
        {
            // Opens the window in which Jump, PickUp, PutDown and UseCarriedPickupable queue
            // themselves instead of acting; Throw and Release never queue.
            delayActionCountdown = delayActionDuration;
        }

        /// <summary>
        /// Replays a queued request through the same entry point; if the window is still open then,
        /// the request queues itself again.
        /// </summary>
        private void OnDelayedAction(DelayedAction delayedAction)
        {
            switch (delayedAction)
            {
                case DelayedAction.Jump:
                    Jump();
                    break;
                case DelayedAction.PickUp:
                    PickUp();
                    break;
                case DelayedAction.PutDown:
                    PutDown();
                    break;
                case DelayedAction.Use:
                    UseCarriedPickupable(true);
                    break;
                default:
                    throw new InvalidOperationException("Invalid action!");
            }
        }

        /// <summary>
        /// Derived classes can add conditions; this one only requires something carried, which
        /// UseCarriedPickupable relies on before calling Use.
        /// </summary>
        protected virtual bool VerifyUseCarriedPickupable(bool wasActiveDecision)
        {
            return carriedPickupable != null;
        }
        protected virtual void OnJump()
        {

        }
        protected virtual void OnTooExpensive(PickupableBase pickupable)
        {

        }
        protected virtual void OnThrow()
        {

        }
        protected virtual void OnDoubleJump()
        {

        }
        protected virtual void OnPurchase()
        {

        }
        /// <summary>
        /// allowAirJump lets PutDown jump in mid-air; otherwise a jump needs the Generous ground
        /// test.
        /// </summary>
        protected void Jump(bool allowAirJump = false)
        {
            if (controlsVisualizer != null)
            {
                controlsVisualizer.OnJump();
            }

            // The visualizer is told before this check, so a queued press still shows.
            if (delayActionCountdown != 0)
            {
                delayedActions.Delay(DelayedAction.Jump);
                return;
            }
            if (IsGrounded(GroundTestMode.Generous) || allowAirJump)
            {
                // Pushed bodies get their vertical velocity replaced by jumpStrength times
                // jumpPushMultiplier: with strength 10 and 1.15 they get 11.5 while the human gets
                // 10.
                List<PickupableBase> jumpPushPickupables = (carriedPickupable == null ? jumpPushDetector : carryJumpPushDetector).GetPickupables();
                for (int i = 0; i < jumpPushPickupables.Count; i++)
                {
                    if (jumpPushPickupables[i].HasRigidbody())
                    {
                        jumpPushPickupables[i].rigidbody2D.velocity = new Vector2(jumpPushPickupables[i].rigidbody2D.velocity.x, variation.jumpStrength * jumpPushMultiplier);
                    }
                }

                rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, variation.jumpStrength);
                bleepManager.AllocateAndPlay(variation.jumpSFX, transform, 1, -1);
            }
            // The delay window opens and OnJump runs whether or not the ground test passed.
            DelayActions();

            OnJump();
        }
        protected void UseCarriedPickupable(bool wasActiveDecision)
        {
            if (controlsVisualizer != null)
            {
                controlsVisualizer.OnUse();
            }

            if (delayActionCountdown != 0)
            {
                delayedActions.Delay(DelayedAction.Use);
                return;
            }

            if (VerifyUseCarriedPickupable(wasActiveDecision))
            {
                carriedPickupable.Use();
            }
        }
        /// <summary>
        /// Left and right are shown with the press strength as a positive amount.
        /// </summary>
        public void SetSpeed(float horizontal, bool walkingSpeed)
        {
            if (controlsVisualizer != null)
            {
                if (horizontal < 0)
                {
                    controlsVisualizer.Left(-horizontal);
                }
                if (horizontal > 0)
                {
                    controlsVisualizer.Right(horizontal);
                }
            }

            // Walk or run speed scaled by the axis: with runSpeed 6 and horizontal -0.5 the target
            // is -3, which turns the human left.
            float speed = walkingSpeed ? variation.walkSpeed : variation.runSpeed;
            speed *= horizontal;

            this.speed = speed;

            groundController.SetTargetVelocity(new Vector2(speed, 0));
        }
        public HumanVariations.Variation GetVariation()
        {
            return variation;
        }
        public bool IsGrounded(GroundTestMode groundTestMode)
        {
            switch (groundTestMode)
            {
                case GroundTestMode.Precise:
                    return groundController.IsGrounded();
                case GroundTestMode.Generous:
                    // Grounded if the controller says so, if the failsafe countdown has reached 0,
                    // or while groundedExtraCountdown is still above 0.
                    return groundController.IsGrounded() || failsafeGroundedCountdown == 0 || groundedExtraCountdown != 0;
                default:
                    throw new NotImplementedException("This GroundTestMode doesn't exist!");
            }
        }
        public virtual bool GiveCoins(int count)
        {
            // Returns false only when already full; otherwise the total is clipped, so 97 plus 5
            // gives 99 and true.
            if (numberOfCoins == maxCoins)
            {
                return false;
            }

            numberOfCoins = Mathf.Min(numberOfCoins + count, maxCoins);
            return true;
        }
        public virtual void GiveHeart()
        {
            numberOfHearts = Mathf.Min(numberOfHearts + 1, maxHearts);
        }
        #endregion

        #region Exclusive Actions
        private bool allowExclusiveActions = true;

        /// <summary>
        /// Reset every fixed step after the base update, so one carry-changing action per step can
        /// reserve it.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            allowExclusiveActions = true;
        }

        protected bool CanPerformFrameExclusiveAction()
        {
            return allowExclusiveActions;
        }
        protected void ReserveFrameExclusiveAction()
        {
            allowExclusiveActions = false;
        }
        #endregion
        #region Pickupables 2
        /// <summary>
        /// Refuses if an exclusive action already ran this step, if anything overlaps
        /// spawnPickupBlocker, or if something is carried; on success the spawned pickupable is
        /// parented and placed like a picked-up one, with no price, OnPickup or shift of the human.
        /// </summary>
        public bool SpawnAndPickUp(Configuration spawnConfiguration, bool playSound)
        {
            if (!CanPerformFrameExclusiveAction())
            {
                return false;
            }

            if (spawnPickupBlocker.GetColliders().Count != 0)
            {
                return false;
            }

            if (carriedPickupable != null)
            {
                return false;
            }

            if (spawnConfiguration.direction == -configuration.direction)
            {
                spawnConfiguration.direction = configuration.direction;
            }

            // Spawned at the world point carryHeight above the human.
            PickupableBase spawnedPickupable = (PickupableBase)SpawnableBase.Spawn(spawnConfiguration, zone, transform.TransformPoint(new Vector2(0, carryHeight)), false);

            carriedPickupable = spawnedPickupable;
            hilightedPickupable = null;
            carriedPickupable.Pickup(this);

            carriedPickupable.transform.parent = transform;
            carriedPickupable.transform.SetPositionXYLocal(new Vector2(0, carryHeight));
            carriedPickupable.transform.localRotation = Quaternion.identity;

            regularCollider.SetActive(false);
            pickUpCollider.SetActive(true);

            if (playSound)
            {
                bleepManager.AllocateAndPlay(variation.pickUpSFX, transform, 1, -1);
            }

            ReserveFrameExclusiveAction();

            return true;
        }
        public void PickUp()
        {
            if (controlsVisualizer != null)
            {
                controlsVisualizer.OnPickup();
            }
            // The exclusive-action check comes before queueing, so a press in a step already used
            // is dropped rather than queued.
            if (!CanPerformFrameExclusiveAction())
            {
                return;
            }

            if (delayActionCountdown != 0)
            {
                delayedActions.Delay(DelayedAction.PickUp);
                return;
            }
            if (hilightedPickupable == null)
            {
                return;
            }
            if (carriedPickupable != null)
            {
                return;
            }
            // A pickupable already held by another human is skipped.
            if (hilightedPickupable.GetCarryingHuman() != null)
            {
                return;
            }

            // The price is paid before OnPickup runs.
            if (!PurchaseUnlessFree(hilightedPickupable))
            {
                return;
            }

            // A true result from OnPickup ends here with nothing carried; the purchase has already
            // been made.
            if (hilightedPickupable.OnPickup(this))
            {
                return;
            }

            carriedPickupable = hilightedPickupable;

            // Sampled before Pickup and reparenting.
            bool grounded = carriedPickupable.IsGrounded();

            hilightedPickupable = null;

            carriedPickupable.Pickup(this);
            // Pickup may clear carriedPickupable through callbacks. In that case nothing is carried,
            // so only the sound and the exclusive-action reservation remain.
            if (carriedPickupable == null)
            {
                bleepManager.AllocateAndPlay(variation.pickUpSFX, transform, 1, -1);
                ReserveFrameExclusiveAction();
                return;
            }
            Configuration carriedConfiguration = carriedPickupable.GetConfiguration(false);
            if (carriedConfiguration.direction == -configuration.direction)
            {
                carriedConfiguration.direction = configuration.direction;
            }

            carriedPickupable.transform.parent = transform;
            carriedPickupable.transform.SetPositionXYLocal(new Vector2(0, carryHeight));
            carriedPickupable.transform.localRotation = Quaternion.identity;

            // Moves the human down one unit; PutDown moves it up one unit.
            transform.position += Vector3.down;

            // Picking up something that was not on the ground drops the grounded leniency, clears
            // the ground controller and opens the delay window.
            if (!grounded)
            {
                groundedExtraCountdown = 0;
                groundController.Clear();
                DelayActions();
            }

            regularCollider.SetActive(false);
            pickUpCollider.SetActive(true);

            bleepManager.AllocateAndPlay(variation.pickUpSFX, transform, 1, -1);

            ReserveFrameExclusiveAction();
        }
        /// <summary>
        /// Pays from numberOfCoins: with 5 coins and price 3 the human keeps 2 and the price is set
        /// to 0; a price above the coins calls OnTooExpensive and fails, and price 0 passes without
        /// OnPurchase.
        /// </summary>
        protected bool PurchaseUnlessFree(PickupableBase pickupable)
        {
            Configuration pickupableConfiguration = pickupable.GetConfiguration(false);

            if (pickupableConfiguration.price > numberOfCoins)
            {
                OnTooExpensive(pickupable);
                return false;
            }

            if (pickupableConfiguration.price > 0)
            {
                OnPurchase();
            }

            numberOfCoins -= pickupableConfiguration.price;
            pickupableConfiguration.price = 0;
            return true;
        }

        public void PutDown()
        {
            if (controlsVisualizer != null)
            {
                controlsVisualizer.OnPutdown();
            }
            if (!CanPerformFrameExclusiveAction())
            {
                return;
            }

            if (delayActionCountdown != 0)
            {
                delayedActions.Delay(DelayedAction.PutDown);
                return;
            }
            if (carriedPickupable == null)
            {
                return;
            }

            bool wasDoubleJump = false;

            // In mid-air the put-down comes with an air jump, which acts at once because the delay
            // window was checked closed above.
            if (!IsGrounded(GroundTestMode.Precise))
            {
                Jump(true);
                wasDoubleJump = true;
            }

            transform.position += Vector3.up;

            // Placed 1.5 units below the human in its local space before being moved under the
            // zone's spawnablesRoot.
            carriedPickupable.transform.SetPositionXYLocal(new Vector2(0, -1.5f));
            carriedPickupable.transform.parent = zone.spawnablesRoot;
            carriedPickupable.Release();

            // Keeps only the human's horizontal velocity.
            carriedPickupable.rigidbody2D.velocity = Vector2.Scale(rigidbody2D.velocity, Vector2.right);
            carriedPickupable.rigidbody2D.angularVelocity = 0;

            regularCollider.SetActive(true);
            pickUpCollider.SetActive(false);

            bleepManager.AllocateAndPlay(variation.putDownSFX, transform, 1, -1);

            if (wasDoubleJump)
            {
                OnDoubleJump();
            }

            carriedPickupable.PutDown();
            carriedPickupable = null;

            // Clearing the leniency and opening the delay window keep a quick follow-up press from
            // acting at once.
            groundedExtraCountdown = 0;
            DelayActions();

            ReserveFrameExclusiveAction();
        }
        /// <summary>
        /// Not subject to the delay window.
        /// </summary>
        public void Throw()
        {
            if (controlsVisualizer != null)
            {
                controlsVisualizer.OnThrow();
            }
            if (!CanPerformFrameExclusiveAction())
            {
                return;
            }

            if (carriedPickupable == null)
            {
                return;
            }

            carriedPickupable.transform.parent = zone.spawnablesRoot;
            carriedPickupable.Release();

            carriedPickupable.rigidbody2D.position = rigidbody2D.position + new Vector2(0, carryHeight + throwMargin);
            // Human velocity plus throwVector mirrored by facing: velocity (2, 0), throwVector (5,
            // 3) and direction -1 give (-3, 3).
            carriedPickupable.rigidbody2D.velocity = rigidbody2D.velocity + Vector2.Scale(variation.throwVector, new Vector2(configuration.direction, 1));
            carriedPickupable.rigidbody2D.angularVelocity = 0;

            carriedPickupable = null;

            regularCollider.SetActive(true);
            pickUpCollider.SetActive(false);

            bleepManager.AllocateAndPlay(variation.throwSFX, transform, 1, -1);

            OnThrow();

            ReserveFrameExclusiveAction();
        }
        /// <summary>
        /// Drops the carried pickupable with no sound and no callback, only stopping its spin.
        /// </summary>
        public void Release()
        {
            if (!CanPerformFrameExclusiveAction())
            {
                return;
            }

            if (carriedPickupable == null)
            {
                return;
            }

            carriedPickupable.transform.parent = zone.spawnablesRoot;
            carriedPickupable.Release();

            carriedPickupable.rigidbody2D.angularVelocity = 0;

            carriedPickupable = null;

            regularCollider.SetActive(true);
            pickUpCollider.SetActive(false);

            ReserveFrameExclusiveAction();
        }
        #endregion
        #region Destroyers

        /// <summary>
        /// Drops anything carried without the exclusive-action check, removes the highlight object,
        /// then despawns through the base class.
        /// </summary>
        public override void Despawn(bool wasDamaged)
        {
            if (carriedPickupable != null)
            {
                carriedPickupable.transform.parent = zone.spawnablesRoot;
                carriedPickupable.Release();
                carriedPickupable = null;
                regularCollider.SetActive(true);
                pickUpCollider.SetActive(false);
            }

            Destroy(pickupHilight.gameObject);

            base.Despawn(wasDamaged);
        }
        #endregion
        #endregion
    }
}
