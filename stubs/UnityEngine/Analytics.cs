// Stand-in for UnityEngine.Analytics: custom events are recorded in memory and sent nowhere.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		// Stand-in only: every event so far, with a copy of its data.
		public static readonly List<KeyValuePair<string, object>> Sent = new List<KeyValuePair<string, object>>();

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
			=> Sent.Add(new KeyValuePair<string, object>(customEventName, new Dictionary<string, object>(eventData)));

		public static void CustomEvent(string customEventName, Vector3 position)
			=> Sent.Add(new KeyValuePair<string, object>(customEventName, position));
	}
}
