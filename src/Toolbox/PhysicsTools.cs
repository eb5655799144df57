using System.Linq;
using UnityEngine;

namespace Toolbox
{
	/// <summary>
	/// Collection of class extensions, functions and helper functions that abstract built-in code changes versions.
	/// <br/>
	/// Use these instead of hardcoding it; thats how inventions are lost.
	/// </summary>
	public class PhysicsTools
	{
		public enum HitType
		{
			In,
			Out
		}

		/// <summary>
		/// One crossing along the ray. distance is always measured from the start of the ray, for
		/// both entry and exit hits.
		/// </summary>
		public struct BulletHit
		{
			public float distance;
			public HitType hitType;
			public Vector3 point;

			public BulletHit(float distance, HitType hitType, Vector3 point)
			{
				this.distance = distance;
				this.hitType = hitType;
				this.point = point;
			}
		}

		/// <summary>
		/// Performs continuous raycast from 'from' to 'to' and returns a list of entry and exit hits that occur on the ray.
		/// Can be used to detect holes in nested collider regions.
		/// </summary>
		/// <param name="removeNested">If true, call will ignore nested holes. Useful for nested worldspace de-/generation without overlapping loads.</param>
		/// <param name="concaveSupport">If true, call perform multiple raycasts after safety distance to support concave colliders.</param>
		public static BulletHit[] BulletRaycast(Vector3 from, Vector3 to, LayerMask layerMask, bool removeNested = false, bool concaveSupport = false, float concaveSafetyDistance = 0.00002f, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit[] hitsIn;
			RaycastHit[] hitsOut;

			// Raycast from outside of collider inwards
			if (!concaveSupport)
			{
				hitsIn = Physics.RaycastAll(from, (to - from).normalized, Vector3.Distance(from, to), layerMask, queryTriggerInteraction);
				// Exit hits come from a ray cast backwards, since a raycast only reports where a
				// ray enters a collider's surface.
				hitsOut = Physics.RaycastAll(to, (from - to).normalized, Vector3.Distance(from, to), layerMask, queryTriggerInteraction);
			}
			else
			{
				hitsIn = ConcaveRaycastAll(from, (to - from).normalized, Vector3.Distance(from, to), layerMask, concaveSafetyDistance, queryTriggerInteraction);
				hitsOut = ConcaveRaycastAll(to, (from - to).normalized, Vector3.Distance(from, to), layerMask, concaveSafetyDistance, queryTriggerInteraction);
			}

			// Compile all bullet hits together. We only need to know each hits type from now on.
			BulletHit[] bulletHits = new BulletHit[hitsIn.Length + hitsOut.Length];
			for (int i = 0; i < hitsIn.Length; i++)
			{
				bulletHits[i] = new BulletHit(hitsIn[i].distance, HitType.In, hitsIn[i].point);
			}
			for (int i = 0; i < hitsOut.Length; i++)
			{
				// Converts the backward distance into distance from 'from'. With length 10 and a
				// backward hit at 3, the exit is at 7.
				bulletHits[hitsIn.Length + i] = new BulletHit(Vector3.Distance(from, to) - hitsOut[i].distance, HitType.Out, hitsOut[i].point);
			}

			System.Array.Sort(bulletHits, delegate (BulletHit x, BulletHit y)
			{
				return x.distance.CompareTo(y.distance);
			});

			// No need to remove nested holes
			if (!removeNested) return bulletHits;

			// If we need to remove all nested holes, we need to count those and compile a new array of bullets that are not nested in collider holes
			int incrementExits = 0;
			int nestBreakoutCount = 0;
			for (int i = 0; i < bulletHits.Length; i++)
			{
				if (bulletHits[i].hitType == HitType.In)
				{
					// The depth counter goes up on each entry and down on each exit. Only entering
					// from depth 0 and leaving back to 0 are kept.
					nestBreakoutCount += incrementExits == 0 ? 1 : 0;
					incrementExits++;
				}
				else
				{
					incrementExits--;
					nestBreakoutCount += incrementExits == 0 ? 1 : 0;
				}
			}

			incrementExits = 0;
			int foundNestBreakouts = 0;
			// The first pass sizes the array. If exits come before a matching entry, the depth
			// goes negative and the two passes still count the same slots.
			BulletHit[] breakoutBulletHits = new BulletHit[nestBreakoutCount];
			for (int i = 0; i < bulletHits.Length; i++)
			{
				if (bulletHits[i].hitType == HitType.In)
				{
					if (incrementExits == 0)
					{
						breakoutBulletHits[foundNestBreakouts] = bulletHits[i];
						foundNestBreakouts++;
					}
					incrementExits++;
				}
				else
				{
					incrementExits--;
					if (incrementExits == 0)
					{
						breakoutBulletHits[foundNestBreakouts] = bulletHits[i];
						foundNestBreakouts++;
					}
				}
			}

			return breakoutBulletHits;
		}

