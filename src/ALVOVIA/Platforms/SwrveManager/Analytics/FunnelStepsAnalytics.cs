namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// A numbered step reached in a funnel, e.g. ("FTUE", 15, "tapped_garage").
    /// </summary>
    public class FunnelStepsAnalytics
    {
        public string funnel;
        public int step;
        public string stepName;

        public FunnelStepsAnalytics(string funnel, int step, string stepName)
        {
            this.funnel = funnel;
            this.step = step;
            this.stepName = stepName;
        }
    }
}
