/*
 * Runs the MainMenu scene's content download against a local HTTP server built from a changed copy
 * of the game's Resources, across simulated restarts. The constructor builds the site with a
 * Python script and points the loader prefab at it. Serve starts Python's http.server on a free
 * loopback port and StopServer kills it, so each test chooses when the server is up. NextRun
 * imitates a restart that keeps saved prefs and the download cache, StartMenu waits for the
 * listing and version check, and RunUntil steps the engine until a condition holds. Tests then
 * read the loader's flags, the cache, the screens and the Debug log.
 */
using System;
using System.Collections.Generic;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Content download in the MainMenu scene, against the content server stand-in (stubs/ContentServer) on 127.0.0.1.</summary>
public class OtaTests : GameTest, IDisposable
{
    /// <summary>
    /// CallerFilePath fills in this source file's path at compile time, so Repo is the directory
    /// above the one holding this file.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), ".."));
    static string ThisFile([CallerFilePath] string path = "") { return path; }

    /// <summary>
    /// Each instance takes its own port, so Url and Listing differ per test.
    /// </summary>
    readonly int port = FreePort();
    readonly string site;
    readonly List<string> log = new List<string>();
    Process server;

    string Url { get { return "http://127.0.0.1:" + port; } }
    /// <summary>
    /// The listing file in the built site; tests rewrite it before Serve to change what the server
    /// returns.
    /// </summary>
    string Listing { get { return Path.Combine(site, "amps", "api", "listassets", "racer"); } }
    static AssetBundleLoader Loader { get { return AssetBundleLoader.Instance; } }

    public OtaTests()
    {
        // The packs are built from a copy of src/Resources whose fuel maximum and first level name differ,
        // so what comes from a pack can be told from what comes from Resources.
        string from = Path.Combine(Repo, "src", "Resources"), resources = Path.Combine(dataPath, "res");
        // Every file under src/Resources is copied, keeping its relative path, into res under
        // dataPath before two of them are changed.
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(resources, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        // The pack's fuel maximum becomes 12 and the first level's name gets a Pack prefix; tests
        // expect 10 and Level 1 when a value comes from Resources.
        File.WriteAllText(Path.Combine(resources, "OtherDesignOTA", "FuelMax.txt"), "12");
        string levels = Path.Combine(resources, "LevelsCSV", "Level_0.csv");
        File.WriteAllText(levels, File.ReadAllText(levels).Replace("Level 1,", "Pack Level 1,"));
        site = Path.Combine(dataPath, "site");
        // The build script gets the server URL, the output site directory and the changed
        // resources; a non-zero exit fails the test in its constructor.
        Process build = Process.Start(new ProcessStartInfo("python3") { ArgumentList = { Path.Combine(Repo, "stubs", "ContentServer", "build.py"), Url, site, resources } });
        build.WaitForExit();
        Assert.Equal(0, build.ExitCode);

        // maxFuel is set back to 10 for each test, and again in NextRun.
        Inventory.maxFuel = 10;
        Debug.logged += log.Add;
        PointLoaderAtServer();
    }

    // As GAME_OTA=1 and GAME_CONTENT_SERVER would set the host's loader prefab.
    void PointLoaderAtServer(long askAbove = 0)
    {
        // The prefab is changed rather than a live loader, so the loader instantiated when
        // MainMenu next loads copies these settings.
        AssetBundleLoader prefab = (Resources.Load("Prefabs/AssetBundleLoader") as GameObject).GetComponent<AssetBundleLoader>();
        prefab.forceNoOTA = false;
        prefab.ampsServer = Url;
        // An allowance of 0 bytes means any download needs the player's consent; tests pass a
        // larger one to let downloads start without an offer.
        prefab.downloadSizeBeforeConfirmingWithUser = askAbove;
    }

    /// <summary>A new run of the game: a fresh engine reading the saved data and cache that the last run left.</summary>
    void NextRun(long askAbove = 0)
    {
        Engine.Reset();
        PlayerPrefs.Reload();
        Scenes.RegisterAll();
        // The prefab settings are applied again after the engine reset, with the chosen allowance.
        PointLoaderAtServer(askAbove);
        Inventory.maxFuel = 10;
    }

    void StartMenu()
    {
        Engine.LoadSceneNow("MainMenu");
        Run("wait 0.1");
        // Waits up to the default 10 seconds for the listing to arrive and the bundle version
        // check to finish, so tests start from a settled loader.
        RunUntil(() => Loader.jsonDownloaded && !Loader.bundleVersioncheckInProgress);
    }

    void Serve()
    {
        server = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory " + site)
        { RedirectStandardError = true, RedirectStandardOutput = true });
        // Output and error are redirected and read asynchronously so the server's logging doesn't
        // fill the pipes and stall it.
        server.BeginErrorReadLine();
        server.BeginOutputReadLine();
        Stopwatch watch = Stopwatch.StartNew();
        // Tries a TCP connection every 20 ms for up to 5 seconds; the first successful connection
        // means the server is listening.
        while (watch.ElapsedMilliseconds < 5000)
        {
            try { using (TcpClient c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return; } }
            catch (SocketException) { System.Threading.Thread.Sleep(20); }
        }
        throw new TimeoutException("content server did not start");
    }

