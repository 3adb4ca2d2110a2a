/*
 * Fades a full-screen black sprite in or out by driving the _Opacity float on its material, then
 * calls an optional callback when the fade ends. The faded flag makes a repeated FadeIn or FadeOut
 * call do nothing unless forceFade is set. Each call stops the opposite coroutine first, so only
 * one fade runs at a time.
 */
using UnityEngine;
using System.Collections;

public class FadeInOutEffect : MonoBehaviour {
	public delegate void endFade();

	public SpriteRenderer blackScreen;

	public float overlayFadeInSpeed = 10;
	public float overlayFadeOutSpeed = 10;
	
	float overlayIntensityBase;
	/// <summary>
	/// Only one callback is kept: a new fade replaces the pending one, so the callback of an
	/// interrupted fade is not run.
	/// </summary>
	endFade endFadeDelegate;

	bool faded = false;
	
	void Awake () {
		blackScreen.enabled = false;
	}
	
	public void FadeIn(endFade d = null,bool forceFade = false){
		if(!faded || forceFade){
			endFadeDelegate = d;
			StopCoroutine("overlayFadeOut");
			StartCoroutine("overlayFadeIn");
			faded = true;
		}
	}
	
	public void FadeOut(endFade d = null,bool forceFade = false){
		if(faded || forceFade){
			endFadeDelegate = d;
			StopCoroutine("overlayFadeIn");
			StartCoroutine("overlayFadeOut");
			faded = false;
		}
	}

	IEnumerator overlayFadeIn(){
		blackScreen.enabled = true;
		float opacity = 0;
		blackScreen.material.SetFloat("_Opacity",opacity);
		while(opacity < 1){
			// Opacity gains 0.01 × speed per second. With speed 10 that is 0.1 per second, so a
			// full fade takes about ten seconds.
			opacity += 0.01f * overlayFadeInSpeed * Time.deltaTime;
			blackScreen.material.SetFloat("_Opacity",opacity);
			yield return null;
		}
		if(endFadeDelegate != null){
			endFadeDelegate();
		}
	}
	
	IEnumerator overlayFadeOut(){
		blackScreen.enabled = true;
		float opacity = 1;
		blackScreen.material.SetFloat("_Opacity",opacity);
		while(opacity > 0){
			opacity -= 0.01f * overlayFadeOutSpeed * Time.deltaTime;
			blackScreen.material.SetFloat("_Opacity",opacity);
			yield return null;
		}
		blackScreen.enabled = false;
		if(endFadeDelegate != null){
			endFadeDelegate();
		}
	}
}
