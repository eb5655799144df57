/*
 * Defines the contract every modulation source implements. Each source exposes a parameter count
 * and, per index, a name, a from-to range and a current float value. It also has empty playback
 * hooks for play, stop and step boundaries, which subclasses override as needed.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog {
	public abstract class ModulationSourceBase : MonoBehaviour {
		public string identifier;
	
		public abstract int GetParameterCount ();
		
		public abstract string GetParameterName (int parameterIndex);
	
		public abstract void GetParameterRange (int parameterIndex, out float from, out float to);
		
		public abstract float Evaluate (int parameterIndex);
		
		public virtual void OnPlay () {
			
		}
		
		public virtual void OnStop () {
			
		}
		
		public virtual void OnBeginStep (int step) {
			
		}
	
		public virtual void OnEndStep (int step) {
		
		}
	}
}
