// Stand-in for Unity's assets (UnityEngine): ScriptableObject, TextAsset, Texture, Sprite, Material
// and the like. There is no art here: an asset is a blank placeholder that keeps its values.
// Resources.Load gives a TextAsset from a file under the output's Data/Resources folder where one is
// shipped, and a blank placeholder of the asked type for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public class TextAsset : Object
    {
        readonly string content = "";

        public TextAsset() { }
        public TextAsset(string text) { content = text ?? ""; }

        public string text { get { return content; } }
        public override string ToString() { return content; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The texture, rect and pivot are ignored in this stub, while Unity's sprite shows
            // that region of the texture around the pivot.
            return new Sprite();
        }
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        // The shader properties the game sets, by name (floats, colours, textures, texture offsets).
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Material source)
        {
            shader = source.shader; color = source.color; mainTexture = source.mainTexture;
            properties = new Dictionary<string, object>(source.properties);
        }
        public Material() { }

        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;

        public void SetFloat(string name, float value) { properties[name] = value; }
        public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public void SetTextureOffset(string name, Vector2 value) { properties[name + "_ST"] = value; }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string folder = Path.Combine(AppContext.BaseDirectory, "Data", "Resources", Path.GetDirectoryName(path) ?? "");
                string file = Directory.Exists(folder)
                    ? Directory.GetFiles(folder, name + ".*").FirstOrDefault()
                    : null;
                if (file != null) return new TextAsset(File.ReadAllText(file)) { name = name };
                if (type == typeof(TextAsset)) return null;
            }
            // When no asset exists at the path, this stub still gives a new blank object of the
            // asked type, while Unity's Resources.Load returns null.
            if (type == typeof(GameObject) || type == typeof(Object)) return GameObject.CreateAsset(name);
            if (typeof(Component).IsAssignableFrom(type)) return GameObject.CreateAsset(name).AddComponent(type);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

    }
}
