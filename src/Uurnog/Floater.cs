using UnityEngine;
using BridaNex;
using DravaVia;

namespace Uurnog
{
	/// <summary>
	/// A floating type pickupable that can turn into a jump booster.
	/// </summary>
	public class Floater : PickupableBase
	{
		[System.Serializable]
		public class Settings
		{
			/// <summary>
			/// The mesh to use when it's in its regular state.
			/// </summary>
			public Mesh offMesh;
			/// <summary>
			/// The mesh to use when it's just floating normally.
			/// </summary>
			public Mesh onMesh;
		}

		[Header("Floater")]

		/// <summary>
		/// The object shown when the floater has spikes.
		/// </summary>
		public GameObject spikes;

		/// <summary>
		/// Mesh filter to use.
		/// </summary>
		public MeshFilter meshFilter;

		/// <summary>
		/// Mesh renderer to use.
		/// </summary>
		public MeshRenderer meshRenderer;

		/// <summary>
		/// Material for when it's in its regular state.
		/// </summary>
		public Material offMaterial;

		/// <summary>
		/// Material for when it's in floating jumper state.
		/// </summary>
		public Material onMaterial;

		/// <summary>
		/// Used for when the floater is in its regular state.
		/// </summary>
		public GroundController offGroundController;

		/// <summary>
		/// Used for when the floater is in its float jump state.
		/// </summary>
		public GroundController onGroundController;

		/// <summary>
		/// Detects humans on top.
		/// </summary>
		public HumanDetector humanOnTopDetector;

		/// <summary>
		/// Used when is floater state.
		/// </summary>
		public SpeedMatcher rotationSpeedMatcher = new SpeedMatcher();

		/// <summary>
		/// Velocity it takes when floating.
		/// </summary>
		public float onVelocity = 2.0f;

		/// <summary>
		/// Velocity it takes when doing a double jump.
		/// </summary>
		public float doubleJumpVelocity = 4.0f;

		/// <summary>
		/// The particles emitted in the floating state.
		/// </summary>
		public ParticleSystem particles;

		private ParticleSystem.EmissionModule emissionModule;

		/// <summary>
		/// For when it toggles to float state.
		/// </summary>
		public Bleep onBleep;

		/// <summary>
		/// For when it toggles back to normal state.
		/// </summary>
		public Bleep offBleep;

		/// <summary>
		/// The visual settings when it's normal.
		/// </summary>
		public Settings regular;

		/// <summary>
		/// The visual settings when it has spikes.
		/// </summary>
		public Settings spiky;

		private Settings settings;

		/// <summary>
		/// For how many frames it needs to be grounded before it boosts upward.
		/// </summary>
		public int onVelocityFrames = 3;

		/// <summary>
		/// The current countdown until floating boost in fixed frames.
		/// </summary>
		private int onVelocityCountdown = -1;

		/// <summary>
		/// The minimum teleport velocity out of teleporters.
		/// </summary>
		public Vector2 teleporterOutMinVelocity = new Vector2(-4.0f, -8.0f);

		/// <summary>
		/// The maximum teleport velocity out of teleporters.
		/// </summary>
		public Vector2 teleporterOutMaxVelocity = new Vector2(4.0f, -11.0f);

		protected override void OnSpawn()
		{
			base.OnSpawn();
			emissionModule = particles.emission;

			settings = configuration.spikes ? spiky : regular;
			if (configuration.spikes)
				spikes.SetActive(true);
			ApplyStatus(false);
		}

		protected override bool OnIsUsableByPlayer()
		{
			return true;
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			// Only the floating state (floatA exactly 1) gets the boost and rotation correction,
			// and never while carried.
			if ((configuration.floatA == 1.0f) && (!IsCarried()))
			{
				// The boost waits until the floater has been grounded for several consecutive
				// fixed frames, is not already rising at onVelocity, and has no human standing on
				// it.
				if (onGroundController.IsGrounded() && (rigidbody2D.velocity.y < onVelocity) && (humanOnTopDetector.GetHuman() == null))
				{
					// Countdown runs -1 (idle), then onVelocityFrames down to 0; at 0 it boosts
					// and then drops to -1, which rearms it on the next grounded frame.
					if (onVelocityCountdown == 0)
						rigidbody2D.velocity += Vector2.up * onVelocity;
					if (onVelocityCountdown == -1)
						onVelocityCountdown = onVelocityFrames;
					else
						onVelocityCountdown -= 1;
				}
				else
				{
					// Any airborne or blocked frame cancels the pending boost so the grounded
					// count starts over.
					onVelocityCountdown = -1;
				}
				// Steers the body toward configuration.rotation quarter turns, e.g. rotation 2
				// targets 180 degrees.
				rigidbody2D.AddTorque(rotationSpeedMatcher.EvaluateAngular(rigidbody2D.rotation, rigidbody2D.angularVelocity, configuration.rotation * 90.0f));
			}
		}

		protected override void OnUse()
		{
			// Toggles floatA between 0 and 1; this only stays a clean toggle while floatA holds
			// one of those two values.
			configuration.floatA = 1.0f - configuration.floatA;
			ApplyStatus(true);
		}

		protected override void OnDelayedDamageCallback(DamageType damageType)
		{
			base.OnDelayedDamageCallback(damageType);
			if (damageType == DamageType.Blast)
			{
				// A blast knocks a floating floater back to its regular state; a regular one is
				// left as it is.
				if (configuration.floatA == 1.0f)
				{
					configuration.floatA = 0.0f;
					ApplyStatus(true);
				}
			}
		}

		public override void PutDown()
		{
			base.PutDown();
			// Putting down a floating floater sends it downward at doubleJumpVelocity, so it
			// starts moving on release rather than hanging in place.
			if (configuration.floatA == 1.0f)
				rigidbody2D.velocity = Vector2.down * doubleJumpVelocity;
		}

		private void ApplyStatus(bool playBleep)
		{
			bool onStatus = configuration.floatA == 1.0f;
			meshFilter.sharedMesh = onStatus ? settings.onMesh : settings.offMesh;
			meshRenderer.sharedMaterial = onStatus ? onMaterial : offMaterial;
			offGroundController.enabled = !onStatus;
			onGroundController.enabled = onStatus;
			// Gravity is switched off in the floating state, so only the ground boost and velocity
			// changes move it vertically.
			rigidbody2D.gravityScale = onStatus ? 0 : 1;
			emissionModule.enabled = onStatus;
			if (playBleep)
				bleepManager.AllocateAndPlay(onStatus ? onBleep : offBleep, transform, 1.0f, -1);
		}

		public override void OnTeleporterOut()
		{
			base.OnTeleporterOut();
			// Adds a random exit velocity only when floating; with the defaults x is in [-4, 4]
			// and y is between -8 and -11.
			if (configuration.floatA == 1.0f)
				rigidbody2D.velocity += new Vector2(Random.Range(teleporterOutMinVelocity.x, teleporterOutMaxVelocity.x), Random.Range(teleporterOutMinVelocity.y, teleporterOutMaxVelocity.y));
		}

		public override bool IsGrounded()
		{
			// Asks whichever ground controller matches the current state, since the other one is
			// disabled by ApplyStatus.
			return (configuration.floatA == 1.0f ? onGroundController : offGroundController).IsGrounded();
		}
	}
}
