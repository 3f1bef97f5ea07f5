/*
 * Sets up Swrve analytics when the scene starts, unless forceNoSwrve is set, in which case it
 * clears the manager's static instance and stops. Start creates the manager from a Resources
 * prefab if none exists, then initialises it with the release Android app ID and key, a user ID
 * from GetUniqueID and the app version. It then logs a test impression once for each new A/B test
 * name read from the ABTestingInfo resource. PlayerPrefs holds the user ID, the last reported test
 * name and the play time that OnApplicationQuit adds to and GetTimePlayed reads.
 */
using UnityEngine;
using ALVOVIA.Platforms.SwrveManager.Analytics;
using System;
using SwrveManager = ALVOVIA.Platforms.SwrveManager;

public class SwrveInitialiser : MonoBehaviour
{
    private GameObject swrveManager;
	
	public string ApplicationVersion;
    public int sandboxIOSAppID;
    public string sandboxIOSApiKey;
    public int releaseIOSAppID;
    public string releaseIOSApiKey;

    public int sandboxAndroidAppID;
    public string sandboxAndroidApiKey;
    public int releaseAndroidAppID;
    public string releaseAndroidApiKey;
    

    public static SwrveInitialiser instance;
    public bool forceNoSwrve = true;
	
	/*
	 * Use this for initialization
	 */
	void Awake()
    {
        // Set in Awake so other scripts can use the static instance from their own Start.
        instance = this;
    }
	
	void Start()
    {
        if (forceNoSwrve)
        {
            SwrveManager.SwrveManager.instance = null;
            return;
        }
	    if (SwrveManager.SwrveManager.instance == null)
	    {
	        swrveManager = Instantiate(Resources.Load("SwrveManager")) as GameObject;
	    }
        string userUniqueID = GetUniqueID();
        SwrveManager.SwrveManager.instance.InitWithAnalyticsKeySecretAndUserIdAndAppVersion(this.releaseAndroidAppID, this.releaseAndroidApiKey, userUniqueID, ApplicationVersion );
        SwrveManager.SwrveManager.DebugLogging = false;

        //Test impression analytics
        string abTestName = SwrveManager.SwrveManager.instance.SwrveResourceManager.GetResourceAttribute<string>("ABTestingInfo", "testName", string.Empty);
        //Not in a testing group, or have already been sent a impression.
        if (abTestName != "none" && abTestName != string.Empty && abTestName != PlayerPrefs.GetString("SavedABTestName", string.Empty))
        {
            // The name is stored before logging, so a test name that matches the saved one is
            // skipped on later starts.
            PlayerPrefs.SetString("SavedABTestName", abTestName);
            int shardNumber = SwrveManager.SwrveManager.instance.SwrveResourceManager.GetResourceAttribute<int>("ABTestingInfo", "shardNumber", 0);
            //Send testing test impression event
            TestImpressionAnalytics testImpression = new TestImpressionAnalytics(abTestName, shardNumber, false);
            SwrveManager.SwrveManager.instance.LogTestImpressionAction(testImpression);
        }
    }

    void OnApplicationQuit()
    {
        float timePlayed = Time.realtimeSinceStartup;
        // Adds this session's seconds to the stored total, so it sums all sessions that end with a
        // normal quit.
        PlayerPrefs.SetFloat("timePlayed", PlayerPrefs.GetFloat("timePlayed", 0f) + timePlayed);
    }

    public int GetTimePlayed()
    {
        // Stored total plus the current session, truncated: 100.5 stored and 20.7 this session
        // return 121.
        return (int) (PlayerPrefs.GetFloat("timePlayed", 0f) + Time.realtimeSinceStartup);
    }

    public static string GetUniqueID()
    {
        // Get unique ID from PlayerPrefs if it exists.
        string pprefsKey = "ID";
        System.Random random = new System.Random();
        DateTime ltUnitEpoch = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        double secondsSinceUnitEpoch = (DateTime.UtcNow - ltUnitEpoch).TotalSeconds;

        // A new candidate ID is built and logged on every call, even when a stored ID already
        // exists.
        string deviceid = Application.systemLanguage + "-" + Application.platform + "-" +
            string.Format("{0:X}", Convert.ToInt32(secondsSinceUnitEpoch)) + "-" +
                          string.Format("{0:X}", Convert.ToInt32(Time.realtimeSinceStartup*1000000f)) + "-" +
                              string.Format("{0:X}", random.Next(1000000000));
        Debug.Log("Generated Unique ID: " + deviceid);

        // The stored ID wins, so the first ID saved under "ID" is returned from then on.
        if (PlayerPrefs.HasKey(pprefsKey))
        {
            deviceid = PlayerPrefs.GetString(pprefsKey);
        }
        else
        {
            PlayerPrefs.SetString(pprefsKey, deviceid);
            PlayerPrefs.Save();
        }
        return deviceid;
    }


}
