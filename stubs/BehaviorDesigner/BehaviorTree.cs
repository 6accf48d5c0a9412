// Stand-in for Behavior Designer's behaviour tree component (BehaviorDesigner.Runtime): the tree asset
// is not rebuilt, so no task of it waits for the events sent to the component.
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public abstract class Behavior : MonoBehaviour
    {
        public void SendEvent<T>(string name, T arg1)
        {
        }
    }

    public class BehaviorTree : Behavior
    {
    }
}
