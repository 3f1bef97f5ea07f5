// The options screen, the language buttons, the out-of-fuel refill and the wallet texts of the MainMenu scene.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Link addresses the options screen opens (editor values of the URL scripts).
    public const string PrivacyUrl = "https://www.example.com/privacy";
    public const string EulaUrl = "https://www.example.com/eula";
    public const string MoreGamesUrl = "https://www.example.com/games";
    public const string MovieUrl = "https://www.example.com/movie";
    public const string SupportUrl = "https://www.example.com/support";
    public const string HelpUrl = "https://www.example.com/help";

    /// <summary>Builds the options screen (opened by MenuLogic.optionsButton), the language page, the refill on the
    /// OutOfEnergy panel, the title splash and the wallet texts, under the MainMenu canvas.</summary>
    public static void OptionsScreens(MenuLogic menu, PanelManager panels, Transform canvas)
    {
        // Receives LocManager's language changes: it must be awake before any language is set.
        Node("LocNotifier", canvas).AddComponent<LocNotifier>();

        // Title splash effect over the title screen; screens that cover it switch it off while shown.
        TitleSplashPFX splash = Add<TitleSplashPFX>("TitleSplash", canvas);
        // The particle node is a child of the splash and is handed to the splash's pfx field
        // through OptionsField, which sets fields by reflection whether they are public or not.
        GameObject splashEffect = Node("TitleSplashEffect", splash.transform);
        splashEffect.AddComponent<ParticleSystem>();
        OptionsField(splash, "pfx", splashEffect);

        // A logo drawn per language.
        Transform title = panels.panels[(int)PanelID.MainMenu].transform;
        // The logo is parented to the MainMenu panel's object, so it is active only while that
        // panel's object is active.
        GameObject logo = UI("TitleLogo", title);
        LocalisedImageSwitch logoSwitch = logo.AddComponent<LocalisedImageSwitch>();
        logoSwitch.imageToSwitch = logo.AddComponent<RawImage>();
        // The switch works on this RawImage, which starts out with a 2 by 2 texture named Logo;
        // defaultPath keeps the path prefix exactly as given, ending in an underscore.
        logoSwitch.imageToSwitch.texture = new Texture2D(2, 2) { name = "Logo" };
        logoSwitch.defaultPath = "UI/Logo_";

        // The screen starts inactive and, in this method, is opened and closed only by setting its
        // active state from the listeners below.
        GameObject options = UI("OptionsScreen", canvas);
        options.SetActive(false);
        options.AddComponent<Panel>();
        options.AddComponent<DisableTitleSplashPFX>();
        // Without an optionsButton on the menu, no listener is added here that opens the screen,
        // though the screen is still built.
        if (menu.optionsButton != null) menu.optionsButton.onClick.AddListener(() => options.SetActive(true));
        OptionsLabel("OptionsTitle", options.transform, 6);
        Button close = Add<Button>("CloseOptions", options.transform);
        OptionsLabel("CloseOptionsLabel", close.transform, 7);
        close.onClick.AddListener(() => options.SetActive(false));

        // Pages, one per tab.
        GameObject settings = UI("SettingsPage", options.transform);
        GameObject languages = UI("LanguagePage", options.transform);
        GameObject debug = UI("DebugPage", options.transform);

        GameObject tabs = UI("Tabs", options.transform);
        UIToggleManager toggles = tabs.AddComponent<UIToggleManager>();
        // The settings tab is the manager's default and is the only tab given a label here; each
        // OptionsTab call ties its button to one page.
        toggles.defaultToggleButton = OptionsTab("SettingsTab", tabs.transform, settings);
        OptionsLabel("SettingsTabLabel", toggles.defaultToggleButton.transform, 6);
        OptionsTab("LanguageTab", tabs.transform, languages);
        OptionsTab("DebugTab", tabs.transform, debug);

        // Settings page: sound toggles, links, quit and resets.
        OptionsSound("Music", settings.transform, menu.MuteMusic, false, 14, 15);
        OptionsSound("Sound", settings.transform, menu.MuteSFX, true, 16, 17);

        // All four link fields of this one URLOpener are filled before the buttons that call its
        // four open methods are made.
        URLOpener opener = settings.AddComponent<URLOpener>();
        opener.url_privacy = PrivacyUrl;
        opener.url_eula = EulaUrl;
        opener.url_moreNick = MoreGamesUrl;
        opener.url_seeTheMovie = MovieUrl;
        OptionsLink("Privacy", settings.transform, opener.OpenURL_Privacy);
        OptionsLink("EULA", settings.transform, opener.OpenURL_EULA);
        OptionsLink("MoreGames", settings.transform, opener.OpenURL_MoreNick);
        OptionsLink("SeeTheMovie", settings.transform, opener.OpenURL_SeeTheMovie);
        // Support and Help pass no action, so OptionsLink adds no listener; each instead gets its
        // own opener component, whose method is then bound to onClick.
        Button support = OptionsLink("Support", settings.transform, null);
        URLOpen supportLink = support.gameObject.AddComponent<URLOpen>();
        supportLink.urlToOpen = SupportUrl;
        support.onClick.AddListener(supportLink.UrlToOpen);
        Button help = OptionsLink("Help", settings.transform, null);
        LocalisedURLOpener helpLink = help.gameObject.AddComponent<LocalisedURLOpener>();
        helpLink.CSVLineNo = 467;
        helpLink.defaultUrlToOpen = HelpUrl;
        help.onClick.AddListener(helpLink.OpenURL);

        // Quit and the first reset each add their own component and bind its method, while
        // ResetData calls the menu's own method.
        Button quit = Add<Button>("QuitGame", settings.transform);
        quit.onClick.AddListener(quit.gameObject.AddComponent<QuitButton>().Quit);
        Button resetAll = Add<Button>("ResetAllButFTUE", settings.transform);
        resetAll.onClick.AddListener(resetAll.gameObject.AddComponent<ResetAllButFTUEButton>().ResetAllButFTUE);
        Add<Button>("ResetData", settings.transform).onClick.AddListener(menu.ResetData);

        // Language page: previous and next, and one button per language with its highlight.
        LocNotifier notifier = canvas.Find("LocNotifier").GetComponent<LocNotifier>();
        Add<Button>("PreviousLanguage", languages.transform).onClick.AddListener(notifier.ChangeToPreviousLanguage);
        Add<Button>("NextLanguage", languages.transform).onClick.AddListener(notifier.ChangeToNextLanguage);
        LanguageButtonHighlights highlights = languages.AddComponent<LanguageButtonHighlights>();
        // One button per name in LocManager.Languages, in declaration order, so a button and its
        // highlight share index i.
        string[] names = Enum.GetNames(typeof(LocManager.Languages));
        highlights.highlights = new GameObject[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            // The loop index is copied so each listener keeps its own value; capturing i itself
            // would hand every button the value i has after the loop ends. With three languages,
            // the second button calls ChangeLanguage(1).
            int language = i;
            Button b = Add<Button>("Language_" + names[i], languages.transform);
            b.onClick.AddListener(() => notifier.ChangeLanguage(language));
            // Each highlight is an empty child node of its language button, stored at the same
            // index as that language.
            highlights.highlights[i] = Node("Highlight", b.transform);
        }

        // Debug page.
        Button addStar = Add<Button>("AddStar", debug.transform);
        addStar.onClick.AddListener(addStar.gameObject.AddComponent<DebugAddStar>().AddStar);
        Add<Text>("DebugStars", debug.transform).gameObject.AddComponent<StarCountText>();
        Button clearCache = Add<Button>("ClearOTACache", debug.transform);
        clearCache.onClick.AddListener(clearCache.gameObject.AddComponent<ClearOTACacheButton>().ClearOTACache);
        OtaLevelsToggle(debug.transform);

        // Out of fuel: refill with gems.
        Transform outOfFuel = panels.panels[(int)PanelID.OutOfEnergy].transform;
        OptionsLabel("OutOfFuelTitle", outOfFuel, 24);
        Add<Text>("FuelMax", outOfFuel).gameObject.AddComponent<FuelMaxDisplay>();
        Button refill = Add<Button>("Refill", outOfFuel);
        RefillButton refillButton = refill.gameObject.AddComponent<RefillButton>();
        refillButton.fuelPriceText = Add<Text>("RefillPrice", refill.transform);
        OptionsLabel("RefillLabel", refill.transform, 25);
        refill.onClick.AddListener(refillButton.OnClicked);
        Button closeFuel = Add<Button>("CloseOutOfFuel", outOfFuel);
        // Closing here, and the menu's buy fuel button, go through PanelManager by PanelID instead
        // of setting the object active directly as the options screen does.
        closeFuel.onClick.AddListener(() => panels.DisableScreen(PanelID.OutOfEnergy));
        if (menu.buyFuelButton != null) menu.buyFuelButton.onClick.AddListener(() => panels.EnableScreen(PanelID.OutOfEnergy));

        // Wallet texts: the tank size beside the currency bar's fuel, the stars on the saga map, the coins on the upgrades screen.
        CurrencyBar bar = canvas.GetComponentInChildren<CurrencyBar>(true);
        // FuelMaxBar goes under the fuel text's parent, which makes it a sibling of the fuel text.
        if (bar != null && bar.fuelText != null) Add<Text>("FuelMaxBar", bar.fuelText.transform.parent).gameObject.AddComponent<FuelMaxDisplay>();
        Add<Text>("SagaStars", panels.panels[(int)PanelID.SagaMap].transform).gameObject.AddComponent<StarCountText>();
        Add<Text>("UpgradeCoins", panels.panels[(int)PanelID.GarageUpgrades].transform).gameObject.AddComponent<CoinDisplay>();
    }

    /// <summary>
    /// Creates a UI node with a Text and a UILocTextLabel on the same object, sets the CSV line and
    /// returns the label; the Text is added before the label.
    /// </summary>
    static UILocTextLabel OptionsLabel(string name, Transform parent, int line)
    {
        GameObject g = UI(name, parent);
        g.AddComponent<Text>();
        UILocTextLabel label = g.AddComponent<UILocTextLabel>();
        label.CSVLineNo = line;
        return label;
    }

    /// <summary>
    /// Makes a button carrying a UIToggleButton with its own Animator, points the tab's
    /// screenGameOject field at its page by reflection and binds Toggle to the click.
    /// </summary>
    static UIToggleButton OptionsTab(string name, Transform parent, GameObject page)
    {
        Button b = Add<Button>(name, parent);
        UIToggleButton tab = b.gameObject.AddComponent<UIToggleButton>();
        tab.anim = b.gameObject.AddComponent<Animator>();
        OptionsField(tab, "screenGameOject", page);
        b.onClick.AddListener(tab.Toggle);
        return tab;
    }

    /// <summary>
    /// Click listeners run in the order they were added, so on every click the mute action runs
    /// first and the toggle's OnEnable runs after it.
    /// </summary>
    static void OptionsSound(string name, Transform parent, UnityEngine.Events.UnityAction mute, bool sfx, int unmutedLine, int mutedLine)
    {
        Button b = Add<Button>(name, parent);
        AudioSettingToggles toggle = b.gameObject.AddComponent<AudioSettingToggles>();
        toggle.isSFXButton = sfx;
        toggle.unmutedTextID = unmutedLine;
        toggle.mutedTextID = mutedLine;
        toggle.text = Add<Text>(name + "Label", b.transform);
        b.onClick.AddListener(mute);
        b.onClick.AddListener(toggle.OnEnable);
    }

    /// <summary>
    /// Returns the button so callers can add further components to it; a null action leaves onClick
    /// without a listener from here.
    /// </summary>
    static Button OptionsLink(string name, Transform parent, UnityEngine.Events.UnityAction open)
    {
        Button b = Add<Button>(name, parent);
        if (open != null) b.onClick.AddListener(open);
        return b;
    }

    /// <summary>
    /// Looks the field up by name on the object's runtime type, public or not; if no such instance
    /// field is found, GetField returns null and the SetValue call throws a NullReferenceException.
    /// </summary>
    static void OptionsField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
