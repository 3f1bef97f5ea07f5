/*
 * Holds the garage screen's effect objects behind a static instance so other code can replay them.
 * Each replay switches an object off and then on again, so its enable-driven effects start over
 * even if they are already running.
 */
using UnityEngine;

public class GarageScreenContainer : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the last instance to wake replaces any earlier one.
	/// </summary>
	public static GarageScreenContainer instance;

	public GameObject levelUpParticles;
	public Renderer decalRenderer;
	public GameObject washObject; 

	[Header("Level Upgrade FX")]
	public GameObject speedUpgradeFX;
	public GameObject accelUpgradeFX;
	public GameObject abilityUpgradeFX;

	[Header("Unlock Car FX")]
	public GameObject unlockCarPFX;

	void Awake()
	{
		instance = this;
	}

	public void TriggerWashPFX()
	{
		washObject.SetActive(false);
		washObject.SetActive(true);
	}

	public void ShowUnlockPFX(bool newState)
	{
		// unlockCarPFX may be left unassigned, so it is null-checked, unlike the other effect
		// fields.
		if(unlockCarPFX != null)
		{
			unlockCarPFX.SetActive(newState);
		}
	}

	public void ShowUpgradeFX_Speed()
	{
		speedUpgradeFX.SetActive(false);
		speedUpgradeFX.SetActive(true);
	}

	public void ShowUpgradeFX_Accel()
	{
		accelUpgradeFX.SetActive(false);
		accelUpgradeFX.SetActive(true);
	}

	public void ShowUpgradeFX_Ability()
	{
		abilityUpgradeFX.SetActive(false);
		abilityUpgradeFX.SetActive(true);
	}
}
