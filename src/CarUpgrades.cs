using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;

/// <summary>
/// Garage upgrade panel for the selected car. Per-car state lives in PlayerPrefs under
/// "&lt;carPrefabName&gt;_level" (star level, default 1) and "_level_speed/_accel/_boost" (each
/// 0..4, default 0).
/// </summary>
public class CarUpgrades : MonoBehaviour
{
	public GameObject[] levelStars;

	public Text textCarName;

	public Text textTopSpeed;

	public Text textTopAccel;

	public Text textTopBoost;

	public Button buttonUpgradeSpeed;

	public Button buttonUpgradeAccel;

	public Button buttonUpgradeBoost;

	public ParticleSystem upgradeSpeedFX;

	public ParticleSystem upgradeAccelFX;

	public ParticleSystem upgradeSpecialFX;

	public Image bar_speed;

	public Image bar_accel;

	public Image bar_boost;

	private Garage garage;

	private CarLevels currentCarLevels;

	private string currentCarName;

	/// <summary>
	/// Each stat maxes out at 4 upgrades.
	/// </summary>
	public const int numberOfUpgrades = 4;

	/// <summary>
	/// Blueprints consumed per star level-up.
	/// </summary>
	public const int numberOfBlueprintsRequiredForLevelUp = 3;

	public Button buttonLevelUp;

	public Text textBlueprintCountA;

	public Text textBlueprintCountB;

	public bool isTheInteractivePanel = true;

	public Button skinsButton;

	public Button closeButton;

	[HideInInspector]
	private Color skinsButtonSavedColour;

	/// <summary>
	/// Last-awoken instance; a second panel (e.g. a non-interactive copy) overwrites it.
	/// </summary>
	[HideInInspector]
	public static CarUpgrades instance;

	private DialFill[] dials;

	public Image[] bpIcons;

	public BlueprintSprite[] bpSprites;

	public GameObject[] bpIconsToEnable;

	private void Awake()
	{
		CarUpgrades.instance = this;
		// Collects every DialFill in the scene, not only those under this panel.
		this.dials = UnityEngine.Object.FindObjectsOfType<DialFill>();
		// The serialized FX fields are replaced by the particle systems found under each button,
		// inactive ones included.
		this.upgradeSpeedFX = this.buttonUpgradeSpeed.GetComponentInChildren<ParticleSystem>(true);
		this.upgradeAccelFX = this.buttonUpgradeAccel.GetComponentInChildren<ParticleSystem>(true);
		this.upgradeSpecialFX = this.buttonUpgradeBoost.GetComponentInChildren<ParticleSystem>(true);
	}

	private void Start()
	{
	}

	/// <summary>
	/// DialType.None refreshes every dial; any other value refreshes only matching dials by
	/// re-running their OnEnable.
	/// </summary>
	private void UpdateDials(DialType dialType)
	{
		for (int i = 0; i < this.dials.Length; i++)
		{
			if (this.dials[i].dialType == dialType || dialType == DialType.None)
			{
				this.dials[i].OnEnable();
			}
		}
	}

	private void OnEnable()
	{
		Debug.Log("Jumped into upgrades screen");
		this.upgradeSpeedFX.gameObject.SetActive(false);
		this.upgradeAccelFX.gameObject.SetActive(false);
		this.upgradeSpecialFX.gameObject.SetActive(false);
		// Car data must be loaded before UpdatePanels/UpdateButtons, which read currentCarLevels
		// and currentCarName.
		this.currentCarLevels = LevelsCSV.GetCarLevels(Garage.instance.CurrentCarIndex());
		Debug.Log("Loading levels for car " + Garage.instance.CurrentCarIndex());
		this.currentCarName = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName;
		this.UpdatePanels();
		if (this.isTheInteractivePanel)
		{
			this.UpdateButtons();
		}
		// playedTutorial 1 means the speed-upgrade tutorial step and 4 means the level-up step;
		// any other value plays the normal entry voice line.
		int tutorialStep = PlayerPrefs.GetInt("playedTutorial", 0);
		if (tutorialStep == 1)
		{
			this.OnUpgradeMenuOpenedFTUE(MenuLogic.instance.ftueUnpressableButtonDarkenAmount);
			AudioManager.Instance.PlayVO("DX/FTUE/Garage/UpgradeStatsPrompt");
		}
		else if (tutorialStep == 4)
		{
			this.CheckForLevelUpFTUE();
		}
		else
		{
			AudioManager.Instance.PlayVO("DX/Garage/UpgradeStats/Enter");
		}
		this.UpdateBlueprintIcons();
	}

