using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class ChatMessaging : NetworkBehaviour
{
    [Command]
    public void CmdSendChatMessage(string message)
    {
        throw new NotImplementedException();
    }

    public void SendSystemMessage(string text, Color? color = null) => throw new NotImplementedException();

    public void SendSystemMessage(List<ChatPiece> pieces) => throw new NotImplementedException();

    public void SendSystemError(string text) => throw new NotImplementedException();
}
