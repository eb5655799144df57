/*
 * Pushes loose pickupables and humans sideways on each physics step while they stand on wind
 * tiles. A body's position is mapped to a floored grid cell. A set tile in the main tilemap adds
 * the weak force and torque, a set accent tile adds the strong ones, and both apply where both are
 * set.
 */
using Gadgets;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Uurnog
{
	public class Wind : TilemapBuilder
	{
		private const int rotaryLength = 5;

		private static int nextRotaryIndex = 0;

		private int rotaryIndex = 0;

		private TilemapGenerator tilemapGenerator;

		public Tilemap main;

		public Tilemap accent;

		public float weakForce = -10;

		public float weakTorque = 1;

		public float strongForce = -20;

		public float strongTorque = 2;

		public float humanForceMultiplier = 3.5f;

		private void Awake()
		{
			tilemapGenerator = GetComponent<TilemapGenerator>();
		}

		public override void OnEnterPlayMode(bool isLoadingProgress, bool isPreviewMode, string cutscene, ModeManager.CameraMode cameraMode)
		{
			base.OnEnterPlayMode(isLoadingProgress, isPreviewMode, cutscene, cameraMode);

			rotaryIndex = nextRotaryIndex;
			nextRotaryIndex++;
			nextRotaryIndex %= rotaryLength;
		}

		private void FixedUpdate()
		{
			FixedRotaryUpdate();
			rotaryIndex++;
		}

		private void FixedRotaryUpdate()
		{
			List<SpawnableBase> spawnables = zone.GetSpawnablesByType(typeof(PickupableBase));
			for (int i = 0; i < spawnables.Count; i++)
			{
				ApplyWind(spawnables[i].rigidbody2D, 1);
			}

			List<SpawnableBase> humans = zone.GetSpawnablesByType(typeof(HumanBase));
			for (int i = 0; i < humans.Count; i++)
			{
				ApplyWind(humans[i].rigidbody2D, humanForceMultiplier);
			}
		}

		/// <summary>
		/// The force is scaled by multiplier but the torque is not: a human on a main tile with the
		/// defaults gets a force of (-35, 0) and a torque of 1. Positions outside the grid get
		/// nothing.
		/// </summary>
		public void ApplyWind(Rigidbody2D rigidbody2D, float multiplier)
		{
			// Kinematic bodies are left alone.
			if (!rigidbody2D.isKinematic)
			{
				IntVector2 position = new IntVector2(tilemapGenerator.LocalToGridPoint(transform.InverseTransformPoint(rigidbody2D.position)), IntVector2.Mode.Floor);
				int index;
				if (tilemapGenerator.TryGetDataIndex(position, out index))
				{
					if (main.tiles[index])
					{
						rigidbody2D.AddForce(Vector2.right * weakForce * multiplier);
						rigidbody2D.AddTorque(weakTorque);
					}

					if (accent.tiles[index])
					{
						rigidbody2D.AddForce(Vector2.right * strongForce * multiplier);
						rigidbody2D.AddTorque(strongTorque);
					}
				}
			}
		}
	}
}
