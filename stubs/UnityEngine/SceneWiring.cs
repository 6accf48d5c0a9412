// Stand-in for the scene wiring the engine does from its scene files: there are no scenes here, so
// this fills a behaviour's null serialized fields of engine types (GameObject, Transform, Text,
// Image, Sprite, ...) with blank placeholder objects, children of the behaviour's GameObject, and
// its null serialized arrays, lists and [Serializable] classes with empty or default ones. A field
// whose value the scene holds as data is read from the file Data/Scene/[behaviour type].[field].json
// beside the program, where one is shipped.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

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
                string data = SceneDataFile(behaviour.GetType(), field.Name);
                if (data != null && field.FieldType != typeof(TextAsset))
                {
                    using (JsonDocument json = JsonDocument.Parse(File.ReadAllText(data)))
                        field.SetValue(behaviour, FromJson(json.RootElement, field.FieldType, field.Name, behaviour.transform));
                    continue;
                }
                object value = field.GetValue(behaviour);
                if (value is Object ? (Object)value != null : value != null) continue;
                object placeholder = Placeholder(field.FieldType, field.Name, behaviour.transform);
                if (placeholder != null) field.SetValue(behaviour, placeholder);
            }
        }

        static readonly string SceneDataFolder = Path.Combine(AppContext.BaseDirectory, "Data", "Scene");
        static readonly string[] SceneDataFiles = Directory.Exists(SceneDataFolder) ? Directory.GetFiles(SceneDataFolder) : new string[0];

        static string SceneDataFile(Type owner, string field)
        {
            return SceneDataFiles.FirstOrDefault(f => Path.GetFileName(f).StartsWith(owner.Name + "." + field + ".", StringComparison.Ordinal));
        }

        /// A data asset the scene gives a behaviour: the file Data/Scene/[behaviour type].[field].*
        /// beside the program, where one is shipped; else a blank text.
        static TextAsset SceneData(MonoBehaviour[] owners, string field)
        {
            foreach (MonoBehaviour owner in owners)
            {
                string file = SceneDataFile(owner.GetType(), field);
                if (file != null) return new TextAsset(File.ReadAllText(file)) { name = field };
            }
            return new TextAsset { name = field };
        }

        /// A serialized value as the scene holds it: numbers, texts, enums by name, arrays and
        /// lists, and the serialized fields of structs, [Serializable] classes and data assets; a
        /// reference to an engine object (a clip, a sprite, ...) is a blank placeholder of that name,
        /// one to a game component the one on the scene's object of that name.
        static object FromJson(JsonElement json, Type type, string name, Transform parent)
        {
            if (json.ValueKind == JsonValueKind.Null) return null;
            if (type == typeof(string)) return json.GetString();
            if (type == typeof(bool)) return json.GetBoolean();
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.Number ? Enum.ToObject(type, json.GetInt32()) : Enum.Parse(type, json.GetString());
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(json.GetDouble(), type);
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), json.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in json.EnumerateArray()) array.SetValue(FromJson(item, type.GetElementType(), name, parent), i++);
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in json.EnumerateArray()) list.Add(FromJson(item, type.GetGenericArguments()[0], name, parent));
                return list;
            }
            if (typeof(Component).IsAssignableFrom(type) && !IsEngineType(type))
                return GameObject.sceneObjects.Where(g => g.name == json.GetString()).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
            if (typeof(Object).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type))
                return Placeholder(type, json.GetString(), parent);
            object value = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
            foreach (JsonProperty property in json.EnumerateObject())
            {
                FieldInfo field = Object.InstanceFields(type).First(f => f.Name == property.Name && Object.IsSerialized(f));
                field.SetValue(value, FromJson(property.Value, field.FieldType, property.Name, parent));
            }
            return value;
        }

        static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && type.Namespace != null && (type.Namespace.StartsWith("UnityEngine") || type.Namespace == "TMPro");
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
