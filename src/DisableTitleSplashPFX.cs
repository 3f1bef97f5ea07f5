/*
 * Hides the title splash effect while this object is enabled and shows it again when it is
 * disabled.
 */
using UnityEngine;

public class DisableTitleSplashPFX : MonoBehaviour
{
    void OnEnable()
    {
        TitleSplashPFX.visible = false;
    }
    void OnDisable()
    {
        TitleSplashPFX.visible = true;
    }
}
