/*
 * Win sequence: WinBeginAnim eases the mech's local position toward zero each frame, and
 * WinEndAnim ends the level through the mech controller.
 */
using UnityEngine;
using System.Collections;

public class WinMech : MechMonoBehaviour
{
    public Animator mechAnimator;
    public float animSpeed = 5;

    void Start() {
        if(mechAnimator == null) {
            mechAnimator = GetComponent<Animator>();
        }
    }

    public void WinBeginAnim() {
        StartCoroutine(MoveToWinPos());
    }

    public void WinEndAnim() {
        mechController.EndLevel();
    }

    IEnumerator MoveToWinPos() {
        // Unity's Vector3 comparison tolerates tiny differences, so this easing loop can end.
        while(mechController.transform.localPosition != Vector3.zero) {
            mechController.transform.localPosition = Vector3.Lerp(mechController.transform.localPosition, Vector3.zero, Time.deltaTime * animSpeed);
            yield return null;
        }
    }
}
