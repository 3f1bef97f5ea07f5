using UnityEngine;

public class LocalisedURLOpener : MonoBehaviour
{
    public int CSVLineNo = 1;
    public LocManager.Categories Category;
    private string urlToOpen;
    public string defaultUrlToOpen;
    // Use this for initialization
    void Start()
    {
        RefreshText();
    }
    public void RefreshText()
    {
        bool useExtraSupportFont;
        float? overrideFontSizePercentage;
        // The default is used when the lookup fails or gives an empty string.
        if (!LocManager.Instance.Get(Category, CSVLineNo, out urlToOpen, out useExtraSupportFont, out overrideFontSizePercentage) || string.IsNullOrEmpty(urlToOpen))
        {
            urlToOpen = defaultUrlToOpen;
        }
    }

    public void OpenURL()
    {
        Application.OpenURL(urlToOpen);
    }
}