    void StopServer()
    {
        // Does nothing when no server is running or it has exited, and waits for the process to
        // end after Kill; clearing the field makes a second call do nothing.
        if (server != null && !server.HasExited) { server.Kill(); server.WaitForExit(); }
        server = null;
    }

    static int FreePort()
    {
        // Port 0 lets the system choose a free loopback port, which is read and then released for
        // the server to bind.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    static void RunUntil(Func<bool> done, float seconds = 10f)
    {
        // At 30 steps per second, the default 10 seconds allows at most 300 engine steps; the
        // condition is checked again after the loop so a timeout fails with a message.
        for (int i = 0; i < seconds * 30 && !done(); i++) Engine.Step();
        Assert.True(done(), "timed out");
    }

    /// <summary>
    /// A pack counts as cached when its zip URL on this server is cached at version 100, or at the
    /// version given.
    /// </summary>
    bool Cached(string pack, int version = 100) { return Caching.IsVersionCached(Url + "/packs/" + pack + ".zip", version); }

    /// <summary>
    /// A missing object reads as inactive instead of throwing.
    /// </summary>
    static bool Active(string name) { GameObject g = GameObject.Find(name); return g != null && g.activeInHierarchy; }
    /// <summary>
    /// Reads a design text through the loader, so the value tells which source supplied it: 12 from
    /// the pack, 10 from Resources.
    /// </summary>
    static string Design(string path) { return ((TextAsset)Loader.LoadTutorialAsset("design", path)).text; }

    // From the title screen: the offer, accepted, until every pack is in.
    void DownloadAll()
    {
        // Taps through the title and accepts the offer, then waits up to 10 seconds for every
        // pack.
        StartMenu();
        Run("tap TapToPlay\ntap Download");
        RunUntil(() => Loader.bundlesDownloaded);
    }

    [Fact]
    public void ListingIsFetchedAndTheLoadScreenCloses()
    {
        Serve();
        Engine.LoadSceneNow("MainMenu");
        // The load screen shows as soon as the scene loads and closes once the listing is in.
        Assert.True(Active("OtaLoadScreen"));
        RunUntil(() => Loader.jsonDownloaded);
        Assert.False(Active("OtaLoadScreen"));
        // The listing names two packs, design and levels, in that order.
        Assert.Equal(new[] { "design", "levels" }, Array.ConvertAll(Loader.allData, d => d.fileName));
        // Nothing starts before the player agrees: the whole 0-byte allowance is exceeded.
        Assert.True(Loader.displayDownloadConfirmationMessage);
        Assert.False(Loader.tutorialBundlesDownloaded);
        Assert.False(Cached("design"));
    }

    [Fact]
    public void AcceptedOfferDownloadsTheTutorialPackFirstThenTheRest()
    {
        Serve();
        StartMenu();
        List<string> seen = new List<string>();
        // Each event records whether the levels pack is cached yet, so the expected list shows the
        // tutorial event fired first, before levels were cached, while the load screen read 3%.
        Loader.onTutorialAssetsLoaded += () => seen.Add("tutorial packs; levels cached: " + Cached("levels") + "; " + Program.Show().Contains("OtaLoadPercent: 3%"));
        Loader.onNonTutorialAssetsLoaded += () => seen.Add("all packs; levels cached: " + Cached("levels"));

        Run("tap TapToPlay");
        Assert.Contains("DownloadRequiredTutorialText: The game needs to download its content before you play.", Program.Show());
        // Showing the offer counts one prompt in downloadPromptsSeen.
        Assert.Equal(1, PlayerPrefs.GetInt("downloadPromptsSeen"));
        Run("tap Download");
        RunUntil(() => Loader.bundlesDownloaded);

        Assert.Equal(new[] { "tutorial packs; levels cached: False; True", "all packs; levels cached: True" }, seen);
        string shown = Program.Show();
        Assert.Contains("Screens: AgeGate", shown);
        // Once every pack is in, the fuel bar shows the pack's maximum of 12, and the accepted
        // offer and pack names are saved.
        Assert.Contains("FuelMaxBar: 12", shown);
        Assert.Equal(1, PlayerPrefs.GetInt("hasAgreedToDownload"));
        Assert.Equal("design,levels,", PlayerPrefs.GetString("bundleNames"));
    }

    [Fact]
    public void DeclinedOfferIsAskedAgainOnlyOnceFourLevelsAreFinished()
    {
        Serve();
        StartMenu();
        // Declining lets play go on to the age gate without downloading anything.
        Run("tap TapToPlay\ntap NotNow");
        Assert.Contains("Screens: AgeGate", Program.Show());
        Assert.False(Cached("design"));

        // On the next run, with fewer than four finished levels, no offer is shown.
        NextRun();
        StartMenu();
        Run("tap TapToPlay");
        Assert.DoesNotContain("[Download]", Program.Show());

        // Four finished levels at two stars each bring the offer back; declining again makes it
        // the second prompt, and the run after that shows none.
        for (int i = 0; i < 4; i++) PlayerPrefs.SetInt("finishedLevel_" + i, 2);
        NextRun();
        StartMenu();
        Run("tap TapToPlay");
        Assert.Contains("[Download]", Program.Show());
        Run("tap NotNow");
        Assert.Equal(2, PlayerPrefs.GetInt("downloadPromptsSeen"));

        NextRun();
        StartMenu();
        Run("tap TapToPlay");
        Assert.DoesNotContain("[Download]", Program.Show());
    }

    [Fact]
    public void CachedPacksLoadWithoutTheServerOnTheNextRun()
    {
        Serve();
        DownloadAll();
        // With the packs cached, the server is stopped before the next run.
        StopServer();

        NextRun();
        StartMenu();
        // The loader still finishes from the cache and logs that it plays offline; the design
        // value 12 confirms the pack was used.
        RunUntil(() => Loader.bundlesDownloaded);
        Assert.Contains(log, l => l.Contains("But ready to play offline, so playing anyway"));
        Run("tap TapToPlay");
        string shown = Program.Show();
        Assert.DoesNotContain("No internet connection", shown);
        Assert.Contains("Screens: AgeGate", shown);
        Assert.Equal("12", Design("OtherDesignOTA/FuelMax"));
    }

    [Fact]
    public void WithNoServerAndNoCacheTheNoInternetMessageShowsUntilARetryReachesTheServer()
    {
        // There is no Serve call: with nothing listening and nothing cached, the no-internet flag
        // is set and the message shows on the title tap.
        StartMenu();
        Assert.True(Loader.displayNoInternetMessage);
        Run("tap TapToPlay");
        Assert.Contains("OfflineTutorialText: No internet connection.", Program.Show());

        Serve();
        // The first retry after the server starts clears the message; a second retry and a wait
        // bring up the download offer.
        Run("tap Retry");
        RunUntil(() => !Loader.displayNoInternetMessage);
        Run("tap Retry\nwait 1");
        Assert.Contains("[Download]", Program.Show());
        // The listing that finally came counts its packs afresh: the tutorial pack, then the rest.
        Run("tap Download");
        RunUntil(() => Loader.bundlesDownloaded);
        Assert.True(Cached("levels"));
    }

    [Fact]
    public void WithNoTutorialPacksTheTutorialStageIsToldOnceAndOnlyAfterTheOfferIsAccepted()
    {
        // The listing is rewritten before the server starts; the tutorial event must then not fire
        // before the offer is accepted, and must fire exactly once after it.
        File.WriteAllText(Listing, File.ReadAllText(Listing).Replace("0320x0480", "1080x1920"));
        Serve();
        int told = 0;
        Engine.LoadSceneNow("MainMenu");
        Loader.onTutorialAssetsLoaded += () => told++;
        RunUntil(() => Loader.jsonDownloaded && !Loader.bundleVersioncheckInProgress);
        Run("wait 1");
        Assert.Equal(0, told);
        Run("tap TapToPlay\ntap Download");
        RunUntil(() => Loader.bundlesDownloaded);
        Assert.Equal(1, told);

        // Under the allowance the downloads start by themselves.
        NextRun(askAbove: 1000000);
        told = 0;
        Engine.LoadSceneNow("MainMenu");
        // The handler goes onto the new run's loader, with the counter back at 0.
        Loader.onTutorialAssetsLoaded += () => told++;
        RunUntil(() => Loader.bundlesDownloaded);
        Assert.Equal(1, told);
    }

    [Fact]
    public void NewerAppVersionAsksForAnUpdateWithTheStoreLink()
    {
        // Raising latestAppVersion from 1.0 to 1.1 makes the title tap show the update message;
        // Update logs the store link it opens and asks the engine to quit.
        File.WriteAllText(Listing, File.ReadAllText(Listing).Replace("\"latestAppVersion\": \"1.0\"", "\"latestAppVersion\": \"1.1\""));
        Serve();
        StartMenu();
        Run("tap TapToPlay");
        Assert.Contains("AppUpdateRequiredText: A new version of the game is out.", Program.Show());
        Run("tap Update");
        Assert.Contains("OpenURL: market://details?id=com.example.racer", log);
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void AppVersionsAreComparedPartByPart()
    {
        // 1.0.1 differs from 1.0 only in a third part, which is still enough to set the
        // wrong-version flag.
        File.WriteAllText(Listing, File.ReadAllText(Listing).Replace("\"latestAppVersion\": \"1.0\"", "\"latestAppVersion\": \"1.0.1\""));
        Serve();
        StartMenu();
        Assert.True(Loader.displayWrongVersionMessage);
    }

    [Fact]
    public void AssetsComeFromThePackWhenItIsInAndFromResourcesOtherwise()
    {
        Serve();
        StartMenu();
        // Before the download the value comes from Resources (10) and after it from the pack (12),
        // and the pack's level table holds the renamed first level.
        Assert.Equal("10", Design("OtherDesignOTA/FuelMax"));
        Run("tap TapToPlay\ntap Download");
        RunUntil(() => Loader.bundlesDownloaded);
        Assert.Equal("12", Design("OtherDesignOTA/FuelMax"));
        Assert.Contains("Pack Level 1,", ((TextAsset)Loader.LoadAsset("levels", "LevelsCSV/Level_0")).text);
        // Not in the pack: Resources under the full path.
        Assert.NotNull(Loader.LoadTutorialAsset("design", "AdDataCSV/AdData"));
        // With forceNoOTA set on the live loader, the same lookup goes back to Resources.
        Loader.forceNoOTA = true;
        Assert.Equal("10", Design("OtherDesignOTA/FuelMax"));
    }

    [Fact]
    public void ClearOTACacheEmptiesTheCache_AnOfflineStartAfterItSaysNoInternet()
    {
        Serve();
        DownloadAll();
        Assert.True(Cached("design") && Cached("levels"));
        // Clearing removes both packs from the cache, and the design lookup falls back to
        // Resources.
        Resources.FindObjectsOfTypeAll<ClearOTACacheButton>()[0].ClearOTACache();
        Assert.False(Cached("design") || Cached("levels"));
        Assert.Equal("10", Design("OtherDesignOTA/FuelMax"));

        // Offline, the packs fail their tries and the whole check starts over, with nothing read from a missing pack.
        StopServer();
        NextRun();
        StartMenu();
        // Up to 30 seconds are allowed for the packs to fail their tries and for the loader to log
        // that it is starting over.
        RunUntil(() => log.Exists(l => l.Contains("Starting asset bundle load again")), 30);
        Run("wait 1\ntap TapToPlay");
        Assert.Contains("OfflineTutorialText: No internet connection.", Program.Show());
        // No logged line may mention an exception, which shows nothing was read from a pack that
        // isn't there.
        Assert.DoesNotContain(log, l => l.Contains("Exception"));
    }

    [Fact]
    public void ToggleOTALocalLevelsSwitchesBetweenThePacksLevelTableAndTheLocalOne()
    {
        Serve();
        DownloadAll();
        // The toggle is built onto the Canvas after the download; its label names the level table
        // that a tap would switch to.
        Engine.Build(() => Scenes.OtaLevelsToggle(GameObject.Find("Canvas").transform));
        Assert.Contains("ToggleOTALevelsText: SWITCH TO LOCAL", Program.Show());
        // Each tap swaps the first level's name between the local Level 1 and the pack's Pack
        // Level 1.
        Run("tap ToggleOTALevels");
        Assert.Equal("Level 1", LevelsCSV.GetLevelInfo(0).name);
        Assert.Contains("ToggleOTALevelsText: SWITCH TO OTA", Program.Show());
        Run("tap ToggleOTALevels");
        Assert.Equal("Pack Level 1", LevelsCSV.GetLevelInfo(0).name);
    }

    [Fact]
    public void OfferShowsOnlyForUncachedBytesAboveTheAllowance()
    {
        Serve();
        // With a 1,000,000-byte allowance, the first run shows no offer and downloads on its own.
        NextRun(askAbove: 1000000);
        StartMenu();
        Assert.False(Loader.displayDownloadConfirmationMessage);
        RunUntil(() => Loader.bundlesDownloaded);

        // Everything cached: no offer, and the screens say loading rather than downloading.
        NextRun();
        StartMenu();
        Assert.False(Loader.displayDownloadConfirmationMessage);
        Assert.True(Loader.displayLoadingInsteadOfDownloading);

        // A new version of a pack is not in the cache, so it is offered again.
        File.WriteAllText(Listing, File.ReadAllText(Listing).Replace("\"assetVersion\": \"1.0.0\"", "\"assetVersion\": \"1.0.1\""));
        // After the assetVersion rise, the default 0-byte allowance brings the offer back.
        NextRun();
        StartMenu();
        Assert.True(Loader.displayDownloadConfirmationMessage);
    }

    [Fact]
    public void WithOtaOffNothingIsListedAndAssetsComeFromResources()
    {
        // NextRun points the prefab at the server, and forceNoOTA is then set on it, so the loader
        // lists nothing and the log must hold no version check.
        NextRun();
        AssetBundleLoader prefab = (Resources.Load("Prefabs/AssetBundleLoader") as GameObject).GetComponent<AssetBundleLoader>();
        prefab.forceNoOTA = true;
        Engine.LoadSceneNow("MainMenu");
        Run("wait 0.5");
        Assert.False(Active("OtaLoadScreen"));
        Run("tap TapToPlay");
        Assert.Contains("Screens: AgeGate", Program.Show());
        Assert.Equal("10", Design("OtherDesignOTA/FuelMax"));
        Assert.DoesNotContain(log, l => l.Contains("DoBundleVersionCheck"));
    }

    public new void Dispose()
    {
        // The server is stopped and the log handler removed before the base cleanup, so later
        // messages don't land in this list; the class lists IDisposable itself, so its Dispose
        // maps here.
        StopServer();
        Debug.logged -= log.Add;
        base.Dispose();
    }
}
