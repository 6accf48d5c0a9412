/*
 * Schedules and clears local notifications through the AndroidNotificationManager singleton and
 * works out which notification launched the app. Going to the background schedules a run of daily
 * reminders at configured weekday or weekend times, each moved a day later when the last recorded
 * reminder fired under 12 hours ago or when it would share a day with the previous one. Returning
 * to the app, and the Adjust SDK starting, remove shown and pending notifications. A loaded launch
 * id is matched against ids that other controllers stored in ObscuredPrefs to log which reminder
 * brought the player back.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using JalraRia;
using JalraRia.SwarmLogic;
using SA.Pattern;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotificationController : MonoBehaviour
{   

    public static LocalNotificationController Instance;

    public static bool EnableNotification;

    /// <summary>
    /// Fire time of the day-1 reminder, stored as a ToBinary string; GetNextFreeDateTime keeps new
    /// reminders from landing before it.
    /// </summary>
    private DateTime lastNotificationFireTime;
    private DateTime currentFireTime;
    /// <summary>
    /// Keeps its value across scheduling runs, so consecutive reminders do not share a calendar
    /// day.
    /// </summary>
    private DateTime lastFireTimeInDayBasedNotifiList = new DateTime(1970, 1, 1);

    /// <summary>
    /// Callers keep the returned id to delete the notification or match it on launch.
    /// </summary>
    public int SetLocalNotification(string title, string message, int secondsFromNow)
    {
        int notificationId = -1;
        notificationId = Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(title, message, secondsFromNow);
        return notificationId;
    }

    /// <summary>
    /// Skipped when notifications are off or during the tutorial.
    /// </summary>
    public void SetDailyLocalNotification()
    {

        if (OptionController.Instance.IsNotificationActivate == false || TutorialController.Instance.IsInTutorial) {

            return;
        }

        int startSecondOffset = Balancing.Instance.NotificationStartDayAfterClose;

        // One reminder every NotificationFireDayDistance days up to day 50: a start of 1 and
        // distance of 2 give days 1, 3, …, 49, 25 reminders.
        for (int i = startSecondOffset; i < 51; i+= Balancing.Instance.NotificationFireDayDistance) {

            DayOfWeek today = DateTime.Now.AddDays(i).DayOfWeek;

            string title;
            string description;

            // The weekday comes from today plus i days, before GetNextFreeDateTime may shift the
            // time.
            if (today == DayOfWeek.Saturday || today == DayOfWeek.Sunday)
            {
                currentFireTime = this.GetNextFreeDateTime(this.GetMinutesToTimeOfDay(Balancing.Instance.NotificationWeekendFireTimeHour, Balancing.Instance.NotificationWeekendFireTimeMinute, i));
                // If the time was replaced with lastNotificationFireTime, its hour differs; the
                // reminder moves to the configured time on that date.
                if (currentFireTime.Hour != Balancing.Instance.NotificationWeekendFireTimeHour)
                {
                    TimeSpan time = new TimeSpan(Balancing.Instance.NotificationWeekendFireTimeHour, Balancing.Instance.NotificationWeekendFireTimeMinute, 0);
                    currentFireTime = currentFireTime.Date + time;
                }
                
                title = ScriptLocalization.Get("Push.Daily.Weekend.Title");
                description = ScriptLocalization.Get("Push.Daily.Weekend.Description");

            }
            else
            {
                currentFireTime = this.GetNextFreeDateTime(this.GetMinutesToTimeOfDay(Balancing.Instance.NotificationDuringTheWeekFireTimeHour, Balancing.Instance.NotificationDuringTheWeekFireTimeMinute, i));
                if (currentFireTime.Hour != Balancing.Instance.NotificationDuringTheWeekFireTimeHour)
                {
                    TimeSpan time = new TimeSpan(Balancing.Instance.NotificationDuringTheWeekFireTimeHour, Balancing.Instance.NotificationDuringTheWeekFireTimeMinute, 0);
                    currentFireTime = currentFireTime.Date + time;
                }
                

                title = ScriptLocalization.Get("Push.Daily.Week.Title");
                description = ScriptLocalization.Get("Push.Daily.Week.Description");
           

            }

            // Only the day-1 reminder is recorded, and only when the earlier record is already
            // past, so later runs space from it.
            if (i == 1 && lastNotificationFireTime < DateTime.Now)
            {
                lastNotificationFireTime = currentFireTime;
                ObscuredPrefs.SetString("LastNotificationFireTime", lastNotificationFireTime.ToBinary().ToString());
            }


            SetLocalNotification(title, description, (int)currentFireTime.Subtract(DateTime.Now).TotalSeconds);





        }
    }

    public void DeleteNotificationByID(int id)
    {
        Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(id, true);
    }

    void OnEnable()
    {
        AdjustIoController.OnAdjustIoStarted += HandleOnAdjustIoStarted;
        Singleton<AndroidNotificationManager>.Instance.OnNotificationIdLoaded += OnNotificationIdLoaded;
    }

    void OnDisable()
    {
        AdjustIoController.OnAdjustIoStarted -= HandleOnAdjustIoStarted;
    }

    void Awake()
    {
        Instance = this;

        // 24 hours back lies outside the 12-hour window in GetNextFreeDateTime, so a first run is
        // not pushed a day.
        this.lastNotificationFireTime = DateTime.Now.AddHours(-24.0);
        this.currentFireTime = DateTime.Now;

        if (ObscuredPrefs.HasKey("LastNotificationFireTime"))
        {
            string notificationTime = ObscuredPrefs.GetString("LastNotificationFireTime");
            long val;
            // A missing or unparsable value keeps that default.
            if (!string.IsNullOrEmpty(notificationTime) && long.TryParse(notificationTime, out val))
            {
                this.lastNotificationFireTime = DateTime.FromBinary(val);
            }
        }
    }

    /// <summary>
    /// The launch id arrives later through OnNotificationIdLoaded.
    /// </summary>
    void HandleOnAdjustIoStarted()
    {
        Singleton<AndroidNotificationManager>.Instance.LocadAppLaunchNotificationId();
        this.DeleteOldAndroidNotifications();
    }

    void OnNotificationIdLoaded(int notificationid)
    {
        this.DeleteOldAndroidNotifications();
        this.TriggerAnalytics(notificationid);
    }

    /// <summary>
    /// Hides shown notifications, cancels all, then cancels each still-pending one by id.
    /// </summary>
    void DeleteOldAndroidNotifications()
    {
        Singleton<AndroidNotificationManager>.Instance.HideAllNotifications();
        Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
        List<LocalNotificationTemplate> notifications = Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false);
        foreach (var noti in notifications)
        {
            Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(noti.id, true);
        }
    }

    void DeleteOldIosNotifications()
    {
    }
    
    

    /// <summary>
    /// Reminders exist only while the app is in the background: pausing schedules them, resuming
    /// clears them.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause) { // Re-Open

            this.DeleteOldIosNotifications();
            this.DeleteOldAndroidNotifications();
        } else { // Close

            this.SetDailyLocalNotification();
        }
    }

    /// <summary>
    /// At 10:00 with 18:30 and day 1: 510 + 1440 = 1950 minutes; at 20:00 the same call gives -90 +
    /// 1440 = 1350; both land tomorrow at 18:30.
    /// </summary>
    int GetMinutesToTimeOfDay(int hours, int minutes, int day = 1)
    {
        TimeSpan fireTime = new TimeSpan(hours, minutes, 0);

        TimeSpan currentTimeOfDay = DateTime.Now.TimeOfDay;


        TimeSpan difference = fireTime - currentTimeOfDay;

        int minutesToTimeOfDay

                = fireTime.TotalMinutes <= currentTimeOfDay.TotalMinutes + 120
			|| fireTime.TotalMinutes > currentTimeOfDay.TotalMinutes
		? (int)difference.TotalMinutes + (day * 1440)
            : (int)difference.TotalMinutes + ((day-1) * 1440);


        return minutesToTimeOfDay;
    }

    /// <summary>
    /// Remembers its result for the next call, so call order matters.
    /// </summary>
    private DateTime GetNextFreeDateTime(int offsetInMinutes)
    {
        DateTime proposedDate = DateTime.Now.AddMinutes(offsetInMinutes);

        double hoursSinceLastNotification = DateTime.Now.Subtract(this.lastNotificationFireTime).TotalHours;
        // A reminder recorded under 12 hours ago pushes the new one a day later.
        if (hoursSinceLastNotification >= 0 && hoursSinceLastNotification < 12)
        {
            proposedDate = proposedDate.AddHours(24);
        }

        if (proposedDate < this.lastNotificationFireTime)
        {
            proposedDate = this.lastNotificationFireTime;
        }

        // Same calendar day as the previous result moves it a day later.
        if (this.lastFireTimeInDayBasedNotifiList.Date == proposedDate.Date)
        {
            proposedDate = proposedDate.AddHours(24);
        }

        
        this.lastFireTimeInDayBasedNotifiList = proposedDate;
        return proposedDate;
    }

    void HandleOnLocalNotificationReceived (ISN_LocalNotification notification) {
			
			DeleteOldIosNotifications();
			this.TriggerAnalytics(notification.Id);
			
	}

    /// <summary>
    /// -1 means the app was not opened from a notification. Otherwise the id is compared with the
    /// legion, hero and forge ids, anything else counting as a daily reminder; each case logs an
    /// analytics event and tracks an Adjust event.
    /// </summary>
    void TriggerAnalytics (int notificationid)
    {

        if (notificationid == -1)
        {
            return;
        }

        int legionsID = ObscuredPrefs.GetInt("LastNotificationIDLegions", -1);
        int heroID = ObscuredPrefs.GetInt("LastNotificationIDHero", -1);
        int forgeID = ObscuredPrefs.GetInt("LastNotificationIDForge", -1);

        com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(string.Empty);

        if (legionsID == notificationid)
        {
            AnalyticsController.Instance.LogEvent("ReturnedByNotificationLegionsRefilled");
            adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_LEGION");
        }
        else if (heroID == notificationid)
        {
            AnalyticsController.Instance.LogEvent("ReturnedByNotificationHeroSkillUpgrade");
            adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_HERO");
        }
        else if (forgeID == notificationid)
        {
            AnalyticsController.Instance.LogEvent("ReturnedByNotificationForgeUpgrade");
            adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_FORGE");
        }
        else
        {
            AnalyticsController.Instance.LogEvent("ReturnedByNotificationDaily");
            adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN_DAILY");
        }

        com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }


}
