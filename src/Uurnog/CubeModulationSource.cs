/*
 * Raises an "On Blast" trigger for every parameter index: OnBlast sets it to 1, and OnPlay or the
 * next OnEndStep resets it to 0.
 */
using UnityEngine;
using Uurnog;

namespace Uurnog {
	public class CubeModulationSource : ModulationSourceBase {
		private bool cubeBlasted;
	
		public CubeModulationSource () : base () {

		}
		
		public void OnBlast () {
			this.cubeBlasted = true;
		}
	
		public override int GetParameterCount () {
			return 1;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return "On Blast";
		}
		
		public override float Evaluate (int parameterIndex) {
			return cubeBlasted ? 1.0f : 0.0f;
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			from = 0.0f;
			to = 1.0f;
		}

		public override void OnPlay () {
			this.cubeBlasted = false;
		}
		/// <summary>
		/// Clearing at each step end limits a blast to the step in which it was reported.
		/// </summary>
		public override void OnEndStep (int step) {
			this.cubeBlasted = false;
		}
	}
}
