using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Marks a static method as a chat command, called by its name after a '/'.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class ChatCommandAttribute : Attribute
{
    /// <summary>
    /// Text the player types after '/' to run the command.
    /// </summary>
    public string Name { get; }

    public string Description { get; }

    public ChatCommandAttribute(string name, string description)
    {
        Name = name;
        Description = description;
    }
}

/// <summary>
/// Attribute to supply user-friendly argument names to chat command parameters.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
public class CommandParameterAttribute : Attribute
{
    /// <summary>
    /// User-facing name for this parameter, used instead of its C# name.
    /// </summary>
    public string DisplayName { get; }

    public CommandParameterAttribute(string displayName)
    {
        DisplayName = displayName;
    }
}
