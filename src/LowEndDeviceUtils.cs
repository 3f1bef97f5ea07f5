using UnityEngine;

public class LowEndDeviceUtils {

	public static bool IsLowEndDevice () {
		//we consider 1 GB and below devices to be low end
		return SystemInfo.systemMemorySize < 1500;
	}

	/// <summary>
	/// Game objects are released first, because UnloadUnusedAssets only frees assets nothing
	/// references.
	/// </summary>
	public static void CleanUpIfNecessary () {
		if (IsLowEndDevice()) {
			GameLogic.instance.Cleanup();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
	}
}
