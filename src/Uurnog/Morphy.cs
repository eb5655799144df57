/*
 * A walking creature that patrols back and forth and, while volatile, morphs and bursts when any
 * human stays near it long enough, hatching its child if it has exactly one. A StateMachine drives
 * Init, Walking, Waiting and Carried, and FixedUpdate forces Carried while it is held. Timers and
 * state are kept in configuration rather than in fields: floatA is the countdown, floatB the
 * current state index, which is handed back to the StateMachine on spawn, and floatC is
 * volatility, where 0 means volatile. Update runs the state, then raises or drains morph progress,
 * which drives shake, particles and a looping voice. Using the creature defuses it; heal damage
 * makes it volatile again.
 */
using UnityEngine;

namespace Uurnog
{
	public class Morphy : PickupableBase
	{
		// References
		private LoopManager loopManager;

		// State
		private enum StateEnum
		{
			Init,
			Walking,
			Waiting,
			Carried
		}
		private StateMachine stateMachine;

		// General
		[Header("General")]
		public GameObject spikes;
		GroundController groundController;
		bool canWalk;

		// Animation
		[Header("Animation")]
		public MeshFilter meshFilter;
		public MeshRenderer meshRenderer;
		EyeAnimator eyeAnimator;
		CycleAnimator cycleAnimator;

		// Variations
		[Header("Variations")]
		public Variation[] variations;

		// Morph
		[Header("Morph")]
		private float sqrMorphDistance;
		/// <summary>
		/// Runs from 0 up to variation.morphTime. Both ends are clamped exactly, so Update can test
		/// them with ==.
		/// </summary>
		private float morphProgress;
		private float morphShakeCountdown;

		// Morph Effects
		[Header("Morph Effects")]
		public Transform morphExplosionPoint;
		public Explosion morphExplosion;
		public Explosion defuseExplosion;
		public ParticleSystem morphParticleSystem;
		private ParticleSystem.EmissionModule morphEmissionModule;
		private Material defaultMaterial;
		public Material volatileMaterial;

		// Sound
		[Header("Sound")]
		public Bleep morphSFX;
		private LoopVoice morphVoice;
		public Bleep footstepSFX;
		private int lastWalkFrame;
		/// <summary>
		/// Footstep state: the last cycle frame seen, and a flag that alternates clip parity
		/// between steps.
		/// </summary>
		private bool walkOddEven;

		// List
		private System.Collections.Generic.List<SpawnableBase> humans;

		// Variation
		private Variation variation;
		private MeshCollection meshCollection;
		[System.Serializable]
		public class MeshCollection
		{
			public Mesh normal, closeEyes;
			public Mesh[] walkCycle;
		}
		[System.Serializable]
		public class Variation
		{
			public Color particleColor;
			public MeshCollection meshCollection;
			public MeshCollection spikyMeshCollection;
			public float morphDistance = 4.0f, morphTime = 0.75f;
		}

		// Movement
		[Header("Movement")]
		public float moveForce = 32.0f;
		public float maxAngleOffset = 10.0f;

		// Timing
		[Header("Timing")]
		public float walkTime = 2.0f;
		public float waitTime = 0.5f;

		// Morph shake
		[Header("Morph Shake")]
		public float maxMorphShakeAmount = 0.2f;
		public float morphShakeInterval = 0.06f;

		// Spawn
		protected override void OnSpawn()
		{
			base.OnSpawn();

			loopManager = DravaVia.Octopus.GetManager<LoopManager>();
			groundController = GetComponent<GroundController>();
			eyeAnimator = GetComponent<EyeAnimator>();
			cycleAnimator = GetComponent<CycleAnimator>();

			variation = variations[Mathf.RoundToInt(configuration.variation)];
			meshCollection = configuration.spikes ? variation.spikyMeshCollection : variation.meshCollection;
			if (configuration.spikes) spikes.SetActive(true);
			damageEffectColor = variation.particleColor;
			morphEmissionModule = morphParticleSystem.emission;
			// Squared once so Update can compare squared distances without a square root; a
			// morphDistance of 4 gives 16.
			sqrMorphDistance = variation.morphDistance * variation.morphDistance;
			defaultMaterial = meshRenderer.sharedMaterial;
			// floatC 0 marks the volatile form, shown with volatileMaterial. defaultMaterial is
			// kept so a defuse can restore it.
			if (configuration.floatC == 0.0f) meshRenderer.sharedMaterial = volatileMaterial;

			// State machine
			stateMachine = new StateMachine((int)configuration.floatB, true, false, new StateMachine.State(null, InitUpdate, null, null), new StateMachine.State(WalkingEnter, WalkingUpdate, WalkingFixedUpdate, null), new StateMachine.State(WaitingEnter, WaitingUpdate, null, null), new StateMachine.State(CarriedEnter, CarriedUpdate, null, null));
		}

