using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// Sends a player's chat lines and commands to the server, and chat and system messages to the players' chat.
/// </summary>
public class ChatMessaging : NetworkBehaviour
{
    [Command]
    public void CmdSendChatMessage(string message)
    {
        if (message.StartsWith("/"))
        {
            ChatCommandRegistry.ExecuteCommand(this, message);
            return;
        }

        var characterName = GetComponent<PlayerCustomization>().characterName;
        Debug.Log($"[Chat] {characterName}: {message}");
        RpcReceiveChatMessage(characterName, message);
    }

    [ClientRpc]
    private void RpcReceiveChatMessage(string characterName, string message)
    {
        ChatUI.Instance.AddChatLine(new List<ChatPiece>
        {
            new ChatPiece(characterName + ": ", Color.cyan),
            new ChatPiece(message, null)
        });
    }

    /// Sends a system message to this player's chat only.
    [Server]
    public void SendSystemMessage(string text, Color? color = null)
    {
        SendSystemMessage(new List<ChatPiece> { new ChatPiece(text, color ?? Color.white) });
    }

    [Server]
    public void SendSystemMessage(List<ChatPiece> pieces)
    {
        TargetReceiveSystemMessage(connectionToClient, pieces);
    }

    [Server]
    public void SendSystemError(string text)
    {
        SendSystemMessage(text, Color.red);
    }

    [TargetRpc]
    private void TargetReceiveSystemMessage(NetworkConnection target, List<ChatPiece> pieces)
    {
        ChatUI.Instance.AddChatLine(pieces);
    }
}
