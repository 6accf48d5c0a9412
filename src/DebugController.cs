using UnityEngine;

/// <summary>
/// The game's log: passes messages on to the engine's Debug. Plain and warning messages are
/// written in debug builds only; errors are always written.
/// </summary>
public class DebugController : MonoBehaviour
{
    public static void Log(object message)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log(message);
        }
    }

    public static void LogWarning(object message)
    {
        if (Debug.isDebugBuild)
        {
            Debug.LogWarning(message);
        }
    }

    public static void LogError(object message)
    {
        Debug.LogError(message);
    }
}
