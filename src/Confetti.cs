/*
 * Destroys itself at start unless the player earned at least three stars.
 */
using System;
using UnityEngine;

public class Confetti : MonoBehaviour
{
	private void Start()
	{
		if (Car.playerInstance.StarsEarned() < 3)
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}
}
