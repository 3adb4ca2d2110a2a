/*
 * Shock ability for the boss: it charges, speeds up, then releases a blast that kills the mech if
 * a ray toward it hits targetLayer within explosionRange. FixedUpdate advances cooldown, ready,
 * preboost, boost, preshock and shock. The focus and finish states have no step of their own and
 * wait for the public StartBlinking and EndShock. speedBoost is added to moveSpeedBase on entering
 * boost and removed at the shock step. Sounds, the sprite and screen shake follow each stage, and
 * mech death, pop and depop all return the cycle to cooldown.
 */
using Assets.Scripts;
using UnityEngine;

public class BossCapaShock : BossCapa {
    #region enums
    enum shockState {
        cooldown, //0
        ready, //1
        preboost,//2
        boost,//3
        focus,//4
        preshock,//5
        shock,
        finish//7
    }
    #endregion

    public BossBehaviour bossBehaviour;
    public SpriteRenderer sprite;
    public Animator shockAnimator;
    public LayerMask targetLayer;
    public float explosionRange = 5f;
    [Range(0F,20F)]
    public float speedBoost;
    [Range(0F, 20F)]
    public float waitShockTime;
    [Range(0F, 20F)]
    public float SB_LaunchTime;
    [Range(0F, 20F)]
    public float shockBlinkingTime;
    [Range(0F, 30F)]
    public float cooldown;
    /**
     * Time until last attack
     */
    public float lastLaunch;

    public ShakeEffect.shakeOptions shakePreshock;
    public ShakeEffect.shakeOptions shakeShock;


    shockState state;
    /// <summary>
    /// Per-stage timers, reset on entering preboost, boost and preshock respectively.
    /// </summary>
    public float currentSB_LaunchTime;
    public float currentwaitShockTime;
    public float currentshockBlinkingTime;

