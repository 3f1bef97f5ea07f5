using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
#if UNITY_EDITOR
using UnityEditor;
#endif
using ALVOVIA.Platforms.SwrveManager;
using ALVOVIA.Platforms.SwrveManager.Analytics;

public class MenuLogic : MonoBehaviour {

    public static MenuLogic instance;
    public GraphicRaycaster graphicRaycaster;
    public Camera uiCam;

    /// <summary>
    /// Hiding the current car as the dropdown object in teh hierarchy is a stand in, 
    /// there is no actual object for the current car in the unity hierarchy for the player
    /// to view. 
    /// 
    /// There is a bug in editor unity throws when you try and hide a stand in that is in the hierarchy.
    /// So have hidden it to stop unity throwing the error.
    /// </summary>
    [HideInInspector]
    public Car currentCar;

    public CarStats carStats;

    //For pushed down starscreen
    [Header("Start Screen")]
    public GameObject startScreen;
    public MissionDetails missionDetails;

    [Header("Art Settings")]
    public Texture cubeMap;

    [Header("Currency Text UI")]
    //GameObject to enable and disable the text UI
    public Text textLugCurrency;
    public Text textPremiumCurrency;

    [Header("Car Select Arrows")]
    //The arrows that change the current car
    public GameObject leftArrow;
    public GameObject rightArrow;

    [NonSerialized]
    public Button leftArrowButton;
    [NonSerialized]
    public Button rightArrowButton;

    [Header("Navigation Bar")]
    public Button buyFuelButton;
    public Button buyCoinsButton;
    Color defaultBuyFuelColour;
    Color defaultBuyCoinsColour;

    [Header("Saga Map Buttons")]
	public Button optionsButton;
    public Button shopButton;
    public Button garageButton;
    public Image garageButtonImage;
    Color defaultGarageColour;
    Color defaultOptionsColour;
    Color defaultShopColour;

    [Header("Garage Bottom Row")]
    public Button playButton;
    [HideInInspector]
    public Color playButtonDefaultColour;
    public Button upgradesButton;
    public Button disableUpgradesButton;
    public GameObject bottomGradient;
    public GameObject bottomCarName;
    public Animator garageAnimContainer;

    [Header("FTUE")]
    [Range(0.0f, 1.0f)]
    public float ftueUnpressableButtonDarkenAmount;
    public Slider ageSlider;
    public GameObject ftueContainer;

    [Header("OTA Load Screen")]
    public OtaLoadScreen otaLoadScreen;

    //Added this for pushed down starscreen
    [Header("Saga Map")]
    public ScrollRect sagaMap;

    [Header("Quit Confirmation")]
    public GameObject quitConfirmation;

    private int totalPowerUpCost = 0;
    private bool usingPowerup = false;

    [HideInInspector]
    public bool startedRace = false;

    [Header("Power Up UI Buttons")]
    public List<Button> powerUpButtons = new List<Button>();

    // We need a second list of buttons to get the default colour as the button
    // colour gets unsuable when a we disable any button.
    private List<PowerUpUIButton> PowerUpUIButtons = new List<PowerUpUIButton>();
    public GameObject[] dials;   //Dials that need to be reset when return to menu from race

    void Awake()
    {
        defaultBuyFuelColour = buyFuelButton.GetComponent<Image>().color;
        defaultBuyCoinsColour = buyCoinsButton.GetComponent<Image>().color;
        playButtonDefaultColour = playButton.GetComponent<Image>().color;
        defaultGarageColour = garageButton.GetComponent<Image>().color;
        defaultOptionsColour = optionsButton.GetComponent<Image>().color;
        defaultShopColour = shopButton.GetComponent<Image>().color;

        graphicRaycaster = GetComponent<GraphicRaycaster>();
        uiCam = transform.parent.Find("Camera_UI").GetComponent<Camera>();

        leftArrowButton = leftArrow.GetComponent<Button>();
        rightArrowButton = rightArrow.GetComponent<Button>();


        PowerUpUIButtons.Clear();
        for (int i = 0; i < powerUpButtons.Count; i++)
        {
            PowerUpUIButtons.Add(new PowerUpUIButton(
                powerUpButtons[i],
                powerUpButtons[i].colors.pressedColor,
                powerUpButtons[i].colors.normalColor,
                Global.powerupCosts[i]));
        }


        Time.timeScale = 1f;
        instance = this;
        MissionDetails.instance = missionDetails;
        Global.CurrentLevelInfo.levelIndex = -1;

        if (ftueContainer)
        {
            ftueContainer.SetActive(true);
        }

        Inventory.SetDefaultLocks();
        Inventory.LoadInventory();
        UpdateCurrencyTextUI();

        QualitySettings.antiAliasing = 4;

        int playTutorialState = PlayerPrefs.GetInt("playedTutorial");
        if (playTutorialState < 3)
        {
            sagaMap.enabled = false;
        }

        // If we haven't downloaded the jsonJSON then we need all to keep this screen open until everything has loadeds
        if (!AssetBundleLoader.Instance.jsonDownloaded)
        {
            otaLoadScreen.Open(true);
            AssetBundleLoader.Instance.onJSONLoaded += otaLoadScreen.Close;
        }
    }

