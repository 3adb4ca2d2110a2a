/*
 * Shows entry i of spriteTab on spriteRenderer; i must index into the array.
 */
using UnityEngine;

public class ChangeSprite : MonoBehaviour {

	public Sprite[] spriteTab;
	public SpriteRenderer spriteRenderer;

	public void SetSprite (int i) {
		spriteRenderer.sprite = spriteTab[i];
	}
}
