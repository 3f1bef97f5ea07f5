namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// How many seconds the player had played when reaching a step, e.g. (310, "FTUE_tutorial", 15, "tapped_garage").
    /// </summary>
    public class TimingAnalytics
    {
        public int secondsPlayed;
        public string category;
        public int step;
        public string stepName;

        public TimingAnalytics(int secondsPlayed, string category, int step, string stepName)
        {
            this.secondsPlayed = secondsPlayed;
            this.category = category;
            this.step = step;
            this.stepName = stepName;
        }
    }
}
