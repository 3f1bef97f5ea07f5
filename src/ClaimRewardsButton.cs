/*
 * Keeps this object active on enable only when the player has earned stars.
 */
using UnityEngine;

public class ClaimRewardsButton : MonoBehaviour
{
	private void OnEnable()
	{
		base.gameObject.SetActive(Car.currentPlayer.StarsEarned() > 0);
	}
}
