using System;
using System.Collections.Generic;
using System.Globalization;

namespace ALVOVIA.Platforms.SwrveManager
{
    /// <summary>
    /// Reads attributes of the user resources the Swrve SDK holds (A/B test info, prices, fuel).
    /// </summary>
    public class SwrveResourceManager
    {
        private SwrveSDK sdk;

        public SwrveResourceManager(SwrveSDK sdk)
        {
            this.sdk = sdk;
        }

        /// <summary>
        /// The attribute's text converted to T, or defaultValue when the resource or attribute is absent.
        /// For example "3" read as int gives 3.
        /// </summary>
        public T GetResourceAttribute<T>(string resourceId, string attribute, T defaultValue)
        {
            Dictionary<string, string> resource;
            string value;
            if (sdk.UserResources.TryGetValue(resourceId, out resource) && resource.TryGetValue(attribute, out value))
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            return defaultValue;
        }
    }
}
