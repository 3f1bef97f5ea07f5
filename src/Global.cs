using UnityEngine;
using System.Collections.Generic;


public static class Global
{
    /// <summary>
    /// Starts as the default LevelInfo, so levelIndex is -1 and enviromentName is "Game" until a
    /// real level is assigned.
    /// </summary>
    public static LevelInfo CurrentLevelInfo = new LevelInfo();
    public static GameObject CurrentCarObject;
    public static int CurrentTrackLapcount = 2;//so we don't have to hardcode this all over the place

    public static MenuDestination menuDestination;


    public static bool hasStartingBoost = false;
    public static bool hasMagnet = false;
    public static bool hasPickupMultiplier = false;

    public static int lastLevelPlayed = -1;

    public static int priceStartingBoost = 100;
    public static int pricePickupMultiplier = 100;
    public static int priceMagnet = 100;

    /// <summary>
    /// Static initializers run in textual order, so the three prices are set before this list
    /// copies them. Changing a price field later does not change the list.
    /// </summary>
    public static List<int> powerupCosts = new List<int> { priceStartingBoost, pricePickupMultiplier, priceMagnet };
    
    public static float globalSpeedMultiplier = 1.0f;

    public static int groundLayer = 8;
    public static float loadDelayTime = 0.525f;
    public static float revGameTolerance = 0.065f;
    public static int mysteryBoxCost = 500;

    public static float gravity = -9.8f;//down (y) direction gravity

    public static int continueGameCost = 1;

    public static int kitDepth = 7;

    public static string cameraPrefabLocation = "Camera_Master"; //where to load the camera we run this game with from (Assets/Resources/....)
}
