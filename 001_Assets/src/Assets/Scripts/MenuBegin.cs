/*
 * On start, enables the given menu component and fades the view out.
 */
using UnityEngine;

public class MenuBegin : MonoBehaviour {

	public MonoBehaviour menu;

	public FadeInOutEffect fadeEffect;

	void Start () {

		menu.enabled = true;
		fadeEffect.FadeOut ();
	}
}
