using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boss drag race. Each gear the engine climbs to the redline over gearTime, shown on the
/// shift meter; a tap shifts up, and a shift within the tolerance of the shift point is a perfect
/// shift. Two bars show how far the player and the boss are along the race distance.
/// </summary>
public class BossMinigame : MonoBehaviour
{
    public static BossMinigame instance;

    [HideInInspector]
    public bool hasShownFTUE;

    [Header("Shift Meter")]
    public Image shiftMeter;
    [Tooltip("Seconds for the engine to climb from a shift to the redline")]
    public float gearTime = 1.2f;
    [Tooltip("Point of the meter (0 to 1) where a shift is perfect")]
    [Range(0f, 1f)]
    public float shiftPoint = 0.85f;

    [Header("Progress")]
    public Slider playerProgress;
    public Slider aiProgress;

    [Header("Tutorial")]
    [Tooltip("Seconds after the start before the tapping prompt; taps before it are only counted")]
    public float ftueDelay = 1f;

    private bool started;
    private float gearStartTime;

    void Awake()
    {
        instance = this;
    }

    public bool HasStarted()
    {
        return started;
    }

    public void StartMinigame()
    {
        started = true;
        hasShownFTUE = false;
        gearStartTime = Time.time;
        StartCoroutine(ShowFTUE());
    }

    /// <summary>
    /// A player who has not tapped by the end of the delay is shown the prompt, with time stopped
    /// and the meter held on the shift point; the car's next tap hides it and restarts time.
    /// </summary>
    IEnumerator ShowFTUE()
    {
        yield return new WaitForSeconds(ftueDelay);

        if (Car.currentPlayer.BossFTUECount() == 0)
        {
            gearStartTime = Time.time - gearTime * shiftPoint;
            HUDController.instance.ShowBossMinigameFTUE(true);
            Time.timeScale = 0f;
        }

        hasShownFTUE = true;
    }

    /// <summary>
    /// How far the current gear has climbed, 0 at the shift and 1 at the redline, where it stays.
    /// </summary>
    float GearProgress()
    {
        return Mathf.Clamp01((Time.time - gearStartTime) / gearTime);
    }

    /// <summary>
    /// Shifts up. True for a perfect shift, which also counts towards the player's perfect shifts.
    /// </summary>
    public bool Tap(float tolerance)
    {
        bool success = Mathf.Abs(GearProgress() - shiftPoint) <= tolerance;
        gearStartTime = Time.time;

        if (success)
        {
            Car.currentPlayer.IncrementPerfectShifts();
        }

        return success;
    }

    public void UpdateAIProgress(float progress)
    {
        aiProgress.value = progress;
    }

    public void UpdatePlayerProgress(float progress)
    {
        playerProgress.value = progress;
    }

    void Update()
    {
        if (started)
        {
            shiftMeter.fillAmount = GearProgress();
        }
    }
}
