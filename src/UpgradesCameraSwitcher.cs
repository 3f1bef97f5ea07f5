/*
 * Ties InputHandler's upgrade-screen mode to this object's enabled state: on when enabled, off
 * when disabled.
 */
using UnityEngine;

public class UpgradesCameraSwitcher : MonoBehaviour
{
    private void OnEnable()
    {
        InputHandler.instance.SetUpgradeScreenMode(true);
    }

    private void OnDisable()
    {
        InputHandler.instance.SetUpgradeScreenMode(false);
    }
}
