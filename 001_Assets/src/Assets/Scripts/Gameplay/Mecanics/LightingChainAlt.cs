/*
 * Extends the lightning chain with sources that alternate between active and idle. After the base
 * Start, it starts a coroutine and restarts it whenever the inherited mech dies. The coroutine
 * forces every source animator into the activeStart state, waits startDelay, and then, each time
 * altPulsationTime passes, sets every animator to the opposite of isActive and triggers Switch.
 * Between switches it reads isActive back from the animators' current states and shows
 * blinkingObject to match.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightingChainAlt : LightingChain
{
    public static int activeHash = Animator.StringToHash("Base.Active"); // Hash of the "Active" animation
    public static int idleHash = Animator.StringToHash("Base.Idle"); // Hash of the "Idle" animation

    public Animator[] SourceAnimators;

    public GameObject blinkingObject;
    public float altPulsationTime = 2f;
    public float startDelay;
    public bool activeStart;
    public bool isActive;

    MechSoundsManager.Sound _source1Sound;
    /// <summary>
    /// Created on first read at SourceAnimators[0]. The source2Sound property below uses
    /// SourceAnimators[1], so that array needs two entries before it is read.
    /// </summary>
    MechSoundsManager.Sound source1Sound
    {
        get
        {
            if (_source1Sound == null)
            {
                _source1Sound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.light_chain_alt_source, SourceAnimators[0].transform, true);
            }
            return _source1Sound;
        }
    }

    MechSoundsManager.Sound _source2Sound;
    MechSoundsManager.Sound source2Sound
    {
        get
        {
            if (_source2Sound == null)
            {
                _source2Sound = MechSoundsManager.Instance.AddSoundAt(MechSoundsManager.mechSounds.light_chain_alt_source, SourceAnimators[1].transform, true);
            }
            return _source2Sound;
        }
    }

    protected override void Start()
    {
        base.Start();
        mechController.OnDeathEvent += onMechDeath;

        StartEffect();
    }

    public void StartEffect()
    {
        StopAllCoroutines();
        // The coroutine is started by name. StopAllCoroutines still stops it on the next call.
        StartCoroutine("behaviour");
    }

    public void StopEffect()
    {

    }

    void onMechDeath()
    {
        StartEffect();
    }

    IEnumerator behaviour() {
        isActive = activeStart;
        blinkingObject.SetActive(isActive);
        foreach(Animator sourceAnimator in SourceAnimators)
        {
            sourceAnimator.SetBool("Active", isActive);
            sourceAnimator.SetTrigger("ForceState");
        }
        yield return new WaitForSeconds(startDelay);

        float currentTime = 0f;
        while (enabled) {
            // On a switch frame, time does not advance and is reset, so each switch happens a
            // little after altPulsationTime has passed.
            if(currentTime > altPulsationTime)
            {
                foreach (Animator sourceAnimator in SourceAnimators)
                {
                    sourceAnimator.SetBool("Active", !isActive);
                    sourceAnimator.SetTrigger("Switch");
                }
                currentTime = 0f;
            }
            else
            {
                foreach (Animator sourceAnimator in SourceAnimators)
                {
                    // isActive changes only once an animator has reached the Idle or Active state,
                    // so blinkingObject follows the finished transition, not the Switch request.
                    // If the animators disagree, the last one in the array wins.
                    if (sourceAnimator.GetCurrentAnimatorStateInfo(0).nameHash == idleHash) // If the animation is in the "Idle" part
                    {
                        isActive = false;
                    }
                    else if (sourceAnimator.GetCurrentAnimatorStateInfo(0).nameHash == activeHash) // If the animation is in the "Active" part
                    {
                        isActive = true;
                    }
                }
                if(blinkingObject.activeSelf != isActive) {
                    blinkingObject.SetActive(isActive);
                }
                currentTime += Time.deltaTime;
            }
            yield return null;
        }

        
    }
}
