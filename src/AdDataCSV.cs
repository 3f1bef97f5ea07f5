/*
 * Loads the rewarded-ad table into database, keyed by ad type. ReadData must run before any
 * lookup, and each call replaces the whole dictionary with a fresh read of the CSV.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rewarded ad settings per ad type, read from Resources/AdDataCSV/AdData: a header row, then
/// adType, payerType, firstLevel, dailyLimit, firstCooldownTime, otherCooldownTime, adSpecificData
/// with the two types written by name.
/// </summary>
public static class AdDataCSV
{
    public class AdData
    {
        public BundleCosts.PayerType payerType;
        public int firstLevel;
        public int dailyLimit;
        public float firstCooldownTime;
        public float otherCooldownTime;
        public float adSpecificData;
    }

    public static Dictionary<MopubManager.AdType, AdData> database;

    public static void ReadData()
    {
        database = new Dictionary<MopubManager.AdType, AdData>();

        TextAsset csv = Resources.Load("AdDataCSV/AdData") as TextAsset;

        // Turning CRLF into LF lets rows split on '\n' alone.
        string[] rows = csv.text.Replace("\r\n", "\n").Split('\n');
        // Starting at 1 skips the header row, and blank rows such as the one after a final newline
        // are skipped.
        for (int i = 1; i < rows.Length; i++)
        {
            if (string.IsNullOrEmpty(rows[i].Trim()))
            {
                continue;
            }

            // A plain comma split, so no column may itself contain a comma.
            string[] cols = rows[i].Split(',');

            AdData data = new AdData();
            data.payerType = (BundleCosts.PayerType)Enum.Parse(typeof(BundleCosts.PayerType), cols[1].Trim());
            data.firstLevel = int.Parse(cols[2]);
            data.dailyLimit = int.Parse(cols[3]);
            data.firstCooldownTime = float.Parse(cols[4]);
            data.otherCooldownTime = float.Parse(cols[5]);
            data.adSpecificData = float.Parse(cols[6]);
            // Enum.Parse is case-sensitive and throws on an unknown name; a later row for the same
            // ad type overwrites an earlier one.
            database[(MopubManager.AdType)Enum.Parse(typeof(MopubManager.AdType), cols[0].Trim())] = data;
        }
    }
}
