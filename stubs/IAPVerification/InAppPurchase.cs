// Stands in for the Cytera receipt verification library: it reads the replies it is given and approves nothing on its own.
using System.Collections.Generic;
using System.Text.Json;

namespace Cytera.DI
{
    public static class InAppPurchase
    {
        // The GameObject whose Receive(string) the native library would send its replies to.
        private static string callbackGameObjectName;

        public static void Init(string callbackGameObjectName)
        {
            InAppPurchase.callbackGameObjectName = callbackGameObjectName;
        }

        /// <summary>
        /// A reply such as {"code":0,"name":"OK","message":"Verified"} gives code as an int and the other values as strings.
        /// </summary>
        public static IDictionary<string, object> VerificationResult(string json)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    if (property.Name == "code" && property.Value.ValueKind == JsonValueKind.Number)
                    {
                        result[property.Name] = property.Value.GetInt32();
                    }
                    else if (property.Value.ValueKind == JsonValueKind.String || property.Value.ValueKind == JsonValueKind.Null)
                    {
                        result[property.Name] = property.Value.GetString();
                    }
                    else
                    {
                        result[property.Name] = property.Value.GetRawText();
                    }
                }
            }
            return result;
        }
    }
}
