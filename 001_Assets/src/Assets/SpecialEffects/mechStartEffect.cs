/*
 * DoStartEffect hides the mech, freezes its movement and plays the start effect where it stands;
 * ShowMech restores its visibility and movement.
 */
using UnityEngine;

public class mechStartEffect : MonoBehaviour {
	
	public MechController mechController;

	public Transform effectHolder;
	public Animator effectAnimator;
	
	public void DoStartEffect(float speed = 1){
		// Detaching leaves the effect in place even if the mech's hierarchy moves.
		effectHolder.parent = null;
		effectHolder.position = mechController.mechAnimator.transform.position;
		mechController.mechAnimator.renderer.enabled = false;
		effectAnimator.speed = speed;
		effectAnimator.SetTrigger("StartEffect");
		
		mechController.MovementEnabled(false);
	}
	
	public void ShowMech()
	{
		mechController.mechAnimator.renderer.enabled = true;
		mechController.MovementEnabled(true);
	}
}
