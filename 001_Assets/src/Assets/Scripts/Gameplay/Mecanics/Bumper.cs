/*
 * Launches a mech upward when it enters this trigger, then lowers the bumper top again before the
 * bumper can fire once more. A touch only counts when reloadTime has passed since the last bump.
 * The bump coroutine sets the mech's vertical velocity and jump phase, makes the top follow the
 * mech up to bumperHeight, and then lowers it back to 0 over reloadTime minus 0.2 seconds. When
 * the inherited mechController dies, any running bump is stopped and the top is reset.
 */
using System.Collections;
using UnityEngine;

public class Bumper : MechMonoBehaviour {

    public SpriteRenderer bumperTop;
    public float reloadTime = 1f;

    public float bumpForce = 50f;
    public float bumperHeight = 3f;
    public Animator bumperAnimator;

    #region Privates
    /// <summary>
    /// Starting far in the past lets the very first touch pass the reload check.
    /// </summary>
    private float lastBump = -100f;
    #endregion

    void Start() {
        mechController.OnDeathEvent += OnMechDeath;
    }

    void OnDestroy() {
        mechController.OnDeathEvent -= OnMechDeath;
    }

    void OnMechDeath() {
        StopAllCoroutines();
        Vector3 temp = bumperTop.transform.localPosition;
        temp.y = 0;
        bumperTop.transform.localPosition = temp;
        bumperAnimator.SetBool("Bumping", false);
    }

    void OnTriggerEnter(Collider collider)
    {
        MechController mech = collider.GetComponent<MechController>();

        if (mech != null && lastBump < Time.time - reloadTime)
        {
            lastBump = Time.time;
            // Only one bump animation runs at a time; a new bump cancels the previous one.
            StopAllCoroutines();
            StartCoroutine(bump(mech));
        }
    }

    IEnumerator bump(MechController mech) {
        Vector3 vel = mech.moveController.rigidbody.velocity;
        vel.y = bumpForce;
        mech.moveController.rigidbody.velocity = vel;
        mech.jumpController.jumpPhase = JumpController.JumpPhase.Jumped;
        float currentTime = 0f;
        float reloadtime = reloadTime - 0.2f;
        // Keeping this offset fixed makes the top ride with the mech as it rises.
        float yDif = bumperTop.transform.position.y - mech.transform.position.y;

        bumperAnimator.SetBool("Bumping", true);
        while (bumperTop.transform.localPosition.y < bumperHeight) {
            Vector3 pos = bumperTop.transform.position;
            pos.y = mech.transform.position.y + yDif;
            bumperTop.transform.position = pos;
            yield return null;
            currentTime += Time.deltaTime;
        }
        currentTime = 0f;
        // Lowering takes 0.2 s less than the full reload. Example with reloadTime 1: it lasts 0.8
        // s, and at 0.4 s the height is Lerp(bumperHeight, 0, 0.5), which is 1.5 for a height of
        // 3.
        while(currentTime < reloadtime) {
            Vector3 pos = bumperTop.transform.localPosition;
            pos.y = Mathf.Lerp(bumperHeight, 0f, currentTime / reloadtime);
            bumperTop.transform.localPosition = pos;
            yield return null;
            currentTime += Time.deltaTime;
        }
        bumperAnimator.SetBool("Bumping", false);
    }
}
