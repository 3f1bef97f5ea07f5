/*
 * A trigger volume that tells vehicles entering or leaving it to register or remove this zone.
 * Separately, ZoneTapped recolours a different object's material for success or failure, then
 * returns it to the default tint after restoreTime seconds.
 */
using UnityEngine;
using System.Collections;

public class DriftZone : MonoBehaviour {

    public GameObject zoneObject;
    Material zoneMaterial;
    public Color defaultColor;
    public Color successfulColor;
    public Color failColor;

    float restoreTime = 5f;

    void Start()
    {
        // Only the volume's own renderer is destroyed, so just zoneObject stays visible while this
        // object's trigger collider keeps working.
        Renderer rend = GetComponent<Renderer>();
        if (rend != null)
        Destroy(rend);

        // Renderer.materials returns per-renderer instances, so tinting here leaves other objects
        // sharing the material alone. ZoneTapped and WaitToRestore both depend on this field, so
        // Start must run first.
        zoneMaterial = zoneObject.GetComponent<Renderer>().materials[0];
        zoneMaterial.SetColor("_TintColor", defaultColor);
    }

    public void ZoneTapped (bool state)
    {
        if (state)
        {
            zoneMaterial.SetColor("_TintColor", successfulColor);
        }
        else
        {
            zoneMaterial.SetColor("_TintColor", failColor);
        }

        // Each tap starts a fresh restore coroutine in place of any earlier one still running, so
        // the tint stays its full five seconds.
        StopAllCoroutines();
        StartCoroutine(WaitToRestore());
    }

    IEnumerator WaitToRestore ()
    {
        yield return new WaitForSeconds(restoreTime);
        zoneMaterial.SetColor("_TintColor", defaultColor);
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Vehicle"))
        {
            return;
        }

        Car car = other.GetComponent<Car>();
        car.RegisterDriftZone(this);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Vehicle"))
        {
            return;
        }

        Car car = other.GetComponent<Car>();
        car.RemoveDriftZone(this);
    }
}
