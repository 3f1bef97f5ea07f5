using UnityEngine;

/// <summary>
/// The stretch of a track kit where cars drift. A car that enters starts drifting in driftState
/// with its tap count cleared; when it leaves, the drift is finished and scored against the
/// number of drift zones the stretch holds.
/// </summary>
public class DriftTrigger : MonoBehaviour
{
    public DriftState driftState = DriftState.DriftingLeft;
    public DriftZone[] driftZones;

    [Header("Finish")]
    public float invincibleTime = 1f;
    public float boostTime = 2f;

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Vehicle"))
        {
            return;
        }

        Car car = other.GetComponent<Car>();

        if (car.isObstacleCar)
        {
            return;
        }

        car.ResetDriftCount();
        car.SetDrifting(driftState);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Vehicle"))
        {
            return;
        }

        Car car = other.GetComponent<Car>();

        if (car.isObstacleCar)
        {
            return;
        }

        car.FinishDrift(driftZones.Length, invincibleTime, boostTime);
    }
}
