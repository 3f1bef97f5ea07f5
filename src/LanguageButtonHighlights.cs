using UnityEngine;

/// <summary>
/// Lights the highlight of the language button for the language in use.
/// </summary>
public class LanguageButtonHighlights : MonoBehaviour
{
    public static LanguageButtonHighlights instance;

    // One per LocManager.Languages value, in that order.
    public GameObject[] highlights;

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        UpdateLanguageButtonHighlights();
    }

    public void UpdateLanguageButtonHighlights()
    {
        int current = (int)LocManager.Instance.CurrentLanguage;
        for (int i = 0; i < highlights.Length; i++)
        {
            highlights[i].SetActive(i == current);
        }
    }
}
