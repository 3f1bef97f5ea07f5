using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class LocalisedImage
{
    public LocManager.Languages language;
    public Sprite localisedImage;
}
/// <summary>
/// Loads a Resources texture named defaultPath plus the language enum name, falling back to the
/// texture set at Start.
/// </summary>
public class LocalisedImageSwitch : MonoBehaviour
{
    private Texture defaultTexture;
    public RawImage imageToSwitch;
    private bool loadedImage = false;
    public string defaultPath;

    void Start()
    {
        UpdateImage();
    }



    public void UpdateImage()
    {
        // Captured on the first switch, from Start or from a language change that came before it,
        // so the fallback is the texture set in the scene.
        if (defaultTexture == null) defaultTexture = imageToSwitch.texture;
        // Unloads the previous language texture only when this class loaded it, never the default.
        if (loadedImage == true)
        {
            Resources.UnloadAsset(imageToSwitch.texture);
            loadedImage = false;
        }
        // For example a defaultPath of "UI/Logo_" with French loads "UI/Logo_French".
        Texture newTexture = Resources.Load<Texture>(defaultPath + LocManager.Instance.CurrentLanguage.ToString());
        if (newTexture != null)
        {
            loadedImage = true;
            imageToSwitch.texture = newTexture;
        }
        else
        {
            imageToSwitch.texture = defaultTexture;
        }
    }
}
