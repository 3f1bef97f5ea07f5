using UnityEngine;

/// <summary>
/// Tuning for the boss in a boss race: its timed boosts, its launch boost and its speed.
/// </summary>
public class BossSettings : MonoBehaviour
{
    public static BossSettings instance;

    [Header("Boosts")]
    [Tooltip("Seconds between two of the boss's boosts once the drag race has started")]
    public float timeBetweenBoosts = 2.5f;
    [Tooltip("Seconds of boost pad time the boss gets each time")]
    public float boostTime = 1f;

    [Header("Launch")]
    public bool bossGetsMinigameBoost = true;
    public float minigameBoostRewardTime = 1.5f;

    [Header("Speed")]
    [Tooltip("Multiplies the boss's top speed, with and without a boost pad")]
    public float bossSpeedMultiplier = 1f;

    void Awake()
    {
        instance = this;
    }
}
