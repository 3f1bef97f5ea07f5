using UnityEngine;

/// <summary>
/// Turns the screens on and off by PanelID. panels holds one Panel for each PanelID, in the
/// enum's order.
/// </summary>
public class PanelManager : MonoBehaviour
{
    public static PanelManager Instance;

    public Panel[] panels;

    void Awake()
    {
        Instance = this;
    }

    public void EnableScreen(PanelID id)
    {
        panels[(int)id].Transition(Panel.TransitionType.On);
    }

    public void DisableScreen(PanelID id)
    {
        Panel panel = panels[(int)id];
        panel.Transition(panel.defaultOffTransition);
    }

    /// <summary>
    /// Every other screen that is on goes off, then this one comes on.
    /// </summary>
    public void EnableOnlyScreen(PanelID id)
    {
        for (int i = 0; i < panels.Length; i++)
        {
            if (i != (int)id && panels[i].gameObject.activeSelf)
            {
                DisableScreen((PanelID)i);
            }
        }
        EnableScreen(id);
    }
}
