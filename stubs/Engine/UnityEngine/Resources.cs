// Stand-in for UnityEngine.Resources (Unity): JSON assets beside the assembly and host-registered prefabs. Written from the project's callers.
//
// Asset files live under AppContext.BaseDirectory + "Resources/" (src/Assets/Resources is copied there).
// One file = one asset: "<resource path>.json", e.g. Resources/Skills/Slash.json is Resources.Load("Skills/Slash").
// The file is one JSON object holding the asset's Unity-serialized fields (public, [SerializeField],
// [SerializeReference]) by their C# names:
//
//   {
//     "$type": "SkillData",                  // class name (short or full); optional when Load<T> names a concrete class
//     "name": "Slash",                       // optional: the asset's name (default: the file name)
//     "cooldown": 1.5, "kind": "Physical",   // numbers, strings, bools; enums by name or number
//     "icon": "Icons/Slash",                 // asset-typed field (ScriptableObject, GameObject, Sprite, AudioClip,
//                                            //   TextAsset, VisualTreeAsset...): a resource path, loaded with that field's type
//     "behavior": { "$type": "StrengthBuffSkill", "amount": 5 },   // [SerializeReference]: "$type" names the class
//     "offset": { "x": 1, "y": 0.5 },        // structs (Vector2, Color...) as objects of their fields, or [1, 0.5]
//     "tags": ["a", "b"], "drops": [ { "item": "Items/Potion", "chance": 0.5 } ],  // arrays and lists
//     "targetLayers": 256                    // LayerMask as its bit mask
//   }
//
// "//" comments are allowed; a key naming no serialized field logs a warning. A nested object for an
// asset-typed field is an inline asset (its "$type" optional). ScriptableObjects get Awake and OnEnable
// once their fields are filled. Sprites and audio clips are blank placeholders named after the path's last part.
// Other types that have a public static LoadFromFile(string fullPath) (VisualTreeAsset, StyleSheet) get the
// file with that base name and any extension (".uxml", ".uss"). TextAsset reads any file's text.
// Loading the same path again returns the same object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine;

public static class Resources
{
    static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
    static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

    static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

    // Host-facing. A prefab asset: in no scene, gets no messages; Instantiate makes live clones.
    // Build children by creating them, parenting them under the prefab, then adding their components.
    public static GameObject NewPrefab(string path)
    {
        var go = new GameObject(Path.GetFileName(path), false) { isPrefabAsset = true };
        prefabs[Normalize(path)] = go;
        return go;
    }

