/*
 * Keeps at most one child UIToggleButton active. Each enable re-collects the child buttons and
 * resets them so that only defaultToggleButton starts on. Switching goes through
 * RegisterActiveButton, which turns the old button off before turning the new one on.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggleManager : MonoBehaviour
{
    UIToggleButton activeButton;
    public UIToggleButton defaultToggleButton;
    public bool showOnAwake = true;

    UIToggleButton[] toggleButtons;

    public void Init()
    {
        // Without an argument, GetComponentsInChildren skips inactive children, so buttons that
        // are inactive at enable time are neither initialised nor reachable by index.
        toggleButtons = GetComponentsInChildren<UIToggleButton>();
        activeButton = defaultToggleButton;
        for(int i = 0; i < toggleButtons.Length; i++)
        {
            toggleButtons[i].Init(this, (defaultToggleButton == toggleButtons[i]), showOnAwake);
        }
    }

    void OnEnable()
    {
        Init();
    }

    /// <summary>
    /// Out-of-range indexes are ignored silently.
    /// </summary>
    public void RegisterActiveButton(int _index)
    {
        if (_index >= 0 && _index < toggleButtons.Length)
        {
            RegisterActiveButton(toggleButtons[_index]);
        }
    }

    public void RegisterActiveButton(UIToggleButton _activeButton)
    {
        // Re-selecting the current button is a no-op. If nothing was active before, the deregister
        // step is skipped.
        if(activeButton != _activeButton)
        {
            if(activeButton)
            {
                activeButton.DeregisterButton();
            }
            activeButton = _activeButton;
            activeButton.RegisterButtonAsActive();
        }
    }


    void DeregisterActiveButton()
    {
        if(activeButton)
        {
            activeButton.DeregisterButton();
            activeButton = null;
        }
    }

    /// <summary>
    /// Every child is turned off and none is left active, so the next RegisterActiveButton call has
    /// nothing to deregister.
    /// </summary>
    public void DeregisterAllButtons(bool _playAnim)
    {
        for(int i = 0; i < toggleButtons.Length; i++)
        {
            toggleButtons[i].DeregisterButton();
        }
        activeButton = null;
    }
}
