/*
 * Tracks two triggers, set by OnInfection and OnDisinfection. Both are cleared on OnPlay and at
 * every OnEndStep, so each reads 1 only for the step in which it was raised.
 */
using UnityEngine;
using System;

namespace Uurnog {
	public class InfectionModulationSource : ModulationSourceBase {
		private bool infection;
		private bool disinfection;
	
		public InfectionModulationSource () : base () {

		}
		
		public void OnInfection () {
			this.infection = true;
		}
		
		public void OnDisinfection () {
			this.disinfection = true;
		}
	
		public override int GetParameterCount () {
			return 2;
		}
		
		public override string GetParameterName (int parameterIndex) {
			if (parameterIndex == 0) {
				return "On Infection";
			} else if (parameterIndex == 1) {
				return "On Disinfection";
			} else {
				// Only indexes 0 and 1 are named; any other index throws.
				throw new ArgumentOutOfRangeException ("Invalid parameter index");
			}
		}

		public override float Evaluate (int parameterIndex) {
			// Index 0 reads infection; any other index, not only 1, reads disinfection.
			return (parameterIndex == 0 ? infection : disinfection) ? 1.0f : 0.0f;
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			from = 0.0f;
			to = 1.0f;
		}

		public override void OnPlay () {
			this.infection = this.disinfection = false;
		}
		public override void OnEndStep (int step) {
			this.infection = this.disinfection = false;
		}
	}
}
