/*
 * A serializable record that pairs a car's prefab and bundle names with its background, and has
 * fields for a prefab object and a background material.
 */
using UnityEngine;

[System.Serializable]
public class CarData : object
{
    public string carPath;

    public string carPrefabName;

    public string carBundle;

    public string[] otherCarBundles;

    public string carVisibleName;

    public string backgroundPath;

    public string backgroundBundle;

    public GameObject prefab;

    public Material backgroundMaterial;
}
