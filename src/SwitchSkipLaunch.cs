/*
 * Component with an assignable LaunchManager field and a Start method that does nothing.
 */
using UnityEngine;
using DravaVia;
using Uurnog;

public class SwitchSkipLaunch : MonoBehaviour {
	public LaunchManager launch;

	private void Start() {
		
	}
}
