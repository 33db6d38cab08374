// Stand-in for Unity's serialized-field copy (Unity): what Instantiate copies, by Unity's serialization rules. Written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

// Copies the fields Unity serializes: public non-readonly, [SerializeField], [SerializeReference]; not [NonSerialized].
// Engine stand-in types also copy the backing fields of their public get/set auto-properties.
internal sealed class Cloner
{
    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
    public readonly Dictionary<object, object> Map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
    readonly List<(Component from, Component to)> pairs = new List<(Component, Component)>();

    public GameObject CloneTree(GameObject src)
    {
        var go = new GameObject(src.name, false);
        go.SetActiveRaw(src.activeSelf);
        go.layer = src.layer;
        go.tag = src.tag;
        Map[src] = go;
        Map[src.transform] = go.transform;
        go.transform.SetLocalRaw(src.transform.localPosition, src.transform.localRotation, src.transform.localScale);
        foreach (Component c in src.components)
        {
            if (c is Transform || c.isDestroyed)
            {
                continue;
            }
            var n = (Component)NewInstance(c.GetType());
            go.AttachRaw(n);
            Map[c] = n;
            pairs.Add((c, n));
        }
        foreach (Transform child in src.transform.children)
        {
            CloneTree(child.gameObject).transform.AttachChildRaw(go.transform);
        }
        return go;
    }

    public void CopyAllFields()
    {
        foreach (var (from, to) in pairs)
        {
            CopyFields(from, to);
            if (from is Behaviour b)
            {
                ((Behaviour)to).enabledField = b.enabledField;
            }
        }
    }

    public object NewInstance(Type t) =>
        t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true)
            : RuntimeHelpers.GetUninitializedObject(t);

    public void CopyFields(object from, object to)
    {
        foreach (FieldInfo f in SerializedFields(from.GetType()))
        {
            f.SetValue(to, CopyValue(f.GetValue(from)));
        }
    }

    object CopyValue(object v)
    {
        if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum)
        {
            return v;
        }
        if (Map.TryGetValue(v, out object mapped))
        {
            return mapped;
        }
        if (v is Object)
        {
            return v;
        }
        Type t = v.GetType();
        if (t.IsValueType)
        {
            if (t.Assembly == typeof(Object).Assembly || t.Namespace?.StartsWith("System") == true)
            {
                return v;
            }
            object box = RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, box);
            return box;
        }
        if (v is Array a)
        {
            Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
            Map[v] = copy;
            for (int i = 0; i < a.Length; i++)
            {
                copy.SetValue(CopyValue(a.GetValue(i)), i);
            }
            return copy;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(t);
            Map[v] = list;
            foreach (object item in (IList)v)
            {
                list.Add(CopyValue(item));
            }
            return list;
        }
        object obj = NewInstance(t);
        // Recording the copy here makes every later reference to the same plain object resolve to
        // one shared copy, and it lets cycles end. Without [SerializeReference], Unity serializes
        // such objects inline, so shared references come back there as separate copies.
        Map[v] = obj;
        CopyFields(v, obj);
        return obj;
    }

    internal static FieldInfo[] SerializedFields(Type type)
    {
        lock (fieldCache)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached))
            {
                return cached;
            }
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                    {
                        continue;
                    }
                    bool byRef = f.IsDefined(typeof(SerializeReference));
                    bool marked = f.IsPublic || byRef || f.IsDefined(typeof(SerializeField)) || IsEngineAutoProperty(f);
                    if (marked && Serializable(f.FieldType, byRef))
                    {
                        list.Add(f);
                    }
                }
            }
            return fieldCache[type] = list.ToArray();
        }
    }

    static bool IsEngineAutoProperty(FieldInfo f)
    {
        if (f.DeclaringType.Assembly != typeof(Object).Assembly || !f.Name.StartsWith("<") || !f.Name.EndsWith(">k__BackingField"))
        {
            return false;
        }
        string prop = f.Name.Substring(1, f.Name.IndexOf('>') - 1);
        PropertyInfo p = f.DeclaringType.GetProperty(prop, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        return p?.SetMethod != null && p.SetMethod.IsPublic;
    }

    internal static bool Serializable(Type t, bool byRef)
    {
        // Every struct passes here, marked or not, whereas Unity serializes a field of a custom
        // struct type only when that struct is [Serializable].
        if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t))
        {
            return true;
        }
        if (typeof(Delegate).IsAssignableFrom(t))
        {
            return false;
        }
        if (t.IsArray)
        {
            return Serializable(t.GetElementType(), byRef);
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Serializable(t.GetGenericArguments()[0], byRef);
        }
        if (byRef)
        {
            return true;
        }
        return !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false)
            && t.Namespace?.StartsWith("System") != true;
    }
}
