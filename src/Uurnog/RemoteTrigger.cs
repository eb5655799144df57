/*
 * A handheld trigger that each frame targets the nearest remote-controlled spawnable within
 * maxDistance and blinks it at a rate that quickens as the target gets closer. Using the trigger
 * forwards the use to that target. The candidate list is fetched lazily from the zone and is
 * cleared, together with the selection, in OnAdopted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
	public class RemoteTrigger : PickupableBase
	{
		[Header("Settings")]
		public GroundController groundController;

		public MeshFilter visuals;
		public Mesh inactiveMesh;
		public Mesh activeMesh;
		public Bleep blinkBleep;
		public CycleAnimator cycleAnimator;
		private List<SpawnableBase> remoteControlledSpawnables;
		private RemoteControlledBase selectedRemoteControlledSpawnable;
		/// <summary>
		/// Curves map distance to blink interval and pitch: 0.15 s and pitch 2 at 2 units, about
		/// 0.41 s and pitch 1.79 at the 30-unit reach. The 200-unit end is never reached with the
		/// default maxDistance.
		/// </summary>
		public AnimationCurve distanceToInterval = AnimationCurve.Linear(2.0f, 0.15f, 200.0f, 2.0f);
		public AnimationCurve distanceToPitch = AnimationCurve.Linear(2.0f, 2.0f, 200.0f, 0.5f);
		public float maxDistance = 30.0f;
		private float maxSqrDistance;

		private bool lastBlinkStatus;

		protected override void OnSpawn()
		{
			base.OnSpawn();

			maxSqrDistance = maxDistance * maxDistance;
		}

		// Update is called once per frame
		protected override void Update()
		{
			base.Update();

			// Populate
			if (remoteControlledSpawnables == null)
				remoteControlledSpawnables = zone.GetSpawnablesByType(typeof(RemoteControlledBase));

			// Find closest
			float closestDistance = float.MaxValue;
			selectedRemoteControlledSpawnable = null;
			for (int n = 0; n < remoteControlledSpawnables.Count; n++)
			{
				RemoteControlledBase spawnable = (RemoteControlledBase)remoteControlledSpawnables[n];
				// Squared distance filters by reach without a square root; the real distance is
				// then taken because the curves work in units.
				if (Vector2.SqrMagnitude(transform.position - spawnable.transform.position) < maxSqrDistance)
				{
					float distance = Vector2.Distance(transform.position, spawnable.transform.position);
					if (distance < closestDistance)
					{
						selectedRemoteControlledSpawnable = spawnable;
						closestDistance = distance;
					}
				}
			}

			// With no target in reach the mesh stays inactive and nothing blinks.
			if (selectedRemoteControlledSpawnable == null)
				visuals.sharedMesh = inactiveMesh;

			if (selectedRemoteControlledSpawnable != null)
			{
				cycleAnimator.frameInterval = distanceToInterval.Evaluate(closestDistance);

				// Blink
				bool currentBlinkStatus = cycleAnimator.GetFrame() == 1;
				// Blink fires only on the rising edge into frame 1, so once per animation cycle.
				// The sound plays only while the trigger is carried, pitched by distance.
				if (currentBlinkStatus && !lastBlinkStatus)
				{
					selectedRemoteControlledSpawnable.Blink();
					if (IsCarried())
						bleepManager.AllocateAndPlay(blinkBleep, transform, distanceToPitch.Evaluate(closestDistance));
				}
				lastBlinkStatus = currentBlinkStatus;

				visuals.sharedMesh = currentBlinkStatus ? activeMesh : inactiveMesh;
			}
		}

		// OnUse has the same conditions as OnIsUsableByPlayer, so no need to re-check them in OnUse
		protected override bool OnIsUsableByPlayer()
		{
			return selectedRemoteControlledSpawnable != null;
		}

		protected override void OnUse()
		{
			if (selectedRemoteControlledSpawnable == null)
				return;

			// The selection is refreshed in every Update, so Use reaches whatever was nearest on
			// the latest frame.
			selectedRemoteControlledSpawnable.Use();
		}

		public override void OnAdopted()
		{
			base.OnAdopted();

			// Forget remote controlled spawnables
			remoteControlledSpawnables = null;
			selectedRemoteControlledSpawnable = null;
		}

		// Overrides
		public override bool IsGrounded() { return groundController.IsGrounded(); }
	}
}
