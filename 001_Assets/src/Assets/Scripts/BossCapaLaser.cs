/*
 * Drives a boss's laser attack as a state machine advanced in FixedUpdate. The stages are
 * cooldown, waiting for the mech to come into view, aiming, a charge animation, a short lethal
 * beam and cleanup. The beam is a row of segment sprites that InitLaser builds once. PreShot does
 * the aiming and stores the direction and two ray offsets, which the shotting state casts on each
 * tick. The loaded state advances only when ShotReady is called from outside, and mech death, mech
 * pre-death and boss pop all reset the cycle through OnMechDeath. Pause events freeze whichever
 * animators are playing in the current state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossCapaLaser : BossCapa {
	public BossBehaviour bossBehaviour;

	public GameObject laser;
	public GameObject laserSpritePrefab;
	public SpriteRenderer launchSprite;
	public Animator launchSpriteAnimator;

	public Transform laserParent;
	
	[Range(0,20)]
	public float launchTime;
	[Range(0,30)]
	public float laserCD;

	[Range(0,10)]
	public float laserSize;

	[Range(0,50)]
	public int laserRange;
	
	public LayerMask laserTargetLayer;

	/// <summary>
	/// This field is reused: it accumulates seconds during cooldown, then holds the Time.time of
	/// the shot during shotting and finish.
	/// </summary>
	[HideInInspector] public float lastLaser;

	Vector3 laserDirection;
	bool mechInCircuit;
	Vector3 laserTop;
	Vector3 laserBot;

	Animator [] laserAnimatorTab;
	SpriteRenderer [] laserSpriteTab;

	bool _initalized;

	/// <summary>
	/// The state flows cooldown → ready → loading → loaded → shotReady → shotting → finish →
	/// cooldown.
	/// </summary>
	[SerializeField] laserState state = laserState.cooldown;
	enum laserState{
		cooldown,
		ready,
		loading,
		loaded,
		shotReady,
		shotting,
		finish
	}

	MechSoundsManager.Sound _walkSound;
	MechSoundsManager.Sound _laserLaunchSound;
	MechSoundsManager.Sound _laserShotSound;
	MechSoundsManager.Sound _popSound;
	MechSoundsManager.Sound _depopSound;
	MechSoundsManager.Sound walkSound{
		get{
			if(_walkSound == null) {
				_walkSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss3_walk, transform, true);
			}	
			return _walkSound;
		}
	}

	MechSoundsManager.Sound laserLaunchSound{
		get{
			if(_laserLaunchSound == null) {
				_laserLaunchSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss3_laser_launch, transform, true);
			}	
			return _laserLaunchSound;
		}
	}

	MechSoundsManager.Sound laserShotSound{
		get{
			if(_laserShotSound == null) {
				_laserShotSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss3_laser_shot, false);
			}
			return _laserShotSound;
		}
	}

	MechSoundsManager.Sound popSound{
		get{
			if(_popSound == null) {
				_popSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss3_fade_out, false);
			}
			return _popSound;
		}
	}

	MechSoundsManager.Sound depopSound{
		get{
			if(_depopSound == null) {
				_depopSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss3_fade_in, false);
			}
			return _depopSound;
		}
	}

	void Awake () {
		bossBehaviour.OnPop += new BossBehaviour.popDepop(OnBossPop);
		bossBehaviour.OnDepop += new BossBehaviour.popDepop(OnBossDepop);
	}

	// Use this for initialization
	void Start () {
		InitLaser();
		bossBehaviour.mechController.OnPause+=OnPauseEvent;
		bossBehaviour.mechController.OnUnpause+=OnUnpauseEvent;
		bossBehaviour.mechController.OnDeathEvent += OnMechDeath;
		// Both death events reset the laser, so a beam in progress already stops at pre-death.
		bossBehaviour.mechController.OnPreDeathEvent += OnMechDeath;
	}

	void OnDestroy () {
		bossBehaviour.mechController.OnPause-=OnPauseEvent;
		bossBehaviour.mechController.OnUnpause-=OnUnpauseEvent;
		bossBehaviour.mechController.OnDeathEvent -= OnMechDeath;
		bossBehaviour.mechController.OnPreDeathEvent -= OnMechDeath;
	}

	void OnBossPop(){
		popSound.Play(false);
		InitLaser();
		// Resets the cycle so that a boss which reappears starts in cooldown.
		OnMechDeath();
		bossBehaviour.bossAnimator.SetBool("Attack", false);
	}

	void OnBossDepop(){
		depopSound.Play(false);
		laserShotSound.Stop();
		laserLaunchSound.Stop();
		walkSound.Stop();

		for (int i = 0; i < laserSpriteTab.Length; ++i) {
			laserSpriteTab[i].enabled = false;
		}
		launchSprite.enabled = false;
	}

	void OnPauseEvent(){
		if(state == laserState.loaded){
			launchSpriteAnimator.speed = 0;
		}
		else if(state == laserState.shotting){
			for (int i = 0; i < laserAnimatorTab.Length; ++i) {
				laserAnimatorTab[i].speed = 0;
			}
		}	
	}

	void OnUnpauseEvent(){
		if(state == laserState.loaded){
			launchSpriteAnimator.speed = 1;
		}
		else if(state == laserState.shotting){
			for (int i = 0; i < laserAnimatorTab.Length; ++i) {
				laserAnimatorTab[i].speed = 1;
			}
		}
	}

	void InitLaser()
	{
		// The flag makes later calls do nothing, such as the one from OnBossPop, so the segments
		// are built only once, one local unit apart along laserParent.
		if(_initalized){
			return;
		}
		laserAnimatorTab = new Animator[laserRange];
		laserSpriteTab = new SpriteRenderer[laserRange];
		for (int i = 0; i < laserRange; i++) {
			GameObject go = Instantiate(laserSpritePrefab) as GameObject;
			go.transform.parent = laserParent;
			go.transform.localPosition = new Vector3(i,0,0);
			laserAnimatorTab[i] = go.GetComponent<Animator>();
			laserSpriteTab[i] = go.GetComponent<SpriteRenderer>();
			
		}
		_initalized = true;
	}

	void OnMechDeath(){
		// Stops any pending PreShot so it cannot set loaded after the reset.
		StopAllCoroutines();
		lastLaser = 0;
		state = laserState.cooldown;
		if(laserShotSound != null){
			laserShotSound.Stop();
		}
		for (int i = 0; i < laserSpriteTab.Length; ++i) {
			laserSpriteTab[i].enabled = false;
		}
	}

	void FixedUpdate ()
	{
		if (bossBehaviour.mechController.pause) {
			return;
		}
		switch(state)
		{
		
		case laserState.cooldown :
			// Inside FixedUpdate, deltaTime is the fixed step, so this counts seconds of unpaused
			// play.
			lastLaser += Time.deltaTime;
			walkSound.Play(false);
			if(lastLaser > laserCD)
			{
				state = laserState.ready;
				lastLaser = 0;
			}
			break;
			
		case laserState.ready :
			// Fires only when the boss sees the mech and neither of them is inside a circuit.
			if (bossBehaviour.inFOV && !bossBehaviour.mechController.inCircuit && !bossBehaviour.inCircuit) {
				walkSound.Stop();
				laserShotSound.Play(true);
				state = laserState.loading;
			}
			break;
			
		case laserState.loading :
			// PreShot sets loaded before its first yield, so this case starts only one coroutine
			// per shot.
			StartCoroutine(PreShot());
			break;
			
		case laserState.shotReady :
			walkSound.Play(false);
			Shot();
			state = laserState.shotting;
			lastLaser = Time.time;
			break;
			
		case laserState.shotting :
			// The beam is lethal for 0.2 s after the shot. If either ray hits a target layer
			// within laserRange, the mech is killed and the beam ends early.
			if(lastLaser + 0.2f < Time.time)
				state = laserState.finish;
			
			Transform launchTransform = launchSprite.transform;
			Ray ray = new Ray(launchTransform.position + laserTop, laserDirection);
			Ray ray2 = new Ray(launchTransform.position + laserBot, laserDirection);
			if (Physics.Raycast(ray, laserRange, laserTargetLayer) || Physics.Raycast(ray2, laserRange, laserTargetLayer))
			{
				bossBehaviour.mechController.Kill();
				state = laserState.finish;
			}
			break;
		
		case laserState.finish :
			// The dodge is counted once per shot, because the same 0.25 s test moves the state to
			// cooldown on this same tick.
			if(lastLaser + 0.25f < Time.time && !bossBehaviour.mechController.dead)
				SteamManager.Instance.StatsAndAchievements.dodged_boss_atk_count++;
			SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
			if(lastLaser + 0.25f < Time.time)
			{
				for (int i = 0; i < laserSpriteTab.Length; i++) {
					laserSpriteTab[i].enabled = false;
				}
				lastLaser = 0;
				bossBehaviour.bossAnimator.SetBool("Attack", false);
				state = laserState.cooldown;
			}
			break;
		}
	}

	public void ShotReady(){
		if(state == laserState.loaded)
		{
			launchSprite.enabled = false;
			state = laserState.shotReady;
		}
	}

	IEnumerator PreShot(){
		// Direction from the boss, with its z dropped, to the mech.
		laserDirection = ((bossBehaviour.mechController.transform.position  - ( transform.position - new Vector3 (0, 0, transform.position.z))).normalized);

		// The laser object is aimed by its right axis. When firing leftward it is turned 180°
		// about z instead, and only the z rotation is kept.
		if(laserDirection.x > 0)
		{
			laser.transform.right = laserDirection;
			laser.transform.localEulerAngles = new Vector3(0,0,laser.transform.localEulerAngles.z);
		}
		else{
			laser.transform.right = -laserDirection;
			laser.transform.localEulerAngles = new Vector3(0,0,(laser.transform.localEulerAngles.z + 180) % 360);
		}

		// The two rays start laserSize above and below the launch point. Setting z to minus the
		// launch sprite's z puts both ray origins at z = 0.
		laserTop =  transform.up * laserSize;
		laserBot = - (transform.up * laserSize);

		laserTop.z = -launchSprite.transform.position.z;
		laserBot.z = -launchSprite.transform.position.z;


		bossBehaviour.bossAnimator.SetBool("Attack", true);
		launchSprite.enabled = true;
		launchSpriteAnimator.SetTrigger("StartFocus");

		
		state = laserState.loaded;
		for (int i = 0; i < laserSpriteTab.Length; ++i) {
			laserSpriteTab[i].enabled = true;
		}
		yield return new WaitForSeconds(1);
	}

	void Shot()
	{
		for (int i = 0; i < laserAnimatorTab.Length; i++) {
			laserSpriteTab[i].enabled = true;
			laserAnimatorTab[i].SetTrigger("Laser");
		}
	}
	
}
