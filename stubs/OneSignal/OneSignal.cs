// Stand-in for the OneSignal push SDK (OneSignal, its UnityBuilder, OSNotificationOpenedResult): the init's
// notification handler is kept, nothing is sent, and no push ids are ever handed out.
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
        public NotificationOpened notificationOpenedDelegate;

        public UnityBuilder Settings(Dictionary<string, bool> settings)
        {
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            notificationOpenedDelegate = inNotificationOpenedDelegate;
            return this;
        }

        public UnityBuilder InFocusDisplaying(OSInFocusDisplayOption display)
        {
            return this;
        }

        public void EndInit()
        {
            initializedWith = this;
        }
    }

    // The builder of the last finished init, or null before any.
    public static UnityBuilder initializedWith { get; private set; }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        return new UnityBuilder();
    }

    public static void RegisterForPushNotifications()
    {
    }

    public static void SendTag(string tagName, string tagValue)
    {
    }

    // Never called back: without the service there are no ids.
    public static void IdsAvailable(IdsAvailableCallback inIdsAvailableDelegate)
    {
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
