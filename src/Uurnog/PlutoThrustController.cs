/*
 * Drives a 2D rigidbody toward a target point, using particle-system thrusters as both the force
 * sources and their visible effects. In FixedUpdate, the horizontal error becomes a turning demand
 * that is split between clockwise and counterclockwise thrusters, and while the body is upright
 * the vertical error drives the left and right lift thrusters. If the body stays tipped past
 * failsafeDot, a failsafe first waits failsafeWait seconds and then fires every downward-facing
 * thruster at a fixed force for failsafeTime seconds. ApplyThruster records each thruster's force
 * in a shared dictionary, and each ThrustSoundGroup reads that dictionary every frame to set loop
 * pitch and volume. SetEngineStatus gates all thrust.
 */
using System.Collections.Generic;
using UnityEngine;
using DravaVia;
using BridaNex;

namespace Uurnog
{
	public class PlutoThrustController : MonoBehaviour
	{
		[Header("Angle")]
		public SpeedMatcher targetXApproacher;
		public SpeedMatcher angleCorrector;
		public ParticleSystem[] cwThrusters;
		public ParticleSystem[] ccwThrusters;
		public ParticleSystem[] upsideDownThrusters;
		[Header("Lift")]
		public SpeedMatcher liftMatcher;
		public ParticleSystem[] leftLiftThrusters;
		public ParticleSystem[] rightLiftThrusters;

		[Header("Engine Failure")]
		Dictionary<ParticleSystem, bool> thrusterFailureStatuses = new Dictionary<ParticleSystem, bool>();
		List<ParticleSystem> allThrusters = new List<ParticleSystem>();

		[Header("Sound")]
		public ThrustSoundGroup[] thrustSoundGroups = new[]
		{
			new ThrustSoundGroup()
		};
		/// <summary>
		/// Last force ApplyThruster gave each thruster, or zero when it is off; ThrustSoundGroup
		/// reads these values for sound.
		/// </summary>
		Dictionary<ParticleSystem, float> thrusterForces = new Dictionary<ParticleSystem, float>();

		// Values
		public float forceThreshold = 0.5f;
		public float upsideDownThrusterForce = 50f;
		public float upsideDownThrusterDot = 0.5f;
		public float liftThrusterDot = 0.5f;
		/// <summary>
		/// Takes transform.up.x in the range -1 to 1 and returns a lift multiplier. With the
		/// default curve and up.x = 0.5, the left thrusters get 0.95 of the lift force and the
		/// right thrusters get curve(-0.5) = 1.05.
		/// </summary>
		public AnimationCurve tiltBalance = AnimationCurve.Linear(-1f, 1.1f, 1f, 0.9f);

		[Header("Failsafe")]
		public float failsafeDot = -0.25f;
		public float failsafeWait = 3f;
		public float failsafeTime = 2f;
		public float failsafeForce = 180f;
		public float failsafeThrusterDot = 0.15f;

		// Internal
		Rigidbody2D rigidbody2D;
		Vector2 targetVector;
		bool enginesAreActive;
		Pluto pluto;
		/// <summary>
		/// Zero means the failsafe timer is idle. Otherwise it counts down from failsafeWait +
		/// failsafeTime while the body stays tipped.
		/// </summary>
		float failsafeCountdown;

		/// <summary>
		/// The thruster arrays must be assigned before Awake runs, because only the thrusters
		/// gathered here can be passed to ApplyThruster.
		/// </summary>
		void Awake()
		{
			pluto = GetComponent<Pluto>();
			rigidbody2D = GetComponent<Rigidbody2D>();
			targetVector = transform.position;

			// Gather all thrusters
			foreach (var thruster in cwThrusters) allThrusters.Add(thruster);
			foreach (var thruster in ccwThrusters) allThrusters.Add(thruster);
			foreach (var thruster in upsideDownThrusters) allThrusters.Add(thruster);
			foreach (var thruster in leftLiftThrusters) allThrusters.Add(thruster);
			foreach (var thruster in rightLiftThrusters) allThrusters.Add(thruster);

			// Create reusable failure statuses and force collections
			foreach (var thruster in allThrusters)
			{
				thrusterFailureStatuses.Add(thruster, false);
				thrusterForces.Add(thruster, 0);
			}
		}

