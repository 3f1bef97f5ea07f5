namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// A step of an ad offer, e.g. ("rewarded_video", "Level Fail", "offer_accepted").
    /// </summary>
    public class AdActionAnalytics
    {
        public string adType;
        public string placement;
        public string step;

        public AdActionAnalytics(string adType, string placement, string step)
        {
            this.adType = adType;
            this.placement = placement;
            this.step = step;
        }
    }
}
