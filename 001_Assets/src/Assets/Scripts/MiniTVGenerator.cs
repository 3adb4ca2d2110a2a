/*
 * Launches a copy of tvSprite from source toward a target point and steers it along a curve. When
 * it gets within one unit, it calls the given callback and destroys the copy. Each launch runs as
 * its own coroutine, so many can fly at once.
 */
using UnityEngine;
using System.Collections;

public class MiniTVGenerator : MonoBehaviour {

    public delegate void Action();

	public Transform source;

	public GameObject tvSprite;
	
	public float moveSpeed;
	public float rotationSpeed = 0.01f;

	public int spread = 25;

	public void SendTV(Vector3 pos, Action action){

		StartCoroutine(SendTVAt(Instantiate(tvSprite, source.position, Quaternion.identity) as GameObject,pos, moveSpeed, action));

	}

	IEnumerator SendTVAt(GameObject go, Vector3 pos, float speed, Action actionEnd){

		Vector3 dir = pos - go.transform.position;
		Vector3 baseScale = go.transform.localScale;
		Vector3 euler = go.transform.position;
		
		// Signed heading in degrees from +x: Vector2.Angle is 0 to 180 and the sign of -dir.y
		// flips it, so a target straight up gives 90 and straight down gives -90.
		float angleTarget = - Vector2.Angle(new Vector2(1,0), dir) * Mathf.Sign(-dir.y);
		euler.z = pos.z;
		go.transform.position = euler;
		
		euler = go.transform.localEulerAngles;
		// Starts up to spread degrees off the true heading, so consecutive TVs fan out.
		float lastAngle = Random.Range(angleTarget - spread, angleTarget + spread);
		euler.z = lastAngle;
		go.transform.localEulerAngles = euler;
		// Mirrors the sprite horizontally when the target is to the left.
		if(dir.x > 0)
			go.transform.localScale = new Vector3(baseScale.x, go.transform.localScale.y, transform.localScale.z);
		else
			go.transform.localScale = new Vector3(-baseScale.x, go.transform.localScale.y, transform.localScale.z);
		
		while(dir.magnitude > 1f){	

			dir = (pos - go.transform.position);
			
			angleTarget = - Vector2.Angle(new Vector2(1,0), dir) * Mathf.Sign(-dir.y);

			euler = go.transform.localEulerAngles;

			// Turns at most rotationSpeed degrees per fixed step toward the current heading while
			// always moving along its own right axis, which gives the curved path.
			lastAngle = Mathf.MoveTowards(lastAngle, angleTarget, rotationSpeed);

			euler.z = lastAngle;
			
			go.transform.localEulerAngles = euler;

			go.transform.position += go.transform.right * (speed * Time.fixedDeltaTime);
			
			yield return new WaitForFixedUpdate();
		}

		// The callback runs before the copy is destroyed.
		if(actionEnd != null)
			actionEnd ();
		Destroy(go);
	}

}
