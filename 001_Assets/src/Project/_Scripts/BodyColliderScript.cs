using UnityEngine;

public class BodyColliderScript : MonoBehaviour {

	public int collisions = 0;
	public int validFramesCount = 0;

	private int framesSinceContact;

	void OnTriggerEnter (Collider other) {
		collisions++;
	}

	void OnTriggerExit (Collider other) {
		if (collisions > 0)
			collisions--;
	}

	void FixedUpdate () {
		if (collisions > 0)
			framesSinceContact = 0;
		else
			framesSinceContact++;
	}

	public bool isCollision () {
		return collisions > 0 || framesSinceContact <= validFramesCount;
	}
}