		/// <summary>
		/// Experimental. Performs consecutive raycasts from 'origin' towards 'direction' up to 'distance', continuing past each hit by a safety distance to support concave colliders.
		/// Hit distances are measured from 'origin'.
		/// </summary>
		public static RaycastHit[] ConcaveRaycastAll(Vector3 origin, Vector3 direction, float distance, LayerMask layerMask, float safetyDistance = 0.00002f, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			var raycastHits = new System.Collections.Generic.List<RaycastHit>();
			var singleRaycastHit = new RaycastHit();
			var ray = origin;
			float distanceMoved = 0.0f;
			float distanceLeft = distance;
			// Each raycast restarts just past the previous hit. A hit within safetyDistance of the
			// last one is skipped.
			while (distanceLeft > 0.0f && Physics.Raycast(ray, direction, out singleRaycastHit, distanceLeft, layerMask, queryTriggerInteraction))
			{
				// Shifts the hit distance so it is measured from the original origin, not from the
				// restarted ray.
				singleRaycastHit.distance += distanceMoved;
				raycastHits.Add(singleRaycastHit);

				var moveBy = singleRaycastHit.distance - distanceMoved + safetyDistance;
				ray += direction * moveBy;
				distanceLeft -= moveBy;
				distanceMoved += moveBy;
			}
			return raycastHits.ToArray();
		}

		/// <summary>
		/// Basic velocity drag. Same as rigidbody.velocity = rigidbody.velocity * drag * timeDelta; but excludes forgetting delta Time, and explicitly calculates values on a vector/float void operation.
		/// </summary>
		/// <param name="velocity">Current velocity.</param>
		/// <param name="drag">Amount of speed lost per second.</param>
		/// <param name="deltaTime">You can apply NaN to use Time.deltaTime anyway, or use your own value.</param>
		/// <returns>New velocity.</returns>
		public static float Drag(float velocity, float drag, float deltaTime = float.NaN)
		{
			if (float.IsNaN(deltaTime)) deltaTime = Time.deltaTime;
			// The fraction lost is capped at 1, so a large drag or time step stops the velocity at
			// zero instead of reversing it. With drag 2 and delta time 0.1, 20% is lost.
			return velocity - (velocity * Mathf.Min(drag * deltaTime, 1f));
		}

		/// <summary>
		/// Basic velocity drag. Same as rigidbody.velocity = rigidbody.velocity * drag * timeDelta; but excludes forgetting delta Time, and explicitly calculates values on a vector/float void operation.
		/// </summary>
		/// <param name="velocity">Current velocity.</param>
		/// <param name="drag">Amount of speed lost per second.</param>
		/// <param name="deltaTime">You can apply NaN to use Time.deltaTime anyway, or use your own value.</param>
		/// <returns>New velocity.</returns>
		public static Vector2 Drag2D(Vector2 velocity, float drag, float deltaTime = float.NaN)
		{
			return new Vector2(Drag(velocity.x, drag, deltaTime), Drag(velocity.y, drag, deltaTime));
		}

