/*
 * Erases all saved preferences, sets the tutorial step and age gate flags again, then quits.
 */
using UnityEngine;

public class ResetAllButFTUEButton : MonoBehaviour {

	public void ResetAllButFTUE(){
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetInt("playedTutorial", 6);
		PlayerPrefs.SetInt("ShownAgeGate", 1);
		Application.Quit();
	}
}
