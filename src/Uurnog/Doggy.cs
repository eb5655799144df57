/*
 * Drives a carryable dog that the AI controller moves until player-2 mode is switched on.
 * SetPlayer2Mode then swaps the ground controller, the physics material and which controller
 * component is enabled. Using the dog while carried attaches or removes a leash, and the leash
 * state is mirrored in configuration.floatA. Barking hurts and pushes destructables in a box ahead
 * of the dog and can fire a bullet.
 */
using UnityEngine;
using Telravan;
using DravaVia;
using CallaLia;

namespace Uurnog
{
	public class Doggy : PickupableBase
	{
		[Header("General")]
		public Variation[] variations;
		Variation variation;

		public enum GroundTestMode
		{
			Generous,
			Precise
		}

		/// <summary>
		/// True while the dog is in player-2 mode; only SetPlayer2Mode sets it.
		/// </summary>
		public bool player2joined { get; private set; }
		public float joinWindow = 9;
		SpawnManager spawnManager;
		LayerManager layerManager;
		GunModulationSource gunModulationSource;
		ItemGuideDisplay itemGuideDisplay;
		[Header("2 Player Mode")]
		public Bleep leashSFX;
		public Explosion joinExplosion;
		public Explosion timeoutExplosion;
		public Vector2 stickerOffset = Vector2.up;
		DoggyInputManagerBase doggyInputManager;
		DoggyAIController doggyAIController;
		DoggyPlayerController doggyPlayerController;
		DoggyJoinSticker doggyJoinSticker;
		[Header("Visuals")]
		public MeshFilter meshFilter;
		EyeAnimator eyeAnimator;
		CycleAnimator cycleAnimator;
		bool tailUp;
		[Header("Movement & Leash")]
		public Bleep footstepSFX;
		public Bleep jumpSFX;
		int groundedExtraCountdown;
		public int groundedExtraFrames = 4;
		public GroundDetector groundDetector;
		public GroundController regularGroundController, leashedGroundController;
		/// <summary>
		/// Resolves to whichever controller SetPlayer2Mode left enabled; SetPlayer2Mode keeps
		/// exactly one of the two enabled.
		/// </summary>
		GroundController groundController
		{
			get
			{
				return regularGroundController.enabled ? regularGroundController : leashedGroundController;
			}
		}
		public PhysicsMaterial2D regularPhysicsMaterial, leashedPhysicsMaterial;
		public Collider2D mainCollider;
		int lastRunFrame;
		public Transform leashAttachPoint;
		Leash attachedLeash;
		float speed;
		[Header("Bark")]
		public Bleep whineSFX;
		public Bleep ruffSFX;
		public Bleep barkSFX;
		public float barkDuration = 0.4f;
		public enum BarkType
		{
			Whine,
			Ruff,
			Bark
		}
		BarkType barkType;
		float barkCountdown;
		public ParticleSystem barkParticleSystem;
		public float barkParticleSystemAngle = -40;
		/// <summary>
		/// A fixed four-slot buffer, so one bark affects at most four destruct areas.
		/// </summary>
		Collider2D[] barkColliders = new Collider2D[4];
		public Transform gunPoint;
		public float bulletSpeed = 15f;
		public float inheritVelocity = 0.6f;

		protected override void OnSpawn()
		{
			base.OnSpawn();

			spawnManager = Octopus.GetManager<SpawnManager>();
			layerManager = Octopus.GetManager<LayerManager>();
			itemGuideDisplay = Octopus.GetManager<HUDManager>().itemGuideDisplay;
			doggyAIController = GetComponent<DoggyAIController>();
			doggyPlayerController = GetComponent<DoggyPlayerController>();
			doggyInputManager = Octopus.GetManager<DoggyInputManagerBase>();
			eyeAnimator = GetComponent<EyeAnimator>();
			cycleAnimator = GetComponent<CycleAnimator>();

			variation = variations[configuration.variation];
			damageEffectColor = variation.damageEffectColor;
			var barkParticleSystemMainModule = barkParticleSystem.main;
			barkParticleSystemMainModule.startColor = variation.barkColor;
			gunModulationSource = (GunModulationSource)Octopus.GetManager<ModulationManager>().GetSourceByID("Gun");
			
			// Starts in AI mode with no effect. The controller references must already be fetched
			// above, because SetPlayer2Mode enables and disables them before they are initialized.
			SetPlayer2Mode(false, false);
			doggyAIController.Initialize();
			doggyPlayerController.Initialize();
		}

		protected override void Update()
		{
			base.Update();

			// The bark cooldown runs down here; Bark ignores calls until it reaches zero.
			barkCountdown = Mathf.Max(barkCountdown - Time.deltaTime, 0);
		}

