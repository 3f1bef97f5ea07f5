using System.Collections;
using UnityEngine;

/// <summary>
/// When a race starts, one fuel can per unit of the level's fuel cost flies from the fuel display
/// to the play button, one every iconInterval seconds (MenuLogic waits that long before loading
/// the race).
/// </summary>
public class FuelDoober : MonoBehaviour
{
    public static FuelDoober instance;

    [Header("Doober")]
    // Inactive template of the flying can, placed where the cans start.
    public GameObject fuelIcon;
    public Transform target;
    public float iconInterval = 0.35f;
    public float flightTime = 0.3f;

    [Header("Audio")]
    public string dooberSound = "SFX/UI/Garage/FuelDoober";

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shows the cans for the current level's fuel cost; a player who can't pay it sees none.
    /// </summary>
    public void ShowDoober()
    {
        int fuelCost = Global.CurrentLevelInfo.fuelCost;
        if (fuelCost > Inventory.FuelCount())
        {
            return;
        }
        StartCoroutine(LaunchIcons(fuelCost));
    }

    IEnumerator LaunchIcons(int count)
    {
        for (int i = 0; i < count; i++)
        {
            StartCoroutine(FlyIcon());
            yield return new WaitForSeconds(iconInterval);
        }
    }

    IEnumerator FlyIcon()
    {
        GameObject icon = Instantiate(fuelIcon, fuelIcon.transform.parent);
        Transform iconTransform = icon.transform;
        Vector3 start = fuelIcon.transform.position;
        icon.SetActive(true);
        AudioManager.Instance.PlaySfx(dooberSound);

        float t = 0f;
        while (t < flightTime)
        {
            t += Time.deltaTime;
            iconTransform.position = Vector3.Lerp(start, target.position, t / flightTime);
            yield return null;
        }

        Destroy(icon);
        Inventory.UpdateDisplay();
    }
}
