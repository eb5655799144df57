/*
 * Pressing C starts a coroutine that waits until the frame's rendering ends, then writes
 * capture.png via zzTransparencyCapture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransparencyCaptureToFile : MonoBehaviour {

	public TransparencyCaptureToFile() {
	}

	public IEnumerator capture(){	
	    yield return new WaitForEndOfFrame();
		zzTransparencyCapture.captureScreenshot("capture.png");
	}
	
	public void Update(){
		if (Input.GetKeyDown(KeyCode.C)){
			StartCoroutine(capture());
		}
	}

}
