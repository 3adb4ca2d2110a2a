using UnityEngine;

public class BossPopSecurity : MonoBehaviour {
    public BossBehaviour boss;

    void OnTriggerEnter(Collider other) {
        if (other.CompareTag("Hero")) {
            boss.CancelPopBoss();
        }
    }
}
