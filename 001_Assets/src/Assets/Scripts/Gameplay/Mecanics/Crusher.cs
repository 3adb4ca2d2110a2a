/*
 * Runs a repeating crush cycle that kills a mech caught under the crusher. Each cycle waits
 * crushDelay, then moves the crusher sprite down at CrushSpeed to finalCrushDistance. If a mech is
 * being tracked once the sprite comes within the effect collider's height of that end point, the
 * mech is killed and pinned below it. Each cycle then shakes the screen if enabled, holds for
 * reloadDelay and rises at BackSpeed. UpdateCrusher keeps the sprite, the solid collider and the
 * bar sprites in step with one distance value, and the trigger callbacks keep currentMech up to
 * date.
 */
using System.Collections;
using UnityEngine;

public class Crusher : MechMonoBehaviour {

    public float crushDelay = 1f, reloadDelay = 1f, CrushFreq = 2f, CrushSpeed = 2f, BackSpeed = 2f, StartEffectDelay;
    public BoxCollider realCollider;
    public BoxCollider effectCollider;
    public SpriteRenderer[] crusherBarSprites;
    public Transform crusherSprite;

    [Header("Screen Shake")]
    public bool enableShake;
    public float shakeMaxDistance = 8f;
    public ShakeEffect.shakeOptions shakeOptions;
    #region Private

    MechController currentMech;
    [SerializeField]
    float finalCrushDistance;
    Vector3 originalSpritePos;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        originalSpritePos = crusherSprite.localPosition;
    }

    public void Start() {
        StartEffect();
    }


    public void StartEffect() {
        StopAllCoroutines();
        // The end point sits 0.1 below the bottom of the effect collider. Example: center.y -2 and
        // size.y 4 give -4.1. StartEffect also collapses realCollider and puts the sprite back, so
        // calling it again resets the cycle cleanly.
        finalCrushDistance = effectCollider.center.y - effectCollider.size.y * 0.5f - 0.1f;
        realCollider.size = new Vector3(realCollider.size.x, 0f, realCollider.size.z);
        realCollider.center = new Vector3(0f, 0f, 0f);
        crusherSprite.localPosition = originalSpritePos;
        StartCoroutine(behaviour());
    }


    public void StopEffect() {

    }

    IEnumerator behaviour() {
        yield return new WaitForSeconds(StartEffectDelay);
        float originalY = originalSpritePos.y;
        float currentDistance = originalY;

        while (enabled) {
            yield return new WaitForSeconds(crushDelay);
            while (currentDistance > finalCrushDistance) {
                currentDistance -= CrushSpeed * Time.deltaTime;
                // Continuing that example, the kill happens once the distance drops to -4.1 + 4 =
                // -0.1 or lower while a mech is tracked.
                if (currentDistance <= finalCrushDistance + effectCollider.size.y && currentMech != null) {
                    currentMech.Kill();
                    UpdateCrusher(currentDistance);
                    yield return null;
                    currentDistance -= CrushSpeed * Time.deltaTime; //To delete the sprite
                    currentMech.transform.position = new Vector3(currentMech.transform.position.x, transform.position.y + (finalCrushDistance - 1.2f), currentMech.transform.position.z); //-1.2f is to reposition the mech because it's an empty object rather than a sprite
                    currentMech = null;
                }
                UpdateCrusher(currentDistance);
                yield return null;
            }

            if(enableShake) {
                // mechController here is the inherited field, so the shake is scaled by that
                // mech's distance from the crusher.
                var dist = (crusherSprite.transform.position - mechController.transform.position).magnitude;
                if(dist < shakeMaxDistance) {
                    ShakeEffect.shakeOptions option = new ShakeEffect.shakeOptions(shakeOptions);
                    // Example: a distance of 2 with shakeMaxDistance 8 keeps 75% of the intensity.
                    // It is scaled on a new options object.
                    option.intensity *= 1 - dist / shakeMaxDistance;
                    ShakeEffect.StartShake(option);
                }
            }

            currentDistance = finalCrushDistance;
            UpdateCrusher(currentDistance);
            yield return new WaitForSeconds(reloadDelay);

            while(currentDistance < originalY) {
                currentDistance += BackSpeed * Time.deltaTime;
                UpdateCrusher(currentDistance);
                yield return null;
            }
        }
    }

    private void UpdateCrusher(float distance) {
        crusherSprite.localPosition = new Vector3(crusherSprite.localPosition.x, distance, crusherSprite.localPosition.z);
        // The collider is given a height equal to the distance and centered at half of it, so it
        // spans local y from 0 to the distance.
        realCollider.size = new Vector3(realCollider.size.x, distance, realCollider.size.z);
        realCollider.center = new Vector3(0f, distance * 0.5f, 0f);

        for (int i = 0; i < crusherBarSprites.Length; i++) {
            // Bar i is shown only when i is at least half the distance. Example: a distance of 3
            // leaves bars 0 and 1 hidden.
            crusherBarSprites[i].enabled = (i >= distance * 0.5f);
        }
    }

    void OnTriggerEnter(Collider collider) {
        // This local variable hides the inherited mechController. Only the most recent mech to
        // enter is tracked, and leaving clears it only if that same mech leaves.
        MechController mechController = collider.GetComponent<MechController>();
        if(mechController != null) {
            currentMech = mechController;
        }
    }

    void OnTriggerExit(Collider collider) {
        MechController mechController = collider.GetComponent<MechController>();
        if(mechController == currentMech) {
            currentMech = null;
        }
    }

}
