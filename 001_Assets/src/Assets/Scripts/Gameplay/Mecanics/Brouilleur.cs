/*
 * Swings fluxRotating back and forth about this object's forward axis, and shows a mech's noise
 * effect while the mech is inside this trigger. Start launches one coroutine that waits startDelay
 * and then works once per frame while enabled: it reverses fluxDir at each end of the swing, turns
 * the current angle into a curve parameter, and rotates by speed scaled by that curve.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Brouilleur : MonoBehaviour {

    public Transform fluxRotating;
    public float startDelay;
    public AnimationCurve speedCurve;
    public float angleLimit = 15f;
    public float speed = 5f;
    //Private
    private float fluxDir = 1f;


    private void Start() {
        StartEffect();
    }


    public void StartEffect()
    {
        // Stopping first means a second call restarts the swing instead of running two loops at
        // once.
        StopAllCoroutines();
        StartCoroutine(behaviour());
    }

    IEnumerator behaviour() {
        yield return new WaitForSeconds(startDelay);

        Vector3 dir = new Vector3(0, -1, 0);
        float angleToReach = 1f;



        while (enabled) {
            // The reversal windows are 60..90 going one way and 270..300 (that is -90..-60) going
            // the other, so the swing stays near -60..60.
            if (fluxDir > 0 && fluxRotating.localEulerAngles.z > 60f && fluxRotating.localEulerAngles.z < 90f ||
                fluxDir < 0 && fluxRotating.localEulerAngles.z > 270f && fluxRotating.localEulerAngles.z < 300f) //Changement de direction de l'arc
            {
                fluxDir = -fluxDir;
            }

            // Angles above 270 are read as negative, so eval is 60 minus the signed angle and lies
            // in 0..120. When fluxDir is positive it is mirrored to 60 plus the angle. Example: z
            // = 30 with fluxDir = 1 gives 30, then 90, so the curve is sampled at 0.75.
            float eval;
            if (fluxRotating.localEulerAngles.z > 270f)
            {
                eval = 60 - (fluxRotating.localEulerAngles.z - 360);
            }
            else
            {
                eval = 60 - fluxRotating.localEulerAngles.z;
            }

            if (fluxDir > 0)
            {
                eval = 120 - eval;
            }

            float rotation = (speed * Time.deltaTime) * fluxDir * speedCurve.Evaluate(eval/120f);

            fluxRotating.RotateAround(transform.forward, rotation);

            yield return null;
        }
    }

    private void OnTriggerEnter(Collider collider) {
        MechController mechContoller = collider.GetComponent<MechController>();
        if(mechContoller != null) {
            mechContoller.noiseEffect.Show();
        }
    }

    private void OnTriggerExit(Collider collider) {
        MechController mechContoller = collider.GetComponent<MechController>();
        if(mechContoller != null) {
            mechContoller.noiseEffect.Hide();
        }
    }
}
