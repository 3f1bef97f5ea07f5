/*
 * Wraps the MCAdsBinding rewarded-video plugin as a singleton that persists across scenes. Awake
 * keeps one instance, maps each AdType to an ad unit ID and reports the app open. Initialise must
 * follow, to pass the player's age and payer status, register the units and subscribe the event
 * handlers. Callers ask CheckShouldDisplayAd, which applies the AdDataCSV rules, plugin readiness
 * and per-day limits and cooldowns kept in PlayerPrefs, and then call WatchRewardedAd. That method
 * stores the reward callback, which the plugin's should-reward event later runs. Swrve analytics
 * are logged at each stage whenever that manager exists.
 */
using System.Collections.Generic;
using System;
using SwrveManager = ALVOVIA.Platforms.SwrveManager;
using Disney.MobileConnector.Ads;
using UnityEngine;

public class MopubManager : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; any later copy destroys its own GameObject.
	/// </summary>
	public static MopubManager instance = null;

	public string appID;
	private Dictionary<AdType, string> adUnits;
	/// <summary>
	/// Holds the reward callback for the most recently shown ad; only one is kept, so a newer
	/// WatchRewardedAd call replaces it.
	/// </summary>
	private Action rewardedAdOnReward;

	public enum AdType {
		POST_GAME_BONUS_CURRENCY = 0,
		POST_GAME_INTERSTITIAL_PHONE = 1,
		POST_GAME_INTERSTITIAL_TABLET = 2,
		SOFT_FAIL_CONTINUE = 3
	}

	void Awake()
	{
		//Ensure there is only one instance of the Mopub manger
		if (instance != null)
		{
			Destroy (gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);

			// Seed ad units.
			adUnits = new Dictionary<AdType, string>();
			adUnits.Add(AdType.POST_GAME_BONUS_CURRENCY, "YOUR_POST_GAME_BONUS_AD_UNIT_ID");
			// Only one interstitial type is registered per device. Example: a 1920x1080 screen at
			// 326 dpi measures about 5.89 by 3.31 inches, about 6.76 diagonal, so it counts as a
			// tablet.
			if (DeviceDiagonalSizeInInches() > 6.5f) //if we have a tablet
			{
				adUnits.Add(AdType.POST_GAME_INTERSTITIAL_TABLET, "YOUR_TABLET_INTERSTITIAL_AD_UNIT_ID");
			}
			else
			{
				adUnits.Add(AdType.POST_GAME_INTERSTITIAL_PHONE, "YOUR_PHONE_INTERSTITIAL_AD_UNIT_ID");
			}
			adUnits.Add(AdType.SOFT_FAIL_CONTINUE, "YOUR_SOFT_FAIL_CONTINUE_AD_UNIT_ID");

			MCAdsBinding.ReportApplicationOpen(appID);
		}
	}

	/// <summary>
	/// Must run after Awake has filled adUnits.
	/// </summary>
	public void Initialise()
	{
		MCAdsBinding.SetGuestAge(PlayerPrefs.GetInt("age", 0));
		MCAdsBinding.SetGuestIsPayer(PlayerPrefs.GetInt("isPayingPlayer", 0) == 1);

		// Every registered unit, the interstitial included, is initialized as rewarded video.
		string[] adsArray = new List<string> (adUnits.Values).ToArray ();
		MCAdsBinding.InitializeRewardedVideo(adsArray);

		// Removing each handler before adding it keeps it subscribed only once, even if Initialise
		// runs again.
		MCAdsManager.rewardedVideoAdDidLoadAdEvent -= RewardedVideoDidLoadAd;
		MCAdsManager.rewardedVideoAdDidFailToLoadEvent -= RewardedVideoAdDidFailToLoad;
		MCAdsManager.rewardedVideoAdDidAppearEvent -= RewardedVideoAdDidAppear;
		MCAdsManager.rewardedVideoAdDidDisappearEvent -= RewardedVideoAdDidDisappear;
		MCAdsManager.rewardedVideoAdShouldRewardEvent -= RewardedVideoAdShouldReward;
		MCAdsManager.rewardedVideoAdDidLoadAdEvent += RewardedVideoDidLoadAd;
		MCAdsManager.rewardedVideoAdDidFailToLoadEvent += RewardedVideoAdDidFailToLoad;
		MCAdsManager.rewardedVideoAdDidAppearEvent += RewardedVideoAdDidAppear;
		MCAdsManager.rewardedVideoAdDidDisappearEvent += RewardedVideoAdDidDisappear;
		MCAdsManager.rewardedVideoAdShouldRewardEvent += RewardedVideoAdShouldReward;
	}

	void OnDestroy()
	{
		// Detaches this instance from the plugin's events so a destroyed manager no longer
		// receives them.
		MCAdsManager.rewardedVideoAdDidLoadAdEvent -= RewardedVideoDidLoadAd;
		MCAdsManager.rewardedVideoAdDidFailToLoadEvent -= RewardedVideoAdDidFailToLoad;
		MCAdsManager.rewardedVideoAdDidAppearEvent -= RewardedVideoAdDidAppear;
		MCAdsManager.rewardedVideoAdDidDisappearEvent -= RewardedVideoAdDidDisappear;
		MCAdsManager.rewardedVideoAdShouldRewardEvent -= RewardedVideoAdShouldReward;
	}

	public static float DeviceDiagonalSizeInInches ()
	{
		// If Screen.dpi is 0, both sizes become infinite and the device is treated as a tablet.
		float screenWidth = Screen.width / Screen.dpi;
		float screenHeight = Screen.height / Screen.dpi;
		return Mathf.Sqrt (Mathf.Pow (screenWidth, 2) + Mathf.Pow (screenHeight, 2));
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
			MCAdsBinding.PauseRewardedVideo ();
		else
			MCAdsBinding.ResumeRewardedVideo ();
	}

	public bool CheckShouldDisplayAd(AdType adType)
	{
		AdDataCSV.AdData data = AdDataCSV.database[adType];

		// trigger_achieved is logged before any check, so it records every request, including ones
		// refused below.
		if(SwrveManager.SwrveManager.instance)
		{
			if (adType == AdType.SOFT_FAIL_CONTINUE)
				SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Level Fail", "trigger_achieved"));
			else
				SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Post Game", "trigger_achieved"));
		}

		if(data == null)
		{
			Debug.LogError("Data not found for ad " + adType.ToString() + " in the AdData CSV!");
			return false;
		}

		bool isPayer = PlayerPrefs.GetInt("isPayingPlayer", 0) == 1;
		// A rule limited to payers or to nonpayers rejects the other group; any other payerType
		// allows both.
		if((isPayer && data.payerType == BundleCosts.PayerType.Nonpayer) ||
			(!isPayer && data.payerType == BundleCosts.PayerType.Payer))
		{
			return false;
		}

		//Have they unlocked this ad type once they play?
		if(Global.CurrentLevelInfo.levelIndex < data.firstLevel)
		{
			return false;
		}

		// Indexing adUnits throws for a type with no registered unit, such as the interstitial
		// that Awake did not choose.
		if(!MCAdsBinding.IsRewardedVideoReady(adUnits[adType]))
		{
			Debug.Log("Rewarded video isn't ready yet, not displaying!");
			return false;
		}

		// Keys are the enum name plus a suffix, for example SOFT_FAIL_CONTINUElastDayWatched;
		// WatchRewardedAd writes both values.
		string lastDayObject = PlayerPrefs.GetString(adType.ToString() + "lastDayWatched", string.Empty);
		if(lastDayObject != string.Empty)
		{
			int timesWatched = PlayerPrefs.GetInt(adType.ToString() + "timesWatched", 0);
			DateTime lastDay = DateTime.Parse(lastDayObject);
			// Limits apply only when the last watch was today; a last watch on an earlier day lets
			// the ad through.
			if(lastDay.Date == DateTime.Now.Date)
			{
				// A negative dailyLimit means there is no daily cap.
				if(timesWatched >= data.dailyLimit && data.dailyLimit >= 0)
				{
					return false;
				}
				// Example: with firstCooldownTime 300 and one watch today 120 seconds ago, 120 <
				// 300 refuses the ad; after two or more watches, otherCooldownTime is used
				// instead.
				double secondsDifference = DateTime.Now.Subtract(lastDay).TotalSeconds;
				if(timesWatched == 1 && secondsDifference < data.firstCooldownTime)
				{
					return false;
				}
				if (timesWatched > 1 && secondsDifference < data.otherCooldownTime)
				{
					return false;
				}
			}
		}

		// offer_extended is logged only once every check has passed.
		if(SwrveManager.SwrveManager.instance)
		{
			if (adType == AdType.SOFT_FAIL_CONTINUE)
				SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Level Fail", "offer_extended"));
			else
				SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Post Game", "offer_extended"));
		}

		return true;
	}

	public void WatchRewardedAd(AdType adType, Action onReward)
	{
		Debug.Log("Watching rewarded ad!");

		// If the video is not ready, nothing is shown and no watch is counted, but offer_accepted
		// is still logged below.
		if(MCAdsBinding.IsRewardedVideoReady(adUnits[adType]))
		{
			Debug.Log("Rewarded ad is ready!");
            // Captures adType and onReward; RewardedVideoAdShouldReward runs it, which logs
            // reward_received after the caller's reward.
            rewardedAdOnReward = () =>
            {
				onReward();

				if(SwrveManager.SwrveManager.instance)
				{
					if (adType == AdType.SOFT_FAIL_CONTINUE)
						SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Level Fail", "reward_received"));
					else
						SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Post Game", "reward_received"));
				}
			};
			MCAdsBinding.ShowRewardedVideo (adUnits[adType]);
			// The watch is recorded when the video is shown, not when the reward arrives.
			Debug.Log("Showing rewarded ad, set time variables to prevent immediately watching again.");
			string lastDayObject = PlayerPrefs.GetString(adType.ToString() + "lastDayWatched", string.Empty);
			int timesWatched = PlayerPrefs.GetInt(adType.ToString() + "timesWatched", 0);
			DateTime now = DateTime.Now;
			if(lastDayObject != string.Empty)
			{
				DateTime lastDay = DateTime.Parse(lastDayObject);
	            PlayerPrefs.SetString(adType.ToString() + "lastDayWatched", now.ToString());
	            // Example: a last watch yesterday with a count of 3 resets the count to 1; a last
	            // watch earlier today with 3 raises it to 4.
	            if (now.Date > lastDay.Date)
	            {
					PlayerPrefs.SetInt(adType.ToString() + "timesWatched", 1);
	            }
	            else
	            {
					PlayerPrefs.SetInt(adType.ToString() + "timesWatched", timesWatched + 1);
	            }
			}
			else
			{
	            PlayerPrefs.SetString(adType.ToString() + "lastDayWatched", now.ToString());
	            PlayerPrefs.SetInt(adType.ToString() + "timesWatched", 1);
			}
		}
		else
		{
			Debug.Log("Ad video not ready, not showing!");
		}

		if(SwrveManager.SwrveManager.instance)
		{
			if (adType == AdType.SOFT_FAIL_CONTINUE)
				SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Level Fail", "offer_accepted"));
			else
				SwrveManager.SwrveManager.instance.LogAdAction(new SwrveManager.Analytics.AdActionAnalytics("rewarded_video", "Post Game", "offer_accepted"));
		}
	}

	void RewardedVideoDidLoadAd(string adUnit)
	{
		Debug.Log("Ad loaded");
	}

	void RewardedVideoAdDidFailToLoad(string adUnit)
	{
		Debug.LogError("Ad failed to load");
	}

	void RewardedVideoAdDidAppear(string adUnit)
	{
		Debug.Log("Ad appeared");
		// Silences all game audio while the ad is on screen; RewardedVideoAdDidDisappear sets the
		// volume back to 1.
		AudioListener.volume = 0;
	}

	void RewardedVideoAdDidFailToPlay(string adUnit)
	{
		Debug.LogError("Ad failed to play");
	}

	void RewardedVideoAdDidDisappear(string adUnit)
	{
		Debug.Log("Ad disappeared");
		AudioListener.volume = 1;
	}

	void RewardedVideoAdShouldReward(string adUnit)
	{
		Debug.Log("Ad should reward");
		// The callback is kept after it runs, so it stays set until WatchRewardedAd replaces it.
		if(rewardedAdOnReward != null)
		{
			rewardedAdOnReward();
		}
	}
}
