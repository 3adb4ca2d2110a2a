/*
 * Fires a flame on a timer: after startDelay it loops while enabled, triggering the Fire animation
 * and enabling the hurt box for duration, then disabling the box for cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Feu : MonoBehaviour
{
    public Animator flame;
    public BoxCollider box;
    public float startDelay;
    public float duration = 1f;    //duration of torch flame
    public float cooldown = 2f;    //cooldown between torch flames

    private static int nameHashFire = Animator.StringToHash("Base.Flame");

    void Start()
    {
        StartEffect();
    }


    public void StartEffect()
    {
        StopAllCoroutines();
        // With the defaults, one cycle lasts 3 seconds, with the box active for the first second.
        StartCoroutine(behaviour());
    }

    IEnumerator behaviour()
    {
        yield return new WaitForSeconds(startDelay);
        while (enabled)
        {
            flame.SetTrigger("Fire");
            box.enabled = true;
            yield return new WaitForSeconds(duration);
            box.enabled = false;
            yield return new WaitForSeconds(cooldown);
        }
    }
}
