/*
 * Pole a mech can grab and slide down. OnTriggerEnter captures the mech through BeginBar, which
 * parents it to the pole, zeroes world gravity and installs UpdateBarControls as its input.
 * FixedUpdate then applies a reduced gravity force by hand and caps the fall. Meanwhile the input
 * handler lets the player switch sides, wall-jump off or slide faster. EndBar undoes the capture
 * on trigger exit, on a jump and on death.
 */
using UnityEngine;

public class FireFighterBar : MonoBehaviour {
    public GameObject sourceSpritePrefab;
    public GameObject barSpritePrefab;

    public SpriteRenderer sourceTopSprite;
    public SpriteRenderer sourceBotSprite;
    public SpriteRenderer barSprite;

    public float size = 1;                  // Size
    public float lenght = 3;                // Lenght
    public float grabDistanceToBar = 0.5f;
    public float friction = 0.5f;
    public float maxFallSpeed = 10f;
    
    private MechController currentMech;

    void OnMechDeath () {
        if (currentMech != null) {
            EndBar();
            currentMech = null;
        }
    }

    void FixedUpdate () {
        if (currentMech != null && !currentMech.pause && !currentMech.isGrounded()) {
            // Physics.gravity is zero while on the bar, so a fraction of normal gravity is added
            // as a force here. Rising speed is damped by jumpDrag, falling speed is clamped to
            // fallMaxSpeed, and horizontal speed is zeroed.
            currentMech.rigidbody.AddForce(MechController.gravity * friction);
            currentMech.rigidbody.velocity = new Vector3(0, currentMech.rigidbody.velocity.y > 0 ? currentMech.rigidbody.velocity.y * currentMech.jumpController.jumpDrag : Mathf.Clamp(currentMech.rigidbody.velocity.y, -currentMech.moveController.fallMaxSpeed, 0), 0);
        }
    }

    private void UpdateBarControls () {
        if (currentMech != null) {
            // On the ground the mech's default controls run instead.
            if (currentMech.isGrounded()) {
                currentMech.ForceUpdateDefaultControls();
            }
            else {
                float hAxis = currentMech.hAxis;
                float vAxis = currentMech.vAxis;
                // isRight true always goes with the mech at -grabDistanceToBar, the same pairing
                // BeginBar uses. Pressing left sets that pair and pressing right sets the opposite
                // one.
                if (hAxis < 0) {
                    currentMech.moveController.isRight = true;
                    currentMech.transform.localPosition = new Vector3(-grabDistanceToBar, currentMech.transform.localPosition.y, 0);
                }
                else if (hAxis > 0) {
                    currentMech.moveController.isRight = false;
                    currentMech.transform.localPosition = new Vector3(grabDistanceToBar, currentMech.transform.localPosition.y, 0);
                }

                // Pressing up wall-jumps off the pole with the wall side taken from isRight.
                // EndBar then releases the mech, and hAxis becomes 1 when isRight, otherwise -1.
                if (vAxis > 0) {
                    currentMech.jumpController.wallIsRight = currentMech.moveController.isRight;
                    currentMech.jumpController.WallJump();
                    EndBar();
                    currentMech.hAxis = currentMech.moveController.isRight ? 1 : -1;
                    currentMech.UpdateSprite();
                    currentMech = null;
                    return;
                }
                else if (vAxis < 0) {
                    // Pressing down adds fallMaxSpeed times fallControlAcceleration to the
                    // downward speed on each call.
                    currentMech.rigidbody.velocity = new Vector3(currentMech.rigidbody.velocity.x, currentMech.rigidbody.velocity.y - currentMech.moveController.fallMaxSpeed * currentMech.moveController.fallControlAcceleration, 0);
                }

                currentMech.moveController.mechState = MoveController.State.bar;
                currentMech.UpdateSprite();
            }
        }
    }

    private void BeginBar () {
        // Refuses a mech already under another mechanic's handler; only no handler or the no-input
        // handler left by a barrel shot is accepted.
        if (currentMech.specialInputControls != null && currentMech.specialInputControls != currentMech.UpdateControlsNoInput) {
            currentMech = null;
            return;
        }

        currentMech.transform.parent = transform;
        // An airborne mech keeps only its vertical speed.
        if (!currentMech.isGrounded()) {
            currentMech.rigidbody.velocity = new Vector3(0, currentMech.rigidbody.velocity.y, 0);
        }
        Physics.gravity = Vector3.zero;
        currentMech.mechAnimator.SetBool("OnBar", true);
        currentMech.hAxis = 0;
        currentMech.transform.rotation = transform.rotation;
        currentMech.specialInputControls = new MechController.InputControlsDelegate(UpdateBarControls);
        // The pre-death hook lets the bar release the mech and restore gravity when it dies.
        currentMech.OnPreDeathEvent += OnMechDeath;
        currentMech.transform.localPosition = new Vector3(currentMech.moveController.isRight ? -grabDistanceToBar : grabDistanceToBar, currentMech.transform.localPosition.y, 0);

        SteamManager.Instance.StatsAndAchievements.slide_count++;
        SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
    }

    private void EndBar () {
        // Reads currentMech, so every exit path calls it before nulling currentMech.
        currentMech.transform.rotation = Quaternion.identity;
        currentMech.transform.parent = null;
        currentMech.specialInputControls = null;
        currentMech.OnPreDeathEvent -= OnMechDeath;
        currentMech.mechAnimator.SetBool("OnBar", false);
        Physics.gravity = MechController.gravity;
    }

    void OnTriggerEnter (Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController newMechController = collider.GetComponent<MechController>();
            if (newMechController != null) {
                currentMech = newMechController;
                BeginBar();
            }
        }
    }

    void OnTriggerExit (Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController unbarredMechController = collider.GetComponent<MechController>();
            if (unbarredMechController == currentMech) {
                EndBar();
                currentMech = null;
            }
        }
    }
}
