/*
 * Raises an "On Shoot" trigger for every parameter index: OnShoot sets it to 1 until OnPlay or the
 * next OnEndStep resets it to 0.
 */
using UnityEngine;
using Uurnog;

namespace Uurnog {
	public class GunModulationSource : ModulationSourceBase {
		private bool gunFired;
	
		public GunModulationSource () : base () {

		}
		
		public void OnShoot () {
			this.gunFired = true;
		}
	
		public override int GetParameterCount () {
			return 1;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return "On Shoot";
		}

		public override float Evaluate (int parameterIndex) {
			return gunFired ? 1.0f : 0.0f;
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			from = 0.0f;
			to = 1.0f;
		}

		public override void OnPlay () {
			this.gunFired = false;
		}
		public override void OnEndStep (int step) {
			this.gunFired = false;
		}
	}
}
