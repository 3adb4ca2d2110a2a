/*
 * Swinging vine a hero mech can grab. OnTriggerEnter and BeginLiane attach the mech as a child
 * with its gravity off and install UpdateLianeControls as its input. Update then swings this
 * transform back and forth, paced by speedCurve, and pulls the mech toward the grab point.
 * Pressing up, autoRelease, leaving the trigger or dying calls EndLiane, which restores the mech
 * and seeds a damped return swing. Update plays that swing until the vine settles at rest. Nothing
 * moves while the inherited mechController is paused.
 */
using UnityEngine;

public class LianeScript : MechMonoBehaviour {
    public GameObject lianeAnchorPrefab;
    public GameObject lianeRopePrefab;
    public GameObject lianeEndPrefab;
    public AnimationCurve  speedCurve;
    public bool autoRelease;

    public float size = 1;                  // Size
    public float lenght = 3;                // Lenght
    public float speed = 1;                 // Speed
    public float jumpForce = 5;             // Jump Force
    public float grabDistance = 0.3f;       // GrabDistance

    private MechController currentmechController;
    /// <summary>
    /// Either 1 or -1; flips at each end of the arc.
    /// </summary>
    private float lianeDir = 1;
    private Quaternion quatLeft = Quaternion.identity;
    private Quaternion quatRight = Quaternion.identity;
    /// <summary>
    /// True while the vine rests, which keeps the return swing in Update from running.
    /// </summary>
    private bool isOriginRot = true;
    private Vector3 grabPosition;
    private Transform _ropeFather;
    /// <summary>
    /// Angular speed of the return swing after release; originBackLastLeft remembers the previous
    /// side so crossing the rest angle can be detected.
    /// </summary>
    private float originBackSpeed = 0;
    private bool originBackLastLeft = false;
    private float beginTime;

    public Transform ropeFather
    {
        get
        {
            if (_ropeFather == null)
            {
                Transform temp = transform.FindChild("Rope");
                if (temp == null)
                {
                    GameObject go = new GameObject("Rope");
                    _ropeFather = go.transform;
                    _ropeFather.parent = transform;
                    _ropeFather.localPosition = Vector3.zero;
                }
                else
                    _ropeFather = temp;
            }
            return _ropeFather;
        }
    }

    void Start () {
        quatLeft.eulerAngles = new Vector3(0, 0, -80);
        quatRight.eulerAngles = new Vector3(0, 0, 80);
        // Hanging point in the vine's local space; with lenght 3 it is (0, -2, 0).
        grabPosition = new Vector3(0, -(lenght - 1), 0);
        mechController.OnPause += OnPauseEvent;
        mechController.OnUnpause += OnUnpauseEvent;
    }

    void OnDestroy () {
        mechController.OnPause -= OnPauseEvent;
        mechController.OnUnpause -= OnUnpauseEvent;
    }

    private void OnPauseEvent () { }

    /// <summary>
    /// While a mech hangs, gravity on the inherited mechController's rigidbody is switched off
    /// again after an unpause, matching BeginLiane.
    /// </summary>
    private void OnUnpauseEvent () {
        if (currentmechController != null) {
            mechController.rigidbody.useGravity = false;
        }
    }

    void OnMechDeath () {
        if (currentmechController != null) {
            EndLiane();
            currentmechController = null;
        }
    }

    void Update () {
        if (mechController.pause) {
            return;
        }
		if (currentmechController != null && !currentmechController.dead) {
            // Reverses at either end: when heading positive between 60 and 90 degrees, or when
            // heading negative between 270 and 300, that is -90 to -60.
            if ((lianeDir > 0 && (transform.eulerAngles.z > 60 && transform.eulerAngles.z < 90)) ||
                (lianeDir < 0 && (transform.eulerAngles.z > 270 && transform.eulerAngles.z < 300))) {
                lianeDir = -lianeDir;
            }
            // computeZ is 60 minus the signed angle, which spans 0 to 120 for angles -60 to 60,
            // and is mirrored when lianeDir is positive. Divided by 120, it samples speedCurve.
            // Example: z 330 is -30, giving 90 and a sample at 0.75 with lianeDir -1, or 30 and
            // 0.25 with lianeDir 1.
            float computeZ;
            if (transform.eulerAngles.z > 270) {
                computeZ = 60 - (transform.eulerAngles.z - 360);
            }
            else {
                computeZ = 60 - transform.eulerAngles.z;
            }
            if (lianeDir > 0) {
                computeZ = 120 - computeZ;
            }
            float curveRot = speed * Time.deltaTime * lianeDir * speedCurve.Evaluate(computeZ / 120);
            transform.RotateAround(transform.forward, curveRot);
            isOriginRot = false;

            // Eases the mech toward grabPosition, closing a share of deltaTime times 5 of the gap
            // each frame.
            if (currentmechController.transform.localPosition != grabPosition) {
                currentmechController.transform.localPosition = Vector3.Lerp(currentmechController.transform.localPosition, grabPosition, Time.deltaTime * 5);
            }
		}else if(!isOriginRot){
			transform.RotateAround(transform.forward, originBackSpeed * Time.deltaTime);
            if (transform.localEulerAngles.z > 180) {
                if (!originBackLastLeft) {
                    originBackSpeed /= 2;
                }
                float comput = Mathf.Abs(transform.localEulerAngles.z - 360);
                originBackSpeed += comput * Time.deltaTime;
                originBackLastLeft = true;
            }
            else {
                if (originBackLastLeft) {
                    originBackSpeed /= 2;
                }
                float comput = transform.localEulerAngles.z;
                originBackSpeed -= comput * Time.deltaTime;
                originBackLastLeft = false;
            }
            // Settles once speed is below 0.1 and the angle is within 0.1 degrees of zero.
            if (Mathf.Abs(originBackSpeed) < 0.1f) {
                if (transform.localEulerAngles.z < 0.1f || transform.localEulerAngles.z > 359.9f) {
                    if (transform.localEulerAngles.z > -0.1f) {
                        isOriginRot = true;
                    }
                }
			}
		}
	}

