using UnityEngine;

public class BossDepop : MonoBehaviour {
    public bool horizontal;
    public Animator portalAnimator;

    void OnTriggerEnter(Collider other) {
        BossBehaviour boss = other.GetComponent<BossBehaviour>();
        if (boss != null && boss.isSpawn) {
            boss.DepopBoss(this, horizontal);
        }
    }

    public void DisapearAnimation(Vector3 position) {
        portalAnimator.transform.position = position;
        portalAnimator.SetTrigger("Disapear");
    }
}
