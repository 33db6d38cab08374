/*
 * Hides this networked object from a client whose selected character holds flagKey with a value
 * equal to flagValue. Each global flag change from PlayerFlagSystem asks Mirror's interest
 * management to rebuild this object's observers. ShouldBeObserver returns the per-connection
 * answer, where true keeps the object visible.
 */
using Mirror;
using UnityEngine;


public class HideForConnectionFlagCondition : NetworkBehaviour
{
    [Tooltip("The condition to check for the flag value. If the condition is met, the object will be hidden (default is shown).")]
    public string flagKey;
    [Tooltip("If a player's flag matches this value, this Game Object wont be visible to them anymore.")]
    public FlagValue flagValue;

    void Awake()
    {
        PlayerFlagSystem.OnGlobalFlagChanged += OnGlobalFlagChanged;
    }

    private void OnDestroy()
    {
        PlayerFlagSystem.OnGlobalFlagChanged -= OnGlobalFlagChanged;
    }

    private void OnGlobalFlagChanged(string flagKey, PlayerFlagSystem playerFlagSystem, FlagValue flagValue)
    {
        // Only skips the rebuild when the key differs and the new value is non-null, so any change
        // reported with a null value rebuilds too.
        if (flagKey != this.flagKey && flagValue != null) return;
        NetworkServer.aoi.Rebuild(netIdentity, false);
    }

    internal bool ShouldBeObserver(NetworkConnectionToClient conn)
    {
        var player = conn.authenticationData as AuthenticatedPlayer;
        var character = player.selectedCharacter;
        if (character.Flags.TryGetValue(flagKey, out var val))
        {
            // A null flagValue makes this false, hiding the object from every character that has
            // the key at all; a character without the key always sees it.
            return flagValue != val && flagValue != null;
        }
        return true;
    }
}
