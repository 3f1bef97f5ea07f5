/*
 * One button in a group where only one is selected. It shows or hides its own screen and drives
 * the animator's ToggledOn bool and triggers, while UIToggleManager decides which button is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIToggleButton : MonoBehaviour
{
    public Animator anim;
    [SerializeField]
    private GameObject screenGameOject;
    [HideInInspector]
    public bool toggledOn;

    UIToggleManager toggleManager;

    /// <summary>
    /// Sets the starting state without firing the Enable or Disable triggers. The "On" trigger
    /// fires only when showOnAwake is true.
    /// </summary>
    public void Init(UIToggleManager _toggleManager, bool firstSelected, bool showOnAwake = false)
    {
        toggleManager = _toggleManager;

        toggledOn = firstSelected;

        anim.SetBool("ToggledOn", toggledOn);
        screenGameOject.SetActive(toggledOn);
        if (showOnAwake)
        {
            anim.SetTrigger("On");
        }
    }

    public void RegisterButtonAsActive()
    {
        screenGameOject.SetActive(true);
        toggledOn = true;
        anim.SetBool("ToggledOn", toggledOn);
        anim.SetTrigger("Enable");
    }
    public void DeregisterButton()
    {
        screenGameOject.SetActive(false);
        toggledOn = false;
        anim.SetBool("ToggledOn", toggledOn);
        anim.SetTrigger("Disable");
    }


    /// <summary>
    /// Clicking a button that is already on does nothing. Otherwise the manager deregisters the
    /// previous button and calls RegisterButtonAsActive on this one. This needs Init to have run
    /// first, or toggleManager is unset.
    /// </summary>
    public void Toggle()
    {
        if (toggledOn)
        {
            return;
        }
        toggleManager.RegisterActiveButton(this);
    }
}
