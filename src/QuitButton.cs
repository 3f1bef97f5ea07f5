/*
 * Quit closes the application through Application.Quit.
 */
using UnityEngine;

public class QuitButton : MonoBehaviour {

	public void Quit() {
        Application.Quit();
    }
}
