/*
 * Calls TriggerWin with outExit for any collider carrying a MechController, whether or not it has
 * the hero tag.
 */
using UnityEngine;

public class EndLevel : MonoBehaviour {

    public Transform outExit;

    void OnTriggerEnter (Collider collider) {
        MechController mech = collider.transform.gameObject.GetComponent<MechController>();
        if (mech != null) {
            mech.TriggerWin(outExit);
        }
    }
}
