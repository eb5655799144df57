using UnityEngine;
using DravaVia;
using Toolbox;
using System.Collections.Generic;

namespace Uurnog
{
	/// <summary>
	/// The gun type pickupable.
	/// </summary>
	public class Gun : PickupableBase
	{
		[System.Serializable]
		public class Variation
		{
			/// <summary>
			/// The color that's associated with this gun.
			/// </summary>
			public Color color;

			/// <summary>
			/// The mesh to use when it's in inactive state and not pressed.
			/// </summary>
			public Mesh inactive;

			/// <summary>
			/// The mesh to use when it's in active state and not pressed.
			/// </summary>
			public Mesh active;

			/// <summary>
			/// The mesh to use when it's in inactive state and pressed.
			/// </summary>
			public Mesh inactivePressed;

			/// <summary>
			/// The mesh to use when it's in active state and pressed.
			/// </summary>
			public Mesh activePressed;

			/// <summary>
			/// The bullet spawned when it shoots.
			/// </summary>
			public Bullet bullet;

			/// <summary>
			/// Can the bullet shot shoot a shooter?
			/// </summary>
			public bool bulletImmunity;

			/// <summary>
			/// Whether this gun is a stacking type and can shoot in different directions.
			/// </summary>
			public bool isStackGun;

			/// <summary>
			/// Whether the shot is only in a predefined direction.
			/// </summary>
			public bool overrideToVector;

			/// <summary>
			/// What the direction is.
			/// </summary>
			public Vector2 toVector;

			/// <summary>
			/// Whether it's immune to being infected.
			/// </summary>
			public bool immuneToInfection;

			/// <summary>
			/// The lerp value of the to position for the gun
			/// </summary>
			public float toVectorLerp = 1.0f;
		}

		[Header("Gun")]

		/// <summary>
		/// Used to determine if the gun is grounded.
		/// </summary>
		public GroundController groundController;

		/// <summary>
		/// Used to change which mesh to use.
		/// </summary>
		public MeshFilter meshFilter;

		/// <summary>
		/// The collider that actives the gun when stepped on
		/// </summary>
		public ColliderDetector button;

		/// <summary>
		/// Used to determine who stepped on the button.
		/// </summary>
		public HumanDetector buttonHumanDetector;

		/// <summary>
		/// Used to determine whether the button was pressed last frame.
		/// </summary>
		private bool lastButtonStatus = false;

		/// <summary>
		/// The point where the gun spawns bullets at.
		/// </summary>
		public Transform gunPoint;

		/// <summary>
		/// The buffer to reactivate the gun in seconds.
		/// </summary>
		public float shootReactivateTime = 0.05f;

		/// <summary>
		/// The buffer to stop the spam of the button pressing in seconds.
		/// </summary>
		public float safetyReactivateTime = 0.3f;

		/// <summary>
		/// The speed of the bullet that's fired.
		/// </summary>
		public float bulletSpeed = 15.0f;

		/// <summary>
		/// What fractional amount the bullet inherits the velocity of the gunner.
		/// </summary>
		public float inheritVelocity = 0.35f;

		/// <summary>
		/// For how many fixed frames should the countdown last
		/// </summary>
		private int shootFixedFrames = 2;

		/// <summary>
		/// How many fixed frames until the gun shoot.
		/// </summary>
		private int shootCountdown = -1;

		/// <summary>
		/// The current countdown in seconds until the gun reactivates again.
		/// </summary>
		private float activeCountdown;

		private StackRelayManager stackRelayManager;

		private LayerManager layerManager;

		private HumanBase nextShotImmuneHuman;

		private GunModulationSource gunModulationSource;

		[Header("Variations")]

		/// <summary>
		/// The gun variations.
		/// </summary>
		public Variation[] variations;

		/// <summary>
		/// The current variation.
		/// </summary>
		private Variation variation;

		protected override void OnSpawn()
		{
			base.OnSpawn();
			variation = variations[configuration.variation];
			damageEffectColor = variation.color;
			stackRelayManager = Octopus.GetManager<StackRelayManager>();
			layerManager = Octopus.GetManager<LayerManager>();
			gunModulationSource = (GunModulationSource)Octopus.GetManager<ModulationManager>().GetSourceByID("Gun");
		}

		protected override void Update()
		{
			base.Update();
			// Scale x mirrors the mesh by direction, e.g. -1 flips it to face left.
			meshFilter.transform.localScale = new Vector3(configuration.direction, 1.0f, 1.0f);
		}

