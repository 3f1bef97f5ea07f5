using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text that shows the most fuel the tank holds (Inventory.maxFuel).
/// </summary>
public class FuelMaxDisplay : MonoBehaviour
{
    void OnEnable()
    {
        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        GetComponent<Text>().text = Inventory.maxFuel.ToString();
    }

    /// <summary>
    /// Refreshes every display that is on; the others refresh when they are enabled.
    /// </summary>
    public static void UpdateDisplays()
    {
        FuelMaxDisplay[] displays = FindObjectsOfType<FuelMaxDisplay>();
        for (int i = 0; i < displays.Length; i++)
        {
            displays[i].UpdateDisplay();
        }
    }
}
