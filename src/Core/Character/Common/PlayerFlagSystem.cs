using System;
using Mirror;
using UnityEngine;

/// <summary>
/// Handles character flags for a player, allowing to set, remove, and sync flags across the network.
/// This class is NetworkBehaviour, so flags are synchronized across the network.
/// </summary>
public class PlayerFlagSystem : NetworkBehaviour
{
    // Register flag chat commands declared in this class
    static PlayerFlagSystem()
    {
        // A static constructor runs once, before the type is first used, so the commands register
        // on first access to PlayerFlagSystem.
        ChatCommandRegistry.RegisterCommandsFrom(type: typeof(PlayerFlagSystem));
    }

    /// <summary>
    /// readonly fixes only the reference; the flags inside stay mutable.
    /// </summary>
    [HideInInspector]
    /// Accessor for flags of this player.
    /// Only server can change flags of a player via this struct
    public readonly CharacterFlags Flags = new();

    /// Event triggered when a flag is changed, passing the key and the new value.
    public Action<string, FlagValue> OnFlagChanged { get; internal set; }

    /// Event triggered when any player's flag is changed, passing the key of the flag, the PlayerFlagSystem instance, and the flag value.
    public static Action<string, PlayerFlagSystem, FlagValue> OnGlobalFlagChanged { get; internal set; }

    /// <summary>
    /// Limits the copy from authentication data to a single run per instance.
    /// </summary>
    private bool isInitialized = false;

    /// <summary>
    /// Initializes the PlayerFlagSystem, synchronizing existing flags from the authentication data to Flags struct.
    /// This method is called when the NetworkBehaviour starts on the server.
    /// It ensures that all previously set flags are transferred to Flags struct.
    /// Executed on server only.
    /// </summary>
    public override void OnStartServer()
    {
        if (isInitialized) { return; }

        // authenticationData must be an AuthenticatedPlayer; any other type throws
        // InvalidCastException.
        foreach (var flag in ((AuthenticatedPlayer)connectionToClient.authenticationData).GetFlags()
        )
        {
            Flags.Set(flag.Key, flag.Value);
        }

        isInitialized = true;
    }

    /// <summary>
    /// Sets a character flag to a new value. If the flag already exists, it will be overwritten.
    /// Server only.
    /// </summary>
    /// <param name="key">Name of the flag.</param>
    /// <param name="flagValue">New setting of the flag.</param>
    public void SetFlag(string key, FlagValue flagValue)
    {
        // Both the local copy and the connection's authentication data are updated before the
        // events fire, so listeners read the new value.
        Flags.Set(key, flagValue);

        ((AuthenticatedPlayer)connectionToClient.authenticationData).SetFlag(key, flagValue);

        OnFlagChanged?.Invoke(key, flagValue);
        // The event is static, so one subscription hears flag changes from every player.
        OnGlobalFlagChanged?.Invoke(key, this, flagValue);
    }

    /// <summary>
    /// Sets a character flag to a new value. If the flag already exists, it will be overwritten.
    /// The generic type is used to determine the type of the flag value.
    /// Server only.
    /// </summary>
    /// <param name="key">Name of the flag.</param>
    /// <param name="value">New setting of the flag.</param>
    public void SetFlag<T>(string key, T value) => SetFlag(key, FlagValue.From(value));

    /// <summary>
    /// Removes a character flag, if it exists.
    /// Server only.
    /// </summary>
    /// <param name="key">Name of the flag to reset to default value.</param>
    public void RemoveFlag(string key)
    {
        Flags.Remove(key);

        ((AuthenticatedPlayer)connectionToClient.authenticationData).RemoveFlag(key);

        // Listeners get null as the value when a flag is removed.
        OnFlagChanged?.Invoke(key, null);
        OnGlobalFlagChanged?.Invoke(key, this, null);
    }

    /// <summary>
    /// Attempts to fetch the value of a specified flag.
    /// </summary>
    /// <param name="key">Name of the flag</param>
    /// <param name="value">Value of the flag</param>
    /// <returns>True if the flag exists, False otherwise.</returns>
    public bool TryGetFlag<T>(string key, out T value)
    {
        if (Flags.TryGet(key, out var flagValue))
        {
            value = flagValue.Get<T>();
            return true;
        }

        // A missing flag gives default(T) and false; GetFlag returns its fallback only in this
        // case.
        value = default;
        return false;
    }

    /// <summary>
    /// Attempts to fetch the value of a flag or defaults to a specified value.
    /// </summary>
    /// <param name="key">flag name</param>
    /// <param name="defaultValue">value to return if flag does not exist</param>
    /// <returns>Flag value if it exists, else default value</returns>
    public T GetFlag<T>(string key, T defaultValue) => TryGetFlag(key, out T value) ? value : defaultValue;

#region Chat commands

