/*
 * Spawnable central body of the Uurnog that attached modules look up in their zone. On spawn it
 * records its starting x, takes two looping voices attached to its transform, primes the
 * target-shift countdown and looks up the player singleton; it repeats the player lookup on every
 * enable. Modules report their loss through OnLostModule, which raises the lostModuleCount that
 * other code can read.
 */
using UnityEngine;
using Rewired;
using BridaNex;
using DravaVia;
using Toolbox;

namespace Uurnog
{
	public class TheUurnog : DestructableBase
	{
		// Values
		public float targetShiftInterval = 3f;
		public float minTargetShift = 1f;
		public float maxTargetShift = 4f;
		public float rodeoDistance = 5f;
		public float rodeoShiftMultiplier = 2f;

		public AnimationCurve targetOffsetToTorque = AnimationCurve.Linear(-4f, 1f, 4f, -1f);
		public AnimationCurve originOffsetToTorque = AnimationCurve.Linear(-4f, 1f, 4f, -1f);
		public AnimationCurve wheelsToVolume = AnimationCurve.Linear(0, 0, 180, 1);
		public AnimationCurve wheelsToPitch = AnimationCurve.Linear(0, 0.5f, 360, 1.5f);

		public float torqueMultiplier = 10000f;

		[Header("Uurnog")]
		public Bleep constantSFX;
		LoopVoice constantLoopVoice;
		public Bleep motorSFX;
		LoopVoice motorLoopVoice;
		float targetShift;
		/// <summary>
		/// Primed to targetShiftInterval in OnSpawn.
		/// </summary>
		float targetShiftCountdown;

		public float minimalProximity { get; private set; }
		public float weakProximity { get; private set; }
		public float mediumProximity { get; private set; }
		public float strongProximity { get; private set; }
		public float playerDistance { get; private set; }
		public int lostModuleCount { get; private set; }

		public Rigidbody2D motorSource;
		public ConstantForce2D[] torqueWheels;
		/// <summary>
		/// Horizontal position captured at spawn.
		/// </summary>
		float origin;
		Player player;
		SingletonManager singletonManager;
		LoopManager loopManager;
		CameraVolumeRolloff cameraVolumeRolloff;

		protected override void OnSpawn()
		{
			base.OnSpawn();

			origin = transform.position.x;
			loopManager = Octopus.GetManager<LoopManager>();
			cameraVolumeRolloff = Camera.main.GetComponent<CameraVolumeRolloff>();

			constantLoopVoice = loopManager.GetFreeVoice().Take(transform);
			constantLoopVoice.Play(constantSFX, 1, 1);
			motorLoopVoice = loopManager.GetFreeVoice().Take(transform);
			motorLoopVoice.Play(motorSFX, 0, 1);

			targetShiftCountdown = targetShiftInterval;

			GetPlayer();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			GetPlayer();
		}

		/// <summary>
		/// The SingletonManager is fetched once and cached, so later enables reuse it and refresh
		/// only the player reference.
		/// </summary>
		void GetPlayer()
		{
			if (singletonManager == null) singletonManager = Octopus.GetManager<SingletonManager>();
			player = singletonManager.GetSingleton<Player>(true);
		}

		/// <summary>
		/// Called by a module when it explodes after ballooning.
		/// </summary>
		public void OnLostModule()
		{
			lostModuleCount++;
		}
	}
}
