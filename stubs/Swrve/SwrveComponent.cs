// Stands in for the Swrve Unity SDK's SwrveComponent, the component that holds the SDK.
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    public static SwrveComponent Instance;

    public SwrveSDK SDK;

    void Awake()
    {
        Instance = this;
    }

    public void Init(int appId, string apiKey, string userId, string appVersion)
    {
        SDK = new SwrveSDK(userId, appVersion);
    }
}
