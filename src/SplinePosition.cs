/*
 * Mutable pair of a world position and a lerp value; it can be filled through the constructor or
 * reset later with SetSplinePosition.
 */
using UnityEngine;

public class SplinePosition
{
    public Vector3 position;
    public float lerpValue;

    public SplinePosition(Vector3 newPos, float newLerpVal)
    {
        position = newPos;
        lerpValue = newLerpVal;
    }

    public SplinePosition()
    {
    }

    public void SetSplinePosition(Vector3 newPos, float newLerpVal)
    {
        position = newPos;
        lerpValue = newLerpVal;
    }
}
