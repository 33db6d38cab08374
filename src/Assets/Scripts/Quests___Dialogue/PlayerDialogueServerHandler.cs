using System;
using Mirror;

public class PlayerDialogueServerHandler : NetworkBehaviour
{
    [Command]
    public void CmdRequestStartDialogue(NetworkIdentity npc) => throw new NotImplementedException();

    [Command]
    public void CmdRequestNextNode(NetworkIdentity npc, int? choiceIndex) => throw new NotImplementedException();

    public DialogueNode GetDialogueNode(string id) => throw new NotImplementedException();

    public NetworkIdentity GetCurrentNpcIdentity() => throw new NotImplementedException();

    public void StartDialogue(NetworkIdentity npc, DialogueData dialogue) => throw new NotImplementedException();
}
