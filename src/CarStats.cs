/*
 * Turns rows of stat notches on or off from raw car stats: in each row, notch i is lit when the
 * scaled stat is at least i and turned off otherwise.
 */
using UnityEngine;

public class CarStats : MonoBehaviour 
{
	public GameObject[] accelNotches;
	public GameObject[] speedNotches;
	public GameObject[] boostNotches;
	public GameObject[] boostTimeNotches;

	public void ShowStats(float accel, float speed, float boost, float boostTime)
	{
		//Do speed
		int minSpeed = (int)(speed - 64); 
		// Speed is offset by 64, so a speed of 66 gives 2 and lights notches 0 to 2.
		for (int i = 0; i < speedNotches.Length; i++)
		{
			if (minSpeed >= i )
				speedNotches[i].SetActive (true);
			else
				speedNotches[i].SetActive (false);
		}
		//Do accel		
		int minAccel = (int)accel - 17;
		for (int i = 0; i < accelNotches.Length; i++)
		{
			if (minAccel >= i )
				accelNotches[i].SetActive (true);
			else
				accelNotches[i].SetActive (false);
		}	

		//Do boost		
		float minBoost = boost * 20;
		// A boost of 0.25 scales to 5, which lights notches 0 to 5.
		for (int i = 0; i < boostNotches.Length; i++)
		{
			if (minBoost >= i )
				boostNotches[i].SetActive (true);
			else
				boostNotches[i].SetActive (false);
		}
		//Do boostTime
		float minBoostTime = boostTime * 2;
		// A boost time of 1.5 scales to 3, which lights notches 0 to 3.
		for (int i = 0; i < boostTimeNotches.Length; i++)
		{
			if (minBoostTime >= i )
				boostTimeNotches[i].SetActive (true);
			else
				boostTimeNotches[i].SetActive (false);
		}
	}
}
