/*
 * Draws a background quad that follows the main camera and tells its shader how far the camera has
 * moved from where it started. Start builds a centered size.x by size.y mesh, clones the material,
 * parents the quad to the camera at local z 100, and records the camera's start position. Update
 * sends the difference each frame, and OnDestroy frees the generated mesh and the cloned material.
 */
using System;
using UnityEngine;
using Melretra;

public class Parallax2 : MonoBehaviour {

	[Serializable]
	public class parallaxPlan {
		public Texture2D texture;
		public float speed;
	}
	public Material parallaxMat;
	private Vector3 camOrigin;
	private Camera parallaxCam;
	private Vector2 offSet;
	public Vector2 size = new Vector2(48f, 27f);
	
	void Start () {
		GetComponent<MeshFilter>().mesh = MeshTools.CreateMesh(-(size.x / 2f), (size.x / 2f), -(size.y / 2f), (size.y / 2f), 1f, 1f, name);
		
		// Cloning keeps the per-object _offSet value out of the shared material asset.
		parallaxMat = new Material(parallaxMat);
		
		GetComponent<MeshRenderer>().sharedMaterial = parallaxMat;
		
		parallaxCam = Camera.main;	
		transform.parent = parallaxCam.transform;
		transform.localPosition = new Vector3(0f, 0f, 100f);
		
		camOrigin = parallaxCam.transform.position;
	}
	
	void OnDestroy() {
		DestroyImmediate(GetComponent<MeshFilter>().mesh);
		DestroyImmediate(parallaxMat);
	}
	
	void Update() {
		// The offset is origin minus the current position. Example: a camera that has moved 5
		// units right gives x = -5.
		offSet.x = (camOrigin.x - parallaxCam.transform.position.x);
		offSet.y = (camOrigin.y - parallaxCam.transform.position.y);
		parallaxMat.SetVector("_offSet", offSet);
	}
}
