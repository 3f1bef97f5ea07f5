// The content-download objects of the MainMenu scene: the loader, the OTA popup, the OTA load screen and the map's download text.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The scene's copy of the loader prefab; made first in the scene so it wakes before any script asks for AssetBundleLoader.Instance.</summary>
    public static AssetBundleLoader ContentLoader()
    {
        GameObject loader = Object.Instantiate(Resources.Load("Prefabs/AssetBundleLoader") as GameObject);
        loader.name = "AssetBundleLoader";
        return loader.GetComponent<AssetBundleLoader>();
    }

    /// <summary>Builds the OTA popup (as panels' PanelID.OTAPopup screen) and the OTA load screen (menu.otaLoadScreen) under the canvas.</summary>
    public static void OtaScreens(MenuLogic menu, PanelManager panels, Transform canvas)
    {
        panels.panels[(int)PanelID.OTAPopup] = OtaPopupScreen(canvas);
        menu.otaLoadScreen = OtaLoadingScreen(canvas);
    }

    /// <summary>The OTAPopup screen (PanelID.OTAPopup): one message at a time behind a mask, each with its buttons.</summary>
    public static Panel OtaPopupScreen(Transform parent)
    {
        GameObject screen = UI("OTAPopup", parent);
        Panel panel = screen.AddComponent<Panel>();
        OTAPopup popup = screen.AddComponent<OTAPopup>();
        popup.mask = UI("OtaMask", screen.transform);
        popup.appUpdateRequired = OtaMessage(screen.transform, "AppUpdateRequired", "A new version of the game is out. Update to keep playing.",
            ("Update", popup.AffirmativeButton));
        popup.downloadRequiredTutorial = OtaMessage(screen.transform, "DownloadRequiredTutorial", "The game needs to download its content before you play.",
            ("Download", popup.AffirmativeButton), ("NotNow", popup.NegativeButton));
        popup.downloadRequired = OtaMessage(screen.transform, "DownloadRequired", "New content is ready to download.",
            ("Download", popup.AffirmativeButton), ("NotNow", popup.NegativeButton));
        popup.offlineTutorial = OtaMessage(screen.transform, "OfflineTutorial", "No internet connection. Connect to download the game's content.",
            ("Retry", popup.AffirmativeButton), ("PlayOffline", popup.NegativeButton));
        popup.offline = OtaMessage(screen.transform, "Offline", "No internet connection.",
            ("OK", popup.AffirmativeButton));
        return panel;
    }

    static GameObject OtaMessage(Transform parent, string name, string message, params (string name, UnityEngine.Events.UnityAction action)[] buttons)
    {
        GameObject box = UI(name, parent);
        Add<Text>(name + "Text", box.transform).text = message;
        foreach (var b in buttons)
            Add<Button>(b.name, box.transform).onClick.AddListener(b.action);
        box.SetActive(false);
        return box;
    }

    /// <summary>The load screen MenuLogic opens while the listing or packs load (MenuLogic.otaLoadScreen); it starts closed.</summary>
    public static OtaLoadScreen OtaLoadingScreen(Transform parent)
    {
        GameObject screen = UI("OtaLoadScreen", parent);
        OtaLoadScreen loadScreen = screen.AddComponent<OtaLoadScreen>();
        loadScreen.downloadingLocIndex = 13;
        loadScreen.loadingLocIndex = 12;
        loadScreen.downloadingText = LocText("OtaDownloadingText", screen.transform, loadScreen.downloadingLocIndex);
        loadScreen.loadPercentText = Add<Text>("OtaLoadPercent", screen.transform);
        Add<Button>("CancelDownload", screen.transform).onClick.AddListener(loadScreen.CancelButtonPushed);
        screen.SetActive(false);
        return loadScreen;
    }

    /// <summary>The saga map's download progress; its children show while packs download and no exclusion object is up.</summary>
    public static SagaMapDownloadingText SagaMapDownloading(Transform parent, params GameObject[] exclusionObjects)
    {
        GameObject holder = UI("SagaMapDownloading", parent);
        SagaMapDownloadingText downloading = holder.AddComponent<SagaMapDownloadingText>();
        LocText("MapDownloadingText", holder.transform, 13);
        downloading.percentText = Add<Text>("MapDownloadPercent", holder.transform);
        downloading.exclusionObjects = exclusionObjects;
        return downloading;
    }

    /// <summary>The debug button that switches the level table between the pack's and the local one; it removes itself while OTA is off.</summary>
    public static void OtaLevelsToggle(Transform parent)
    {
        Button toggle = Add<Button>("ToggleOTALevels", parent);
        ToggleOTALocalLevels toggler = toggle.gameObject.AddComponent<ToggleOTALocalLevels>();
        toggler.buttonText = Add<Text>("ToggleOTALevelsText", toggle.transform);
        toggle.onClick.AddListener(toggler.ToggleOTA);
    }

    static UILocTextLabel LocText(string name, Transform parent, int line)
    {
        UILocTextLabel label = Add<Text>(name, parent).gameObject.AddComponent<UILocTextLabel>();
        label.Category = LocManager.Categories.Menu;
        label.CSVLineNo = line;
        return label;
    }
}
