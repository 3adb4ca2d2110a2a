/*
 * On enable, detaches itself and triggers the "CollectEffect" animation. HideCollectSprite hides
 * it, puts it back at the origin of miniTV and disables the component, so the next enable replays
 * the effect.
 */
using UnityEngine;

public class MiniTVCollect : MonoBehaviour {

    public Animator collectAnimator;
    public SpriteRenderer spriteR;
    public Transform miniTV;

    private bool needsDestroy;

    public void OnEnable()
    {
        transform.parent = null;
        spriteR.enabled = true;
        collectAnimator.enabled = true;
        collectAnimator.SetTrigger("CollectEffect");
    }

    public void HideCollectSprite()
    {
        collectAnimator.enabled = false;
        spriteR.enabled = false;
        transform.parent = miniTV;
        transform.localPosition = Vector3.zero;
        enabled = false;
    }
}
