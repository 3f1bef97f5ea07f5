// The prefabs the scripts load by path that belong to no one scene.
using System;
using UnityEngine;

public static partial class Scenes
{
    static void RegisterPrefabs()
    {
        GameObject loader = Engine.NewPrefab("AssetBundleLoader");
        AssetBundleLoader bundleLoader = loader.AddComponent<AssetBundleLoader>();
        // OTA stays off (the code's own value) unless GAME_OTA=1; GAME_CONTENT_SERVER names the content server.
        bundleLoader.forceNoOTA = Environment.GetEnvironmentVariable("GAME_OTA") != "1";
        bundleLoader.ampsServer = Environment.GetEnvironmentVariable("GAME_CONTENT_SERVER") ?? bundleLoader.ampsServer;
        bundleLoader.ampsAppId = "racer";
        bundleLoader.storeURLAndroid = "market://details?id=com.example.racer";
        Engine.RegisterPrefab("Prefabs/AssetBundleLoader", loader);

        GameObject swrve = Engine.NewPrefab("SwrveManager");
        swrve.AddComponent<ALVOVIA.Platforms.SwrveManager.SwrveManager>();
        Engine.RegisterPrefab("SwrveManager", swrve);
    }
}
