/*
 * Removes itself when OTA is forced off; otherwise a click clears the downloaded bundle files and
 * Unity's cache.
 */
using UnityEngine;

public class ClearOTACacheButton : MonoBehaviour
{
	private void Start()
	{
		if (AssetBundleLoader.Instance.forceNoOTA)
		{
			Object.Destroy(base.gameObject);
		}
	}

	public void ClearOTACache()
	{
		AssetBundleLoader.Instance.ClearAllFiles();
		Debug.Log("Clearing cache: " + Caching.CleanCache());
	}
}
