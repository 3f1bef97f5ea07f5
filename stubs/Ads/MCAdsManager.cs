// Stands in for the ad network's MCAdsManager, whose events report rewarded video loads and plays by ad unit.
using System;

namespace Disney.MobileConnector.Ads
{
    public static class MCAdsManager
    {
        public static event Action<string> rewardedVideoAdDidLoadAdEvent;
        public static event Action<string> rewardedVideoAdDidFailToLoadEvent;
        public static event Action<string> rewardedVideoAdDidAppearEvent;
        public static event Action<string> rewardedVideoAdDidDisappearEvent;
        public static event Action<string> rewardedVideoAdShouldRewardEvent;

        internal static void RaiseRewardedVideoAdDidLoad(string adUnit)
        {
            if (rewardedVideoAdDidLoadAdEvent != null)
            {
                rewardedVideoAdDidLoadAdEvent(adUnit);
            }
        }

        internal static void RaiseRewardedVideoAdDidAppear(string adUnit)
        {
            if (rewardedVideoAdDidAppearEvent != null)
            {
                rewardedVideoAdDidAppearEvent(adUnit);
            }
        }

        internal static void RaiseRewardedVideoAdShouldReward(string adUnit)
        {
            if (rewardedVideoAdShouldRewardEvent != null)
            {
                rewardedVideoAdShouldRewardEvent(adUnit);
            }
        }

        internal static void RaiseRewardedVideoAdDidDisappear(string adUnit)
        {
            if (rewardedVideoAdDidDisappearEvent != null)
            {
                rewardedVideoAdDidDisappearEvent(adUnit);
            }
        }

        internal static void RemoveAllListeners()
        {
            rewardedVideoAdDidLoadAdEvent = null;
            rewardedVideoAdDidFailToLoadEvent = null;
            rewardedVideoAdDidAppearEvent = null;
            rewardedVideoAdDidDisappearEvent = null;
            rewardedVideoAdShouldRewardEvent = null;
        }
    }
}
