/*
 * Drives a boss that chases the mech along a chain of straight segments: it appears off screen
 * after a warning and leaves through a portal. PopBoss starts the pop coroutine. That coroutine
 * shows a warning marker where the path enters the view. Once the boss is outside the widened view
 * and at least 35 units of path away, or the marker has stayed up for two seconds, it reveals the
 * boss, raises OnPop and sets isSpawn. While isSpawn is set, Update rebuilds the path through
 * findDirection and walks it with UpdateMove. DepopBoss or the mech's death clears the path and
 * hides the boss again.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Pathfinding;
using UnityEngine;

public class BossBehaviour : MechMonoBehaviour {
    public bool isSpawn;
    public SpriteRenderer sprite;
    public Animator bossAnimator;
    public LayerMask rayCastLayers;
    public SpriteRenderer warningSprite;
    public BossCapa capa;

    public BossDepop depopPortal;

    public float moveSpeed = 1f;
    public float moveSpeedBase = 5f;
    /// <summary>
    /// Copy of moveSpeedBase taken in Start and restored in onMechDeath, so boosts added by the pop
    /// or by abilities do not carry over into the next life.
    /// </summary>
    float startMoveSpeed;

    /// <summary>
    /// Seconds since the path was last rebuilt; pop rebuilds it every 0.2 s and Update every 0.1 s.
    /// </summary>
    float raycastTime;

    private Transform _transform;
    private Camera cam;
    private Vector3 startPosition;
    /// <summary>
    /// Seconds the warning marker has stayed placed without a break; it resets to 0 on any frame
    /// where no segment crosses into view.
    /// </summary>
    private float popTime;

    private MechSoundsManager.Sound _bossWarningPop;
    private MechSoundsManager.Sound _bossWarning;

    public delegate void popDepop();

    public event popDepop OnPop;
    public event popDepop OnDepop;

    public float popSpeedBoost = 3;
    public float popSpeedBoostDuration = 2;

    /// <summary>
    /// Treats the boss as visible when its viewport position lies within a quarter screen beyond
    /// each edge, so x = 1.2 counts and x = 1.3 does not. The setter discards the value.
    /// </summary>
    public bool inFOV {
        get {
            var screenPoint = cam.WorldToViewportPoint(transform.position);

            return screenPoint.x > -0.25f && screenPoint.x < 1.25f && screenPoint.y > -0.25f && screenPoint.y < 1.25f;
        }
        set {
        }
    }

    /// <summary>
    /// A segment straight from the boss to the mech, used to seed an empty path.
    /// </summary>
    private myRay defaultRay {
        get {
            return new myRay(_transform.position, mechController.transform.position);
        }
    }

    /// <summary>
    /// Path from the boss toward the mech as ordered segments; each appended segment starts at the
    /// previous last segment's dest.
    /// </summary>
    private List<myRay> rayList = new List<myRay>();


    /// <summary>
    /// Created on first access and cached, so each warning sound is added to the sound manager
    /// once.
    /// </summary>
    private MechSoundsManager.Sound bossWarningPop {
        get {
            if (_bossWarningPop == null) {
                _bossWarningPop = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss_warning_pop, false);
            }
            return _bossWarningPop;
        }
    }

    private MechSoundsManager.Sound bossWarning {
        get {
            if (_bossWarning == null) {
                _bossWarning = MechSoundsManager.Instance.AddSound(MechSoundsManager.mechSounds.boss_warning, true);
            }
            return _bossWarning;
        }
    }

    private void Start() {
        _transform = transform;

        startPosition = _transform.position;

        startMoveSpeed = moveSpeedBase;

        // These handlers are removed again in OnDestroy.
        mechController.OnDeathEvent += onMechDeath;

        mechController.OnPause += OnPauseEvent;
        mechController.OnUnpause += OnUnpauseEvent;

        warningSprite.enabled = false;

        cam = Camera.main;
    }

    void OnDestroy() {
        mechController.OnPause -= OnPauseEvent;
        mechController.OnUnpause -= OnUnpauseEvent;

        mechController.OnDeathEvent -= onMechDeath;
    }

    void OnPauseEvent() {
    }

    void OnUnpauseEvent() {
    }

    /// <summary>
    /// Returns the boss to its hidden start state. The StopCoroutine calls pass the same string
    /// names used with StartCoroutine, which string-based stopping needs. Restoring moveSpeedBase
    /// covers a speedBoost that was stopped before it could subtract its bonus.
    /// </summary>
    void onMechDeath() {
        StopCoroutine("depop");
        StopCoroutine("pop");
        StopCoroutine("speedBoost");

        _transform.position = startPosition;

        rayList.Clear();
        currentRay = null;
        collider.enabled = false;
        isSpawn = false;
        moveSpeedBase = startMoveSpeed;
        sprite.enabled = false;
        capa.enabled = false;
        warningSprite.enabled = false;

        bossWarning.Stop();
    }

    /// <summary>
    /// The boss stays hidden with its collider off until the pop coroutine finishes.
    /// </summary>
    public void PopBoss(Vector3 spawn) {
        _transform.position = spawn;
        StartCoroutine("pop");
    }

    public void CancelPopBoss() {
        onMechDeath();
    }

    IEnumerator pop() {
        capa.enabled = false;
        // Drops any forced-segment request made before the pop, so it is not turned into a
        // persistent segment later.
        mechController.forceBossNewRay = false;

        popTime = 0;

        bool firstLoop = true;

        bossWarning.Play();

        // Keeps waiting while the boss is inside the widened view or its path is shorter than 35
        // units. The popTime check after the yield ends the wait once the marker has been up for
        // more than 2 s.
        while (inFOV || distToTarget < 35) {
            // Vector3.zero is the "no crossing found" value for warningPos.
            warningPos = Vector3.zero;

            // Scans from the newest segment back, so the last segment that enters the view sets
            // the marker.
            for (int i = rayList.Count; i > 0;) {
                warningPos = rayList[--i].getViewPortIntersection();
                if (warningPos != Vector3.zero) {
                    break;
                }
            }

            warningSprite.enabled = true;

            if (warningPos != Vector3.zero) {
                // On the first sighting the marker snaps into place and the pop sound plays. Later
                // frames ease it by a Time.deltaTime * 5 fraction of the gap, about 8% per frame
                // at 60 fps.
                if (firstLoop) {
                    bossWarningPop.Play();
                    warningSprite.transform.position = warningPos;
                    firstLoop = false;
                } else {
                    warningSprite.transform.position = Vector3.Lerp(warningSprite.transform.position, warningPos, Time.deltaTime * 5);
                }

                popTime += Time.deltaTime;
            } else {
                // With no crossing the marker goes to the origin and the timer resets, so the two
                // seconds must be continuous.
                warningSprite.transform.position = warningPos;
                popTime = 0;
            }

            // The path keeps growing toward the mech during the warning. The boss itself does not
            // move, because Update returns while isSpawn is false.
            if (raycastTime > 0.2f) {
                findDirection();
                raycastTime = 0;
            }

            raycastTime += Time.deltaTime;

            // Sum of segment lengths. It stays 0 while no segment is current, which keeps the
            // distance clause of the loop true.
            distToTarget = 0;

            if (currentRay != null) {
                rayList.ForEach(r => distToTarget += r.Length);
            }

            yield return null;

            if (popTime > 2) {
                break;
            }
        }
        bossWarning.Stop();
        warningSprite.enabled = false;
        warningSprite.transform.position = Vector3.zero;
        capa.enabled = true;
        collider.enabled = true;
        sprite.enabled = true;

        if (OnPop != null) {
            OnPop();
        }

        // isSpawn is set only after OnPop, so Update starts moving the boss once the abilities
        // have reacted.
        isSpawn = true;

        StartCoroutine("speedBoost");
    }

    /// <summary>
    /// Temporarily raises the base speed. For example, base 5 with boost 3 gives 8 for
    /// popSpeedBoostDuration seconds, then 5 again.
    /// </summary>
    IEnumerator speedBoost() {
        moveSpeedBase += popSpeedBoost;
        yield return new WaitForSeconds(popSpeedBoostDuration);
        moveSpeedBase -= popSpeedBoost;
    }

    /// <summary>
    /// Stores the portal and its orientation for depop, then starts the string-named coroutine that
    /// onMechDeath can stop.
    /// </summary>
    public void DepopBoss(BossDepop depopObject, bool horizontal) {
        depopPortal = depopObject;
        depopZone = depopObject.transform.position;
        depopHorizontal = horizontal;
        StartCoroutine("depop");
    }

    private bool depopHorizontal;
    private Vector3 depopZone;

    /// <summary>
    /// True when the boss is within 0.1 units of depopZone on both x and y; the setter discards the
    /// value.
    /// </summary>
    private bool inDepopZone {
        get {
            return _transform.position.x > depopZone.x - 0.1f && _transform.position.x < depopZone.x + 0.1f && _transform.position.y > depopZone.y - 0.1f && _transform.position.y < depopZone.y + 0.1f;
        }
        set {
        }
    }

    /// <summary>
    /// Aligns the boss with the portal on one axis: x for a vertical portal, y for a horizontal
    /// one. It then clears the path, hides the boss and plays the portal's disappear animation at
    /// the aligned position.
    /// </summary>
    IEnumerator depop() {
        if (!depopHorizontal) {
            var pos = _transform.position;
            pos.x = depopPortal.transform.position.x;
            _transform.position = pos;
        } else {
            var pos = _transform.position;
            pos.y = depopPortal.transform.position.y;
            _transform.position = pos;
        }

        if (OnDepop != null) {
            OnDepop();
        }
        rayList.Clear();
        currentRay = null;
        isSpawn = false;

        depopPortal.DisapearAnimation(transform.position);

        sprite.enabled = false;
        capa.enabled = false;
        collider.enabled = false;

        yield return 0;
    }

    /// <summary>
    /// Segment currently being walked; null when there is nothing to follow.
    /// </summary>
    private myRay currentRay;

    /// <summary>
    /// Shortens the path first, then extends it from the end of its last segment. If no segment is
    /// current, the last one is adopted and retargeted at the mech. In a circuit only forced
    /// segments are appended. Otherwise a segment is appended on every call, toward the forced
    /// position or the mech. Forced segments are marked persistent, and the request flag is cleared
    /// so it is used once.
    /// </summary>
    void findDirection() {
        TryToShortPath();

        var lastRay = getLastRay();

        if (currentRay == null) {
            currentRay = lastRay;
            currentRay.dest = mechController.transform.position;
        }

        if (mechController.inCircuit) {
            if (mechController.forceBossNewRay) {
                lastRay = new myRay(lastRay.dest, mechController.forceBossNewRayPos);
                lastRay.persistent = true;
                mechController.forceBossNewRay = false;

                rayList.Add(lastRay);
            }
        } else {
            if (mechController.forceBossNewRay) {
                lastRay = new myRay(lastRay.dest, mechController.forceBossNewRayPos);
                lastRay.persistent = true;
                mechController.forceBossNewRay = false;
            } else {
                lastRay = new myRay(lastRay.dest, mechController.transform.position);
            }
            rayList.Add(lastRay);
        }
    }

    /// <summary>
    /// Reads the first segment, so the path must hold at least one segment or the index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public bool inCircuit {
        get {
            return rayList[0].persistent;
        }
    }

    /// <summary>
    /// For each adjacent pair, casts a physics ray from the first segment's origin to the second's
    /// dest over that distance. If nothing on rayCastLayers is hit, the two are merged, so A→B plus
    /// B→C becomes A→C. The loop stops at the first persistent segment, which keeps forced segments
    /// and everything after them.
    /// </summary>
    void TryToShortPath() {
        for (int i = 0; i < rayList.Count - 1; i++) {
            if (rayList[i].persistent)
                break;
            var ray = new myRay(rayList[i].origin, rayList[i + 1].dest);
            RaycastHit hit;

            if (!Physics.Raycast(new Ray(ray.origin, ray.dir), out hit, ray.Length, rayCastLayers)) { rayList[i].dest = ray.dest; rayList.Remove(rayList[i + 1]); }
        }
    }

    /// <summary>
    /// Returns the last segment, or seeds an empty path with the direct boss-to-mech segment and
    /// returns that.
    /// </summary>
    myRay getLastRay() {
        if (rayList.Count > 0) {
            return rayList[rayList.Count - 1];
        } else {
            rayList.Add(defaultRay);
            return rayList[0];
        }
    }

    /// <summary>
    /// Moves the origin of the current segment to the boss, so dir and Length describe the
    /// remaining leg. The step is clamped to that length to avoid passing dest: at speed 15 and
    /// 0.02 s the step is 0.3, but with 0.2 left it is 0.2. Arrival is judged on half-rounded
    /// positions, after which the first segment in the list becomes current.
    /// </summary>
    void UpdateMove() {
        if (currentRay == null)
            return;

        currentRay.origin = _transform.position;

        _transform.position += currentRay.dir * Mathf.Clamp(moveSpeed * Time.deltaTime, 0, currentRay.Length);

        if (currentRay.halfRoundedDest == MathfUtilities.GetHalfRoundedPosition(_transform.position)) {
            rayList.Remove(currentRay);
            if (rayList.Count > 0) {
                currentRay = rayList[0];
            } else {
                currentRay = null;
            }
        }
    }

    private void Update() {
        if (!isSpawn || mechController.pause)
            return;

        // Rebuilds the path every 0.1 s, or at once when the mech requests a forced segment.
        if (raycastTime > 0.1f || mechController.forceBossNewRay) {
            raycastTime = 0;
            findDirection();
        }

        UpdateMove();

        raycastTime += Time.deltaTime;

        if (currentRay == null) {
            return;
        }

        var localScale = sprite.transform.localScale;
        // Faces the sprite along the segment's x direction; a dir.x of exactly 0 faces negative x.
        localScale.x = currentRay.dir.x > 0 ? Mathf.Abs(localScale.x) : -Mathf.Abs(localScale.x);
        sprite.transform.localScale = localScale;

        distToTarget = 0;
        rayList.ForEach(r => distToTarget += r.Length);

        // Speeds up with distance: base 5 over a 20-unit path gives 5 * 2 + 5 = 15, and a 0-unit
        // path gives 5.
        moveSpeed = moveSpeedBase * (distToTarget / 10) + 5;
    }

    private float distToTarget;

    private Vector3 warningPos;

    /// <summary>
    /// Draws persistent segments in red and others in white, with a sphere at each dest.
    /// </summary>
    void OnDrawGizmos() {
        Gizmos.color = Color.white;
        rayList.ForEach(r => {
            if (r.persistent) {
                Gizmos.color = Color.red;
            } else {
                Gizmos.color = Color.white;
            }
            Gizmos.DrawLine(r.origin, r.dest);
            Gizmos.DrawSphere(r.dest, 0.5f);
        });
    }

    /// <summary>
    /// Segment whose dir, Length and halfRoundedDest are recomputed whenever origin or dest is set
    /// through the properties.
    /// </summary>
    public class myRay {
        private Vector3 _origin;
        private Vector3 _dest;

        public Vector3 halfRoundedDest;

        public Vector3 dir;

        public Vector3 temoin;
        public float Length;

        public bool persistent;

        public myRay(Vector3 _o, Vector3 _d) {
            _origin = _o;
            _dest = _d;
            RefreshValues();
        }

        public Vector3 origin {
            get {
                return _origin;
            }
            set {
                _origin = value;
                RefreshValues();
            }
        }

        public Vector3 dest {
            get {
                return _dest;
            }
            set {
                _dest = value;
                RefreshValues();
            }
        }

        /// <summary>
        /// A zero-length segment yields a zero dir and a Length of 0.
        /// </summary>
        void RefreshValues() {
            var diff = (_dest - _origin);
            dir = diff.normalized;
            Length = diff.magnitude;
            halfRoundedDest = MathfUtilities.GetHalfRoundedPosition(_dest);
        }

        /// <summary>
        /// When the origin is outside the view and the end is inside, walks from the origin in
        /// 3-unit steps, at most 1000 of them, until isInFoV accepts the point with margin -0.1. It
        /// returns that point, which may lie up to one step past the edge. Otherwise it returns
        /// Vector3.zero.
        /// </summary>
        public Vector3 getViewPortIntersection() {
            var otherDest = _origin + dir * Length;

            var originCam = Melretra.MathUtilities.isInFoV(_origin, 0);
            var destCam = Melretra.MathUtilities.isInFoV(otherDest, 0);

            if (!originCam && destCam) {
                int loop = 1000;
                var closeToCam = _origin;
                while (!Melretra.MathUtilities.isInFoV(closeToCam, -0.1f) && loop > 0) {
                    closeToCam += dir * 3;

                    loop--;
                }
                return closeToCam;
            }

            return Vector3.zero;
        }
    }
}
