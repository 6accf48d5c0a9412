// Stand-in for the Flurry analytics plug-in (namespace Analytics: Flurry, FlurryAndroid, FlurryIOS,
// MonoSingleton<T>): the calls are taken and nothing is sent; the events logged are kept, in order.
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

    public class Flurry : MonoSingleton<Flurry>
    {
        public void StartSession(string iosApiKey, string androidApiKey) { }
        public void LogUserID(string userId) { }
        // Each event logged: its name and its parameters (empty for none).
        public readonly List<KeyValuePair<string, Dictionary<string, string>>> loggedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

        public void LogEvent(string eventName) { LogEvent(eventName, new Dictionary<string, string>()); }
        public void LogEvent(string eventName, Dictionary<string, string> parameters) { loggedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, parameters)); }
        public void BeginLogEvent(string eventName) { }
        public void BeginLogEvent(string eventName, Dictionary<string, string> parameters) { }
        public void EndLogEvent(string eventName) { }
        public void EndLogEvent(string eventName, Dictionary<string, string> parameters) { }
        public void LogError(string errorId, string message, Exception exception) { }
    }

    public static class FlurryAndroid
    {
        public static void SetLogEnabled(bool enabled) { }
        public static void SetVersionName(string versionName) { }
    }

    public static class FlurryIOS
    {
        public static void SetDebugLogEnabled(bool enabled) { }
        public static void SetAppVersion(string version) { }
    }
}
