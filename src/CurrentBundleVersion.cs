using UnityEngine;

/// <summary>
/// Current version that the code is expecting.
/// </summary>
public static class CurrentBundleVersion {
    public readonly static string Version = "1.0";
    public readonly static string BuildDate = "2017-06-10";
}
