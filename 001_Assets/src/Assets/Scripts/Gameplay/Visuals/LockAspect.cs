/*
 * Runs in the editor too. Each frame it resets the camera to the window's aspect and records it,
 * and when locked clamps it between aspectMin and aspectMax.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class LockAspect : MonoBehaviour {
	public float aspect;
	public bool locked = true;
	public float aspectMin = 1f;
	public float aspectMax = 1f;

	Camera _refCam;
	Camera refCam{get{if(_refCam == null){_refCam = GetComponent<Camera>();} return _refCam;}}

	void Update () {

		refCam.ResetAspect();

		if (locked) {
			aspect = refCam.aspect;

			// The defaults of 1 force a square view: a 1.78 window becomes 1.
			if(refCam.aspect > aspectMax){
				refCam.aspect = aspectMax;
			}else if(refCam.aspect < aspectMin){
				refCam.aspect = aspectMin;
			}
		}
	}
}
