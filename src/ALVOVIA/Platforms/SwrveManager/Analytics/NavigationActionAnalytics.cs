namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// A button pressed and where, e.g. ("buy", "out_of_gas").
    /// </summary>
    public class NavigationActionAnalytics
    {
        public string name;
        public string location;

        public NavigationActionAnalytics(string name, string location)
        {
            this.name = name;
            this.location = location;
        }
    }
}