    /// <summary>
    /// Input handler while hanging; it reads its axes from the inherited mechController. Horizontal
    /// input sets the facing: when isRight, the mech sits at -grabDistance with positive sprite
    /// scale, otherwise on the mirrored side.
    /// </summary>
    void UpdateLianeControls () {
        if (currentmechController != null &&!currentmechController.dead) {
            float hAxis = mechController.hAxis;
            float vAxis = mechController.vAxis;

            if (hAxis > 0) {
                currentmechController.moveController.isRight = true;
            }
            else if (hAxis < 0) {
                currentmechController.moveController.isRight = false;
            }

            // Release needs 0.35 s since the grab, so the touch that started it cannot end it at
            // once. The mech is launched at moveSpeed toward the side the vine leans to, negative
            // for z above 180, and then jumps.
            if ((vAxis > 0 || autoRelease) && beginTime + 0.35f < Time.time) {
                currentmechController.rigidbody.velocity = new Vector3((transform.localEulerAngles.z > 180 ? - 1 : 1) * currentmechController.moveController.moveSpeed, 0, 0);
                currentmechController.jumpController.jumpPhase = JumpController.JumpPhase.ReadyJump;
                currentmechController.jumpController.Jump();
                EndLiane();
                currentmechController.UpdateSprite();
                currentmechController = null;
                return;
            }
			Vector3 newSca = currentmechController.mechAnimator.transform.localScale;
			Vector3 newPos = currentmechController.transform.localPosition;
			if(currentmechController.moveController.isRight){
				newSca.x = Mathf.Abs(newSca.x);
				newPos = new Vector3(-grabDistance, newPos.y, 0);
			}else{
				newSca.x = -Mathf.Abs(newSca.x);
				newPos = new Vector3(grabDistance, newPos.y, 0);
			}
			currentmechController.mechAnimator.transform.localScale = newSca;
			currentmechController.transform.localPosition = newPos;
		}
    }

    private void BeginLiane () {
        // Refuses a mech already under another mechanic's handler, dropping the death subscription
        // that OnTriggerEnter just added.
        if (currentmechController.specialInputControls != null && currentmechController.specialInputControls != currentmechController.UpdateControlsNoInput) {
            currentmechController.OnDeathEvent -= OnMechDeath;
            currentmechController = null;
            return;
        }

        currentmechController.transform.parent = transform;
        // The swing direction follows the incoming horizontal speed; zero or negative speed gives
        // -1.
        lianeDir = currentmechController.rigidbody.velocity.x > 0 ? 1 : -1;
        // Only this mech's rigidbody loses gravity, not the world gravity that the bar and the
        // barrel change.
        currentmechController.rigidbody.useGravity = false;
        currentmechController.rigidbody.velocity = Vector3.zero;
        currentmechController.transform.rotation = transform.rotation;
        currentmechController.specialInputControls = new MechController.InputControlsDelegate(UpdateLianeControls);
        currentmechController.mechAnimator.SetBool("OnLiane", true);
        if (currentmechController.transform.localPosition.x != 0) {
            currentmechController.transform.localPosition = new Vector3(0, currentmechController.transform.localPosition.y, 0);
        }
        currentmechController.hAxis = 0;
        beginTime = Time.time;

        SteamManager.Instance.StatsAndAchievements.liane_grab_count++;
        SteamManager.Instance.StatsAndAchievements.m_bStoreStats = true;
    }

    private void EndLiane () {
        currentmechController.transform.rotation = Quaternion.identity;
        currentmechController.transform.parent = null;
        currentmechController.rigidbody.useGravity = true;
        currentmechController.specialInputControls = null;
        currentmechController.mechAnimator.SetBool("OnLiane", false);
        currentmechController.OnDeathEvent -= OnMechDeath;

        // Starts the return swing from the release angle with the same first step Update takes.
        originBackSpeed = 0;
        if (transform.localEulerAngles.z > 180) {
            float comput = Mathf.Abs(transform.localEulerAngles.z - 360);
            originBackSpeed += comput * Time.deltaTime;
            originBackLastLeft = true;
        }
        else {
            float comput = transform.localEulerAngles.z;
            originBackSpeed -= comput * Time.deltaTime;
            originBackLastLeft = false;
        }
    }

    void OnTriggerEnter (Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController newMechController = collider.GetComponent<MechController>();
            if (newMechController != null) {
                currentmechController = newMechController;
                // Subscribed before BeginLiane, which removes it again if the mech is refused.
                currentmechController.OnDeathEvent += OnMechDeath;
                BeginLiane();
            }
        }
    }

    void OnTriggerExit (Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController newMechController = collider.GetComponent<MechController>();
            // Only the held mech ends the swing; other heroes leaving the trigger are ignored.
            if (newMechController == currentmechController) {
                EndLiane();
                currentmechController = null;
            }
        }
    }
}