		protected override void FixedUpdate()
		{
			base.FixedUpdate();
			//shoot countdown
			shootCountdown = Mathf.Max(shootCountdown - 1, -1);
			if (shootCountdown == 0)
				Shoot();
			// Immunity for the human who stepped on the gun lasts only until the pending shot has
			// resolved.
			if (shootCountdown == -1)
				nextShotImmuneHuman = null;
			//if it's not being carried
			bool buttonStatus;
			if (!IsCarried())
			{
				//get the colliders that are on trigger
				List<Collider2D> colliders = button.GetColliders();
				//get the status of the trigger
				buttonStatus = button.GetColliders().Count > 0;
				//only if the button was not pressed last frame, and now pressed
				if (buttonStatus && lastButtonStatus != buttonStatus)
				{
					//find the first collider that has the right layer so it shoots
					for (int i = 0; i < colliders.Count; i++)
					{
						//if the trigger collider does not belong to the no gun trigger layer
						if (!colliders[i].gameObject.layer.IsLayerInMask(layerManager.noGunTrigger))
						{
							//start the fixed update countdown
							shootCountdown = shootFixedFrames;
							//apply immunity to the human for 1 shot for it's stepping on art
							if (nextShotImmuneHuman == null)
								nextShotImmuneHuman = buttonHumanDetector.GetHuman();
							break;
						}
					}
				}
				lastButtonStatus = buttonStatus;
			}
			else
			{
				//set it to true so the gun mesh automatically toggles to true
				lastButtonStatus = buttonStatus = true;
			}
			if (variation.isStackGun)
			{
				//a full stack keeps the stack gun from shooting
				if (stackRelayManager.GetLength() == stackRelayManager.maxStackSize)
				{
					shootCountdown = -1;
					activeCountdown = safetyReactivateTime;
				}
			}
			//countdown for the trigger reset period
			activeCountdown = Mathf.Max(activeCountdown - Time.deltaTime, 0.0f);
			//if the mesh needs switching, then switch it
			if (buttonStatus)
				meshFilter.sharedMesh = activeCountdown == 0.0f ? variation.activePressed : variation.inactivePressed;
			else
				meshFilter.sharedMesh = activeCountdown == 0.0f ? variation.active : variation.inactive;
		}

		protected override bool OnIsUsableByPlayer()
		{
			//only usable when it's not active
			return activeCountdown == 0.0f;
		}

		protected override void OnUse()
		{
			shootCountdown = shootFixedFrames;
		}

		public override void PutDown()
		{
			base.PutDown();
			//so that it doesn't fire
			shootCountdown = -1;
			// Dropping the gun cancels a pending shot and starts the safety period, so the drop
			// itself can't fire it.
			activeCountdown = safetyReactivateTime;
		}

		/// <summary>
		/// Shoots the bullet out the gun point in the predetermined direction.
		/// </summary>
		private void Shoot()
		{
			//if it's in reset mode, then don't do anything
			if (activeCountdown != 0.0f)
				return;
			//this will only apply when transitioning between a level
			if (zone.localTime < safetyReactivateTime)
				return;
			//find the carrying human
			HumanBase immuneHuman = GetCarryingHuman();
			if (immuneHuman == null)
				immuneHuman = nextShotImmuneHuman;
			// Bullet heads along the gun's right axis times direction at bulletSpeed, e.g.
			// direction -1 fires leftward at 15.
			Vector2 velocity = (Vector2)(transform.right * ((float)configuration.direction) * bulletSpeed);
			Vector2 to;
			//if it is supposed to override the to variable, then do that
			if (!variation.overrideToVector)
				to = velocity;
			else
				to = variation.toVector;
			//inherit the velocity
			//if being carried, take the carrying human's velocity
			if (IsCarried())
				velocity += GetCarryingHuman().rigidbody2D.velocity * inheritVelocity;
			//otherwise just take the gun's
			else
				velocity += rigidbody2D.velocity * inheritVelocity;
			//create the bullet
			Bullet.Create(variation.bullet, collider2Ds, GetCarryingHuman(), zone, gunPoint.position, velocity, to, variation.toVectorLerp, variation.bulletImmunity ? this : null, immuneHuman);
			gunModulationSource.OnShoot();
			//reset the active countdown if it was carried
			if (IsCarried())
				activeCountdown = shootReactivateTime;
		}

		public override bool IsGrounded()
		{
			return groundController.IsGrounded();
		}
	}
}
