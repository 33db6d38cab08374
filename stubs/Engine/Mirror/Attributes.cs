// Stand-in for Mirror's attributes (Mirror): markers only; with no weaver, commands and RPCs run their bodies directly. Written from the project's callers.
using System;

namespace Mirror;

// The network tick calls the hook (old, new) when a spawned behaviour's field changed since the last tick.
[AttributeUsage(AttributeTargets.Field)]
public sealed class SyncVarAttribute : Attribute
{
    public string hook;
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class CommandAttribute : Attribute
{
    public bool requiresAuthority = true;
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class ClientRpcAttribute : Attribute
{
    public bool includeOwner = true;
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class TargetRpcAttribute : Attribute
{
}

// In host mode both sides are active, so these guards never skip anything.
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public sealed class ServerAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public sealed class ServerCallbackAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public sealed class ClientAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
public sealed class ClientCallbackAttribute : Attribute
{
}

// Marks a string field that holds a scene path (an inspector hint in Unity).
[AttributeUsage(AttributeTargets.Field)]
public sealed class SceneAttribute : Attribute
{
}