    // Host-facing: turns a built object into a prefab asset (taken out of its scene).
    public static void RegisterPrefab(string path, GameObject prefab)
    {
        if (!prefab.isPrefabAsset)
        {
            prefab.transform.SetParent(null, false);
            SceneManagement.SceneManager.RemoveRoot(prefab);
            prefab.isPrefabAsset = true;
            prefab.RefreshTree();
        }
        prefabs[Normalize(path)] = prefab;
    }

    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    public static Object Load(string path, Type type)
    {
        path = Normalize(path);
        if (prefabs.TryGetValue(path, out GameObject prefab))
        {
            return type.IsInstanceOfType(prefab) ? prefab : null;
        }
        if ((cache.TryGetValue(path, out Object found) || cache.TryGetValue(path + "|" + type.Name, out found)) && found)
        {
            return type.IsInstanceOfType(found) ? found : null;
        }
        string file = Path.Combine(Root, path);
        string name = Path.GetFileName(path);
        if (File.Exists(file + ".json") && type != typeof(TextAsset))
        {
            Object read = ReadAsset(path, file + ".json", type);
            return type.IsInstanceOfType(read) ? read : null;
        }
        string dir = Path.GetDirectoryName(file);
        string any = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
        MethodInfo fromFile = type.GetMethod("LoadFromFile", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
        Object asset = type == typeof(Sprite) ? Sprite.Placeholder(name)
            : type == typeof(AudioClip) ? new AudioClip()
            : any == null ? null
            : type == typeof(TextAsset) ? new TextAsset(File.ReadAllText(any))
            : (Object)fromFile?.Invoke(null, new object[] { any });
        if (asset != null)
        {
            asset.name = name;
            cache[path + "|" + type.Name] = asset;
        }
        return asset;
    }

    // Every JSON asset of that type in the folder and its subfolders, and the registered prefabs there.
    public static T[] LoadAll<T>(string path) where T : Object
    {
        path = Normalize(path);
        string prefix = path.Length == 0 ? "" : path + "/";
        var result = prefabs.Where(kv => kv.Key.StartsWith(prefix)).Select(kv => kv.Value).OfType<T>().ToList();
        string dir = Path.Combine(Root, path);
        if (Directory.Exists(dir))
        {
            foreach (string f in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                if (Load(rel.Substring(0, rel.Length - 5), typeof(T)) is T asset)
                {
                    result.Add(asset);
                }
            }
        }
        return result.ToArray();
    }

    internal static void ResetAll()
    {
        prefabs.Clear();
        cache.Clear();
    }

    static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

    // ---- JSON reading, by Unity's serialization rules ----
    static Object ReadAsset(string path, string file, Type expected)
    {
        JObject json;
        try
        {
            json = JObject.Parse(File.ReadAllText(file));
        }
        catch (Exception e)
        {
            Debug.LogError($"Resources: {path}.json is not valid JSON: {e.Message}");
            return null;
        }
        Type type = TypeOf(json, expected);
        if (type == null || !typeof(Object).IsAssignableFrom(type))
        {
            Debug.LogError($"Resources: {path}.json names no asset class (\"$type\")");
            return null;
        }
        var asset = (Object)Activator.CreateInstance(type, true);
        asset.name = Path.GetFileName(path);
        cache[path] = asset;
        Fill(asset, json, path);
        return asset;
    }

    static Type TypeOf(JObject json, Type expected)
    {
        string name = (string)json["$type"];
        if (name == null)
        {
            return expected.IsAbstract || expected == typeof(Object) ? null : expected;
        }
        lock (typeCache)
        {
            if (!typeCache.TryGetValue(name, out Type type))
            {
                IEnumerable<Type> all = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types);
                type = typeCache[name] = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name);
                if (type == null)
                {
                    Debug.LogError($"Resources: unknown class \"{name}\"");
                }
            }
            return type;
        }
    }

    static IEnumerable<Type> Types(Assembly a)
    {
        try
        {
            return a.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null);
        }
    }

    static void Fill(object target, JObject json, string where)
    {
        FieldInfo[] fields = Cloner.SerializedFields(target.GetType());
        foreach (JProperty p in json.Properties())
        {
            if (p.Name == "$type" || (p.Name == "name" && target is Object))
            {
                if (p.Name == "name")
                {
                    ((Object)target).name = (string)p.Value;
                }
                continue;
            }
            FieldInfo f = fields.FirstOrDefault(x => x.Name == p.Name) ?? fields.FirstOrDefault(x => string.Equals(x.Name, p.Name, StringComparison.OrdinalIgnoreCase));
            if (f == null)
            {
                Debug.LogWarning($"Resources: {where}: {target.GetType().Name} has no serialized field \"{p.Name}\"");
                continue;
            }
            try
            {
                f.SetValue(target, Read(p.Value, f.FieldType, where));
            }
            catch (Exception e)
            {
                Debug.LogError($"Resources: {where}: field \"{p.Name}\": {e.Message}");
            }
        }
        if (target is ScriptableObject so)
        {
            Messages.CallAsset(so, "Awake");
            Messages.CallAsset(so, "OnEnable");
        }
    }

    static object Read(JToken token, Type type, string where)
    {
        if (token.Type == JTokenType.Null)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        if (typeof(Object).IsAssignableFrom(type) && token is JValue)
        {
            Object asset = Load((string)token, type);
            if (asset == null)
            {
                Debug.LogWarning($"Resources: {where}: no {type.Name} at \"{token}\"");
            }
            return asset;
        }
        if (type.IsEnum)
        {
            return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
        }
        if (type == typeof(LayerMask) && token.Type == JTokenType.Integer)
        {
            return (LayerMask)(int)token;
        }
        if (type.IsPrimitive || type == typeof(string))
        {
            return token.ToObject(type);
        }
        bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        if (type.IsArray || isList)
        {
            Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
            foreach (JToken item in token)
            {
                list.Add(Read(item, element, where));
            }
            if (!type.IsArray)
            {
                return list;
            }
            Array array = Array.CreateInstance(element, list.Count);
            list.CopyTo(array, 0);
            return array;
        }
        if (type.IsValueType && token is JArray values)
        {
            object box = Activator.CreateInstance(type);
            FieldInfo[] fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            for (int i = 0; i < values.Count && i < fs.Length; i++)
            {
                fs[i].SetValue(box, values[i].ToObject(fs[i].FieldType));
            }
            return box;
        }
        Type actual = (token["$type"] != null ? TypeOf((JObject)token, type) : type) ?? type;
        object value = typeof(Object).IsAssignableFrom(actual) ? Activator.CreateInstance(actual, true) : new Cloner().NewInstance(actual);
        Fill(value, (JObject)token, where);
        return value;
    }
}
