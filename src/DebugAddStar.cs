/*
 * Adds one star, then re-runs Start on every StarCountText so that their counts refresh.
 */
using System;
using UnityEngine;

public class DebugAddStar : MonoBehaviour
{
	public void AddStar()
	{
		Inventory.AddStars(1);
		foreach (StarCountText starCountText in UnityEngine.Object.FindObjectsOfType<StarCountText>())
		{
			starCountText.Invoke("Start", 0f);
		}
	}
}
