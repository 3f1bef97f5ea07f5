/*
 * Keeps the player's currencies, fuel and boost counts in static fields that mirror PlayerPrefs,
 * and reports each change to Swrve analytics. LoadInventory fills the fields from PlayerPrefs and
 * SaveInventory writes them all back. The Spend methods persist at once, while the lugnut,
 * lightning bolt, boost and star Add methods only change the field and refresh the CurrencyBar, so
 * those values persist only on the next save. Blueprints and mystery boxes skip the fields and
 * read and write PlayerPrefs directly. Fuel regenerates lazily: FuelCount compares the stored
 * lastFuelTime with the UTC clock, and AddFuel and SpendFuel restamp that time.
 */
using UnityEngine;
using System;

public static class Inventory
{
    /// <summary>
    /// Upper bound for regenerated fuel; it is also the starting value for a player with no saved
    /// fuel.
    /// </summary>
    public static int maxFuel = 10;

    /// <summary>
    /// Minutes per regenerated fuel unit, used by FuelCount and, converted to seconds, by
    /// TimeUntilNextFuel.
    /// </summary>
    public static int minutesBetweenFuelFills = 3;

    /// <summary>
    /// These balances only mean something after LoadInventory has run, and changes reach
    /// PlayerPrefs only when SaveInventory runs.
    /// </summary>
    public static int lugnuts;
    public static int lightningBolts;
    public static int fuel;
    private static int magnetBoosts;
    private static int pickupBoosts;
    private static int nosBoosts;
    private static int stars;
    
    public static void LoadInventory()
    {
        lugnuts = PlayerPrefs.GetInt("currency_lugnuts", 0);
		lightningBolts = PlayerPrefs.GetInt ("currency_lightningBolts", 0);
        // A new player with no saved key starts with maxFuel, and a negative stored value is
        // raised to 0.
        fuel = Mathf.Max(PlayerPrefs.GetInt("currency_fuel", maxFuel), 0);
        magnetBoosts = PlayerPrefs.GetInt("currency_magnetBoosts", 0);
        nosBoosts = PlayerPrefs.GetInt("currency_nosBoosts", 0);
        pickupBoosts = PlayerPrefs.GetInt("currency_pickupBoosts", 0);
        // No default is given, so Unity returns 0 when the key is absent.
        stars = PlayerPrefs.GetInt("currency_stars");
    }
    
    public static void SaveInventory()
    {
        // Writes every field, so any call also persists unsaved changes made earlier by the Add
        // methods.
        PlayerPrefs.SetInt("currency_fuel", (fuel));
        PlayerPrefs.SetInt("currency_lugnuts", lugnuts);
		PlayerPrefs.SetInt("currency_lightningBolts", lightningBolts);
        PlayerPrefs.SetInt("currency_magnetBoosts", magnetBoosts);
        PlayerPrefs.SetInt("currency_nosBoosts", nosBoosts);
        PlayerPrefs.SetInt("currency_pickupBoosts", pickupBoosts);
        PlayerPrefs.SetInt("currency_stars", stars);
    }

    public static void SetDefaultLocks()
    {
        // Writes only when the key is absent, so a value already stored for this character is
        // never overwritten.
        if (!PlayerPrefs.HasKey("Character_McQueen"))
        {
            PlayerPrefs.SetInt("Character_McQueen", 1);
        }
    }

    public static void UnlockCharacter(string charName)
    {
        PlayerPrefs.SetInt(charName, 1);
    }

    public static bool IsCharacterLocked(string charName)
    {
        // Ignores charName, so every character reads as unlocked whatever UnlockCharacter or
        // SetDefaultLocks stored.
        return false; //have to do this because lots of other things rely on this value.
    }

    //=============================
    //  LUGNUTS
    //=============================

    public static int LugnutCount()
    {
        return lugnuts;
    }
    