    public void ShowUpgradeButton(bool newState)
    {
        upgradesButton.gameObject.SetActive(newState);
    }

    public void TapToPlay()
    {
        AudioManager.Instance.PlaySfx("SFX/UI/HomeScreen/Play");

        OTAPopup.instance.CheckForMessagesToDisplay(
            true,
            () =>
            {
                // If the user Ok's new download need to reset Bundles Downloaded
                if (AssetBundleLoader.Instance.forceNoOTA)
                {
                    ProgressToGarageFromTapToPlayScreen();
                }
                else
                {
                    if (AssetBundleLoader.Instance.displayLoadingInsteadOfDownloading)
                    {
                        if (AssetBundleLoader.Instance.bundlesDownloaded)
                        {
                            ProgressToGarageFromTapToPlayScreen();
                        }
                        else
                        {
                            otaLoadScreen.Open(false);
                            AssetBundleLoader.Instance.onNonTutorialAssetsLoaded += () =>
                            {
                                if (OtaLoadScreen.instance.gameObject.activeSelf)
                                {
                                    ProgressToGarageFromTapToPlayScreen();
                                }
                            };
                        }
                    }
                    else
                    {
                        if (AssetBundleLoader.Instance.tutorialBundlesDownloaded)
                        {
                            ProgressToGarageFromTapToPlayScreen();
                        }
                        else
                        {
                            otaLoadScreen.Open(false);
                            AssetBundleLoader.Instance.onTutorialAssetsLoaded += () =>
                            {
                                if (OtaLoadScreen.instance.gameObject.activeSelf)
                                {
                                    ProgressToGarageFromTapToPlayScreen();
                                }
                            };
                        }
                    }
                }
            });
    }

