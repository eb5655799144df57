/*
 * Turns the gap between a current and a target value into a signed force. velocityCurve maps the
 * distance to a desired speed, and forceCurve maps the shortfall from that speed to a force.
 */
using UnityEngine;

namespace BridaNex
{
	[System.Serializable]
	public class SpeedMatcher
	{
		public AnimationCurve velocityCurve;
		public AnimationCurve forceCurve;

		public float Evaluate(float myValue, float myVelocity, float targetValue, float targetVelocity = 0f)
		{
			float deltaValue = targetValue - myValue;

			return EvaluateDelta(deltaValue, myVelocity, targetVelocity);
		}

		public float EvaluateAngular(float myValue, float myVelocity, float targetValue, float targetVelocity = 0f)
		{
			// DeltaAngle gives the shortest signed angle, so going from 350 to 10 gives 20 and not
			// -340.
			float deltaValue = Mathf.DeltaAngle(myValue, targetValue);
			return EvaluateDelta(deltaValue, myVelocity, targetVelocity);
		}

		private float EvaluateDelta(float deltaValue, float myVelocity, float targetVelocity)
		{
			// Both curves are read at magnitudes and the sign is put back afterwards. For example,
			// delta -3 with velocityCurve(3)=2 and myVelocity 1 gives a desired speed of -2, a
			// shortfall of -3 and a result of -forceCurve(3).
			float targetValueVelocity = velocityCurve.Evaluate(Mathf.Abs(deltaValue)) * Mathf.Sign(deltaValue) + targetVelocity;
			float targetForce = targetValueVelocity - myVelocity;
			return forceCurve.Evaluate(Mathf.Abs(targetForce)) * Mathf.Sign(targetForce);
		}
	}
}
