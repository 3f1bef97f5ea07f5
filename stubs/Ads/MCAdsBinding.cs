// Stands in for the ad network binding MCAdsBinding: a rewarded video unit is ready once initialised, and showing one raises its appear, reward and disappear events.
using System.Collections.Generic;

namespace Disney.MobileConnector.Ads
{
    public static class MCAdsBinding
    {
        private static HashSet<string> readyAdUnits = new HashSet<string>();
        private static bool rewardedVideoPaused;
        private static string interruptedAdUnit;

        // What the game last reported, as the network's dashboard would show it.
        public static string ApplicationId { get; private set; }
        public static int GuestAge { get; private set; }
        public static bool GuestIsPayer { get; private set; }

        public static void ReportApplicationOpen(string appId)
        {
            ApplicationId = appId;
        }

        public static void SetGuestAge(int age)
        {
            GuestAge = age;
        }

        public static void SetGuestIsPayer(bool isPayer)
        {
            GuestIsPayer = isPayer;
        }

        /// <summary>
        /// Each unit loads at once and raises its load event.
        /// </summary>
        public static void InitializeRewardedVideo(string[] adUnits)
        {
            foreach (string adUnit in adUnits)
            {
                readyAdUnits.Add(adUnit);
                MCAdsManager.RaiseRewardedVideoAdDidLoad(adUnit);
            }
        }

        public static void PauseRewardedVideo()
        {
            rewardedVideoPaused = true;
        }

        /// <summary>
        /// A video stopped by the pause plays on to its end.
        /// </summary>
        public static void ResumeRewardedVideo()
        {
            rewardedVideoPaused = false;
            if (interruptedAdUnit != null)
            {
                string adUnit = interruptedAdUnit;
                interruptedAdUnit = null;
                FinishRewardedVideo(adUnit);
            }
        }

        public static bool IsRewardedVideoReady(string adUnit)
        {
            return readyAdUnits.Contains(adUnit);
        }

        /// <summary>
        /// The video appears and plays through at once, unless the app is paused while it shows: then it
        /// stops until resumed. A unit that is not ready shows nothing. The unit stays ready.
        /// </summary>
        public static void ShowRewardedVideo(string adUnit)
        {
            if (!readyAdUnits.Contains(adUnit))
            {
                return;
            }
            UnityEngine.Debug.Log("[Ads] rewarded video " + adUnit + " shows");
            MCAdsManager.RaiseRewardedVideoAdDidAppear(adUnit);
            if (rewardedVideoPaused)
            {
                interruptedAdUnit = adUnit;
                return;
            }
            FinishRewardedVideo(adUnit);
        }

        private static void FinishRewardedVideo(string adUnit)
        {
            MCAdsManager.RaiseRewardedVideoAdShouldReward(adUnit);
            MCAdsManager.RaiseRewardedVideoAdDidDisappear(adUnit);
            UnityEngine.Debug.Log("[Ads] rewarded video " + adUnit + " closed");
        }

        /// <summary>
        /// A new app process: nothing reported or loaded, no listeners. (Tests run many in one process.)
        /// </summary>
        public static void Reset()
        {
            readyAdUnits.Clear();
            rewardedVideoPaused = false;
            interruptedAdUnit = null;
            ApplicationId = null;
            GuestAge = 0;
            GuestIsPayer = false;
            MCAdsManager.RemoveAllListeners();
        }
    }
}