		public void SetPlayer2Mode(bool joined, bool playEffect)
		{
			if (playEffect)
			{
				Explosion.Create(joined ? joinExplosion : timeoutExplosion, zone, transform.position, damageEffectColor, transform);
			}

			player2joined = joined;

			groundDetector.playerVelocityContribution = joined;
			regularGroundController.enabled = !joined;
			leashedGroundController.enabled = joined;
			mainCollider.sharedMaterial = joined ? leashedPhysicsMaterial : regularPhysicsMaterial;

			doggyPlayerController.enabled = joined;
			doggyAIController.enabled = !joined;

			if (joined)
			{
				// Joining clears any walking velocity the AI left on both ground controllers.
				SetSpeed(0);
			}
		}

		public bool IsWaitingForPlayer2()
		{
			// Non-null from when OnUse attaches a join sticker until that sticker is destroyed;
			// the AI controller stands still while this is true.
			return doggyJoinSticker != null;
		}

		[System.Serializable]
		public class Variation
		{
			[Header("Movement")]
			public float walkSpeed = 8;
			public float jumpStrength = 14;
			[Header("Animation")]
			public Mesh standing;
			public Mesh closingEyes;
			public Mesh standingTailUp;
			public Mesh closingEyesTailUp;
			public Mesh[] runCycle;
			public Mesh[] runBarkCycleA;
			public Mesh[] runBarkCycleB;
			public Mesh jump;
			public Mesh fall;
			public Mesh[] barkAnimation;
			public Mesh[] jumpBarkAnimation;
			public Mesh[] fallBarkAnimation;
			public Color barkColor;
			public Bullet bullet;
			[Header("Effects")]
			public Color damageEffectColor;
			[Header("Bark")]
			public Vector2 barkArea = new Vector2(2.5f, 2f);
			public DestructableBase.DamageType barkDamageType = DestructableBase.DamageType.Hurt;
			public bool playerDamageImmunity = true;
			public float puffForce = 8;
			[Header("Shoot")]
			public bool bulletImmunity = true;
		}

		public void SetTailStatus(bool up)
		{
			tailUp = up;
		}

		public void SetSpeed(float horizontal)
		{
			if (horizontal != 0)
			{
				// Facing updates even while carried, so a carried dog still turns; zero input
				// keeps the last direction.
				configuration.direction = (int)Mathf.Sign(horizontal);
			}

			if (IsCarried())
			{
				return;
			}

			// Both controllers get the target, so switching modes keeps the speed. An input of -1
			// with walkSpeed 8 gives direction -1 and a velocity of (-8, 0).
			speed = horizontal * variation.walkSpeed;
			regularGroundController.SetTargetVelocity(Vector2.right * speed);
			leashedGroundController.SetTargetVelocity(Vector2.right * speed);
		}

		public void Jump()
		{
			if (IsCarried())
			{
				// Jumping while carried asks the carrier to throw the dog instead.
				GetCarryingHuman().Throw();
				
				return;
			}
			
			if (!IsGrounded(GroundTestMode.Generous))
			{
				return;
			}

			rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, variation.jumpStrength);

			bleepManager.AllocateAndPlay(jumpSFX, transform);
		}

		public void Bark(BarkType barkType)
		{
			if (barkCountdown != 0)
			{
				return;
			}

			this.barkType = barkType;

			Bleep sfx = null;

			if (barkType == BarkType.Whine)
			{
				sfx = whineSFX;
			}

			if (barkType == BarkType.Ruff)
			{
				sfx = ruffSFX;
			}

			if (barkType == BarkType.Bark)
			{
				// Bark destructables
				Vector2 barkCenter = new Vector2(transform.position.x + configuration.direction * variation.barkArea.x / 2, transform.position.y);
				// The box is centered half its width ahead, so it starts at the dog and extends
				// forward. At x 10 facing left with width 2.5, the center is 8.75 and the box
				// spans 7.5 to 10.
				int barkCollidersLength = Physics2D.OverlapBoxNonAlloc(barkCenter, variation.barkArea, 0, barkColliders, layerManager.destructAreas);

				for (int i = 0; i < barkCollidersLength; i++)
				{
					DestructableBase destructable = barkColliders[i].GetComponent<DestructArea>().destructable;

					if (variation.playerDamageImmunity && destructable as Player != null)
					{
						continue;
					}

					// Each hit area first gets a Puff push with puffForce, then the variation's
					// bark damage with zero force.
					if (variation.puffForce != 0)
					{
						destructable.ApplyDamage(zone, DestructableBase.DamageType.Puff, transform.position, variation.puffForce, this);
					}

					destructable.ApplyDamage(zone, variation.barkDamageType, transform.position, 0, this);
				}

				sfx = barkSFX;
				barkParticleSystem.transform.localPosition = new Vector2(configuration.direction * 0.5f, 0);
				// The particle angle is mirrored by 180 degrees when facing left.
				barkParticleSystem.transform.localRotation = Quaternion.Euler(0, 0, barkParticleSystemAngle + (configuration.direction == 1 ? 0 : 180));
				barkParticleSystem.Play();

				if (variation.bullet != null)
				{
					Shoot();
				}
			}

			// Whine and Ruff only play their sound; only the Bark type damages and shoots.
			bleepManager.AllocateAndPlay(sfx, transform);

			barkCountdown = barkDuration;
		}

