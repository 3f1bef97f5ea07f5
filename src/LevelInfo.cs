/*
 * Holds one level's settings, parsed from a row of string fields, together with the gacha rewards
 * granted for that level. The parsing constructor reads columns by fixed position and rolls any
 * reward column marked random through GenerateReward. The parameterless constructor builds a
 * default level, such as the one Global starts with. Rewards can also be set directly with
 * SetGachaReward or rerolled for a chosen zone with GenerateGacha.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class LevelInfo
{
	public int levelIndex = -1; //where in the level list is this level?
	public string name;
	public float difficulty;
	public GameMode gameMode;
    public string enviromentName;
    public int reward1star;
	public int reward2star;
	public int reward3star;
    /// <summary>
    /// A negative value in the data marks the level as untimed.
    /// </summary>
    public int finalRaceTime = 60;
    public int reward1starReplay;
	public int reward2starReplay;
	public int reward3starReplay;

	public int target1Star;
	public int target2Star;
	public int target3Star;

    public int xpReward1Star;
    public int xpReward2Star;
    public int xpReward3Star;

    public int enemyCarID;

    public MileStone mileStone;

    public int fuelCost = 1;

    public int gachaLugnuts;
    public int gachaLightning;
    public int gachaMagnets;
    public int gachaBlueprints;
    public int gachaPickupMultiplier;
    public int gachaFullBoost;
    public string gachaBlueprintOwner = string.Empty;

    public bool untimed = false;

    public int requiredStars = 0; //how many stars are required to race this track

    /// <summary>
    /// Expects at least 28 fields: columns 24 and 27 are read outside the length check, and columns
    /// 19 to 26 are read whenever there are more than 18 fields.
    /// </summary>
    public LevelInfo(string[] data)
    {
		name = data[0];
		// Parsed with the invariant culture so a decimal point reads the same on every device,
		// then scaled by 0.01, so "75" becomes 0.75.
		difficulty = float.Parse(data[1], System.Globalization.CultureInfo.InvariantCulture) * 0.01f;
		gameMode = (GameMode)int.Parse(data[2]);
        // Lower-cased so matching ignores case. An unrecognised name leaves mileStone at the
        // enum's zero value.
        string mileStoneName = data[3].ToLower();
        switch (mileStoneName)
        {
            case "reachfinish":
                mileStone = MileStone.ReachFinish;
                break;
            case "collectlugnuts":
                mileStone = MileStone.CollectLugnuts;
                break;
            case "jumpramps":
                mileStone = MileStone.JumpRamps;
                break;
            case "dodgecars":
                mileStone = MileStone.DodgeCars;
                break;
            case "completedrifts":
                mileStone = MileStone.CompleteDrifts;
                break;
            case "smashcrates":
                mileStone = MileStone.SmashCrates;
                break;
            case "boosts":
                mileStone = MileStone.Boosts;
                break;
            case "dodgeobstacles":
                mileStone = MileStone.DodgeObstacles;
                break;
            case "collectboosts":
                mileStone = MileStone.CollectBoosts;
                break;
            case "perfectshifts":
                mileStone = MileStone.PerfectShifts;
                break;
        }
		enviromentName = data[4];
		reward1star = int.Parse(data[5]);
		reward2star = int.Parse(data[6]);
		reward3star = int.Parse(data[7]);
		reward1starReplay = int.Parse(data[8]);
		reward2starReplay = int.Parse(data[9]);
		reward3starReplay = int.Parse(data[10]);

		finalRaceTime = int.Parse (data [11]);
		xpReward1Star = int.Parse(data[12]);
		xpReward2Star = int.Parse(data[13]);
		xpReward3Star = int.Parse(data[14]);

		target1Star = int.Parse(data[15]);
		target2Star = int.Parse(data[16]);
		target3Star = int.Parse(data[17]);

        if (gameMode == GameMode.BossRace)
        {
            // Column 18 is read only for boss races; every other mode gets -1.
            enemyCarID = int.Parse(data[18]);
        }
        else
        {
            enemyCarID = -1;
        }

        if(data.Length > 18)
        {
            GachaZone gachaZone = new GachaZone(GachaZoneType.Level);
            // Each gacha column holds either a fixed count or the word random, which rolls against
            // the Level zone's odds.
            if(data[19] == "random")
            {
                gachaLugnuts = GenerateReward(gachaZone, GachaRewardType.Coin);
            }
            else
            {
                gachaLugnuts = int.Parse(data[19]);
            }
            if (data[20] == "random")
            {
                gachaLightning = GenerateReward(gachaZone, GachaRewardType.Gem);
            }
            else
            {
                gachaLightning = int.Parse(data[20]);
            }
            if (data[21] == "random")
            {
                gachaMagnets = GenerateReward(gachaZone, GachaRewardType.MagnetBoost);
            }
            else
            {
                gachaMagnets = int.Parse(data[21]);
            }
            // Set before the blueprint roll because GenerateReward looks up this owner's car to
            // choose the drop probability.
            gachaBlueprintOwner = data[23];
            if (data[22] == "random")
            {
                gachaBlueprints = GenerateReward(gachaZone, GachaRewardType.Blueprint);
            }
            else
            {
                gachaBlueprints = int.Parse(data[22]);
            }

            if (data[25] == "random")
            {
                gachaPickupMultiplier = GenerateReward(gachaZone, GachaRewardType.PickupMultiplier);
            }
            else
            {
                gachaPickupMultiplier = int.Parse(data[25]);
            }
            if (data[26] == "random")
            {
                gachaFullBoost = GenerateReward(gachaZone, GachaRewardType.Booster);
            }
            else
            {
                gachaFullBoost = int.Parse(data[26]);
            }
        }
        // Column 24 sits between the blueprint owner column and the multiplier column.
        fuelCost = int.Parse(data[24]);
        requiredStars = int.Parse(data[27]);
        if(finalRaceTime < 0)
        {
            untimed = true;
        }
    }

    /// <summary>
    /// Leaves all rewards and targets at zero, levelIndex at -1 and fuelCost at 1.
    /// </summary>
    public LevelInfo()
    {
        name = "Default";
        difficulty = 0.5f;
        gameMode = GameMode.RegularRace;
        mileStone = MileStone.Default;
        enviromentName = "Game";
    }

    /// <summary>
    /// Leaves gachaBlueprintOwner unchanged.
    /// </summary>
    public void SetGachaReward(int coins, int gems, int magnets, int multipliers, int boosters, int blueprints)
    {
        gachaLugnuts = coins;
        gachaLightning = gems;
        gachaMagnets = magnets;
        gachaPickupMultiplier = multipliers;
        gachaFullBoost = boosters;
        gachaBlueprints = blueprints;
    }

    /// <summary>
    /// The blueprint roll uses whatever gachaBlueprintOwner currently holds.
    /// </summary>
    public void GenerateGacha(GachaZoneType zone)
    {
        GachaZone gachaZone = new GachaZone(zone);

        gachaLugnuts = GenerateReward(gachaZone, GachaRewardType.Coin);
        gachaLightning = GenerateReward(gachaZone, GachaRewardType.Gem);
        gachaMagnets = GenerateReward(gachaZone, GachaRewardType.MagnetBoost);
        gachaBlueprints = GenerateReward(gachaZone, GachaRewardType.Blueprint);
        gachaPickupMultiplier = GenerateReward(gachaZone, GachaRewardType.PickupMultiplier);
        gachaFullBoost = GenerateReward(gachaZone, GachaRewardType.Booster);
    }

    /// <summary>
    /// Rolls a float from 0 to 100 and compares it with the zone's percentage. Equality counts as a
    /// hit, so a probability of 30 hits on any roll up to and including 30. Coins and gems choose
    /// between the full and minimum amounts, and boosts between 1 and 0.
    /// </summary>
    public int GenerateReward(GachaZone zone, GachaRewardType reward)
    {
        switch (reward)
        {
            case GachaRewardType.Coin:
                if(UnityEngine.Random.Range(0f, 100f) <= zone.coinProbability)
                {
                    return zone.fullCoinReward;
                }
                else
                {
                    return zone.minCoinReward;
                }
            case GachaRewardType.Gem:
                if (UnityEngine.Random.Range(0f, 100f) <= zone.gemProbability)
                {
                    return zone.fullGemReward;
                }
                else
                {
                    return zone.minGemReward;
                }
            case GachaRewardType.Booster:
                if (UnityEngine.Random.Range(0f, 100f) <= zone.fullboostProbability)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            case GachaRewardType.PickupMultiplier:
                if (UnityEngine.Random.Range(0f, 100f) <= zone.pickupBoostProbability)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            case GachaRewardType.MagnetBoost:
                if (UnityEngine.Random.Range(0f, 100f) <= zone.magnetProbability)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            case GachaRewardType.Blueprint:
                int finished = 0;
                // Counts levels finished in an unbroken run from index 0, stopping at the first
                // index whose stored value is missing or not above zero.
                for (finished = 0; PlayerPrefs.GetInt("finishedLevel_" + finished.ToString(), -1) > 0; finished++)
                {
                    //finished is set
                }
                CarLevels car = LevelsCSV.GetCarLevels(gachaBlueprintOwner);
                // Until that run reaches the car's first drop level, the pre-unlock probability
                // applies.
                if (UnityEngine.Random.Range(0f, 100f) <= ((finished >= car.blueprintFirstDropLevel) ? zone.blueprintProbability : zone.blueprintProbabilityPreUnlockLevel))
                {
                    // Two independent rolls decide the amount: 10% give 3, half of the remaining
                    // 90% give 2 (45% overall), and the other 45% give 1.
                    if(UnityEngine.Random.Range(0f, 100f) < 10)
                    {
                        return 3;
                    }
                    else if(UnityEngine.Random.Range(0f, 100f) < 50)
                    {
                        return 2;
                    }
                    return 1;
                }
                else
                {
                    return 0;
                }
            default:
                return 0;
        }
    }
}
