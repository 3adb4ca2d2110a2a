/*
 * Cannon that captures a hero mech touching its trigger and holds it inside with world gravity
 * switched off. It fires the mech along the barrel's right axis when the player presses a
 * direction or the Xbox Vertical axis, or after a delay when autoRelease is set. A three-state
 * machine drives it: OnTriggerEnter and Begin move Idle to Loaded, and ShotUnit moves Loaded to
 * Recovery. Update, the controlRecovery coroutine or a mech collision then return it to Idle.
 * While Loaded the mech's input delegate is UpdateBarrelControls; after the shot it is
 * UpdateControlsNoInput until recovery clears it.
 */
using UnityEngine;
using System.Collections;

public class BarrelSimpleScript : MonoBehaviour {
    public float shotForce = 15;
    public float speedRecoveryTime = 2;
    public float controlRecoveryTime = 1;
    public float autoReleaseDelay = 0.2f;
    public Animator sprite;
    public bool autoRelease;

    private float beginTime;
    private float recoveryTime = 999;
    enum shotState { Idle, Loaded, Recovery }
    private shotState state;
    private MechController mechController;
    /// <summary>
    /// Mech whose move speed is still being ramped back after a shot; null when no ramp runs.
    /// Another barrel clears it when the same mech enters that barrel.
    /// </summary>
    private MechController shotMech;
    /// <summary>
    /// VkeyReleased and HkeyReleased become true once the axis reads zero while loaded, so an axis
    /// already held on entry does not fire at once.
    /// </summary>
    private bool VkeyReleased;
    private bool HkeyReleased;
    /// <summary>
    /// Time of the last shot; OnTriggerEnter ignores heroes for 0.2 s after it, so the fired mech
    /// is not recaptured on its way out.
    /// </summary>
    private float lastEnd;
    private bool barrelShotReleased;

