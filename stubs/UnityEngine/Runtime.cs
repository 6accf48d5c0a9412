// Stand-in for Unity's static engine classes (UnityEngine): Time (advanced by EngineLoop), Debug
// (writes to the console; a development build unless a setting says otherwise), Application (no internet here), Screen, SystemInfo, Input (no input
// device), LayerMask over a fixed table of the layer names the game uses.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity's realtimeSinceStartup reads the real wall-clock time; this stub returns
        /// unscaledTime, which moves only when EngineLoop advances the clock.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        // The physics clock: it follows time in steps of fixedDeltaTime, one for each FixedUpdate.
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            unscaledTime += delta;
            deltaTime = delta;
            time += deltaTime;
            frameCount++;
        }

        internal static bool StepFixed()
        {
            if (time - fixedTime < fixedDeltaTime - 1e-5f) return false;
            fixedTime += fixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = fixedTime = 0f;
            frameCount = 0;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// Every line the game logs, with its type, for the host and tests to read.
        public static event Action<string, LogType> logged;

        /// A development build unless GAME_DEVELOPMENT_BUILD says "false" (or "0"): a release build.
        public static bool isDebugBuild
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("GAME_DEVELOPMENT_BUILD");
                return value != "0" && !"false".Equals(value, StringComparison.OrdinalIgnoreCase);
            }
        }

        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (logged != null) logged(text, type);
            else Console.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        /// Pages the game asked to open; there is no browser here.
        public static readonly List<string> openedUrls = new List<string>();

        public static bool isEditor { get { return false; } }
        /// <summary>
        /// Fixed to Android in this stub, unlike Unity, which reports the platform actually
        /// running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string dataPath { get { return AppContext.BaseDirectory; } }

        /// The folder PlayerPrefs and the game's files are kept in: GAME_PERSISTENT_DATA_PATH, if set.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static void OpenURL(string url) { openedUrls.Add(url); }

        /// <summary>
        /// Unlike Unity, where Quit closes the player, this stub only broadcasts OnApplicationQuit
        /// and saves PlayerPrefs; the process keeps running.
        /// </summary>
        public static void Quit() { EngineLoop.Broadcast("OnApplicationQuit"); PlayerPrefs.Save(); }
    }

    public class Resolution
    {
        public int width = 1280;
        public int height = 720;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        /// <summary>
        /// A fixed 320 in this stub, unlike Unity, which reports the device's own density.
        /// </summary>
        public static float dpi { get { return 320f; } }
        public static int sleepTimeout { get; set; }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }

        /// <summary>
        /// The fullscreen argument is ignored in this stub, unlike Unity, which applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A fixed 4096 in this stub, unlike Unity, which reports the machine's real memory in
        /// megabytes.
        /// </summary>
        public static int systemMemorySize { get { return 4096; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// The machine name in this stub, unlike Unity, which returns an identifier derived from
        /// the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
    }

    public static class QualitySettings
    {
        public static int level { get; private set; } = 3;
        public static void DecreaseLevel() { if (level > 0) level--; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, A = 97, D = 100, E = 101, Q = 113, R = 114, S = 115, W = 119, Menu = 319 }

    /// No input device here: no key or button is ever down.
    public static class Input
    {
        public static Vector3 mousePosition { get; set; }
        public static bool GetKeyDown(KeyCode key) { return false; }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }

    public struct LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Ground", "Items", "MergeSwarm", "Obstacle", "RangeAttackTarget", "Swarm", "TransparentSwarm", "WholeSwarm"
        };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
    }
}
