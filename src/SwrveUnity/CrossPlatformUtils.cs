/*
 * Builds a Unity WWW request that posts the given bytes and headers to a URL.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SwrveUnity
{
    public static class CrossPlatformUtils
    {
        public static WWW MakeWWW(string url, byte[] encodedData, Dictionary<string, string> headers)
        {
            return new WWW(url, encodedData, headers);
        }
    }
}
