// Stand-in for the Mixpanel analytics plugin: no analytics service here, so each event writes one log line with
// the distinct id and the super properties.
using System.Collections.Generic;
using UnityEngine;

public static class Mixpanel
{
    public static string Token;
    public static string DistinctID;
    public static Dictionary<string, object> SuperProperties = new Dictionary<string, object>();

    public static void SendEvent(string eventName)
    {
        List<string> pairs = new List<string>();
        foreach (KeyValuePair<string, object> pair in SuperProperties)
            pairs.Add(pair.Key + "=" + pair.Value);
        Debug.Log("Mixpanel SendEvent: " + eventName + " distinct_id=" + DistinctID + " {" + string.Join(", ", pairs) + "}");
    }
}
