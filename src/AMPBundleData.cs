using UnityEngine;

/// <summary>
/// Description of one downloadable asset bundle; fileSize is held as a long.
/// </summary>
public class AMPBundleData
{
	public string fileName;		// For building the path
	public string assetVersion;	// Version stored in the AMP server
	public string status;		// Should just be useful for AdHoc
	public string url;			// Path the bundle sits at
	public string screenSize;	// Potentially useful, but hopefully something we won't need
	public long fileSize;
}
