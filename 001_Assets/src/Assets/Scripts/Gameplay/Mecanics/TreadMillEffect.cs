/*
 * A belt zone: a mech entering the trigger is marked as on the treadmill and given treadMillForce,
 * and leaving or dying clears both. UpdateAnimationSpeed matches the belt animators and the two
 * end rotators to the force. Start looks up any missing rotators from the parent TreadMill's
 * source and reception.
 */
using UnityEngine;

public class TreadMillEffect : MechMonoBehaviour {
	public MechController currentMechController;

	public AnimRotateSelf sourceRotate;
	public AnimRotateSelf receptionRotate;

	public Animator[] beltAnimators;

	public float treadMillForce = 5;


	void Start(){
		if(sourceRotate == null){
			sourceRotate = transform.parent.GetComponent<TreadMill>().source.GetComponent<AnimRotateSelf>();
		}

		if(receptionRotate == null){
			receptionRotate = transform.parent.GetComponent<TreadMill>().reception.GetComponent<AnimRotateSelf>();
		}

		UpdateAnimationSpeed();

		// Uses the inherited mechController and clears the state only if that mech is the one
		// currently on this belt.
		mechController.OnDeathEvent += () =>{
			if(mechController == currentMechController){
				currentMechController.moveController.treadMillForce = 0;
				currentMechController.onTreadMill = false;
				currentMechController = null;
			}
		};

	}

	public void UpdateAnimationSpeed(){
		// Example: force 5 gives -1.67, so each belt gets a speed parameter of -1.67 and a
		// playback speed of 1.67, and each rotator gets -0.83. Animator.speed takes the absolute
		// value, so the direction travels only in the sign of the parameter.
		float animSpeed = treadMillForce / -3;

		float absAnimSpeed = Mathf.Abs(animSpeed);

		foreach(Animator animator in beltAnimators){
			animator.SetFloat("speed",animSpeed);
			animator.speed = absAnimSpeed;
		}

		sourceRotate.SetAnimationSpeed(animSpeed / 2);
		receptionRotate.SetAnimationSpeed(animSpeed / 2);
	}

	void OnTriggerEnter(Collider collider){
		MechController mechController = collider.GetComponent<MechController>();

		if(mechController != null){
			currentMechController = mechController;
			currentMechController.onTreadMill = true;
			currentMechController.moveController.treadMillForce = treadMillForce; 
		}
	}

	void OnTriggerExit(Collider collider){
		MechController mechController = collider.GetComponent<MechController>();
		
		// Only the tracked mech releases the belt; another mech leaving changes nothing.
		if(mechController != null && mechController == currentMechController){
			currentMechController.moveController.treadMillForce = 0;
			currentMechController.onTreadMill = false;
			currentMechController = null;
		}
	}
}
