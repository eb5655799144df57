/*
 * Reports the highest value among the FalloffDevice spawnables in ModeManager's current zone, but
 * only in Play mode and not while changing mode or exiting. Update samples one device per frame in
 * round-robin order into falloffsInZone, then takes the maximum over every stored sample. Each
 * sample is therefore at most as many frames old as there are devices. The sample array is
 * rebuilt, and sampling restarts at the first device, whenever the zone or its device count
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;
using DravaVia;
using Uurnog;

namespace Uurnog {
	public class FalloffDeviceModulationSource : ModulationSourceBase {
		private class Parameter {
			public delegate float OnEvaluate ();

			public string name;
			private OnEvaluate onEvaluate;

			public Parameter (string name, OnEvaluate onEvaluate) {
				this.name = name;
				this.onEvaluate = onEvaluate;
			}

			public float Evaluate () {
				// Every value this source reports is clamped to 0 to 1, matching
				// GetParameterRange.
				return Mathf.Clamp (onEvaluate (), 0.0f, 1.0f);
			}
		}

		private ModeManager modeManager;
		private Zone lastZone;
		private float[] falloffsInZone = new float[0];
		private int iterator;
		private float maxFalloffValue;
	
		private Parameter[] _parameters;

		public FalloffDeviceModulationSource () : base () {

		}
	
		private void Awake () {
			modeManager = Octopus.GetManager<ModeManager> ();
		}

		private void Update () {
			if (modeManager.IsChangingModeOrExiting () || modeManager.GetMode () != ModeManager.Mode.Play) {
				return;
			}
			
			Zone zone = modeManager.currentZone;
			
			if (zone == null) {
				return;
			}
			
			List<SpawnableBase> spawnables = zone.GetSpawnablesByType (typeof (FalloffDevice));
			// A rebuilt array starts all zero, so the maximum can read low until every device has
			// been sampled once.
			if (lastZone != zone || falloffsInZone.Length != spawnables.Count) {
				falloffsInZone = new float [spawnables.Count];
				lastZone = zone;
				iterator = 0;
			}
			// With no devices, maxFalloffValue keeps its old value; EvaluateMax covers this by
			// returning 0 for an empty array.
			if (falloffsInZone.Length == 0) {
				return;
			}

			falloffsInZone [iterator] = ((FalloffDevice) spawnables [iterator]).Evaluate ();
			iterator++;
			// Wraps the index, e.g. with 3 devices it visits 0, 1, 2, 0, 1 and so on.
			iterator %= falloffsInZone.Length;
			maxFalloffValue = Mathf.Max (falloffsInZone);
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
			from = 0.0f;
			to = 1.0f;
		}

		private Parameter[] parameters {
			get {
				if (this._parameters == null) {
					this._parameters = new Parameter[] {
						new Parameter ("Maximum", EvaluateMax)
					};
				}
				
				return this._parameters;
			}
		}
		private float EvaluateMax () {
			// Outside play the stored maximum may be stale, so 0 is reported instead.
			if (modeManager.IsChangingModeOrExiting () || modeManager.GetMode () != ModeManager.Mode.Play) {
				return 0.0f;
			}
			
			if (falloffsInZone.Length == 0) {
				return 0.0f;
			}
			
			return maxFalloffValue;
		}
	}
}
