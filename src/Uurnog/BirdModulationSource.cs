/*
 * Reports one 0-to-1 parameter, "Bird Is Carried", which is 1 while the player singleton carries a
 * Bird and 0 when no player is found, nothing is carried, or something else is carried.
 */
using UnityEngine;
using DravaVia;

namespace Uurnog {
	public class BirdModulationSource : ModulationSourceBase {
		private SingletonManager singletonManager;
	
		public BirdModulationSource () : base () {

		}
	
		private void Awake () {
			singletonManager = Octopus.GetManager<SingletonManager> ();
		}
		
		public override int GetParameterCount () {
			return 1;
		}
		
		public override string GetParameterName (int parameterIndex) {
			return "Bird Is Carried";
		}
		
		/// <summary>
		/// The index is ignored, so every index gives the same value.
		/// </summary>
		public override float Evaluate (int parameterIndex) {
			Player player = singletonManager.GetSingleton<Player> (true);
			
			if (player == null) {
				return 0.0f;
			}
			if (player.carriedPickupable == null) {
				return 0.0f;
			}
			
			// The as-cast gives null for a carried object of any other type, and the condition
			// treats that as false.
			return (player.carriedPickupable as Bird) ? 1.0f : 0.0f;
		}
		
		public override void GetParameterRange (int parameterIndex, out float from, out float to) {
			from = 0.0f;
			to = 1.0f;
		}
	}
}
