/*
 * Swaps a button between two looks: selecting shows sprite 0, sets a uniform scale of
 * selectedSizeRatio and starts a pulse coroutine, while unselecting shows sprite 1, resets the
 * scale to 1 and stops that coroutine by the same string name.
 */
using UnityEngine;
using System.Collections;

public class ButtonText : MonoBehaviour {
	public ChangeSprite sprite;

	public AnimationCurve selectionScaleCurve;
	public float selectionEffectDuration = 0.5f;
	public float selectedSizeRatio = 1;

	public void Selected () {
		sprite.SetSprite(0);
		transform.localScale = new Vector3(selectedSizeRatio,selectedSizeRatio,selectedSizeRatio);
		StartCoroutine("SelectedEffect");
	}

	public void UnSelected(){
		sprite.SetSprite(1);
		transform.localScale = new Vector3(1,1,1);
		StopCoroutine("SelectedEffect");
	}

	IEnumerator SelectedEffect(){
		float currentTime = 0;
		// Captures the scale that Selected has just set, so the curve's values act as multipliers
		// of selectedSizeRatio and the loop ends back on it.
		float orignScale = transform.localScale.x;
		while(currentTime < selectionEffectDuration){
			
			float scale = selectionScaleCurve.Evaluate(currentTime / selectionEffectDuration) * orignScale;
			transform.localScale = new Vector3(scale,scale,scale);
			yield return new WaitForFixedUpdate();
			currentTime += Time.deltaTime;
		}
		transform.localScale = new Vector3(orignScale,orignScale,orignScale);
	}
}
