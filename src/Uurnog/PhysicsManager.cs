/*
 * Holds a velocity threshold and caches its square at awake so callers can compare against squared
 * speeds. For example, the default of 3 gives 9.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	public class PhysicsManager : OctopusManagerBase
	{
		public float continuousCollisionVelocity = 3f;
		public float continuousCollisionSqrVelocity { get; private set; }

		public override void OnAwake()
		{
			this.continuousCollisionSqrVelocity = continuousCollisionVelocity * continuousCollisionVelocity;
		}
	}

}
