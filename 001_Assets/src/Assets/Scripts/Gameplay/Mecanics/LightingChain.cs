/*
 * Plays a looping lightning-chain sound and keeps it at the point of the link's collider nearest
 * the inherited mech. Start builds an axis-aligned rectangle from the link's BoxCollider and then
 * plays the sound. Every 0.4 s, FixedUpdate clamps the mech's x and y into that rectangle and
 * moves the audio source there.
 */
using UnityEngine;
using Melretra;

public class LightingChain : MechMonoBehaviour {

    public GameObject source, reception, link, linkSpritePrefab, sourceSpritePrefab;
    MechSoundsManager.Sound _fluxSound;
    /// <summary>
    /// The sound is created on first read and attached to this transform, so it only exists once
    /// something touches this property.
    /// </summary>
    MechSoundsManager.Sound fluxSound
    {
        get
        {
            if (_fluxSound == null)
            {
                _fluxSound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.light_chain, transform, true);
            }
            return _fluxSound;
        }
    }

    [SerializeField]
    Rect rectBoxCollider;
    float lastUpdateSoundPos = -1f;

    // Use this for initialization
    protected virtual void Start() {
        GenerateCenterPointsForSound();
        fluxSound.Play();
    }


    void FixedUpdate() {
        // Throttles repositioning to at most once every 0.4 seconds.
        if (lastUpdateSoundPos + 0.4f < Time.time)
        {
            Vector3 pos = Vector3.zero;
            Vector3 mechPos = mechController.transform.position;
            // Each axis is clamped on its own. Example: with the rectangle spanning x 0..10, a
            // mech at x 14 puts the sound at x 10, while a y inside the range is kept. z stays 0.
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
    
    public void GenerateCenterPointsForSound()
    {
        BoxCollider temp = link.GetComponent<BoxCollider>();
        // The collider's center and size are rotated with RotateAround2D by the link's z angle.
        Vector3 center = link.transform.position + temp.center.RotateAround2D(Vector3.zero, link.transform.localEulerAngles.z);
        Vector3 size = temp.size.RotateAround2D(Vector3.zero, link.transform.localEulerAngles.z);
        
        rectBoxCollider = new Rect();
        // Rotation can turn size components negative, so absolute values are taken before the
        // rectangle is built around the center.
        size.x = Mathf.Abs(size.x);
        size.y = Mathf.Abs(size.y);

        rectBoxCollider.xMin = center.x - size.x / 2;
        rectBoxCollider.yMin = center.y - size.y / 2;
        rectBoxCollider.width = size.x;
        rectBoxCollider.height = size.y;
    }

}
