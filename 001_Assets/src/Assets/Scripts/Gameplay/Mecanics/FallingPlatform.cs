/*
 * Makes a platform drop once a mech touches its trigger and resets it when the inherited
 * mechController dies. Fall turns the trigger off and starts a coroutine that swaps to sprite 1,
 * waits fallingDelay, swaps to sprite 2, and then moves realCollider down with growing speed until
 * its local y reaches -150, where the sprite is hidden. The death handler stops the fall and
 * restores the position, colliders and first sprite.
 */
using System.Collections;
using UnityEngine;

public class FallingPlatform : MechMonoBehaviour
{
    public float fallingDelay = 0.5f;
    public float acceleration = -0.1f;
    public BoxCollider triggerCollider, realCollider;
    public ChangeSprite sprite;
    float velocity;
    Vector3 startPosition;

    void Start()
    {
        // The saved value is a world position, while the fall itself edits localPosition.
        startPosition = realCollider.transform.position;
        mechController.OnDeathEvent += OnMechDeath;
        sprite.SetSprite(0);
    }

    void OnMechDeath()
    {
        StopAllCoroutines();
        realCollider.transform.position = startPosition;
        sprite.spriteRenderer.enabled = true;
        triggerCollider.enabled = true;
        realCollider.enabled = true;
        sprite.SetSprite(0);
    }

    void OnTriggerEnter(Collider collider)
    {
        MechController mech = collider.GetComponent<MechController>();

        if (mech != null)
        {
            Fall();
        }
    }

    public void Fall()
    {
        // Disabling the trigger stops further contacts from starting a second fall coroutine.
        triggerCollider.enabled = false;
        StartCoroutine(StartFall());
    }

    IEnumerator StartFall()
    {
        sprite.SetSprite(1);
        yield return new WaitForSeconds(fallingDelay);
        sprite.SetSprite(2);
        velocity = 0f;
        int dontTouch = 0;
        while (realCollider.transform.localPosition.y > -150)
        {
            Vector3 pos = realCollider.transform.localPosition;
            if (realCollider.enabled)
            {
                // Counts consecutive frames where the mech is neither grounded nor blocked on
                // either side. The count resets on any contact, and at five such frames
                // SecureEnable(false) is called on the collider.
                if (!mechController.isGrounded() && !mechController.isLeftBlocked() && !mechController.isRightBlocked())
                {
                    dontTouch++;
                }
                else
                {
                    dontTouch = 0;
                }
                if (dontTouch >= 5)
                {
                    realCollider.SecureEnable(false);
                }
            }
            velocity += acceleration * Time.deltaTime;
            // Velocity is added once per frame without deltaTime, so it is a per-frame step.
            // Example: with acceleration -0.1, after one second at 60 frames it is about -0.1 per
            // frame.
            pos.y += velocity;
            realCollider.transform.localPosition = pos;
            yield return null;
        }
        sprite.spriteRenderer.enabled = false;
    }

}
