// Stand-in for Unity Analytics (UnityEngine.Analytics): the game names the namespace but calls
// nothing of it; nothing is sent here.
namespace UnityEngine.Analytics
{
    public static class Analytics { }
}
