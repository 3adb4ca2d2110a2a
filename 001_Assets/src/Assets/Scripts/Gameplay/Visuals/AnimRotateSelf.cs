/*
 * Spins the object about its local z axis by speed degrees per second.
 */
using UnityEngine;

public class AnimRotateSelf : MonoBehaviour {

	public float speed = 90;

	void Update () {
		transform.Rotate(0, 0, speed * Time.deltaTime);
	}

	public void SetAnimationSpeed (float newSpeed) {
		speed = newSpeed;
	}
}
