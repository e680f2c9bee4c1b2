// Stands in for UnityEngine.Resources, TextAsset and ScriptableObject: assets are read from Resources/ next to the build output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only the serialized fields get their empty values here; no Awake or OnEnable runs on
            // the new instance, unlike Unity's CreateInstance, which calls both.
            Serialized.FillDefaults(so, 0);
            return so;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text => Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF');

        public override string ToString() => text;
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> Cache = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Finds Resources/&lt;path&gt;.* (or the file named by the path itself): a TextAsset from its bytes,
        /// a ScriptableObject from the JSON of its serialized fields, other types as blank placeholders.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            var key = (path, systemTypeInstance);
            if (Cache.TryGetValue(key, out var cached))
            {
                return cached;
            }
            var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            var file = !Directory.Exists(dir) ? null : File.Exists(full) ? full
                : Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full) && !f.EndsWith(".meta"));
            if (file == null)
            {
                return null;
            }
            Object asset;
            var type = systemTypeInstance;
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                asset = ScriptableObject.CreateInstance(type);
                JsonConvert.PopulateObject(File.ReadAllText(file), asset, new JsonSerializerSettings { ContractResolver = new Serialized.Resolver() });
            }
            else if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                asset = new TextAsset(File.ReadAllBytes(file));
            }
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(GameObject) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                asset = (Object)Activator.CreateInstance(type);
            }
            else
            {
                // A GameObject request gives null here even when the file exists, unlike Unity,
                // which loads the prefab; so does any type that is abstract or has no
                // parameterless constructor.
                return null;
            }
            asset.name = Path.GetFileName(path);
            Cache[key] = asset;
            return asset;
        }
    }
}
