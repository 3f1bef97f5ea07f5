/*
 * Places a camera behind and above a car each frame, easing its position toward a point fixed in
 * the car's orientation and aiming it at a point ahead of the car. Lane changes, jumps and hits
 * only record a start time and a size. LateUpdate and FollowPosition compare those with Time.time
 * to make a fading roll, a sine-shaped lift and a fading random jitter. LateUpdate does nothing
 * until SetOwner is called, but SnapToOwner, and so SetDefault, reads the owner's transform
 * without a check.
 */
using UnityEngine;

/// <summary>
/// The race camera (prefab "Camera_Master"). It follows its owner car from behind, rolls with a
/// lane change, lifts over a boosted jump and shakes on hits; camAnim plays the camera's
/// animations.
/// </summary>
public class ChaseCam : MonoBehaviour
{
    public static ChaseCam instance;

    public Camera cam;
    public Animator camAnim;

    [Header("Follow")]
    [Tooltip("Camera position relative to the car, in the car's orientation")]
    public Vector3 followOffset = new Vector3(0f, 5f, -12f);
    [Tooltip("Point looked at, relative to the car")]
    public Vector3 lookOffset = new Vector3(0f, 1.5f, 8f);
    [Tooltip("How quickly the camera closes the gap to its follow position, per second")]
    public float followSharpness = 8f;

    [Header("Lane Change")]
    public float laneRollAngle = 6f;
    public float laneRollTime = 0.35f;

    [Header("Jump")]
    public float jumpLift = 3f;
    public float jumpTime = 1f;

    [Header("Shake")]
    [Tooltip("Shake distance for each step of strength")]
    public float shakePerStrength = 0.08f;
    public float shakeTime = 0.3f;
    [Tooltip("Strength of a ShakeCam hit")]
    public int hitShakeStrength = 4;

    private Car owner;
    private float shakeAmount;
    private float shakeEndTime;
    private float laneRoll;
    private float laneRollStartTime;
    /// <summary>
    /// Negative infinity makes jumpProgress infinite, so no lift is added until TriggerJump records
    /// a real time.
    /// </summary>
    private float jumpStartTime = float.NegativeInfinity;

    void Awake()
    {
        instance = this;
    }

    public void SetOwner(Car newOwner)
    {
        owner = newOwner;
        SnapToOwner();
    }

    public void DisableCamera()
    {
        // Only the Camera component stops; LateUpdate keeps moving the transform.
        cam.enabled = false;
    }

    public void Shake(int strength)
    {
        // A later shake replaces the current one; at strength 4 the jitter reaches 4 × 0.08 = 0.32
        // units.
        shakeAmount = strength * shakePerStrength;
        shakeEndTime = Time.time + shakeTime;
    }

    public void ShakeCam()
    {
        Shake(hitShakeStrength);
    }

    public void TriggerJump()
    {
        jumpStartTime = Time.time;
    }

    public void ChangeLaneLeft()
    {
        laneRoll = laneRollAngle;
        laneRollStartTime = Time.time;
    }

    public void ChangeLaneRight()
    {
        laneRoll = -laneRollAngle;
        laneRollStartTime = Time.time;
    }

    /// <summary>
    /// Drops any shake, roll and jump lift and puts the camera straight back behind the car.
    /// </summary>
    public void SetDefault()
    {
        // Time.time is never below zero, so this ends any shake at once.
        shakeEndTime = 0f;
        laneRoll = 0f;
        jumpStartTime = float.NegativeInfinity;
        SnapToOwner();
    }

    void LateUpdate()
    {
        if (owner == null)
        {
            return;
        }

        // Lerp closes a share of the gap each frame, about 8 × 1/60 ≈ 0.13 at 60 fps; a share
        // above 1 is clamped, which snaps the camera.
        transform.position = Vector3.Lerp(transform.position, FollowPosition(), followSharpness * Time.deltaTime);

        Transform car = owner.transform;
        Vector3 lookAt = car.position + car.rotation * lookOffset;
        Quaternion rotation = Quaternion.LookRotation(lookAt - transform.position, Vector3.up);

        // The roll eases back to level over laneRollTime.
        float rollLeft = 1f - Mathf.Clamp01((Time.time - laneRollStartTime) / laneRollTime);
        // Applied after the look rotation, so it rolls about the view axis: 0.175 s into a 0.35 s
        // roll, rollLeft is 0.5 and 6° becomes 3°.
        rotation = rotation * Quaternion.Euler(0f, 0f, laneRoll * rollLeft);
        transform.rotation = rotation;

        if (Time.time < shakeEndTime)
        {
            float fade = (shakeEndTime - Time.time) / shakeTime;
            Vector3 shake = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * (shakeAmount * fade);
            // Written after the Lerp, so the next frame eases on from the shaken position.
            transform.position += rotation * shake;
        }
    }

    Vector3 FollowPosition()
    {
        Transform car = owner.transform;
        Vector3 position = car.position + car.rotation * followOffset;

        // A boosted jump lifts the camera along an arc that is highest halfway through jumpTime.
        float jumpProgress = (Time.time - jumpStartTime) / jumpTime;
        // With jumpTime 1, at 0.5 s the lift is jumpLift × sin(π/2) = 3 units.
        if (jumpProgress >= 0f && jumpProgress < 1f)
        {
            position += Vector3.up * (jumpLift * Mathf.Sin(jumpProgress * Mathf.PI));
        }

        return position;
    }

    void SnapToOwner()
    {
        transform.position = FollowPosition();
        Transform car = owner.transform;
        transform.rotation = Quaternion.LookRotation(car.position + car.rotation * lookOffset - transform.position, Vector3.up);
    }
}
