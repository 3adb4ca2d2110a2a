/*
 * A homing missile that turns toward a target MechController at a fixed rate and flies forward
 * along its right axis. It explodes when its lifetime runs out or when something enters its
 * trigger. Init must be called to set the target, subscribe to the target's death and pause events
 * and start the launch boost; until then Update does nothing. An explosion plays its sound and
 * animation, and the object is destroyed 0.29 s later. If the target dies, the missile is
 * destroyed at once.
 */
using UnityEngine;
using System.Collections;
public class MissileBehaviour : MonoBehaviour {

	public MechController target;

	public float rotationSpeed;
	public float speed;

	public Animator explosion;
	public SpriteRenderer missileSprite;

	public float bonusSpeed = 6.0f;
	public float bonusSpeedDuration = 0.5f;
	public float bonusSpeedDeceleration = 0.5f;

	public float lifeTime = 3.0f;

	[HideInInspector]
	public float phi;
	Transform _transform;

	Vector3 dirToTarget;
	float lastDirAngle;
	float blowingTime = -1;
	bool blowing;

	private MechSoundsManager.Sound _idleSound;

	MechSoundsManager.Sound idleSound{
		get{
			if(_idleSound == null) {
				_idleSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss2_missile_idle, transform, true);
			}	
			return _idleSound;
		}
	}



	public void Init(MechController _target){
		_transform = transform;
		target = _target;

		target.OnDeathEvent += new MechController.onDeath(OnMechDeath);
		target.OnPause += new MechController.onDeath(OnPauseEvent);
		target.OnUnpause += new MechController.onDeath(OnUnpauseEvent);
		idleSound.Play(false);

		StartCoroutine(stopBonusSpeed());
	}

	/// <summary>
	/// After bonusSpeedDuration, the boost fades linearly toward 0 over bonusSpeedDeceleration.
	/// With the defaults it stays at 6 for 0.5 s and is about 3 a quarter second into the fade. The
	/// collider is switched on only here, after the fade.
	/// </summary>
	IEnumerator stopBonusSpeed(){
		yield return new WaitForSeconds(bonusSpeedDuration);
		float currenttime = 0.0f;
		float originMoveSpeed = bonusSpeed;
		while(currenttime < bonusSpeedDeceleration)
		{
			bonusSpeed = Mathf.Lerp(originMoveSpeed,0,currenttime/bonusSpeedDeceleration);
			yield return null;
			currenttime += Time.deltaTime;
		}
		collider.enabled = true;
	}

	// Use this for initialization
	void Start () {
		_transform = transform;
	}
	void OnPauseEvent(){
	}
	void OnUnpauseEvent(){
	}
	public void OnDestroy(){
		// Removing with new delegate instances works because delegates compare equal by target and
		// method.
		target.OnDeathEvent -= new MechController.onDeath(OnMechDeath);
		target.OnPause -= new MechController.onDeath(OnPauseEvent);
		target.OnUnpause -= new MechController.onDeath(OnUnpauseEvent);
	}
	public void OnMechDeath(){
		Destroy(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
		// A pause freezes the missile, including its lifeTime countdown.
		if(target == null || target.pause)
			return;
		if(blowing)
		{

			if(blowingTime + 0.29f < Time.time)
			{
				Destroy(gameObject);
			}
		}
		else if(lifeTime < 0)
		{
			if(!blowing)
				Explosion();
		}

		else		
		{
			dirToTarget = (target.transform.position - _transform.position).normalized;
			phi = (getAngle(-_transform.right) - getAngle(dirToTarget));
			// Turns according to the sign of the wrapped angle difference: phi 90 or -270 both
			// turn positively, while phi -90 or 270 turn negatively.
			if((phi > 0 && phi < 180f) || (phi < -180f && phi > -360f))
				_transform.Rotate(_transform.forward,rotationSpeed * Time.deltaTime);
			else
				_transform.Rotate(_transform.forward,-rotationSpeed * Time.deltaTime);

			float newSpeed = speed + bonusSpeed;

			Vector3 newPosition = _transform.position + _transform.right * (Time.deltaTime * newSpeed);
			
			lifeTime -= Time.deltaTime;
			newPosition.z = 0;
			_transform.position = newPosition;

			// Flips the sprite vertically while it heads leftward, so it is not drawn upside down.
			float angleForNewScale = _transform.localEulerAngles.z;
			
			if(angleForNewScale > 90 && angleForNewScale < 270)
				_transform.localScale = new Vector3(1,-1,1);
			else
				_transform.localScale = new Vector3(1,1,1);
		}

	}

	/// <summary>
	/// Gets the angle of a vector
	/// </summary>
	/// <returns>The angle between 0 and 360 degrees</returns>
	/// <param name="vector">Vector.</param>
	float getAngle(Vector3 vector){
		// Picks acos or asin by quadrant, and the input must be unit length. For example, (0,1)
		// gives 90 and (-1,0) gives 180.
		if(vector.x > 0){
			if(vector.y > 0)
				return Mathf.Rad2Deg * Mathf.Acos(vector.x);
			else
				return 360 - Mathf.Rad2Deg * Mathf.Asin(-vector.y);
		}
		else{
			if(vector.y > 0)
				return 180 - Mathf.Rad2Deg * Mathf.Acos(-vector.x);
			else
				return 180 + Mathf.Rad2Deg * Mathf.Asin(-vector.y);
		}
	}
	void Explosion(bool dodged = true){
		MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss2_missile_explosion, transform.position, false).Play(false);
		if(dodged){
			SteamManager.Instance.StatsAndAchievements.dodged_boss_atk_count++;
			SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
		}
		explosion.SetTrigger("Explosion");
		blowing = true;
		blowingTime = Time.time;
		// Setting lifeTime below 0 keeps the steering branch from running while the explosion
		// plays.
		lifeTime = -1;
	}
	void OnTriggerEnter(Collider collider){
		// Hitting anything that has no MechController counts as a dodge.
		if(!blowing)
			Explosion(collider.GetComponent<MechController>() == null);
	}
}
