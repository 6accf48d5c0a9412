// Stand-in for Unity's coroutines (UnityEngine): Coroutine and the yield instructions the game waits
// on (null, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate, nested IEnumerator and Coroutine,
// AsyncOperation, a CustomYieldInstruction such as WWW), resumed by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Coroutine runs a stack of nested enumerators, stepping until a value is yielded, then asks
    /// Ready each frame whether that wait is over.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly IEnumerator first;
        object waitingOn;
        float waitUntil;
        internal bool endOfFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.methodName = methodName;
            first = routine;
            if (routine == null) done = true; else stack.Push(routine);
        }

        internal bool Started(IEnumerator routine) { return ReferenceEquals(first, routine); }

        internal void Stop() { done = true; stack.Clear(); }

        internal bool Ready()
        {
            if (waitingOn == null) return true;
            if (waitingOn is WaitForSeconds) return Time.time >= waitUntil;
            if (waitingOn is Coroutine) return ((Coroutine)waitingOn).done;
            if (waitingOn is AsyncOperation) return ((AsyncOperation)waitingOn).isDone;
            if (waitingOn is CustomYieldInstruction) return !((CustomYieldInstruction)waitingOn).keepWaiting;
            return true;
        }

        internal void Step()
        {
            endOfFrame = false;
            waitingOn = null;
            while (stack.Count > 0 && !done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                object current = top.Current;
                if (current is IEnumerator) { stack.Push((IEnumerator)current); continue; }
                Wait(current);
                return;
            }
            done = true;
        }

        void Wait(object instruction)
        {
            waitingOn = instruction;
            if (instruction is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)instruction).seconds;
            if (instruction is WaitForEndOfFrame) { endOfFrame = true; waitingOn = null; }
            if (instruction is CustomYieldInstruction && !((CustomYieldInstruction)instruction).keepWaiting) waitingOn = null;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Nothing here waits for this: a coroutine yielding it resumes at the next pass of coroutines
    /// after Update, while Unity resumes it after FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action onDone;
        public bool isDone { get; internal set; }
        // A scene load held back by allowSceneActivation stops at 0.9 until it may activate.
        internal bool loaded;
        public float progress { get { return isDone ? 1f : loaded ? 0.9f : 0f; } }
        /// <summary>
        /// This starts false here, so an operation from Pend holds at 0.9 until it is set true,
        /// while Unity starts it true.
        /// </summary>
        public bool allowSceneActivation { get; set; }

        public event Action<AsyncOperation> completed;

        internal void Finish()
        {
            if (isDone) return;
            if (onDone != null) onDone();
            isDone = true;
            if (completed != null) completed(this);
        }
    }
}
