using System.Collections;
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
    public float fadeTime = 0.25f;

    [Header("Currency Texts")]
    public Text coinsText;
    public Text gemsText;
    public Text fuelText;

    [Header("Lugnut Arrival")]
    public float lugnutPunchScale = 1.25f;
    public float lugnutPunchTime = 0.15f;

    private Coroutine fade;
    private float lugnutPunchTimer;

    void Awake()
    {
        instance = this;
    }

    void Update()
    {
        UpdateDisplay();

        if (lugnutPunchTimer > 0f)
        {
            lugnutPunchTimer = Mathf.Max(0f, lugnutPunchTimer - Time.unscaledDeltaTime);
            float scale = Mathf.Lerp(1f, lugnutPunchScale, lugnutPunchTimer / lugnutPunchTime);
            coinsText.transform.localScale = new Vector3(scale, scale, 1f);
        }
    }

    public void UpdateDisplay()
    {
        coinsText.text = Inventory.LugnutCount().ToString();
        gemsText.text = Inventory.LightningBoltCount().ToString();
        fuelText.text = Inventory.FuelCount().ToString();
    }

    /// <summary>
    /// Fades the bar in or out; instant skips the fade.
    /// </summary>
    public void ShowCurrencyBar(bool show, bool instant)
    {
        UpdateDisplay();

        if (fade != null)
        {
            StopCoroutine(fade);
            fade = null;
        }

        if (instant || !isActiveAndEnabled)
        {
            bar.alpha = show ? 1f : 0f;
            bar.gameObject.SetActive(show);
            return;
        }

        if (show && !bar.gameObject.activeSelf)
        {
            bar.alpha = 0f;
        }
        bar.gameObject.SetActive(true);
        fade = StartCoroutine(Fade(show ? 1f : 0f, !show));
    }

    /// <summary>
    /// A lugnut picked up in the race has flown into the coin text: the count is refreshed and the
    /// text swells briefly.
    /// </summary>
    public void OnLugnutReachedText()
    {
        UpdateDisplay();
        lugnutPunchTimer = lugnutPunchTime;
        coinsText.transform.localScale = new Vector3(lugnutPunchScale, lugnutPunchScale, 1f);
    }

    IEnumerator Fade(float targetAlpha, bool deactivateAtEnd)
    {
        float startAlpha = bar.alpha;
        float t = 0f;
        while (t < fadeTime)
        {
            t += Time.unscaledDeltaTime;
            bar.alpha = Mathf.Lerp(startAlpha, targetAlpha, t / fadeTime);
            yield return null;
        }
        bar.alpha = targetAlpha;
        fade = null;

        if (deactivateAtEnd)
        {
            bar.gameObject.SetActive(false);
        }
    }
}
