/*
 * Stores flags in a string-keyed dictionary, with short wrappers to set, look up and check them.
 * The typed getters return a flag only when its stored FlagType matches the one asked for.
 */
using System.Collections.Generic;

public class CharacterFlags : Dictionary<string, FlagValue>
{
    // Explicit setter
    public void Set(string key, FlagValue value)
    {
        // The indexer adds a new key or overwrites an existing one, so Set never throws for a
        // duplicate key.
        this[key] = value;
    }

    // Explicit getter
    public bool TryGet(string key, out FlagValue value)
    {
        return TryGetValue(key, out value);
    }

    // Check existence
    public bool Has(string key)
    {
        return ContainsKey(key);
    }

    // Typed getters (safe casting)
    public bool GetBool(string key)
    {
        // Types are not converted: an Int flag read with GetBool gives false, the same result as a
        // missing key.
        if (TryGetValue(key, out var flag) && flag.Type == FlagValue.FlagType.Bool)
            return (bool)flag.Value;
        return false;
    }

    public int GetInt(string key)
    {
        if (TryGetValue(key, out var flag) && flag.Type == FlagValue.FlagType.Int)
            return (int)flag.Value;
        return 0;
    }

    public float GetFloat(string key)
    {
        if (TryGetValue(key, out var flag) && flag.Type == FlagValue.FlagType.Float)
            return (float)flag.Value;
        return 0f;
    }

    public string GetString(string key)
    {
        if (TryGetValue(key, out var flag) && flag.Type == FlagValue.FlagType.String)
            return (string)flag.Value;
        return null;
    }
}
