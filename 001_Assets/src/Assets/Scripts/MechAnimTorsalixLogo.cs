/*
 * Drives the animated logo mech. StartAnimMechLogo moves it at speed along dir for a set time
 * while its eyes turn to face it. Each trigger hit advances a three-step state that switches the
 * animator, turns the mech sideways and finally slows it to a stop.
 */
using UnityEngine;
using System.Collections;

public class MechAnimTorsalixLogo : MonoBehaviour {
	
	public GameObject[] eyes;
	public Animator mechSprite;

	public ShakeEffect.shakeOptions shakeOptions;

	public float speed;
	private Vector3 dir;
	int currentAnim;
	public void StartAnimMechLogo(float duration){

		StartCoroutine (mechAnim (duration));

	}

	IEnumerator mechAnim(float duration){

		this.dir = -transform.up;
		while(duration >0){
			transform.position += this.dir * Time.fixedDeltaTime * speed;
			for(int i = 0; i < eyes.Length; i++){
				// The eye's z angle comes from Atan2 of the vector from eye to body, so each eye
				// points at the mech.
				Vector3 dir = transform.position- eyes[i].transform.position;
				Vector3 angle = - eyes[i].transform.localEulerAngles;
				angle.z = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
				eyes[i].transform.localEulerAngles = angle;
			}
		
			yield return new WaitForFixedUpdate();
			duration -= Time.fixedDeltaTime;
		}


		yield return 0;
	}

	void OnTriggerEnter(){

		if(currentAnim == 0){
			mechSprite.SetTrigger("Wall");
			currentAnim = 1;
		}else if(currentAnim == 1){
			ShakeEffect.StartShake(shakeOptions);
			// mechAnim reads dir on every step, so this change turns the running motion at once.
			dir = transform.right;
			mechSprite.SetTrigger("Walk");
			currentAnim = 2;
		}else if(currentAnim == 2){
			mechSprite.SetTrigger("Slide");
			// The state stays 2, so later hits start another slowdown.
			StartCoroutine(slowDownSpeed());
		}

	}

	IEnumerator slowDownSpeed(){
		while(speed > 0.1){
			// Drops 7 units per second: at 50 steps per second, a speed of 3 reaches 0.1 in about
			// 21 steps; setting it to 0 afterwards halts mechAnim's motion.
			speed -=  7*Time.fixedDeltaTime;
			yield return new WaitForFixedUpdate();
		}
		mechSprite.SetTrigger("Idle");
		speed = 0;
	}

}
