/*
 * Checks the table loaders and the wallet. The constructor reads the vehicle and level tables for
 * each test. The facts then pin the parsed level rows, number parsing that ignores the device
 * locale, the rolled random cell, spending limits and persistence, and the star total.
 */
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
    public DataTests()
    {
        LevelsCSV.ReadVehicles();
        LevelsCSV.ReadLevels("Level_0", true);
    }

    [Fact]
    public void LevelTableLoadsEachRowAtItsIndexWithModeObjectiveAndRewards()
    {
        // The level table holds ten rows, and GetLevelInfo(i) must return the row whose levelIndex
        // is i.
        Assert.Equal(10, LevelsCSV.numberOfLevels);
        for (int i = 0; i < LevelsCSV.numberOfLevels; i++) Assert.Equal(i, LevelsCSV.GetLevelInfo(i).levelIndex);

        LevelInfo third = LevelsCSV.GetLevelInfo(2);
        Assert.Equal(GameMode.RegularRace, third.gameMode);
        Assert.Equal(MileStone.CollectLugnuts, third.mileStone);
        Assert.Equal("Tutorial_02", third.enviromentName);
        Assert.Equal(new[] { 60, 90, 120 }, new[] { third.reward1star, third.reward2star, third.reward3star });
        Assert.Equal(45, third.finalRaceTime);
        // A plain race row carries -1 for the rival car; the boss row at index 6 names car 1.
        Assert.Equal(-1, third.enemyCarID);

        LevelInfo boss = LevelsCSV.GetLevelInfo(6);
        Assert.Equal(GameMode.BossRace, boss.gameMode);
        Assert.Equal(1, boss.enemyCarID);
        Assert.Equal(GameMode.Endless, LevelsCSV.GetLevelInfo(9).gameMode);
    }

    [Fact]
    public void VehicleTableReadsItsDotDecimalsOnADeviceWithACommaLocale()
    {
        System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
        // Under de-DE the decimal separator is a comma, so a culture-following parse would misread
        // 0.2 and 2.15; the finally puts the culture back for later tests.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            LevelsCSV.ReadVehicles();
            Assert.Equal(0.2f, LevelsCSV.GetCarLevels(0).Accel(1, 2));
            Assert.Equal(2.15f, LevelsCSV.GetCarLevels(0).Boost(1, 1));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void ARandomBlueprintCellIsRolledForTheRowsCar()
    {
        // The "random" cell in this comma-split row must become a blueprint count from 0 to 3 for
        // the named car.
        LevelInfo level = new LevelInfo("Level 1,20,0,reachfinish,Tutorial_01,50,75,100,10,15,20,-1,10,20,30,1000,1500,2000,-1,100,0,0,random,Character_McQueen,1,0,0,0".Split(','));
        Assert.Equal("Character_McQueen", level.gachaBlueprintOwner);
        Assert.InRange(level.gachaBlueprints, 0, 3);
    }

    [Fact]
    public void WalletRefusesToSpendPastTheBalanceAndKeepsItsValuesAcrossAReload()
    {
        Inventory.LoadInventory();
        Inventory.AddLugnuts(100, "test", false);
        Assert.False(Inventory.SpendLugnuts(101, "item", "type"));
        Assert.True(Inventory.SpendLugnuts(40, "item", "type"));
        Assert.False(Inventory.SpendLightningBolts(1, "item", "type"));

        PlayerPrefs.Reload();
        // Zeroing the static first proves the 60 comes from the reloaded prefs: 100 added minus 40
        // spent, while the refused 101 spent nothing.
        Inventory.lugnuts = 0;
        Inventory.LoadInventory();
        Assert.Equal(60, Inventory.LugnutCount());
    }

    [Fact]
    public void StarCountFollowsTheFinishedLevels()
    {
        Assert.Equal(0, Inventory.StarCount());
        PlayerPrefs.SetInt("finishedLevel_0", 3);
        PlayerPrefs.SetInt("finishedLevel_4", 2);
        // Stars are the sum of the finishedLevel_N values: 3 + 2 = 5, and raising level 4 to 3
        // gives 6.
        Assert.Equal(5, Inventory.StarCount());
        PlayerPrefs.SetInt("finishedLevel_4", 3);
        Assert.Equal(6, Inventory.StarCount());
    }
}
