/*
 * Holds four inspector-set addresses and exposes one parameterless handler for each, so that each
 * can be wired to a UI button that passes its string to Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;


public class URLOpener : MonoBehaviour
{
    public string url_privacy;
    public string url_eula;

    public string url_moreNick;
    public string url_seeTheMovie;

    public void OpenURL_Privacy()
    {
        Application.OpenURL(url_privacy);
    }

    public void OpenURL_EULA()
    {
        Application.OpenURL(url_eula);
    }

    public void OpenURL_MoreNick()
    {
        Application.OpenURL(url_moreNick);
    }

    public void OpenURL_SeeTheMovie()
    {
        Application.OpenURL(url_seeTheMovie);
    }
}
