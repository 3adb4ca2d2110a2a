/*
 * Fills mechController in Awake by a scene-wide search when none was assigned; subclasses
 * overriding Awake must call base.Awake() to keep this.
 */
using UnityEngine;

public class MechMonoBehaviour : MonoBehaviour {

	public MechController mechController;

	protected virtual void Awake () {
		if (mechController == null)
			mechController = FindObjectOfType(typeof(MechController)) as MechController;
	}
}
