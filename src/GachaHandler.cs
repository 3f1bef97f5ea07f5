/*
 * Plays the post-race reward box. It credits the current level's rewards to the inventory, then
 * steps through one panel for each non-zero reward type, waiting for a tap or SkipStage between
 * panels, and finally fires onGachaComplete and shows the reward summary. Outside the main menu
 * scene, Start credits and plays at once; in the main menu nothing happens until TriggerGacha.
 * Amounts are read from Global.CurrentLevelInfo, so UpdateInventory must run before the sequence,
 * because it can zero the blueprint award and drop that panel. Tutorial overlays and analytics
 * steps are gated by PlayerPrefs counters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System;

public class GachaHandler : MonoBehaviour
{
	public Animator gachaBoxAnim;
	public Animator cameraAnim;
	public CanvasGroup cg;

	[Header("First Panel")]
	public Animator firstPanel;

	[Header("Lugnut Panel")]
	public Animator lugnutPanel;
	public Text lugnutReward;
	public Text lugnutTotal;

	[Header("Gem Panel")]
	public Animator gemPanel;
	public Text gemReward;
	public Text gemTotal;

	[Header("Boost 1 Panel")]
	public Animator boost1Panel;
	public Text boost1Reward;
	public Text boost1Total;

	[Header("Boost 2 Panel")]
	public Animator boost2Panel;
	public Text boost2Reward;
	public Text boost2Total;

	[Header("Boost 3 Panel")]
	public Animator boost3Panel;
	public Text boost3Reward;
	public Text boost3Total;

	[Header("Blueprints Panel")]
	public Animator bpPanel;
	public Text bpReward;
	public Text bpTotal;
	public Text bpTotalMax;
	public Image [] bpIcons;
	public BlueprintSprite[] bpSprites;
	public GameObject blueprintOTANotDownloadedPanel;

	[Header("FTUE")]
	public GameObject coinsFTUE;
	public GameObject gemsFTUE;
	public GameObject mcQueenBlueprintFTUE;

	public GameObject firstMaterBlueprintFTUE;
	public Text firstMaterBlueprintFTUEText;

	public GameObject allMaterBlueprintsFTUE;
	public Text allMaterBlueprintsFTUEText;

	[Header("Counter")]
	public Animator counter;
	public Text countText;

	[Header("Reward Summary")]
	public GameObject rewardSummary;

	/// <summary>
	/// Set by SkipStage for two frame yields, during which every tap-wait loop in the sequence
	/// treats it like a mouse release.
	/// </summary>
	bool skipNextStage;
	/// <summary>
	/// True when created in the main menu scene, where the tutorial overlays and the Start-time
	/// voice line are suppressed.
	/// </summary>
	bool inMenu;

	/// <summary>
	/// Static, so subscribers outlive handler instances; it is invoked at the end of each sequence,
	/// just before the summary is shown.
	/// </summary>
	public static Action onGachaComplete;

	public static GameObject gachaScene;

	/// <summary>
	/// Loads the prefab on the first call and caches it in the static field, so later calls reuse
	/// that reference.
	/// </summary>
	public static GameObject GetGachaScene()
	{
		if (gachaScene == null)
		{
			gachaScene = Resources.Load("Prefabs/GachaScene") as GameObject;
		}

		return gachaScene;
	}

	void OnDestroy ()
	{
		// Clears the static instance and re-enables the menu raycaster that Start disabled, so the
		// menu UI accepts clicks again.
		instance = null;

		if (MenuLogic.instance != null)
		{
			MenuLogic.instance.graphicRaycaster.enabled = true;
		}
	}

	void Start()
	{
		instance = this;
		counter.gameObject.SetActive(false);

		if (ChaseCam.instance)
		{
			ChaseCam.instance.DisableCamera();
		}

		if (SkyboxCamera.instance != null)
		{
			SkyboxCamera.instance.DisableActiveCamera();
		}	

		transform.position += Vector3.up * 1000;

		// Starts transparent; Update adds 2 per second and CanvasGroup clamps alpha at 1, so the
		// UI is fully visible after half a second.
		cg.alpha = 0f;

		if (HUDController.instance)
		{
			HUDController.instance.gameObject.SetActive(false);
		}

		if (MenuLogic.instance != null)
		{
			MenuLogic.instance.graphicRaycaster.enabled = false;
		}

		// Only a non-menu scene credits rewards here; the main menu path relies on TriggerGacha to
		// do so.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "MainMenu")
		{
			inMenu = false;
			UpdateInventory();
			StartCoroutine(ShowGachaSequence());
		}
		else
		{
			inMenu = true;
		}

		if(!inMenu)
		{
			int playedTutorial = PlayerPrefs.GetInt("playedTutorial", 0);

			// Only a value of exactly 1 plays the voice line, while the overlays below use a test
			// of below 2, so both 0 and 1 get overlays.
			if (playedTutorial == 1)
			{
				AudioManager.Instance.PlayVO("DX/FTUE/RaceResults/GachaBox");
			}
		}
	}

	void Update ()
	{
		cg.alpha += Time.deltaTime * 2f;
	}

	public void TriggerGacha (GachaZoneType gz)
	{
		// For Bundle, nothing is generated or credited, and the sequence shows whatever amounts
		// CurrentLevelInfo already holds.
		if (gz != GachaZoneType.Bundle)
		{
			Global.CurrentLevelInfo.GenerateGacha(gz);
			UpdateInventory();
		}

		StartCoroutine(ShowGachaSequence());
    }

    void UpdateInventory ()
    {
        Inventory.AddLugnuts(Global.CurrentLevelInfo.gachaLugnuts, "gacha", true);
        Inventory.AddLightningBolts(Global.CurrentLevelInfo.gachaLightning, "gacha");
        Inventory.AddMagnetBoosts(Global.CurrentLevelInfo.gachaMagnets,"gacha");
        Inventory.AddNOSBoosts(Global.CurrentLevelInfo.gachaFullBoost,"gacha");
        Inventory.AddPickupBoosts(Global.CurrentLevelInfo.gachaPickupMultiplier,"gacha");

        // The PlayerPrefs key is the owner string plus "_level", and it defaults to 1 when unset.
        int ownersCurrentLevel = PlayerPrefs.GetInt(Global.CurrentLevelInfo.gachaBlueprintOwner + "_level",1);
        // Zeroing the shared field also makes ShowGachaSequence skip the blueprint panel and count
        // one fewer reward.
        if (ownersCurrentLevel >=3)
        {
            // won't receive additional bps if already maxed out
            Global.CurrentLevelInfo.gachaBlueprints = 0;
            Debug.Log("Blueprint recipient is already max level, so blueprint award has been supressed");
        }
        Inventory.AddBlueprints(Global.CurrentLevelInfo.gachaBlueprintOwner, Global.CurrentLevelInfo.gachaBlueprints, "gacha");

        // The count is read after crediting, so it includes this award; for example, owning 2 and
        // receiving 1 reaches 3 and marks a locked car for unlocking.
        if (Global.CurrentLevelInfo.gachaBlueprints > 0 && 
        	Inventory.IsCharacterLocked(Global.CurrentLevelInfo.gachaBlueprintOwner) && 
        	Inventory.BlueprintCount(Global.CurrentLevelInfo.gachaBlueprintOwner) >= 3)
        {
            Debug.Log("Unlocking a new car, " + Global.CurrentLevelInfo.gachaBlueprintOwner);
            PlayerPrefs.SetString("carToUnlock", Global.CurrentLevelInfo.gachaBlueprintOwner);
        }

        // Records that this level index has paid out its reward box.
        PlayerPrefs.SetInt("Received_gachas_level_"+Global.CurrentLevelInfo.levelIndex,1);

        Inventory.SaveInventory();
    }

	IEnumerator ShowGachaSequence()
	{
		ShutEverything();
		firstPanel.gameObject.SetActive(true);

		Debug.Log("Rewards are " + Global.CurrentLevelInfo.gachaLugnuts + "," + Global.CurrentLevelInfo.gachaLightning + 
			"," + Global.CurrentLevelInfo.gachaMagnets + "," + 
			Global.CurrentLevelInfo.gachaPickupMultiplier + "," + 
			Global.CurrentLevelInfo.gachaFullBoost);

		yield return new WaitForSeconds (0.5f);

		// GetMouseButtonUp is true only on the frame of release; the loop also exits while the
		// skip flag is set.
		while (!Input.GetMouseButtonUp(0) && !skipNextStage)
		{
			yield return null;
		}

        // The int overload of Random.Range excludes its maximum, so this picks opening variant 0
        // or 1.
        gachaBoxAnim.SetFloat("GachaOpening", UnityEngine.Random.Range(0, 2));
        cameraAnim.SetTrigger("GachaOpen");

		firstPanel.gameObject.SetActive(false);
        gachaBoxAnim.SetTrigger("GachaTap");

        yield return new WaitForSeconds (1.6f);

		int playedTutorial = PlayerPrefs.GetInt("playedTutorial", 0);

		counter.gameObject.SetActive(true);
		// Starting at -1 leaves counterTotal equal to the number of non-zero rewards minus one,
		// that is, how many remain after the first panel.
		int counterTotal = -1;
		if (Global.CurrentLevelInfo.gachaLugnuts > 0)
		{
			counterTotal++;
		}

		if (Global.CurrentLevelInfo.gachaLightning > 0)
		{
			counterTotal++;
		}

		if (Global.CurrentLevelInfo.gachaMagnets > 0)
		{
			counterTotal++;
		}

		if (Global.CurrentLevelInfo.gachaPickupMultiplier > 0)
		{
			counterTotal++;
		}

		if (Global.CurrentLevelInfo.gachaFullBoost > 0)
		{
			counterTotal++;
		}

		if (Global.CurrentLevelInfo.gachaBlueprints > 0)
		{
			counterTotal++;
		}

		countText.text = counterTotal.ToString();

		// Each reward step displays counterTotal, then decrements it, and hides the counter when
		// no reward follows. With three rewards, counterTotal starts at 2 and shows "2", then "1",
		// and the counter is hidden on the third.
		if (Global.CurrentLevelInfo.gachaLugnuts > 0)
		{
			counter.SetTrigger("Count");
			counter.gameObject.SetActive(counterTotal > 0);
			countText.text = (counterTotal--).ToString();

			ShutEverything();
            lugnutPanel.gameObject.SetActive(true);
			lugnutReward.text = Global.CurrentLevelInfo.gachaLugnuts.ToString();
			lugnutTotal.text = Inventory.LugnutCount().ToString();

			AudioManager.Instance.PlaySfx("SFX/UI/Rewards/Coins");
			AudioManager.Instance.PlaySfx("MX/RewardsScreen/Stinger");

            // The overlay shows only outside the menu while playedTutorial is below 2, and the
            // analytics steps are logged only when the manager instance exists.
            if(!inMenu && playedTutorial < 2)
            {
				coinsFTUE.SetActive(true);

				if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
                {
                    ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 9, "gacha_coins"));
                    ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 9, "gacha_coins"));
                }
			}

			while (!Input.GetMouseButtonUp(0) && !skipNextStage)
			{
				yield return null;
			}

			// Advancing one frame stops the release that ended this stage from also satisfying the
			// next stage's wait.
			yield return null;
		}

		// Cleared unconditionally, whether or not the coins step ran.
		coinsFTUE.SetActive(false);

		if (Global.CurrentLevelInfo.gachaLightning > 0)
		{
			// Each later step retriggers the box animation and waits a frame before updating the
			// counter and showing its panel.
			gachaBoxAnim.SetTrigger("GachaTap");

			yield return null;

			counter.SetTrigger("Count");
			counter.gameObject.SetActive(counterTotal > 0);
			countText.text = (counterTotal--).ToString();

        	ShutEverything();
            gemPanel.gameObject.SetActive(true);
            gemReward.text = Global.CurrentLevelInfo.gachaLightning.ToString();
			gemTotal.text = Inventory.LightningBoltCount().ToString();

			AudioManager.Instance.PlaySfx("SFX/UI/Rewards/Gems");
			AudioManager.Instance.PlaySfx("MX/RewardsScreen/Stinger");

			if (!inMenu && playedTutorial < 2)
            {
				gemsFTUE.SetActive(true);
				AudioManager.Instance.PlayVO("DX/FTUE/RaceResults/OpensBox");

				if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
                {
                    ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 10, "gacha_gems"));
                    ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 10, "gacha_gems"));
                }
			}

			while (!Input.GetMouseButtonUp(0) && !skipNextStage)
			{
				yield return null;
			}

			yield return null;
		}

		gemsFTUE.SetActive(false);

		if (Global.CurrentLevelInfo.gachaMagnets > 0)
		{
			gachaBoxAnim.SetTrigger("GachaTap");

			yield return null;

			counter.SetTrigger("Count");
			counter.gameObject.SetActive(counterTotal > 0);
			countText.text = (counterTotal--).ToString();

        	ShutEverything();
            boost1Panel.gameObject.SetActive(true);
			boost1Reward.text = Global.CurrentLevelInfo.gachaMagnets.ToString();
			boost1Total.text = Inventory.MagnetBoostCount().ToString();

			AudioManager.Instance.PlaySfx("SFX/UI/Rewards/Boost");
			AudioManager.Instance.PlaySfx("MX/RewardsScreen/Stinger");

			while (!Input.GetMouseButtonUp(0) && !skipNextStage)
			{
				yield return null;
			}

			yield return null;
		}

		if (Global.CurrentLevelInfo.gachaPickupMultiplier > 0)
		{
			gachaBoxAnim.SetTrigger("GachaTap");

			yield return null;

			counter.SetTrigger("Count");
			counter.gameObject.SetActive(counterTotal > 0);
			countText.text = (counterTotal--).ToString();

        	ShutEverything();
            boost2Panel.gameObject.SetActive(true);
			boost2Reward.text = Global.CurrentLevelInfo.gachaPickupMultiplier.ToString();
			boost2Total.text = Inventory.MultiplierBoostCount().ToString();

			AudioManager.Instance.PlaySfx("SFX/UI/Rewards/Boost");
			AudioManager.Instance.PlaySfx("MX/RewardsScreen/Stinger");

			while (!Input.GetMouseButtonUp(0) && !skipNextStage)
			{
				yield return null;
			}

			yield return null;
		}

		if (Global.CurrentLevelInfo.gachaFullBoost > 0)
		{
			gachaBoxAnim.SetTrigger("GachaTap");

			yield return null;

			counter.SetTrigger("Count");
			counter.gameObject.SetActive(counterTotal > 0);
			countText.text = (counterTotal--).ToString();

        	ShutEverything();
            boost3Panel.gameObject.SetActive(true);
			boost3Reward.text = Global.CurrentLevelInfo.gachaFullBoost.ToString();
			boost3Total.text = Inventory.NOSBoostCount().ToString();

			AudioManager.Instance.PlaySfx("SFX/UI/Rewards/Boost");
			AudioManager.Instance.PlaySfx("MX/RewardsScreen/Stinger");

			while (!Input.GetMouseButtonUp(0) && !skipNextStage)
			{
				yield return null;
			}

			yield return null;
		}

		if (Global.CurrentLevelInfo.gachaBlueprints > 0)
		{
			// The box's particle effect is switched to blueprint targets before the tap animation
			// fires.
			gachaBoxAnim.GetComponent<PlayParticleEffect>().UseBluePrintTargets();

			gachaBoxAnim.SetTrigger("GachaTap");

			yield return null;

			counter.SetTrigger("Count");
			counter.gameObject.SetActive(counterTotal > 0);
			countText.text = (counterTotal--).ToString();

			ShutEverything();
			bpPanel.gameObject.SetActive(true);
			bpReward.text = Global.CurrentLevelInfo.gachaBlueprints.ToString();

			AudioManager.Instance.PlaySfx("SFX/UI/Rewards/Blueprints");
			AudioManager.Instance.PlaySfx("MX/RewardsScreen/Stinger");

			string bpCar = Global.CurrentLevelInfo.gachaBlueprintOwner;

			int total = Inventory.BlueprintCount(bpCar);
			// The cap of three matches the unlock threshold used in UpdateInventory.
			int totalMax = 3;
			bpTotal.text = total.ToString();
			bpTotalMax.text = totalMax.ToString();

			// The first bpSprites entry whose carName equals the owner sets the sprite on every
			// icon; with no match, the icons keep their current sprite.
			for (int i = 0; i < bpSprites.Length; i++)
			{
				if (bpCar == bpSprites[i].carName)
				{
					for (int j = 0; j < bpIcons.Length; j++)
					{
						bpIcons[j].overrideSprite = bpSprites[i].blueprintSprite;
					}

					break;
				}
			}
				
			if (!inMenu)
			{
				// For any owner other than the special-cased car, a PlayerPrefs counter drives two
				// one-time overlays. At 0, the first-blueprint overlay shows and the counter
				// becomes 1. Later, while it is 1 and this owner's count has reached the cap, the
				// all-blueprints overlay shows and it becomes 2. Each overlay holds for two
				// seconds before a tap is accepted.
				if (bpCar != "Character_McQueen")
				{
					int firstBlueprintMater = PlayerPrefs.GetInt("MaterBlueprintsFTUE", 0);

					if (firstBlueprintMater == 0)
					{
						PlayerPrefs.SetInt("MaterBlueprintsFTUE", 1);

						firstMaterBlueprintFTUE.SetActive(true);

						if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
	                    {
	                        ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 33, "mater_blueprint"));
	                        ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 33, "mater_blueprint"));
	                    }

						ReplaceTextWithBlueprintName(firstMaterBlueprintFTUEText);

						AudioManager.Instance.PlayVO("DX/FTUE/UnlockNewCharacter");

						yield return new WaitForSeconds(2f);
					}else if(total >= totalMax && firstBlueprintMater == 1){

										PlayerPrefs.SetInt("MaterBlueprintsFTUE", 2);

										allMaterBlueprintsFTUE.SetActive(true);

										if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
					                    {
					                        ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 34, "mater_unlock"));
					                        ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 34, "mater_unlock"));
					                    }

										ReplaceTextWithBlueprintName(allMaterBlueprintsFTUEText);

										yield return new WaitForSeconds(2f);
					}
				}else
				{
					// The special-cased owner has its own flag, which is set to 1 after its
					// overlay first shows.
					bool playedMcQueenFTUE = PlayerPrefs.GetInt("McQueenBlueprintsFTUE", 0) == 1;
					
					if (!playedMcQueenFTUE)
					{
						mcQueenBlueprintFTUE.SetActive(true);

						if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
	                    {
	                        ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogFunnelAction(new ALVOVIA.Platforms.SwrveManager.Analytics.FunnelStepsAnalytics("FTUE", 27, "lmq_blueprint"));
	                        ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogTimingAction(new ALVOVIA.Platforms.SwrveManager.Analytics.TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 27, "lmq_blueprint"));
	                    }

						PlayerPrefs.SetInt("McQueenBlueprintsFTUE", 1);

						yield return new WaitForSeconds(2f);
					}
				}
			}

			while (!Input.GetMouseButtonUp(0) && !skipNextStage)
			{
				yield return null;
			}

			// If player earns something before OTA has completed, show an extra popup here.
			if (bpCar != "Character_McQueen" && bpCar != "Character_Mater" && !AssetBundleLoader.Instance.bundlesDownloaded)
			{
				blueprintOTANotDownloadedPanel.SetActive(true);
				while (blueprintOTANotDownloadedPanel.activeSelf)
				{
					yield return null;
				}
			}
		}

		// All reward panels and tutorial overlays are hidden before completion is announced.
		ShutEverything();
		DisableFTUE();

        if (onGachaComplete != null)
        {
            onGachaComplete();
        }

		rewardSummary.SetActive(true);
    }

	/// <summary>
	/// Replaces every occurrence of the fixed placeholder name in the label with the owner's
	/// display name. Two owners have hard-coded names; any other owner loses its first ten
	/// characters, the length of "Character_", so "Character_Foo" becomes "Foo". Owner strings must
	/// therefore be at least ten characters long.
	/// </summary>
	void ReplaceTextWithBlueprintName (Text text)
	{
		string newText = text.text;

		string bpCar = Global.CurrentLevelInfo.gachaBlueprintOwner;

		string name = string.Empty;

		switch(bpCar)
		{
			case "Character_JacksonStorm":
			name = "Jackson Storm";
			break;
			case "Character_RiverScott":
			name = "River Scott";
			break;
			default:
			name = bpCar.Substring(10);
			break;
		}

		newText = newText.Replace("Mater", name);
		text.text = newText;
	}

	/// <summary>
	/// Asks the OTA popup to show any pending messages, passing a callback that does nothing;
	/// without a popup instance, it only logs an error.
	/// </summary>
	public void BlueprintLoopholeOkayButtonPushed ()
	{
		if (OTAPopup.instance != null)
		{
			OTAPopup.instance.CheckForMessagesToDisplay(true, () =>
			{
				return;
			});
		}
		else
		{
			Debug.LogError("The player has obtained a blueprint for a car that they haven't downloaded yet- but not from the garage! So we can't display the popup");
		}
	}

	void ShutEverything()
	{
		firstPanel.gameObject.SetActive(false);
		lugnutPanel.gameObject.SetActive(false);
		gemPanel.gameObject.SetActive(false);
		boost1Panel.gameObject.SetActive(false);
		boost2Panel.gameObject.SetActive(false);
		boost3Panel.gameObject.SetActive(false);
		bpPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets the skip flag, then clears it after two frame yields, so a waiting loop sees it and it
	/// does not stay set.
	/// </summary>
	public void SkipStage ()
	{
		skipNextStage = true;
		StartCoroutine(StopSkippingStage());
	}

	IEnumerator StopSkippingStage ()
	{
		yield return null;
		yield return null;

		skipNextStage = false;
	}

	void DisableFTUE()
	{
		coinsFTUE.SetActive(false);
		gemsFTUE.SetActive(false);
		mcQueenBlueprintFTUE.SetActive(false);
		firstMaterBlueprintFTUE.SetActive(false);
		allMaterBlueprintsFTUE.SetActive(false);
	}

	public void PlaySound(string eventName)
	{
		AudioManager.Instance.PlaySfx(eventName);
	}

	/// <summary>
	/// Assigned in Start and cleared in OnDestroy, so it is null before Start has run.
	/// </summary>
	public static GachaHandler instance = null;
}
