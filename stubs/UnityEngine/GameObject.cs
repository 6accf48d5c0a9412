// Stand-in for Unity's GameObject (UnityEngine): its components, activation (Awake, then OnEnable,
// down the hierarchy), tags and layers, Find, SendMessage. A loaded prefab is an asset: not in the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject holds its components and Transform, wakes them when it becomes active in the
    /// scene and puts them to sleep when it stops being so, and keeps the scene list that Find and
    /// the tag searches read. Asset objects and their clones stay out of that list until
    /// EnterScene.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool inScene;
        [NonSerialized] internal bool dontDestroyOnLoad;
        [NonSerialized] bool active = true;
        [NonSerialized] Transform ownTransform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, typeof(Transform), true)
        {
            foreach (Type type in components) AddComponent(type);
        }

        GameObject(string name, Type transformType, bool enterScene)
        {
            this.name = name;
            ownTransform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(ownTransform);
            if (enterScene) EnterScene();
        }

        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, typeof(Transform), false);
        }

        public Transform transform { get { return ownTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return inScene && !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (!wasActive && activeInHierarchy) Activate();
            else if (wasActive && !activeInHierarchy) Deactivate();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                RectTransform rect = ReplaceTransform();
                return rect;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in require.Types)
                    if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            if (activeInHierarchy) component.Wake();
            return component;
        }

        RectTransform ReplaceTransform()
        {
            RectTransform rect = ownTransform as RectTransform;
            if (rect != null) return rect;
            rect = new RectTransform();
            rect.TakePlaceOf(ownTransform);
            components[components.IndexOf(ownTransform)] = rect;
            rect.owner = this;
            ownTransform = rect;
            return rect;
        }

        void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        internal void Detach(Component component) { components.Remove(component); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy && go.inScene) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Components on inactive objects are returned here too, while Unity's GetComponentInParent
        /// returns components only from active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null); }

        /// <summary>
        /// A message that no behaviour defines is dropped silently here, while Unity by default
        /// logs an error when there is no receiver. Inactive objects also get the message here,
        /// which Unity does not send them.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour) ((MonoBehaviour)c).CallMessage(methodName, value);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                GameObject root = sceneObjects.FirstOrDefault(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy);
                Transform found = root == null ? null : parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
            }
            return sceneObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined simply matches nothing here, while Unity throws for a tag
            // missing from its tag list.
            return sceneObjects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name, transform.GetType(), false);
            map[this] = clone;
            clone.tag = tag;
            clone.layer = layer;
            clone.active = active;
            clone.transform.CopyFrom(transform);
            map[transform] = clone.transform;
            foreach (Component c in components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.name = c.name;
                if (c is Behaviour) ((Behaviour)copy).enabledField = ((Behaviour)c).enabledField;
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in transform.children)
                child.gameObject.CloneHierarchy(map).transform.SetParent(clone.transform, false);
            return clone;
        }

        /// Puts an object made outside the scene (or its copy) into the scene, waking what is active.
        internal void EnterScene()
        {
            foreach (Transform t in transform.SelfAndDescendants())
            {
                if (t.gameObject.inScene) continue;
                t.gameObject.inScene = true;
                sceneObjects.Add(t.gameObject);
            }
            if (activeInHierarchy) Activate();
        }

        internal void Activate()
        {
            foreach (Component c in components.ToArray())
                if (!c.destroyed) c.Wake();
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.Deactivate();
            foreach (Component c in components.ToArray())
                if (!c.destroyed) c.Sleep();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            // As the engine does, every behaviour hears OnDestroy while its siblings still stand.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray()) b.Destroying();
            foreach (Component c in components.ToArray()) c.Dispose();
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
            inScene = false;
            sceneObjects.Remove(this);
        }
    }
}
