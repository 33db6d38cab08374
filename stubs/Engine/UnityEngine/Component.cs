// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity): lifecycle messages by reflection, coroutines, Invoke. Written from the project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject gameObjectField;

    public GameObject gameObject => gameObjectField;
    public Transform transform => gameObjectField?.transformField;

    public string tag
    {
        get => gameObjectField.tag;
        set => gameObjectField.tag = value;
    }

    internal override string GetName() => gameObjectField != null ? gameObjectField.name : base.GetName();

    internal override void SetName(string value)
    {
        if (gameObjectField != null)
        {
            gameObjectField.name = value;
        }
        else
        {
            base.SetName(value);
        }
    }

    public T GetComponent<T>() => gameObjectField.GetComponent<T>();
    public Component GetComponent(Type type) => gameObjectField.GetComponent(type);
    public bool TryGetComponent<T>(out T component) => gameObjectField.TryGetComponent(out component);
    public T[] GetComponents<T>() => gameObjectField.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObjectField.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>(bool includeInactive = false) => gameObjectField.GetComponentInParent<T>(includeInactive);
    public bool CompareTag(string t) => gameObjectField.CompareTag(t);
    public void SendMessage(string methodName) => gameObjectField.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => gameObjectField.SendMessage(methodName, value);
    public void SendMessage(string methodName, SendMessageOptions options) => gameObjectField.SendMessage(methodName, null, options);
    public void SendMessage(string methodName, object value, SendMessageOptions options) =>
        gameObjectField.SendMessage(methodName, value, options);

    internal void DestroyComponent()
    {
        if (this is Transform)
        {
            Debug.LogError("Destroying the Transform of a GameObject is not allowed; destroy the GameObject instead.");
            return;
        }
        if (this is MonoBehaviour mb)
        {
            mb.Shutdown(false);
            mb.Shutdown(true);
        }
        isDestroyed = true;
        gameObjectField.components.Remove(this);
    }
}

public class Behaviour : Component
{
    internal bool enabledField = true;

    public bool enabled
    {
        get => enabledField;
        set
        {
            if (enabledField != value)
            {
                enabledField = value;
                Refresh();
            }
        }
    }

    public bool isActiveAndEnabled => IsRunning;

    internal bool IsRunning => enabledField && !isDestroyed && gameObjectField != null && gameObjectField.activeInHierarchy && gameObjectField.IsLive;

    internal virtual void Refresh()
    {
    }
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken;
    internal bool enableCalled;
    internal bool started;

    // Awake once the object is live and active, then OnEnable/OnDisable as the running state changes.
    internal override void Refresh()
    {
        bool live = !isDestroyed && gameObjectField.IsLive && gameObjectField.activeInHierarchy;
        if (live && !awoken)
        {
            awoken = true;
            EngineLoop.Register(this);
            Messages.Call(this, "Awake", null, false);
            if (isDestroyed)
            {
                return;
            }
        }
        bool run = live && enabledField;
        if (run && !enableCalled)
        {
            enableCalled = true;
            Messages.Call(this, "OnEnable", null, false);
        }
        else if (!run && enableCalled)
        {
            enableCalled = false;
            Messages.Call(this, "OnDisable", null, false);
        }
        if (!live)
        {
            StopAllCoroutines();
        }
    }

    internal void Shutdown(bool destroy)
    {
        if (!destroy)
        {
            if (enableCalled)
            {
                enableCalled = false;
                Messages.Call(this, "OnDisable", null, false);
            }
            return;
        }
        StopAllCoroutines();
        CancelInvoke();
        if (awoken && !isDestroyed)
        {
            Messages.Call(this, "OnDestroy", null, false);
        }
    }

    // ---- coroutines ----
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null)
        {
            throw new NullReferenceException("routine is null");
        }
        if (!gameObjectField.activeInHierarchy || !gameObjectField.IsLive)
        {
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine);
        EngineLoop.coroutines.Add(c);
        c.Advance();
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine != null)
        {
            routine.done = true;
        }
    }

    public void StopCoroutine(IEnumerator routine)
    {
        foreach (Coroutine c in EngineLoop.coroutines)
        {
            if (c.owner == this && c.root == routine)
            {
                c.done = true;
            }
        }
    }

    public void StopAllCoroutines()
    {
        foreach (Coroutine c in EngineLoop.coroutines)
        {
            if (c.owner == this)
            {
                c.done = true;
            }
        }
    }

    // ---- Invoke ----
    public void Invoke(string methodName, float time) => EngineLoop.invokes.Add(new EngineLoop.Invocation(this, methodName, time, -1));

    /// <summary>
    /// A repeatRate of zero or less behaves like a single Invoke, because the loop only reschedules
    /// when the rate is above zero. Unity instead throws when the repeat rate is that small.
    /// </summary>
    public void InvokeRepeating(string methodName, float time, float repeatRate) =>
        EngineLoop.invokes.Add(new EngineLoop.Invocation(this, methodName, time, repeatRate));

    public void CancelInvoke() => EngineLoop.invokes.RemoveAll(i => i.owner == this);
    public void CancelInvoke(string methodName) => EngineLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
}

// Finds and calls Unity messages by name on any access level, logging exceptions like Unity does.
internal static class Messages
{
    static readonly Dictionary<(Type, string, Type), MethodInfo> cache = new Dictionary<(Type, string, Type), MethodInfo>();

    public static MethodInfo Find(Type type, string name, Type argType)
    {
        var key = (type, name, argType);
        if (cache.TryGetValue(key, out MethodInfo found))
        {
            return found;
        }
        MethodInfo none = null;
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != name || m.IsGenericMethodDefinition)
                {
                    continue;
                }
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    none ??= m;
                }
                else if (ps.Length == 1 && argType != null && (ps[0].ParameterType.IsAssignableFrom(argType) || (argType == typeof(void) && !ps[0].ParameterType.IsValueType)))
                {
                    found = m;
                    break;
                }
            }
        }
        found ??= none;
        cache[key] = found;
        return found;
    }

    // Returns true when the target had such a method.
    public static bool Call(MonoBehaviour target, string name, object arg, bool hasArg)
    {
        MethodInfo m = Find(target.GetType(), name, hasArg ? (arg?.GetType() ?? typeof(void)) : null);
        if (m == null)
        {
            return false;
        }
        object result = Run(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
        if (result is IEnumerator routine && target.gameObjectField.activeInHierarchy)
        {
            target.StartCoroutine(routine);
        }
        return true;
    }

    public static void CallAsset(Object target, string name)
    {
        MethodInfo m = Find(target.GetType(), name, null);
        if (m != null)
        {
            Run(target, m, null);
        }
    }

    public static object Run(object target, MethodInfo m, object[] args)
    {
        try
        {
            return m.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException ?? e);
            return null;
        }
    }
}
