// Stands in for the Swrve Unity SDK's SwrveSDK: events go to swrve_events.jsonl and user resources come from swrve_resources.json, both in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class SwrveSDK
{
    private const string EventsFileName = "swrve_events.jsonl";
    private const string ResourcesFileName = "swrve_resources.json";

    // resource id -> attribute -> value, read once at start; empty when the data folder has no resources file.
    public Dictionary<string, Dictionary<string, string>> UserResources { get; private set; }

    private string userId;
    private string appVersion;

    public SwrveSDK(string userId, string appVersion)
    {
        this.userId = userId;
        this.appVersion = appVersion;
        UserResources = ReadUserResources();
    }

    public void NamedEvent(string name, Dictionary<string, string> payload)
    {
        Dictionary<string, object> line = NewLine("event");
        line.Add("name", name);
        line.Add("payload", payload);
        Append(line);
    }

    public void Purchase(string item, string currency, int cost, int quantity)
    {
        Dictionary<string, object> line = NewLine("purchase");
        line.Add("item", item);
        line.Add("currency", currency);
        line.Add("cost", cost);
        line.Add("quantity", quantity);
        Append(line);
    }

    public void CurrencyGiven(string givenCurrency, double amount)
    {
        Dictionary<string, object> line = NewLine("currency_given");
        line.Add("given_currency", givenCurrency);
        line.Add("given_amount", amount);
        Append(line);
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        Dictionary<string, object> line = NewLine("user");
        line.Add("attributes", attributes);
        Append(line);
    }

    private Dictionary<string, object> NewLine(string type)
    {
        Dictionary<string, object> line = new Dictionary<string, object>();
        line.Add("type", type);
        line.Add("time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        line.Add("user", userId);
        line.Add("app_version", appVersion);
        return line;
    }

    private void Append(Dictionary<string, object> line)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        // Each call writes its line to the file at once, whereas the real SDK queues events and
        // sends them to Swrve's servers in batches.
        File.AppendAllText(Path.Combine(Application.persistentDataPath, EventsFileName), JsonSerializer.Serialize(line) + "\n");
    }

    // Shape {"resourceId": {"attribute": "value"}}; a value that is not a JSON string is kept as its JSON text.
    private static Dictionary<string, Dictionary<string, string>> ReadUserResources()
    {
        Dictionary<string, Dictionary<string, string>> resources = new Dictionary<string, Dictionary<string, string>>();
        string path = Path.Combine(Application.persistentDataPath, ResourcesFileName);
        if (!File.Exists(path))
        {
            return resources;
        }
        using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
        {
            foreach (JsonProperty resource in document.RootElement.EnumerateObject())
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (JsonProperty attribute in resource.Value.EnumerateObject())
                {
                    attributes[attribute.Name] = attribute.Value.ValueKind == JsonValueKind.String ? attribute.Value.GetString() : attribute.Value.GetRawText();
                }
                resources[resource.Name] = attributes;
            }
        }
        return resources;
    }
}
