using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's boost button: its image fills with the car's boost meter, and pressing it spends the
/// meter on a boost.
/// </summary>
public class BoostButton : MonoBehaviour
{
    public Image fillImage;

    public void SetBoostValue(float newValue)
    {
        fillImage.fillAmount = newValue;
    }

    public void Pressed()
    {
        Car.currentPlayer.ButtonTriggerBoost();
    }
}
