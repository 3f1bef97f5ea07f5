using UnityEngine;

/// <summary>
/// A crate in a lane of a track kit. The player's car smashes it when its smash window is open (a
/// down swipe just before); met without one, it knocks the car as an obstacle does. It comes back
/// when the kit is laid again.
/// </summary>
public class Crate : MonoBehaviour
{
    public float speedMultiplier = 0.5f;

    private Collider crateCollider;

    void Awake()
    {
        crateCollider = GetComponent<Collider>();
    }

    void OnEnable()
    {
        crateCollider.enabled = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Vehicle"))
        {
            return;
        }

        Car car = other.GetComponent<Car>();

        if (car.isAI || car.isObstacleCar)
        {
            return;
        }

        crateCollider.enabled = false;

        if (car.CanSmash())
        {
            car.SmashCrate();
            car.FinishSmash();
        }
        else
        {
            car.HitObstacle(false, speedMultiplier, 1, Direction.Default);
        }
    }
}
