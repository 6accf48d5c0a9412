// Stand-in for Unity's legacy Animation component (UnityEngine): no clips play here; it keeps the
// name of the clip it was told to play until it is stopped.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        string playing;

        public bool isPlaying { get { return playing != null; } }

        public bool Play(string animation) { playing = animation; return true; }
        public void Stop() { playing = null; }
    }
}
