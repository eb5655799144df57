/*
 * Turns the adjusted time from MusicManager into five parameters: four clock-event triggers and
 * the fraction of the current hour that has passed. OnPlay records the starting hour. Each
 * OnBeginStep clears every trigger and compares the current hour with the last one seen. On a
 * change it raises NewHour, plus Midnight or Noon, each of which also raises TwelveOClock. A
 * trigger therefore stays set for one whole step, until the next OnBeginStep. Awake must run
 * before OnBeginStep, because it sizes actionArray.
 */
using UnityEngine;
using System;
using DravaVia;
using Telravan;

namespace Uurnog {
	public class ClockModulationSource : ModulationSourceBase {
		public enum ClockAction {
			TwelveOClock,
			Noon,
			Midnight,
			NewHour
		}
	
		private class Parameter {
			public delegate float OnEvaluate (MusicManager musicManager);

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

			public float Evaluate (MusicManager musicManager) {
				return Mathf.Clamp (onEvaluate (musicManager), from, to);
			}
		}

		private MusicManager musicManager;
		/// <summary>
		/// Hour seen at the last OnPlay or the last detected change; hour changes are measured
		/// against it.
		/// </summary>
		private int lastHour;
		private bool[] actionArray;
	
		private Parameter[] _parameters;

		public ClockModulationSource () : base () {

		}
	
		private void Awake () {
			musicManager = Octopus.GetManager<MusicManager> ();
			// One flag per ClockAction member, so casting an enum value to int indexes the array
			// directly.
			actionArray = new bool [Enum.GetNames (typeof (ClockAction)).Length];
		}
		
		public override int GetParameterCount () {
			return parameters.Length;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return parameters [parameterIndex].name;
		}

		public override float Evaluate (int parameterIndex) {
			return parameters [parameterIndex].Evaluate (musicManager);
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			Parameter parameter = parameters [parameterIndex];
			from = parameter.from;
			to = parameter.to;
		}

		private Parameter[] parameters {
			get {
				if (this._parameters == null) {
					// Array order fixes the parameter indexes; all five share the 0-to-1 range.
					this._parameters = new Parameter[] {
						new Parameter ("On 12 o' Clock", 0.0f, 1.0f, EvaluateOnTwelveOClock),
						new Parameter ("On Noon", 0.0f, 1.0f, EvaluateOnNoon),
						new Parameter ("On Midnight", 0.0f, 1.0f, EvaluateOnMidnight),
						new Parameter ("On New Hour", 0.0f, 1.0f, EvaluateOnNewHour),
						new Parameter ("Hour Fraction", 0.0f, 1.0f, EvaluateHourFraction)
					};
				}
				
				return this._parameters;
			}
		}
		/// <summary>
		/// The musicManager argument only fits the delegate signature; the four trigger evaluators
		/// read actionArray.
		/// </summary>
		private float EvaluateOnTwelveOClock (MusicManager musicManager) {
			return this.actionArray[(int) ClockAction.TwelveOClock] ? 1.0f : 0.0f;
		}
		
		private float EvaluateOnNoon (MusicManager musicManager) {
			return this.actionArray[(int) ClockAction.Noon] ? 1.0f : 0.0f;
		}
		
		private float EvaluateOnMidnight (MusicManager musicManager) {
			return this.actionArray[(int) ClockAction.Midnight] ? 1.0f : 0.0f;
		}
		
		private float EvaluateOnNewHour (MusicManager musicManager) {
			return this.actionArray[(int) ClockAction.NewHour] ? 1.0f : 0.0f;
		}
		
		private float EvaluateHourFraction (MusicManager musicManager) {
			// TotalHours modulo 1 keeps only the part past the whole hour, e.g. 14:45 gives 14.75
			// and so 0.75.
			return (float) (musicManager.GetDateTimeAdjusted ().TimeOfDay.TotalHours % 1.0);
		}
		
		public override void OnPlay () {
			base.OnPlay ();
			
			this.lastHour = musicManager.GetDateTimeAdjusted ().Hour;
		}

		public override void OnBeginStep (int step) {
			base.OnBeginStep (step);
			
			// Flags are cleared at the start of every step, so an event is visible only during the
			// step in which it was detected.
			for (int i = 0; i < this.actionArray.Length; i++) {
				this.actionArray [i] = false;
			}

			int hour = musicManager.GetDateTimeAdjusted ().Hour;
			// Any difference counts as a new hour, e.g. 11 to 12 sets NewHour, Noon and
			// TwelveOClock, and 23 to 0 sets NewHour, Midnight and TwelveOClock. An unchanged hour
			// leaves every flag false.
			if (lastHour != hour) {
				this.actionArray[(int) ClockAction.NewHour] = true;
				if (hour == 0) {
					this.actionArray[(int) ClockAction.Midnight] = true;
					this.actionArray[(int) ClockAction.TwelveOClock] = true;
				} else if (hour == 12) {
					this.actionArray[(int) ClockAction.Noon] = true;
					this.actionArray[(int) ClockAction.TwelveOClock] = true;
				}

				this.lastHour = hour;
			}

			
		}
	}
}
