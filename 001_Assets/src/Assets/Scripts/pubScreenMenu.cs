/*
 * Splash scene: loads nextScene in the background with activation held back. On the first showing
 * in the process, it plays the logo mech and a fade-out, then waits 4.5 seconds. A fade-in then
 * lets the loaded scene activate when it completes, and the listed keys or buttons start that
 * fade-in early.
 */
using UnityEngine;
using System.Collections;

public class pubScreenMenu : MonoBehaviour {

	public string nextScene = "IntroMovieScene";
	public FadeInOutEffect fadeEffect;
	public MechAnimTorsalixLogo mech;
	private AsyncOperation asyncOp;
	/// <summary>
	/// Static, so it survives scene loads, and later visits skip straight to the fade.
	/// </summary>
	public static bool showed = false;
	// Use this for initialization
	IEnumerator Start () {
		Screen.lockCursor = true;
		Screen.showCursor = false;
		asyncOp = Application.LoadLevelAsync(nextScene);
		asyncOp.allowSceneActivation = false;
		float oldspeed = fadeEffect.overlayFadeOutSpeed;
		if(!showed)
		{
			mech.StartAnimMechLogo(6);
			fadeEffect.FadeOut(null, true);
			showed = true;
			yield return new WaitForSeconds(4.5f);
		}
			
		oldspeed = fadeEffect.overlayFadeInSpeed;
		fadeEffect.FadeIn(()=>{asyncOp.allowSceneActivation = true;}, true);
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKey(KeyCode.Escape) || Input.GetKey(KeyCode.Return) ||
			Input.GetAxis ("Xbox Button A") > 0 || Input.GetAxis ("Xbox Button B") > 0 || Input.GetAxis ("Xbox Button Start") > 0 ||
			Input.GetAxis ("THT USB Button 1") > 0 || Input.GetAxis ("THT USB Button 2") > 0 || Input.GetAxis ("THT USB Button 3") > 0 || Input.GetAxis ("THT USB Button 4") > 0)
			fadeEffect.FadeIn(()=>{asyncOp.allowSceneActivation = true;}, true);
	}
}
