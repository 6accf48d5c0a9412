// Stand-in for the OneSignal push SDK (OneSignal, its UnityBuilder, OSNotificationOpenedResult): the init
// settings, tags and push registration are kept, nothing is sent, and no push ids are ever handed out.
// Tests alone can open a notification, through TestOpenNotification.
using System.Collections.Generic;

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OneSignal
{
    public enum OSInFocusDisplayOption
    {
        None,
    }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public class UnityBuilder
    {
        public string appID;
        public string googleProjectNumber;
        public Dictionary<string, bool> iOSSettings;
        public NotificationOpened notificationOpenedDelegate;
        public OSInFocusDisplayOption inFocusDisplayOption;

        public UnityBuilder Settings(Dictionary<string, bool> settings)
        {
            iOSSettings = settings;
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpenedDelegate = inNotificationOpenedDelegate;
            return this;
        }

        public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display)
        {
            inFocusDisplayOption = display;
            return this;
        }

        public void EndInit()
        {
            initializedWith = this;
        }
    }

    // The builder of the last finished init, or null before any.
    public static UnityBuilder initializedWith { get; private set; }

    public static bool registeredForPushNotifications { get; private set; }

    public static readonly Dictionary<string, string> tags = new Dictionary<string, string>();

    // Kept, never called: without the service there are no ids.
    public static IdsAvailableCallback idsAvailableDelegate { get; private set; }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder { appID = appID, googleProjectNumber = googleProjectNumber };
    }

    public static void RegisterForPushNotifications()
    {
        registeredForPushNotifications = true;
    }

    public static void SendTag(string tagName, string tagValue)
    {
        tags[tagName] = tagValue;
    }

    public static void DeleteTag(string key)
    {
        tags.Remove(key);
    }

    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
    {
        idsAvailableDelegate = inIdsAvailableDelegate;
    }

    // Test-only: the player opens a notification carrying this data, as the service would report it.
    public static void TestOpenNotification(Dictionary<string, object> additionalData)
    {
        if (initializedWith == null || initializedWith.notificationOpenedDelegate == null)
            return;
        initializedWith.notificationOpenedDelegate(new OSNotificationOpenedResult
        {
            notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } }
        });
    }
}
