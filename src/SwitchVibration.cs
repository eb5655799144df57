/*
 * Vibration component whose Awake overwrites the static instance, so the last one to wake is the
 * one returned. Beyond Vibrate yielding once, its methods do nothing as shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class SwitchVibration : MonoBehaviour {
	private static SwitchVibration inst;
	public static SwitchVibration Instance() {
		return inst;
	}

	void Awake() {
		inst = this;
	}

	public void StartVibration(float time, float amount) {
	}

	IEnumerator Vibrate(float time, float amount) {
		yield return 0;
    }

	void Update() {
		
	}

	private void LateUpdate() {
    }
}
