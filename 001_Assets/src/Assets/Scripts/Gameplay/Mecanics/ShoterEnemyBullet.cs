/*
 * A bullet that flies along dir at speed and is destroyed on its first trigger contact, killing
 * the mech if that is what it hit.
 */
using UnityEngine;

public class ShoterEnemyBullet : MonoBehaviour {
	public float speed = 2;
	public Vector3 dir = Vector3.zero;

	// Update is called once per frame
	void Update () {
		transform.position += dir * speed * Time.deltaTime;
	}

	void OnTriggerEnter(Collider collider){
		MechController mech = collider.GetComponent<MechController>();
		if(mech != null){
			mech.Kill();
			Destroy(gameObject);
		}else{
			Destroy(gameObject);
		}
	}
}
