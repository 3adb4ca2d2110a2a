/*
 * Counts TVs added against total and shows count/total, with a leading zero when total has two
 * digits, as in "07/12". It also drives the panel and TV animators, setting isFull when count
 * reaches total.
 */
using UnityEngine;

public class TvCounterHUD : MechMonoBehaviour {

	public Animator panelSprite;
	public Animator tvSprite;
	public TextMesh textSprite;

	public int total;

	public float addTvEffectDuration;

	public AnimationCurve addTvEffectCurve;

	int count = 0;
	// Use this for initialization
	void Start () {
		textSprite.renderer.sortingLayerName = "Menu 2";
	}


	public void AddTV(miniTVBehaviour tv){

		count++;
		textSprite.text = ((count < 10 && total > 9) ? "0" : "") + count+"/"+total;

		tvSprite.SetTrigger ("newTV");
		panelSprite.SetTrigger ("PanelEffect");
		panelSprite.SetBool ("isFull", total == count);
	}

	public void ResetCounter(){

		count = 0;

		textSprite.text = ((count < 10 && total > 9) ? "0" : "") + count+"/"+total;

	
	}
}
