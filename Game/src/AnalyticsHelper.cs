/*
 * Sends Unity Analytics custom events. One overload packs up to nine optional name/value pairs,
 * plus the running build's version, into a single static dictionary. The other overload passes an
 * event name and a Vector3 position straight through. Because the dictionary is shared and reused,
 * each call clears it before filling it.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class AnalyticsHelper
{
    private static readonly Dictionary<string, object> dict = new Dictionary<string, object>(10);

    public static void Event(string eventName,
                                string param1Name = null, object param1 = null,
                                string param2Name = null, object param2 = null,
                                string param3Name = null, object param3 = null,
                                string param4Name = null, object param4 = null,
                                string param5Name = null, object param5 = null,
                                string param6Name = null, object param6 = null,
                                string param7Name = null, object param7 = null,
                                string param8Name = null, object param8 = null,
                                string param9Name = null, object param9 = null)
    {
        // The dictionary is cleared first because it is shared across calls. Without this, keys
        // from the previous event would be sent again, or a repeated name would make Add throw.
        dict.Clear();
        // A pair is skipped only when its name is null. A named pair with a null value is still
        // added. Two pairs with the same name make Add throw ArgumentException.
        if (param1Name != null)
            dict.Add(param1Name, param1);
        if (param2Name != null)
            dict.Add(param2Name, param2);
        if (param3Name != null)
            dict.Add(param3Name, param3);
        if (param4Name != null)
            dict.Add(param4Name, param4);
        if (param5Name != null)
            dict.Add(param5Name, param5);
        if (param6Name != null)
            dict.Add(param6Name, param6);
        if (param7Name != null)
            dict.Add(param7Name, param7);
        if (param8Name != null)
            dict.Add(param8Name, param8);
        if (param9Name != null)
            dict.Add(param9Name, param9);
        // This pair is added last, so a caller-supplied pair named "version" makes this Add throw.
        dict.Add("version", Application.version);
        Analytics.CustomEvent(eventName, dict);
    }

    public static void Event(string eventName, Vector3 position)
    {
        Analytics.CustomEvent(eventName, position);
    }
}
