/*
 * Raises an "On Key Used" trigger for every parameter index: OnUseKey sets it to 1 until OnPlay or
 * the next OnEndStep resets it to 0.
 */
using UnityEngine;

namespace Uurnog {
	public class KeyModulationSource : ModulationSourceBase {
		private bool keyUsed;
	
		public KeyModulationSource () : base () {

		}
		
		public void OnUseKey () {
			this.keyUsed = true;
		}
	
		public override int GetParameterCount () {
			return 1;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return "On Key Used";
		}
		
		public override float Evaluate (int parameterIndex) {
			return keyUsed ? 1.0f : 0.0f;
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			from = 0.0f;
			to = 1.0f;
		}

		public override void OnPlay () {
			this.keyUsed = false;
		}
		public override void OnEndStep (int step) {
			this.keyUsed = false;
		}
	}
}
