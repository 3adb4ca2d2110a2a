/*
 * Shows a tutorial bubble while a mech stands in the trigger. On entry it plays a sound, shows the
 * first entry of helpToShow and pops the bubble out from bubbleSource. Every changeHelpSpeed
 * seconds, unless the game is paused, the next entry is shown with a short bounce. On exit it
 * plays a sound and shrinks the bubble back. Only one mech is tracked at a time, and each
 * animation first stops any running one.
 */
using UnityEngine;
using System.Collections;

public class TutorialShow : MechMonoBehaviour {
	public ChangeSprite bubbleSprite;
	public ChangeSprite bubbleSpriteJoystick;
	public SpriteRenderer effectSprite;
	public SpriteRenderer lineWhite;
	public Transform bubbleSource;

	public int currentDisplayedHelp = 0;

	public float animPopupDuration = 1;
	public float animChangeExtendVal = 1.2f;
	public float animChangeDuration = 0.2f;

	/// <summary>
	/// Each value is cast to int and passed to SetSprite as an index, so a value's position is its
	/// sprite number: Aimant is 0, Barre 1. Inserting a value shifts every later index.
	/// </summary>
	public enum tutoType{
		Aimant,
		Barre,
		BossW1_01,
		BossW1_02,
		BossW2_01,
		BossW2_02,
		BossW3_01,
		BossW3_02,
		Brouilleur_01,
		Brouilleur_02,
		Bumper_01,
		Bumper_02,
		Canon_01,
		Canon_02,
		Circuit,
		Deplacement_01,
		Deplacement_02,
		DoubleSaut_01,
		DoubleSaut_02,
		Electricite_01,
		Electricite_02,
		Electricite_ALT_01,
		Electricite_ALT_02,
		Electricite_ALT_03,
		EnemyW1,
		EnemyW2,
		EnemyW3,
		Feu_01,
		Feu_02,
		Glue,
		Lianes,
		Crusher_01,
		Crusher_02,
		Pince_01,
		Pince_02,
		FallingPlatform_01,
		FallingPlatform_02,
		Saut_01,
		Saut_02,
		Shooter_01,
		Shooter_02,
		Slide_01,
		Slide_02,
		Treadmill,
		TriggerBossW1_01,
		TriggerBossW1_02,
		TriggerBossW2_01,
		TriggerBossW2_02,
		TriggerBossW3_01,
		TriggerBossW3_02,
		WallJump_01,
		WallJump_02,
	}
	public tutoType[] helpToShow = new tutoType[1];
	public float changeHelpSpeed = 1;      // Time in secondes for changing between printscreen of a help
	/// <summary>
	/// Time of the last help change. It is reset on entry, so the first change comes
	/// changeHelpSpeed seconds later.
	/// </summary>
	private float lastChangeTime;


