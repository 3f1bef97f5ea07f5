/*
 * Sends the game's analytics to the Swrve SDK from one component that survives scene loads.
 * InitWithAnalyticsKeySecretAndUserIdAndAppVersion must run before any Log call, because every
 * call goes through the SDK component it adds; it also rebuilds the SwrveResourceManager used for
 * resource reads. Each typed Log method fixes an event name and passes its analytics object to
 * LogEvent, which flattens the public fields into a string payload. The LogSwrve methods call the
 * SDK's purchase and currency calls directly. While DebugLogging is set, each send is also echoed
 * to the Unity console.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using ALVOVIA.Platforms.SwrveManager.Analytics;
using UnityEngine;

namespace ALVOVIA.Platforms.SwrveManager
{
    /// <summary>
    /// The game's analytics wrapper over the Swrve SDK. Each Log call sends its analytics object as
    /// one named event whose payload is the object's fields.
    /// </summary>
    public class SwrveManager : MonoBehaviour
    {
        /// <summary>
        /// Set by each Awake, so it points at the component that woke last.
        /// </summary>
        public static SwrveManager instance;
        /// <summary>
        /// Static, so one switch covers every send from any instance.
        /// </summary>
        public static bool DebugLogging;

        public SwrveResourceManager SwrveResourceManager { get; private set; }

        private SwrveComponent swrveComponent;

        void Awake()
        {
            instance = this;
            // Kept across scene loads, so the menu only makes one.
            DontDestroyOnLoad(gameObject);
        }

        public void InitWithAnalyticsKeySecretAndUserIdAndAppVersion(int appId, string apiKey, string userId, string appVersion)
        {
            // Init runs again each time the menu starts; the SDK component is added once.
            if (swrveComponent == null)
            {
                swrveComponent = gameObject.AddComponent<SwrveComponent>();
            }
            swrveComponent.Init(appId, apiKey, userId, appVersion);
            // Replaced on every Init, wrapping whatever SDK object the component exposes after
            // that Init.
            SwrveResourceManager = new SwrveResourceManager(swrveComponent.SDK);
        }

        public void LogAction(ActionAnalytics analytics)
        {
            LogEvent("action", analytics);
        }

        public void LogAdAction(AdActionAnalytics analytics)
        {
            LogEvent("ad_action", analytics);
        }

        public void LogFunnelAction(FunnelStepsAnalytics analytics)
        {
            LogEvent("funnel_step", analytics);
        }

        public void LogTimingAction(TimingAnalytics analytics)
        {
            LogEvent("timing", analytics);
        }

        public void LogNavigationAction(NavigationActionAnalytics analytics)
        {
            LogEvent("navigation", analytics);
        }

        public void LogPurchaseAction(PurchaseAnalytics analytics)
        {
            LogEvent("purchase", analytics);
        }

        public void LogCurrencyGivenAction(CurrencyGivenAnalytics analytics)
        {
            LogEvent("currency_given", analytics);
        }

        public void LogTestImpressionAction(TestImpressionAnalytics analytics)
        {
            LogEvent("test_impression", analytics);
        }

        public void LogSwrvePurchase(string item, int cost, string currency)
        {
            // The short form records a quantity of 1.
            LogSwrvePurchase(item, cost, 1, currency);
        }

        public void LogSwrvePurchase(string item, int cost, int quantity, string currency)
        {
            if (DebugLogging)
            {
                Debug.Log("Swrve purchase: " + quantity + " x " + item + " for " + cost + " " + currency);
            }
            // The SDK takes currency before cost, unlike this method's parameters.
            swrveComponent.SDK.Purchase(item, currency, cost, quantity);
        }

        public void LogSwrveCurrencyGiven(string currency, int amount)
        {
            if (DebugLogging)
            {
                Debug.Log("Swrve currency given: " + amount + " " + currency);
            }
            swrveComponent.SDK.CurrencyGiven(currency, amount);
        }

        /// <summary>
        /// The payload holds every public field of the analytics object by name, as invariant text.
        /// </summary>
        private void LogEvent(string eventName, object analytics)
        {
            Dictionary<string, string> payload = new Dictionary<string, string>();
            // Parameterless GetFields returns public fields only, so private state on an analytics
            // class is never sent.
            foreach (FieldInfo field in analytics.GetType().GetFields())
            {
                // Invariant formatting keeps 2.5 as "2.5"; a null string field becomes "" and a
                // bool becomes "True" or "False".
                payload.Add(field.Name, Convert.ToString(field.GetValue(analytics), CultureInfo.InvariantCulture));
            }
            if (DebugLogging)
            {
                List<string> pairs = new List<string>();
                foreach (KeyValuePair<string, string> pair in payload)
                {
                    pairs.Add(pair.Key + "=" + pair.Value);
                }
                // NavigationActionAnalytics("buy", "out_of_gas") logs under navigation with
                // name=buy and location=out_of_gas.
                Debug.Log("Swrve event " + eventName + ": " + string.Join(", ", pairs.ToArray()));
            }
            swrveComponent.SDK.NamedEvent(eventName, payload);
        }
    }
}
