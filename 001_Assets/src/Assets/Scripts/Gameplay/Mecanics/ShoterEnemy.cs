/*
 * A turret: after startDelay it aims canon at the mech every frame and fires a ShoterEnemyBullet
 * whenever shotCooldown has passed since the last shot. StartEffect restarts this loop.
 */
using UnityEngine;
using System.Collections;

public class ShoterEnemy : MechMonoBehaviour {
	public ShoterEnemyBullet bullet;
	public Transform canon;
	public float startDelay;
	private float lastShot;
	public float shotCooldown = 2;
	public Transform bulletPop;

	public void Start(){
		StartEffect();
	}
	
	public void StartEffect(){
		StopAllCoroutines();
		// A value of -100 makes the first cooldown check pass as soon as the delay ends.
		lastShot = -100;
		StartCoroutine(behaviour());
	}
	
	public void StopEffect(){
	}

	IEnumerator behaviour(){
		yield return new WaitForSeconds(startDelay);
		while (enabled) {
			Vector3 dir = (mechController.transform.position - canon.position).normalized;
			if(dir.x > 0){
				canon.right = dir;
				canon.localEulerAngles = new Vector3(0,0,canon.localEulerAngles.z);
			}else{
				// When the mech is on the left, the right axis is pointed away from it and then
				// turned 180° about z, leaving only a z rotation with the right axis back along
				// dir.
				canon.right = -dir;
				canon.localEulerAngles = new Vector3(0,0,(canon.localEulerAngles.z + 180) % 360);
			}

			if((lastShot + shotCooldown) < Time.time){
				Shot();
				lastShot = Time.time;
			}
			yield return null;
		}
	}

	public void Shot(){
		ShoterEnemyBullet newBullet = (Instantiate(bullet.gameObject)as GameObject).GetComponent<ShoterEnemyBullet>();
		// The bullet's direction is measured from the enemy's own position, not the canon's; the
		// bullet spawns at bulletPop.
		newBullet.dir = (mechController.transform.position - transform.position).normalized;
		newBullet.transform.position = bulletPop.position;
	}
}
