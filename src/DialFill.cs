using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stat dial: its Image fills with the selected car's upgrade step for its stat, in quarters
/// (CarUpgrades.numberOfUpgrades steps). A None dial is left as it is.
/// </summary>
public class DialFill : MonoBehaviour
{
    public DialType dialType;

    private Image image;

    public void OnEnable()
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }

        string carName = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName;
        string key;
        switch (dialType)
        {
            case DialType.Speed:
                key = carName + "_level_speed";
                break;
            case DialType.Accel:
                key = carName + "_level_accel";
                break;
            case DialType.Special:
                key = carName + "_level_boost";
                break;
            default:
                return;
        }

        image.fillAmount = (float)PlayerPrefs.GetInt(key, 0) / CarUpgrades.numberOfUpgrades;
    }
}