		public bool IsGrounded(GroundTestMode groundTestMode)
		{
			if (groundTestMode == GroundTestMode.Precise)
			{
				return groundController.IsGrounded();
			}
			else if (groundTestMode == GroundTestMode.Generous)
			{
				return groundController.IsGrounded() || groundedExtraCountdown != 0;
			}
			else
			{
				throw new System.ArgumentOutOfRangeException("groundTestMode", "This GroundTestMode doesn't exist!");
			}
		}

		protected override bool OnIsUsableByPlayer()
		{
			Player player = (Player)GetCarryingHuman();
			// Usable when the dog's and the player's leash states match: both free, to attach a
			// leash, or both leashed, to remove it.
			return IsLeashAttached() == player.IsLeashAttached();
		}

		protected override void OnUse()
		{
			Player player = GetCarryingHuman() as Player;

			if (player == null)
			{
				return;
			}

			if (!IsLeashAttached() && !player.IsLeashAttached())
			{
				// Creates a leash between the player and this dog; a join sticker is attached only
				// if none exists yet.
				Leash.Create(spawnManager.leashPrefab, zone, player, this, false, Color.clear);

				if (doggyJoinSticker == null)
				{
					// Spawn join timer sticker
					doggyJoinSticker = DoggyJoinSticker.Attach(this, stickerOffset);
				}

				bleepManager.AllocateAndPlay(leashSFX, transform, 1, -1);
			}
			else if (IsLeashAttached() && player.IsLeashAttached())
			{
				// Removing the leash returns the dog to AI mode with the timeout effect, then
				// detaches the leash and drops the sticker, so the AI stops waiting.
				SetPlayer2Mode(false, true);
				DetachLeash();

				if (doggyJoinSticker != null)
				{
					doggyJoinSticker.DetachAndDestroy();
				}
			}
		}

		public void AttachLeash(Leash leash)
		{
			attachedLeash = leash;

			// floatA mirrors the leash state; the item guide text is refreshed when a Player
			// carries the dog.
			configuration.floatA = 1;

			Player player = GetCarryingHuman() as Player;

			if (player != null)
			{
				itemGuideDisplay.RefreshUseText(true, configuration);
			}
		}

		public void DetachLeash()
		{
			if (attachedLeash != null)
			{
				// Clears the leash's back reference before forgetting the leash, so neither side
				// keeps the other.
				attachedLeash.doggy = null;
			}
			
			attachedLeash = null;
			configuration.floatA = 0;

			Player player = GetCarryingHuman() as Player;

			if (player != null)
			{
				itemGuideDisplay.RefreshUseText(true, configuration);
			}
		}

		public override void OnPutIntoBackpack()
		{
			base.OnPutIntoBackpack();

			configuration.floatA = 0;
		}

		public bool IsLeashAttached()
		{
			return attachedLeash != null;
		}

		public Leash GetAttachedLeash()
		{
			return attachedLeash;
		}

		public override bool EnableRotation()
		{
			return false;
		}

		void Shoot()
		{
			HumanBase human = GetCarryingHuman();	
			// The base force points the way the dog faces, and velocity is inherited from the
			// carrier when carried. With transform.right along x, speed 15, facing left, a carrier
			// velocity of (4, 0) and inheritVelocity 0.6, the force is (-12.6, 0) while
			// originalForce stays (-15, 0).
			Vector2 force = (Vector2)(transform.right * configuration.direction * bulletSpeed);
			Vector2 originalForce = force;
			
			if (IsCarried())
			{
				force += GetCarryingHuman().rigidbody2D.velocity * inheritVelocity;
			}
			else
			{
				force += rigidbody2D.velocity * inheritVelocity;
			}
			
			Bullet.Create(variation.bullet, collider2Ds, GetCarryingHuman(), zone, gunPoint.position, force, originalForce, 1.0f, variation.bulletImmunity ? this : null, human);
			
			gunModulationSource.OnShoot();
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
