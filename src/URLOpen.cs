/*
 * Button handler that opens the inspector-set urlToOpen with Application.OpenURL.
 */
using UnityEngine;

public class URLOpen : MonoBehaviour
{
    public string urlToOpen;

    public void UrlToOpen()
    {
        Application.OpenURL(urlToOpen);
    }
}