	private MechController currentMech = null;
	private MechSoundsManager.Sound _openSound;
	private MechSoundsManager.Sound openSound{ get{if(_openSound == null){_openSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.tuto_open,transform,false);} return _openSound;}}
	private MechSoundsManager.Sound _closeSound;
	private MechSoundsManager.Sound closeSound{ get{if(_closeSound == null){_closeSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.tuto_close,transform,false);} return _closeSound;}}
	private MechSoundsManager.Sound _changeSound;
	private MechSoundsManager.Sound changeSound{ get{if(_changeSound == null){_changeSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.tuto_change,transform,false);} return _changeSound;}}

	// Update is called once per frame
	void Update () {
		// A single help entry never cycles.
		if(helpToShow.Length > 1 && currentMech != null && !mechController.pause){
			if((lastChangeTime + changeHelpSpeed) < Time.time){
				currentDisplayedHelp++;
				
				changeSound.Play();

				// Wraps the index: with three entries the sequence is 0, 1, 2, 0.
				currentDisplayedHelp %= helpToShow.Length;
				SetBubbleSprite(helpToShow[currentDisplayedHelp]);

				StopAllCoroutines();
				StartCoroutine(DoBubbleChangeAnim());

				lastChangeTime = Time.time;
			}
		}
	}

	void OnTriggerEnter(Collider collider) {
		// While a mech is tracked, further entries are ignored. A collider without a
		// MechController leaves currentMech null, so the next entry is checked again.
		if(currentMech == null){
			currentMech = collider.GetComponent<MechController>();
			if(currentMech != null){
				openSound.Play();
				lastChangeTime = Time.time;
				currentDisplayedHelp = 0;

				SetBubbleSprite(helpToShow[currentDisplayedHelp]);
				
				StopAllCoroutines();
				StartCoroutine(DoBubblePopAnim());
			}
		}
	}

	void OnTriggerExit(Collider collider) {
		if(currentMech != null && currentMech == collider.GetComponent<MechController>()){
			closeSound.Play();
			StopAllCoroutines();
			StartCoroutine(DoBubbleDepopAnim());
			currentMech = null;
		}
	}

	void SetBubbleSprite(tutoType type){
		// Any reported joystick name selects the joystick bubble's sprite instead of the regular
		// one.
		if(Input.GetJoystickNames().Length > 0){
			bubbleSpriteJoystick.SetSprite((int)type);
		}else{
			bubbleSprite.SetSprite((int)type);
		}
	}

	IEnumerator DoBubblePopAnim(){
		bubbleSprite.spriteRenderer.enabled = true;
		effectSprite.enabled = true;
		lineWhite.enabled = true;
		float time = 0;

		bubbleSprite.transform.localScale = Vector3.zero;
		bubbleSprite.transform.localPosition = bubbleSource.localPosition;

		while(time < animPopupDuration){
			// Lerping from the current value with a growing fraction closes the gap faster each
			// step. The fraction stays below 1 inside the loop, so the lines after it snap the
			// exact final values.
			bubbleSprite.transform.localPosition = Vector3.Lerp(bubbleSprite.transform.localPosition,Vector3.zero,time / animPopupDuration);
			bubbleSprite.transform.localScale = new Vector3(Mathf.Lerp(bubbleSprite.transform.localScale.x,1,time / animPopupDuration),Mathf.Lerp(bubbleSprite.transform.localScale.y,1,time / animPopupDuration),bubbleSprite.transform.localScale.z);
			
			yield return new WaitForFixedUpdate();
			// Advances by fixedDeltaTime after each physics step, so the duration is measured in
			// game time.
			time += Time.fixedDeltaTime;
		}
		bubbleSprite.transform.localScale = new Vector3(1,1,1);
		bubbleSprite.transform.localPosition = Vector3.zero;
		
		yield return 0;
	}
	
	IEnumerator DoBubbleDepopAnim(){
		effectSprite.enabled = false;
		lineWhite.enabled = false;
		float time = 0;

		// Starts from the centre, wherever a change animation left the bubble.
		bubbleSprite.transform.localPosition = Vector3.zero;
		
		while(time < animPopupDuration){
			bubbleSprite.transform.localPosition = Vector3.Lerp(bubbleSprite.transform.localPosition,bubbleSource.localPosition,time / animPopupDuration);
			bubbleSprite.transform.localScale = new Vector3(Mathf.Lerp(bubbleSprite.transform.localScale.x,0,time / animPopupDuration),Mathf.Lerp(bubbleSprite.transform.localScale.y,0,time / animPopupDuration),bubbleSprite.transform.localScale.z);
			
			yield return new WaitForFixedUpdate();
			time += Time.fixedDeltaTime;
		}
		// Only the bubble is hidden here; effectSprite and lineWhite were hidden at the start.
		bubbleSprite.spriteRenderer.enabled = false;
		bubbleSprite.transform.localScale = Vector3.zero;
		bubbleSprite.transform.localPosition = Vector3.zero;
		
		yield return 0;
	}
	
	IEnumerator DoBubbleChangeAnim(){
		Vector3 positionBase = bubbleSprite.transform.localPosition;

		// A point on the far side of the centre from bubbleSource. Example: a source of (0,-2)
		// with an extend value of 1.2 gives (0,0.4).
		Vector3 positionMax = - bubbleSource.transform.localPosition * animChangeExtendVal + bubbleSource.transform.localPosition;

		float time = 0;
		float halfDuration = animChangeDuration / 2;

		while(time < animChangeDuration){

			// In the first half the bubble moves toward positionMax and grows to
			// animChangeExtendVal; in the second half it returns to positionBase and scale 1.
			if(time < halfDuration){
				bubbleSprite.transform.localPosition = Vector3.Lerp(bubbleSprite.transform.localPosition,positionMax,time / halfDuration);
				bubbleSprite.transform.localScale = new Vector3(Mathf.Lerp(bubbleSprite.transform.localScale.x,animChangeExtendVal,time / halfDuration),Mathf.Lerp(bubbleSprite.transform.localScale.y,animChangeExtendVal,time / halfDuration),bubbleSprite.transform.localScale.z);
			}else{
				bubbleSprite.transform.localPosition = Vector3.Lerp(bubbleSprite.transform.localPosition,positionBase,(time - halfDuration) / halfDuration);
				bubbleSprite.transform.localScale = new Vector3(Mathf.Lerp(bubbleSprite.transform.localScale.x,1,(time - halfDuration) / halfDuration),Mathf.Lerp(bubbleSprite.transform.localScale.y,1,(time - halfDuration) / halfDuration),bubbleSprite.transform.localScale.z);
			}

			yield return new WaitForFixedUpdate();
			time += Time.fixedDeltaTime;
		}
		bubbleSprite.transform.localScale = new Vector3(1,1,1);
		bubbleSprite.transform.localPosition = positionBase;
		
		yield return 0;
	}
}
