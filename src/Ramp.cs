using UnityEngine;

/// <summary>
/// The foot of a ramp in a track kit. A car that drives onto it jumps at the ramp's lip; an up
/// swipe while still on the ramp is a jump boost.
/// </summary>
public class Ramp : MonoBehaviour
{
    [Tooltip("The launch velocity at the lip for a boosting car")]
    public float upVelocity = 0.3f;
    [Tooltip("The speed multiplier of a jump boost")]
    public float maxUpVelocity = 1.2f;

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

        car.SetJumping(upVelocity, maxUpVelocity);
    }
}
