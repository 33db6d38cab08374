using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Attribute to supply user-friendly argument names to chat command parameters.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
public class CommandParameterAttribute : Attribute
{
    public string DisplayName { get; }

    public CommandParameterAttribute(string displayName)
    {
        DisplayName = displayName;
    }
}
