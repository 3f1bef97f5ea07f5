/*
 * Holds one in-game purchase for SwrveManager.LogPurchaseAction, which sends every public field
 * below by its name as invariant text, so renaming a field renames its payload key.
 */
namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// An item bought with in-game currency, e.g. ("upgrade_speed", 250, 1, "Coins", "durable", 4, car, car level, last finished level).
    /// </summary>
    public class PurchaseAnalytics
    {
        public string item;
        /// <summary>
        /// A float, so 250 is sent as "250" and 2.5 as "2.5" whatever the device's culture.
        /// </summary>
        public float cost;
        public int quantity;
        public string currency;
        public string durability;
        public int levelIndex;
        public string location;
        public string detail;
        public string extra;

        /// <summary>
        /// Leaving extra out stores "", so the payload still carries an empty extra entry.
        /// </summary>
        public PurchaseAnalytics(string item, float cost, int quantity, string currency, string durability, int levelIndex, string location, string detail, string extra = "")
        {
            this.item = item;
            this.cost = cost;
            this.quantity = quantity;
            this.currency = currency;
            this.durability = durability;
            this.levelIndex = levelIndex;
            this.location = location;
            this.detail = detail;
            this.extra = extra;
        }
    }
}
