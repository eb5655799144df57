/*
 * A fade whose color is gradient sampled at curve evaluated at time. Each step advances time by
 * deltaTime times speed and, by default, clamps it between the curve's first and last key times.
 * Reaching an end while moving toward it calls a callback once, and the default callbacks remove
 * the fade from its player.
 */
namespace FenraRel
{
	using ZenriLin;
	using BeltaNia;
	using UnityEngine;

	public class GradientFade : BeltaNia.FadeBase
	{
		public delegate void Callback (FadeBase niFade);
		public Callback onReachStart = UnassignFade;
		public Callback onReachEnd = UnassignFade;

		public AnimationCurve curve;
		public Gradient gradient;
		public bool clampTime = true;
		public float speed = 1f;
		public float time;

		private bool hasReachedStart;
		private bool hasReachedEnd;
		private Keyframe[] keyFrames;
		private float startTime;
		private float endTime;
		private AnimationCurve oldCurve;

		public GradientFade(AnimationCurve curve, Gradient gradient, Blender.Mode blendMode = Blender.Mode.Over, int layer = 0, bool addToFront = true)
		{
			this.blendMode = blendMode;
			this.curve = curve;
			this.gradient = gradient;
			this.layer = layer;
			this.addToFront = addToFront;
		} // GradientFade()

		public override Color FadeStep(float deltaTime)
		{
			// Key times are recached only when curve refers to a different object than it did on
			// the last step.
			if (this.oldCurve != this.curve)
			{
				this.keyFrames = this.curve.keys;
				this.startTime = this.keyFrames [0].time;
				this.endTime = this.keyFrames [this.keyFrames.Length - 1].time;
				this.oldCurve = this.curve;
			} // if
			// The color is sampled before time moves, so each step returns the value for the time
			// at its start.
			Color result = this.gradient.Evaluate(this.curve.Evaluate(this.time));
			// Moving away from an end rearms that end's callback, so it can fire again on the next
			// arrival.
			if (this.time > this.startTime)
				this.hasReachedStart = false;
			if (this.time < this.endTime)
				this.hasReachedEnd = false;
			if (this.onReachStart != null && !this.hasReachedStart && this.speed < 0f && this.time <= this.startTime)
			{
				this.hasReachedStart = true;
				this.onReachStart(this);
			}
			// This fires only while speed is positive, so a paused or reversed fade never triggers
			// onReachEnd even if it sits at the end.
			if (this.onReachEnd != null && !this.hasReachedEnd && this.speed > 0f && this.time >= this.endTime)
			{
				this.hasReachedEnd = true;
				this.onReachEnd(this);
			}
			this.time += deltaTime * this.speed;
			if (this.clampTime)
				this.time = Mathf.Clamp(this.time, this.startTime, this.endTime);
			return result;
		} // FadeStep()

		public static void UnassignFade(FadeBase niFade)
		{
			niFade.Unassign();
		} // UnassignFade()
	} // class
} // namespace
