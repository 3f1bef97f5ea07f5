/*
 * Shows one tutorial HUD panel when a player-controlled vehicle enters the trigger, first setting
 * the global time scale to a configured value. If the game is effectively paused when the vehicle
 * arrives, a coroutine checks every frame and shows the panel once time resumes.
 */
using UnityEngine;
using System.Collections;

public class FTUETrigger : MonoBehaviour {

    public GameObject artContainer;
    public FTUETriggerType panelToShow;
    public float timeScale;

    void Start ()
    {
        // The art is removed at runtime while the trigger collider on this object remains.
        Destroy(artContainer);
    }

    void OnTriggerEnter (Collider other)
    {	
        if (other.CompareTag("Vehicle"))
        {
            Car car = other.GetComponent<Car>();

            // Finished, obstacle and AI cars never show a tutorial panel.
            if(car.IsFinished() || car.isObstacleCar || car.isAI)
            {
                return;
            }

            if (Time.timeScale < 0.01f)
            {
                StartCoroutine(DelayedDisplayFTUE());
            }
            else
            {
                DisplayFTUE();
            }
        }      
	}

    /// <summary>
    /// A yield of null still resumes every rendered frame even with timeScale near zero, so this
    /// loop keeps polling while the game is paused.
    /// </summary>
    IEnumerator DelayedDisplayFTUE()
    {
        while(Time.timeScale <= 0.01f)
        {
            yield return null;
        }

        DisplayFTUE();
    }

    void DisplayFTUE()
    {
        // Writes the global Time.timeScale, which stays in force for the whole game; for example,
        // 0.2 runs everything at a fifth of normal speed.
        Time.timeScale = timeScale;
        Car.currentPlayer.input.ResetGestures();

        // Enum values not listed show no panel, and SmashCrates maps to the downward-gesture
        // panel.
        switch (panelToShow)
        {
            case FTUETriggerType.LeftRight:
                HUDController.instance.FTUE_LeftRight(true);
                break;

            case FTUETriggerType.Objective:
                HUDController.instance.FTUE_Objective(true);
                break;

            case FTUETriggerType.SmashCrates:
                HUDController.instance.FTUE_Down(true);
                break;

            case FTUETriggerType.BoostSmash:
                HUDController.instance.FTUE_BoostSmash(true);
                break;
            case FTUETriggerType.BoostSmashSpecial:
                HUDController.instance.FTUE_BoostSmashSpecial(true);
                break;
        }
    }
}
