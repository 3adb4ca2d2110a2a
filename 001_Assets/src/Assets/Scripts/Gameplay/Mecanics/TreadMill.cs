/*
 * Plays a chain sound for a conveyor and keeps the sound near the mech. Start turns the link's box
 * collider into a world-space rectangle. FixedUpdate then moves the audio source every 0.4 seconds
 * to the point of that rectangle closest to the mech. The sound object is created the first time
 * fluxSound is read.
 */
using UnityEngine;
using Melretra;

public class TreadMill : MechMonoBehaviour {

	public GameObject source;
	public GameObject reception;
	public GameObject link;
	public GameObject linkSpritePrefab;
	public GameObject sourceSpritePrefab;

	private MechSoundsManager.Sound _fluxSound;
	private MechSoundsManager.Sound fluxSound{ get{if(_fluxSound == null){_fluxSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.light_chain,transform,true);} return _fluxSound;}}

	float lastUpdateSoundPos = -1;
	[SerializeField]
	Rect rectBoxCollider; // Hitbox aproximate of te link

	protected virtual void Start(){
		GenerateCenterPointsForSound();
		fluxSound.Play();
	}

	// Update is called once per frame
	void FixedUpdate () {
		// Example: with the rectangle spanning x 0 to 10 and the mech at x 12, the sound goes to x
		// 10. Inside the span it follows the mech's x.
		if(lastUpdateSoundPos + 0.4f < Time.time){
			// z stays 0 whatever the mech's depth.
			Vector3 pos = Vector3.zero;
			Vector3 mechPos = mechController.transform.position;
			if(mechPos.x < rectBoxCollider.xMin){
				pos.x = rectBoxCollider.xMin;
			}else if(mechPos.x > rectBoxCollider.xMax){
				pos.x = rectBoxCollider.xMax;
			}else{
				pos.x = mechPos.x;
			}

			if(mechPos.y < rectBoxCollider.yMin){
				pos.y = rectBoxCollider.yMin;
			}else if(mechPos.y > rectBoxCollider.yMax){
				pos.y = rectBoxCollider.yMax;
			}else{
				pos.y = mechPos.y;
			}

			fluxSound.audioSource.transform.position = pos;
			lastUpdateSoundPos = Time.time;
		}
	}

	public void GenerateCenterPointsForSound(){
		BoxCollider linkCollider = link.GetComponent<BoxCollider>();
		// The collider's local centre is rotated by the link's z angle and added to the link's
		// position to give the world centre.
		Vector3 centerPointPosition = link.transform.position + MathUtilities.RotateAround2D(linkCollider.center,Vector3.zero,link.transform.localEulerAngles.z);
		
		Vector3 centerPointBoxSize = MathUtilities.RotateAround2D(linkCollider.size,Vector3.zero,link.transform.localEulerAngles.z);
		
		rectBoxCollider = new Rect();
		
		// A rotated size can have negative components. Absolute values keep the width and height
		// positive, so xMin and yMin are the lower edges.
		centerPointBoxSize.x = Mathf.Abs(centerPointBoxSize.x);
		centerPointBoxSize.y = Mathf.Abs(centerPointBoxSize.y);
		
		rectBoxCollider.xMin = centerPointPosition.x - centerPointBoxSize.x / 2;
		rectBoxCollider.yMin = centerPointPosition.y - centerPointBoxSize.y / 2;
		rectBoxCollider.width = centerPointBoxSize.x;
		rectBoxCollider.height = centerPointBoxSize.y;
	}
}