    #region sounds
    MechSoundsManager.Sound _walkSound;
    MechSoundsManager.Sound _preBoostSound;
    MechSoundsManager.Sound _boostSpeedSound;
    MechSoundsManager.Sound _preShockSound;
    MechSoundsManager.Sound _shockSound;
    MechSoundsManager.Sound _popSound;
    MechSoundsManager.Sound _depopSound;
    private MechSoundsManager.Sound walkSound {
        get {
            if(_walkSound == null) {
                _walkSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss1_walk, transform, true);
            }
            return _walkSound;
        }
    }
    private MechSoundsManager.Sound preBoostSound {
        get {
            if (_preBoostSound == null) {
                _preBoostSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss1_preboost_speed, transform, true);
            }
            return _preBoostSound;
        }
    }
    private MechSoundsManager.Sound boostSpeedSound {
        get {
            if (_boostSpeedSound == null) {
                _boostSpeedSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss1_boost_speed, transform, true);
            }
            return _boostSpeedSound;
        }
    }
    private MechSoundsManager.Sound preShockSound {
        get {
            if (_preShockSound == null) {
                _preShockSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.boss1_pre_shock, transform, true);
            }
            return _preShockSound;
        }
    }
    private MechSoundsManager.Sound shockSound {
        get {
            if (_shockSound == null) {
                _shockSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss1_shock, false);
            }
            return _shockSound;
        }
    }
    private MechSoundsManager.Sound popSound {
        get {
            if (_popSound == null) {
                _popSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss1_fade_out, false);
            }
            return _popSound;
        }
    }
    private MechSoundsManager.Sound depopSound {
        get {
            if (_depopSound == null) {
                _depopSound = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss1_fade_in, false);
            }
            return _depopSound;
        }
    }
    #endregion

    void Awake() {
        bossBehaviour.OnPop += onBossPop;
        bossBehaviour.OnDepop += onBossDepop;
    }

    /// <summary>
    /// Hooking OnPop to OnMechDeath resets the state, sounds and animator each time the boss
    /// appears.
    /// </summary>
    void Start() {
        bossBehaviour.mechController.OnDeathEvent += OnMechDeath;
        bossBehaviour.OnPop += OnMechDeath;
        bossBehaviour.mechController.OnPause += OnPauseEvent;
        bossBehaviour.mechController.OnUnpause += OnUnpauseEvent;

        lastLaunch = 0;
    }

    void OnDestroy() {
        bossBehaviour.mechController.OnDeathEvent -= OnMechDeath;
        bossBehaviour.mechController.OnPause -= OnPauseEvent;
        bossBehaviour.mechController.OnUnpause -= OnUnpauseEvent;
    }

    void onBossPop() {
        popSound.Play();
        state = shockState.cooldown;
    }

    void onBossDepop() {
        depopSound.Play();
        // Only boost, focus, preshock and shock carry the added speed. It is added when leaving
        // preboost and removed in the shock step, which moves to finish within that same step.
        if (state > shockState.preboost && state < shockState.finish)
            bossBehaviour.moveSpeedBase -= speedBoost;
        state = shockState.cooldown;
        sprite.enabled = false;
        ShakeEffect.StopShake();
        walkSound.Stop();
        preBoostSound.Stop();
        boostSpeedSound.Stop();
        preShockSound.Stop();
        shockSound.Stop();
    }

    void OnPauseEvent() {
    }

    void OnUnpauseEvent() {
    }

    /// <summary>
    /// Does not subtract speedBoost; BossBehaviour's own death handler restores moveSpeedBase to
    /// its start value.
    /// </summary>
    void OnMechDeath() {
        lastLaunch = 0;
        state = shockState.cooldown;
        bossBehaviour.bossAnimator.SetTrigger("Reset");
        sprite.enabled = false;
        walkSound.Stop();
        preBoostSound.Stop();
        boostSpeedSound.Stop();
        preShockSound.Stop();
        shockSound.Stop();
        StopAllCoroutines();
        ShakeEffect.StopShake();

    }

    /// <summary>
    /// Killing event here
    /// </summary>
    void FixedUpdate() {
        if (bossBehaviour.mechController.pause)
            return;

        switch (state) {
            case shockState.cooldown:
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this counts like
                // the other timers.
                lastLaunch += Time.deltaTime;
                walkSound.Play();
                if (lastLaunch > cooldown) {
                    lastLaunch = 0;
                    state = shockState.ready;
                }
                break;
            case shockState.ready:
                // Ready lasts a single step: it starts the pre-acceleration animation and moves
                // on.
                bossBehaviour.bossAnimator.SetTrigger("PreAcceleration");
                currentSB_LaunchTime = 0;
                state = shockState.preboost;

                walkSound.StopFade();
                preBoostSound.Play(true);
                break;
            case shockState.preboost:
                if (currentSB_LaunchTime < SB_LaunchTime) {
                    currentSB_LaunchTime += Time.fixedDeltaTime;
                }
                else {
                    state = shockState.boost;
                    bossBehaviour.bossAnimator.SetTrigger("Acceleration");
                    bossBehaviour.moveSpeedBase += speedBoost;
                    currentwaitShockTime = 0;

                    preBoostSound.StopFade();
                    boostSpeedSound.Play(true);
                }
                break;
            case shockState.boost:
                if (currentwaitShockTime < waitShockTime) {
                    currentwaitShockTime += Time.fixedDeltaTime;
                }
                else {
                    // Enters focus, which nothing in FixedUpdate advances; only StartBlinking
                    // moves on from it.
                    sprite.enabled = true;
                    boostSpeedSound.StopFade(1.5f);
                    shockAnimator.SetTrigger("Focus");
                    state = shockState.focus;
                }
                break;
            case shockState.preshock:
                if (currentshockBlinkingTime < shockBlinkingTime) {
                    currentshockBlinkingTime += Time.fixedDeltaTime;
                }
                else {
                    state = shockState.shock;
                    preBoostSound.StopFade();
                }
                break;
            case shockState.shock:
                bossBehaviour.bossAnimator.SetTrigger("Acceleration");
                sprite.enabled = true;
                preShockSound.StopFade();
                shockSound.Play(true);
                shockAnimator.SetTrigger("Explosion");
                bossBehaviour.moveSpeedBase -= speedBoost;
                // The ray runs from the boss toward the mech up to explosionRange, and a hit on
                // any targetLayer collider kills the mech. A miss counts as a dodge in the stored
                // stats and shakes the screen.
                if (Physics.Raycast(new Ray(transform.position, (bossBehaviour.mechController.transform.position - transform.position)), explosionRange, targetLayer)) {
                    bossBehaviour.mechController.Kill();
                }
                else {
                    SteamManager.Instance.StatsAndAchievements.dodged_boss_atk_count++;
                    SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;

                    ShakeEffect.StartShake(shakeShock);
                }
                // Finish has no step of its own and stays put until EndShock resets to cooldown.
                state = shockState.finish;
                break;
            case shockState.finish:
                break;
        }
    }

    /// <summary>
    /// Acts only in focus. The shake lasts shockBlinkingTime, matching the preshock wait that
    /// follows.
    /// </summary>
    public void StartBlinking() {
        if (state == shockState.focus) {
            sprite.enabled = false;
            bossBehaviour.bossAnimator.SetTrigger("Blinking");
            ShakeEffect.StartShake(shakePreshock.setTime(shockBlinkingTime));
            state = shockState.preshock;
            boostSpeedSound.Stop();
            preShockSound.Play(true);
            currentshockBlinkingTime = 0;
        }
    }

    /// <summary>
    /// Acts only after the shock has fired, returning the ability to cooldown with the timer
    /// restarted.
    /// </summary>
    public void EndShock() {
        if (state == shockState.finish) {
            sprite.enabled = false;
            bossBehaviour.bossAnimator.SetTrigger("Reset");
            lastLaunch = 0;
            state = shockState.cooldown;
        }
    }
}
