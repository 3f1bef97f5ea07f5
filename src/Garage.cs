using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The 3D garage behind the menus: which car is selected and the copy of it on show. It lives on
/// the MenuLogic GameObject. The selected car's prefab is kept in Global.CurrentCarObject, which
/// the race spawns and which outlasts the menu scene, so the selection survives a race.
/// </summary>
public class Garage : MonoBehaviour
{
    public static Garage instance;

    [Header("Cars")]
    // One entry per row of the vehicle table, in the same order.
    public CarData[] cars;
    public Transform carSpot;
    [HideInInspector]
    public GameObject currentCar;

    [Header("Screens")]
    public GameObject garageObject;
    public GameObject startPanel;
    public GameObject garagePanel;
    // The labels that show the selected car's name.
    public Text[] carNameTexts;

    [Header("Audio")]
    // Played on the car when it is shown: this prefix plus the car's prefab name.
    public string carVOPrefix = "DX/Garage/CarSelect/";

    private int currentCarIndex;
    private string carVOPlaying;

    void Awake()
    {
        instance = this;

        currentCarIndex = 0;
        if (Global.CurrentCarObject != null)
        {
            for (int i = 0; i < cars.Length; i++)
            {
                if (cars[i] != null && cars[i].carPrefabName == Global.CurrentCarObject.name)
                {
                    currentCarIndex = i;
                    break;
                }
            }
        }
        Global.CurrentCarObject = LoadCarPrefab(currentCarIndex);
    }

    public int CurrentCarIndex()
    {
        return currentCarIndex;
    }

    /// <summary>
    /// A car shipped in the binary has its prefab set here; the others come from a content pack.
    /// </summary>
    public bool CarIsFromBinary(int carIndex)
    {
        return cars[carIndex].prefab != null;
    }

    public bool CarIsFromBinary(string carPrefabName)
    {
        for (int i = 0; i < cars.Length; i++)
        {
            if (cars[i] != null && cars[i].carPrefabName == carPrefabName)
            {
                return CarIsFromBinary(i);
            }
        }
        return false;
    }

    GameObject LoadCarPrefab(int carIndex)
    {
        CarData car = cars[carIndex];
        if (car.prefab != null)
        {
            return car.prefab;
        }
        return AssetBundleLoader.Instance.LoadAsset(car.carBundle, car.carPath) as GameObject;
    }

    public void SetNewCarIndex(int carIndex)
    {
        currentCarIndex = carIndex;
    }

    /// <summary>
    /// Replaces the car on show with a fresh copy of the selected car.
    /// </summary>
    public void RefreshCar()
    {
        if (currentCar != null)
        {
            Destroy(currentCar);
        }

        GameObject prefab = LoadCarPrefab(currentCarIndex);
        Global.CurrentCarObject = prefab;

        currentCar = Instantiate(prefab, carSpot);
        currentCar.transform.localPosition = Vector3.zero;
        currentCar.transform.localRotation = Quaternion.identity;
        for (int i = 0; i < carNameTexts.Length; i++)
        {
            carNameTexts[i].text = cars[currentCarIndex].carVisibleName;
        }

        // The stats bars show the car's stats at its saved star level and upgrade steps.
        string levelKey = cars[currentCarIndex].carPrefabName + "_level";
        int starLevel = PlayerPrefs.GetInt(levelKey, 1);
        CarLevels levels = LevelsCSV.GetCarLevels(currentCarIndex);
        MenuLogic.instance.carStats.ShowStats(levels.Accel(starLevel, PlayerPrefs.GetInt(levelKey + "_accel", 0)), levels.Speed(starLevel, PlayerPrefs.GetInt(levelKey + "_speed", 0)),
            levels.Boost(starLevel, PlayerPrefs.GetInt(levelKey + "_boost", 0)), currentCar.GetComponent<Car>().boostTime);
    }

    public void GarageSetCar(int carIndex)
    {
        stopCarVO();
        SetNewCarIndex(carIndex);
        RefreshCar();
        PlayCarVO();
    }

    public void GarageNextUnlockedCar()
    {
        int next = FindUnlockedCar(1);
        if (next != currentCarIndex)
        {
            GarageSetCar(next);
        }
    }

    public void GaragePrevUnlockedCar()
    {
        int prev = FindUnlockedCar(-1);
        if (prev != currentCarIndex)
        {
            GarageSetCar(prev);
        }
    }

    /// <summary>
    /// The nearest car in that direction, wrapping round, that is unlocked and whose assets are
    /// here; the current car when there is no other.
    /// </summary>
    int FindUnlockedCar(int step)
    {
        for (int n = 1; n < cars.Length; n++)
        {
            int i = ((currentCarIndex + step * n) % cars.Length + cars.Length) % cars.Length;
            if (cars[i] == null || Inventory.IsCharacterLocked(cars[i].carPrefabName))
            {
                continue;
            }
            if (AssetBundleLoader.Instance.bundlesDownloaded || CarIsFromBinary(i))
            {
                return i;
            }
        }
        return currentCarIndex;
    }

    public void ShowGarage(bool show)
    {
        garageObject.SetActive(show);

        if (show)
        {
            if (currentCar == null)
            {
                RefreshCar();
            }
            PlayCarVO();
        }
        else
        {
            stopCarVO();
        }
    }

    void PlayCarVO()
    {
        carVOPlaying = carVOPrefix + cars[currentCarIndex].carPrefabName;
        AudioManager.Instance.PlayVO(carVOPlaying);
    }

    public void stopCarVO()
    {
        if (!string.IsNullOrEmpty(carVOPlaying))
        {
            AudioManager.Instance.StopVO(carVOPlaying);
            carVOPlaying = null;
        }
    }
}
