/*
 * Button that flips AssetBundleLoader's forceNoOTA flag and reloads the level list. It destroys
 * itself if forceNoOTA is already set at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleOTALocalLevels : MonoBehaviour
{
    public Text buttonText;

    void Awake()
    {
        if (AssetBundleLoader.Instance.forceNoOTA == false)
        {
            buttonText.text = "SWITCH TO LOCAL";
        }
        else
        {
            GameObject.Destroy(this.gameObject);
        }
    }

    public void ToggleOTA()
    {
        AssetBundleLoader.Instance.forceNoOTA = !AssetBundleLoader.Instance.forceNoOTA;

        // The levels are re-read right after the flip, so the list comes from the newly chosen
        // source.
        LevelsCSV.ReadLevels("Level_0", true);

        buttonText.text = "SWITCH TO " + (AssetBundleLoader.Instance.forceNoOTA ? "OTA" : "LOCAL");
    }
}
