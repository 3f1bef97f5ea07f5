/*
 * Drives computer-controlled cars. In regular races a coroutine periodically rolls dice to change
 * lane or boost; in boss races it grants boost time at a fixed interval; obstacle cars get
 * neither. The public lane-change, Boost and DisableThinking calls push forcedDecisionTime
 * forward, which suspends the random decisions until that time passes.
 */
using UnityEngine;
using System.Collections;

public class CarAI : MonoBehaviour
{
	private float forcedDecisionTime;
	private Car car;

	public float thinkFrequency = 3f;
	public int maxChance = 10;

	void Start()
	{
		car = GetComponent<Car>();

		if (!car.isObstacleCar) {
			if (Global.CurrentLevelInfo.gameMode == GameMode.RegularRace) {
				StartCoroutine(Drive());
			} else if (Global.CurrentLevelInfo.gameMode == GameMode.BossRace) {
				StartCoroutine(Drag());
			}
		}
	}

	/// <summary>
	/// Waits for the boss minigame to exist and start, then adds boostTime every timeBetweenBoosts
	/// seconds until the car finishes.
	/// </summary>
	IEnumerator Drag() {
		while (BossMinigame.instance == null) {
			yield return null;
		}
		while (!BossMinigame.instance.HasStarted()) {
			yield return null;
		}
		while (!car.IsFinished()) {
			yield return new WaitForSeconds(BossSettings.instance.timeBetweenBoosts);
			car.AddBoostPadTime(BossSettings.instance.boostTime);
		}
	}

	IEnumerator Drive()
	{
		yield return new WaitForSeconds(3f);

		while(true)
		{
			// Spreads decisions by ±10%: with thinkFrequency 3, the wait is between 2.7 and 3.3
			// seconds.
			yield return new WaitForSeconds(thinkFrequency * Random.Range(0.9f, 1.1f));			

			if (GameLogic.instance.IsReady() && Time.time > forcedDecisionTime)
			{
				// Random chance to switch track
				if (Random.Range(0, maxChance) == 5 && car.CurrentDriftState() == DriftState.None) {
					ChangeLaneRandom(0f);
                }
				
                // Boost when jumping (bot)
                if (car.IsJumping() && !car.IsBoosting() &&
                    Random.Range(0f, 1f) < GameLogic.instance.boostOnJumpProbability) {
                    car.AddBoostPadTime(GameLogic.instance.jumpBoostTime);
                }
				// Random chance to boost
				if (car.currentPlacing > Car.playerInstance.currentPlacing)
				{
					if (Random.Range(0,2) == 1) {
						car.AddBoost(Random.Range(0f,5f));
						Boost(0f);
					}
				} else if (Random.Range(0, maxChance) == 5) {
					Boost(0f);
                }
			}
		}
	}

	public void ChangeLaneLeft(float delay)
	{
		if(car.CurrentNode().nodeLeft)
			car.ChangeLane(car.CurrentNode().nodeLeft, Direction.Left);
		    // The delay applies whether or not a left lane existed.
		    forcedDecisionTime = Time.time + delay;
	}

	public void ChangeLaneRight(float delay)
	{
		if(car.CurrentNode().nodeRight)
			car.ChangeLane(car.CurrentNode().nodeRight, Direction.Right);
		    forcedDecisionTime = Time.time + delay;
	}

	public void ChangeLaneRandom(float delay)
	{
		if(Random.Range(0, 2) == 0)
		{
			if(car.CurrentNode().nodeLeft)
				car.ChangeLane(car.CurrentNode().nodeLeft, Direction.Left);

			else
				car.ChangeLane(car.CurrentNode().nodeRight, Direction.Right);
		}
		else
		{
			if(car.CurrentNode().nodeRight)
				car.ChangeLane(car.CurrentNode().nodeRight, Direction.Right);

			else
				car.ChangeLane(car.CurrentNode().nodeLeft, Direction.Left);
		}

		forcedDecisionTime = Time.time + delay;
	}

	public void Boost(float delay)
	{
		car.SetBoost(true);
		forcedDecisionTime = Time.time + delay;
	}

	public void DisableThinking(float delay)
	{
		forcedDecisionTime = Time.time + delay;
	}
}
