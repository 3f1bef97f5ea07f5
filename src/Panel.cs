using UnityEngine;

/// <summary>
/// One screen of the menu or the HUD. PanelManager turns it on, and off with defaultOffTransition.
/// </summary>
public class Panel : MonoBehaviour
{
    public enum TransitionType
    {
        On,
        Off
    }

    public TransitionType defaultOffTransition = TransitionType.Off;

    public void Transition(TransitionType transition)
    {
        gameObject.SetActive(transition == TransitionType.On);
    }
}
