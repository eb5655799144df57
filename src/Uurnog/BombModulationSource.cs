/*
 * Exposes three bomb-driven parameters: an explosion trigger and the lowest countdown among
 * recently reporting bombs, once floored to a whole number and once as a float. OnExplosion raises
 * the trigger, and it stays 1 until OnPlay or the next OnEndStep clears it. Bombs call
 * ActiveCountdownReport with a guid; guids and bombInfos are parallel lists, so one index names
 * the same bomb in both. Update recomputes the lowest countdown each frame and drops any bomb
 * whose expiry timer has run down. A bomb that stops reporting therefore leaves the minimum about
 * resetTime seconds later.
 */
using UnityEngine;
using System.Collections.Generic;
using Uurnog;

namespace Uurnog {
	public class BombModulationSource : ModulationSourceBase {
		private class Parameter {
			public delegate float OnEvaluate ();

			public string name;
			public float from;
			public float to;
			private OnEvaluate onEvaluate;

			public Parameter (string name, float from, float to, OnEvaluate onEvaluate) {
				this.name = name;
				this.from = from;
				this.to = to;
				this.onEvaluate = onEvaluate;
			}

			public float Evaluate () {
				return Mathf.Clamp (onEvaluate (), from, to);
			}
		}

		/// <summary>
		/// Per-bomb state: the last reported countdown, and the time left before the entry expires
		/// unless it is refreshed.
		/// </summary>
		private class BombInfo {
			public float countdown;
			public float resetCountdown;
		}

		private bool explosion;
	
		public float resetTime = 0.1f;
		private float resetCountdown;
		/// <summary>
		/// 10 is the value when no bomb is active and is also the top of both countdown ranges;
		/// countdowns above 10 never lower it.
		/// </summary>
		private float lowestValue = 10f;
		private List<int> guids = new List<int> ();
		private List<BombInfo> bombInfos = new List<BombInfo> ();
		
		private Parameter[] _parameters;

		public BombModulationSource () : base () {

		}
		
		private void Update () {
			this.lowestValue = 10f;

			// i only advances when nothing is removed, because RemoveAt shifts the next entry into
			// slot i.
			for (int i = 0; i < this.bombInfos.Count; ) {
				BombInfo bombInfo = this.bombInfos[i];

				// Max below clamps the timer at exactly 0, so this equality is reachable. A bomb
				// is counted on the frame its timer reaches 0 and removed on the following Update.
				if (bombInfo.resetCountdown == 0f) {
					this.bombInfos.RemoveAt (i);
					this.guids.RemoveAt (i);
					continue;
				}

				this.lowestValue = Mathf.Min (this.lowestValue, bombInfo.countdown);
				bombInfo.resetCountdown = Mathf.Max (bombInfo.resetCountdown - Time.deltaTime, 0f);
				i++;
			}
		}
		
		public override int GetParameterCount () {
			return parameters.Length;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return parameters [parameterIndex].name;
		}
		
		public override float Evaluate (int parameterIndex) {
			return parameters [parameterIndex].Evaluate ();
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			Parameter parameter = parameters [parameterIndex];
			from = parameter.from;
			to = parameter.to;
		}
		
		private Parameter[] parameters {
			get {
				if (this._parameters == null) {
					// Built on first use so the delegates bind to this instance; array order fixes
					// the parameter indexes callers pass in.
					this._parameters = new Parameter[] {
						new Parameter ("On Explosion", 0.0f, 1.0f, EvaluateOnExplosion),
						new Parameter ("Active Countdown", 0.0f, 10.0f, EvaluateLowestActiveCountdownInt),
						new Parameter ("Active Countdown Float", 0.0f, 10.0f, EvaluateLowestActiveCountdown)
					};
				}
				
				return this._parameters;
			}
		}
		private float EvaluateOnExplosion () {
			return this.explosion ? 1.0f : 0.0f;
		}
		
		private float EvaluateLowestActiveCountdownInt () {
			// Floors toward negative infinity and returns the result as a float, e.g. 3.7 reads as
			// 3.
			return Mathf.FloorToInt (lowestValue);
		}
		
		private float EvaluateLowestActiveCountdown () {
			return this.lowestValue;
		}

		public void OnExplosion () {
			this.explosion = true;
		}
		/// <summary>
		/// An unseen guid appends one entry to each list together, keeping them parallel. Every
		/// report overwrites the countdown and restarts expiry at resetTime.
		/// </summary>
		public void ActiveCountdownReport (int guid, float value) {
			if (!this.guids.Contains (guid)) {
				this.guids.Add (guid);
				this.bombInfos.Add (new BombInfo ());
			}
			
			int guidIndex = this.guids.IndexOf (guid);
			this.bombInfos [guidIndex].countdown = value;
			this.bombInfos [guidIndex].resetCountdown = this.resetTime;
		}
		
		public override void OnPlay () {
			this.ClearTriggers ();
		}
		
		public override void OnEndStep (int step) {
			this.ClearTriggers ();
		}
		
		private void ClearTriggers () {
			this.explosion = false;
		}
	}
}
