/*
 * Animated score bar. Setting currentFill, a fraction where 1 is full, retargets the bar length to
 * Lenght times the fill and the cursor offset to cursorMaxDistance times the fill. A single
 * updateFill coroutine then eases toward those targets while the cursor particles emit. Start
 * applies startFill instantly, without animation.
 */
using UnityEngine;
using System.Collections;

public class ScoreBar : MonoBehaviour {

	public float Lenght = 5;
	public SpriteRenderer bg;
	public SpriteRenderer cursor;
	public SpriteRenderer fullBar;

	public float cursorMaxDistance;

	public ParticleEmitter[] particleCursor;

	private float _currentFill;
	public float startFill = 0.5f;

	public float fillSpeed = 2;

	public AnimationCurve selectionScaleCurve;
	
	public float selectionEffectDuration = 0.5f;

	private float targetLenght;
	private float targetCursorDistance;

	private bool updatingFill = false;

	private float originScale;

	public float currentFill {
		get {
			return _currentFill;
		}
		set {
			// Only a changed value triggers a display update, so setting the same fill again does
			// nothing.
			if(_currentFill != value)
			{
				_currentFill = value;
				UpdateDisplay();
			}
		}
	}

	// Use this for initialization
	void Start () {
		_currentFill = startFill;
		fullBar.transform.localScale = new Vector3(Lenght*_currentFill, 1, 1);
		cursor.transform.localPosition = new Vector3(cursorMaxDistance*_currentFill, 0);
		originScale = transform.localScale.x;
	}

	void UpdateDisplay ()
	{
		targetLenght = Lenght*currentFill;
		targetCursorDistance = cursorMaxDistance*currentFill;
		// The running loop reads the targets every frame, so a new fill during animation just
		// retargets it instead of starting a second coroutine.
		if(!updatingFill){

			StartCoroutine("updateFill");

		}
	}

	/// <summary>
	/// Pulses the whole bar's scale along the curve over selectionEffectDuration, relative to the
	/// scale saved in Start, then restores it.
	/// </summary>
	IEnumerator FillEffect(){
	
		float currentTime = 0;
		
		while (currentTime < selectionEffectDuration) {
			float scale = selectionScaleCurve.Evaluate (currentTime / selectionEffectDuration) * originScale;
			transform.localScale = new Vector3 (scale, scale, scale);
			
			yield return new WaitForFixedUpdate ();
			
			currentTime += Time.deltaTime;
		}
		
		transform.localScale = new Vector3 (originScale, originScale, originScale);
	}

	IEnumerator updateFill(){

		updatingFill = true;

		for(int i =0; i < particleCursor.Length; i++)
			particleCursor[i].emit = true;

		while(fullBar.transform.localScale.x < targetLenght - 0.05f || fullBar.transform.localScale.x > targetLenght + 0.05f){ 
			// The blend factor is fixedDeltaTime times fillSpeed: with 0.02 and 2 it closes 4% of
			// the remaining gap per frame, so the bar slows near the end; the loop stops within
			// 0.05 of the target and then snaps.
			fullBar.transform.localScale = new Vector3(Mathf.Lerp(fullBar.transform.localScale.x, targetLenght, Time.fixedDeltaTime * fillSpeed), 1, 1);
			cursor.transform.localPosition = new Vector3(Mathf.Lerp(cursor.transform.localPosition.x, targetCursorDistance, Time.fixedDeltaTime * fillSpeed), 0,0);
			yield return null;
		}
		fullBar.transform.localScale = new Vector3(targetLenght, 1, 1);
		cursor.transform.localPosition = new Vector3(targetCursorDistance, 0);

		updatingFill = false;

		for(int i =0; i < particleCursor.Length; i++)
			particleCursor[i].emit = false;
	}
}
