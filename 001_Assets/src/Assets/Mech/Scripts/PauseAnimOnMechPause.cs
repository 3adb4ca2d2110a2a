/*
 * Freezes this object's Animator while the MechController is paused by setting its speed to zero,
 * then puts back the speed saved at pause; ignorePause opts out of both.
 */
using UnityEngine;

public class PauseAnimOnMechPause : MechMonoBehaviour {

	public bool ignorePause = false;

	private Animator animator;
	private float speedBeforePause = 1;

	void Start () {
		animator = GetComponent<Animator>();
		// Subscribing in Start relies on MechMonoBehaviour.Awake having already filled
		// mechController.
		mechController.OnPause += OnMechPause;
		mechController.OnUnpause += OnMechUnpause;
	}

	void OnDestroy () {
		if (mechController != null) {
			mechController.OnPause -= OnMechPause;
			mechController.OnUnpause -= OnMechUnpause;
		}
	}

	void OnMechPause () {
		if (ignorePause)
			return;
		speedBeforePause = animator.speed;
		animator.speed = 0;
	}

	void OnMechUnpause () {
		if (ignorePause)
			return;
		animator.speed = speedBeforePause;
	}
}