		/// <summary>
		/// Basic velocity drag. Same as rigidbody.velocity = rigidbody.velocity * drag * timeDelta; but excludes forgetting delta Time, and explicitly calculates values on a vector/float void operation.
		/// </summary>
		/// <param name="velocity">Current velocity.</param>
		/// <param name="drag">Amount of speed lost per second.</param>
		/// <param name="deltaTime">You can apply NaN to use Time.deltaTime anyway, or use your own value.</param>
		/// <returns>New velocity.</returns>
		public static Vector2 Drag2D(Vector2 velocity, Vector2 drag, float deltaTime = float.NaN)
		{
			return new Vector2(Drag(velocity.x, drag.x, deltaTime), Drag(velocity.y, drag.y, deltaTime));
		}



		/// <summary>
		/// Basic velocity drag. Same as rigidbody.velocity = rigidbody.velocity * drag * timeDelta; but excludes forgetting delta Time, and explicitly calculates values on a vector/float void operation.
		/// </summary>
		/// <param name="velocity">Current velocity.</param>
		/// <param name="drag">Amount of speed lost per second.</param>
		/// <param name="deltaTime">You can apply NaN to use Time.deltaTime anyway, or use your own value.</param>
		/// <returns>New velocity.</returns>
		public static Vector3 Drag3D(Vector3 velocity, float drag, float deltaTime = float.NaN)
		{
			return new Vector3(Drag(velocity.x, drag, deltaTime), Drag(velocity.y, drag, deltaTime), Drag(velocity.z, drag, deltaTime));
		}

		/// <summary>
		/// Basic velocity drag. Same as rigidbody.velocity = rigidbody.velocity * drag * timeDelta; but excludes forgetting delta Time, and explicitly calculates values on a vector/float void operation.
		/// </summary>
		/// <param name="velocity">Current velocity.</param>
		/// <param name="drag">Amount of speed lost per second.</param>
		/// <param name="deltaTime">You can apply NaN to use Time.deltaTime anyway, or use your own value.</param>
		/// <returns>New velocity.</returns>
		public static Vector3 Drag3D(Vector3 velocity, Vector3 drag, float deltaTime = float.NaN)
		{

			return new Vector3(Drag(velocity.x, drag.x, deltaTime), Drag(velocity.y, drag.y, deltaTime), Drag(velocity.z, drag.z, deltaTime));
		}

		/// <summary>
		/// Takes in an angle, angular velocity, and two curves and returns a torque value that should make controller body face the target angle that is travelling at a target angular velocity.
		/// </summary>
		/// <param name="myAngle">Euler angle of the rigidbody in question.</param>
		/// <param name="myAngularVelocity">Angular velocity of the rigidbody in question.</param>
		/// <param name="targetAngle">Rotation in question.</param>
		/// <param name="targetAngularVelocity">Angular velocity of the target rotation.</param>
		/// <param name="velocityCurve">Curve that takes the distance between targetted angle as input, and returns respective angular velocity needed to get to the target angle. Include positive and negative values.</param>
		/// <param name="torqueCurve">Curve that takes transforms angular difference to torques. Include positive and negative values.</param>
		public static float MatchTargetRotationSpeed(float myAngle, float myAngularVelocity, float targetAngle, float targetAngularVelocity, AnimationCurve velocityCurve, AnimationCurve torqueCurve)
		{
			// Get values that include negatives for correct calculation in angular velocity curve
			var angularDifference = Mathf.DeltaAngle(myAngle, targetAngle);
			// The velocity curve is read with the absolute difference and the sign is put back, so
			// the curve only needs its positive half.
			var wantedAngularVelocity = (velocityCurve.Evaluate(Mathf.Abs(angularDifference)) * Mathf.Sign(angularDifference)) + targetAngularVelocity;
			var angularVelocityDifference = wantedAngularVelocity - myAngularVelocity;
			return torqueCurve.Evaluate(Mathf.Abs(angularVelocityDifference)) * Mathf.Sign(angularVelocityDifference);
		}
	}
}
