/*
 * Pops a screen sprite out of a source point to its resting place and can shrink it back, calling
 * an optional callback. Pop and Depop each cancel any running animation first. Init runs lazily,
 * so both work even before Start.
 */
using UnityEngine;
using System.Collections;

public class ScreenPop : MonoBehaviour {

	public delegate void Action();
	public SpriteRenderer screen;
	public Transform source;
	public float animPopSpeed;
	public Vector3 originPos;
	bool init;
	// Use this for initialization
	void Start () {
		Init ();
	}

	/// <summary>
	/// originPos is taken from this component's own local position and later used as the screen's
	/// rest position; without a source, the EndLevel object in the scene is used.
	/// </summary>
	void Init(){
		if(!init)
		{
			originPos = transform.localPosition;
			if(source == null)
				source = (FindObjectOfType(typeof(EndLevel)) as EndLevel).transform;

			init = true;
		}
	}

	public void Pop(Action action = null){
		StopAllCoroutines ();
		Init ();
		screen.transform.position = originPos;
		StartCoroutine(DoPopAnim(action));
	}

	public void Depop(Action action = null){
		StopAllCoroutines ();
		Init ();
		screen.transform.position = originPos;
		StartCoroutine(DoDepopAnim(action));
	}

	IEnumerator DoPopAnim(Action endDelegate){
		
		screen.gameObject.SetActive(true);
		screen.transform.localScale = Vector3.zero;
		screen.transform.position = source.position;
		while(screen.transform.localScale.x < 0.99f){
			
			// k is both the new scale and the position blend factor, so the screen slides home as
			// it grows: with speed 10 and 0.02 steps, k goes 0.2, 0.36, 0.49 and so on.
			float k = Mathf.Lerp(screen.transform.localScale.x, 1, Time.fixedDeltaTime * animPopSpeed);
			screen.transform.localPosition = Vector3.Lerp(screen.transform.localPosition, originPos, k);
			screen.transform.localScale = new Vector3(k, k, 1);
			
			yield return null;
		}
		// The callback fires at 99% scale, before the animation finishes; the easing then
		// continues to full size and snaps.
		if(endDelegate != null)
			endDelegate();
		while(screen.transform.localScale.x < 0.999999f){
			
			float k = Mathf.Lerp(screen.transform.localScale.x, 1, Time.fixedDeltaTime * animPopSpeed);
			screen.transform.localPosition = Vector3.Lerp(screen.transform.localPosition, originPos, k);
			screen.transform.localScale = new Vector3(k, k, 1);
			
			yield return null;
		}

		screen.transform.localScale = new Vector3(1,1,1);
		screen.transform.localPosition = originPos;
	}

	IEnumerator DoDepopAnim(Action endDelegate){
		
		// Depop starts from local zero and shrinks toward source's local position until under 1%,
		// then hides and resets the screen before calling back.
		screen.transform.localPosition = Vector3.zero;
		while(screen.transform.localScale.x > 0.01f){
			
			screen.transform.localPosition = Vector3.Lerp(screen.transform.localPosition, source.localPosition, Time.fixedDeltaTime * animPopSpeed);
			float k = Mathf.Lerp(screen.transform.localScale.x, 0, Time.fixedDeltaTime * animPopSpeed);
			screen.transform.localScale = new Vector3(k, k, 1);
			
			yield return new WaitForFixedUpdate();
			
		}
		screen.gameObject.SetActive(false);
		screen.transform.localScale = Vector3.zero;
		screen.transform.localPosition = originPos;
		if(endDelegate != null)
			endDelegate();
		yield return 0;
	}
}
