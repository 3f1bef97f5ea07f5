using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The vehicle table and the level table, comma-separated text files in Resources/LevelsCSV with
/// a header row first. A level's levelIndex is its row position after the header.
/// </summary>
public static class LevelsCSV
{
    private const string CSVFolderPath = "LevelsCSV/";
    private const string VehiclesFile = "Vehicles";

    // Vehicle column after the 110 that CarLevels reads: the shop deals, separated by ';', whose
    // blueprints may go to this car.
    private const int DealsColumn = 110;

    private static List<CarLevels> vehicles = new List<CarLevels>();
    private static List<string[]> vehicleDeals = new List<string[]>();
    private static List<LevelInfo> levels;

    public static int numberOfLevels = 0;

    public static void ReadVehicles()
    {
        vehicles = new List<CarLevels>();
        vehicleDeals = new List<string[]>();
        foreach (string[] row in ReadRows(VehiclesFile))
        {
            vehicles.Add(new CarLevels(row));
            vehicleDeals.Add(row.Length > DealsColumn ? row[DealsColumn].Split(';') : new string[0]);
        }
    }

    /// <summary>
    /// Already loaded levels are kept unless forceReload is set. Cells holding "random" are rolled
    /// on every load, and blueprint rolls read the vehicle table, so ReadVehicles goes first.
    /// </summary>
    public static void ReadLevels(string name, bool forceReload)
    {
        if (levels != null && !forceReload)
        {
            return;
        }

        levels = new List<LevelInfo>();
        // The level table comes from the "levels" content pack when it is loaded (ToggleOTALocalLevels
        // switches between the pack's and the local one), else from Resources.
        foreach (string[] row in ReadRows(name, true))
        {
            LevelInfo level = new LevelInfo(row);
            level.levelIndex = levels.Count;
            levels.Add(level);
        }
        numberOfLevels = levels.Count;
    }

    /// <summary>
    /// A copy of the level, so what a caller changes on it (MenuLogic clears the current level's
    /// index when the menu opens, the endless test renames its scene) stays out of the table.
    /// </summary>
    public static LevelInfo GetLevelInfo(int levelIndex)
    {
        LevelInfo copy = new LevelInfo();
        foreach (System.Reflection.FieldInfo field in typeof(LevelInfo).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
        {
            field.SetValue(copy, field.GetValue(levels[levelIndex]));
        }
        return copy;
    }

    /// <summary>
    /// carIndex is the row position, the same order as Garage.cars. The table is read here when it
    /// has not been yet: the garage fills its stats bars from the menu's Start, before the title has read it.
    /// </summary>
    public static CarLevels GetCarLevels(int carIndex)
    {
        if (vehicles.Count == 0)
        {
            ReadVehicles();
        }
        return vehicles[carIndex];
    }

    public static CarLevels GetCarLevels(string carPrefabName)
    {
        return vehicles.Find(car => car.carName == carPrefabName);
    }

    /// <summary>
    /// Picks at random one of the cars whose row lists dealName; null when no car does.
    /// </summary>
    public static string GetAwardedVehicle(string dealName)
    {
        List<string> candidates = new List<string>();
        for (int i = 0; i < vehicles.Count; i++)
        {
            if (System.Array.IndexOf(vehicleDeals[i], dealName) >= 0)
            {
                candidates.Add(vehicles[i].carName);
            }
        }

        if (candidates.Count == 0)
        {
            return null;
        }
        return candidates[Random.Range(0, candidates.Count)];
    }

    static List<string[]> ReadRows(string fileName, bool fromPack = false)
    {
        List<string[]> rows = new List<string[]>();
        TextAsset csv = (fromPack ? AssetBundleLoader.Instance.LoadAsset("levels", CSVFolderPath + fileName) : Resources.Load(CSVFolderPath + fileName)) as TextAsset;
        if (csv == null)
        {
            Debug.LogError("Can't load " + CSVFolderPath + fileName);
            return rows;
        }

        string[] lines = csv.text.Replace("\r\n", "\n").Split('\n');
        // Row 0 is the header; blank lines are skipped.
        for (int i = 1; i < lines.Length; i++)
        {
            if (string.IsNullOrEmpty(lines[i].Trim()))
            {
                continue;
            }
            rows.Add(lines[i].Split(','));
        }
        return rows;
    }
}
