/*
 * Plays a movie with a one-second audio fade-in while nextScene loads in the background, held back
 * from activating. Reaching the end or pressing a skip input starts the fade-in, whose callback
 * activates the scene. Without a movie it loads nextScene at once. Starting playback saves
 * firstLaunch as false.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof(AudioSource))]
[RequireComponent (typeof(AudioListener))]
public class MovieScript : MonoBehaviour {
	public bool					outro;

	public MovieTexture			movie;
	public FadeInOutEffect		fadeEffect;
	public string				nextScene;

	private float _movieTimer;
	private bool canSkip;
	private AsyncOperation asyncOp;

	private bool skiped = false;
	
	void Start () {

		if (movie == null)
		{
			Application.LoadLevel(nextScene);
			return;
		}

		canSkip = true;

		// Met a jour les donnees
		SavesLoader.data.firstLaunch = false;
		SavesLoader.Save();

		fadeEffect.FadeOut();

		// On charge en background
		asyncOp = Application.LoadLevelAsync(nextScene);
		asyncOp.allowSceneActivation = false;

		// On lance la vidéo
		if (movie.isPlaying == false) {
			movie.Play();
			audio.Play();
			StartCoroutine (slowAudioIn (1f));
		}
	}

	IEnumerator slowAudioIn(float fadeTime)
	{
		float currentTime = 0f;
		while (currentTime < fadeTime)
		{
			// Ramps the volume linearly toward 0.8: with fadeTime 1, after 0.5 seconds it is 0.4.
			audio.volume = currentTime / fadeTime * 0.8f;
			yield return null;
			currentTime += Time.deltaTime;
		}
	}
	
	void Update () {
		if (movie == null || skiped)
			return;

		_movieTimer += Time.deltaTime;

		// On Exit
		if (_movieTimer >= movie.duration - 0.5f)
		{
			if (movie.isPlaying) {
				movie.Stop();
				audio.Stop();
			}

			fadeEffect.FadeIn (() => {
				asyncOp.allowSceneActivation = true;});
		}
		// On Skip
		if (canSkip || _movieTimer > 3f)
		{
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
				fadeEffect.FadeIn (() => {
					asyncOp.allowSceneActivation = true;});

				skiped = true;
			}
		}
	}	
}
