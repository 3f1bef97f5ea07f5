using System;
using UnityEngine;

/// <summary>
/// Reward odds and amounts for one gacha zone, read from the GachaRewards table in Resources.
/// </summary>
public class GachaZone
{
    public GachaZoneType zone;
    public float coinProbability = 30;
    public int minCoinReward = 10;
    public int fullCoinReward = 100;
    public float gemProbability = 10;
    public int minGemReward = 10;
    public int fullGemReward = 100;
    public float magnetProbability = 10;
    public float pickupBoostProbability = 10;
    public float fullboostProbability = 10;
    public float blueprintProbability = 10;
    public float blueprintProbabilityPreUnlockLevel = 10;

    /// <summary>
    /// Initializes values.
    /// </summary>
    /// <param name="newZone">New zone.</param>
    public GachaZone(GachaZoneType newZone)
    {
        zone = newZone;
        TextAsset gachaZoneCSVText = Resources.Load("LevelsCSV/GachaRewards") as TextAsset;

        //To handle the scenario whereby the file was edited on Windows and then we get 'Environment.Newline' , i.e., '\n' char in C#  and '\r\n' in the CSV file
        string gachaFileContent = gachaZoneCSVText.text.Replace("\r\n", "\n");
		
		//Now split based on C#'s environment newlinechar '\n'
		string[] gachaFileFilteredContent = gachaFileContent.Split(new char[]{'\n'});
		
        // A zone type not listed below leaves this empty, and the parsing below then throws.
        string[] gachaElements = new string[0];
        if (newZone == GachaZoneType.Level)
        {
            //Split the 1:Start index line from sample CSV since thats for the entire file's header
            gachaElements = gachaFileFilteredContent[1].Split(new char[] { ',' });
        }
        else if (newZone == GachaZoneType.Gems)
        {
            //Split the 2:Coin line from sample CSV since thats for the Coins 
            gachaElements = gachaFileFilteredContent[2].Split(new char[] { ',' });
        }
        else if (newZone == GachaZoneType.Store)
        {
            //Split the 3:Gem line from sample CSV since thats for the Gem spawn
            gachaElements = gachaFileFilteredContent[3].Split(new char[] { ',' });
        }

        // Column 0 is the row label. Columns 1 to 11 must hold numbers that parse with the current
        // culture.
        coinProbability = float.Parse(gachaElements[1]);
        minCoinReward = int.Parse(gachaElements[2]);
        fullCoinReward = int.Parse(gachaElements[3]);
        gemProbability = float.Parse(gachaElements[4]);
        minGemReward = int.Parse(gachaElements[5]);
        fullGemReward = int.Parse(gachaElements[6]);
        magnetProbability = float.Parse(gachaElements[7]);
        pickupBoostProbability = float.Parse(gachaElements[8]);
        fullboostProbability = float.Parse(gachaElements[9]);
        blueprintProbability = float.Parse(gachaElements[10]);
        blueprintProbabilityPreUnlockLevel = float.Parse(gachaElements[11]);
    }
}
