// Stand-in for the scene wiring the engine does from its scene files: there are no scenes here, so
// this fills a behaviour's null serialized fields of engine types (GameObject, Transform, Text,
// Image, Sprite, ...) with blank placeholder objects, children of the behaviour's GameObject, and
// its null serialized arrays, lists and [Serializable] classes with empty or default ones.
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class SceneWiring
    {
        /// Fills the null serialized fields of engine types of the behaviour.
        public static void Fill(Component behaviour)
        {
            foreach (FieldInfo field in Object.InstanceFields(behaviour.GetType()))
            {
                if (!Object.IsSerialized(field) || field.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                object value = field.GetValue(behaviour);
                if (value is Object ? (Object)value != null : value != null) continue;
                object placeholder = Placeholder(field.FieldType, field.Name, behaviour.transform);
                if (placeholder != null) field.SetValue(behaviour, placeholder);
            }
        }

        /// A data asset the scene gives a behaviour: the file Data/Scene/[behaviour type].[field].*
        /// beside the program, where one is shipped; else a blank text.
        static TextAsset SceneData(MonoBehaviour[] owners, string field)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Data", "Scene");
            foreach (MonoBehaviour owner in owners)
            {
                string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder, owner.GetType().Name + "." + field + ".*") : new string[0];
                if (files.Length > 0) return new TextAsset(File.ReadAllText(files[0])) { name = field };
            }
            return new TextAsset { name = field };
        }

        static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && type.Namespace != null && type.Namespace.StartsWith("UnityEngine");
        }

        static object Placeholder(Type type, string name, Transform parent)
        {
            // As the engine's serializer does, a serialized array, list or [Serializable] class is
            // never null: it is empty, or holds the class's defaults.
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (!typeof(Object).IsAssignableFrom(type))
                return (typeof(IList).IsAssignableFrom(type) || type.IsDefined(typeof(SerializableAttribute), false))
                    && type.IsClass && !type.IsAbstract && type != typeof(object) && type.GetConstructor(Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type) : null;
            if (!IsEngineType(type) || type.IsAbstract) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent, false);
                if (type == typeof(GameObject)) return go;
                if (type == typeof(Transform)) return go.transform;
                if (typeof(UI.Selectable).IsAssignableFrom(type)) go.AddComponent<UI.Image>();
                return go.GetComponent(type) ?? go.AddComponent(type);
            }
            if (type == typeof(TextAsset)) return SceneData(parent.GetComponents<MonoBehaviour>(), name);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
