/*
 * When its object wakes, converts each configured name to a mechMusic value and asks the music
 * manager to transition to one track, stop others and start some silently.
 */
using UnityEngine;

public class StartMusic : MonoBehaviour {
	
	public string musicToPlay;
	public string[] silentList = new string[0];
	public string[] toStopList = new string[0];
	
	public float transitionDuration = 1;
	
	void Awake(){
		// Enum.Parse throws if a name does not match a mechMusic member exactly, including an
		// empty musicToPlay.
		MechMusicManager.Instance.Transition((MechMusicManager.mechMusic)System.Enum.Parse(typeof(MechMusicManager.mechMusic), musicToPlay), transitionDuration);

		// Stops run after the transition request, and silent starts come last.
		for (int i = 0; i < toStopList.Length; i++) {
			MechMusicManager.Instance.StopMusic((MechMusicManager.mechMusic)System.Enum.Parse(typeof(MechMusicManager.mechMusic), toStopList[i]));
		}

		for (int i = 0; i < silentList.Length; i++) {
			MechMusicManager.Instance.PlayMusicSilent((MechMusicManager.mechMusic)System.Enum.Parse(typeof(MechMusicManager.mechMusic), silentList[i]));
		}
	}

}
