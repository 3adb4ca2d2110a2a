/*
 * Timed phase with a cooldown. A timer counts up every frame. ActivePhase restarts the timer and
 * starts the phase only once the timer exceeds cooldownDuration. Update ends the phase after
 * phaseDuration and raises OnPhaseEnd once.
 */
using UnityEngine;

public class PhaseShift : MonoBehaviour
{

    public float phaseDuration = 2;
    public float cooldownDuration = 2;
    public float currentTimePhase = 0;
    public bool phaseActive = false;
    //VFX
    public GameObject debugDisplay;

    public event PhaseEnd OnPhaseEnd;
    public delegate void PhaseEnd();

    void Start() {
        debugDisplay.SetActive(phaseActive);
    }


    public void ActivePhase() {
        if(currentTimePhase > cooldownDuration) {
            currentTimePhase = 0;
            phaseActive = true;
        }
    }

    void Update() {
        currentTimePhase += Time.deltaTime;
        if(phaseActive && currentTimePhase > phaseDuration) {
            phaseActive = false;
            if(OnPhaseEnd != null) {
                OnPhaseEnd();
            }
        }
        debugDisplay.SetActive(phaseActive);
    }

    public float getRemainingTime() {
        // Cooldown counts from activation: 0.5 s after it, with cooldownDuration 2, this returns
        // 1.5.
        float res = cooldownDuration - currentTimePhase;
        return (res < 0) ? 0 : res;
    }
}
