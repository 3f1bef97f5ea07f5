using UnityEngine;

/// <summary>
/// The helper object ("AI Helper" prefab) that each race car carries behind it. The car sets
/// whether this helper uses its own probability and what that probability is.
/// </summary>
public class AIHelper : MonoBehaviour
{
    public bool useLocalProbability;
    public float probability;
}
