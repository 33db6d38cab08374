/*
 * Maps command names to static methods marked with ChatCommandAttribute. On the first
 * ExecuteCommand call, it runs the static constructors of every type in the assembly that has such
 * methods. A line is split into words, each word is converted to the type of the matching method
 * parameter, and the method is invoked with the caller as its first argument. Problems go back to
 * the caller as red system messages through its ChatMessaging component.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mirror;
using UnityEngine;

/// <summary>
/// Holds the static [ChatCommand] methods by name and runs them from chat lines starting with '/'.
/// </summary>
public static class ChatCommandRegistry
{
    /// <summary>
    /// Keyed by ChatCommandAttribute.Name with case-sensitive lookup; a later method with the same
    /// name replaces the earlier one.
    /// </summary>
    private static readonly Dictionary<string, MethodInfo> commands = new();
    private static bool allRegistered = false;

    public static void RegisterCommandsFrom(Type type)
    {
        // Non-public static methods are included, so commands need not be public.
        foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
        {
            var attribute = method.GetCustomAttribute<ChatCommandAttribute>();
            if (attribute != null)
                commands[attribute.Name] = method;
        }
    }

    /// <summary>
    /// Runs a chat line "/name arg1 arg2 ..." as a command of the caller, or tells the caller what is wrong with it.
    /// </summary>
    public static void ExecuteCommand(NetworkBehaviour caller, string line)
    {
        // The classes register their commands in their static constructors, which run only when the class is first touched
        if (!allRegistered)
        {
            foreach (var type in typeof(ChatCommandRegistry).Assembly.GetTypes())
            {
                if (type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Any(m => m.IsDefined(typeof(ChatCommandAttribute))))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            // Set only after the scan, so the constructors run on the first command and not on
            // later ones.
            allRegistered = true;
        }

        var chat = caller.GetComponent<ChatMessaging>();
        // Substring(1) drops the '/', and RemoveEmptyEntries treats runs of spaces as one, so "/tp
        // 3 4" gives tp, 3, 4; a bare "/" gives no words.
        var words = line.Substring(1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || !commands.TryGetValue(words[0], out var method))
        {
            chat.SendSystemError($"Unknown command: {line}");
            return;
        }

        var parameters = method.GetParameters();
        // When the last parameter is a string, the split is redone with a limit of
        // parameters.Length, so the last word keeps the rest of the line: for (caller, int,
        // string), "/say 2 hello there" gives say, 2, "hello there".
        if (parameters[^1].ParameterType == typeof(string))
            words = line.Substring(1).Split(' ', parameters.Length, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var args = new object[parameters.Length];
        // The caller fills parameter 0 while word 0 is the command name, so word i lines up with
        // parameter i.
        args[0] = caller;
        for (int i = 1; i < parameters.Length; i++)
        {
            // Too few words: optional parameters take their defaults, and a missing required one
            // ends with a usage line; extra words beyond the parameters are ignored.
            if (i >= words.Length)
            {
                if (!parameters[i].IsOptional)
                {
                    chat.SendSystemError($"Missing {ParameterName(parameters[i])}. Usage: {Usage(words[0], parameters)}");
                    return;
                }
                args[i] = parameters[i].DefaultValue;
                continue;
            }
            try
            {
                // float uses NumberStyles.Float, and other types go through Convert.ChangeType;
                // both use the invariant culture.
                args[i] = parameters[i].ParameterType == typeof(float)
                    ? float.Parse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture)
                    : Convert.ChangeType(words[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                // Only format and overflow errors are reported this way; other conversion
                // exceptions are not caught here.
                chat.SendSystemError($"Invalid {ParameterName(parameters[i])}: {words[i]}. Usage: {Usage(words[0], parameters)}");
                return;
            }
        }

        Debug.Log($"[Chat] Command /{words[0]} by {caller.name}");
        method.Invoke(null, args);
    }

    private static string ParameterName(ParameterInfo parameter)
    {
        var name = parameter.GetCustomAttribute<CommandParameterAttribute>()?.DisplayName ?? parameter.Name;
        // Uses the CommandParameterAttribute display name when present; optional parameters show
        // as [name], required ones as <name>.
        return parameter.IsOptional ? $"[{name}]" : $"<{name}>";
    }

    private static string Usage(string name, ParameterInfo[] parameters)
    {
        // Skips the caller parameter: for (caller, int x, float y = 1) the result is "/name <x>
        // [y]".
        return "/" + name + string.Concat(parameters.Skip(1).Select(p => " " + ParameterName(p)));
    }
}
