using System;
using UnityEngine;

public class DebugAddStar : MonoBehaviour
{
	public void AddStar()
	{
		Inventory.AddStars(1);
		StarCountText[] array = UnityEngine.Object.FindObjectsOfType<StarCountText>();
		foreach (StarCountText starCountText in array)
		{
			// Re-runs Start on every StarCountText so the displayed counts pick up the new star.
			starCountText.Invoke("Start", 0f);
		}
	}
}
