// Stand-in for Unity's Profiler (UnityEngine.Profiling): the game names the namespace but calls
// nothing of it; nothing is measured here.
namespace UnityEngine.Profiling
{
    public static class Profiler { }
}
