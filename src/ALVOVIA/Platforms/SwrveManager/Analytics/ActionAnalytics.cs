namespace ALVOVIA.Platforms.SwrveManager.Analytics
{
    /// <summary>
    /// A player or download action, e.g. ("fail", "action", 3, score and end reason, mission, car, environment, car stats).
    /// </summary>
    public class ActionAnalytics
    {
        public string name;
        public string type;
        public float levelIndex;
        public string detail;
        public string mission;
        public string car;
        public string location;
        public string extra;

        public ActionAnalytics(string name, string type, float levelIndex, string detail, string mission, string car, string location, string extra = "")
        {
            this.name = name;
            this.type = type;
            this.levelIndex = levelIndex;
            this.detail = detail;
            this.mission = mission;
            this.car = car;
            this.location = location;
            this.extra = extra;
        }
    }
}
