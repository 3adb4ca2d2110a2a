/*
 * Drives a set of gears together. StartRotateGears starts each one at speed 1 in the chosen
 * direction, UpdateGearsSpeed changes their shared speed, and StopRotateGears halts them all.
 */
using UnityEngine;

public class GearEffect : MonoBehaviour {
    public Melretra.ObjectRotateEuler[] gears;
    public float gearSpeed = 1;
    public bool invRotation;

    public void StartRotateGears(bool invRot = false)
    {
        gearSpeed = 1;
        invRotation = invRot;

        for (int i = 0; i < gears.Length; i++)
        {
            gears[i].StartRotate();
            gears[i].speed2 = invRotation ? -gearSpeed : gearSpeed;
        }
    }

    public void StopRotateGears()
    {
        for (int i = 0; i < gears.Length; i++)
            gears[i].StopRotate();
    }

    public void UpdateGearsSpeed(float speed)
    {
        // The direction chosen at the last StartRotateGears call is kept, so a negative
        // invRotation flips the sign of any new speed.
        gearSpeed = speed;

        for (int i = 0; i < gears.Length; i++)
            gears[i].speed2 = invRotation ? -gearSpeed : gearSpeed;
    }
}
