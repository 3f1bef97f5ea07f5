using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The garage camera, on which this sits: a horizontal drag turns it round the car it looks at.
/// The pre-race screen takes the drag away, and the upgrade screen moves the camera to
/// upgradeScreenView until the screen closes.
/// </summary>
public class InputHandler : MonoBehaviour
{
    public static InputHandler instance;

    [Header("Drag")]
    public float degreesPerPixel = 0.3f;

    [Header("Upgrade Screen")]
    public Transform upgradeScreenView;

    private List<Transform> lookatTargets = new List<Transform>();
    private bool preraceMode;
    private bool upgradeScreenMode;
    private Vector3 lastMousePosition;
    private Vector3 viewPositionBeforeUpgrades;
    private Quaternion viewRotationBeforeUpgrades;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The last target added that still exists is the one looked at; each car shown in the garage
    /// adds its own.
    /// </summary>
    public void AddLookatTarget(Transform target)
    {
        lookatTargets.Add(target);
    }

    Transform CurrentTarget()
    {
        lookatTargets.RemoveAll(t => t == null);
        return lookatTargets.Count > 0 ? lookatTargets[lookatTargets.Count - 1] : null;
    }

    public void SetPreraceMode(bool state)
    {
        preraceMode = state;
    }

    public void SetUpgradeScreenMode(bool state)
    {
        if (state == upgradeScreenMode)
        {
            return;
        }
        upgradeScreenMode = state;

        if (state)
        {
            viewPositionBeforeUpgrades = transform.position;
            viewRotationBeforeUpgrades = transform.rotation;
            transform.position = upgradeScreenView.position;
            transform.rotation = upgradeScreenView.rotation;
        }
        else
        {
            transform.position = viewPositionBeforeUpgrades;
            transform.rotation = viewRotationBeforeUpgrades;
        }
    }

    void Update()
    {
        if (preraceMode || upgradeScreenMode)
        {
            return;
        }
        Transform target = CurrentTarget();
        if (target == null)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            lastMousePosition = Input.mousePosition;
        }
        else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
        {
            float dragX = Input.mousePosition.x - lastMousePosition.x;
            lastMousePosition = Input.mousePosition;

            Vector3 offset = transform.position - target.position;
            transform.position = target.position + Quaternion.AngleAxis(dragX * degreesPerPixel, Vector3.up) * offset;
        }
    }

    void LateUpdate()
    {
        if (upgradeScreenMode)
        {
            return;
        }
        Transform target = CurrentTarget();
        if (target != null)
        {
            transform.LookAt(target);
        }
    }
}
