namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// Currency or items given to the player, with where and how they were earned.
    /// </summary>
    public class CurrencyGivenAnalytics
    {
        public string currency;
        public int amount;
        public int levelIndex;
        public string location;
        public string method;

        public CurrencyGivenAnalytics(string currency, int amount, int levelIndex, string location, string method = "")
        {
            this.currency = currency;
            this.amount = amount;
            this.levelIndex = levelIndex;
            this.location = location;
            this.method = method;
        }
    }
}
