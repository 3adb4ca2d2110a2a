/*
 * Per-frame velocity control for the mech's rigidbody, chosen by movement state. Start fills a
 * table with one update per state, and UpdateMoves runs the entry for mechState with the
 * horizontal axis. Grounded states accelerate or drag along x, while air, wall and bar states use
 * reduced control plus an optional downward push, and each ends in clampVelocity. Setting
 * mechState switches the looping state sound and, for wall, records the wall side, while
 * moveEnabled freezes the body.
 */
using UnityEngine;


public class MoveController : MechMonoBehaviour
{
    #region Main varaible 

    public float accelerationSpeed = 0.2f;
    public float inAirControlReduction = 0.5f;
    public float moveSpeed = 10f;
    public float idleDrag = 1;
    public float basefallMaxSpeed = 10;
    public float fallControlBonus = 5f;
    public float fallControlAcceleration = 0.2f;
    public bool isRight = true;
    public State _mechState;
    MoveSounds moveSounds;
    /// <summary>
    /// Speed cap read by every acceleration and by the clamp; Start copies moveSpeed into it.
    /// </summary>
    public float currentMoveSpeed;
    public float moveSpeedOffset;
    public float moveSpeedOffsetAbs;
    public float treadMillForce;
    public BarrelSimpleScript lastBarrel;
    private Rigidbody __rigidbody;
    private Rigidbody _rigidbody {
        get {
            if(__rigidbody == null) {
                __rigidbody = GetComponent<Rigidbody>();
            }
            return __rigidbody;
        }
    }

    private bool _moveEnabled = true;
    /// <summary>
    /// One slot per state before COUNT, filled in Start; none has no slot, so UpdateMoves must not
    /// run while mechState is none.
    /// </summary>
    private moveUpdate[] moveUpdates = new moveUpdate[(int) State.COUNT];

    public State mechState {
        get {
            return _mechState;
        }
        set {
            // Acts only on a real change, so setting the same state again does not restart its
            // sound.
            if(_mechState != value) {

                // When the right collider reports a collision the wall counts as being on the
                // right, otherwise on the left.
                if(value == State.wall) {
                    if(mechController.rightCollider.isCollision()) {
                        mechController.jumpController.wallIsRight = true;
                    }
                    else {
                        mechController.jumpController.wallIsRight = false;
                    }
                }
                // Needs moveSounds, which Awake creates before any state change.
                moveSounds.PlaySound(value);
                _mechState = value;
            }
        }
    }

    public float fallMaxSpeed {
        get {
            // Holding down raises the cap, e.g. base 10 plus bonus 5 gives 15.
            return basefallMaxSpeed + ((mechController.vAxis < 0) ? fallControlBonus : 0.0f);
        }
    }

    public bool moveEnabled {
        get {
            return _moveEnabled;
        }
        set {
            // Disabling zeroes velocity and turns gravity off so the body holds still; enabling
            // only turns gravity back on.
            if(!value) {
                _rigidbody.velocity = Vector3.zero;
            }
            _moveEnabled = value;
            _rigidbody.useGravity = value;
        }
    }

    public enum State {
        idle, run, slip,
        jump, fall, jump2,
        wall, bar,
        COUNT,
        none
    }

    [System.Serializable]
    private delegate void moveUpdate(float h);
    #endregion

    //overrided fucntion

    #region Override 
    protected override void Awake() {
        base.Awake();
        // Its constructor registers the looping sounds with MechSoundsManager.Instance.
        moveSounds = new MoveSounds();
    }

    void Start() {
        moveUpdates[(int) State.idle] = idleMoveUpdate;
        moveUpdates[(int) State.run] = runMoveUpdate;
        moveUpdates[(int) State.slip] = slipMoveUpdate;
        moveUpdates[(int) State.jump] = jumpMoveUpdate;
        moveUpdates[(int) State.fall] = fallMoveUpdate;
        moveUpdates[(int) State.jump2] = jumpMoveUpdate;
        moveUpdates[(int) State.wall] = wallMoveUpdate;
        moveUpdates[(int) State.bar] = barMoveUpdate;
        mechController.OnPreDeathEvent += OnDeath;
        currentMoveSpeed = moveSpeed;
    }

    void OnDeath() {
        mechState = State.idle;
        _rigidbody.velocity = Vector3.zero;
        // Needed because setting idle does nothing when the state is already idle; otherwise idle,
        // which has no sound, already stops the others.
        moveSounds.Stop();
    }


    public void UpdateMoves(float hAxis) {
        if(!_moveEnabled) {
            return;
        }
        moveUpdates[(int) mechState].Invoke(hAxis);
    }
    #endregion

    //called function

    #region Call 

    void clampVelocity() {
        // X is clamped to a window shifted by moveSpeedOffset and treadMillForce and narrowed on
        // both sides by moveSpeedOffsetAbs: speed 10, treadmill 2 and abs 1 give -7 to 11. Rising
        // y is scaled by jumpDrag on each call. Falling y is capped at fallMaxSpeed plus any
        // excess of currentMoveSpeed over moveSpeed, e.g. 10 + (12 - 10) gives -12.
        rigidbody.velocity = new Vector3(Mathf.Clamp(_rigidbody.velocity.x, -currentMoveSpeed + moveSpeedOffset + treadMillForce + moveSpeedOffsetAbs, currentMoveSpeed + moveSpeedOffset + treadMillForce - moveSpeedOffsetAbs), (_rigidbody.velocity.y > 0) ? (_rigidbody.velocity.y * mechController.jumpController.jumpDrag) : Mathf.Clamp(_rigidbody.velocity.y, -(fallMaxSpeed + (currentMoveSpeed - moveSpeed)), 0));
    }


