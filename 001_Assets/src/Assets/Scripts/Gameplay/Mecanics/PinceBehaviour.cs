/*
 * Pushes pinceSprite out along local y to finalDistance, holds it for half a second, then pulls it
 * back to zero. This repeats while the component is enabled, one cycle per cooldown. StartEffect
 * restarts the cycle from the rest position after startEffectDelay.
 */
using UnityEngine;
using System.Collections;

public class PinceBehaviour : MonoBehaviour {

	public Transform pinceSprite;

	public float cooldown = 2;

	public float speed = 2;
	public float backSpeed = 2;
	public float startEffectDelay;
	public float finalDistance;

	public void Start(){
		StartEffect();
	}

	public void StartEffect(){
		StopAllCoroutines();

		pinceSprite.transform.localPosition = Vector3.zero;
		StartCoroutine(behaviour());
	}

	public void StopEffect(){
	}

	IEnumerator behaviour(){
		yield return new WaitForSeconds(startEffectDelay);

		float currentDistance = pinceSprite.localPosition.y;
		float currentTime = 0;

		while (enabled) {
			currentTime = Time.time;

			while(currentDistance < finalDistance){
				currentDistance += speed * Time.deltaTime;
				pinceSprite.localPosition = new Vector3(pinceSprite.localPosition.x,currentDistance,pinceSprite.localPosition.z);
				yield return null;
			}

			currentDistance = finalDistance;
			pinceSprite.localPosition = new Vector3(pinceSprite.localPosition.x,currentDistance,pinceSprite.localPosition.z);

			yield return new WaitForSeconds(0.5f);

			// The loop stops once y reaches or passes 0, so the next extension starts from
			// wherever the retraction ended.
			while(currentDistance > 0){
				currentDistance -= backSpeed * Time.deltaTime;
				pinceSprite.localPosition = new Vector3(pinceSprite.localPosition.x,currentDistance,pinceSprite.localPosition.z);
				yield return null;
			}

			// Waits out the rest of the cooldown, counted from the start of the cycle. Example:
			// cooldown 2 and a cycle of 1.5 seconds leave a 0.5-second wait.
			yield return new WaitForSeconds(cooldown - (Time.time - currentTime));
		}
	}
}
