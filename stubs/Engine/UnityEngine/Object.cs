// Stand-in for UnityEngine.Object (Unity): identity, destroyed-equals-null, Instantiate (hierarchy clone), Destroy, Find. Written from the project's callers.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
    static int lastId;
    readonly int instanceId = System.Threading.Interlocked.Increment(ref lastId);
    string objectName = "";
    internal bool isDestroyed;

    public string name
    {
        get => GetName();
        set => SetName(value);
    }

    internal virtual string GetName() => objectName;
    internal virtual void SetName(string value) => objectName = value ?? "";

    public int GetInstanceID() => instanceId;

    public override string ToString() => $"{name} ({GetType().FullName})";
    public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
    public override int GetHashCode() => instanceId;

    static bool Alive(Object o) => o is not null && !o.isDestroyed;

    public static bool operator ==(Object a, Object b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }
        if (a is null || b is null)
        {
            return !Alive(a) && !Alive(b);
        }
        return false;
    }

    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => Alive(o);

    // ---- Instantiate ----
    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
        (T)Clone(original, parent, instantiateInWorldSpace, null, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
        (T)Clone(original, null, true, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
        (T)Clone(original, parent, true, position, rotation);

    static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
    {
        if (!Alive(original))
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        var cloner = new Cloner();
        GameObject source = original as GameObject ?? (original as Component)?.gameObject;
        if (source == null)
        {
            Object copy = (Object)cloner.NewInstance(original.GetType());
            cloner.Map[original] = copy;
            cloner.CopyFields(original, copy);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        GameObject clone = cloner.CloneTree(source);
        clone.name = source.name + "(Clone)";
        cloner.CopyAllFields();
        Transform t = clone.transform;
        if (position.HasValue)
        {
            t.SetLocalRaw(position.Value, rotation.Value, t.localScale);
            if (parent != null)
            {
                t.SetParent(parent, true);
            }
        }
        else if (parent != null)
        {
            t.SetParent(parent, worldStays);
        }
        if (parent == null)
        {
            SceneManager.AddRoot(clone, SceneManager.CreationScene);
        }
        clone.RefreshTree();
        return (Object)cloner.Map[original];
    }

    // ---- Destroy ----
    public static void Destroy(Object obj, float t = 0)
    {
        if (Alive(obj))
        {
            EngineLoop.QueueDestroy(obj, t);
        }
    }

    internal static void DestroyNow(Object obj)
    {
        if (!Alive(obj))
        {
            return;
        }
        if (obj is GameObject go)
        {
            go.DestroyTree();
        }
        else if (obj is Component c)
        {
            c.DestroyComponent();
        }
        else
        {
            obj.isDestroyed = true;
        }
    }

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null)
        {
            // Moves the root of the target's hierarchy, so a child target carries its whole tree
            // along. Unity's DontDestroyOnLoad works only for root objects and warns about others.
            SceneManager.MoveToDontDestroy(go.transform.root.gameObject);
        }
    }

    // ---- Find ----
    public static T[] FindObjectsOfType<T>() where T : Object => FindAll<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => First<T>();
    public static T FindFirstObjectByType<T>() where T : Object => First<T>();

    static T First<T>() where T : Object
    {
        List<T> all = FindAll<T>();
        return all.Count > 0 ? all[0] : null;
    }

    internal static List<T> FindAll<T>() where T : Object
    {
        var result = new List<T>();
        foreach (GameObject go in SceneManager.AllLiveObjects())
        {
            if (!go.activeInHierarchy)
            {
                continue;
            }
            if (go is T g)
            {
                result.Add(g);
            }
            foreach (Component c in go.components)
            {
                if (c is T tc && Alive(c))
                {
                    result.Add(tc);
                }
            }
        }
        return result;
    }
}
