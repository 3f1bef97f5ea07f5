namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// The player was shown an A/B test: its name, the shard they are in, and whether this is a conversion.
    /// </summary>
    public class TestImpressionAnalytics
    {
        public string testName;
        public int shard;
        public bool conversion;

        public TestImpressionAnalytics(string testName, int shard, bool conversion)
        {
            this.testName = testName;
            this.shard = shard;
            this.conversion = conversion;
        }
    }
}
