using UnityEngine;

/// <summary>
/// The panel shown when a race is failed. On a player's first race the elements that only make
/// sense after the tutorial are taken off it.
/// </summary>
public class FailPanel : MonoBehaviour
{
    public static FailPanel instance;

    [Tooltip("Hidden while the tutorial has not been played")]
    public GameObject[] nonTutorialElements;

    void Awake()
    {
        instance = this;
    }

    public void RemoveNonTutorialElements()
    {
        for (int i = 0; i < nonTutorialElements.Length; i++)
        {
            nonTutorialElements[i].SetActive(false);
        }
    }
}
