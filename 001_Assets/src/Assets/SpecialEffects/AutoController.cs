/*
 * Plays a scripted cutscene by feeding the mech timed axis values instead of player input. Start
 * fades the overlay out while hooking SpecialControlMech into the mech's input callback, and it
 * may begin a scene load with activation held back. It then runs each action in order, waiting one
 * extra frame between them. Finally it freezes camera motion and fades to black, and only then
 * lets the loaded scene activate.
 */
using UnityEngine;
using System.Collections;

public class AutoController : MonoBehaviour {

	[System.Serializable]
	public class mechanicAction{
		public float vertixalAxis;
		public float horizontalAxis;
		public float duration;
	}
	
	public SpriteRenderer blackScreen;
	public MechController mech;
	public mechanicAction[] actionTab;
	
	private float lastActionTime;
	private float hAxis;
	private float vAxis;

	private AsyncOperation asyncOp;
	public string sceneToLoad = string.Empty;

	IEnumerator Start(){

		StartCoroutine(overlayFadeOut());
        
        // While subscribed, the mech's update reads state, moves, jump and sprite from the axes
        // doAction writes.
        mech.specialInputControls += SpecialControlMech;

		if (sceneToLoad != string.Empty) {
						// allowSceneActivation stays false until overlayFadeIn finishes, so the
						// new scene cannot replace this one mid-cutscene.
						asyncOp = Application.LoadLevelAsync (sceneToLoad);
						asyncOp.allowSceneActivation = false;
				}

		for (int i = 0; i < actionTab.Length; i++) {
			yield return StartCoroutine(doAction(actionTab[i]));
			yield return null;
		}

		mech.mechCameraBehaviour.HmoveSpeed = 0;
		mech.mechCameraBehaviour.VmoveSpeed = 0;

		StartCoroutine(overlayFadeIn());
		
	}

	IEnumerator overlayFadeOut(){
		
		blackScreen.enabled = true;
		
		float opacity = 1;
		blackScreen.material.SetFloat("_Opacity", opacity);
		
		while(opacity > 0){
			
			// Opacity drops by 0.3 per second, so the fade lasts about 3.3 s.
			opacity -= 0.01f * (Time.deltaTime*30);

			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}

		blackScreen.enabled = false;
	}

	IEnumerator overlayFadeIn() {
		blackScreen.enabled = true;
		
		float opacity = 0;
		blackScreen.material.SetFloat("_Opacity", opacity);
		
		while (opacity < 1) {
			// Rises by 0.6 per second, so this fade takes about 1.7 s.
			opacity += 0.01f * (Time.deltaTime * 60);
			
			blackScreen.material.SetFloat("_Opacity", opacity);
			yield return null;
		}

		if(sceneToLoad != string.Empty){
			asyncOp.allowSceneActivation = true;
		}
	}
	
	void SpecialControlMech() {

		mech.UpdateState(mech.hAxis, mech.vAxis);
		mech.moveController.UpdateMoves(mech.hAxis);
		mech.jumpController.UpdateJump(mech.vAxis);
		mech.UpdateSprite();
	}
	
	/// <summary>
	/// A positive duration re-applies the axes every frame for that long. A negative one unhooks
	/// the control callback for its absolute value in seconds. Zero sets the axes once and returns,
	/// so they persist into the next action.
	/// </summary>
	IEnumerator doAction(mechanicAction action){
		lastActionTime = Time.time;
		
		vAxis = action.vertixalAxis;
		hAxis = action.horizontalAxis;
		
		if(action.duration > 0){
			float currentTime = 0;
			
			while(currentTime < action.duration){
				
				mech.vAxis = action.vertixalAxis;
				mech.hAxis = action.horizontalAxis;
				
				yield return null;
				currentTime += Time.deltaTime;
			}
		} else if(action.duration < 0){
        
            mech.specialInputControls -= SpecialControlMech;
            
			yield return new WaitForSeconds(-action.duration);
            
            mech.specialInputControls += SpecialControlMech;

		} else {
			mech.vAxis = action.vertixalAxis;
			mech.hAxis = action.horizontalAxis;
		}
	}
	
}