		protected override void OnDamageCallback(DamageType damageType)
		{
			base.OnDamageCallback(damageType);

			if (damageType == DamageType.Heal)
			{
				// Heal re-arms a defused Morphy: with floatC back at 0 it is usable and can morph
				// again, but children cleared by a defuse are not restored.
				configuration.floatC = 0.0f;
				meshRenderer.sharedMaterial = volatileMaterial;
			}
		}

		// Fixed update
		protected override void FixedUpdate()
		{
			base.FixedUpdate();

			// Pickup
			if (IsCarried() && stateMachine.GetCurrentState() != (int)StateEnum.Carried)
				stateMachine.ChangeState((int)StateEnum.Carried);
			// Dropping always resumes Walking, whatever state came before the pickup, and this
			// restarts the walk timer.
			if (!IsCarried() && stateMachine.GetCurrentState() == (int)StateEnum.Carried)
				stateMachine.ChangeState((int)StateEnum.Walking);

			stateMachine.FixedUpdate();
		}

		protected override void Update()
		{
			base.Update();

			// Scale
			meshFilter.transform.localScale = new Vector3(Mathf.RoundToInt(configuration.direction), 1.0f, 1.0f);

			// State
			stateMachine.Update();

			// Explode?
			bool shouldExplode = false;
			// Only a volatile Morphy looks for humans; a defused one just lets its progress decay
			// to zero. The human list is fetched lazily and cleared by OnAdopted.
			if (configuration.floatC == 0.0f)
			{
				if (humans == null) humans = zone.GetSpawnablesByType(typeof(HumanBase));

				// Find humans
				for (int n = 0; n < humans.Count; n++)
				{
					// Null entries in the list are skipped.
					if (humans[n] == null) continue;

					float sqrDistance = Vector2.SqrMagnitude(transform.position - humans[n].transform.position);
					// One human within morphDistance is enough. Progress then grows by
					// Time.deltaTime each frame up to morphTime, so with 0.75 a human must stay
					// near for 0.75 s. When no human is near, progress falls at the same rate.
					if (sqrDistance <= sqrMorphDistance)
					{
						shouldExplode = true;
						break;
					}
				}
			}

			// Morph logic
			if (shouldExplode)
				morphProgress = Mathf.Min(morphProgress + Time.deltaTime, variation.morphTime);
			else
				morphProgress = Mathf.Max(morphProgress - Time.deltaTime, 0.0f);

			// No morphing
			if (morphProgress == 0.0f)
			{
				// At zero progress the sprite is recentred and the looping voice is released, so a
				// later morph takes a fresh voice.
				meshFilter.transform.localPosition = Vector2.zero;
				morphEmissionModule.enabled = false;

				if (morphVoice != null)
				{
					morphVoice.ReleaseVoice();
					morphVoice = null;
				}
			}
			// Morphing
			else
			{
				morphShakeCountdown -= Time.deltaTime;
				morphEmissionModule.enabled = true;

				if (morphShakeCountdown <= 0.0f)
				{
					// Shake radius scales with progress: with the defaults, halfway through it
					// reaches 0.2 × 0.5 = 0.1. The offset is re-rolled every 0.06 s rather than
					// every frame.
					meshFilter.transform.localPosition = Random.insideUnitCircle * maxMorphShakeAmount * (morphProgress / variation.morphTime);
					morphShakeCountdown = morphShakeInterval;
				}

				// A voice is taken once when morphing starts and kept until progress returns to
				// zero.
				if (morphVoice == null)
				{
					// Take a voice
					morphVoice = loopManager.GetFreeVoice().Take(transform);
					morphVoice.Play(morphSFX, 0.0f, 1.0f);
				}

				// Volume follows morphProgress / morphTime from 0 to 1. Once progress reaches
				// morphTime, the Morphy hatches its child only if it has exactly one, explodes and
				// despawns.
				morphVoice.SetVolumeMultiplier(morphProgress / variation.morphTime);
			}

			// Morphed
			if (morphProgress == variation.morphTime)
			{
				// Try to hatch
				if (configuration.children.Count == 1)
					SpawnableBase.Spawn(configuration.children[0], zone, transform.position, false, true);

				// Play explosion
				Explosion.Create(morphExplosion, zone, morphExplosionPoint.position, damageEffectColor, null, null, null);

				// Despawn
				Despawn(true);
			}
		}

