/*
 * Keeps one persistent SwitchSave across scene loads: the first instance to wake registers itself
 * and survives, and any later instance destroys its own GameObject. The save API works in byte
 * arrays and file names; as shown, Exist always reports true and Load returns null.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class SwitchSave : MonoBehaviour {
	private static SwitchSave inst;
	private bool hasInitilized;

	public static SwitchSave Instance() {
		return inst;
	}

	void Awake() {
		if(inst != null) {
			DestroyImmediate(gameObject);
			return;
		}
		inst = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy() {
		if(inst.gameObject == gameObject) {

		}
	}

	public void Delete(string fileName) {
		if(!hasInitilized){
			return;
		}
	}

	public bool Exist(string fileName) {
		return true;
	}

	public void Copy(string fileName, string newFileName) {
	}

	public void Save(byte[] saveData, string fileName) {
		if(!hasInitilized){
			return;
		}
	}

	public byte[] Load(string fileName) {
		return null;
    }
}
