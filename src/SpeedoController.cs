/*
 * Drives the player car's speedometer needle and digital readout, and only in regular races. Each
 * frame it reads the normalised speed, moves the needle toward a target angle, adds jitter above a
 * quarter of full speed, and turns the readout cyan near the top. Roughly every refreshTime it
 * rewrites the number in mph or km/h.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedoController : MonoBehaviour
{
    [Header("Objects")]
    public Transform needleParent;
    public Text txtSpeed;
    public Text txtMeasureType;

    [Header("Variables")]
    public bool isMetric;
    public string txtImperial = "/mph";
    public string txtMetric = "km/h";

    public float maxRotation = 180f;
    public float changeSpeed = 10;
    public float needleShake = 5;

    float targetRotation;
    float rotation;

    float nSpeed;
    float refreshTimer;

    private float refreshTime = 0.2f;

    void Start()
    {
        // In other game modes the speedometer hides itself. Update also returns early for those
        // modes.
        gameObject.SetActive(Global.CurrentLevelInfo.gameMode == GameMode.RegularRace);
        if (isMetric)
        {
            txtMeasureType.text = txtMetric;
        }
        else
        {
            txtMeasureType.text = txtImperial;
        }
    }

    void Update()
    {
        if (Global.CurrentLevelInfo.gameMode != GameMode.RegularRace)
        {
            return;
        }

        nSpeed = Car.currentPlayer.CurrentSpeedNormalised();
        SetSpeedo();

        if (nSpeed > 0.25f)
        {
            ApplyShake();
        }

        // The needle angle is applied on the Z axis, with a fixed -180 on Y.
        needleParent.rotation = Quaternion.Euler(0f, -180f, rotation);

        if (nSpeed >= 0.992f)
        {
            txtSpeed.color = Color.cyan;
        }
        else
        {
            txtSpeed.color = Color.white;
        }

        if (refreshTimer > refreshTime)
        {
            if (!isMetric)
            {
                txtSpeed.text = GetMPH().ToString();
            }
            else
            {
                txtSpeed.text = GetKMH().ToString();
            }
            refreshTimer = 0f;
        }
        else
        {
            // The timer advances by fixedDeltaTime on each Update rather than by real elapsed
            // time. With fixedDeltaTime at 0.02, the text is rewritten about every 11 frames,
            // whatever the frame rate.
            refreshTimer += Time.fixedDeltaTime;
        }

    }

    int GetKMH()
    {
        // Multiplying by 3600/1000 treats CurrentSpeed as metres per second. For example, 25
        // becomes 90 km/h, and the cast truncates any fraction.
        return (int)(Car.currentPlayer.CurrentSpeed() * 3600 / 1000);
    }

    int GetMPH()
    {
        // There are 0.44704 metres per second in one mph. For example, 25 / 0.44704 ≈ 55.9, which
        // is truncated to 55.
        return (int)(Car.currentPlayer.CurrentSpeed() / 0.44704f);
    }

    void SetSpeedo()
    {
        // Speeds up to full map linearly onto 0 to maxRotation. Anything above 1 adds more angle,
        // so 1.2 with maxRotation 180 gives 180 + 36 = 216.
        targetRotation = Mathf.Lerp(0f, maxRotation, Mathf.Clamp(nSpeed, 0f, 1f));

        if (nSpeed > 1)
        {
            targetRotation += Mathf.Lerp(0f, maxRotation, nSpeed - 1f);
        }

        // changeSpeed caps how many degrees the needle moves per frame, so it eases toward the
        // target instead of jumping.
        rotation = Mathf.MoveTowards(rotation, targetRotation, changeSpeed);
    }

    void ApplyShake()
    {
        // Picks a random target within ±needleShake of the current angle and moves at most 1
        // degree toward it.
        rotation = Mathf.MoveTowards(rotation, rotation + Random.Range(-needleShake, needleShake), 1f);
    }
}
