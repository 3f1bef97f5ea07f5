using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base component for contols that have a single Text element on a UI object
/// 
/// This component pulls and updates references to UI control instances
/// </summary>

public class UILabelBase : MonoBehaviour
{
    protected Text LabelText;

    /// <summary>
    /// Throwing here stops the object at setup when the Text component is missing.
    /// </summary>
    protected virtual void Awake()
    {
        this.LabelText = GetComponent<Text>();
        if (this.LabelText == null)
        {
            throw new UnityException("Could not find Text component attached to '" + gameObject.name + "'");
        }
    }
}
