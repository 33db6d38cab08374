using Mirror;

/// <summary>
/// Tells the client that its player is being moved to another scene.
/// </summary>
public struct TeleportedMessage : NetworkMessage
{
}
