/*
 * Displays a flickering noise plane. While the component is enabled, Update rebuilds the mesh with
 * random UV offsets and sends a random seed to the material, refreshRate times per second. Show
 * and Hide fade the material's _Opacity over showDuration or hideDuration; Show enables the
 * component first and Hide disables it at the end. The mech's death blanks the plane at once.
 * Start is guarded by init, so Show, Hide or Update can run it first.
 */
using UnityEngine;
using System.Collections;
using Melretra;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class NoiseScript : MechMonoBehaviour {

	public MeshFilter filter;
	public MeshRenderer _renderer;

	bool init;

	public float refreshRate = 20;
	float lastRefresh;
	Mesh noiseMesh;
	public Vector2 tilling = new Vector2(1,1);

	public float showDuration = 1;
	public float hideDuration = 1;
	
	void Start () {
		if(init){return;}
		filter = GetComponent<MeshFilter>();
		_renderer = GetComponent<MeshRenderer>();
		_renderer.material.SetFloat("_Opacity",0);
		mechController.OnDeathEvent += OnMechDeath;
		init = true;
	}

	void OnDestroy(){
		mechController.OnDeathEvent -= OnMechDeath;
	}

	public void OnMechDeath(){
		StopAllCoroutines();
		_renderer.material.SetFloat("_Opacity",0);
	}

	public void Show(){
		if(!init){Start();}
		// Stopping every coroutine keeps a show and a hide from running together. The new fade
		// restarts from 0 or 1, not from the current opacity.
		StopAllCoroutines();
		StartCoroutine("ShowCo");
	}

	public void Hide(){
		if(!init){Start();}
		StopAllCoroutines();
		StartCoroutine("HideCo");
	}

	IEnumerator ShowCo(){
		enabled = true;

		float currentTime = 0;
		while (currentTime < showDuration) {
			_renderer.material.SetFloat("_Opacity",currentTime / showDuration);
				yield return null;
				currentTime += Time.deltaTime;
		}
	}

	IEnumerator HideCo(){
		float currentTime = 0;

		while (currentTime < hideDuration) {
			_renderer.material.SetFloat("_Opacity",1 - currentTime / hideDuration);
			yield return null;
			currentTime += Time.deltaTime;
		}

		enabled = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(!init){Start();}
		// Example: refreshRate 20 refreshes at most every 0.05 seconds. A refreshRate of 0 makes
		// the interval infinite, so no refresh happens.
		if((lastRefresh + 1 / refreshRate) < Time.time){
			// The integer Range excludes 1000000, so the seed lies between 0 and 0.999999 in steps
			// of 0.000001.
			float randomSeed = Random.Range(0,1000000) * 0.000001f;
			_renderer.material.SetFloat("_RandomSeed",randomSeed);
			lastRefresh = Time.time;
			RefreshMesh(randomSeed);
		}
	}

	void RefreshMesh(float rand){
		// The plane is fixed at 50 by 30 units, centred on the origin. Only the UV window moves.
		Rect planeRect = new Rect(-25,-15,50,30);
		Rect uvRect = new Rect(rand * 100,rand * 50,tilling.x,tilling.y);
		// The previous mesh is destroyed before a new one is assigned; otherwise a new mesh would
		// pile up on every refresh.
		Destroy(noiseMesh);
		filter.mesh = noiseMesh = MeshTools.CreateMesh(planeRect,uvRect,"NoiseMesh" + Time.time);
	}
}