		void OnEnable()
		{
			for (int i = 0; i < thrustSoundGroups.Length; i++) thrustSoundGroups[i].OnEnable(transform, this);
		}

		void OnDisable()
		{
			for (int i = 0; i < thrustSoundGroups.Length; i++) thrustSoundGroups[i].OnDisable();
		}

		public Vector2 GetTargetVector()
		{
			return targetVector;
		}

		public void SetTargetVector(Vector2 vector)
		{
			targetVector = vector;
		}

		/// <summary>
		/// Each thruster fails independently with probability failChance. A failChance of 0 clears
		/// every flag, since Random.value is never below 0.
		/// </summary>
		public void SetThrusterFailure(float failChance)
		{
			foreach (var thruster in allThrusters) thrusterFailureStatuses[thruster] = Random.value < failChance;
		}

		/// <summary>
		/// Particles are stopped only on an active-to-inactive change. Recorded forces are left as
		/// they are, but the sound groups read no force while the engines are off.
		/// </summary>
		public void SetEngineStatus(bool status)
		{
			// Shut down if disabling engines
			if (enginesAreActive && !status)
			{
				for (int i = 0; i < cwThrusters.Length; i++) cwThrusters[i].Stop();
				for (int i = 0; i < ccwThrusters.Length; i++) ccwThrusters[i].Stop();
				for (int i = 0; i < upsideDownThrusters.Length; i++) upsideDownThrusters[i].Stop();
				for (int i = 0; i < leftLiftThrusters.Length; i++) leftLiftThrusters[i].Stop();
				for (int i = 0; i < rightLiftThrusters.Length; i++) rightLiftThrusters[i].Stop();
			}

			enginesAreActive = status;
		}

		void Update()
		{
			for (int i = 0; i < thrustSoundGroups.Length; i++) thrustSoundGroups[i].Update(Time.deltaTime);
		}

		void FixedUpdate()
		{
			if (!enginesAreActive)
			{
				// Resetting here means the failsafe wait starts over after the engines come back
				// on.
				failsafeCountdown = 0;
				return;
			}

			float torqueForce = -targetXApproacher.Evaluate(transform.position.x, rigidbody2D.velocity.x, targetVector.x, 0f);
			float angularForce = angleCorrector.EvaluateAngular(rigidbody2D.rotation, rigidbody2D.angularVelocity, torqueForce, 0f);

			bool failsafeActive = false;
			if (Vector2.Dot(Vector2.down, transform.up) > failsafeDot)
			{
				// Example with the defaults: the first tipped tick sets the countdown to 5. The
				// failsafe is active once it drops to 2 or below, which is about 3 s in, and it
				// stays active until 0. The next tipped tick at 0 sets it back to 5, so the cycle
				// repeats for as long as the body stays tipped.
				if (failsafeCountdown == 0) failsafeCountdown = failsafeWait + failsafeTime;
				if (0 < failsafeCountdown && failsafeCountdown <= failsafeTime) failsafeActive = true;
				failsafeCountdown = Mathf.Max(failsafeCountdown - Time.deltaTime, 0);
			}
			else failsafeCountdown = 0;

			// If the failsafe is active just turn on the thrusters that aren't pointing up
			if (failsafeActive)
			{
				for (int i = 0; i < allThrusters.Count; i++)
				{
					// Skip thrusters not pointing down
					if (Vector2.Dot(Vector2.down, allThrusters[i].transform.right) > failsafeThrusterDot) ApplyThruster(allThrusters[i], failsafeForce);
					else ApplyThruster(allThrusters[i], 0);
				}
			}

			if (!failsafeActive)
			{
				// Evaluate thrusters and apply force
				for (int i = 0; i < cwThrusters.Length; i++) ApplyThruster(cwThrusters[i], -angularForce);
				for (int i = 0; i < ccwThrusters.Length; i++) ApplyThruster(ccwThrusters[i], angularForce);
				// Upside-down thrusters fire only when the body is flipped past
				// upsideDownThrusterDot and sits at or below pluto.origin.y.
				if (Vector2.Dot(Vector2.down, transform.up) > upsideDownThrusterDot) for (int i = 0; i < upsideDownThrusters.Length; i++) ApplyThruster(upsideDownThrusters[i], transform.position.y <= pluto.origin.y ? upsideDownThrusterForce : 0f);
				else for (int i = 0; i < upsideDownThrusters.Length; i++) ApplyThruster(upsideDownThrusters[i], 0f);

				// Evaluate lift
				if (Vector2.Dot(Vector2.up, transform.up) > liftThrusterDot)
				{
					// This works out to transform.up.x, the sideways lean of the body.
					float direction = (transform.position + transform.up).x - transform.position.x;
					float liftForce = liftMatcher.Evaluate(rigidbody2D.position.y, rigidbody2D.velocity.y, targetVector.y, 0f);

					float evaluated = liftForce * tiltBalance.Evaluate(direction);
					for (int i = 0; i < leftLiftThrusters.Length; i++) ApplyThruster(leftLiftThrusters[i], evaluated);
					evaluated = liftForce * tiltBalance.Evaluate(-direction);
					for (int i = 0; i < rightLiftThrusters.Length; i++) ApplyThruster(rightLiftThrusters[i], evaluated);
				}
			}
		}