    void UpdateGroundedMovement(float h) {
        if(h == 0) {
            // With no input, x decays by idleDrag and gains the treadmill force; both branches
            // zero z.
            rigidbody.velocity = new Vector3(rigidbody.velocity.x * idleDrag + treadMillForce, rigidbody.velocity.y, 0);
        }
        else {
            // Only the sign of h counts: each call adds (currentMoveSpeed + moveSpeedOffset) *
            // accelerationSpeed, e.g. 10 * 0.2 = 2.
            rigidbody.velocity = new Vector3(rigidbody.velocity.x + ((h > 0) ? 1 : -1) * ((currentMoveSpeed + moveSpeedOffset) * accelerationSpeed), rigidbody.velocity.y, 0);
        }
        clampVelocity();
    }

    void UpdateAirMovement(float h, float v) {
        if(h != 0) {
            // With stopDirChange set, input only adds speed in the direction already moving, and
            // adds nothing when x speed is zero.
            if(!mechController.jumpController.stopDirChange || (mechController.jumpController.stopDirChange && ((rigidbody.velocity.x > 0 && h > 0) || (rigidbody.velocity.x < 0 && h < 0)))) { 
                // Scaled by inAirControlReduction, e.g. 2 * 0.5 = 1 per call.
                rigidbody.velocity = new Vector3(rigidbody.velocity.x + ((h > 0) ? 1 : -1) * ((currentMoveSpeed + moveSpeedOffset) * accelerationSpeed * inAirControlReduction), rigidbody.velocity.y, 0);
            }
        }
        if(v < 0) {
            // Down input adds fallMaxSpeed * fallControlAcceleration of downward speed, e.g. 15 *
            // 0.2 = 3, before the clamp limits it.
            rigidbody.velocity = new Vector3(rigidbody.velocity.x, rigidbody.velocity.y - fallMaxSpeed * fallControlAcceleration, 0);
        }
        clampVelocity();
    }

    void idleMoveUpdate(float h) {
        UpdateGroundedMovement(h);
    }
    void runMoveUpdate(float h) {
        UpdateGroundedMovement(h);
    }
    void slipMoveUpdate(float h) {
        UpdateGroundedMovement(h);
    }
    void jumpMoveUpdate(float h) {
        UpdateAirMovement(h, mechController.vAxis);
    }

    void fallMoveUpdate(float h) {
        UpdateAirMovement(h, mechController.vAxis);
    }

    void wallMoveUpdate(float h) {
        // Without input the push follows isRight, toward positive x when true; with input it
        // follows the sign of h.
        if(h == 0) {
            rigidbody.velocity = new Vector3(rigidbody.velocity.x - ((isRight) ? -1 : 1) * ((currentMoveSpeed + moveSpeedOffset) * accelerationSpeed * inAirControlReduction), rigidbody.velocity.y, 0);
        }
        else {
            rigidbody.velocity = new Vector3(rigidbody.velocity.x - ((h > 0) ? -1 : 1) * ((currentMoveSpeed + moveSpeedOffset) * accelerationSpeed * inAirControlReduction), rigidbody.velocity.y, 0);
        }
        if(mechController.vAxis < 0) {
            rigidbody.velocity = new Vector3(rigidbody.velocity.x, rigidbody.velocity.y - fallMaxSpeed * fallControlAcceleration, 0);
        }
        clampVelocity();
    }

    /// <summary>
    /// Same pushes and down-input handling as wallMoveUpdate.
    /// </summary>
    void barMoveUpdate(float h) {
        if(h == 0) {
            rigidbody.velocity = new Vector3(rigidbody.velocity.x - ((isRight) ? -1 : 1) * ((currentMoveSpeed + moveSpeedOffset) * accelerationSpeed * inAirControlReduction), rigidbody.velocity.y, 0);
        }
        else {
            rigidbody.velocity = new Vector3(rigidbody.velocity.x - ((h > 0) ? -1 : 1) * ((currentMoveSpeed + moveSpeedOffset) * accelerationSpeed * inAirControlReduction), rigidbody.velocity.y, 0);
        }

        if(mechController.vAxis < 0) {
            rigidbody.velocity = new Vector3(rigidbody.velocity.x, rigidbody.velocity.y - fallMaxSpeed * fallControlAcceleration, 0);
        }
        clampVelocity();
    }
    #endregion

    //subclass

    #region SubClass
    class MoveSounds
    {
        public MechSoundsManager.Sound[] soundTab = new MechSoundsManager.Sound[(int) State.COUNT];

        public MoveSounds() {
            soundTab[(int) State.idle] = null;
            soundTab[(int) State.run] = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_walk, true);
            soundTab[(int) State.slip] = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_slide, true);

            soundTab[(int) State.jump] = null;
            soundTab[(int) State.fall] = null;
            soundTab[(int) State.jump2] = null;

            soundTab[(int) State.wall] = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_slide_wall, true);
            soundTab[(int) State.bar] = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.mech_slide_bar, true);
        }

        /// <summary>
        /// Plays the entry for state and stops every other non-null entry, so a state with no sound
        /// silences them all.
        /// </summary>
        public void PlaySound(State state) {
            for(int i = 0; i < soundTab.Length; i++) {
                if(soundTab[i] != null) {
                    if(i == (int) state) {
                        soundTab[i].Play(false);
                    }
                    else {
                        soundTab[i].Stop();
                    }
                }
            }
        }

        public void Stop() {
            for(int i = 0; i < soundTab.Length; i++) {
                if(soundTab[i] != null) {
                    soundTab[i].Stop();
                }
            }
        }

    }

    #endregion

}
