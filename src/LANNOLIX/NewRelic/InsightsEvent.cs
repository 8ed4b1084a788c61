using System;
using System.Collections.Generic;

namespace LANNOLIX.NewRelic
{
    /// <summary>
    /// One Insights event: its attributes by name, eventType among them.
    /// </summary>
    public class InsightsEvent : Dictionary<string, object>
    {
        public static InsightsEvent GetSESEvent(string eventType)
        {
            return new InsightsEvent() { { "eventType", eventType } };
        }

        public static InsightsEvent GetSESExceptionEvent(Exception exception)
        {
            InsightsEvent insightsEvent = GetSESEvent("PatcherException");
            insightsEvent.Add("exceptionType", exception.GetType().FullName);
            insightsEvent.Add("message", exception.Message);
            insightsEvent.Add("stacktrace", exception.StackTrace);
            return insightsEvent;
        }
    }
}
