// Stand-in for the Flurry Android analytics plugin's FlurryAndroid: no analytics service here, so each call
// writes one log line with its arguments.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
    public static void onStartSession(string apiKey, bool initializeAds, bool enableTestAds)
    {
        Debug.Log("Flurry onStartSession: " + apiKey + " initializeAds=" + initializeAds + " enableTestAds=" + enableTestAds);
    }

    public static void onEndSession()
    {
        Debug.Log("Flurry onEndSession");
    }

    public static void setUserID(string userId)
    {
        Debug.Log("Flurry setUserID: " + userId);
    }

    public static void logEvent(string eventName)
    {
        Debug.Log("Flurry logEvent: " + eventName);
    }

    public static void logEvent(string eventName, bool isTimed)
    {
        Debug.Log("Flurry logEvent: " + eventName + (isTimed ? " (timed)" : string.Empty));
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        List<string> pairs = new List<string>();
        foreach (KeyValuePair<string, string> pair in parameters)
            pairs.Add(pair.Key + "=" + pair.Value);
        Debug.Log("Flurry logEvent: " + eventName + " {" + string.Join(", ", pairs) + "}");
    }

    public static void endTimedEvent(string eventName)
    {
        Debug.Log("Flurry endTimedEvent: " + eventName);
    }
}
