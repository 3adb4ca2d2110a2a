using UnityEngine;

public class BossPop : MonoBehaviour {
    public BossBehaviour boss;
    public Transform spawnPoint;

    void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Hero")) {
            boss.PopBoss(spawnPoint.position);
        }
    }
}
