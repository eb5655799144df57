/*
 * A base for play objects. On Awake it takes a sort depth for its transform while its deSort
 * children keep their depth. It caches its rigidbody and colliders on first use. Each fixed step
 * it records velocities and switches between continuous and discrete collision detection by speed.
 * The recorded velocities are restored on enable and returned while the object is inactive.
 */
using System.Linq;
using DravaVia;
using Toolbox;
using UnityEngine;

namespace Uurnog
{
	public abstract class PlayObjectBase : MonoBehaviour
	{
		protected PhysicsManager physicsManager;
		protected BleepManager bleepManager;
		public string sortLayer = string.Empty;
		public Transform[] deSort;
		/// <summary>
		/// A separate flag caches the absence of a Rigidbody2D as well, so GetComponent is not
		/// repeated when there is none.
		/// </summary>
		private bool _rigidbody2DSearched;
		private Rigidbody2D _rigidbody2D;
		public Rigidbody2D rigidbody2D
		{
			get
			{
				if (!_rigidbody2DSearched)
				{
					_rigidbody2D = GetComponent<Rigidbody2D>();
					_rigidbody2DSearched = true;
				}
				return _rigidbody2D;
			}
		}
		private Collider2D[] _collider2Ds;
		/// <summary>
		/// The array is filled on first access; colliders added later are not included.
		/// </summary>
		public Collider2D[] collider2Ds { get { if (_collider2Ds == null) { _collider2Ds = GetComponents<Collider2D>(); } return _collider2Ds; } }
		private Vector2 velocityMemory;
		private float angularVelocityMemory;

		protected virtual void Awake()
		{
			physicsManager = Octopus.GetManager<PhysicsManager>();
			bleepManager = Octopus.GetManager<BleepManager>();
			// deSort depths are recorded before this transform is moved and restored afterwards,
			// so those children stay at their original Z.
			float[] sortTransformDepthMemory = deSort.Select(s => s.position.z).ToArray();
            float depth = Octopus.GetManager<SortManager>().AssignDepth(sortLayer, SortManager.Group.Play);
			TransformTools.SetPositionZ(transform, depth);
			for (int i = 0; i < deSort.Length; i++)
			{
				TransformTools.SetPositionZ(deSort[i], sortTransformDepthMemory[i]);
			}
		}

		protected virtual void FixedUpdate()
		{
			if (rigidbody2D == null)
			{
				return;
			}

			// The last recorded values are what OnEnable restores and what the getters return
			// while the object is inactive.
			velocityMemory = rigidbody2D.velocity;
			angularVelocityMemory = rigidbody2D.angularVelocity;

			// The check uses squared speed: a threshold of 100 switches to continuous detection at
			// speeds of 10 or more.
			if (rigidbody2D.velocity.sqrMagnitude >= physicsManager.continuousCollisionSqrVelocity)
			{
				rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
            }
			else
			{
				rigidbody2D.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
			}
		}

		protected virtual void OnEnable()
		{
			if (rigidbody2D == null)
			{
				return;
			}

			// On the first enable the memory is still zero, so the rigidbody starts at rest until
			// a velocity is set.
			rigidbody2D.velocity = velocityMemory;
			rigidbody2D.angularVelocity = angularVelocityMemory;
		}

		protected virtual void OnDisable()
		{
		}

		public Vector2 GetVelocity()
		{
			return gameObject.activeInHierarchy ? rigidbody2D.velocity : velocityMemory;
		}

		public float GetAngularVelocity()
		{
			return gameObject.activeInHierarchy ? rigidbody2D.angularVelocity : angularVelocityMemory;
		}

		public void SetVelocity(Vector2 velocity)
		{
			// The memory is written too, so the value survives a disable and re-enable before the
			// next fixed step.
			rigidbody2D.velocity = velocity;
			velocityMemory = velocity;
		}

		public void SetAngularVelocity(float velocity)
		{
			rigidbody2D.angularVelocity = velocity;
			angularVelocityMemory = velocity;
		}

		public bool HasRigidbody()
		{
			return rigidbody2D != null;
		}
	}
}