    public static bool SpendLugnuts(int spendAmount, string itemName, string itemType)
    {
        // Spending 100 with 250 in hand leaves 150; spending 300 fails and leaves the balance
        // unchanged.
        if (spendAmount <= lugnuts)
        {
            lugnuts -= spendAmount;
            SaveInventory();
            UpdateDisplay();
            
            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                // Item names containing "upgrade" are reported as durable purchases, and any other
                // name as consumable.
                string durability = (itemName.Contains("upgrade")) ? "durable" : "consumable";
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogPurchaseAction(new ALVOVIA.Platforms.SwrveManager.Analytics.PurchaseAnalytics(itemName, spendAmount, 1, "Coins", durability, Global.CurrentLevelInfo.levelIndex, Global.CurrentLevelInfo.enviromentName, itemType));
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrvePurchase(itemName, spendAmount, "Coins");

                var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
                // The balance is read after the deduction, so it matches what was just saved.
                SwrveKeyValues.Add("monetization.coins_balance", LugnutCount().ToString());
                SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
            }

            return true;
        }
        else
        {
            Debug.LogWarning("User cannot afford this many lugnuts");
        }
        // Reached only on failure, and refreshes the bar even though nothing changed.
        UpdateDisplay();
        return false;
    }

    /// <summary>
    /// Does not save, so the new balance reaches PlayerPrefs only when a later call runs
    /// SaveInventory. Passing updateSwrve as false skips analytics, leaving AddLugnutsSwrve to be
    /// called separately.
    /// </summary>
    public static void AddLugnuts(int amount, string methodOfEarning, bool updateSwrve = true)
    {
        lugnuts += amount;
        UpdateDisplay();
        if (updateSwrve)
        {
            AddLugnutsSwrve(amount, methodOfEarning);
        }
    }

    public static void AddLugnutsSwrve(int amount, string methodOfEarning)
    {
        // Zero or negative amounts are not reported. When called from AddLugnuts, the balance sent
        // is the one after the addition.
        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && amount > 0)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("Coins", amount);

            LevelInfo info = Global.CurrentLevelInfo;
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("Coins", amount, info.levelIndex, info.enviromentName, methodOfEarning));

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.coins_balance", LugnutCount().ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }

	//======================
	// LIGHTNING BOLTS
	//======================
	
	public static int LightningBoltCount()
	{
		return lightningBolts;
	}
	
	public static bool SpendLightningBolts(int spendAmount, string itemName, string itemType)
	{
		// Same check as for lugnuts, but here the display is refreshed before saving, and a failed
		// spend does not refresh it.
		if (spendAmount <= lightningBolts)
		{
			lightningBolts -= spendAmount;
			UpdateDisplay();
			SaveInventory();
            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogPurchaseAction(new ALVOVIA.Platforms.SwrveManager.Analytics.PurchaseAnalytics(itemName, spendAmount, 1, "Gems", "consumable", Global.CurrentLevelInfo.levelIndex, Global.CurrentLevelInfo.enviromentName, itemType));
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrvePurchase(itemName, spendAmount, "Gems");

                var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
                SwrveKeyValues.Add("monetization.gems_balance", LightningBoltCount().ToString());
                SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
            }
			return true;
		}
		else
		{
			Debug.LogWarning("User cannot afford this many lightning bolts");
		}
		return false;
	}
	
	/// <summary>
	/// Like AddLugnuts, this changes only the in-memory balance, which persists on the next
	/// SaveInventory.
	/// </summary>
	public static void AddLightningBolts(int amount, string methodOfEarning)
	{
		lightningBolts += amount;
        UpdateDisplay();
        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && amount > 0)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("Gems", amount);

            LevelInfo info = Global.CurrentLevelInfo;
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("Gems", amount, info.levelIndex, info.enviromentName, methodOfEarning));

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.gems_balance", LightningBoltCount().ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
	}

    public static int MysteryBoxCount()
    {
        return 5;
    }

    public static void AddMysteryBox(int count)
    {
        // Read-modify-write on PlayerPrefs with no cached field, so the change takes effect at
        // once and holds across scenes.
        int boxes = PlayerPrefs.GetInt("MysteryBoxes", 0);
        boxes += count;
        PlayerPrefs.SetInt("MysteryBoxes", boxes);
    }

    public static void UseMysteryBox()
    {
        int boxes = PlayerPrefs.GetInt("MysteryBoxes", 0);
        boxes--;
        PlayerPrefs.SetInt("MysteryBoxes", boxes);
    }

    public static void UpdateDisplay()
    {
        // The bar exists only in scenes that have one; elsewhere this call does nothing.
        if(CurrencyBar.instance != null)
        {
            CurrencyBar.instance.UpdateDisplay();
        }
    }

    //Blueprints
    public static int BlueprintCount(string carname)
    {
        // Each car has its own key, "Blueprints_" plus the car name, and a missing key counts as
        // 0.
        return PlayerPrefs.GetInt("Blueprints_" + carname, 0);
    }

    public static string AddBlueprintsToRandomCar(string dealName, int amount, string methodOfEarning)
    {
        //this function can ONLY be called from the menu scene, if it's called elsewhere it will not work
        if (!Garage.instance)
        {
            // Returns null rather than a name, so callers can tell this case apart from an empty
            // award.
            Debug.LogError("Add blueprints to random car called from outside the menu scene, will not work!");
            return null;
        }
        // LevelsCSV picks the car from the deal name. If it returns null or empty, nothing is
        // added and that value is passed back.
        string awardedCar = LevelsCSV.GetAwardedVehicle(dealName);
        if (!string.IsNullOrEmpty(awardedCar))
        {
            AddBlueprints(awardedCar, amount, methodOfEarning);
        }
        return awardedCar;
    }

    public static void AddBlueprints(string carName, int amount, string methodOfEarning)
    {
        Debug.Log("Saving " + amount + " blueprints for " + carName);
        int blueprintCount = BlueprintCount(carName);
        // With 4 stored and amount 3, the value 7 is written back under the car's key.
        blueprintCount += amount;
        PlayerPrefs.SetInt("Blueprints_" + carName, blueprintCount);
        
        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && amount > 0)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("blue_print", amount);

            LevelInfo info = Global.CurrentLevelInfo;
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("blue_print", amount, info.levelIndex, info.enviromentName, methodOfEarning));

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            // Each car has its own balance key: "monetization.blueprint_" plus the car name plus
            // "_balance".
            SwrveKeyValues.Add("monetization.blueprint_" + carName + "_balance", blueprintCount.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }

    public static void SpendBlueprints(string carName, int amount)
    {
        int currentAmount = BlueprintCount(carName);
        // With 7 stored, spending 5 writes 2.
        currentAmount = currentAmount - amount;
        Debug.Log("Spent " + amount + " blueprints, " + currentAmount + " remaining");
        PlayerPrefs.SetInt("Blueprints_" + carName, currentAmount);
        if(ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
        {
            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.blueprint_" + carName + "_balance", currentAmount.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }

    //Fuel
    public static int FuelCount()
    {
        // With no stored time there is nothing to regenerate from, so the cached value is returned
        // as is.
        if (PlayerPrefs.HasKey("lastFuelTime"))
        {
            DateTime fuelTime = DateTime.Parse(PlayerPrefs.GetString("lastFuelTime"));
            DateTime currentTime = DateTime.UtcNow;

            // Elapsed time is truncated to whole minutes.
            int totalMinutes = (int)(currentTime.Subtract(fuelTime).TotalMinutes);

            if (totalMinutes >= minutesBetweenFuelFills && fuel < maxFuel)
            {
                // With 3 minutes per fill, fuel 7 and 10 minutes elapsed give fillCount 3; since
                // 7+3=10 is not above max, 3 are added. Fuel 8 would exceed 10, so only 2 are
                // added.
                int fillCount = totalMinutes / minutesBetweenFuelFills;

                if (fuel + fillCount > maxFuel)
                {
                    // AddFuel restamps lastFuelTime to now, so minutes beyond the last whole
                    // interval (1 of the 10 above) do not carry into the next count.
                    AddFuel(maxFuel - fuel, "regeneration");
                }
                else
                {
                    AddFuel(fillCount, "regeneration");
                }
            }
        }



        return fuel;
    }

    /// <summary>
    /// Expects lastFuelTime to have been stored. The result is interval seconds minus elapsed
    /// seconds: with 3 minutes, 50 s elapsed gives (50-180)*-1 = 130, and after 200 s it is -20.
    /// </summary>
    public static int TimeUntilNextFuel()
    {
        DateTime fuelTime = DateTime.Parse(PlayerPrefs.GetString("lastFuelTime"));
        return ((int)DateTime.UtcNow.Subtract(fuelTime).TotalSeconds - (60 * minutesBetweenFuelFills)) * -1;
    }

	/// <summary>
	/// fuelSpend is the positive amount to spend, a level's fuel cost. Fuel 1 with 1 leaves 0.
	/// Fuel 0 with 1 fails and opens the OutOfEnergy panel.
	/// </summary>
	public static bool SpendFuel(int fuelSpend)
    {
	    // Checked before any change, so a failed spend leaves both fuel and the timestamp
	    // untouched.
	    if (fuel - fuelSpend < 0)
        {
            // Trigger Swrve Event
            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics("upsell", "action", Global.CurrentLevelInfo.levelIndex, "out_of_lives", string.Empty, string.Empty, Global.CurrentLevelInfo.enviromentName));
            }

            if (PanelManager.Instance)
            {
                PanelManager.Instance.EnableScreen(PanelID.OutOfEnergy);
            }
		    return false;
	    }
        // While fuel is full, FuelCount never regenerates, so the stored time can be old.
        // Restamping here starts the regeneration clock when fuel drops below max; otherwise the
        // next FuelCount would credit all the time spent full.
        if (fuel == maxFuel)
        {
            UpdateFuelTime();
        }

	    fuel -=  fuelSpend;
	    SaveInventory();

        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance != null)
        {
            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.gas_balance", fuel.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);

            // Only a spend that lands exactly on zero logs the run-out event.
            if (fuel == 0)
            {
                LevelInfo info = Global.CurrentLevelInfo;
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics("gas_run_out", "action", info.levelIndex, string.Empty, string.Empty, string.Empty, info.enviromentName));
            }
        }

	    return true;
    }

    public static void UpdateFuelTime()
    {
        DateTime currentTime = DateTime.UtcNow;
        PlayerPrefs.SetString("lastFuelTime", currentTime.ToString());
    }
	
	/// <summary>
	/// Always restamps lastFuelTime and saves, whatever the source of the fuel. No cap against
	/// maxFuel is applied here; FuelCount does the capping for regeneration.
	/// </summary>
	public static void AddFuel(int fuelToAdd, string methodOfEarning)
    {
        fuel = fuel + fuelToAdd;
        UpdateFuelTime();
        Debug.Log("Fuel added, now = " + fuel);
	    SaveInventory();

        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && fuelToAdd > 0)
        {
            // Regeneration is logged as an action, using the level index stored under
            // lastPlayedLevelIndex; any other source is logged as currency given.
            if (methodOfEarning == "regeneration")
            {
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogAction(new ALVOVIA.Platforms.SwrveManager.Analytics.ActionAnalytics("gas_regenerate", "action", PlayerPrefs.GetInt("lastPlayedLevelIndex", 0), string.Empty, string.Empty, string.Empty, string.Empty, fuel.ToString()));
            }
            else
            {
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("Fuel", fuelToAdd);

                LevelInfo info = Global.CurrentLevelInfo;
                ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("Fuel", fuelToAdd, info.levelIndex, info.enviromentName));
            }

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.gas_balance", fuel.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }
    
    //Boosts
    public static int MagnetBoostCount()
    {
        return magnetBoosts;
    }

    public static int MultiplierBoostCount()
    {
        return pickupBoosts;
    }

    public static int NOSBoostCount()
    {
        return nosBoosts;
    }

    /// <summary>
    /// Boost spends persist immediately and refresh the display only on success. A failed spend
    /// returns false and leaves the balance as it was.
    /// </summary>
    public static bool SpendMagnetBoosts(int spendAmount)
    {
        if (spendAmount <= magnetBoosts)
        {
            magnetBoosts -= spendAmount;
            SaveInventory();

            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
                SwrveKeyValues.Add("monetization.magnet_boost_balance", magnetBoosts.ToString());
                SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
            }
        }
        else
        {
            Debug.LogWarning("User cannot afford this many boosts");
            return false;
        }

        UpdateDisplay();

        return true;
    }

    public static bool SpendPickupBoosts(int spendAmount)
    {
        if (spendAmount <= pickupBoosts)
        {
            pickupBoosts -= spendAmount;
            SaveInventory();

            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
                SwrveKeyValues.Add("monetization.pickup_multiplier_boost_balance", pickupBoosts.ToString());
                SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
            }
        }
        else
        {
            Debug.LogWarning("User cannot afford this many boosts");
            return false;
        }
        UpdateDisplay();

        return true;
    }

    public static bool SpendNOSBoosts(int spendAmount)
    {
        if (spendAmount <= nosBoosts)
        {
            nosBoosts -= spendAmount;
            SaveInventory();

            if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance)
            {
                var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
                // NOS boosts are reported under the starting_boost balance key.
                SwrveKeyValues.Add("monetization.starting_boost_balance", nosBoosts.ToString());
                SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
            }
        }
        else
        {
            Debug.LogWarning("User cannot afford this many boosts");
            return false;
        }
        UpdateDisplay();

        return true;
    }

    /// <summary>
    /// The count stays in memory until the next SaveInventory. An empty methodOfEarning or a
    /// non-positive amount skips analytics but still changes the count.
    /// </summary>
    public static void AddMagnetBoosts(int amount, string methodOfEarning)
    {
        magnetBoosts += amount;
        UpdateDisplay();

        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && methodOfEarning != string.Empty && amount > 0)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("boost_magnetBoost", amount);

            LevelInfo info = Global.CurrentLevelInfo;
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("boost_magnet", amount, info.levelIndex, info.enviromentName, methodOfEarning));

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.magnet_boost_balance", magnetBoosts.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }

    public static void AddNOSBoosts(int amount, string methodOfEarning)
    {
        nosBoosts += amount;
        UpdateDisplay();

        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && methodOfEarning != string.Empty && amount > 0)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("boost_startingBoost", amount);

            LevelInfo info = Global.CurrentLevelInfo;
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("boost_startingBoost", amount, info.levelIndex, info.enviromentName, methodOfEarning));

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.starting_boost_balance", nosBoosts.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }

    public static void AddPickupBoosts(int amount, string methodOfEarning)
    {
        pickupBoosts += amount;
        UpdateDisplay();

        if (ALVOVIA.Platforms.SwrveManager.SwrveManager.instance && methodOfEarning != string.Empty && amount > 0)
        {
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogSwrveCurrencyGiven("boost_pickupMultiplier", amount);

            LevelInfo info = Global.CurrentLevelInfo;
            ALVOVIA.Platforms.SwrveManager.SwrveManager.instance.LogCurrencyGivenAction(new ALVOVIA.Platforms.SwrveManager.Analytics.CurrencyGivenAnalytics("boost_pickupMultiplier", amount, info.levelIndex, info.enviromentName, methodOfEarning));

            var SwrveKeyValues = new System.Collections.Generic.Dictionary<string, string>();
            SwrveKeyValues.Add("monetization.pickup_multiplier_boost_balance", pickupBoosts.ToString());
            SwrveComponent.Instance.SDK.UserUpdate(SwrveKeyValues);
        }
    }
    
    //Stars
    public static void AddStars(int amount)
    {
        // Only updates the field, which reaches PlayerPrefs with the next SaveInventory.
        stars = stars + amount;
    }

    /// <summary>
    /// Computed from PlayerPrefs rather than the stars field: sums the values stored under
    /// "finishedLevel_" plus each index from 0 to numberOfLevels-1, with missing keys counting as
    /// 0. For example, levels 0 and 1 stored as 3 and 2, with the rest absent, give 5.
    /// </summary>
    public static int StarCount()
    {
	    int cnt = 0;
	    for (int i = 0; i < LevelsCSV.numberOfLevels; i++) 
	{
	    cnt = cnt + PlayerPrefs.GetInt("finishedLevel_" + i, 0);
	}

        return cnt;
    }
}
