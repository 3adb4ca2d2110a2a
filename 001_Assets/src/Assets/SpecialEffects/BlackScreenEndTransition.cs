/*
 * Starts the target music and preloads the next scene as soon as it starts, holding activation.
 * The first collider entering the trigger fades the overlay to black, fades the music out and then
 * lets the loaded scene activate.
 */
using UnityEngine;
using System.Collections;

public class BlackScreenEndTransition : MonoBehaviour {
	
	public SpriteRenderer blackScreen;
	public string sceneToLoad;
	
	public float fadeInSpeed = 20;
	public float musicTransitionSpeed = 6;
	
	private bool triggered;
	
	private AsyncOperation asyncOp;
	
	void OnTriggerEnter(Collider collider){
		if (!triggered)
		{
			triggered = true;
			// Ends the Start coroutine waiting on the load; the load itself keeps running.
			StopAllCoroutines();
			StartCoroutine(overlayFadeIn());
		}
	}

	bool loadScene = false;

	IEnumerator Start(){
		MechMusicManager.Instance.Transition(MechMusicManager.mechMusic.music_W4, 2f);
		asyncOp = Application.LoadLevelAsync(sceneToLoad);
		asyncOp.allowSceneActivation = false;
		// With activation held, this wait does not finish on its own.
		yield return asyncOp;
	}
	
	IEnumerator overlayFadeIn(){
		blackScreen.enabled = true;
		
		float opacity = 0;
		blackScreen.material.SetFloat("_Opacity", opacity);
		
		while(opacity < 1){
			
			// At the default speed of 20, opacity rises 0.2 per second, so the fade takes about 5
			// s.
			opacity += 0.01f * (Time.deltaTime * fadeInSpeed);
			
			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}

		MechMusicManager.Instance.StopMusicFade(2f);

		asyncOp.allowSceneActivation = true;
		
		
	}
	
	
}
