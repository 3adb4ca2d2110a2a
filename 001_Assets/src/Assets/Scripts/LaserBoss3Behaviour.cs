/*
 * Relays an animation event by raising OnAnimEnd for any subscribers.
 */
using UnityEngine;

public class LaserBoss3Behaviour : MonoBehaviour {

	public delegate void onAnimEnd();
	public event onAnimEnd OnAnimEnd;
	
	public void AnimEndEvent () {
		if(OnAnimEnd != null)
			OnAnimEnd();
	}
}
