// Stand-in for UnityEngine.GameObject (Unity): components, activation, tags, scenes, SendMessage. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal readonly Transform transformField;
    internal SceneData sceneData;
    internal bool isPrefabAsset;
    bool active = true;
    string tagField = "Untagged";

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name) : this(name, true)
    {
    }

    public GameObject(string name, params Type[] components) : this(name, true)
    {
        foreach (Type t in components)
        {
            AddComponent(t);
        }
    }

    internal GameObject(string name, bool placeInScene)
    {
        this.name = name;
        transformField = new Transform();
        AttachRaw(transformField);
        if (placeInScene)
        {
            SceneManager.AddRoot(this, SceneManager.CreationScene);
        }
    }

    public GameObject gameObject => this;
    public Transform transform => transformField;
    /// <summary>
    /// Any int is stored here. Unity logs an error for a layer outside 0 to 31.
    /// </summary>
    public int layer { get; set; }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transformField.parent == null || transformField.parent.gameObject.activeInHierarchy);
    public Scene scene => new Scene(RootObject.sceneData);

    public string tag
    {
        get => tagField;
        // Any non-empty string is accepted, and FindGameObjectsWithTag only compares strings. In
        // Unity, both the setter and FindGameObjectsWithTag throw for a tag that is not defined in
        // the project's tag list.
        set => tagField = string.IsNullOrEmpty(value) ? "Untagged" : value;
    }

    internal GameObject RootObject => transformField.root.gameObject;

    // Live objects belong to a scene (not prefab assets nor clones under construction) and get messages.
    internal bool IsLive => !isDestroyed && RootObject.sceneData != null;

    public bool CompareTag(string t) => tagField == t;

    public void SetActive(bool value)
    {
        if (active != value)
        {
            active = value;
            RefreshTree();
        }
    }

    internal void SetActiveRaw(bool value) => active = value;

    internal void RefreshTree()
    {
        foreach (Component c in components.ToArray())
        {
            if (c is Behaviour b && !b.isDestroyed)
            {
                b.Refresh();
            }
        }
        foreach (Transform child in transformField.children.ToArray())
        {
            child.gameObject.RefreshTree();
        }
    }

    internal void AttachRaw(Component c)
    {
        c.gameObjectField = this;
        components.Add(c);
    }

    // ---- components ----
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
        {
            Debug.LogError($"AddComponent: cannot add {type.Name}");
            return null;
        }
        if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
        {
            Debug.LogWarning($"{type.Name} cannot be added twice to {name}");
            return null;
        }
        foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
        {
            foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
            {
                if (t != null && GetComponent(t) == null)
                {
                    AddComponent(t);
                }
            }
        }
        var c = (Component)Activator.CreateInstance(type, true);
        AttachRaw(c);
        if (c is Behaviour b)
        {
            b.Refresh();
        }
        return c;
    }

    public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

    public Component GetComponent(Type type)
    {
        foreach (Component c in components)
        {
            if (type.IsInstanceOfType(c) && !c.isDestroyed)
            {
                return c;
            }
        }
        return null;
    }

    public bool TryGetComponent<T>(out T component)
    {
        component = GetComponent<T>();
        return component != null;
    }

    public T[] GetComponents<T>()
    {
        var list = new List<T>();
        Collect(list, false, false, true);
        return list.ToArray();
    }

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(list, true, includeInactive, false);
        return list.Count > 0 ? list[0] : default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(list, true, includeInactive, false);
        return list.ToArray();
    }

    public T GetComponentInParent<T>(bool includeInactive = false)
    {
        for (Transform t = transformField; t != null; t = t.parent)
        {
            if (includeInactive || t.gameObject.activeInHierarchy)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
        }
        return default;
    }

    void Collect<T>(List<T> list, bool children, bool includeInactive, bool self)
    {
        if (!self && !includeInactive && !activeInHierarchy)
        {
            return;
        }
        foreach (Component c in components)
        {
            if (c is T t && !c.isDestroyed)
            {
                list.Add(t);
            }
        }
        if (children)
        {
            foreach (Transform child in transformField.children)
            {
                child.gameObject.Collect(list, true, includeInactive, false);
            }
        }
    }

    // ---- messages ----
    public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
    public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

    // Calls the method (private too) on every running MonoBehaviour of this object.
    public void SendMessage(string methodName, object value, SendMessageOptions options)
    {
        bool received = false;
        if (IsLive && activeInHierarchy)
        {
            foreach (Component c in components.ToArray())
            {
                // Only enabled behaviours get the message here, because IsRunning includes
                // enabled. Unity also delivers SendMessage to disabled MonoBehaviours on an active
                // object.
                if (c is MonoBehaviour mb && mb.IsRunning)
                {
                    received |= Messages.Call(mb, methodName, value, true);
                }
            }
        }
        if (!received && options == SendMessageOptions.RequireReceiver)
        {
            Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    // ---- statics ----
    public static GameObject[] FindGameObjectsWithTag(string tag)
    {
        var list = new List<GameObject>();
        foreach (GameObject go in SceneManager.AllLiveObjects())
        {
            if (go.tagField == tag && go.activeInHierarchy)
            {
                list.Add(go);
            }
        }
        return list.ToArray();
    }

    internal void DestroyTree()
    {
        var all = new List<GameObject>();
        Gather(all);
        foreach (GameObject go in all)
        {
            foreach (Component c in go.components.ToArray())
            {
                (c as MonoBehaviour)?.Shutdown(false);
            }
        }
        foreach (GameObject go in all)
        {
            foreach (Component c in go.components.ToArray())
            {
                (c as MonoBehaviour)?.Shutdown(true);
                c.isDestroyed = true;
            }
        }
        foreach (GameObject go in all)
        {
            go.isDestroyed = true;
        }
        Transform parent = transformField.parent;
        if (parent != null)
        {
            parent.children.Remove(transformField);
        }
        else
        {
            SceneManager.RemoveRoot(this);
        }
    }

    void Gather(List<GameObject> all)
    {
        all.Add(this);
        foreach (Transform child in transformField.children)
        {
            child.gameObject.Gather(all);
        }
    }
}

public enum SendMessageOptions
{
    RequireReceiver,
    DontRequireReceiver
}
