// Stand-in for the Unity player's frame loop: the one call that the host and tests make to run
// frames. Each frame advances Time, runs Start before a behaviour's first Update, FixedUpdate for
// each physics step due, then Update, Invoke, coroutines, LateUpdate, end-of-frame coroutines, and
// the Destroy calls that are due.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> operations = new List<AsyncOperation>();

        class PendingInvoke
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        /// Runs one frame of deltaTime seconds.
        public static void Frame(float deltaTime = 1f / 30f)
        {
            Time.Advance(deltaTime);
            foreach (AsyncOperation operation in operations.ToArray())
                if (operation.allowSceneActivation) { operations.Remove(operation); operation.Finish(); }
                else operation.loaded = true;
            foreach (MonoBehaviour b in Live())
            {
                if (b.started || !b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                b.CallMessage("Start");
            }
            // As the engine does, FixedUpdate runs once for each physics step that is due.
            while (Time.StepFixed()) Send("FixedUpdate");
            Send("Update");
            RunInvokes();
            Resume(c => !c.endOfFrame);
            Send("LateUpdate");
            Resume(c => c.endOfFrame);
            RunDestroys();
        }

        /// Runs frames until the given number of game seconds has passed.
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (float t = 0f; t < seconds; t += deltaTime) Frame(deltaTime);
        }

        /// Runs frames until the condition holds; false if it did not within maxFrames.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame(deltaTime);
            }
            return condition();
        }

        /// Destroys every object and clears the loop and the clock: a fresh player, for tests.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.sceneObjects.ToArray())
                if (go.transform.parent == null) go.DestroyNow();
            // Objects left under assets (placeholders in prefabs) go too.
            GameObject.sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            operations.Clear();
            Time.Reset();
        }

        /// Sends a message to every live behaviour that defines it, e.g. OnApplicationPause.
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Live()) if (b.isActiveAndEnabled) b.CallMessage(message, args);
        }

        internal static void Register(MonoBehaviour b)
        {
            if (b.registered) return;
            b.registered = true;
            behaviours.Add(b);
        }

        static List<MonoBehaviour> Live()
        {
            behaviours.RemoveAll(b => b.destroyed);
            return behaviours.ToList();
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour b in Live())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) b.CallMessage(message);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var coroutine = new Coroutine(owner, routine, methodName);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        static void Resume(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && which(c) && c.Ready()) c.Step();
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (c.owner == owner && c.Started(routine)) c.Stop();
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (ReferenceEquals(c.owner, owner) && (methodName == null || c.methodName == methodName)) c.Stop();
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new PendingInvoke { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke i in invokes.OrderBy(i => i.time).ToArray())
            {
                if (i.time > Time.time || !invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.repeat > 0f) i.time += i.repeat; else invokes.Remove(i);
                if (i.owner.isActiveAndEnabled || i.repeat <= 0f) i.owner.CallMessage(i.method);
            }
        }

        internal static void Pend(AsyncOperation operation) { operations.Add(operation); }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            foreach (KeyValuePair<Object, float> pair in destroys.ToArray())
            {
                if (pair.Value > Time.time) continue;
                destroys.Remove(pair);
                pair.Key.DestroyNow();
            }
        }
    }
}