	/// <summary>
	/// Applies the current car's blueprint sprite to every blueprint icon; icons are left unchanged
	/// when no entry matches the car name.
	/// </summary>
	private void UpdateBlueprintIcons()
	{
		string carName = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carPrefabName;
		for (int i = 0; i < this.bpSprites.Length; i++)
		{
			if (carName == this.bpSprites[i].carName)
			{
				for (int j = 0; j < this.bpIcons.Length; j++)
				{
					this.bpIcons[j].overrideSprite = this.bpSprites[i].blueprintSprite;
				}
				break;
			}
		}
	}

	/// <summary>
	/// Refreshes cost text, interactability and animator state of the three upgrade buttons and the
	/// level-up button. In tutorial step 1 only speed is offered, whatever the balance.
	/// </summary>
	private void UpdateButtons()
	{
		bool inSpeedTutorial = PlayerPrefs.GetInt("playedTutorial", 0) == 1;
		int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
		int speedLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_speed", 0);
		int accelLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_accel", 0);
		int boostLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_boost", 0);
		Text speedCostText = this.buttonUpgradeSpeed.transform.Find("UpgradeButtonLayout/UpgradeCostLayout/Txt_UpgradeCost").GetComponent<Text>();
		// The cost shown is for the next level, so a car at speed 2 shows SpeedCost(star, 3).
		speedCostText.text = this.currentCarLevels.SpeedCost(starLevel, speedLevel + 1).ToString();
		Debug.Log("Checkign for inventory lugnuts " + Inventory.LugnutCount() + " and button should be live " + (Inventory.LugnutCount() >= this.currentCarLevels.SpeedCost(starLevel, speedLevel + 1)));
		if (speedLevel >= CarUpgrades.numberOfUpgrades)
		{
			this.buttonUpgradeSpeed.GetComponent<Animator>().SetTrigger("IsMaxed");
			this.buttonUpgradeSpeed.interactable = false;
			speedCostText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 23);
		}
		else if (!inSpeedTutorial)
		{
			this.buttonUpgradeSpeed.interactable = (Inventory.LugnutCount() >= this.currentCarLevels.SpeedCost(starLevel, speedLevel + 1));
			if (Inventory.LugnutCount() >= this.currentCarLevels.SpeedCost(starLevel, speedLevel + 1))
			{
				this.buttonUpgradeSpeed.GetComponent<Animator>().SetTrigger("IsActive");
			}
			else
			{
				this.buttonUpgradeSpeed.GetComponent<Animator>().SetTrigger("IsInactive");
			}
		}
		else
		{
			this.buttonUpgradeSpeed.interactable = true;
			this.buttonUpgradeSpeed.GetComponent<Animator>().SetTrigger("IsActive");
		}
		Text accelCostText = this.buttonUpgradeAccel.transform.Find("UpgradeButtonLayout/UpgradeCostLayout/Txt_UpgradeCost").GetComponent<Text>();
		accelCostText.text = this.currentCarLevels.AccelCost(starLevel, accelLevel + 1).ToString();
		if (accelLevel >= CarUpgrades.numberOfUpgrades)
		{
			this.buttonUpgradeAccel.interactable = false;
			accelCostText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 23);
			this.buttonUpgradeAccel.GetComponent<Animator>().SetTrigger("IsMaxed");
		}
		else
		{
			this.buttonUpgradeAccel.interactable = (Inventory.LugnutCount() >= this.currentCarLevels.AccelCost(starLevel, accelLevel + 1));
			if (this.buttonUpgradeAccel.interactable)
			{
				this.buttonUpgradeAccel.GetComponent<Animator>().SetTrigger("IsActive");
			}
			else
			{
				this.buttonUpgradeAccel.GetComponent<Animator>().SetTrigger("IsInactive");
			}
		}
		// In tutorial step 1 this disables accel and boost, but the boost block below sets boost
		// interactable again from the balance.
		if (inSpeedTutorial)
		{
			this.buttonUpgradeAccel.interactable = false;
			this.buttonUpgradeAccel.GetComponent<Animator>().SetTrigger("IsInactive");
			this.buttonUpgradeBoost.interactable = false;
			this.buttonUpgradeBoost.GetComponent<Animator>().SetTrigger("IsInactive");
		}
		Text boostCostText = this.buttonUpgradeBoost.transform.Find("UpgradeButtonLayout/UpgradeCostLayout/Txt_UpgradeCost").GetComponent<Text>();
		boostCostText.text = this.currentCarLevels.BoostCost(starLevel, boostLevel + 1).ToString();
		if (!inSpeedTutorial)
		{
			this.buttonUpgradeBoost.interactable = (Inventory.LugnutCount() >= this.currentCarLevels.BoostCost(starLevel, boostLevel + 1));
		}
		if (boostLevel >= CarUpgrades.numberOfUpgrades)
		{
			this.buttonUpgradeBoost.interactable = false;
			this.buttonUpgradeBoost.GetComponent<Animator>().SetTrigger("IsMaxed");
			boostCostText.text = LocManager.Instance.Get(LocManager.Categories.Menu, 23);
		}
		else
		{
			this.buttonUpgradeBoost.interactable = (Inventory.LugnutCount() >= this.currentCarLevels.BoostCost(starLevel, boostLevel + 1));
			if (this.buttonUpgradeBoost.interactable)
			{
				this.buttonUpgradeBoost.GetComponent<Animator>().SetTrigger("IsActive");
			}
			else
			{
				this.buttonUpgradeBoost.GetComponent<Animator>().SetTrigger("IsInactive");
			}
		}
		// The count is capped at 3, so extra blueprints show as 3 and never light more than three
		// icons.
		int blueprintsShown = Mathf.Clamp(Inventory.BlueprintCount(this.currentCarName), 0, CarUpgrades.numberOfBlueprintsRequiredForLevelUp);
		if (this.textBlueprintCountA)
		{
			this.textBlueprintCountA.text = blueprintsShown.ToString();
		}
		if (this.textBlueprintCountB)
		{
			this.textBlueprintCountB.text = "3 " + LocManager.Instance.Get(138);
		}
		for (int i = 0; i < this.bpIconsToEnable.Length; i++)
		{
			this.bpIconsToEnable[i].SetActive(i < blueprintsShown);
		}
		if (this.buttonLevelUp)
		{
			if (CarUpgrades.CanLevelUp(starLevel, speedLevel, accelLevel, boostLevel, Inventory.BlueprintCount(this.currentCarName)))
			{
				this.buttonLevelUp.interactable = true;
			}
			else
			{
				this.buttonLevelUp.interactable = false;
			}
		}
		// The level-up button is hidden whenever it is not usable. This line runs even when
		// buttonLevelUp is unassigned.
		this.buttonLevelUp.gameObject.SetActive(this.buttonLevelUp.interactable);
	}

	private void UpdatePanels()
	{
		int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
		int speedLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_speed", 0);
		int accelLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_accel", 0);
		int boostLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_boost", 0);
		// Bars fill in quarters, e.g. speed level 3 gives 0.75.
		this.bar_speed.fillAmount = speedLevel / 4f;
		this.bar_accel.fillAmount = accelLevel / 4f;
		this.bar_boost.fillAmount = boostLevel / 4f;
		// Speed is multiplied by 2.23694 and truncated, e.g. 40 becomes 89 (89.4776 cut to an
		// int).
		this.textTopSpeed.text = ((int)(this.currentCarLevels.Speed(starLevel, speedLevel) * 2.23694f)).ToString();
		this.textTopAccel.text = this.currentCarLevels.Accel(starLevel, accelLevel).ToString();
		this.textTopBoost.text = this.currentCarLevels.Boost(starLevel, boostLevel).ToString();
		if (this.textCarName)
		{
			this.textCarName.text = Garage.instance.cars[Garage.instance.CurrentCarIndex()].carVisibleName;
		}
		for (int i = 0; i < this.levelStars.Length; i++)
		{
			this.levelStars[i].SetActive(i < starLevel);
		}
	}

	/// <summary>
	/// A level-up needs star level below 3, all three stats at 4 and at least 3 blueprints, e.g.
	/// (2,4,4,4,3) is true and (3,4,4,4,5) is false.
	/// </summary>
	public static bool CanLevelUp(int starLevel, int speedLevel, int accelLevel, int boostLevel, int blueprintCount)
	{
		return starLevel < 3 && speedLevel >= CarUpgrades.numberOfUpgrades && accelLevel >= CarUpgrades.numberOfUpgrades && boostLevel >= CarUpgrades.numberOfUpgrades && blueprintCount >= CarUpgrades.numberOfBlueprintsRequiredForLevelUp;
	}

	/// <summary>
	/// Does not check the balance or the cap here; it relies on UpdateButtons disabling the button.
	/// </summary>
	public void UpgradeSpeed()
	{
		if (PlayerPrefs.GetInt("playedTutorial", 0) == 1)
		{
			this.OnUpgradedSpeedFTUE();
		}
		else
		{
			AudioManager.Instance.PlayVO("DX/Garage/UpgradeStats/ConfirmUpgrade");
		}
		GarageScreenContainer.instance.ShowUpgradeFX_Speed();
		int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
		int speedLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_speed", 0);
		Debug.Log("Upgrading speed to level " + (speedLevel + 1));
		// The cost is read before the level is incremented, so the charge is for the level being
		// bought.
		int cost = this.currentCarLevels.SpeedCost(starLevel, speedLevel + 1);
		if (SwrveManager.instance)
		{
			int i;
			// Counts consecutive "finishedLevel_i" keys with a value above 0 starting at 0; i - 1
			// is the last finished index, or -1 if none.
			for (i = 0; PlayerPrefs.GetInt("finishedLevel_" + i.ToString(), -1) > 0; i++)
			{
			}
			SwrveManager.instance.LogSwrvePurchase("upgrade_speed", cost, 1, "Coins");
			SwrveManager.instance.LogPurchaseAction(new PurchaseAnalytics("upgrade_speed", cost, 1, "Coins", "durable", PlayerPrefs.GetInt("lastPlayedLevelIndex", 0), this.currentCarName, starLevel.ToString(), (i - 1).ToString()));
		}
		Inventory.SpendLugnuts(cost, "upgrade_speed", "upgrade");
		// Saves the new level before the UI refresh so UpdateButtons and UpdatePanels read it.
		PlayerPrefs.SetInt(this.currentCarName + "_level_speed", speedLevel + 1);
		PlayerPrefs.Save();
		this.UpdateDials(DialType.Speed);
		this.UpdateButtons();
		this.UpdatePanels();
		// Turning the FX off and on restarts the effect even if it is already active.
		this.upgradeSpeedFX.gameObject.SetActive(false);
		this.upgradeSpeedFX.gameObject.SetActive(true);
		this.CheckForLevelUpFTUE();
		AudioManager.Instance.PlaySfx("SFX/UI/Upgrade/Select");
	}

	public void UpgradeAcceleration()
	{
		int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
		int accelLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_accel", 0);
		int cost = this.currentCarLevels.AccelCost(starLevel, accelLevel + 1);
		GarageScreenContainer.instance.ShowUpgradeFX_Accel();
		if (SwrveManager.instance)
		{
			int i;
			for (i = 0; PlayerPrefs.GetInt("finishedLevel_" + i.ToString(), -1) > 0; i++)
			{
			}
			SwrveManager.instance.LogSwrvePurchase("upgrade_accel", cost, 1, "Coins");
			SwrveManager.instance.LogPurchaseAction(new PurchaseAnalytics("upgrade_accel", cost, 1, "Coins", "durable", PlayerPrefs.GetInt("lastPlayedLevelIndex", 0), this.currentCarName, starLevel.ToString(), (i - 1).ToString()));
		}
		Inventory.SpendLugnuts(cost, "upgrade_accel", "upgrade");
		PlayerPrefs.SetInt(this.currentCarName + "_level_accel", accelLevel + 1);
		PlayerPrefs.Save();
		this.UpdateButtons();
		this.UpdatePanels();
		this.UpdateDials(DialType.Accel);
		this.upgradeAccelFX.gameObject.SetActive(false);
		this.upgradeAccelFX.gameObject.SetActive(true);
		this.CheckForLevelUpFTUE();
		AudioManager.Instance.PlayVO("DX/Garage/UpgradeStats/ConfirmUpgrade");
		AudioManager.Instance.PlaySfx("SFX/UI/Upgrade/Select");
	}

	public void UpgradeBoost()
	{
		int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
		int boostLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_boost", 0);
		int cost = this.currentCarLevels.BoostCost(starLevel, boostLevel + 1);
		GarageScreenContainer.instance.ShowUpgradeFX_Ability();
		if (SwrveManager.instance)
		{
			int i;
			for (i = 0; PlayerPrefs.GetInt("finishedLevel_" + i.ToString(), -1) > 0; i++)
			{
			}
			SwrveManager.instance.LogSwrvePurchase("upgrade_ability", cost, 1, "Coins");
			SwrveManager.instance.LogPurchaseAction(new PurchaseAnalytics("upgrade_ability", cost, 1, "Coins", "durable", PlayerPrefs.GetInt("lastPlayedLevelIndex", 0), this.currentCarName, starLevel.ToString(), (i - 1).ToString()));
		}
		Inventory.SpendLugnuts(cost, "upgrade_ability", "upgrade");
		PlayerPrefs.SetInt(this.currentCarName + "_level_boost", boostLevel + 1);
		PlayerPrefs.Save();
		this.UpdateButtons();
		this.UpdatePanels();
		this.UpdateDials(DialType.Special);
		this.upgradeSpecialFX.gameObject.SetActive(false);
		this.upgradeSpecialFX.gameObject.SetActive(true);
		this.CheckForLevelUpFTUE();
		AudioManager.Instance.PlayVO("DX/Garage/UpgradeStats/ConfirmUpgrade");
		AudioManager.Instance.PlaySfx("SFX/UI/Upgrade/Select");
	}

	private void Update()
	{
		// In the editor only, key 4 sets tutorial step 4, adds 100000 lugnuts and 3 blueprints for
		// "Character_McQueen", and saves the inventory.
#if UNITY_EDITOR
		if (Input.GetKeyUp(KeyCode.Alpha4))
		{
			PlayerPrefs.SetInt("playedTutorial", 4);
			Inventory.AddLugnuts(100000, "debug", true);
			Inventory.AddBlueprints("Character_McQueen", 3, "debug");
			Inventory.SaveInventory();
		}
#endif
	}

	/// <summary>
	/// Spends 3 blueprints, raises the star level by one and resets all three stats to 0. There is
	/// no CanLevelUp check here.
	/// </summary>
	public void LevelUp()
	{
		Inventory.SpendBlueprints(this.currentCarName, CarUpgrades.numberOfBlueprintsRequiredForLevelUp);
		int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
		starLevel++;
		if (SwrveManager.instance)
		{
			SwrveManager.instance.LogSwrvePurchase("level_up", 3, 1, "blue_print");
			// The purchase is logged with the new star level, read from Global.CurrentLevelInfo
			// rather than lastPlayedLevelIndex.
			SwrveManager.instance.LogPurchaseAction(new PurchaseAnalytics("level_up", 3f, 1, "blue_print", "durable", Global.CurrentLevelInfo.levelIndex, this.currentCarName, starLevel.ToString()));
		}
		PlayerPrefs.SetInt(this.currentCarName + "_level", starLevel);
		PlayerPrefs.SetInt(this.currentCarName + "_level_speed", 0);
		PlayerPrefs.SetInt(this.currentCarName + "_level_accel", 0);
		PlayerPrefs.SetInt(this.currentCarName + "_level_boost", 0);
		PlayerPrefs.Save();
		this.UpdatePanels();
		this.UpdateButtons();
		PanelManager.Instance.EnableScreen(PanelID.UnlockLvlUp);
		PanelManager.Instance.DisableScreen(PanelID.Garage);
		UnlockLevelUp.instance.OpenScreen(true);
		// Tutorial step 4 is finished only after the unlock screen has been opened.
		if (PlayerPrefs.GetInt("playedTutorial", 0) == 4)
		{
			this.OnLevelUpFTUE();
		}
	}

	/// <summary>
	/// In tutorial step 4, shows the level-up prompt once the car qualifies; it is called after
	/// each stat upgrade and when the panel is enabled.
	/// </summary>
	public void CheckForLevelUpFTUE()
	{
		if (PlayerPrefs.GetInt("playedTutorial", 0) == 4)
		{
			int starLevel = PlayerPrefs.GetInt(this.currentCarName + "_level", 1);
			int speedLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_speed", 0);
			int accelLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_accel", 0);
			int boostLevel = PlayerPrefs.GetInt(this.currentCarName + "_level_boost", 0);
			if (CarUpgrades.CanLevelUp(starLevel, speedLevel, accelLevel, boostLevel, Inventory.BlueprintCount(this.currentCarName)))
			{
				this.DisplayLevelUpFTUE();
			}
		}
	}

	/// <summary>
	/// Moves the tutorial from step 4 to 5 and restores the navigation that DisplayLevelUpFTUE
	/// locked.
	/// </summary>
	public void OnLevelUpFTUE()
	{
		if (PlayerPrefs.GetInt("playedTutorial", 0) != 4)
		{
			return;
		}
		PlayerPrefs.SetInt("playedTutorial", 5);
		if (MenuFTUEContainer.instance.levelUpFTUEHand)
		{
			MenuFTUEContainer.instance.levelUpFTUEHand.SetActive(false);
		}
		this.closeButton.gameObject.SetActive(true);
		MenuLogic.instance.FTUEEnableTopBar();
		MenuLogic.instance.playButton.interactable = true;
		MenuLogic.instance.upgradesButton.enabled = true;
		MenuLogic.instance.disableUpgradesButton.enabled = true;
		MenuLogic.instance.playButton.enabled = true;
		if (SwrveManager.instance)
		{
			SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 32, "upgrade_star_level"));
			SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 32, "upgrade_star_level"));
		}
	}

	/// <summary>
	/// Locks the top bar, play, upgrades and close controls so only the level-up prompt can be
	/// used.
	/// </summary>
	public void DisplayLevelUpFTUE()
	{
		MenuLogic.instance.FTUEDisableTopBar();
		MenuLogic.instance.upgradesButton.enabled = false;
		MenuLogic.instance.disableUpgradesButton.enabled = false;
		MenuLogic.instance.playButton.enabled = false;
		this.closeButton.gameObject.SetActive(false);
		PanelManager.Instance.EnableScreen(PanelID.FTUE);
		if (MenuFTUEContainer.instance.levelUpFTUEHand)
		{
			MenuFTUEContainer.instance.levelUpFTUEHand.SetActive(true);
			MenuFTUEContainer.instance.levelUpFTUEHandAnimator.SetBool("shouldLoop", true);
		}
	}

	public void OnUpgradeMenuOpenedFTUE(float darkenAmount)
	{
		if (this.skinsButton != null)
		{
			this.skinsButton.interactable = false;
			Image skinsButtonImage = this.skinsButton.GetComponent<Image>();
			// Darkens the colour once per call, so repeated calls keep darkening it. Alpha is
			// reset to 1 by the three-argument Color.
			skinsButtonImage.color = new Color(skinsButtonImage.color.r - darkenAmount, skinsButtonImage.color.g - darkenAmount, skinsButtonImage.color.b - darkenAmount);
		}
		this.buttonUpgradeAccel.interactable = false;
		this.buttonUpgradeBoost.interactable = false;
		this.buttonUpgradeSpeed.interactable = true;
		this.closeButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the tutorial from step 1 to 2 and points the hand at the close button.
	/// </summary>
	public void OnUpgradedSpeedFTUE()
	{
		this.closeButton.gameObject.SetActive(true);
		PlayerPrefs.SetInt("upgradedSpeedFTUEComplete", 1);
		PlayerPrefs.SetInt("playedTutorial", 2);
		MenuFTUEContainer.instance.upgradeSpeedFTUEHand.SetActive(false);
		MenuFTUEContainer.instance.closeButtonFTUEHand.SetActive(true);
		MenuFTUEContainer.instance.closeButtonFTUEAnimator.SetBool("shouldLoop", true);
		if (SwrveManager.instance)
		{
			SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 17, "tapped_upgrade_speed"));
			SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 17, "tapped_upgrade_speed"));
		}
		AudioManager.Instance.PlayVO("DX/FTUE/Garage/UpgradeStats");
	}

	/// <summary>
	/// Waits one frame, then disables all three upgrade buttons.
	/// </summary>
	private IEnumerator DelayedOnUpgradedSpeedFTUE()
	{
		yield return null;
		this.buttonUpgradeSpeed.interactable = false;
		this.buttonUpgradeAccel.interactable = false;
		this.buttonUpgradeBoost.interactable = false;
		yield break;
	}
}
