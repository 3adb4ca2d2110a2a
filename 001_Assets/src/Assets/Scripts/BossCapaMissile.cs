/*
 * Missile ability for the boss, driven by a FixedUpdate state machine that fires bursts of
 * missiles at the mech. Cooldown counts up to missileCD. Ready waits until the boss is inside the
 * widened view and farther than minimalRange from the mech. Launching aims the canon at the mech
 * for launchTime seconds. Shooting spawns nbMissiles copies spaced by missleIntervalTime, then
 * finish returns to cooldown. BossBehaviour's pop and depop events drive the sounds, and mech
 * death and pop both reset the cycle.
 */
using Assets.Scripts;
using UnityEngine;

public class BossCapaMissile : BossCapa {
enum missileState {
    cooldown,
    ready,
    launching,
    launched,
    shooting,
    finish
}
public BossBehaviour bossBehaviour;
public GameObject missile;
public GameObject canon;
public int nbMissiles;
[Range(0F,20F)]
public float launchTime;
[Range(0F, 30F)]
public float missileCD;
/**
 * Time until last attack
 */
[HideInInspector]
public float lastLaunch;
/// <summary>
/// Seconds spent aiming in launching; lastMissileTime counts down to the next shot;
/// nbMissilesLaunched counts shots in the current burst.
/// </summary>
private float currentLaunchingTime;
private int nbMissilesLaunched;
private float lastMissileTime;
private missileState state;

public float minimalRange = 5f;
public float missleIntervalTime = 0.3f;

#region sounds
MechSoundsManager.Sound _walkSound;
MechSoundsManager.Sound _missileShotSound;
MechSoundsManager.Sound _popSound;
MechSoundsManager.Sound _depopSound;
private MechSoundsManager.Sound walkSound {
    get {
        if (_walkSound == null) {
            _walkSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss2_walk, transform, true);
        }
        return _walkSound;
    }
}
private MechSoundsManager.Sound missileShotSound {
    get {
        if (_missileShotSound == null) {
            _missileShotSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss2_missile_shot, transform, false);
        }
        return _missileShotSound;
    }
}
private MechSoundsManager.Sound popSound {
    get {
        if (_popSound == null) {
            _popSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss2_fade_out, transform, false);
        }
        return _popSound;
    }
}
private MechSoundsManager.Sound depopSound {
    get {
        if (_depopSound == null) {
            _depopSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss2_fade_in, transform, false);
        }
        return _depopSound;
    }
}
#endregion

void Awake () {
    bossBehaviour.OnPop += OnBossPop;
    bossBehaviour.OnDepop += OnBossDepop;
}

/// <summary>
/// Removing before adding keeps one subscription each, even though Start runs both from OnEnable
/// and from Unity on the first enable. Hooking OnPop to OnMechDeath restarts the cooldown every
/// time the boss appears.
/// </summary>
void Start () {
    bossBehaviour.mechController.OnDeathEvent -= OnMechDeath;
    bossBehaviour.OnPop -= OnMechDeath;
    bossBehaviour.mechController.OnDeathEvent += OnMechDeath;
    bossBehaviour.OnPop += OnMechDeath;
    lastLaunch = 0f;
}

void OnBossPop () {
    popSound.Play();
    walkSound.Play();
}

void OnBossDepop () {
    depopSound.Play();
    walkSound.Stop();
}

void OnEnable() {
    Start();
}

void OnMechDeath()
{
    lastLaunch = 0;
    state = missileState.cooldown;
        bossBehaviour.bossAnimator.SetBool("Attack", false);
    walkSound.Stop();
}

/// <summary>
/// Killing event here
/// </summary>
void FixedUpdate () {
    if (bossBehaviour.mechController.pause)
        return;

    switch (state) {
        case missileState.cooldown:
            lastLaunch += Time.fixedDeltaTime;
            walkSound.Play();
            if (lastLaunch > missileCD) {
                state = missileState.ready;
                lastLaunch = 0;
            }
            break;
        case missileState.ready:
            if (bossBehaviour.inFOV && (bossBehaviour.mechController.transform.position - transform.position).magnitude > minimalRange) {
                bossBehaviour.bossAnimator.SetBool("Attack", true);
                currentLaunchingTime = 0;
                state = missileState.launching;
            }
            break;
        case missileState.launching:
            currentLaunchingTime += Time.fixedDeltaTime;
            // Setting right points the canon's local x axis at the mech on every step of the
            // wind-up.
            canon.transform.right = bossBehaviour.mechController.transform.position - canon.transform.position;
            if (currentLaunchingTime > launchTime) {
                bossBehaviour.bossAnimator.SetBool("Attack", false);
                state = missileState.shooting;
                missileShotSound.Play(true);
                nbMissilesLaunched = 0;
                lastMissileTime = 0;
            }
            break;
        case missileState.shooting:
            // lastMissileTime was zeroed on entering shooting, so the first missile fires at once.
            // With 3 missiles and a 0.3 s interval, the rest follow roughly 0.3 s apart, plus one
            // fixed step each for the countdown.
            if (lastMissileTime <= 0f) {
                GameObject missileCopy = Instantiate(missile, canon.transform.position, missile.transform.rotation) as GameObject;
                MissileBehaviour missileB = missileCopy.GetComponent<MissileBehaviour>();

                if (missileCopy == null) {
                    Destroy(missileCopy);
                }
                else {
                    // The missile takes the canon's z rotation, so it leaves in the aimed
                    // direction.
                    missileB.transform.localEulerAngles = new Vector3(0, 0, canon.transform.localEulerAngles.z);
                    missileB.Init(bossBehaviour.mechController);
                }
                lastMissileTime = missleIntervalTime;
                nbMissilesLaunched++;
                if (nbMissilesLaunched == nbMissiles) {
                    state = missileState.finish;
                }
            }
            else {
                lastMissileTime -= Time.fixedDeltaTime;
            }
            break;
        case missileState.finish:
            state = missileState.cooldown;
            lastLaunch = 0;
            break;
    }
}

/// <summary>
/// Returns the angle in degrees, from 0 to 360, of a unit vector in the XY plane; the input must be
/// normalized for Acos and Asin. For example, (0, 1) gives 180 - 90 = 90, and (0.7071, -0.7071)
/// gives 360 - 45 = 315.
/// </summary>
float getAngle (Vector3 a) {
    if (a.x > 0) {
        if (a.y > 0) {
            return Mathf.Rad2Deg * Mathf.Acos (a.x);
        }
        else {
            return 360 - Mathf.Rad2Deg * Mathf.Asin (-a.y);
        }
    }
    else {
        if (a.y > 0) {
            return 180 - Mathf.Rad2Deg * Mathf.Acos (-a.x);
        }
        else {
            return 180 + Mathf.Rad2Deg * Mathf.Asin (-a.y);
        }
    }
}
}
