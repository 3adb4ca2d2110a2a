/*
 * A one-shot trigger: the first mech to enter calls StartEffect, found by reflection, on every
 * MonoBehaviour of each target that has one. It stays spent until the mech dies. A death re-arms
 * it and, if triggerOnMechDeath is set, runs the same calls again at once. Targets are drawn as
 * gizmos in the editor.
 */
using UnityEngine;
using System.Linq;
using System.Reflection;

[RequireComponent(typeof(BoxCollider))]
public class TriggerArea : MechMonoBehaviour {
	public GameObject[] targets;
	public bool triggerOnMechDeath;
	bool triggered = false;

	// Use this for initialization
	void Start () {
		VerifyList();

		mechController.OnDeathEvent += () =>{
			triggered = false;
			if(triggerOnMechDeath){
				foreach(GameObject target in targets){
					MonoBehaviour[] sc = target.GetComponents<MonoBehaviour>();
					foreach(MonoBehaviour script in sc){
						// GetMethod by name finds public methods, and Invoke passes no arguments,
						// so a public parameterless StartEffect is the one looked for.
						MethodInfo startPowerEffect = script.GetType().GetMethod("StartEffect");
						if(startPowerEffect != null){
							startPowerEffect.Invoke(script,null);
						}
					}
				}
			}
		};
	}
	
	void OnTriggerEnter(Collider collider){
		MechController mechController = collider.GetComponent<MechController>();

		if(mechController != null && !triggered){
			foreach(GameObject target in targets){

				MonoBehaviour[] sc = target.GetComponents<MonoBehaviour>();

				foreach(MonoBehaviour script in sc){
					MethodInfo startPowerEffect = script.GetType().GetMethod("StartEffect");
					if(startPowerEffect != null){
						startPowerEffect.Invoke(script,null);
					}
				}
			}
			triggered = true;
		}
	}

	public void VerifyList(){
		// Drops empty slots, including destroyed objects, which Unity compares equal to null.
		targets = (from t in targets where t != null select t).ToArray();
	}

	void OnDrawGizmos() {
		Color lastColor = Gizmos.color;

		Color cube = Color.yellow;
		cube.a = 0.3f;
		Gizmos.color = cube;

		BoxCollider collider = GetComponent<BoxCollider>();

		Gizmos.DrawCube(transform.position + collider.center, collider.size);

		// Cleaning the list first keeps the gizmo loop from touching a missing target.
		VerifyList();
		foreach(GameObject target in targets){
			Gizmos.DrawLine(transform.position,target.transform.position);
			Gizmos.DrawSphere(target.transform.position,0.5F);
		}

		Gizmos.color = lastColor;
	}
}
