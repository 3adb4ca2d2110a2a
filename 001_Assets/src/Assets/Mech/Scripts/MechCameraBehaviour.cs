/*
 * Eases the camera toward a target every frame, at separate horizontal and vertical rates, and
 * moves it faster after the mech dies until the mech is back on screen.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
public class MechCameraBehaviour : MonoBehaviour {

	public Transform target;
	public MechController mechController;
	public Camera mainCam;

	public float HmoveSpeed = 2;
	public float VmoveSpeed=2;

	public float ratioHorizontal = 0.25f;
	public float ratioVertical = 0.25f;

	public float horizontalForce=2;
	public float verticalForce =2;



	/// <summary>
	/// True when the mech is inside the viewport, allowing a 10% margin past each edge.
	/// </summary>
	bool mechVisible{
		get{
			Vector3 screenPos = mainCam.WorldToViewportPoint(mechController.transform.position);
			return screenPos.x > -0.1f && screenPos.x < 1.1f && screenPos.y > -0.1f && screenPos.y < 1.1f;
		}
		set{

		}
	}

	// Use this for initialization
	void Start () {

		GameObject cam = GameObject.Find ("Main Camera");



		if(cam != null){
			Debug.LogError ("MERCI DE SUPRIMER LA MAIN CAMERA !!!!");
			Destroy (cam);
		}

		transform.parent = null;

		// Start also runs from OnEnable, so removing the handler before adding it keeps only one
		// death handler registered.
		mechController.OnDeathEvent -= new MechController.onDeath(OnMechDeath);
		mechController.OnDeathEvent += new MechController.onDeath(OnMechDeath);

		camera.transparencySortMode = TransparencySortMode.Orthographic;

		Application.targetFrameRate = 250;
	}

	void OnEnable(){
		Start ();
	}

	void OnMechDeath(){
		StartCoroutine(mechDeathSpeedAjust());
	}

	/// <summary>
	/// Triples both rates until the mech is visible, then divides them back.
	/// </summary>
	IEnumerator mechDeathSpeedAjust(){
		VmoveSpeed *= 3;
		HmoveSpeed *= 3;
		while(!mechVisible){
			yield return new WaitForFixedUpdate();
		}
		VmoveSpeed /= 3;
		HmoveSpeed /= 3;
	}
	
	// Update is called once per frame
	void Update () {

		if(mechController.pause || mechController.dead)
			return;

		Vector3 newCamPos = transform.position;
		// This gives an exponential ease: at 60 fps with rate 2, each axis closes about 3.3% of
		// the remaining gap per frame.
		newCamPos.x = Mathf.Lerp(transform.position.x, target.position.x, Time.deltaTime * HmoveSpeed);
		newCamPos.y = Mathf.Lerp(transform.position.y, target.position.y, Time.deltaTime * VmoveSpeed);
		transform.position = newCamPos;
	
	}
}
