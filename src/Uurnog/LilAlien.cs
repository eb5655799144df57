using UnityEngine;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// A walking gun type enemy with a charging attack that can be picked up.
	/// </summary>
	public class LilAlien : PickupableBase
	{
		/// <summary>
		/// The enum that states what each state index is.
		/// </summary>
		private enum StateEnum
		{
			Init,
			Walking,
			Charging,
			Waiting,
			Carried
		}

		[System.Serializable]
		public class MeshCollection
		{
			/// <summary>
			/// The regular mesh used for most things.
			/// </summary>
			public Mesh normal;

			/// <summary>
			/// The mesh used when eyes are closed suitbable for most things.
			/// </summary>
			public Mesh closeEyes;

			/// <summary>
			/// The walk cycle used only when in walking state.
			/// </summary>
			public Mesh[] walkCycle;

			/// <summary>
			/// The charge cycle used when walking then charging and in hands.
			/// </summary>
			public Mesh[] chargeCycle;

			/// <summary>
			/// The charge cycle used when walking then charging and in hands but
			/// next shot is triple.
			/// </summary>
			public Mesh[] tripleChargeCycle;
		}

		[System.Serializable]
		public class Variation
		{
			[Header("Behaviour")]

			/// <summary>
			/// The bullet that's instantiated when it shoots.
			/// </summary>
			public Bullet bulletPrefab;

			/// <summary>
			/// Whether the bullet cannot kill this shooter.
			/// </summary>
			public bool bulletImmunity;

			[Header("Visuals")]

			/// <summary>
			/// The particle color used when it's hurt.
			/// </summary>
			public Color particleColor;

			/// <summary>
			/// The mesh collection to use when it doesn't have spikes.
			/// </summary>
			public MeshCollection meshCollection;

			/// <summary>
			/// The mesh collection to use when it has spikes.
			/// </summary>
			public MeshCollection spikyMeshCollection;
		}

		/// <summary>
		/// The mesh collection currently in use.
		/// </summary>
		private MeshCollection meshCollection;

		private StateMachine stateMachine;

		[Header("General")]

		/// <summary>
		/// The gameObject that spikes is put in.
		/// </summary>
		public GameObject spikes;

		/// <summary>
		/// Whether the enemy is on the ground.
		/// </summary>
		private GroundController groundController;

		/// <summary>
		/// Whether the alien can walk.
		/// </summary>
		private bool canWalk;

		/// <summary>
		/// Used for the animation cursor in the charging state.
		/// </summary>
		private float chargeAnimationCursor;

		/// <summary>
		/// Used to determine the mesh.
		/// </summary>
		public MeshFilter meshFilter;

		/// <summary>
		/// Used to determine when the eyes are closed and open.
		/// </summary>
		private EyeAnimator eyeAnimator;

		/// <summary>
		/// Used for the walking.
		/// </summary>
		private CycleAnimator cycleAnimator;

		[Header("Sound")]

		/// <summary>
		/// The bleep played when it steps.
		/// </summary>
		public Bleep footstepSFX;

		/// <summary>
		/// The mesh frame the alien was last on.
		/// </summary>
		private int lastWalkFrame;

		/// <summary>
		/// Toggle between odd even footsteps.
		/// </summary>
		private bool walkOddEven;

		/// <summary>
		/// The bleep played when charging up a shot.
		/// </summary>
		public Bleep chargeSFX;

		/// <summary>
		/// State of the animation cursor last frame to see if we needed a toggle
		/// sound.
		/// </summary>
		private bool lastChargeFlag = false;

		[Header("Variations")]

		/// <summary>
		/// The alien variations.
		/// </summary>
		public Variation[] variations;

		/// <summary>
		/// Current variation determining the bullet and color.
		/// </summary>
		private Variation variation;

		[Header("Shooting")]

		/// <summary>
		/// The point the bullets shoot out of.
		/// </summary>
		public Transform gunPoint;

		/// <summary>
		/// The detector to in binary form dtermine whether a shot is blocked.
		/// </summary>
		public ColliderDetector shotBlockDetector;

		/// <summary>
		/// Whether the next shot is triple.
		/// </summary>
		private bool nextShotIsTriple;

		[Header("Movement")]

		/// <summary>
		/// The force used to walk forward.
		/// </summary>
		public float moveForce = 32.0f;

		/// <summary>
		/// Maximum angle offset to not be counted as a grounded for walking.
		/// </summary>
		public float maxAngleOffset = 10.0f;

		[Header("Timing")]

		/// <summary>
		/// The time that the alien walks before it goes to charging state.
		/// </summary>
		public float walkTime = 2.0f;

		/// <summary>
		/// The time that the alien charges before it goes to waiting state.
		/// </summary>
		public float chargeTime = 0.5f;

		/// <summary>
		/// The time that the alien waits before it goes to walk state.
		/// </summary>
		public float waitTime = 0.5f;

		/// <summary>
		/// The time between shots while the alien is carried.
		/// </summary>
		public float carriedShootTime = 0.6f;

		[Header("Animation")]

		/// <summary>
		/// Alters the charge frequency.
		/// </summary>
		public AnimationCurve chargeFrequency = AnimationCurve.Linear(0.0f, 20.0f, 1.0f, 1.0f);
		
		/// <summary>
		/// Alters the charge pitch.
		/// </summary>
		public AnimationCurve shootPitch = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 2.0f);

		/// <summary>
		/// The speed the bullet goes out of the alien.
		/// </summary>
		public float bulletSpeed = 10.0f;

		/// <summary>
		/// The angle difference between the normal and two side triple shot.
		/// </summary>
		public float tripleShotAngle = 15.0f;

		/// <summary>
		/// The time it takes for the triple shot to reactivate.
		/// </summary>
		public float tripleShotReactivationTime = 0.3f;

		/// <summary>
		/// The fractional amount the bullets inherits velocity from the gun.
		/// </summary>
		public float inheritVelocity = 0.5f;

		private float tripleShotReactivationCountdown;

		protected override void OnSpawn()
		{
			base.OnSpawn();
			groundController = GetComponent<GroundController>();
			eyeAnimator = GetComponent<EyeAnimator>();
			cycleAnimator = GetComponent<CycleAnimator>();
			variation = variations[configuration.variation];
			meshCollection = configuration.spikes ? variation.spikyMeshCollection : variation.meshCollection;
			if (configuration.spikes)
				spikes.SetActive(true);
			damageEffectColor = variation.particleColor;
			// floatB holds the saved state index, so a respawn resumes in the state that was last
			// entered.
			stateMachine = new StateMachine((int)configuration.floatB, true, false,
			new StateMachine.State
			(
				null, InitUpdate
			),
			new StateMachine.State
			(
				WalkingEnter, WalkingUpdate, WalkingFixedUpdate
			),
			new StateMachine.State
			(
				ChargingEnter, ChargingUpdate
			),
			new StateMachine.State
			(
				ShootingEnter, ShootingUpdate
			),
			new StateMachine.State
			(
				CarriedEnter, CarriedUpdate
			));
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			// Carrying is checked every fixed frame; being picked up forces Carried and being put
			// down always returns to Walking.
			if (IsCarried() && stateMachine.GetCurrentState() != (int)StateEnum.Carried)
				stateMachine.ChangeState((int)StateEnum.Carried);
			if (!IsCarried() && stateMachine.GetCurrentState() == (int)StateEnum.Carried)
				stateMachine.ChangeState((int)StateEnum.Walking);
			stateMachine.FixedUpdate();
		}

		protected override void Update()
		{
			base.Update();
			//flip the mesh when it's pointing the other way
			meshFilter.transform.localScale = new Vector3(configuration.direction, 1.0f, 1.0f);
			tripleShotReactivationCountdown = Mathf.Max(tripleShotReactivationCountdown - Time.deltaTime, 0.0f);
			stateMachine.Update();
		}

		protected override bool OnIsUsableByPlayer()
		{
			return true;
		}

		protected override void OnUse()
		{
			nextShotIsTriple = true;
		}

		/// <summary>
		/// Shoots out the bullet in the right direction with the right magnitude.
		/// Shoots up to 3 bullets in a triple shot.
		/// </summary>
		private void Shoot(bool triple)
		{
			//shoot center
			Shoot(0.0f);
			//do the triple shot
			if (triple)
			{
				Shoot(-tripleShotAngle);
				Shoot(tripleShotAngle);
			}
		}

		/// <summary>
		/// Bottom function of Shoot, this actually handles the shooting business.
		/// </summary>
		private void Shoot(float angle)
		{
			Vector2 toVector = (Vector2)(transform.right * ((float)configuration.direction) * bulletSpeed);
			// Rotation is multiplied by direction so a positive angle mirrors correctly when
			// facing left.
			Vector2 vectorToAngle = (Vector2)(Quaternion.Euler(0.0f, 0.0f, angle * configuration.direction) * toVector);
			//inherit the velocity
			//if being carried, take the carrying human's velocity
			if (IsCarried())
				vectorToAngle += GetCarryingHuman().rigidbody2D.velocity * inheritVelocity;
			//otherwise just take the gun's
			else
				vectorToAngle += rigidbody2D.velocity * inheritVelocity;
			// The aim vector stays the unrotated centre shot, so side bullets of a triple share
			// the centre's target.
			Bullet.Create(variation.bulletPrefab, collider2Ds, GetCarryingHuman(), zone, gunPoint.position, vectorToAngle, toVector, 1.0f, variation.bulletImmunity ? this : null, GetCarryingHuman());
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}

		/// <summary>
		/// The temporary state the lil alien goes into when spawned.
		/// </summary>
		private void InitUpdate()
		{
			// Init lasts one update: it sets the mesh and moves straight to Walking.
			meshFilter.sharedMesh = meshCollection.normal;
			stateMachine.ChangeState((int)StateEnum.Walking);
		}

		/// <summary>
		/// The state in which the enemy walks forward for X amount of time.
		/// </summary>
		private void WalkingEnter()
		{
			//initialize the walk countdown
			configuration.floatA = walkTime;
			//remember it in case it's picked up to resume the shooting state
			//that the alien was in.
			configuration.floatB = stateMachine.GetCurrentState();
			//the last walk frame of the cycle animator
			lastWalkFrame = cycleAnimator.GetFrame();
			//reset the triple shot flag
			nextShotIsTriple = false;
			//reset that we cannot walk yet until it touches ground
			canWalk = false;
		}

		private void WalkingUpdate()
		{
			//listen for walk start cycle to play sound
			int currentWalkFrame = cycleAnimator.GetFrame();
			//set the mesh
			meshFilter.sharedMesh = meshCollection.walkCycle[currentWalkFrame];
			//if we changed the frame and the the alien is able to walk, then do so
			if (lastWalkFrame != currentWalkFrame && canWalk)
			{
				//only play for the 0th frame
				if (currentWalkFrame == 0)
				{
					// Picks a random clip and, when it would break the alternation, steps down one
					// so odd and even clips alternate; index 0 is never adjusted.
					int number = footstepSFX.GetNumberOfClipsPerBasePitch();
					int rand = Random.Range(0, number);
					//alternate between odd and even clips
					if (rand >= 1 && (rand % 2 == 0) != walkOddEven)
						rand -= 1;
					walkOddEven = !walkOddEven;
					bleepManager.AllocateAndPlay(footstepSFX, rand, transform);
				}
				lastWalkFrame = currentWalkFrame;
			}
			//count down the timer
			configuration.floatA = Mathf.Max(configuration.floatA - Time.deltaTime, 0.0f);
			//do the charging state
			if (configuration.floatA == 0.0f)
			{
				// If the firing line is blocked after walking, it skips charging and goes straight
				// to Waiting, which still turns it around.
				if (shotBlockDetector.GetColliders().Count == 0)
				//change to charge if clear
					stateMachine.ChangeState((int)StateEnum.Charging);
				else
				//change to wait if blocked
					stateMachine.ChangeState((int)StateEnum.Waiting);
			}
		}

		private void WalkingFixedUpdate()
		{
			//only walk when it's grounded
			canWalk = groundController.IsGrounded() && (Mathf.Abs(Mathf.DeltaAngle(Mathf.Atan2(transform.up.x, -transform.up.y) * Mathf.Rad2Deg, 180.0f)) < maxAngleOffset);
			if (canWalk)
				rigidbody2D.AddRelativeForce(new Vector2(configuration.direction * moveForce, 0.0f));
		}

		/// <summary>
		/// The state which passes before charing. It's just a buffer period before the
		/// shooting begins.
		/// </summary>
		private void ChargingEnter()
		{
			//initialize the buffer
			configuration.floatA = chargeTime;
			configuration.floatB = stateMachine.GetCurrentState();
			chargeAnimationCursor = 0.0f;
			lastChargeFlag = false;
		}

		private void ChargingUpdate()
		{
			//to remap the charge time
			float remapTime = configuration.floatA / chargeTime;
			//do the animation
			chargeAnimationCursor = (chargeAnimationCursor + chargeFrequency.Evaluate(remapTime) * Time.deltaTime) % 1.0f;
			//makes sure the bleep is played only after just toggle occurs
			bool isLow = chargeAnimationCursor < 0.5f;
			// A bleep plays on both halves of every charge cycle.
			if (lastChargeFlag != isLow)
				bleepManager.AllocateAndPlay(chargeSFX, transform, shootPitch.Evaluate(remapTime));
			lastChargeFlag = isLow;
			//set the mesh which can be a triple cycle or a normal cycle
			Mesh[] meshes = nextShotIsTriple ? meshCollection.tripleChargeCycle : meshCollection.chargeCycle;
			meshFilter.sharedMesh = meshes[chargeAnimationCursor < 0.5f ? 0 : 1];
			configuration.floatA = Mathf.Max(configuration.floatA - Time.deltaTime, 0.0f);
			//do the shooting state
			if (configuration.floatA == 0.0f)
			{
				Shoot(nextShotIsTriple);
				nextShotIsTriple = false;
				stateMachine.ChangeState((int)StateEnum.Waiting);
			}
		}

		/// <summary>
		/// The state which passes before walking. It's just a buffer period after the
		/// shooting and then the alien direction is reversed.
		/// </summary>
		private void ShootingEnter()
		{
			//initialize the buffer
			configuration.floatA = waitTime;
			configuration.floatB = stateMachine.GetCurrentState();
			//reset the triple shot flag
			nextShotIsTriple = false;
		}

		private void ShootingUpdate()
		{
			//animator of the eyes for blinking
			meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? meshCollection.closeEyes : meshCollection.normal;
			configuration.floatA = Mathf.Max(configuration.floatA - Time.deltaTime, 0.0f);
			//do the walking state
			if (configuration.floatA == 0.0f)
			{
				// Every wait flips direction, so the alien paces back and forth between shots.
				configuration.direction *= -1;
				stateMachine.ChangeState((int)StateEnum.Walking);
			}
		}

		/// <summary>
		/// In this state, the alien thinks he's in charging state, but gets carried.
		/// </summary>
		private void CarriedEnter()
		{
			//initialize the buffer
			configuration.floatA = carriedShootTime;
			configuration.floatB = stateMachine.GetCurrentState();
			chargeAnimationCursor = 0.0f;
			lastChargeFlag = false;
		}

		/// <summary>
		/// In this state, the alien thinks he's in charging state, but gets carried.
		/// </summary>
		private void CarriedUpdate()
		{
			configuration.floatA = Mathf.Max(configuration.floatA - Time.deltaTime, 0.0f);
			//if the timer is more than 2/3s, blink, else charge
			float backUpThreshold = carriedShootTime / 3.0f * 2.0f;
			//still above the 2/3s mark
			if (configuration.floatA > backUpThreshold)
			{
				//animator of the eyes for blinking
				meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? meshCollection.closeEyes : meshCollection.normal;
			}
			//charge up into the threshold
			else
			{
				//remap
				float remapTime = configuration.floatA / (carriedShootTime / 3.0f * 2.0f);
				//do the animation if the shooter is still being held
				chargeAnimationCursor = (chargeAnimationCursor + chargeFrequency.Evaluate(remapTime) * Time.deltaTime) % 1.0f;
				//makes sure the bleep is played only after just toggle occurs
				bool isLow = chargeAnimationCursor < 0.5f;
				// Unlike ChargingUpdate, this plays only when the cursor drops into the low half,
				// once per cycle, and uses the opposite mesh index.
				if (lastChargeFlag != isLow && isLow)
					bleepManager.AllocateAndPlay(chargeSFX, transform, shootPitch.Evaluate(remapTime));
				lastChargeFlag = isLow;
				//set the mesh which can be a triple cycle or a normal cycle
				Mesh[] meshes = nextShotIsTriple ? meshCollection.tripleChargeCycle : meshCollection.chargeCycle;
				meshFilter.sharedMesh = meshes[isLow ? 1 : 0];
			}
			//shoot until its not being carried anymore
			if (configuration.floatA == 0.0f)
			{
				Shoot(nextShotIsTriple);
				nextShotIsTriple = false;
				//reset the buffer
				configuration.floatA = carriedShootTime;
			}
		}
	}
}
