/*
 * Keeps one persistent loader that fetches a JSON listing of asset bundles, downloads or loads
 * them from Unity's cache in two stages, and serves assets from those bundles with Resources as
 * the fallback. StartBundleVersionCheck requests the listing and hands it to GetVersionNumbers,
 * which splits the packs into a tutorial group and the rest and either starts the downloads or
 * waits for OnDownloadOfferAccepted. DownloadFile counts each finished pack in finishedDownloads
 * against totalTutorialDownloads and totalDownloads; reaching the tutorial count starts the
 * remaining packs, and reaching the total saves the pack list to PlayerPrefs for LoadFilesOffline
 * to replay when the listing cannot be fetched. LoadAsset and LoadTutorialAsset choose between a
 * loaded bundle and Resources, and can remember results in savedObjects, which is emptied whenever
 * a scene unloads. With forceNoOTA set, Awake marks every stage done at once and all loads go to
 * Resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class AssetBundleLoader : MonoBehaviour
{
    public delegate void AssetLoadComplete(UnityEngine.Object _asset);
	/// <summary>
	/// Raised once the tutorial stage counts as done, from the listing, an accepted offer, the
	/// check's fallback or DownloadFile.
	/// </summary>
	public AssetBundleLoader.OnLoadingComplete onTutorialAssetsLoaded;
    /// <summary>
    /// Raised from DownloadFile when finishedDownloads reaches totalDownloads.
    /// </summary>
    public OnLoadingComplete onNonTutorialAssetsLoaded;
    /// <summary>
    /// Raised once, after the first listing request completes, whether or not it succeeded.
    /// </summary>
    public AssetBundleLoader.OnLoadingComplete onJSONLoaded;
    public delegate void OnLoadingComplete();

    /// <summary>
    /// Set while StartBundleVersionCheck runs so a second call exits at once instead of starting a
    /// parallel request.
    /// </summary>
    [NonSerialized]
    public bool bundleVersioncheckInProgress;
    public string ampsServer;
    public string ampsAppId;
    private string deviceModel = String.Empty;
    private static AssetBundleLoader instance = null;
    private Dictionary<string, AssetBundle> downloadedBundles;
    private List<AMPBundleData> nonTutorialData;
    private List<AMPBundleData> tutorialData;
    public bool useTestGoogleCloudURL;
    //Keep track of how many non-tutorial bundles have been downloaded or loaded offline
    private int finishedDownloads;
    /// <summary>
    /// Number of packs in the current listing or offline list, tutorial packs included, so it is
    /// the count at which the whole load is finished.
    /// </summary>
    private int totalDownloads;
    /// <summary>
    /// Count at which the tutorial stage finishes; LoadFilesOffline sets it equal to totalDownloads
    /// so both stages end together.
    /// </summary>
    private int totalTutorialDownloads;
    /// Tracks whether the file is cached and we don't need to show offers to download a larger latest version 
    private bool readyToPlayOffline;
    /// <summary>
    /// These flags are only set here, from connection, version and size checks, and are left for UI
    /// code to read.
    /// </summary>
    [NonSerialized]
    public bool displayNoInternetMessage;
    [NonSerialized]
    public bool displayWrongVersionMessage;
    [NonSerialized]
    public bool displayDownloadConfirmationMessage;
    [NonSerialized]
    public bool displayLoadingInsteadOfDownloading;
    public string storeURLAndroid;
    public string storeURLiOS;

    /// <summary>
    /// Every pack of the latest listing, or of the offline list, in listing order; the unload
    /// methods look bundles up in it by file name.
    /// </summary>
    public AMPBundleData[] allData { get; private set; }

    public bool bundlesDownloaded { get; private set; }

    public bool tutorialBundlesDownloaded { get; private set; }
    public bool jsonDownloaded { get; private set; }

    public float nonTutorialLoadProgress { get; private set; }

    /// <summary>
    /// Threshold compared with the summed fileSize of uncached packs; a larger total waits for the
    /// user to accept instead of downloading at once.
    /// </summary>
    public long downloadSizeBeforeConfirmingWithUser;

    /// <summary>
    /// The component that survives Awake stores itself in instance, so later calls return it rather
    /// than loading the prefab again.
    /// </summary>
    public static AssetBundleLoader Instance
    {
        get
        {
            if (instance == null)
            {
                // Needs a prefab at Resources/Prefabs/AssetBundleLoader carrying this component;
                // the new object's own Awake registers it as instance.
                AssetBundleLoader assetBundleLoaderInstance = Instantiate(Resources.Load("Prefabs/AssetBundleLoader") as GameObject).GetComponent<AssetBundleLoader>();
                assetBundleLoaderInstance.forceNoOTA = true;
                return assetBundleLoaderInstance;
            }

            return instance;
        }
    }

    /// <summary>
    /// Built once in Awake from timeToWaitBeforeReattemptingFailedDownloads, so changing that float
    /// afterwards does not change the delay.
    /// </summary>
    private WaitForSeconds failedDownloadWait;
    public float timeToWaitBeforeReattemptingFailedDownloads = 5f;

    /// <summary>
    /// Outer key is the bundle name and inner key the asset path, matching the arguments of
    /// LoadAssetInternal.
    /// </summary>
    private Dictionary<string, Dictionary<string, SavedObject>> savedObjects = new Dictionary<string, Dictionary<string, SavedObject>>();

    /// <summary>
    /// Read and written by Awake and OnDownloadOfferAccepted from the PlayerPrefs prompt history.
    /// </summary>
    [NonSerialized]
    public bool downloadNotificationsEnabled = true;

    /// <summary>
    /// When true, Awake skips the listing, every loaded flag starts as true and all asset requests
    /// go to Resources.
    /// </summary>
    public bool forceNoOTA = true;

    /// <summary>
    /// Runs the singleton check first, so a second copy is destroyed before it touches PlayerPrefs
    /// or starts a download.
    /// </summary>
    void Awake()
    {

        // The destroyed copy never creates downloadedBundles, which is why OnDestroy checks it for
        // null.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        bundlesDownloaded = false;
        tutorialBundlesDownloaded = false;
        // Without OTA there is no listing to wait for, so the JSON stage starts as complete.
        jsonDownloaded = forceNoOTA;
        downloadedBundles = new Dictionary<string, AssetBundle>();

        DontDestroyOnLoad(gameObject);
        // Cached objects are released on every scene unload, so savedObjects never outlives the
        // scene that filled it.
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += (UnityEngine.SceneManagement.Scene newScene) => { ClearSavedObjects(); };

        // Stored as 1 by DownloadFile after a full load and reset to 0 whenever a pack is missing
        // from the cache.
        readyToPlayOffline = PlayerPrefs.GetInt("readyToPlayOffline", 0) == 1;
        nonTutorialLoadProgress = 0f;

        failedDownloadWait = new WaitForSeconds(timeToWaitBeforeReattemptingFailedDownloads);

        //Determine if we should ask the user about downloads.
        //Download asking logic:
        //-- User has already accepted a download offer -> never ask them again
        //-- User has never seen a download prompt -> ask
        //-- User has seen our frist prompt, but chose "Not Now" -> ask again if they've beaten more than 3 levels
        //-- User has seen our second prompt, but chose "Not Now" -> never ask again
        bool hasAgreedToDownload = (PlayerPrefs.GetInt("hasAgreedToDownload", 0) == 1);
        if (hasAgreedToDownload)
        {
            downloadNotificationsEnabled = true;
        }
        else
        {
            int downloadPromptsSeen = PlayerPrefs.GetInt("downloadPromptsSeen", 0);
            if (downloadPromptsSeen == 0)
            {
                downloadNotificationsEnabled = true;
            }
            else if (downloadPromptsSeen == 1)
            {
                //Determine how many levels were completed
                int i = 0;
                // Counts consecutive levels from 0 whose stored value is above 0 and stops at the
                // first missing or non-positive entry; with levels 0 to 3 finished and level 4
                // absent, i ends at 4, which passes the next test.
                while (PlayerPrefs.GetInt("finishedLevel_" + i.ToString(), -1) > 0)
                {
                    i += 1;
                }
                if (i > 3)
                {
                    downloadNotificationsEnabled = true;
                }
                else
                {
                    downloadNotificationsEnabled = false;
                }
            }
            else
            {
                downloadNotificationsEnabled = false;
            }
        }

        // Sent as the deviceModel query value in the listing URL.
        deviceModel = "Android";

        // Either every stage is marked done here or the listing request starts; nothing else
        // starts a download from Awake.
        if (forceNoOTA)
        {
            Debug.Log("Force no OTA enabled- skipping OTA download");
            tutorialBundlesDownloaded = true;
            bundlesDownloaded = true;
            nonTutorialLoadProgress = 1f;
        }
        else
        {
            StartCoroutine(StartBundleVersionCheck());
        }
    }

    /// <summary>
    /// Unloads with false, so objects already created from the bundles stay alive after the loader
    /// is gone.
    /// </summary>
    void OnDestroy()
    {
        if (downloadedBundles != null)
        {
            foreach (AssetBundle ab in downloadedBundles.Values)
            {
                ab.Unload(false);
            }
        }
    }

    //This method is called from our OTA popups, such as "OnlineConnectionProblemPopup"
    public void RetryDownload()
    {
        // Goes through the same check as the first start, so a call while a check is running only
        // logs an error.
        StartCoroutine(StartBundleVersionCheck());
    }

    /// <summary>
    /// Expects a parsed listing, since it reads tutorialData and nonTutorialData filled by
    /// GetVersionNumbers.
    /// </summary>
    public void OnDownloadOfferAccepted()
    {
        Debug.Log("Download offer accepted!");
        displayDownloadConfirmationMessage = false;
        PlayerPrefs.SetInt("hasAgreedToDownload", 1);
        downloadNotificationsEnabled = true;
        // Same two-stage order as GetVersionNumbers: tutorial packs first, with the rest started
        // by DownloadFile once they finish, or the rest at once when there are no tutorial packs.
        if (tutorialData.Count > 0)
        {
            for (int i = 0; i < tutorialData.Count; i++)
            {
                int versionNumber = VersionStringToNumber(tutorialData[i].assetVersion);
                StartCoroutine(DownloadFile(tutorialData[i].fileName, versionNumber, tutorialData[i].url));
            }
        }
        else
        {
            tutorialBundlesDownloaded = true;
            if (onTutorialAssetsLoaded != null)
            {
                onTutorialAssetsLoaded();
            }

            for (int i = 0; i < nonTutorialData.Count; i++)
            {
                int versionNumber = VersionStringToNumber(nonTutorialData[i].assetVersion);
                StartCoroutine(DownloadFile(nonTutorialData[i].fileName, versionNumber, nonTutorialData[i].url));
            }
        }
    }

    /// <summary>
    /// Retry path for a failed listing request; by the time the wait ends, the failed check has
    /// cleared bundleVersioncheckInProgress.
    /// </summary>
    private IEnumerator DelayedBundleCheck()
    {
        yield return failedDownloadWait;
        StartCoroutine(StartBundleVersionCheck());
    }

    /// <summary>
    /// Fetches and parses the listing, then covers the no-tutorial case and the offline case;
    /// GetVersionNumbers starts any downloads.
    /// </summary>
    private IEnumerator StartBundleVersionCheck()
    {
        // Exits without resetting the flag, since the running check will clear it when it
        // finishes.
        if (bundleVersioncheckInProgress == true)
        {   
            Debug.LogError("MULTIPLE bundleVersioncheck called");
            yield break;
        }
      
        StopCoroutine("DownloadFile");
        StopCoroutine("DelayedDownloadFile");
                
        // Cleared at the end of this coroutine, after the response is handled.
        bundleVersioncheckInProgress = true;
        displayLoadingInsteadOfDownloading = false;
        string url;
        if (useTestGoogleCloudURL)
        {
            url = "https://assets.example/test/ExampleAMPSJSON.txt";
        }
        else
        {
            url = GetAssetBundleInfoCallURL();
        }

        // Yielding the WWW suspends the coroutine until the request completes or fails.
        using (WWW www = new WWW(url))
        {
            bool noErrors = true;
            bool offlineMode = false;
            Debug.Log("DoBundleVersionCheck starting yield return www, url=" + url);
            yield return www;
            Debug.Log("DoBundleVersionCheck done with yield return www, fullUrl = " + url);

            //Check for errors from the web call
            noErrors = (www.isDone && (www.error == null) && (www.text != null));
            // On failure the game only continues offline if a previous full load set
            // readyToPlayOffline; otherwise the error message shows and the check repeats after
            // failedDownloadWait, and keeps repeating while it fails.
            if (www.error != null)
            {
                Debug.LogError("DoBundleVersionCheck  www.error=" + www.error);
                noErrors = false;

                // Both loaded flags are set before LoadFilesOffline runs, but each DownloadFile it
                // starts clears bundlesDownloaded again until the saved packs finish.
                if (readyToPlayOffline)
                {
                    Debug.Log("But ready to play offline, so playing anyway");
                    offlineMode = true;
                    bundlesDownloaded = true;
                    tutorialBundlesDownloaded = true;
                }
                else
                {
                    displayNoInternetMessage = true; //Show connection error dialog
                    StartCoroutine(DelayedBundleCheck()); //Retry with delay
                }
            }
            else
            {
                displayNoInternetMessage = false; //Don't show connection error dialog
            }
            // Parsing is skipped after a request error; parse failures only set noErrors to false
            // and are logged.
            if(noErrors)
            {
            Debug.Log("www.text=" + www.text);
            try
            {
            //------------------MiniJSON Deserialization------------------//
            object deserialized = null;

            //Turn the raw string into a .Net dictionary, containing other dictionaries and lists, which we can query using C# syntax
            deserialized = MiniJSON.Json.Deserialize(www.text);
            if (deserialized == null)
            {
                Debug.Log("deserialization failed " + url);
                noErrors = false;
            }
            //Extract version numbers from JSON
            else
            {
                // Any listing fault inside GetVersionNumbers is caught there, so an exception
                // reaching the catch below comes from deserialization.
                GetVersionNumbers(www, noErrors, deserialized);
            }
           
            //------------------------------------------------------------//
            }
            catch (Exception e)
            {
                Debug.Log("deserialization exception " + url + " exception=" + e);
                    noErrors = false;
            }
            }
		
            // Guarded so onJSONLoaded fires only once, even when the check is retried.
            if (jsonDownloaded == false)
            {
                jsonDownloaded = true;
                if (onJSONLoaded != null)
                {
                    onJSONLoaded();
                }
            }
            // Runs even after an error, with the count from an earlier listing or 0. With no
            // tutorial packs the tutorial stage is marked done here, unless the listing already did
            // or a download offer is waiting, but listeners are only told when no connection
            // message is showing.
            if (totalTutorialDownloads == 0 && !tutorialBundlesDownloaded && !displayDownloadConfirmationMessage)
            {
                Debug.Log("No tutorial downloads or downloads prevented, counting tutorials as downloaded.");
                tutorialBundlesDownloaded = true;
                if (!displayNoInternetMessage && onTutorialAssetsLoaded != null)
                {
                    onTutorialAssetsLoaded();
                }
            }
            // If there is no internet connection but content has been already cached.
            if (offlineMode)
            {
                // Runs only after a request error when a full load was already saved.
                LoadFilesOffline();
            }
        }
        // Reached on every path past the guard, success or failure.
        bundleVersioncheckInProgress = false;
    }

    /// <summary>
    /// Builds server/amps/api/listassets/appId?deviceModel=Android from the inspector fields.
    /// </summary>
    string GetAssetBundleInfoCallURL()
    {
        return string.Format("{0}/amps/api/listassets/{1}?deviceModel={2}", ampsServer, ampsAppId, deviceModel);
    }


    /// <summary>
    /// Returns true when the listing had at least one pack, and false for an outdated app or an
    /// empty or unreadable listing; the noErrors flag repeats the caller's check.
    /// </summary>
    bool GetVersionNumbers(WWW www, bool noErrors, object results)
    {
        bool hasAssets = false;
        if (noErrors)
        {
            if (results == null)
            {
                Debug.LogWarning("No results! Must not be connected...");
            }
            try
            {
                // Missing keys, a wrong JSON shape or a latestAppVersion that System.Version
                // cannot parse throw here and end in the catch at the bottom, so no pack lists
                // change.
                Dictionary<string,object> json = results as Dictionary<string,object>;
                Dictionary<string,object> resultData = json["result"] as Dictionary<string,object>;
                Dictionary<string, object> metaData = resultData["meta"] as Dictionary<string, object>;

                //Check that we have the right version first
                if (metaData != null)
                {
                    // Versions are compared part by part, so "1.10" counts as higher than "1.9".
                    if (new Version(Application.version) < new Version((string)metaData["latestAppVersion"]))
                    {
                        // Returning here leaves the pack lists and counts from any earlier listing
                        // untouched and starts no download.
                        displayWrongVersionMessage = true;
                        Debug.LogError("Error: please get the latest version to play!");
                        return false;
                    }
                }

                //Populate the asset bundle list
                if (resultData != null)
                {
                    // An empty data list keeps the earlier lists and counts, so the caller's
                    // tutorial fallback sees the old totalTutorialDownloads.
                    List<object> dataList = resultData["data"] as List<object>;

                    if (dataList.Count > 0) //there is data present
                    {

                        tutorialData = new List<AMPBundleData>();
						nonTutorialData = new List<AMPBundleData>();

                        allData = new AMPBundleData[dataList.Count];

                        for (int i = 0; i < dataList.Count; i++)//Each File
                        {
                            Dictionary<string,object> bundleValues = dataList[i] as Dictionary<string,object>;
							
							hasAssets = true;

                            //Create a new structure in memory for the bundle data
                            AMPBundleData thisBundle = new AMPBundleData();
                            thisBundle.fileName = bundleValues["fileName"] as string;
                            thisBundle.assetVersion = bundleValues["assetVersion"] as string;
                            thisBundle.status = bundleValues["status"] as string;
                            thisBundle.url = bundleValues["url"] as string;
                            thisBundle.screenSize = bundleValues["screenSize"] as string;
                            // The cast assumes MiniJSON returned a long for this whole number; any
                            // other type throws into the catch below.
                            thisBundle.fileSize = (long)bundleValues["fileSize"];

                            allData[i] = thisBundle; //Store the data

                            // Only the exact screenSize "0320x0480" puts a pack in the tutorial
                            // group; every other value goes to the second stage.
                            if (thisBundle.screenSize == "0320x0480") // small area is tutorial Right now.
                            {
                                tutorialData.Add(thisBundle);
                            }
                            else
                            {
                                nonTutorialData.Add(thisBundle);
                            }
                        }

                        // Includes tutorial packs, because DownloadFile counts both groups in one
                        // finishedDownloads total.
                        totalDownloads = dataList.Count;
                        totalTutorialDownloads = tutorialData.Count;
                        // A new listing counts its packs from the start.
                        finishedDownloads = 0;
                        tutorialBundlesDownloaded = false;

                        // Sums only packs whose listed version is not yet in Unity's cache; for
                        // example, packs of 30 and 20 units with the 20 cached give 30.
                        long totalByteSize = 0;
                        for (int i = 0; i < allData.Length; i++)
                        {
                            if (!Caching.IsVersionCached(allData[i].url, VersionStringToNumber(allData[i].assetVersion)))
                            {
                                totalByteSize += allData[i].fileSize;
                            }
                        }
                        // Everything cached means the upcoming work is a local load, so the UI is
                        // told to show loading rather than downloading.
                        if (totalByteSize == 0)
                        {
                            displayLoadingInsteadOfDownloading = true;
                        }
                        // For example, with a threshold of 50 and 60 uncached, the offer waits for
                        // OnDownloadOfferAccepted; 40 starts downloads directly.
                        if (totalByteSize > downloadSizeBeforeConfirmingWithUser)
                        {
                            displayDownloadConfirmationMessage = true;
                        }
                        else
                        {
                            displayDownloadConfirmationMessage = false;
                            // Tutorial packs download first; DownloadFile starts the rest when
                            // finishedDownloads reaches totalTutorialDownloads.
                            if (tutorialData.Count > 0)
                            {
                                for (int i = 0; i < tutorialData.Count; i++)
                                {
                                    int versionNumber = VersionStringToNumber(tutorialData[i].assetVersion);
                                    StartCoroutine(DownloadFile(tutorialData[i].fileName, versionNumber, tutorialData[i].url));
                                }
                            }
                            else
                            {
                                tutorialBundlesDownloaded = true;
								
								if(onTutorialAssetsLoaded != null)
								{
									onTutorialAssetsLoaded();	
								}

                                for (int i = 0; i < nonTutorialData.Count; i++)
                                {
                                    int versionNumber = VersionStringToNumber(nonTutorialData[i].assetVersion);
                                    StartCoroutine(DownloadFile(nonTutorialData[i].fileName, versionNumber, nonTutorialData[i].url));
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning("empty Data!!!!!!!!!");
                    }
                }
                else
                {
                    Debug.LogWarning("empty Data!!!!!!!!!");
                }
            }
		      catch (Exception e) {Debug.LogWarning("AssetList www.text= " + www.text + " exception " + e.Message);}
        }
        return hasAssets;
    }

    //In this case, we download the last cached files stored in Player Prefs
    void LoadFilesOffline()
    {
        // Reads the lists written by DownloadFile after the last full load: names and versions
        // separated by commas, URLs separated by spaces.
        string bundleNamesString = PlayerPrefs.GetString("bundleNames", string.Empty);
        string bundleURLsString = PlayerPrefs.GetString("bundleURLs", string.Empty);
        string bundleVersionString = PlayerPrefs.GetString("bundleVersions", string.Empty);

        //Convert the comma separated strings into a list we can iterate over
        char[] delimiters = new char[] { ',' };
        // RemoveEmptyEntries drops the trailing separator each saved string ends with, so "a,b,"
        // gives two names.
        string[] fileNames = bundleNamesString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
        string[] fileVersions = bundleVersionString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
        delimiters[0] = ' ';
        // URLs are joined with spaces rather than commas when saved, so the delimiter is switched
        // before this split.
        string[] fileURLs = bundleURLsString.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

        // Both totals equal the pack count, so the tutorial and full completion steps in
        // DownloadFile fire at the same count.
        totalDownloads = fileNames.Length;
        totalTutorialDownloads = fileNames.Length;
        finishedDownloads = 0;
        allData = new AMPBundleData[fileNames.Length];

        // Walks the URL list and indexes the names and versions with the same index, so the three
        // saved lists are expected to have equal length.
        for (int i = 0; i < fileURLs.Length; i++)
        {
            int versionNumber = VersionStringToNumber(fileVersions[i]);
            StartCoroutine(DownloadFile(fileNames[i], versionNumber, fileURLs[i], false, true));

            AMPBundleData thisBundle = new AMPBundleData();
            thisBundle.assetVersion = fileVersions[i];
            thisBundle.fileName = fileNames[i];
            thisBundle.fileSize = 0; //we don't use this- don't bother retrieving it
            // The offline entries carry no size or listing data; only the name, version and URL
            // are used later.
            thisBundle.screenSize = "offline";
            thisBundle.status = "liv";
            thisBundle.url = fileURLs[i];
            allData[i] = thisBundle;
        }
    }

    /// <summary>
    /// Waits failedDownloadWait before restarting the same pack with the attempt count passed in by
    /// the caller.
    /// </summary>
    private IEnumerator DelayedDownloadFile(string filename, int versionNumber, string url,
        bool forceDownload = false, int downloadAttempts = 0)
    {
        yield return failedDownloadWait;
        StartCoroutine(DownloadFile(filename, versionNumber, url, forceDownload, false, downloadAttempts));
    }

    /// <summary>
    /// Loads one pack into downloadedBundles, resets its material shaders, and advances the shared
    /// counters that decide when each stage completes.
    /// </summary>
    private IEnumerator DownloadFile(string filename, int versionNumber, string url,
        bool forceDownload = false, bool offlineDownload = false, int downloadAttempts = 0)
    {
        // Cleared for every pack started, and set again only when finishedDownloads reaches
        // totalDownloads.
        this.bundlesDownloaded = false;
        // A reload of a pack already held unloads the old bundle with false, keeping its created
        // objects, and frees the name for the Add below.
        if (downloadedBundles.ContainsKey(filename))
        {
            downloadedBundles[filename].Unload(false);
            downloadedBundles.Remove(filename);
        }

        // Checked before the request so the analytics and offline flag below only react to real
        // network downloads.
        bool isCached = Caching.IsVersionCached(url, versionNumber);

        float startDownloadTime = Time.realtimeSinceStartup;
        // A missing pack means the saved offline list no longer covers the content, so offline
        // play is disabled until a full load completes.
        if (! isCached)
        {
            readyToPlayOffline = false;
            PlayerPrefs.SetInt("readyToPlayOffline", 0);
            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                float timeToDownload = 0;
                if (OTAPopup.instance) //for Production
                {
                    timeToDownload = Time.realtimeSinceStartup - OTAPopup.instance.timeOfferredDownload;
                }
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics(
                    "initiate", "action", 0, filename, string.Empty, string.Empty, "dlc", ((int)timeToDownload).ToString()));
            }
        }

        // forceDownload bypasses the cache with a plain WWW; otherwise Unity returns the cached
        // copy for this URL and version or downloads and caches it.
        using (WWW wwwConnection = forceDownload ? new WWW(url) : WWW.LoadFromCacheOrDownload(url, versionNumber))
        {
            yield return wwwConnection;

            if (wwwConnection.error != null)
            {
                // Attempts count from 0, so the fourth consecutive failure restarts the whole
                // listing check when a MenuLogic instance exists; without one, the pack is retried
                // after each wait.
                if (downloadAttempts >= 3
                    && MenuLogic.instance != null)
                {
                    Debug.LogError("Failed to download asset bundle! Starting asset bundle load again.");
                    RetryDownload();
                    yield break;
                }
                else
                {
                    Debug.LogError("WWW error downloading file " + filename + ": " + wwwConnection.error);
                    //Error logging for Swrve
                    if (!isCached)
                    {
                        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
                        {
                            float timeToDownload = Time.realtimeSinceStartup - startDownloadTime;
                            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics(
                                "fail", "action", 0, filename, string.Empty, string.Empty, "dlc", ((int)timeToDownload).ToString()));
                        }
                    }
                    // The new coroutine is started before this one exits, so retries run one after
                    // another, each a wait apart.
                    StartCoroutine(DelayedDownloadFile(filename, versionNumber, url, forceDownload, downloadAttempts + 1));
                    yield break;
                }
            }

            // Throws if the same file name was added while this request was waiting, since Add
            // rejects duplicate keys.
            downloadedBundles.Add(filename, wwwConnection.assetBundle);

            if (! isCached)
            {
                if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
                {
                    float timeToDownload = Time.realtimeSinceStartup - startDownloadTime;
                    ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics(
                        "complete", "action", 0, filename, string.Empty, string.Empty, "dlc", ((int)timeToDownload).ToString()));
                }
            }

            // Counts this file as done. For example, with 4 packs and this the second done it
            // shows 0.5.
            nonTutorialLoadProgress = (float)(finishedDownloads + 1) / totalDownloads;
            // The clamp keeps the value at 1 if finishedDownloads runs past totalDownloads, for
            // example when a listing arrives mid-load.
            nonTutorialLoadProgress = Math.Min(1f, nonTutorialLoadProgress);

            // Waits a frame before the material pass so the bundle load and the shader work fall
            // in separate frames.
            yield return null;

            //Reset the shaders
            List<Material> allMaterials = new List<Material>();
            // Only assets whose names end in ".mat" are loaded here; other asset types in the
            // bundle are left alone.
            string[] allAssets = downloadedBundles[filename].GetAllAssetNames();
            for (int j = 0; j < allAssets.Length; j++)
            {
                if (allAssets[j].EndsWith(".mat"))
                {
                    allMaterials.Add(downloadedBundles[filename].LoadAsset<Material>(allAssets[j]));
                }
            }

            for (int i = 0; i < allMaterials.Count; i++)
            {
                Material removeableMaterial = allMaterials[i];

                string shaderName = removeableMaterial.shader.name;
                // Looks the shader up by name among those the running player knows and assigns
                // that one in place of the bundle's reference.
                Shader newShader = Shader.Find(shaderName);
                if (newShader != null)
                {
                    removeableMaterial.shader = newShader;
                }
                else
                {
                    Debug.LogError("Invalid Shader!");
                }

                // One material per frame spreads the work when a bundle holds many materials.
                yield return null;
            }

            // Counted only after the shader pass, so the completion steps below wait for it.
            finishedDownloads++;
            // Fires once per listing, since tutorialBundlesDownloaded is cleared when a new
            // listing is parsed.
            if (finishedDownloads == totalTutorialDownloads && !tutorialBundlesDownloaded)
            {
                Debug.Log("All tutorial bundles downloaded.");
                this.tutorialBundlesDownloaded = true;

                if (onTutorialAssetsLoaded != null)
                {
                    onTutorialAssetsLoaded();
                }

                // Offline loads already include every saved pack, so no second stage is started
                // for them.
                if (!offlineDownload)
                {
                    for (int i = 0; i < nonTutorialData.Count; i++)
                    {
                        int bundleVersionNumber = VersionStringToNumber(nonTutorialData[i].assetVersion);
                        StartCoroutine(DownloadFile(nonTutorialData[i].fileName, bundleVersionNumber, nonTutorialData[i].url));
                    }
                }
            }

            // Reached by whichever pack finishes last, in either group.
            if (finishedDownloads == totalDownloads)
            {
                this.readyToPlayOffline = true;
                PlayerPrefs.SetInt("readyToPlayOffline", 1);

                // Only a load driven by a listing rewrites the saved lists, so an offline replay
                // keeps the lists it read.
                if (!offlineDownload)
                {
                    //Cache the file urls and version numbers than are loaded, so we can access them later with PlayerPrefs
                    string allFileURLs = string.Empty;
                    string allFileVersions = string.Empty;
                    string allFilenames = string.Empty;

                    // Each entry is followed by its separator, so the strings end with a trailing
                    // space or comma that LoadFilesOffline drops when splitting.
                    for (int i = 0; i < allData.Length; i++)
                    {
                        allFileURLs += (allData[i].url + " ");
                        allFileVersions += allData[i].assetVersion + ",";
                        allFilenames += allData[i].fileName + ",";
                    }

                    PlayerPrefs.SetString("bundleURLs", allFileURLs);
                    PlayerPrefs.SetString("bundleVersions", allFileVersions);
                    PlayerPrefs.SetString("bundleNames", allFilenames);
                }

                bundlesDownloaded = true;
                if (onNonTutorialAssetsLoaded != null)
                {
                    onNonTutorialAssetsLoaded();
                }
            }
        }
    }

    /// <summary>
    /// Keeps only the digits in order, so "1.2.3" becomes 123; a string with no digits leaves an
    /// empty string and int.Parse throws FormatException, and too many digits throw
    /// OverflowException.
    /// </summary>
    int VersionStringToNumber(string versionString)
    {
        string versionNumber = string.Empty;
        for (int i = 0; i < versionString.Length; i++)
        {
            char c = versionString[i];
            if (c >= '0'
                && c <= '9')
            {
                versionNumber += c;
            }
        }
        return int.Parse(versionNumber);
    }

    /// <summary>
    /// Unloading with true also destroys objects loaded from the bundles; the unloaded entries are
    /// dropped from the dictionary.
    /// </summary>
    public void ClearAllFiles()
    {
        List<AssetBundle> allBundles = new List<AssetBundle>(downloadedBundles.Values);
        for (int i = 0; i < allBundles.Count; i++)
        {
            allBundles[i].Unload(true);
        }
        downloadedBundles.Clear();
    }

    /// <summary>
    /// Uses a bundle only when OTA is on, the full load is done and the named bundle is held; every
    /// other case loads from Resources by assetPath.
    /// </summary>
    public object LoadAsset(string bundleName, string assetPath, bool useSavedObjects = false)
    {
        Debug.Log("Loading non-tutorial asset: " + assetPath + " in bundle: " + bundleName);

        if (forceNoOTA)
        {
            return LoadAssetInternal(bundleName, assetPath, true, useSavedObjects);
        }

        else if (bundlesDownloaded == false)
        {
            // Logs as an error but still serves the asset from Resources, so callers get a result
            // before the bundles finish.
            Debug.LogError("Error: assets not yet ready, can't load asset!");
            return LoadAssetInternal(bundleName, assetPath, true, useSavedObjects);
        }

        else if (!downloadedBundles.ContainsKey(bundleName))
        {
            Debug.LogError("Error: asset bundles don't contain asset, can't be loaded!");
            return LoadAssetInternal(bundleName, assetPath, true, useSavedObjects);
        }

        // The bundle is known to be in downloadedBundles here, which LoadAssetInternal relies on
        // when not forced to Resources.
        return LoadAssetInternal(bundleName, assetPath, false, useSavedObjects);
    }

    /// <summary>
    /// Same choice as LoadAsset, but gated on the tutorial stage, so it can read from bundles while
    /// the second stage is still loading.
    /// </summary>
    public object LoadTutorialAsset(string bundleName, string assetPath, bool useSavedObjects = false)
    {
        if (forceNoOTA)
        {
            return LoadAssetInternal(bundleName, assetPath, true, useSavedObjects);
        }

        Debug.Log("Loading tutorial asset: " + assetPath + " in bundle: " + bundleName);

        if (tutorialBundlesDownloaded == false)
        {
            Debug.Log("Loading asset without downloading");
            return LoadAssetInternal(bundleName, assetPath, true, useSavedObjects);
        }

        else if (!downloadedBundles.ContainsKey(bundleName))
        {
            return LoadAssetInternal(bundleName, assetPath, true, useSavedObjects);
        }

        return LoadAssetInternal(bundleName, assetPath, false, useSavedObjects);
    }

    /// <summary>
    /// Lookup order is the saved-object cache, then the bundle when allowed, then Resources; the
    /// result is cached only when useSavedObjects is true.
    /// </summary>
    private object LoadAssetInternal(string bundleName, string assetPath, bool forceResources, bool useSavedObjects)
    {
        // A saved entry whose object is null is ignored and the asset is loaded again, replacing
        // that entry below.
        if (useSavedObjects && savedObjects.ContainsKey(bundleName) && savedObjects[bundleName].ContainsKey(assetPath))
        {
            if (savedObjects[bundleName][assetPath].savedObject != null)
            {
                Debug.Log("Using cached version of '" + assetPath + "'!");
                return savedObjects[bundleName][assetPath].savedObject;
            }
        }

        // Splits on both slash kinds because bundles are searched by the last path segment only;
        // "Levels/Forest/Tree" looks up "Tree".
        string[] expandedFilePath = assetPath.Split('/', '\\');
        object asset;
        bool isFromResources;
        if (forceResources)
        {
            asset = Resources.Load(assetPath);
            isFromResources = true;
        }
        else
        {
            asset = downloadedBundles[bundleName].LoadAsset(expandedFilePath[expandedFilePath.Length - 1]);
            isFromResources = false;
            // Missing from the bundle falls back to Resources with the full path, and
            // isFromResources records which source won.
            if (asset == null)
            {
                asset = Resources.Load(assetPath);
                isFromResources = true;
            }
        }

        if (asset == null)
        {
            Debug.LogError("File '" + bundleName + "': '" + assetPath + "' not found in resources or bundle!");
            return null;
        }

        //Build dictionary of loaded objects
        if (useSavedObjects)
        {
            if (!savedObjects.ContainsKey(bundleName))
            {
                savedObjects.Add(bundleName, new Dictionary<string, SavedObject>());
            }
            if (!savedObjects[bundleName].ContainsKey(assetPath))
            {
                savedObjects[bundleName].Add(assetPath, new SavedObject(asset, isFromResources));
            }
            else
            {
                // A fresh load always replaces the stored entry, so the source flag matches the
                // current object.
                savedObjects[bundleName][assetPath] = new SavedObject(asset, isFromResources);
            }
        }
        return asset;
    }

    /// <summary>
    /// An empty name skips the coroutine and calls onComplete right away.
    /// </summary>
    public void UnloadBundle(string bundleName, Action onComplete)
    {
        if (bundleName != string.Empty)
        {
            StartCoroutine(UnloadBundleCoroutine(bundleName, onComplete));
        }
        else
        {
            onComplete();
        }
    }

    /// <summary>
    /// Clears this bundle's saved objects, then unloads it with true and loads it again from the
    /// listed URL and version, so objects created from it are destroyed while the bundle stays
    /// available.
    /// </summary>
    public IEnumerator UnloadBundleCoroutine(string bundleName, Action onComplete = null)
    {
        // Removing the entries from the cache keeps later loads from returning objects the unload
        // below destroys.
        if (savedObjects.ContainsKey(bundleName))
        {
            savedObjects.Remove(bundleName);
        }

        if (downloadedBundles.ContainsKey(bundleName))
        {
            // Unload(true) also destroys every object created from this bundle, including ones
            // still used in the scene.
            downloadedBundles[bundleName].Unload(true);
            //Have to reload the bundle at this point because we've just unloaded it, and love still thinks it's loaded
            if (downloadedBundles.ContainsKey(bundleName))
            {
                // Matches by file name against allData, so a bundle without an entry there stays
                // unloaded but keeps its dictionary entry.
                for (int i = 0; i < allData.Length; i++)
                {
                    if (allData[i].fileName == bundleName)
                    {
                        // Uses the cached copy when that version is in the cache, otherwise
                        // downloads it again.
                        using (WWW www = WWW.LoadFromCacheOrDownload(allData[i].url,
                                   VersionStringToNumber(allData[i].assetVersion)))
                        {
                            yield return www;
                            downloadedBundles[bundleName] = www.assetBundle;
                        }
                    }
                }
            }
        }

        // Called after the reload finishes, or at once when the bundle was not held.
        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Expects allData from a listing or offline load; each unload starts its own coroutine, so
    /// they run concurrently.
    /// </summary>
    public void UnloadAllBundlesExcept(List<string> bundleNames)
    {
        for (int i = 0; i < allData.Length; i++)
        {
            if (!bundleNames.Contains(allData[i].fileName))
            {
                StartCoroutine(UnloadBundleCoroutine(allData[i].fileName));
            }
        }
    }

    //Clear all assets loaded dynamically
    public void ClearSavedObjects()
    {
        // Copies the values into lists so the nested loops do not enumerate the dictionaries
        // directly.
        var saves = new List<Dictionary<string, SavedObject>>(savedObjects.Values);
        for (int i = 0; i < saves.Count; i++)
        {
            var innerSaves = new List<SavedObject>(saves[i].Values);
            for (int j = 0; j < innerSaves.Count; j++)
            {
                // Only Resources objects are unloaded one by one; objects from bundles are just
                // dropped from the cache and stay tied to their bundle.
                if (innerSaves[j].fromResources)
                {
                    Resources.UnloadAsset(innerSaves[j].savedObject as UnityEngine.Object);
                }
            }
        }

        // Replacing the dictionary rather than clearing it drops every reference at once before
        // the forced collection.
        savedObjects = new Dictionary<string, Dictionary<string, SavedObject>>();
        System.GC.Collect();
    }

    //Do not use while at a loading screen, only before leaving a loading screen. 
    public void ReloadShaders(GameObject gameObj)
    {
        // Without OTA every material came from Resources, so there are no bundle shaders to swap.
        if (forceNoOTA)
        {
            return;
        }

        // Passing true includes inactive children, and sharedMaterials edits the material assets
        // themselves, so every renderer sharing one sees the change.
        SkinnedMeshRenderer[] skinnedRens = gameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        for (int i = 0; i < skinnedRens.Length; i++)
        {
            ReloadShaders(skinnedRens[i].sharedMaterials);
        }
        MeshRenderer[] meshRens = gameObj.GetComponentsInChildren<MeshRenderer>(true);
        for (int i = 0; i < meshRens.Length; i++)
        {
            ReloadShaders(meshRens[i].sharedMaterials);
        }
        ParticleSystemRenderer[] systemRens = gameObj.GetComponentsInChildren<ParticleSystemRenderer>(true);
        for (int i = 0; i < systemRens.Length; i++)
        {
            ReloadShaders(systemRens[i].sharedMaterials);
        }
        SpriteRenderer[] spriteRens = gameObj.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < spriteRens.Length; i++)
        {
            ReloadShaders(spriteRens[i].sharedMaterials);
        }
    }

    /// <summary>
    /// A null material, missing shader or unknown shader is skipped; the later materials in the
    /// array are still reloaded.
    /// </summary>
    private void ReloadShaders(Material[] materials)
    {
        for (int j = 0; j < materials.Length; j++)
        {
            Material thisMat = materials[j];
            if (!thisMat)
            {
                continue;
            }

            if (!thisMat.shader)
            {
                Debug.LogError("Invalid shader: " + thisMat.ToString());
                continue;
            }

            if (!Shader.Find(thisMat.shader.name))
            {
                Debug.LogError("Can't find shader: " + thisMat.shader.name);
                continue;
            }

            // The render queue is saved and restored so the shader assignment does not change the
            // material's draw order.
            int oldRq = thisMat.renderQueue;
            thisMat.shader = Shader.Find(thisMat.shader.name); //hijack for reloading shaders
            thisMat.renderQueue = oldRq;
        }
    }

    /// <summary>
    /// Writes each held bundle's name and object to the log, for debugging.
    /// </summary>
    public void PrintLoadedBundles()
    {
        Debug.Log("-----------Printing loaded bundles!---------");
        // Keys and Values of one unchanged Dictionary enumerate in matching order, so index i
        // pairs each name with its bundle.
        List<string> allKeys = new List<string>(downloadedBundles.Keys);
        List<AssetBundle> allBundles = new List<AssetBundle>(downloadedBundles.Values);
        for (int i = 0; i < allKeys.Count; i++)
        {
            Debug.Log("Bundle name: " + allKeys[i] + "   Bundle: " + allBundles[i].ToString());
        }
    }
}
