/*
 * Component with no members; only its type marks the object.
 */
using UnityEngine;

public class CircuitElectrickLink : MonoBehaviour {

}
