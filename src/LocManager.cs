/*
 * Loads tab-separated localisation tables from the design asset bundle in Awake, one table per
 * Categories value, and returns the current language's string for a one-based row number. Each row
 * becomes a LanguageStrings whose array index equals the Languages value. The language saved in
 * PlayerPrefs is applied at startup, SetLanguage changes it and asks LocNotifier to refresh every
 * localised object, and only SaveLanguageSelection stores it. The bool-returning Get also gives
 * font hints and caches the category list that GetNonEnglishScale reads.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// Manages localised text in the application
/// </summary>
public class LocManager : MonoBehaviour
{
    /// <summary>
    /// A category named Menu is loaded from Localisation/Loc_Menu.
    /// </summary>
    private const string CSVFolderPath = "Localisation/";

    /// <summary>
    /// These values are also column indexes after each row's two leading columns, so reordering or
    /// inserting members changes which column is read.
    /// </summary>
    public enum Languages
    {
        English = 0,
        BrazilianPortuguese = 1,
        SimplifiedChinese = 2,
        TraditionalChinese = 3,
        French = 4,
        Germany = 5,
        Italian = 6,
        Japanese = 7,
        Korean = 8,
        Russian = 9,
        Spanish = 10
    }

    /// <summary>
    /// Awake loads one table per member by casting 0 to count-1, so the values must stay
    /// consecutive from zero.
    /// </summary>
    public enum Categories
    {
        Menu,
    }

    [SerializeField]
    Languages DefaultLanguage;

    [SerializeField]
    Languages[] FontChangeLanguages;

    public Font RegularFont;
    public Font ExtraSupportFont;

    /// <summary>
    /// This array runs parallel to LanguageSizePercentages: the language at index i gets the
    /// percentage at the same index.
    /// </summary>
    public Languages[] LanguagesToUseDifferentSizes;

    public float[] LanguageSizePercentages;

    const string PlayerPrefsKey = "CurrentLanguage";

    /// <summary>
    /// Filled once in Awake; the string Get overloads index it directly, so a category that was
    /// never loaded throws KeyNotFoundException.
    /// </summary>
    private Dictionary<Categories, List<LanguageStrings>> AllText = new Dictionary<Categories, List<LanguageStrings>>();

    public Languages CurrentLanguage
    {
        get;
        private set;
    }

    [HideInInspector]
    public List<LanguageStrings> categoriesText;

    public static LocManager Instance;

    /// <summary>
    /// Represents a single line of localised strings. Contains the string for each language.
    /// 
    /// This object is generated from a .CSV file
    /// </summary>
    public class LanguageStrings
    {
        /// <summary>
        /// When GetLanguageStrings builds it, this holds exactly one entry per language, in enum
        /// order.
        /// </summary>
        public string[] Strings;

        public LanguageStrings(string[] strings)
        {
            this.Strings = strings;
        }

        public string Get(Languages language)
        {
            return Strings[(int)language];
        }
    }

    void Awake()
    {
        // Set before loading, so the refresh started by SetLanguage below can reach this instance
        // through the static field.
        Instance = this;
        // Import all text
        int categoryCount = System.Enum.GetValues(typeof(Categories)).Length;
        for (int i = 0; i < categoryCount; i++)
        {
            Categories category = (Categories)i;
            AllText.Add(category, GetLanguageStrings(category));
        }
        // Applies the saved language, or DefaultLanguage when nothing is saved, without writing it
        // back.
        this.SetLanguage((Languages)PlayerPrefs.GetInt(PlayerPrefsKey, (int)DefaultLanguage));
    }

    /// <summary>
    /// Maps the device language to a supported one; Chinese, Japanese and Korean fall back to
    /// English even though the enum has entries for them.
    /// </summary>
    void GetDeviceLanguage()
    {
        int language = (int)Languages.English;

        switch (Application.systemLanguage)
        {
            default:
                language = (int)Languages.English;
                break;
            case SystemLanguage.Portuguese:
                language = (int)Languages.BrazilianPortuguese;
                break;
            case SystemLanguage.ChineseSimplified:
                language = (int)Languages.English;
                break;
            case SystemLanguage.ChineseTraditional:
                language = (int)Languages.English;
                break;
            case SystemLanguage.French:
                language = (int)Languages.French;
                break;
            case SystemLanguage.German:
                language = (int)Languages.Germany;
                break;
            case SystemLanguage.Italian:
                language = (int)Languages.Italian;
                break;
            case SystemLanguage.Japanese:
                language = (int)Languages.English;
                break;
            case SystemLanguage.Korean:
                language = (int)Languages.English;
                break;
            case SystemLanguage.Russian:
                language = (int)Languages.Russian;
                break;
            case SystemLanguage.Spanish:
                language = (int)Languages.Spanish;
                break;
        }
        // Only writes the PlayerPrefs key, without Save and without changing CurrentLanguage, so
        // Awake reads it on a later start.
        PlayerPrefs.SetInt(PlayerPrefsKey, language);
    }

    /// <summary>
    /// Gets the list of all LanguageStrings for the specified category.
    /// 
    /// Loads the CSV files from the asset bundle.
    /// 
    /// Standalone, does not required MonoBehaviour.
    /// </summary>
    public static List<LanguageStrings> GetLanguageStrings(LocManager.Categories category)
    {
        string csvPath = CSVFolderPath + "Loc_" + category;
        TextAsset csvFile = AssetBundleLoader.Instance.LoadTutorialAsset("design", csvPath, false) as TextAsset;
        if (csvFile == null)
        {
            throw new UnityException(String.Format("Could not open CSV file Resources/{0}", csvPath));
        }

        // Windows line endings are normalised, so the last column of each row has no trailing
        // carriage return.
        string csv = csvFile.text.Replace("\r\n", "\n");
        const char csvLineSeparator = '\n';
        const char csvColumnSeparator = '\t';

        string[] lines = csv.Split(csvLineSeparator);

        var result = new List<LanguageStrings>();
        const int indexOffset = 2; // Offset because we do not want include first 2 columns ([0]=CSVflag, [1]=CSV_ID)
        // Thirteen columns: the flag, the ID, then one per language from English (0) to Spanish
        // (10).
        const int indexNum = (int)Languages.Spanish + indexOffset + 1;

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];
            // Blank and whitespace-only lines are skipped, such as the empty one a trailing
            // newline leaves, except a line of exactly one space, which then fails the column
            // check.
            if (line != " " && string.IsNullOrEmpty(line.Trim()))
            {
                continue;
            }

            string[] columns = line.Split(csvColumnSeparator);
            if (columns.Length != indexNum)
            {
                throw new UnityException(String.Format("Error parsing '{0}.csv' line {1}: Incorrect number of columns (has {2}, expected {3}\n{4}", category, i, columns.Length, indexNum, line));
            }

            // Thirteen columns minus the two leading ones leave eleven strings.
            string[] strings = new string[columns.Length - indexOffset];
            for (int lang = indexOffset; lang < columns.Length; lang++)
            {
                // Skip first 2 columns
                strings[lang - indexOffset] = columns[lang];
            }
            // Skipped lines add no entry, so csvLineNo counts kept rows, not file lines.
            result.Add(new LanguageStrings(strings));
        }
        return result;
    }

    /// <summary>
    /// Sets the loaded language and updates all text in the game
    /// </summary>
    public void SetLanguage(Languages language)
    {
        this.CurrentLanguage = language;
        // Send a message to all objects with localisation text so they update themselves
        if (LocNotifier.instance != null)
        {
            LocNotifier.instance.RefreshAllLocalizedText();
        }
    }

    /// <summary>
    /// Saves the current language setting
    /// </summary>
    public void SaveLanguageSelection()
    {
        PlayerPrefs.SetInt(PlayerPrefsKey, (int)this.CurrentLanguage);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Ratio of the English length to the current-language length: 10 English characters against 16
    /// French gives 0.625. It reads the cache that the bool Get fills, so that Get must run first,
    /// and an empty translation gives infinity.
    /// </summary>
    public float GetNonEnglishScale(int csvLineNo)
    {
        var strings = this.categoriesText[csvLineNo - 1];
        return (float)strings.Get(Languages.English).Length / strings.Get(CurrentLanguage).Length;
    }

    /// <summary>
    /// Retrieves the specified string for the current language.
    /// </summary>
    public bool Get(Categories category, int csvLineNo, out string output, out bool useExtraSupportFont, out float? overrideFontSizePercentage)
    {
        useExtraSupportFont = false;
        overrideFontSizePercentage = null;

        if (!Application.isPlaying)
        {
            this.categoriesText = null;
        }

        // In play mode, the first category requested stays cached and is used by every later call,
        // whatever category is passed.
        if (this.categoriesText == null)
        {
            this.categoriesText = AllText[category];
        }

        // Get specified line from CSV
        if (csvLineNo < 1 || csvLineNo > this.categoriesText.Count)
        {
            output = string.Empty;
            return false;
        }

        var strings = this.categoriesText[csvLineNo - 1];

        output = strings.Get(CurrentLanguage);

        for (int i = 0; i < FontChangeLanguages.Length; i++)
        {
            if (FontChangeLanguages[i] == CurrentLanguage)
            {
                useExtraSupportFont = true;
                break;
            }
        }

        // There is no break, so if a language is listed twice the later percentage wins; an
        // unlisted language leaves the override null.
        for (int i = 0; i < LanguagesToUseDifferentSizes.Length; i++)
        {
            if (LanguagesToUseDifferentSizes[i] == CurrentLanguage)
            {
                overrideFontSizePercentage = LanguageSizePercentages[i];
            }
        }

        return true;
    }

    public string Get(Categories category, int csvLineNo)
    {
        // Unlike the bool overload, this reads AllText directly, skips the cache and gives no font
        // hints.
        var localisedStrings = AllText[category];

        // Get specified line from CSV
        if (csvLineNo < 1 || csvLineNo > localisedStrings.Count)
        {
            return string.Empty;
        }

        var strings = localisedStrings[csvLineNo - 1];
        return strings.Get(CurrentLanguage);
    }

    public string Get(int csvLineNo)
    {
        var localisedStrings = AllText[Categories.Menu];

        // Get specified line from CSV
        if (csvLineNo < 1 || csvLineNo > localisedStrings.Count)
        {
            return string.Empty;
        }

        var strings = localisedStrings[csvLineNo - 1];
        return strings.Get(CurrentLanguage);
    }
}
