using UnityEngine;
using UnityEngine.UI;


public class RestartGamePausePanel : MonoBehaviour {
    public Button refuelButton;
    public Image fuelButtonImage;

    public Sprite enabledSprite;
    public Sprite disabledSprite;

    /// <summary>
    /// On each enable, the refuel button is usable with its normal sprite only when fuel covers the
    /// level's fuelCost.
    /// </summary>
    void OnEnable () {
        if (Inventory.FuelCount() < Global.CurrentLevelInfo.fuelCost) {
            refuelButton.interactable = false;
            fuelButtonImage.sprite = disabledSprite;
        } else {
            fuelButtonImage.sprite = enabledSprite;
            refuelButton.interactable = true;
        }
   }
}
