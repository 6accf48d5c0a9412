// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine): the lifecycle messages
// (Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy) are found by name,
// as the engine does, and called by the frame loop; coroutines and Invoke run on that loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Components reach their game object's Transform, name, tag and lookups through owner, and
    /// Behaviour turns Wake and Sleep into Awake, OnEnable and OnDisable. MonoBehaviour calls its
    /// messages by reflection, caching each method found per type and name, and hands coroutines
    /// and Invoke calls to EngineLoop.
    /// </summary>
    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner == null ? null : owner.transform; } }

        public override string name
        {
            get { return owner == null ? base.name : owner.name; }
            set { if (owner == null) base.name = value; else owner.name = value; }
        }

        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
        public void SendMessage(string methodName) { owner.SendMessage(methodName); }

        internal virtual void Wake() { awoken = true; }
        internal virtual void Sleep() { }

        internal virtual void Dispose()
        {
            owner.Detach(this);
            destroyed = true;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole game object, whereas Unity refuses to
            // destroy a Transform and logs an error.
            if (this is Transform) { owner.DestroyNow(); return; }
            if (owner.activeInHierarchy) Sleep();
            Dispose();
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledField = true;

        public bool isActiveAndEnabled { get { return enabledField && owner != null && owner.activeInHierarchy; } }

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (owner == null || !owner.activeInHierarchy || !awoken) return;
                if (value) OnEnabled(); else OnDisabled();
            }
        }

        internal override void Wake()
        {
            if (!awoken) { awoken = true; OnAwake(); }
            if (enabledField && owner.activeInHierarchy && !destroyed) OnEnabled();
        }

        internal override void Sleep() { if (enabledField && awoken) OnDisabled(); }

        internal virtual void OnAwake() { }
        internal virtual void OnEnabled() { }
        internal virtual void OnDisabled() { }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        [NonSerialized] internal bool started;
        [NonSerialized] internal bool registered;

        internal MethodInfo FindMessage(string methodName)
        {
            string key = GetType().FullName + ":" + methodName;
            MethodInfo method;
            if (methods.TryGetValue(key, out method)) return method;
            // Of overloads, the engine calls the one with the fewest parameters.
            for (Type t = GetType(); t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == methodName).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            methods[key] = method;
            return method;
        }

        /// Calls a message the engine sends by name (Update, OnTriggerEnter, ...), if this behaviour has it.
        internal object CallMessage(string methodName, params object[] args)
        {
            MethodInfo method = FindMessage(methodName);
            if (method == null) return null;
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            for (int i = 0; i < values.Length && args != null && i < args.Length; i++) values[i] = args[i];
            try
            {
                object result = method.Invoke(this, values);
                // Here any message whose method returns an IEnumerator is started as a coroutine,
                // Awake and Update included, whereas Unity runs only some messages, such as Start,
                // as coroutines.
                if (result is IEnumerator && !destroyed) StartCoroutine((IEnumerator)result);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal override void OnAwake()
        {
            EngineLoop.Register(this);
            CallMessage("Awake");
        }

        internal override void OnEnabled() { CallMessage("OnEnable"); }

        internal override void OnDisabled()
        {
            CallMessage("OnDisable");
        }

        internal override void Sleep()
        {
            base.Sleep();
            EngineLoop.StopCoroutines(this, null);
        }

        [NonSerialized] bool destroying;

        internal void Destroying()
        {
            if (destroying) return;
            destroying = true;
            EngineLoop.StopCoroutines(this, null);
            EngineLoop.CancelInvokes(this, null);
            if (awoken) CallMessage("OnDestroy");
        }

        internal override void Dispose()
        {
            Destroying();
            base.Dispose();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException("routine");
            if (owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return new Coroutine(this, null, null);
            }
            return EngineLoop.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var routine = (IEnumerator)FindMessage(methodName).Invoke(this, value == null ? new object[0] : new[] { value });
            if (owner == null || !owner.activeInHierarchy) return new Coroutine(this, null, null);
            return EngineLoop.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutine(this, routine); }
        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this, null); }

        public void Invoke(string methodName, float time) { EngineLoop.Invoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineLoop.Invoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { EngineLoop.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }
}
