// Stand-in for Unity's legacy Animation component (UnityEngine): no clips play here; a play is taken
// as started.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public bool Play(string animation) { return true; }
        public void Stop() { }
    }
}
