using UnityEngine;

public static class Tools
{
    /// <summary>
    /// The transform's scale in the world, its own scale times its parents'.
    /// </summary>
    public static Vector3 GetWorldScale(Transform transform)
    {
        return transform.lossyScale;
    }
}
