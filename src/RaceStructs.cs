/*
 * Serializable inclusive min/max ranges that can draw random values.
 */
using System;
using UnityEngine;

[Serializable]
public struct RangeOfIntegers
{
    [Tooltip("Minimum value (inclusive)")]
    public int Min;
    [Tooltip("Maximum value (inclusive)")]
    public int Max;

    /// <summary>
    /// Unity's integer Range excludes its maximum, hence the +1: Min 2 and Max 4 give 2, 3 or 4.
    /// </summary>
    public int Rand() { return UnityEngine.Random.Range(Min, Max + 1); }
}

[Serializable]
public struct RangeOfFloats
{
    [Tooltip("Minimum value (inclusive)")]
    public float Min;
    [Tooltip("Maximum value (inclusive)")]
    public float Max;

    public float Rand() { return UnityEngine.Random.Range(Min, Max); }
}
