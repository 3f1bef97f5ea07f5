// The prefabs the scripts load by path that belong to no one scene.
using System;
using UnityEngine;

public static partial class Scenes
{
    static void RegisterPrefabs()
    {
        GameObject loader = Engine.NewPrefab("AssetBundleLoader");
        loader.AddComponent<AssetBundleLoader>();
        Engine.RegisterPrefab("Prefabs/AssetBundleLoader", loader);

        GameObject swrve = Engine.NewPrefab("SwrveManager");
        swrve.AddComponent<ALVOVIA.Platforms.SwrveManager.SwrveManager>();
        Engine.RegisterPrefab("SwrveManager", swrve);
    }
}