    /// <summary>
    /// Each sound is created at this transform on first access and then kept in its backing field
    /// below.
    /// </summary>
    private MechSoundsManager.Sound canonIdleSound
    {
        get
        {
            if (_canonIdleSound == null)
            {
                _canonIdleSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.canon_idle, transform, true);
            }
            return _canonIdleSound;
        }
    }
    private MechSoundsManager.Sound canonActiveSound
    {
        get
        {
            if (_canonActiveSound == null)
            {
                _canonActiveSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.canon_active, transform, false);
            }
            return _canonActiveSound;
        }
    }
    private MechSoundsManager.Sound canonShotSound
    {
        get
        {
            if (_canonShotSound == null)
            {
                _canonShotSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.canon_shot, transform, false);
            }
            return _canonShotSound;
        }
    }
    private MechSoundsManager.Sound _canonIdleSound;
    private MechSoundsManager.Sound _canonActiveSound;
    private MechSoundsManager.Sound _canonShotSound;



    void Start() {
        canonIdleSound.pause = false;
    }

    /// <summary>
    /// Ramps the fired mech's current speed from shotForce back to moveSpeed over
    /// speedRecoveryTime. Example: shotForce 15, moveSpeed 5, speedRecoveryTime 2 and recoveryTime
    /// 1 give Lerp(15, 5, 0.5) = 10. If controlRecovery or a collision ends Recovery first,
    /// shotMech is already null and the ramp stops with speed restored.
    /// </summary>
    void Update() {
        if (state == shotState.Recovery && shotMech != null) {
            if (recoveryTime > speedRecoveryTime) {
                shotMech.moveController.currentMoveSpeed = shotMech.moveController.moveSpeed;
                shotMech = null;
                state = shotState.Idle;
            } else {
                shotMech.moveController.currentMoveSpeed = Mathf.Lerp(shotForce, shotMech.moveController.moveSpeed, recoveryTime / speedRecoveryTime);
                recoveryTime += Time.deltaTime;
            }
        }
    }

    private void ShotUnit() {
        if (mechController.dead) {
            return;
        }
        // z is zeroed so the launch velocity has no depth component.
        Vector3 dir = transform.right;
        dir.z = 0;
        mechController.rigidbody.velocity = dir * shotForce;
        mechController.moveController.currentMoveSpeed = shotForce;
        recoveryTime = 0;
        // Starts the 0.2 s re-entry window checked in OnTriggerEnter.
        lastEnd = Time.time;

        // Counts a cannon use in the Steam stats and flags them to be stored.
        SteamManager.Instance.StatsAndAchievements.canon_used_count++;
        SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;

        shotMech = mechController;
        // Undoes Begin's capture: the mech is shown again, leaves the barrel's hierarchy and world
        // gravity returns.
        mechController.mechAnimator.renderer.enabled = true;
        sprite.SetBool("MechIn", false);
        shotMech.transform.parent = null;
        shotMech.transform.rotation = Quaternion.identity;
        Physics.gravity = MechController.gravity;
        canonIdleSound.pause = false;
        canonShotSound.Play(true);
        // Input is blocked during the flight; other barrels still accept this delegate, so a mech
        // can chain from barrel to barrel.
        shotMech.specialInputControls = new MechController.InputControlsDelegate(mechController.UpdateControlsNoInput);
        shotMech.OnMechCollision += RecoverControlsEvent;
        state = shotState.Recovery;
        // Started by name so RecoverControlsEvent can stop it with StopCoroutine(string).
        StartCoroutine("controlRecovery");
    }

    /// <summary>
    /// Death while loaded undoes Begin directly; death during the flight ends recovery as a
    /// collision would. Deaths while Idle do nothing.
    /// </summary>
    private void OnMechDeath () {
        if (state == shotState.Loaded) {
            mechController.transform.parent = null;
            mechController.transform.rotation = Quaternion.identity;
            Physics.gravity = MechController.gravity;
            sprite.SetBool("MechIn", false);
            mechController.mechAnimator.renderer.enabled = true;
            mechController.specialInputControls = null;
            state = shotState.Idle;
            canonIdleSound.pause = false;
            canonIdleSound.Play(false);
            canonActiveSound.Stop();
            canonShotSound.Stop();
        }
        else if (state == shotState.Recovery) {
            RecoverControlsEvent();
        }
    }

    private void Begin() {
        mechController.transform.position = transform.position;
        mechController.rigidbody.velocity = Vector3.zero;
        mechController.transform.parent = transform;
        Physics.gravity = Vector3.zero;
        sprite.SetBool("MechIn", true);
        mechController.mechAnimator.renderer.enabled = false;

        // Removing before adding keeps a single subscription when the same mech enters this barrel
        // again.
        mechController.OnDeathEvent -= OnMechDeath;
        mechController.OnDeathEvent += OnMechDeath;
        canonIdleSound.pause = true;
        canonActiveSound.Play(false);
        // Clearing the axes and the released flags makes the player let go and press again before
        // a shot fires.
        mechController.hAxis = 0;
        mechController.vAxis = 0;
        VkeyReleased = false;
        HkeyReleased = false;
        xboxShotButtonTriggeredReleased = false;
        mechController.specialInputControls = new MechController.InputControlsDelegate(UpdateBarrelControls);
        beginTime = Time.time;
        state = shotState.Loaded;
    }

    /// <summary>
    /// Ends the flight early on collision: it stops the timed recovery, removes this handler and
    /// restores full speed. The delegate check leaves input alone if another mechanic has already
    /// installed its own handler.
    /// </summary>
    private void RecoverControlsEvent() {
        StopCoroutine("controlRecovery");
        mechController.OnMechCollision -= RecoverControlsEvent;
        if (mechController.specialInputControls == mechController.UpdateControlsNoInput) {
            mechController.specialInputControls = null;
        }
        if (shotMech != null) {
            shotMech.moveController.currentMoveSpeed = shotMech.moveController.moveSpeed;
            shotMech = null;
            state = shotState.Idle;
        }
    }

    /// <summary>
    /// Waits controlRecoveryTime in fixed-update steps, then repeats RecoverControlsEvent's cleanup
    /// unless Recovery already ended. With controlRecoveryTime 1 and speedRecoveryTime 2 this runs
    /// first and snaps speed to moveSpeed at 1 s.
    /// </summary>
    private IEnumerator controlRecovery() {
        float time = Time.time;
        while (time + controlRecoveryTime > Time.time) {
            yield return new WaitForFixedUpdate();
        }
        if (state == shotState.Recovery) {
            mechController.OnMechCollision -= RecoverControlsEvent;
            if (mechController.specialInputControls == mechController.UpdateControlsNoInput) {
                mechController.specialInputControls = null;
            }
            if (shotMech != null) {
                shotMech.moveController.currentMoveSpeed = shotMech.moveController.moveSpeed;
                shotMech = null;
            }

            state = shotState.Idle;
        }
    }

    bool xboxShotButtonTriggered;
    bool xboxShotButtonTriggeredReleased;
    /// <summary>
    /// Input handler while loaded. It pins the mech in the idle move state and fires once the
    /// autoRelease delay passes, when an axis turns nonzero after reading zero, or on a fresh
    /// positive Xbox Vertical press.
    /// </summary>
    private void UpdateBarrelControls () {
        if (mechController != null) {
            float hAxis = mechController.hAxis;
            float vAxis = mechController.GetCompleteYAxis();
            
            mechController.moveController.mechState = MoveController.State.idle;

            xboxShotButtonTriggered = false;
            // The joystick axis must read zero once before a positive value counts, so a stick
            // already pushed on entry does not fire.
            if (Input.GetJoystickNames().Length > 0 && Input.GetAxis("Xbox Vertical") == 0) {
                xboxShotButtonTriggeredReleased = true;
            }
            else if(xboxShotButtonTriggeredReleased && Input.GetJoystickNames().Length > 0 && Input.GetAxis("Xbox Vertical") > 0) {
                xboxShotButtonTriggered = true;
            }

            if (vAxis == 0) {
                VkeyReleased = true;
            }
            if (hAxis == 0) {
                HkeyReleased = true;
            }
            if ((autoRelease && Time.time - beginTime > autoReleaseDelay)
                || ((vAxis != 0 && VkeyReleased) || (hAxis != 0 && HkeyReleased)
                || xboxShotButtonTriggered)
                ) {
                ShotUnit();
            }
        }
    }

    /// <summary>
    /// Captures a living hero that has no special handler, or only the no-input one left by a shot,
    /// and is outside this barrel's 0.2 s post-shot window.
    /// </summary>
    void OnTriggerEnter (Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController newMechController = collider.GetComponent<MechController>();
            if (newMechController != null && !newMechController.dead &&
                (newMechController.specialInputControls == null || newMechController.specialInputControls == newMechController.UpdateControlsNoInput) &&
                lastEnd + 0.2f < Time.time) {
                mechController = newMechController;

                // Clears the previous barrel's shotMech so that barrel no longer drives this
                // mech's speed.
                if (mechController.moveController.lastBarrel != null && mechController.moveController.lastBarrel != this) {
                    mechController.moveController.lastBarrel.shotMech = null;
                }
                mechController.moveController.lastBarrel = this;
                Begin();
            }
        }
    }
}
