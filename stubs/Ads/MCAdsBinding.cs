// Stands in for the ad network binding MCAdsBinding: a rewarded video unit is ready once initialised, and showing one raises its appear, reward and disappear events.
using System.Collections.Generic;

namespace Disney.MobileConnector.Ads
{
    public static class MCAdsBinding
    {
        private static string applicationId;
        private static int guestAge;
        private static bool guestIsPayer;
        private static bool rewardedVideoPaused;
        private static HashSet<string> readyAdUnits = new HashSet<string>();

        public static void ReportApplicationOpen(string appId)
        {
            applicationId = appId;
        }

        public static void SetGuestAge(int age)
        {
            guestAge = age;
        }

        public static void SetGuestIsPayer(bool isPayer)
        {
            guestIsPayer = isPayer;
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

        public static void ResumeRewardedVideo()
        {
            rewardedVideoPaused = false;
        }

        public static bool IsRewardedVideoReady(string adUnit)
        {
            return readyAdUnits.Contains(adUnit);
        }

        /// <summary>
        /// The video plays through at once; a unit that is not ready shows nothing. The unit stays ready.
        /// </summary>
        public static void ShowRewardedVideo(string adUnit)
        {
            if (!readyAdUnits.Contains(adUnit))
            {
                return;
            }
            MCAdsManager.RaiseRewardedVideoAdDidAppear(adUnit);
            MCAdsManager.RaiseRewardedVideoAdShouldReward(adUnit);
            MCAdsManager.RaiseRewardedVideoAdDidDisappear(adUnit);
        }
    }
}
