/*
 * Handles a magnetic field that pushes a mech tagged Hero along this object's up axis while the
 * mech is inside its trigger. On entry it stores the mech as mechController, subscribes to its
 * death and magnet events, adds the horizontal part of the push to moveSpeedOffset, and parents
 * the flux sound to the mech. MagnetUpdate applies the force whenever the mech raises magnetEvent.
 * OnMechDeath undoes all of this and serves both death and exit. While no mech is inside,
 * FixedUpdate moves the sound to the nearest point of rectBoxCollider every 0.4 s.
 */
using UnityEngine;
using Melretra;

public class MagnetPlatScript : MechMonoBehaviour {

    public GameObject middle, left, right, middleSpritePrefab;
    [Range(-250, 250)]
    public float power;
    [Range(1, 50)]
    public float range = 3;
    [Range(1, 100)]
    public int size = 1;
    bool mechInFlux;
    private MechSoundsManager.Sound _fluxSound;
    MechSoundsManager.Sound fluxSound {
        get {
            if(_fluxSound == null) {
                // The sound type is fixed by the sign of power on first read: magnet_flux_out for
                // positive power, magnet_flux_in for zero or negative.
                _fluxSound = MechSoundsManager.Instance.AddSoundAt((power > 0 ? MechSoundsManager.mechSounds.magnet_flux_out : MechSoundsManager.mechSounds.magnet_flux_in), transform, true);
            }
            return _fluxSound;
        }
    }

    [SerializeField]
    Rect rectBoxCollider;
    float lastUpdateSoundPos = -1f;

    public void GenerateCenterPointsForSound()
    {
        BoxCollider temp = GetComponent<BoxCollider>();
        // Uses the same rotate, take absolute values, and build a rectangle steps as the lightning
        // chain, applied to this object's own BoxCollider and z angle.
        Vector3 center = transform.position + temp.center.RotateAround2D(Vector3.zero, transform.localEulerAngles.z);
        Vector3 size = temp.size.RotateAround2D(Vector3.zero, transform.localEulerAngles.z);

        rectBoxCollider = new Rect();
        size.x = Mathf.Abs(size.x);
        size.y = Mathf.Abs(size.y);

        rectBoxCollider.xMin = center.x - size.x / 2;
        rectBoxCollider.yMin = center.y - size.y / 2;
        rectBoxCollider.width = size.x;
        rectBoxCollider.height = size.y;
    }

    // Use this for initialization
    void Start() {
        fluxSound.Play();
    }


    void FixedUpdate() {
        // While a mech is in the flux, the sound is parented to it, so clamping is skipped.
        if (!mechInFlux)
        {
            if (lastUpdateSoundPos + 0.4f < Time.time)
            {
                Vector3 pos = Vector3.zero;
                Vector3 mechPos = mechController.transform.position;
                if (mechPos.x < rectBoxCollider.xMin)
                {
                    pos.x = rectBoxCollider.xMin;
                }
                else if (mechPos.x > rectBoxCollider.xMax)
                {
                    pos.x = rectBoxCollider.xMax;
                }
                else
                {
                    pos.x = mechPos.x;
                }
                if (mechPos.y < rectBoxCollider.yMin)
                {
                    pos.y = rectBoxCollider.yMin;
                }
                else if (mechPos.y > rectBoxCollider.yMax)
                {
                    pos.y = rectBoxCollider.yMax;
                }
                else
                {
                    pos.y = mechPos.y;
                }
                fluxSound.audioSource.transform.position = pos;
                lastUpdateSoundPos = Time.time;
            }
        }
    }

    void MagnetUpdate() {
        if (mechInFlux && mechController != null && !mechController.dead) {
            Vector3 vel = transform.up * power;
            mechController.transform.rigidbody.AddForce(vel);
        }
    }

    void OnMechDeath() {
        fluxSound.audioSource.transform.parent = transform;
        mechController.magnetEvent -= MagnetUpdate;
        // This must take away exactly what entry added, so it relies on transform.up and power
        // being unchanged since entry. Example: up (1,0,0) with power 30 gives 30 / 15 = 2. A
        // vertical up gives 0.
        mechController.moveController.moveSpeedOffset -= (transform.up * power).x / 15;
        mechController.OnDeathEvent -= OnMechDeath;
        mechInFlux = false;
    }

    void OnTriggerEnter(Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController mech = collider.GetComponent<MechController>();
            if (mech != null) {
                mechController = mech;
                mechController.OnDeathEvent += OnMechDeath;
                mechController.magnetEvent += MagnetUpdate;
                mechController.moveController.moveSpeedOffset += (transform.up * power).x / 15;
                // Re-parenting moves the sound with the mech. OnMechDeath hands it back to this
                // transform.
                fluxSound.audioSource.transform.parent = mechController.transform;
                fluxSound.audioSource.transform.localPosition = Vector3.zero;
                mechInFlux = true;
            }
        }
    }

    void OnTriggerExit(Collider collider) {
        if (collider.transform.tag == "Hero") {
            MechController mech = collider.GetComponent<MechController>();
            // The mechInFlux check stops an exit from undoing the offsets twice after a death has
            // already done it.
            if (mech != null && mechController == mech && mechInFlux) {
                OnMechDeath();
            }
        }
    }
}
