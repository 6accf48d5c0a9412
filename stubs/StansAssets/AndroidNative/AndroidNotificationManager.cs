// Stand-in for Stan's Assets Android Native's local notifications (AndroidNotificationManager,
// LocalNotificationTemplate): scheduled notifications are kept in a list, never shown; the app is never
// launched from a notification, so the launch notification id is -1.
using System;
using System.Collections.Generic;
using SA.Pattern;

public class LocalNotificationTemplate
{
    public LocalNotificationTemplate(int id, string title, string message, DateTime fireDate)
    {
        this.id = id;
        this.title = title;
        this.fireDate = fireDate;
    }

    public readonly int id;
    public readonly string title;
    public readonly DateTime fireDate;
}

public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
    public event Action<int> OnNotificationIdLoaded;

    readonly List<LocalNotificationTemplate> scheduled = new List<LocalNotificationTemplate>();
    int lastId;

    public int ScheduleLocalNotification(string title, string message, int secondsFromNow)
    {
        lastId++;
        scheduled.Add(new LocalNotificationTemplate(lastId, title, message, DateTime.Now.AddSeconds(secondsFromNow)));
        return lastId;
    }

    // Nothing outside this list holds the notification, so both ways of cancelling remove it.
    public void CancelLocalNotification(int id, bool clearFromPrefs = true)
    {
        scheduled.RemoveAll(n => n.id == id);
    }

    public void CancelAllLocalNotifications()
    {
        scheduled.Clear();
    }

    // No notification is ever on show.
    public void HideAllNotifications()
    {
    }

    // With includeAll false, only those whose time has not come yet.
    public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
    {
        return scheduled.FindAll(n => includeAll || n.fireDate > DateTime.Now);
    }

    public void LocadAppLaunchNotificationId()
    {
        if (OnNotificationIdLoaded != null)
            OnNotificationIdLoaded(-1);
    }
}
