/*
 * Slows a mech while it stands in the glue trigger by adding speedMalus to its moveSpeedOffsetAbs
 * on entry and taking it away on exit. If the inherited mechController dies while it is the
 * tracked mech, the malus is removed as well.
 */
using UnityEngine;

public class Glue : MechMonoBehaviour {

    public float speedMalus = 3f;
    public Animator glueAnimator;

    MechController currentMechController;

    void Start() {
        // The malus is taken off here only when the tracked mech is the inherited mechController.
        // Entry and exit use the collider's mech.
        mechController.OnDeathEvent += () => {
            if(currentMechController == mechController){
                currentMechController = null;
                mechController.moveController.moveSpeedOffsetAbs -= speedMalus;
            }
        };
    }

    void OnTriggerEnter(Collider collider) {
        // This local variable hides the inherited field. Only one mech is tracked, so a second
        // entry overwrites the first.
        MechController mechController = collider.GetComponent<MechController>();
        if(mechController != null) {
            currentMechController = mechController;
            glueAnimator.SetTrigger("EnterGlue");
            mechController.moveController.moveSpeedOffsetAbs += speedMalus;
        }
    }

    void OnTriggerExit(Collider collider) {
        MechController mechController = collider.GetComponent<MechController>();
        if(mechController != null && mechController == currentMechController) {
            currentMechController = null;
            mechController.moveController.moveSpeedOffsetAbs -= speedMalus;
        }
    }

}
