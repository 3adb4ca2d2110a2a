/*
 * Each frame, sets a uniform local scale from the curve sampled at Time.time.
 */
using UnityEngine;

public class pulseEffect : MonoBehaviour {
	
	public AnimationCurve curve;
	
	void Update(){
		transform.localScale = new Vector3(1,1,1) * curve.Evaluate(Time.time);
	}
}
