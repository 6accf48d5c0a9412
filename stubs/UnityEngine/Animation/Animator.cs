// Stand-in for Unity's Animator and its controller assets (UnityEngine): there are no animation
// clips or state machines here, so the animator keeps the parameter values and triggers it is given
// (a trigger reads as a bool, as in the engine) and its current state stays the one last played.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        AnimatorStateInfo state;

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        public bool isInitialized { get { return isActiveAndEnabled; } }

        /// A stable hash of a state or parameter name (FNV-1a over its characters).
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }

        /// Makes the named state (of the base layer, unless the name gives its layer) the current one.
        public void Play(string stateName)
        {
            string fullName = stateName.Contains(".") ? stateName : "Base Layer." + stateName;
            state = new AnimatorStateInfo { fullPathHash = StringToHash(fullName) };
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return state; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }
}