    public void ProgressToGarageFromTapToPlayScreen()
    {
        // Moved this from splash screen to here so we can get data from web services.
        CarsIAPManager.instance.Initialise();
        otaLoadScreen.Close();

        #region AgeGating
        if (PlayerPrefs.GetInt("ShownAgeGate", 0) == 0)
        {
            PanelManager.Instance.EnableOnlyScreen(PanelID.AgeGate);
            return;
        }
        #endregion

        #region log qualified user
        if(SwrveManager.instance != null && PlayerPrefs.GetInt("age", 0) > 13)
        {
            SwrveManager.instance.LogAdAction(new AdActionAnalytics("rewarded_video", "all", "qualified_user"));
        }
        #endregion
        
        // Mopub now has extra settings we have to pass in when user clicks OK from ToS screen
        MopubManager.instance.Initialise();

        // Read the remote CSV files - this writes streams to the ApplicationData/DataCSV/Remote File folder
        // Read vehicle data
        LevelsCSV.ReadVehicles();

        // Read level data
        LevelsCSV.ReadLevels("Level_0", false);

        // Read the coin costs data for restart
        CoinCostsCSV.ReadCoinCosts();

        AdDataCSV.ReadData();
        

        int playTutorialState = PlayerPrefs.GetInt("playedTutorial", 0);
        if (playTutorialState == 1)
        {
            StartSecondLevelFTUE();
        }
        else
        {
            if (playTutorialState > 1)
            {
                PanelManager.Instance.DisableScreen(PanelID.MainMenu);

                PanelManager.Instance.EnableScreen(PanelID.SagaMap);
                // Highlight how to unlock levels...
                if (playTutorialState == 2)
                {
                    FTUEDisableTopBar();
                }

                // Show the upgrading FTUE
                if (playTutorialState == 4)
                {
                    const int maxBlueprintRarirty = 3;

                    for (int i = 0, len = Garage.instance.cars.Length; i < len; i++)
                    {
                        // Skip if the car is not unlocked.
                        // If the car is from the Binary, don't skip
                        if (!Inventory.IsCharacterLocked(Garage.instance.cars[i].carPrefabName))
                        {
                            if (AssetBundleLoader.Instance.bundlesDownloaded || Garage.instance.CarIsFromBinary(i))
                            {
                                string carPrefabName = Garage.instance.cars[i].carPrefabName;
                                int rarity = Inventory.BlueprintCount(carPrefabName);

                                // Ignore the common cars. These will be too weak.
                                if (rarity >= maxBlueprintRarirty)
                                {
                                    int currentSpeedLevel = PlayerPrefs.GetInt(carPrefabName + "_level_speed", 0);
                                    int currentAccelLevel = PlayerPrefs.GetInt(carPrefabName + "_level_accel", 0);
                                    int currentBoostLevel = PlayerPrefs.GetInt(carPrefabName + "_level_boost", 0);

                                    // We need were able to upgrade the car
                                    if (CarUpgrades.CanLevelUp(1, currentSpeedLevel, currentAccelLevel, currentBoostLevel, rarity))
                                    {
                                        // Switch the car
                                        if (i != Garage.instance.CurrentCarIndex())
                                        {
                                            Garage.instance.GarageSetCar(i);
                                        }

                                        PanelManager.Instance.EnableScreen(PanelID.FTUE);
                                        MenuFTUEContainer.instance.upgradesFTUEHand.SetActive(true);
                                        MenuFTUEContainer.instance.upgradesFTUEHandAnimator.SetBool("shouldLoop", true);
                                        FTUEDisableTopBar();
                                        playButton.interactable = false;
                                        Image image = playButton.GetComponent<Image>();
                                        image.color = new Color(image.color.r - ftueUnpressableButtonDarkenAmount,
                                            image.color.g - ftueUnpressableButtonDarkenAmount, image.color.b - ftueUnpressableButtonDarkenAmount);
                                        leftArrow.SetActive(false);
                                        rightArrow.SetActive(false);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Global.CurrentLevelInfo = LevelsCSV.GetLevelInfo(0);
                Global.CurrentLevelInfo.levelIndex = 0;
                StartLevel();
            }
        }

        // This block checks if need to unlock a car
        string carToUnockPrefab = PlayerPrefs.GetString("carToUnlock", string.Empty);

        // We either have the core assets or we are a new car so are in the binary.
        bool assetsAvailable = Garage.instance.CarIsFromBinary(carToUnockPrefab) || AssetBundleLoader.Instance.bundlesDownloaded;

        if (!string.IsNullOrEmpty(carToUnockPrefab) && assetsAvailable)
        {
            StartCoroutine(DelayedUnlockCar());
            return;
        }
    }

    IEnumerator DelayedUnlockCar()
    {
        // Need to wait a fram and a bit so we dont Garage dump on top of the New car unlock screen
        yield return null;
        yield return null;
        
        Garage.instance.startPanel.SetActive(false);
        Debug.Log("Showing unlock screen for " + PlayerPrefs.GetString("carToUnlock", string.Empty));
        PanelManager.Instance.EnableOnlyScreen(PanelID.UnlockCar);
    }

    public void UpdateCurrencyTextUI()
    {
        //Make sure the text UI is enabled
        if (textLugCurrency != null)
        {	
            //Update the UI to reflect the current amount of lug currency
            textLugCurrency.text = Inventory.LugnutCount() + "";
        }
        else
        {
            Debug.Log("No textLugCurrency object");
        }
    }

    public void SetAge()
    {
        PlayerPrefs.SetInt("ShownAgeGate", 1);  // This is usually in ProgressToGarageFromTapToPlayScreen but we need it here to stop it looping
        int age = (int)ageSlider.value;
        PlayerPrefs.SetInt( "age", age);

        // send analytics
        if (SwrveComponent.Instance != null && ageSlider != null)
        {
            Dictionary<string, string> userResources = new Dictionary<string, string>();

            bool valid = age > 13;

            userResources.Add("age", age.ToString());
            userResources.Add("age_gate.status", valid ? "passed" : "failed");
            SwrveComponent.Instance.SDK.UserUpdate(userResources);

            if (valid && SwrveManager.instance)
            {
                SwrveManager.instance.LogAdAction(new AdActionAnalytics("rewarded_video", "all", "qualified_user"));
            }
        }

        // Have a DOB again for China, so regen modified at runtime
        MopubManager.instance.Initialise();
    }

    private void UpdateFuelRegenRateAndMax()
    {
        // Have to get these values before we call FuelAllocationManager.FullUpdate
        // * First try to get the value from Swrve
        bool swrveValid = true;
        int newFuelMax = -1;
        if (!SwrveManager.instance)
        {
            swrveValid = false;
        }
        else
        {
            newFuelMax = SwrveManager.instance.SwrveResourceManager.GetResourceAttribute("Fuel", "max", -1);
            if (newFuelMax == -1)
            {
                swrveValid = false;
            }
        }

        // Set the value from Swrve, otherwise have to use the price max from OTA update
        if (swrveValid)
        {
            Inventory.maxFuel = newFuelMax;
        }
        else
        {
            var otaFile = AssetBundleLoader.Instance.LoadTutorialAsset("design", "OtherDesignOTA/FuelMax", false);
            TextAsset ta = otaFile as TextAsset;
            Inventory.maxFuel = int.Parse(ta.text);
        }

        // * First try to get the value from Swrve
        bool swrveRefillTimeValid = true;
        int newFuelRefillTime = -1;
        if (!SwrveManager.instance)
        {
            swrveRefillTimeValid = false;
        }
        else
        {
            newFuelRefillTime = SwrveManager.instance.SwrveResourceManager.GetResourceAttribute("Fuel", "minutesBetweenRefills", -1);
            if (newFuelRefillTime == -1)
            {
                swrveRefillTimeValid = false;
            }
        }

        // Set the value from Swrve, otherwise have to use the price max from OTA update
        if (swrveRefillTimeValid)
        {
            Inventory.minutesBetweenFuelFills = newFuelRefillTime;
        }
        else
        {
            var otaFile = AssetBundleLoader.Instance.LoadTutorialAsset("design", "OtherDesignOTA/FuelRefillTime", false);
            TextAsset ta = otaFile as TextAsset;
            Inventory.minutesBetweenFuelFills = int.Parse(ta.text);
        }

        // As maxFuel and regenTimeInMinutes are likely to have loaded from the remote csv file, 
        // refresh the regen rate
        FuelMaxDisplay.UpdateDisplays();
    }

    void Start()
    {
        PanelManager.Instance.EnableScreen(PanelID.OTAPopup);

        // This block checks if need to unlock a car
        string carToUnockPrefab = PlayerPrefs.GetString("carToUnlock", string.Empty);

        // We either have the core assets or we are a new car so are in the binary.
        bool assetsAvailable = Garage.instance.CarIsFromBinary(carToUnockPrefab) || AssetBundleLoader.Instance.bundlesDownloaded;

        if (!string.IsNullOrEmpty(carToUnockPrefab) && assetsAvailable)
        {
            Garage.instance.startPanel.SetActive(false);
            Debug.Log("Showing unlock screen for " + PlayerPrefs.GetString("carToUnlock", string.Empty));
            PanelManager.Instance.EnableOnlyScreen(PanelID.UnlockCar);
        }
        else
        {
            int playTutorialState = PlayerPrefs.GetInt("playedTutorial", 0);
            if (playTutorialState == 1 && Global.menuDestination != MenuDestination.StartMenu)
            {
                StartSecondLevelFTUE();
            }
            else if (Global.menuDestination == MenuDestination.Garage)
            {
                Garage.instance.startPanel.SetActive(false);
                Garage.instance.ShowGarage(true);
                Garage.instance.garagePanel.SetActive(true);
                Garage.instance.GetComponent<MenuLogic>().ShowCurrencyBar(true);
                PanelManager.Instance.EnableScreen(PanelID.Garage);
                PanelManager.Instance.EnableScreen(PanelID.MainNav);
                Garage.instance.stopCarVO();
            }
            else if (Global.menuDestination == MenuDestination.Map)
            {
                startScreen.SetActive(false);
                PanelManager.Instance.EnableScreen(PanelID.SagaMap);
                if (Global.lastLevelPlayed == 5)
                {
                    int openedUpgradesBeforePlaying = PlayerPrefs.GetInt("hasShownUpgradeReminder", 0);
                    if (openedUpgradesBeforePlaying == 0)
                    {
                        PlayerPrefs.SetInt("hasShownUpgradeReminder", 1);
                        PanelManager.Instance.EnableScreen(PanelID.FTUE);    // Highlight the garage button to remind them to upgrade their vehicle before the next level...
                        MenuFTUEContainer.instance.levelFiveUpgradeCarFTUE.SetActive(true);
                    }
                }
            }
            else if (Global.menuDestination == MenuDestination.Upgrade)
            {
                startScreen.SetActive(false);
                PanelManager.Instance.EnableScreen(PanelID.Garage);
                PanelManager.Instance.EnableScreen(PanelID.MainNav);
                PanelManager.Instance.EnableScreen(PanelID.GarageUpgrades);

                // Toggle on for the open anim.
                garageAnimContainer.SetTrigger("ToggleOn");
            }
        }

        #region Music and VO
        // Doing this last so that the Music has not been changed due to the other panels being enabled!
        if (startScreen.activeSelf)
        {
            int playTutorialState = PlayerPrefs.GetInt("playedTutorial", 0);
            
            AudioManager.Instance.NewMusicEvent = "MX/GarageMusic/TitleIntroLoop";
            AudioManager.Instance.PlayMusic();
            if (playTutorialState == 0)
            {
                if (LocManager.Instance.CurrentLanguage == LocManager.Languages.English || LocManager.Instance.CurrentLanguage == LocManager.Languages.Russian)
                {
                    AudioManager.Instance.PlayVO("DX/FTUE/TitleScreen");
                }
            }
            else
            {
                if (LocManager.Instance.CurrentLanguage == LocManager.Languages.English || LocManager.Instance.CurrentLanguage == LocManager.Languages.Russian)
                {
                    AudioManager.Instance.PlayVO("DX/TitleScreen");
                }
            }
        }
        else
        {
            AudioManager.Instance.NewMusicEvent = "MX/GarageMusic/GarageLoop";
            AudioManager.Instance.PlayMusic();
        }
        #endregion Music and VO

        // Need to call this here to handle OTA downloads
        if (AssetBundleLoader.Instance.tutorialBundlesDownloaded)
        {
            UpdateFuelRegenRateAndMax();
        }
        else
        {
            AssetBundleLoader.Instance.onTutorialAssetsLoaded += UpdateFuelRegenRateAndMax;
        }
    }

    void StartSecondLevelFTUE()
    {
        int upgradedSpeedFTUE = UnityEngine.PlayerPrefs.GetInt("upgradedSpeedFTUEComplete", 0);
        if (upgradedSpeedFTUE == 1)
        {
            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            startScreen.SetActive(false);
            FTUEDisableTopBarExceptGarage(ftueUnpressableButtonDarkenAmount);
            Image image = garageButton.GetComponent<Image>();
            image.color = new Color(image.color.r - ftueUnpressableButtonDarkenAmount, image.color.g - ftueUnpressableButtonDarkenAmount, image.color.b - ftueUnpressableButtonDarkenAmount);
            garageButton.enabled = false;
            PanelManager.Instance.EnableScreen(PanelID.SagaMap);
        }
        else
        {
            startScreen.SetActive(false);
            PanelManager.Instance.EnableScreen(PanelID.SagaMap);
            PanelManager.Instance.DisableScreen(PanelID.Garage);
            FTUEDisableTopBar();

            PanelManager.Instance.EnableScreen(PanelID.FTUE);
            MenuFTUEContainer.instance.welcomeFTUE.SetActive(true);
            StartCoroutine(DelayedSetSagaNodesToTop());
        }
    }

    IEnumerator DelayedSetSagaNodesToTop()
    {
        yield return null;
        SagaNodesManager.instance.FTUESetToTop();
    }

    public void GarageAndSagaMapFTUEStart()
    {
        MenuFTUEContainer.instance.starsFTUE.SetActive(false);
        EnableGarageButton();
        startScreen.SetActive(false);
        PanelManager.Instance.EnableScreen(PanelID.SagaMap);
        PanelManager.Instance.DisableScreen(PanelID.Garage);
        SagaNodesManager.instance.FTUEDisableAllButtons(ftueUnpressableButtonDarkenAmount);

        PanelManager.Instance.EnableScreen(PanelID.FTUE);
        MenuFTUEContainer.instance.switchToGarageFTUEHand.SetActive(true);
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
        MenuFTUEContainer.instance.switchToGarageFTUEHandAnimator.SetBool("shouldLoop", true);
        AudioManager.Instance.PlayVO("DX/FTUE/RaceResults/UpgradeStatsPrompt");

        if (SwrveManager.instance)
        {
            SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 14, "tapped_unlock_levels"));
            SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 14, "tapped_unlock_levels"));
        }
    }

    void FTUEDisableTopBarExceptGarage(float colourReduction)
    {
        Image optionsImage = optionsButton.GetComponent<Image>();
        optionsImage.color = new Color(optionsImage.color.r - colourReduction, optionsImage.color.g - colourReduction, optionsImage.color.b - colourReduction, optionsImage.color.a);
        optionsButton.enabled = false;

        Image shopImage = shopButton.GetComponent<Image>();
        shopImage.color = new Color(shopImage.color.r - colourReduction, shopImage.color.g - colourReduction, shopImage.color.b - colourReduction, shopImage.color.a);
        shopButton.enabled = false;

        Image coinsImage = buyCoinsButton.GetComponent<Image>();
        coinsImage.color = new Color(coinsImage.color.r - colourReduction, coinsImage.color.g - colourReduction, coinsImage.color.b - colourReduction, coinsImage.color.a);
        buyCoinsButton.enabled = false;

        Image fuelImage = buyFuelButton.GetComponent<Image>();
        fuelImage.color = new Color(fuelImage.color.r - colourReduction, fuelImage.color.g - colourReduction, fuelImage.color.b - colourReduction, fuelImage.color.a);
        buyFuelButton.enabled = false;
    }

    void EnableGarageButton()
    {
        Image image = garageButton.GetComponent<Image>();
        image.color = defaultGarageColour;
        garageButton.enabled = true;
    }

    public void FTUEDisableTopBar()
    {
        FTUEDisableTopBarExceptGarage(ftueUnpressableButtonDarkenAmount);
        Image image = garageButton.GetComponent<Image>();
        image.color = new Color(image.color.r - ftueUnpressableButtonDarkenAmount, image.color.g - ftueUnpressableButtonDarkenAmount, image.color.b - ftueUnpressableButtonDarkenAmount);
        garageButton.enabled = false;
    }

    public void FTUEEnableTopBar()
    {
        buyCoinsButton.GetComponent<Image>().color = defaultBuyCoinsColour;
        buyFuelButton.GetComponent<Image>().color = defaultBuyFuelColour;
        optionsButton.GetComponent<Image>().color = defaultOptionsColour;
        shopButton.GetComponent<Image>().color = defaultShopColour;
        garageButton.GetComponent<Image>().color = defaultGarageColour;
        optionsButton.enabled = true;
        garageButton.enabled = true;
        buyCoinsButton.enabled = true;
        buyFuelButton.enabled = true;
        shopButton.enabled = true;
    }

    void OnSelectedGarageFTUE()
    {
        if (PlayerPrefs.GetInt("playedTutorial", 0) != 1)
        {
            return;
        }

        MenuFTUEContainer.instance.switchToGarageFTUEHand.SetActive(false);
        MenuFTUEContainer.instance.upgradesFTUEHand.SetActive(true);
        MenuFTUEContainer.instance.upgradesFTUEHandAnimator.SetBool("shouldLoop", true);
        Image garageImage = garageButton.GetComponent<Image>();
        garageImage.color = new Color(garageImage.color.r - ftueUnpressableButtonDarkenAmount,
             garageImage.color.g - ftueUnpressableButtonDarkenAmount,
             garageImage.color.b - ftueUnpressableButtonDarkenAmount);
        garageButton.enabled = false;
        leftArrow.SetActive(false);
        rightArrow.SetActive(false);
        playButton.interactable = false;
        playButton.enabled = false;
        Image playImage = playButton.GetComponent<Image>();
        playImage.color = new Color(playImage.color.r - ftueUnpressableButtonDarkenAmount,
             playImage.color.g - ftueUnpressableButtonDarkenAmount,
             playImage.color.b - ftueUnpressableButtonDarkenAmount);

        if (SwrveManager.instance)
        {
            SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 15, "tapped_garage"));
            SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 15, "tapped_garage"));
        }

        AudioManager.Instance.PlayVO("DX/FTUE/Garage/SelectUpgrade");
    }

    public void OnUpgradeButtonPushedFTUE()
    {
        int tutStep = PlayerPrefs.GetInt("playedTutorial", 0);
        if (tutStep == 1)
        {
            MenuFTUEContainer.instance.upgradesFTUEHand.SetActive(false);
            MenuFTUEContainer.instance.upgradeSpeedFTUEHand.SetActive(true);
            MenuFTUEContainer.instance.upgradeSpeedFTUEHandAnimator.SetBool("shouldLoop", true);

            if (SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 16, "tapped_upgrade"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 16, "tapped_upgrade"));
            }
        }
        else if (tutStep == 4)
        {
            MenuFTUEContainer.instance.upgradesFTUEHand.SetActive(false);
        }
    }

    public void OnClosedUpgradesFTUE()
    {
        if (PlayerPrefs.GetInt("playedTutorial", 0) == 2)
        {
            MenuFTUEContainer.instance.closeButtonFTUEHand.SetActive(false);
            playButton.interactable = true;
            playButton.enabled = true;
            playButton.GetComponent<Image>().color = playButtonDefaultColour;
            MenuFTUEContainer.instance.playButtonFTUEHand.SetActive(true);
            MenuFTUEContainer.instance.playButtonFTUEHandAnimator.SetBool("shouldLoop", true);
            leftArrow.SetActive(false);
            rightArrow.SetActive(false);
            upgradesButton.interactable = false;
            Image image = upgradesButton.GetComponent<Image>();
            image.color = new Color(image.color.r - ftueUnpressableButtonDarkenAmount, image.color.g - ftueUnpressableButtonDarkenAmount, image.color.b - ftueUnpressableButtonDarkenAmount);

            if (SwrveManager.instance)
            {
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 18, "closed_upgrades_menu"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 18, "closed_upgrades_menu"));
            }

            AudioManager.Instance.PlayVO("DX/FTUE/SagaMap");
        }
    }

    public void ShowCurrencyBar(bool state)
    {
        CurrencyBar.instance.ShowCurrencyBar(state, false);
    }

    public void ResetData()
    {
        Debug.Log("Resetting data");
        PlayerPrefs.DeleteAll();
        Application.LoadLevel("MainMenu");
    }

    public void PlaySound(string soundName)
    {
        AudioManager.Instance.PlaySfx(soundName);
    }

    public void StopSound(string soundName)
    {
        Fabric.EventManager.Instance.PostEvent(soundName, Fabric.EventAction.StopSound, null);
    }

    public void StartLevel()
    {
        // Sometimes this can be called more than once as you cant disable the play button when FTUE hinting the boost buttons.
        if (startedRace)
            return;

        int firstBossLevelIndex = 0;
        while (LevelsCSV.GetLevelInfo(firstBossLevelIndex).gameMode != GameMode.BossRace)
        {
            firstBossLevelIndex++;
        }

        // Only show this screen if they have played past the first boss. Do not show for new cars we have not encounted in Story Mode, hence the OTA checl
        if (Global.CurrentLevelInfo.levelIndex > firstBossLevelIndex && !AssetBundleLoader.Instance.forceNoOTA)
        {
            OTAPopup.instance.CheckForMessagesToDisplay(
           false,
           () => {
               FuelDoober.instance.ShowDoober();
                   // If the user Ok's new download we need to reset Bundles Downloaded
                   if (!AssetBundleLoader.Instance.forceNoOTA)
                   {
                       if (AssetBundleLoader.Instance.bundlesDownloaded)
                       {
                           FinishStartLevel();
                       }
                       else
                       {
                           otaLoadScreen.Open(false);
                           AssetBundleLoader.Instance.onNonTutorialAssetsLoaded += () =>
                           {
                               if (otaLoadScreen.gameObject.activeSelf)
                               {
                                   FinishStartLevel();
                               }
                           };
                       }
                   }
           });
        }
        else
        {
            if(FuelDoober.instance)
            {
                FuelDoober.instance.ShowDoober();
            }
            FinishStartLevel();
        }
    }

    void FinishStartLevel()
    {
        if (Inventory.SpendFuel(Global.CurrentLevelInfo.fuelCost))
        {
            startedRace = true;
            // * Moved the FTUE-Music-VO for boost button to here from MissionDetails so they do not interrupt the Fuel doober VO
            StartCoroutine(LoadScene(Global.CurrentLevelInfo.enviromentName, Global.loadDelayTime));
            AudioManager.Instance.NewMusicEvent = "MX/GarageMusic/Transition";
            AudioManager.Instance.PlayMusic();

            // * Handle the VO's
            if (Global.CurrentLevelInfo.levelIndex == 0)
            {
                AudioManager.Instance.PlayVO("DX/FTUE/Screen1");
            }
            else if (Global.CurrentLevelInfo.levelIndex == 1)
            {
                AudioManager.Instance.PlayVO("DX/FTUE/Race2/Intro");
                // Finish the tutorial
                if (PlayerPrefs.GetInt("playedTutorial", 0) == 1)
                {
                    PlayerPrefs.SetInt("playedTutorial", 2);
                }
            }
            else if (Global.CurrentLevelInfo.levelIndex == 2)
            {
                AudioManager.Instance.PlayVO("DX/PreRaceIntro/Ready");

                // Finish the tutorial
                if (PlayerPrefs.GetInt("playedTutorial", 0) == 3)
                {
                    PlayerPrefs.SetInt("playedTutorial", 4);
                }
            }
            else
            {
                AudioManager.Instance.PlayVO("DX/PreRaceIntro/Ready");
            }
        }
    }

    IEnumerator LoadScene(string sceneName, float delay)
    {
        yield return new WaitForSeconds(delay + Global.CurrentLevelInfo.fuelCost * 0.35f);
        InterumScene.sceneToLoad = sceneName;
        Application.LoadLevel("Interum");
    }

    //For debugging, go direct to the endless race
    public void LoadEndlessTest()
    {
        Global.CurrentLevelInfo = LevelsCSV.GetLevelInfo(0);
        Global.CurrentLevelInfo.enviromentName = "Game_Endless";
        StartLevel();
    }

    public void ToggleStartingBoost()
    {
        Global.hasStartingBoost = !Global.hasStartingBoost;
    }

    public void RemoveBoost(int boostID)
    {
        switch (boostID)
        {
            case 0:
                Global.hasStartingBoost = false;
                Inventory.AddNOSBoosts(1, "boostRefund");
                break;
            case 1:
                Global.hasPickupMultiplier = false;
                Inventory.AddPickupBoosts(1, "boostRefund");
                break;
            case 2:
                Global.hasMagnet = false;
                Inventory.AddMagnetBoosts(1, "boostRefund");
                break;
            default:
                Debug.LogError("Incorrect boost ID when clicking boost button in menu.");
                break;
        }
        Inventory.SaveInventory();
    }

    public void AddBoost(int boostID)
    {
        Inventory.SaveInventory();

        // Log analytic event
        if(SwrveManager.instance)
        {
            string boostName = string.Empty;
            if (boostID == 0)
            {
                boostName = "starting_boost";
            }
            else if (boostID == 1)
            {
                boostName = "pickup_multiplier";
            }
            else if (boostID == 2)
            {
                boostName = "magnet";
            }

            SwrveManager.instance.LogNavigationAction(new NavigationActionAnalytics("buy", boostName));
        }

        switch (boostID)
        {
            case 0:
                Global.hasStartingBoost = !Global.hasStartingBoost;
                break;
            case 1:
                Global.hasPickupMultiplier = !Global.hasPickupMultiplier;
                break;
            case 2:
                Global.hasMagnet = !Global.hasMagnet;
                break;
            default:
                Debug.LogError("Incorrect boost ID when clicking boost button in menu.");
                break;
        }

        // * First time playing make the player choose a boost
        if (PlayerPrefs.GetInt("playedTutorial", 0) == 3)
        {
            MissionDetails.instance.enableMultiplierBoostButton.enabled = false;
            MissionDetails.instance.enableSpeedBoostButton.enabled = false;
            MissionDetails.instance.enableMagnetBoostButton.enabled = false;
            MissionDetails.instance.playButton.interactable = true;
            MenuFTUEContainer.instance.magnetBoostFTUEHand.SetActive(false);
            MenuFTUEContainer.instance.multiplierBoostFTUEHand.SetActive(false);
            MenuFTUEContainer.instance.startingBoostFTUEHand.SetActive(false);
            MenuFTUEContainer.instance.levelThreePlayFTUEHand.SetActive(true);
            MenuFTUEContainer.instance.levelThreePlayFTUEHandAnimator.SetBool("shouldLoop", true);
            AudioManager.Instance.PlayVO("DX/FTUE/PreRaceBoostSelect");

            // * Analytics (only once per swrve ID)
            if (SwrveManager.instance && PlayerPrefs.GetInt("hasUsedBoostBefore", 0) == 0)
            {
                PlayerPrefs.SetInt("hasUsedBoostBefore", 1);
                SwrveManager.instance.LogFunnelAction(new FunnelStepsAnalytics("FTUE", 29, "activate_boost"));
                SwrveManager.instance.LogTimingAction(new TimingAnalytics(SwrveInitialiser.instance.GetTimePlayed(), "FTUE_tutorial", 29, "activate_boost"));
            }
        }
        else
        {
            AudioManager.Instance.SelectBoostVO();
        }
    }

    public void OnSwitchedToGarage()
    {
        if (PlayerPrefs.GetInt("playedTutorial", 0) == 1)
        {
            OnSelectedGarageFTUE();
        }
        else
        {
            AudioManager.Instance.PlayVO("DX/Garage/WelcomeBack");
        }
    }

    public void DisableBottomArea()
    {
        upgradesButton.gameObject.SetActive(false);
        playButton.gameObject.SetActive(false);
        bottomGradient.SetActive(false);
        bottomCarName.SetActive(false);
    }

    public void EnableBottomArea()
    {
        upgradesButton.gameObject.SetActive(true);
        playButton.gameObject.SetActive(true);
        bottomGradient.SetActive(true);
        bottomCarName.SetActive(true);
    }

    public void ResetDials()
    {
        for (int i = 0; i < dials.Length; i++)
        {
            dials[i].SetActive(false);
            dials[i].SetActive(true);
        }
    }

    //Refund any selected powerups when the application quits
    void OnApplicationQuit()
    {
        if (Global.hasStartingBoost == true)
        {
            RemoveBoost(0);
        }
        if (Global.hasPickupMultiplier == true)
        {
            RemoveBoost(1);
        }
        if (Global.hasMagnet == true)
        {
            RemoveBoost(2);
        }
    }

    // Mute music button
    public void MuteMusic()
    {
        AudioManager.Instance.MuteMusic();
    }

    public void MuteSFX()
    {
        AudioManager.Instance.MuteSFX();
    }

    /// <summary>
    ///  We need a way to store te default colour and the save button color as they wil both disaply selectcolor when disabled.
    /// </summary>
    private class PowerUpUIButton
    {
        public Button button;
        public Color selectedColor;
        public Color deselectedColor;
        public int cost;

        public PowerUpUIButton(Button b, Color selected, Color deselected, int a_cost)
        {
            button = b;
            selectedColor = selected;
            deselectedColor = deselected;
            cost = a_cost;
        }
    }
}
