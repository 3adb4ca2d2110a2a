/*
 * Background layers that move with the main camera at their own rates. Start parents this object
 * to the camera. FixedUpdate shifts each layer by the camera's travel from its start times that
 * layer's speed, and steps the layer's anchor.
 */
using UnityEngine;

public class Parallax : MonoBehaviour {

    public GameObject[] planTab = new GameObject[0];
    public GameObject[] planAnchorTab = new GameObject[0];
    public float[] speeds = new float[0];
    public float verticalSpeed = 0.3f;


    private Vector3 camOrigin;
    private Camera parallaxCam;

	void Start () {
        parallaxCam = Camera.main;
        transform.parent = parallaxCam.transform;
        transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
        camOrigin = parallaxCam.transform.position;
	}
	
	void FixedUpdate () {
        float changeX = camOrigin.x - parallaxCam.transform.position.x;
        float changeY = camOrigin.y - parallaxCam.transform.position.y;
        // planAnchorTab and speeds are read at the same index, so each needs at least
        // planTab.Length entries.
        for (int i = 0; i < planTab.Length; i++) {
            Vector3 currentz = planTab[i].transform.localPosition;
            planTab[i].transform.localPosition = new Vector3(changeX * speeds[i], (verticalSpeed * changeY), currentz.z);
            // Example: a layer at x -50 gives (int)(-50/48) = -1, which puts its anchor at 47.9.
            planAnchorTab[i].transform.localPosition = new Vector3((int)(planTab[i].transform.localPosition.x / 48) * -47.9f, 0, 0);
        }

	}
}
