/*
 * Loads a coin-bundle price table once from a CSV in the "design" bundle and serves lookups by
 * product ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class CoinCostsCSV {
    public struct CoinCost {
        public int coins;
        public int gemCost;

        public CoinCost(int _coins, int _gemCost) {
            coins = _coins;
            gemCost = _gemCost;
        }
    }

    private static Dictionary<string, CoinCost> coinCosts;

    /// <summary>
    /// Throws if the ID is missing, and throws on the null dictionary if ReadCoinCosts has not run.
    /// </summary>
    public static CoinCost GetPurchaseInfo(string productID) {
        return coinCosts[productID];
    }

    /// <summary>
    /// Reads the coin bundle costs.
    /// Don't call this if they're already loaded because it won't help
    /// you get the most up to date data.
    /// </summary>
    public static void ReadCoinCosts() {
        if (coinCosts != null) {
            return;
        }

        // The dictionary is created before loading, so after a missing CSV it stays empty and
        // later calls still return early.
        coinCosts = new Dictionary<string, CoinCost>();

        TextAsset csv = AssetBundleLoader.Instance.LoadTutorialAsset("design", "IAPCosts/CoinBundleGemCosts") as TextAsset;

        if (csv == null) {
            Debug.LogError("Can't load IAPCosts/CoinBundleGemCosts");
            return;
        }
        string srcText = csv.text.Replace("\r\n", "\n");
        string[] rows = srcText.Split('\n');

        // Row 0 is a header and is skipped. Each data row is coins, gem cost, product ID, so
        // "500,10,id" maps id to 500 coins for 10 gems.
        for (int i = 1; i < rows.Length; i++) {
            string currentRow = rows[i];
            if (string.IsNullOrEmpty(currentRow.Trim())) {
                continue;
            }

            string[] rowCols = currentRow.Split(',');

            if (rowCols.Length != 3) {
                Debug.LogError("CSV row " + i + ": Incorrect number of columns (has " + rowCols.Length + ", expected " + 3);
            } else {
                // Dictionary.Add throws on a repeated product ID, which ends the read.
                coinCosts.Add(rowCols[2], new CoinCost(int.Parse(rowCols[0]), int.Parse(rowCols[1])));
            }
        }
    }
}
