using UnityEngine;

/// <summary>
/// One screen of the menu or the HUD. PanelManager turns it on with defaultOnTransition and off
/// with defaultOffTransition.
/// </summary>
public class Panel : MonoBehaviour
{
    public enum TransitionType
    {
        On,
        Off
    }

    [Header("Transitions")]
    public TransitionType defaultOnTransition = TransitionType.On;
    public TransitionType defaultOffTransition = TransitionType.Off;

    public void Transition(TransitionType transition)
    {
        gameObject.SetActive(transition == TransitionType.On);
    }
}
