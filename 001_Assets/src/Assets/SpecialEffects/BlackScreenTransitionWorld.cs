/*
 * Switches parallax backgrounds behind a black-screen fade when something first enters the
 * trigger. It fades to black, waits one second, swaps parallax1 for parallax2, then fades back out
 * while the music transitions to worldMusic2.
 */
using UnityEngine;
using System.Collections;

public class BlackScreenTransitionWorld : MonoBehaviour {
    
    public SpriteRenderer blackScreen;
	
	public MechMusicManager.mechMusic worldMusic2;
	
	public float fadeInSpeed = 20;
	public float fadeOutSpeed = 20;
	public float musicTransitionSpeed = 6;
	
	public GameObject parallax1;
	public GameObject parallax2;
	
	/// <summary>
	/// Makes later trigger entries ignored, so the sequence runs once.
	/// </summary>
	private bool triggered;
	
	void OnTriggerEnter(Collider collider){
		if (!triggered)
		{
			triggered = true;
			StopAllCoroutines();
			StartCoroutine(overlayFadeIn());
		}
	}
	
	
	IEnumerator overlayFadeIn(){
		blackScreen.enabled = true;
		
		float opacity = 0;
		blackScreen.material.SetFloat("_Opacity", opacity);
		
		while(opacity < 1){
			
			// At the default speed of 20, opacity rises 0.2 per second, reaching black after about
			// 5 s.
			opacity += 0.01f * (Time.deltaTime * fadeInSpeed);
			
			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}
		
		yield return new WaitForSeconds(1f);
		parallax1.SetActive(false);
		parallax2.SetActive(true);
		// The fade-out runs as its own coroutine, so the music transition starts alongside it.
		StartCoroutine(overlayFadeOut());
		
		MechMusicManager.Instance.Transition(worldMusic2, 6f);
		
	}
	
	IEnumerator overlayFadeOut(){
		blackScreen.enabled = true;
		
		float opacity = 1;
		blackScreen.material.SetFloat("_Opacity", opacity);
		
		while(opacity > 0){
			
			opacity -= 0.01f * (Time.deltaTime * fadeOutSpeed);
			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}
		
		blackScreen.enabled = false;
	}
}