		/// <summary>
		/// Pushing at the thruster's position gives both linear and rotational motion. Forces at or
		/// below forceThreshold, including any negative force, and any failed thruster record 0 and
		/// stop emitting.
		/// </summary>
		public void ApplyThruster(ParticleSystem thruster, float force)
		{
			if (force > forceThreshold && !thrusterFailureStatuses[thruster])
			{
				thrusterForces[thruster] = force;
				rigidbody2D.AddForceAtPosition(thruster.transform.right * -force, thruster.transform.position);

				if (!thruster.isPlaying) thruster.Play();
			}
			else
			{
				thrusterForces[thruster] = 0;
				if (thruster.isPlaying) thruster.Stop();
			}
		}

		/// <summary>
		/// Drives one looping voice from the average force of its own thruster list.
		/// </summary>
		[System.Serializable]
		public class ThrustSoundGroup
		{
			// Values
			public Bleep sound;
			public ParticleSystem[] thrusters;
			public AnimationCurve forceToPitchMultiplier = AnimationCurve.Linear(0f, 0.8f, 100f, 2.5f);
			public AnimationCurve forceToVolumeMultiplier = AnimationCurve.Linear(0f, 0f, 100f, 1f);

			// Internal
			PlutoThrustController plutoThrustController;
			LoopVoice loopVoice;

			/// <summary>
			/// The voice is taken here and released in OnDisable, so these two calls must
			/// alternate.
			/// </summary>
			public void OnEnable(Transform transform, PlutoThrustController plutoThrustController)
			{
				loopVoice = Octopus.GetManager<LoopManager>().GetFreeVoice().Take(transform);
				loopVoice.Play(sound, 0, forceToPitchMultiplier.Evaluate(0));
				this.plutoThrustController = plutoThrustController;
			}

			public void Update(float deltaTime)
			{
				// Returning early avoids dividing by zero when the group has no thrusters.
				if (thrusters.Length == 0) return;

				float directionForce = 0;
				float directionVolume = 0;

				if (plutoThrustController.enginesAreActive)
				{
					for (int i = 0; i < thrusters.Length; i++)
					{
						// A failed thruster adds nothing but still counts in the divisor. An idle
						// thruster adds the zero-force pitch. Example: one thruster at 100 and one
						// idle gives pitch (2.5 + 0.8) / 2 = 1.65 and volume (1 + 0) / 2 = 0.5.
						if (plutoThrustController.thrusterFailureStatuses[thrusters[i]]) continue;
						float force = plutoThrustController.thrusterForces[thrusters[i]];
						directionForce += forceToPitchMultiplier.Evaluate(force);
						directionVolume += forceToVolumeMultiplier.Evaluate(force);
					}
				}

				loopVoice.SetPitchMultiplier(directionForce / thrusters.Length);
				loopVoice.SetVolumeMultiplier(directionVolume / thrusters.Length);
			}

			public void OnDisable()
			{
				loopVoice.ReleaseAndDecay(0.2f);
				loopVoice = null;
			}
		}
	}
}
