using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One level on the saga map. A level is open once the level before it has a star; a level that
/// asks for stars (LevelInfo.requiredStars) also stays shut behind its star gate until the player
/// has that many. Clicking an open level opens its details.
/// </summary>
public class LevelButton : MonoBehaviour
{
    public enum StarGateType
    {
        None,
        Closed,
        Open
    }

    [HideInInspector]
    public bool locked;
    [HideInInspector]
    public StarGateType starGateType;
    [HideInInspector]
    public int levelID;

    public Text label;

    [Header("State")]
    public GameObject lockedIcon;
    public GameObject starGate;

    [Header("Unlock")]
    public GameObject unlockParticles;
    public float unlockParticlesDelay = 0.5f;

    private Button button;
    private Image image;
    private Color defaultColour;
    private bool previousLevelFinished;

    void Awake()
    {
        button = GetComponent<Button>();
        image = GetComponent<Image>();
        defaultColour = image.color;
    }

    public void Init()
    {
        LevelInfo info = LevelsCSV.GetLevelInfo(levelID);
        previousLevelFinished = levelID == 0 || PlayerPrefs.GetInt("finishedLevel_" + (levelID - 1), 0) > 0;

        if (info.requiredStars > 0)
        {
            starGateType = Inventory.StarCount() >= info.requiredStars ? StarGateType.Open : StarGateType.Closed;
        }
        else
        {
            starGateType = StarGateType.None;
        }

        locked = !previousLevelFinished || starGateType == StarGateType.Closed;

        image.color = defaultColour;
        button.enabled = true;
        ShowLockState();
    }

    /// <summary>
    /// An open level becomes the current level and its details open. A level shut only by its
    /// star gate says that more stars are needed; any other locked level does nothing.
    /// </summary>
    public void Clicked()
    {
        if (locked)
        {
            if (previousLevelFinished && starGateType == StarGateType.Closed)
            {
                SagaNodesManager.instance.moreStarsRequiredPanel.SetActive(true);
            }

            return;
        }

        Global.CurrentLevelInfo = LevelsCSV.GetLevelInfo(levelID);
        MissionDetails.instance.Open();
    }

    public void UnlockLevel()
    {
        locked = false;
        previousLevelFinished = true;
        starGateType = StarGateType.None;
        ShowLockState();
    }

    public void PlayUnlockParticlesDelayed()
    {
        StartCoroutine(PlayUnlockParticles());
    }

    IEnumerator PlayUnlockParticles()
    {
        yield return new WaitForSeconds(unlockParticlesDelay);

        // Switching off and on restarts the effect.
        unlockParticles.SetActive(false);
        unlockParticles.SetActive(true);
    }

    /// <summary>
    /// Greys the button by the given amount and stops it taking clicks, for a tutorial step that
    /// points elsewhere. Init restores it.
    /// </summary>
    public void DarkenForFTUE(float colourReduction)
    {
        image.color = new Color(image.color.r - colourReduction, image.color.g - colourReduction, image.color.b - colourReduction, image.color.a);
        button.enabled = false;
    }

    void ShowLockState()
    {
        lockedIcon.SetActive(locked);
        starGate.SetActive(starGateType == StarGateType.Closed);
        button.interactable = !locked || (previousLevelFinished && starGateType == StarGateType.Closed);
    }
}
