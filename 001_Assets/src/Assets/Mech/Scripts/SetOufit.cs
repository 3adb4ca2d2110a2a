/*
 * On start, swaps the mech animator's controller for the outfit entry indexed by the saved outfit
 * number.
 */
using UnityEngine;

public class SetOufit : MonoBehaviour
{
    public RuntimeAnimatorController[] outfits;
    public Animator mechAnimator;
    // Use this for initialization
    void Start()
    {
        mechAnimator.runtimeAnimatorController = outfits[SavesLoader.data.outfit];
    }
}