    /// <summary>
    /// Sets a character flag to a new value. If the flag already exists, it will be overwritten.
    /// Server only.
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    /// <param name="flagValue">New setting of the flag</param>
    private static void SetFlagCommand<T>(NetworkBehaviour caller, string flagKey, T flagValue)
    {
        // T comes from the chat overload that parsed the argument, so each command stores its own
        // value type.
        if (!caller.TryGetComponent<PlayerFlagSystem>(out var flagSystem))
        {
            Debug.LogError("PlayerFlagSystem not found on caller.");
            return;
        }
        // The named argument value matches only the generic SetFlag<T>, since the other overload
        // names its parameter flagValue.
        flagSystem.SetFlag(key: flagKey, value: flagValue);

        caller.GetComponent<ChatMessaging>().SendSystemMessage($"Set flag {flagKey} to {flagValue}");
    }

    /// <summary>
    /// Gets a character flag value
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    private static void GetFlagCommand<T>(NetworkBehaviour caller, string flagKey)
    {
        if (!caller.TryGetComponent<PlayerFlagSystem>(out var flagSystem))
        {
            caller.GetComponent<ChatMessaging>().SendSystemError("PlayerFlagSystem not found on caller.");
            return;
        }
        // T must match how the flag reads back; the type reported below comes from the stored
        // flag, not from T.
        if (!flagSystem.TryGetFlag(flagKey, out T value))
        {
            caller.GetComponent<ChatMessaging>().SendSystemError($"Flag {flagKey} not found");
            return;
        }
        var flagType = flagSystem.Flags[flagKey].Type;
        // Enum.GetName gives null for a value outside FlagType, which is shown as "Unknown".
        var typeName = Enum.GetName(typeof(FlagValue.FlagType), flagType) ?? "Unknown";
        // A null value prints as "null" rather than as an empty piece.
        var valueString = value?.ToString() ?? "null";
        caller.GetComponent<ChatMessaging>().SendSystemMessage(new()
        {
            new ChatPiece("Flag ", Color.white),
            new ChatPiece(flagKey, Color.cyan),
            new ChatPiece(" has value ", Color.white),
            new ChatPiece(valueString, Color.cyan),
            new ChatPiece(" (type: ", Color.white),
            new ChatPiece(typeName, Color.cyan),
            new ChatPiece(")", Color.white)
        });

    }

    /// <summary>
    /// Sets a character string flag to the specified string
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    /// <param name="flagValue">Value of the flag</param>
    [ChatCommand("setflagstring", "Sets a character flag to the specified string")]
    public static void SetFlagString(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey, [CommandParameter("flag_value")] string flagValue)
    => SetFlagCommand(caller, flagKey, flagValue);

    /// <summary>
    /// Sets a character int flag to the specified int
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    /// <param name="flagValue">Value of the flag</param>
    [ChatCommand("setflagint", "Sets a character flag to the specified int")]
    public static void SetFlagInt(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey, [CommandParameter("flag_value")] int flagValue)
    => SetFlagCommand(caller, flagKey, flagValue);

    /// <summary>
    /// Sets a character bool flag to the specified bool
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    /// <param name="flagValue">Value of the flag</param>
    [ChatCommand("setflagbool", "Sets a character flag to the specified bool")]
    public static void SetFlagBool(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey, [CommandParameter("flag_value")] bool flagValue)
    => SetFlagCommand(caller, flagKey, flagValue);

    /// <summary>
    /// Sets a character float flag to the specified float
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    /// <param name="flagValue">Value of the flag</param>
    [ChatCommand("setflagfloat", "Sets a character flag to the specified float")]
    public static void SetFlagFloat(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey, [CommandParameter("flag_value")] float flagValue)
    => SetFlagCommand(caller, flagKey, flagValue);


    /// <summary>
    /// Gets a character string flag value
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    [ChatCommand("getflagstring", "Gets a character flag value")]
    public static void GetFlagString(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey)
    => GetFlagCommand<string>(caller, flagKey);

    /// <summary>
    /// Gets a character int flag value
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    [ChatCommand("getflagint", "Gets a character flag value")]
    public static void GetFlagInt(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey)
    => GetFlagCommand<int>(caller, flagKey);

    /// <summary>
    /// Gets a character bool flag value
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    [ChatCommand("getflagbool", "Gets a character flag value")]
    public static void GetFlagBool(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey)
    => GetFlagCommand<bool>(caller, flagKey);

    /// <summary>
    /// Gets a character float flag value
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    [ChatCommand("getflagfloat", "Gets a character flag value")]
    public static void GetFlagFloat(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey)
    => GetFlagCommand<float>(caller, flagKey);

    /// <summary>
    /// Removes a character flag
    /// </summary>
    /// <param name="caller">Invoker of the command</param>
    /// <param name="flagKey">Name of the flag</param>
    [ChatCommand("removeflag", "Removes a character flag")]
    public static void RemoveFlag(NetworkBehaviour caller, [CommandParameter("flag_key")] string flagKey)
    {
        // This is the static command overload of RemoveFlag. The call below binds to the instance
        // method through the named argument key.
        if (!caller.TryGetComponent<PlayerFlagSystem>(out var flagSystem))
        {
            Debug.LogError("PlayerFlagSystem not found on caller.");
            return;
        }
        flagSystem.RemoveFlag(key: flagKey);

        caller.GetComponent<ChatMessaging>().SendSystemMessage($"Removed flag {flagKey}");
    }

#endregion Chat commands
}
