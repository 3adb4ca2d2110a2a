/*
 * Shows a logo screen: it fades the view out, waits showTime seconds, then fades back in.
 * Meanwhile nextScene loads in the background, held back from activating until the fade-in
 * callback releases it. A skip input cuts the wait short and runs the same fade-in.
 */
using UnityEngine;
using System.Collections;

public class LogoDrarivan : MonoBehaviour {

	public FadeInOutEffect fadeEffect;

	public float showTime = 3f;
	public string nextScene;

	private AsyncOperation asyncOp;

	IEnumerator Start()
	{
		Screen.lockCursor = true;
		Screen.showCursor = false;

		fadeEffect.FadeOut ( () => {StartCoroutine(ShowAndHideLogo ());}, true);

		asyncOp = Application.LoadLevelAsync (nextScene);
		asyncOp.allowSceneActivation = false;

		yield break;
	}

	IEnumerator ShowAndHideLogo () {

		yield return new WaitForSeconds (showTime);

		fadeEffect.FadeIn (() => {
			asyncOp.allowSceneActivation = true;});
	}

	void Update ()
	{
		// On Skip
		if (Input.GetKey(KeyCode.Escape)
			|| Input.GetKey(KeyCode.Return)
			|| Input.GetAxis("Xbox Button A") > 0f
			|| Input.GetAxis("Xbox Button B") > 0f
			|| Input.GetAxis("Xbox Button Start") > 0f
			|| Input.GetAxis("THT USB Button 1") > 0f
			|| Input.GetAxis("THT USB Button 2") > 0f
			|| Input.GetAxis("THT USB Button 3") > 0f
			|| Input.GetAxis("THT USB Button 4") > 0f
			)
		{
			// Stops the pending ShowAndHideLogo wait so that its own timed fade-in does not start
			// later.
			StopAllCoroutines();

			fadeEffect.FadeIn (() => {
				asyncOp.allowSceneActivation = true;});
		}
	}	
	
}
