using UnityEngine;

public class EndLevel : MonoBehaviour {

    public Transform outExit;

    void OnTriggerEnter (Collider collider) {
        MechController destObject = collider.transform.gameObject.GetComponent<MechController>();
        if (destObject != null) {
            destObject.TriggerWin(outExit);
        }
    }
}