		protected override bool OnIsUsableByPlayer()
		{
			// Usable only while volatile.
			return configuration.floatC == 0.0f;
		}

		protected override void OnUse()
		{
			if (configuration.floatC == 0.0f)
			{
				Explosion.Create(defuseExplosion, zone, transform.position, damageEffectColor, null, null, null);
				// Defusing sets floatC to 1, which stops the human search, and clears the children
				// so no hatch can follow.
				configuration.floatC = 1.0f;
				configuration.children.Clear();
				meshRenderer.sharedMaterial = defaultMaterial;
			}
		}

		public override void OnAdopted()
		{
			base.OnAdopted();

			// Forget humans
			humans = null;
		}


		// Overrides
		public override bool IsGrounded() { return groundController.IsGrounded(); }

		// Init
		private void InitUpdate()
		{
			// Init only sets the normal mesh and moves straight on to Walking.
			meshFilter.sharedMesh = meshCollection.normal;

			// Change to walk
			stateMachine.ChangeState((int)StateEnum.Walking);
		}

		// Walk
		private void WalkingEnter()
		{
			// canWalk starts false until WalkingFixedUpdate sets it, so no footstep sounds in the
			// first frame of a walk.
			configuration.floatA = walkTime;
			configuration.floatB = stateMachine.GetCurrentState();
			lastWalkFrame = cycleAnimator.GetFrame();
			canWalk = false;
		}
		private void WalkingUpdate()
		{
			// Animation
			int walkFrame = cycleAnimator.GetFrame();
			// The mesh is chosen by cycle frame, so walkCycle needs an entry for every frame
			// CycleAnimator can return.
			meshFilter.sharedMesh = meshCollection.walkCycle[walkFrame];

			// Sounds
			if (lastWalkFrame != walkFrame && canWalk)
			{
				if (walkFrame == 0)
				{
					// The clip is nudged down to alternate parity. With 4 clips and walkOddEven
					// false, 2 becomes 1, so odd clips result; with it true, 1 becomes 0 and 3
					// becomes 2, so even clips result. Clip 0 is never changed.
					int numberOfClips = footstepSFX.GetNumberOfClipsPerBasePitch();
					int clip = Random.Range(0, numberOfClips);
					if (clip >= 1 && (clip % 2 == 0) ^ walkOddEven)
						clip--;

					walkOddEven = !walkOddEven;
					bleepManager.AllocateAndPlay(footstepSFX, clip, transform);
				}

				lastWalkFrame = walkFrame;
			}

			// Timing
			configuration.floatA = Mathf.Max(configuration.floatA - Time.deltaTime, 0.0f);
			// The clamp makes the timer land exactly on 0, which starts Waiting.
			if (configuration.floatA == 0.0f)
			{
				stateMachine.ChangeState((int)StateEnum.Waiting);
			}
		}
		private void WalkingFixedUpdate()
		{
			// Check angle
			canWalk = groundController.IsGrounded() && Mathf.Abs(Mathf.DeltaAngle(Mathf.Atan2(transform.up.x, -transform.up.y) * Mathf.Rad2Deg, 180.0f)) < maxAngleOffset;
			// canWalk needs ground contact and an upright body. Upright, transform.up is (0, 1),
			// so Atan2(0, -1) is 180° and the delta to 180 is 0, under maxAngleOffset. A 15° tilt
			// fails, and no force is applied.
			if (canWalk)
				rigidbody2D.AddRelativeForce(new Vector2(configuration.direction * moveForce, 0.0f));
		}

		// Wait
		private void WaitingEnter()
		{
			// After waitTime the direction flips and Walking resumes, so the default cycle is 2 s
			// of walking, then 0.5 s of pause, then a turn.
			configuration.floatA = waitTime;
			configuration.floatB = stateMachine.GetCurrentState();
		}
		private void WaitingUpdate()
		{
			// Animation
			meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? meshCollection.closeEyes : meshCollection.normal;

			// Timing
			configuration.floatA = Mathf.Max(configuration.floatA - Time.deltaTime, 0.0f);
			if (configuration.floatA == 0.0f)
			{
				// Change direction
				configuration.direction *= -1;

				// Change state
				stateMachine.ChangeState((int)StateEnum.Walking);
			}
		}

		// Carried
		private void CarriedEnter()
		{
			// Carried only records the state; it applies no force and plays no footsteps.
			configuration.floatB = stateMachine.GetCurrentState();
		}
		private void CarriedUpdate()
		{
			// Animation
			meshFilter.sharedMesh = eyeAnimator.IsEyesClosed() ? meshCollection.closeEyes : meshCollection.normal;
		}
	}
}
