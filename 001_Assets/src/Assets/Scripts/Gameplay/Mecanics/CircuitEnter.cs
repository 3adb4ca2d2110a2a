/*
 * Entry trigger for a circuit. At Awake it finds the nearest CircuitElectrick above it, and any
 * living hero mech touching it is handed that circuit through OnCircuitEnter.
 */
using UnityEngine;
using System;

public class CircuitEnter : MonoBehaviour {
    public CircuitElectrick circuit;

    void Awake()
    {
        // The search starts at the parent, so a circuit on this object itself is not found. If
        // none is found, the component disables itself and throws.
        Transform myTransform = transform.parent;
        while (myTransform != null && circuit == null)
        {
            circuit = myTransform.GetComponent<CircuitElectrick>();
            myTransform = myTransform.parent;
        }
        if (circuit == null)
        {
            enabled = false;
            throw new ArgumentNullException("Circuit Enter: Circuit not found in parents");
        }
    }

    public void OnTriggerEnter(Collider collider)
    {
        if (collider.transform.tag == "Hero")
        {
            MechController newMechController = collider.GetComponent<MechController>();
            if (newMechController != null && !newMechController.dead)
            {
                newMechController.OnCircuitEnter(circuit);
            }
        }
    }
}
