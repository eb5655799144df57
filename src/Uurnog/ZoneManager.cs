/*
 * Holds a zone prefab and parent transforms for zones, indicators and door guides.
 */
using DravaVia;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Uurnog {
	public class ZoneManager : OctopusManagerBase {
		public Zone zonePrefab;

		public Transform zoneRoot;
		public Transform zoneIndicators;
		public Transform doorConnectionGuides;

		public override void OnAwake() {
		}
	}
}
