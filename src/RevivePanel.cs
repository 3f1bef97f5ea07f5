/*
 * Runs a revive panel that offers a continue through a rewarded ad, lightning bolts, or for free.
 * Awake loads escalating bolt prices from a comma-separated design asset. GetCost picks a price by
 * how many times the paid option has been offered, preferring remote levelExtender prices from
 * Swrve when they exist. OnEnable restarts the fade-in done in Update and decides which button to
 * show. SpendMoney and WatchAd carry out the revive, and SetNextReviveFree switches the panel to
 * the free option.
 */
using ALVOVIA.Platforms.SwrveManager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RevivePanel : MonoBehaviour {
    public Button adButton;
    public Button freeButton;
    public Button currencyButton;
    public Text currencyValueText;
    [HideInInspector]
    public int currentCost;
    public GameObject youreSoClosePopup;

    /// <summary>
    /// Bolt prices indexed by offer count minus one; offers past the end reuse the last price.
    /// </summary>
    int[] reviveCosts;
    /// <summary>
    /// Incremented before GetCost on each paid offer, so the first offer reads index 0.
    /// </summary>
    int iAPTimesOpened;
    /// <summary>
    /// Lets the ad option appear at most once per panel instance; later opens fall back to the bolt
    /// price.
    /// </summary>
    bool adOpened = false;
    [HideInInspector]
    public bool giveNextReviveForFree = false;

    public static RevivePanel instance;

    // Use this for initialization
    void Awake () {
        instance = this;
        var reviveCostsAsset = AssetBundleLoader.Instance.LoadTutorialAsset("design", "OtherDesignOTA/ReviveCosts", false) as TextAsset;
        string[] costEntries = reviveCostsAsset.text.Split(new char[] {','}, System.StringSplitOptions.RemoveEmptyEntries);
        reviveCosts = new int[costEntries.Length];
        for (int i = 0; i < costEntries.Length; i++) {
            reviveCosts[i] = int.Parse(costEntries[i]);
        }
        // On level index 0 every revive costs nothing and the fail button is hidden.
        if (Global.CurrentLevelInfo.levelIndex == 0) {
            for (int i = 0; i < costEntries.Length; i++) {
                reviveCosts[i] = 0;
            }
            failButton.gameObject.SetActive(false);
        }
    }

    public Button failButton;

    CanvasGroup cg;
    /// <summary>
    /// Alpha rises by 2 per real second, so the fade from 0 takes half a second; unscaled time
    /// keeps it moving when timeScale is 0.
    /// </summary>
    void Update () {
        if (cg.alpha < 1) {
            cg.alpha += Time.unscaledDeltaTime * 2;
        }
    }

    public GameObject ftueEORText;
    void OnEnable () {
        LowEndDeviceUtils.CleanUpIfNecessary();
        if (!cg) {
            cg = GetComponent<CanvasGroup>();
        }
        cg.alpha = 0;

        youreSoClosePopup.SetActive(Car.currentPlayer.StarsEarned() == 0);

        if (Global.CurrentLevelInfo.levelIndex < 3) {
            youreSoClosePopup.SetActive(false);
        }

        if (!adOpened && MopubManager.instance && MopubManager.instance.CheckShouldDisplayAd(MopubManager.AdType.SOFT_FAIL_CONTINUE))  {
            adOpened = true;
            adButton.gameObject.SetActive(true);
            currencyButton.gameObject.SetActive(false);
            freeButton.gameObject.SetActive(false);
        } else {
            adButton.gameObject.SetActive(false);
            currencyButton.gameObject.SetActive(true);
            freeButton.gameObject.SetActive(false);
            iAPTimesOpened++;
            currentCost = GetCost();
            // If the player cannot afford the price, the bolt button is hidden as well as made
            // non-interactable.
            if (Inventory.LightningBoltCount() < currentCost) {
                currencyButton.interactable = false;
                currencyButton.gameObject.SetActive(false);
            }
            currencyValueText.text = currentCost.ToString();
        }

        AudioManager.Instance.PlayVO("DX/ContinueScreen/Continue");
		// The hint shows when fewer than 2 stars were earned or it was never shown, but only if
		// currentCost is affordable; in the ad branch currentCost keeps its previous value.
		if(Car.currentPlayer.StarsEarned()<2 || PlayerPrefs.GetInt("hasShownEORFtue", 0) == 0){
			if(Inventory.LightningBoltCount()>=currentCost){
				ftueEORText.SetActive(true);
				PlayerPrefs.SetInt("hasShownEORFtue", 1);
				return;
			}
		}
		ftueEORText.SetActive(false);
    }
    
    public void SetNextReviveFree() {
        giveNextReviveForFree = true;
        freeButton.gameObject.SetActive(true);
        adButton.gameObject.SetActive(false);
        currencyButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// A pending free revive is used up instead of charging; otherwise currentCost bolts are spent.
    /// </summary>
    public void SpendMoney() {
        if (giveNextReviveForFree) {
            giveNextReviveForFree = false;
            return;
        }
        Inventory.SpendLightningBolts(currentCost, "revive", "revive");
    }

    int GetCost () {
        if (Global.CurrentLevelInfo.levelIndex == 0) {
            return 0;
        }
        bool useRemote = false;
        int price = -1;
        if (SwrveManager.instance) {
            price = SwrveManager.instance.SwrveResourceManager.GetResourceAttribute<int>("Prices", "levelExtender1", -1);
            if (price != -1) {
                useRemote = true;
            }
        }
        if (useRemote) {
            List<int> newReviveCosts = new List<int>();
            newReviveCosts.Add(price);
            // Reads levelExtender2, 3 and so on until one returns -1, so the remote list only
            // counts prices numbered without gaps from 1.
            for (int i = 2; ; i++) {
                int additionalPrice = SwrveManager.instance.SwrveResourceManager.GetResourceAttribute<int>("Prices", "levelExtender" + i.ToString(), -1);
                if (additionalPrice != -1) {
                    newReviveCosts.Add(additionalPrice);
                } else {
                    break;
                }
            }
            // Example: with three prices, an offer count of 5 exceeds 2 and returns the third
            // price, while an offer count of 2 returns the second.
            if (iAPTimesOpened > (newReviveCosts.Count - 1)) {
                return newReviveCosts[newReviveCosts.Count - 1];
            }
            return newReviveCosts[iAPTimesOpened - 1];
        } else {
            if (iAPTimesOpened > (reviveCosts.Length - 1)) {
                return reviveCosts[reviveCosts.Length - 1];
            }
            return reviveCosts[iAPTimesOpened - 1];
        }
    }
    
    public void WatchAd () {
        Debug.Log("RevivePanel.WatchAd() called");
        if (giveNextReviveForFree) {
            giveNextReviveForFree = false;
            Debug.Log("Giving revive for free");
            HUDController.instance.ReviveSuccess();
            failButton.interactable = true;
        } else if (MopubManager.instance != null) {
            // The revive happens only inside the callback handed to WatchRewardedAd, not when this
            // call returns.
            MopubManager.instance.WatchRewardedAd(MopubManager.AdType.SOFT_FAIL_CONTINUE, () => {
                Debug.Log("ReviveSuccess() called from Mopub");
                LowEndDeviceUtils.CleanUpIfNecessary();
                HUDController.instance.ReviveSuccess();
            });
        } else {
            Debug.Log("Mopub is null");
        }
    }
}
