/*
 * On each enable, writes the level's goal: avoid obstacles when untimed, otherwise finish within
 * finalRaceTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceConditionText : MonoBehaviour {
    Text text;

    void OnEnable() {
        if (!text) {
            text = GetComponent<Text>();
        }
        if (Global.CurrentLevelInfo.untimed) {
            text.text = "AVOID OBSTACLES";
        } else {
            text.text = "FINISH IN " + Global.CurrentLevelInfo.finalRaceTime + "s";
        }
    }
}
