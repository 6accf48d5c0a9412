// Stand-in for Stan's Assets' Singleton<T> (SA.Pattern and SA.Common.Pattern): the one instance of a manager
// behaviour, found in the scene or else created on its own kept GameObject. Both namespaces give the same instance.
using UnityEngine;

namespace SA.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get { return SingletonLookup<T>.Get(); } }
    }
}

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Instance { get { return SingletonLookup<T>.Get(); } }
    }
}

namespace SA
{
    internal static class SingletonLookup<T> where T : MonoBehaviour
    {
        static T instance;

        // A destroyed instance compares equal to null, so a new scene gets a new one.
        internal static T Get()
        {
            if (instance == null)
            {
                instance = Object.FindObjectOfType<T>();
                if (instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    Object.DontDestroyOnLoad(go);
                    instance = go.AddComponent<T>();
                }
            }
            return instance;
        }
    }
}
