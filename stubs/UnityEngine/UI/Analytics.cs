// Stand-in for Unity Analytics (plain): custom events are recorded in a list; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics {
    public enum AnalyticsResult {
        Ok
    }

    public static class Analytics {
        // Not Unity API: the names of the custom events raised, in order.
        public static readonly List<string> RecordedEvents = new List<string>();

        public static AnalyticsResult CustomEvent(string customEventName) {
            RecordedEvents.Add(customEventName);
            return AnalyticsResult.Ok;
        }
    }
}
