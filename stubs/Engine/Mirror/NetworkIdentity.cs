// Stand-in for Mirror's NetworkIdentity (Mirror): a networked object's id, ownership and observers, and the SyncVar hook check. Written from the project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Mirror;

[DisallowMultipleComponent]
public sealed class NetworkIdentity : MonoBehaviour
{
    sealed class SyncVars
    {
        public FieldInfo[] fields;
        public MethodInfo[] hooks;
    }

    static readonly Dictionary<Type, SyncVars> syncVarCache = new Dictionary<Type, SyncVars>();

    public readonly Dictionary<int, NetworkConnectionToClient> observers = new Dictionary<int, NetworkConnectionToClient>();
    readonly Dictionary<NetworkBehaviour, object[]> lastValues = new Dictionary<NetworkBehaviour, object[]>();
    NetworkBehaviour[] behaviours = new NetworkBehaviour[0];
    internal bool clientStarted;
    internal bool localPlayerStarted;

    public uint netId { get; internal set; }
    public ulong sceneId { get; internal set; }
    public bool isServer { get; internal set; }
    /// <summary>
    /// Needs isServer, so an object counts as a client object only in host mode; Mirror sets
    /// isClient on every client the object is spawned on, host or remote.
    /// </summary>
    public bool isClient => isServer && NetworkClient.active;
    // Stays true while a destroyed local player's other components run their OnDestroy, as in Mirror.
    public bool isLocalPlayer => ReferenceEquals(NetworkClient.localPlayer, this) || destroyedAsLocalPlayer;
    internal bool destroyedAsLocalPlayer;
    public bool isOwned => connectionToClient != null && connectionToClient.isLocal;
    public NetworkConnectionToClient connectionToClient { get; internal set; }
    public NetworkConnection connectionToServer => isClient ? NetworkClient.connection : null;

    // SyncVar values are first taken when the object wakes (a clone: its prefab's values), or at spawn for behaviours
    // added later; so, as in host mode, values set before spawning or while unspawned fire their hooks too.
    void Awake() => OnSpawn();

    internal void OnSpawn()
    {
        var list = new List<NetworkBehaviour>();
        foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>(true))
        {
            if (b.netIdentity == this)
            {
                list.Add(b);
            }
        }
        behaviours = list.ToArray();
        foreach (NetworkBehaviour b in behaviours)
        {
            SyncVars info = Info(b.GetType());
            if (info.fields.Length > 0 && !lastValues.ContainsKey(b))
            {
                lastValues[b] = Array.ConvertAll(info.fields, f => f.GetValue(b));
            }
        }
    }

    internal void ForEach(Action<NetworkBehaviour> call)
    {
        foreach (NetworkBehaviour b in behaviours)
        {
            try
            {
                call(b);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal void StartClientSide()
    {
        if (!clientStarted)
        {
            clientStarted = true;
            ForEach(b => b.OnStartClient());
        }
        if (isLocalPlayer && !localPlayerStarted && isServer)
        {
            localPlayerStarted = true;
            ForEach(b => b.OnStartLocalPlayer());
        }
    }

    internal void StopClientSide()
    {
        if (clientStarted)
        {
            clientStarted = false;
            localPlayerStarted = false;
            ForEach(b => b.OnStopClient());
        }
    }

    // Each network tick: call the hook of every [SyncVar] whose value changed since the last tick.
    internal void CheckSyncVars()
    {
        // Here a hook fires on the tick after its value is seen to change (compared by Equals, or
        // by Unity object equality). Mirror's weaved setter calls a host's hook at once, inside
        // the assignment.
        foreach (KeyValuePair<NetworkBehaviour, object[]> entry in new List<KeyValuePair<NetworkBehaviour, object[]>>(lastValues))
        {
            NetworkBehaviour b = entry.Key;
            if (b == null || !isServer)
            {
                continue;
            }
            SyncVars info = Info(b.GetType());
            object[] last = entry.Value;
            for (int i = 0; i < info.fields.Length; i++)
            {
                object now = info.fields[i].GetValue(b);
                if (Same(last[i], now))
                {
                    continue;
                }
                object old = last[i];
                last[i] = now;
                if (info.hooks[i] != null)
                {
                    try
                    {
                        info.hooks[i].Invoke(b, new[] { old, now });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }
    }

    static bool Same(object a, object b)
    {
        if (a is UnityEngine.Object || b is UnityEngine.Object)
        {
            return a as UnityEngine.Object == b as UnityEngine.Object;
        }
        return Equals(a, b);
    }

    static SyncVars Info(Type type)
    {
        if (syncVarCache.TryGetValue(type, out SyncVars info))
        {
            return info;
        }
        var fields = new List<FieldInfo>();
        var hooks = new List<MethodInfo>();
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(all))
            {
                SyncVarAttribute attr = f.GetCustomAttribute<SyncVarAttribute>();
                if (attr == null)
                {
                    continue;
                }
                fields.Add(f);
                hooks.Add(string.IsNullOrEmpty(attr.hook) ? null : FindHook(type, attr.hook));
            }
        }
        return syncVarCache[type] = new SyncVars { fields = fields.ToArray(), hooks = hooks.ToArray() };
    }

    static MethodInfo FindHook(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name == name && m.GetParameters().Length == 2)
                {
                    return m;
                }
            }
        }
        // A missing hook only logs at run time, and the field then syncs with no hook; Mirror's
        // weaver rejects such a hook when the project builds.
        Debug.LogError($"SyncVar hook '{name}' not found on {type.Name} (it takes the old and the new value).");
        return null;
    }

    void OnDestroy() => NetworkServer.OnIdentityDestroyed(this);
}
