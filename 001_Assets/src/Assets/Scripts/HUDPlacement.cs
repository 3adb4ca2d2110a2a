/*
 * Writes the current world and level, one-based, into levelCurrent using 20 levels per world after
 * one leading scene: build index 45 shows "3-5".
 */
using UnityEngine;

public class HUDPlacement : MonoBehaviour {

	public GameObject counters;
	public TextMesh levelCurrent;

	// Use this for initialization
	void Start () {
	
		int currentLevel = Application.loadedLevel - 1;
		int currentWorld = 0;
		while(currentLevel > 19)
		{
			currentLevel -= 20;
			currentWorld ++;
		}
		levelCurrent.text = ""+(currentWorld+1) + "-" + (currentLevel+1);
	}

}
