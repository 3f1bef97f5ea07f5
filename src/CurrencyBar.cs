using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar at the top of the screen with the coins, gems and fuel the wallet holds. Fuel refills
/// with time and several wallet changes don't report back, so the texts are refreshed every frame.
/// </summary>
public class CurrencyBar : MonoBehaviour
{
    public static CurrencyBar instance;

    [Header("Bar")]
    public CanvasGroup bar;

    [Header("Currency Texts")]
    public Text coinsText;
    public Text gemsText;
    public Text fuelText;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        UpdateDisplay();
    }

    public void UpdateDisplay()
    {
        coinsText.text = Inventory.LugnutCount().ToString();
        gemsText.text = Inventory.LightningBoltCount().ToString();
        fuelText.text = Inventory.FuelCount().ToString();
    }

    /// <summary>
    /// Shows or hides the bar with the current balances.
    /// </summary>
    public void ShowCurrencyBar(bool show, bool instant)
    {
        UpdateDisplay();
        bar.gameObject.SetActive(show);
    }

    /// <summary>
    /// A lugnut picked up in the race has flown into the coin text: the count is refreshed.
    /// </summary>
    public void OnLugnutReachedText()
    {
        UpdateDisplay();
    }
}
