/*
 * Flies a sprite in from a source point at five times unit scale down to its recorded rest pose,
 * then calls an optional callback. Awake records the pose and hides the sprite, so Pop must come
 * after Awake.
 */
using UnityEngine;
using System.Collections;

public class SpritePop : MonoBehaviour {

	public delegate void Action();
	public GameObject sprite;
	public Transform source;
	public float animPopSpeed = 10;
	private Vector3 originPos;
	private Vector3 originScale;
	
	// Use this for initialization
	void Awake () {
		originPos = sprite.transform.localPosition;
		originScale = sprite.transform.localScale;
		sprite.gameObject.SetActive(false);
	}	
	public void Pop(Action action = null){
		StopAllCoroutines ();
		sprite.transform.localPosition = originPos;
		sprite.transform.localScale = originScale;
		StartCoroutine(DoPopAnim(action));
	}
	
	IEnumerator DoPopAnim(Action endDelegate){

		float percent = 1;
		Vector3 basePos = sprite.transform.localPosition;
		Vector3 baseScale = sprite.transform.localScale;
		Vector3 distance = source.position - sprite.transform.position;
		Vector3 scaleDistance = new Vector3(5,5,5) - sprite.transform.localScale;  

		sprite.gameObject.SetActive(true);
		while(percent > 0){
			// percent falls linearly from 1 to 0 by animPopSpeed per second of fixed time: a speed
			// of 10 takes five 0.02 steps.
			percent = Mathf.MoveTowards(percent, 0, Time.fixedDeltaTime * animPopSpeed);
			sprite.transform.localPosition = basePos + distance *percent;
			sprite.transform.localScale = baseScale + scaleDistance *percent;
			
			yield return new WaitForFixedUpdate();
		}

		// The callback runs before the final snap to the rest pose.
		if(endDelegate != null)
			endDelegate();
		sprite.transform.localScale = baseScale;
		sprite.transform.localPosition = basePos;
		yield return 0;
	}
}
