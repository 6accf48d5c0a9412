// Stand-in for the Adjust SDK (com.adjust.sdk: Adjust, AdjustConfig, AdjustEvent, AdjustAttribution): the
// start config and the tracked events are kept, nothing is sent; no attribution ever comes back.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production,
    }

    public enum AdjustLogLevel
    {
        Info,
    }

    public class AdjustAttribution
    {
        public string trackerToken;
        public string network;
        public string creative;
        public string clickLabel;
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            this.eventToken = eventToken;
        }

        public readonly string eventToken;
    }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
        }

        public Action<AdjustAttribution> attributionChangedDelegate { get; private set; }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
        }

        // The scene name told the native side which object to call back; there is no native side here.
        public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
        {
            this.attributionChangedDelegate = attributionChangedDelegate;
        }
    }

    public static class Adjust
    {
        public static AdjustConfig startedConfig { get; private set; }

        public static readonly List<AdjustEvent> trackedEvents = new List<AdjustEvent>();

        public static void start(AdjustConfig adjustConfig)
        {
            startedConfig = adjustConfig;
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            trackedEvents.Add(adjustEvent);
        }
    }
}
