using UnityEngine;

/// <summary>
/// Lug nuts lying in a lane of a track kit. The player's car collects them by driving through,
/// or, with a magnet, by passing within its reach; they come back when the kit is laid again.
/// </summary>
public class LugnutPickup : MonoBehaviour
{
    public int lugnuts = 5;
    [Tooltip("How near the player's car collects them while it has a magnet")]
    public float magnetRange = 6f;

    private Collider pickupCollider;

    void Awake()
    {
        pickupCollider = GetComponent<Collider>();
    }

    void OnEnable()
    {
        pickupCollider.enabled = true;
    }

    void Update()
    {
        Car car = Car.currentPlayer;

        if (pickupCollider.enabled && car != null && car.HasMagnet() && Vector3.Distance(car.transform.position, transform.position) < magnetRange)
        {
            Collect(car);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Vehicle"))
        {
            return;
        }

        Car car = other.GetComponent<Car>();

        // The lug nuts go to the player's wallet, so only the player's car picks them up.
        if (car.isAI || car.isObstacleCar)
        {
            return;
        }

        Collect(car);
    }

    void Collect(Car car)
    {
        pickupCollider.enabled = false;
        car.AddLuggnuts(lugnuts, "pickup");
        car.TriggerPickupPFX();
    }
}
