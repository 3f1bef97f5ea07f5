using Fabric;
using UnityEngine;

/// <summary>
/// The rev meter shown during the start countdown. Pressing (holding, or a tap that blips the
/// throttle for a moment) revs the engine and the needle climbs; off the throttle it sinks back.
/// At the launch the needle should sit on the sweet spot: RevScore is its distance from it, so
/// lower is better, and the car compares it with Global.revGameTolerance.
/// </summary>
public class RevMiniGame : MonoBehaviour
{
    public static RevMiniGame instance;

    [HideInInspector]
    public bool isRevving;

    [Header("Meter")]
    public Transform needle;
    [Tooltip("Needle angle (z) at no revs and at full revs")]
    public float needleMinAngle = 120f;
    public float needleMaxAngle = -120f;
    [Range(0f, 1f)]
    public float sweetSpot = 0.75f;

    [Header("Throttle")]
    [Tooltip("Rise of the needle per second while revving (full scale is 1)")]
    public float revRiseSpeed = 4.5f;
    [Tooltip("Fall of the needle per second off the throttle")]
    public float revFallSpeed = 0.06f;
    [Tooltip("How long a tap keeps the throttle open")]
    public float blipTime = 0.15f;

    [Header("Sound")]
    public string accelMeterEvent = "SFX/Engine/RevMini/AccelMeter";

    private float revLevel;
    private float lastPressTime;
    private bool running;

    void Awake()
    {
        instance = this;
    }

    public void Init()
    {
        revLevel = 0f;
        lastPressTime = float.NegativeInfinity;
        isRevving = false;
        running = false;
        UpdateNeedle(0f);
    }

    /// <summary>
    /// Showing starts the meter and its engine sound; hiding stops it and keeps the needle where it
    /// was, which is the value RevScore gives for the launch.
    /// </summary>
    public void Show(bool newState)
    {
        if (newState)
        {
            running = true;
            EventManager.Instance.PostEvent(accelMeterEvent, Car.currentPlayer.gameObject);
        }
        else
        {
            running = false;
            isRevving = false;
        }
    }

    public float RevScore()
    {
        return Mathf.Abs(revLevel - sweetSpot);
    }

    void Update()
    {
        if (!running)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            lastPressTime = Time.time;
        }

        isRevving = Input.GetMouseButton(0) || Time.time < lastPressTime + blipTime;

        if (isRevving)
        {
            revLevel += revRiseSpeed * Time.deltaTime;
        }
        else
        {
            revLevel -= revFallSpeed * Time.deltaTime;
        }

        revLevel = Mathf.Clamp01(revLevel);
        UpdateNeedle(revLevel);
    }

    void UpdateNeedle(float value)
    {
        needle.localEulerAngles = new Vector3(0f, 0f, Mathf.Lerp(needleMinAngle, needleMaxAngle, value));
    }
}
