/*
 * Holds the kit prefabs a level can draw from, in four groups. Each group has path and bundle name
 * arrays that must line up index for index with its kit array, because ArtKitManager uses one
 * random index for all three.
 */
using UnityEngine;

public class ArtKitSet : MonoBehaviour {
    [Tooltip("Kits used at the race start")]
    public ArtKit[] startBufferKits;
    [Header("Path and bundle properties can be set automatically with the Copy Kits button below.")]
    public string[] startBufferKitsPaths;
    public string[] startBufferKitsBundles;

    [Space(20)]
    [Tooltip("Kits that are only used once")]
    public ArtKit[] oneShotKits;
    [Header("Path and bundle properties can be set automatically with the Copy Kits button below.")]
    public string[] oneShotKitsPaths;
    public string[] oneShotKitsBundles;

    [Space(20)]
    [Tooltip("Generic kits")]
    public ArtKit[] genericKits;
    [Header("Path and bundle properties can be set automatically with the Copy Kits button below.")]
    public string[] genericKitsPaths;
    public string[] genericKitsBundles;

    [Space(20)]
    [Tooltip("Explicit kits")]
    public bool useExplicitOrder = false;
    public ArtKit[] explicitKits;

    [Header("Path and bundle properties can be set automatically with the Copy Kits button below.")]
    public string[] explicitKitsPaths;
    public string[] explicitBundles;
}
