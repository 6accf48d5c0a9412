// Stand-in for the Flurry analytics plug-in (namespace Analytics: Flurry, FlurryAndroid, FlurryIOS,
// MonoSingleton<T>): the session, user id and every logged event are kept, nothing is sent.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Analytics
{
    public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;

        // Found in the scene or else created on its own kept GameObject; a destroyed one is replaced.
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                    {
                        GameObject go = new GameObject(typeof(T).Name);
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<T>();
                    }
                }
                return instance;
            }
        }
    }

    public class FlurryLogEntry
    {
        public FlurryLogEntry(string kind, string name, Dictionary<string, string> parameters)
        {
            Kind = kind;
            Name = name;
            Parameters = parameters;
        }

        // "event", "begin", "end" or "error".
        public string Kind { get; private set; }
        public string Name { get; private set; }
        public Dictionary<string, string> Parameters { get; private set; }
    }

    public class Flurry : MonoSingleton<Flurry>
    {
        public readonly List<FlurryLogEntry> Log = new List<FlurryLogEntry>();

        public string SessionApiKey { get; private set; }
        public string UserId { get; private set; }

        // The device is an Android one (Application.platform), so the Android key starts the session.
        public void StartSession(string iosApiKey, string androidApiKey)
        {
            SessionApiKey = Application.platform == RuntimePlatform.IPhonePlayer ? iosApiKey : androidApiKey;
        }

        public void LogUserID(string userId)
        {
            UserId = userId;
        }

        public void LogEvent(string eventName)
        {
            LogEvent(eventName, new Dictionary<string, string>());
        }

        public void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Log.Add(new FlurryLogEntry("event", eventName, parameters));
        }

        public void BeginLogEvent(string eventName)
        {
            BeginLogEvent(eventName, new Dictionary<string, string>());
        }

        public void BeginLogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Log.Add(new FlurryLogEntry("begin", eventName, parameters));
        }

        public void EndLogEvent(string eventName)
        {
            EndLogEvent(eventName, new Dictionary<string, string>());
        }

        public void EndLogEvent(string eventName, Dictionary<string, string> parameters)
        {
            Log.Add(new FlurryLogEntry("end", eventName, parameters));
        }

        public void LogError(string errorId, string message, Exception exception)
        {
            Log.Add(new FlurryLogEntry("error", errorId, new Dictionary<string, string> { { "message", message } }));
        }
    }

    public static class FlurryAndroid
    {
        public static bool LogEnabled { get; private set; }
        public static string VersionName { get; private set; }

        public static void SetLogEnabled(bool enabled) { LogEnabled = enabled; }
        public static void SetVersionName(string versionName) { VersionName = versionName; }
    }

    public static class FlurryIOS
    {
        public static bool DebugLogEnabled { get; private set; }
        public static string AppVersion { get; private set; }

        public static void SetDebugLogEnabled(bool enabled) { DebugLogEnabled = enabled; }
        public static void SetAppVersion(string version) { AppVersion = version; }
    }
}
