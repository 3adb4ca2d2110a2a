/*
 * Forwards the launch sprite's ShotReady animation event to its laser, which acts on it only while
 * loaded.
 */
using UnityEngine;

public class LaunchSpriteBehaviour : MonoBehaviour {

	public BossCapaLaser laser;
	

	public void ShotReady() {
		laser.ShotReady();
	}
}
