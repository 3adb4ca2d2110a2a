/*
 * Collectible TV that reacts when its own mech enters the trigger. If the mech's addMiniTV returns
 * a target, the TV follows that target; otherwise it flies to the HUD score counter and is added
 * there. Movement waits while the mech is paused, except after the level ends. Mech death returns
 * the TV to its start position and scale, visible and collidable again.
 */
using UnityEngine;
using System.Collections;

public class miniTVBehaviour : MechMonoBehaviour
{
    public SpriteRenderer sprite;
    public Animator tvAnimator;
    public int points = 0;
    public bool follow = false;
    public SphereCollider tvCollider;
    public ParticleEmitter particle;
    public MiniTVCollect collectScript;

    GameObject target;
    Transform _transform;
    Vector3 startPos;
    Vector3 baseScale;


    /// <summary>
    /// True while the position lies within a quarter screen beyond the viewport on both axes; the
    /// setter ignores values.
    /// </summary>
    public bool inFOV {
        get {
            Vector3 pos = cam.WorldToViewportPoint(transform.position);
            return(pos.x > -.25f && pos.x < 1.25f &&
            pos.y > -.25f && pos.y < 1.25f);
        }
        set { }
    }

    public bool ignorePause = false;
    Camera cam;

    protected override void Awake() {
        base.Awake();
        _transform = transform;
        // Cached so onMechDeath can restore the TV.
        startPos = _transform.position;
        baseScale = _transform.localScale;
    }

    void Start() {
        cam = Camera.main;
    }

    /// <summary>
    /// These subscriptions pair with OnDisable so a disabled TV receives no mech events.
    /// </summary>
    void OnEnable() {
        mechController.OnDeathEvent += onMechDeath;
        mechController.endLevelEvent += onEndLevel;
    }

    void OnDisable() {
        mechController.OnDeathEvent -= onMechDeath;
        mechController.endLevelEvent -= onEndLevel;
    }

    void onEndLevel() {
        ignorePause = true;
    }

    void onMechDeath() {
        // Stopping by name halts only a coroutine started by name, which is why goToHUD is started
        // with a string.
        StopCoroutine("goToHUD");
        target = null;
        _transform.position = startPos;
        _transform.localScale = baseScale;
        sprite.enabled = true;
        tvCollider.enabled = true;
        tvAnimator.SetBool("Moving", false);
    }

    void Update() {
        if(target != null) {
            if(!mechController.pause || ignorePause) {
                // Closes a fraction, Time.deltaTime * 4, of the gap each frame but stops within
                // 1.5 units, so the TV trails the target.
                if((target.transform.position - _transform.position).magnitude > 1.5f) {
                    _transform.position = Vector3.Lerp(_transform.position, target.transform.position, Time.deltaTime * 4);
                }

                // Flips the x scale so the TV faces the target.
                if(_transform.position.x > target.transform.position.x) {
                    _transform.localScale = new Vector3(-baseScale.x, _transform.localScale.y, transform.localScale.z);
                }
                else {
                    _transform.localScale = new Vector3(baseScale.x, _transform.localScale.y, transform.localScale.z);
                }
            }
        }
    }

    void OnTriggerEnter(Collider collider) {
        if(target == null) {
            if(collider.transform.tag == "Hero") {
                // A different mech's touch leaves target null and sends the TV to the HUD.
                if(mechController == collider.GetComponent<MechController>()) {
                    target = mechController.addMiniTV(this);
                }
                if(target == null) {
                    StartCoroutine("goToHUD");
                }
                else {
                    StartCoroutine(emitParticle());
                }
                collectScript.enabled = true;
            }
        }
    }

    IEnumerator emitParticle() {
        particle.emit = true;

        yield return new WaitForSeconds(1);
        particle.emit = false;
    }

    IEnumerator goToHUD() {
            tvAnimator.SetBool("Moving", true);
        // Disabling the collider keeps the trigger from firing again during the flight.
        tvCollider.enabled = false;

        // Moves at speed / 2 units per second along the flattened direction, starting at 9 and
        // growing by 0.015 per unpaused frame.
        float speed = 18;
        // Ends on getting within 1 unit or on leaving the extended view; either way the TV is
        // counted and hidden.
        while(inFOV) {
            if(!mechController.pause || ignorePause) {
                Vector3 dir = mechController.miniTVScoreCount.transform.position - _transform.position;
                dir.z = 0;
                if(dir.x > 0) {
                    _transform.localScale = new Vector3(baseScale.x, _transform.localScale.y, transform.localScale.z);
                }
                else {
                    _transform.localScale = new Vector3(-baseScale.x , _transform.localScale.y, transform.localScale.z);
                }
                if(dir.magnitude < 1) {
                    break;
                }

                _transform.position += (dir.normalized / 2) * speed * Time.deltaTime;
                speed += 15 * 10 * 0.0001f;
            }
            yield return null;
        }

        mechController.miniTVScoreCount.AddTV(this);
        sprite.enabled = false;
    }
}
