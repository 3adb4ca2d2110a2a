/*
 * Once at start, shows sprite 0 if any joystick name is reported, otherwise sprite 1.
 */
using UnityEngine;

public class justPressXBehaviour : MonoBehaviour {

	public ChangeSprite spriteChange;
	// Use this for initialization
	void Start () {
		if(Input.GetJoystickNames().Length > 0){
			spriteChange.SetSprite(0);
		}else{
			spriteChange.SetSprite(1);
		}
	}
	
}
