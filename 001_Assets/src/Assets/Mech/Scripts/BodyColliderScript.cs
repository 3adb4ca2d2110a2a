using UnityEngine;

public class BodyColliderScript : MonoBehaviour {

	// The contacts that held at the last physics step: each touching collider sends OnTriggerEnter, then OnTriggerStay.
	public int collisions = 0;
	public int validFramesCount = 0;

	private int framesSinceContact;
	private int contacts;

	void OnTriggerEnter (Collider other) {
		contacts++;
	}

	void OnTriggerStay (Collider other) {
		contacts++;
	}

	/// <summary>
	/// Publishes the count gathered since the previous physics step, then starts a new one.
	/// </summary>
	void FixedUpdate () {
		collisions = contacts;
		contacts = 0;
		if (collisions > 0)
			framesSinceContact = 0;
		else
			framesSinceContact++;
	}

	/// <summary>
	/// Contact still counts for validFramesCount steps after it ends. With 2, two steps without
	/// contact are still reported as touching.
	/// </summary>
	public bool isCollision () {
		return collisions > 0 || framesSinceContact <= validFramesCount;
	}
}
