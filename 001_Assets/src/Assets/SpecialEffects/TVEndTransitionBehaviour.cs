/*
 * Moves the object along a list of points, then destroys it. Each target is jittered randomly by
 * up to randomNess in x and y. The object moves toward it until it is within 0.1 on both axes.
 * Reaching a circuit point switches to moveSpeedCircuit for all later points, resets the scale and
 * stops the Moving animation. With no points, the object is destroyed straight away.
 */
using UnityEngine;
using System.Collections;

public class TVEndTransitionBehaviour : MonoBehaviour {
	
	public SpriteRenderer sprite;
	public Animator animator;
	public float moveSpeed = 2;
	public float moveSpeedCircuit = 18;

	[System.Serializable]
	public class pointToReach{
		public Transform t;
		public bool circuitPoint;
		public float randomNess = 2;
	}


	public pointToReach[] points;


	IEnumerator Start(){

		Transform trans = transform;

		int currentPoint = 0;

		bool inCircuit = false;
		animator.SetBool("Moving", true);

		while(currentPoint < points.Length){

			Vector3 targetPoint = points[currentPoint].t.position;
			if(points[currentPoint].randomNess > 0){
				targetPoint.x = Random.Range(targetPoint.x-points[currentPoint].randomNess, targetPoint.x+points[currentPoint].randomNess);
				targetPoint.y = Random.Range(targetPoint.y-points[currentPoint].randomNess, targetPoint.y+points[currentPoint].randomNess);
			}

			// Only x and y are compared, so a target counts as reached even if z differs.
			while(!(trans.position.x > targetPoint.x-0.1f &&
			   trans.position.x < targetPoint.x+0.1f &&
				trans.position.y > targetPoint.y-0.1f &&
				trans.position.y < targetPoint.y + 0.1f)){

				trans.position = Vector3.MoveTowards(trans.position, targetPoint, (inCircuit? moveSpeedCircuit : moveSpeed ) * Time.deltaTime);
				yield return null;
			}
			if(points[currentPoint].circuitPoint){
				inCircuit = true;
				trans.localScale = new Vector3(1, 1, 1);
				animator.SetBool("Moving", false);
			}
			currentPoint ++;
		}

		Destroy(gameObject);
	}
}
