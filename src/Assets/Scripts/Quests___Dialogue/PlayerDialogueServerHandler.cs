/*
 * Runs a player's dialogue on the server. It holds the current NPC, dialogue and node for that
 * player. Starting requires an NPC with NPCInteraction within 3 units. EnterNode walks the nodes
 * until one's OnEnter asks to be shown, then sends that node id to the owning client only. A null
 * node id tells the client the dialogue is over.
 */
using Mirror;
using UnityEngine;

public class PlayerDialogueServerHandler : NetworkBehaviour
{
    NetworkIdentity currentNpc;
    DialogueData currentDialogue;
    DialogueNode currentNode;

    [Command]
    public void CmdRequestStartDialogue(NetworkIdentity npc)
    {
        var interaction = npc != null ? npc.GetComponent<NPCInteraction>() : null;
        // Three world units is the largest distance allowed between the player and the NPC.
        if (interaction == null || Vector3.Distance(transform.position, npc.transform.position) > 3)
        {
            Debug.LogWarning($"Player {name} cannot start a dialogue with {npc?.name}");
            return;
        }
        StartDialogue(npc, interaction.GetDialogueForPlayer(GetComponent<QuestManager>()));
    }

    [Command]
    public void CmdRequestNextNode(NetworkIdentity npc, int? choiceIndex)
    {
        // The request must name the NPC this player is already talking to, and a node must be
        // showing.
        if (currentNode == null || npc != currentNpc)
        {
            Debug.LogWarning($"Player {name} is not in a dialogue with {npc?.name}");
            return;
        }
        string nextNodeId = null;
        if (currentNode is ChoiceNode choiceNode)
        {
            // With two choices, only 0 and 1 are accepted, and a null index on a choice node is
            // rejected.
            if (choiceIndex == null || choiceIndex < 0 || choiceIndex >= choiceNode.choices.Count)
            {
                Debug.LogWarning($"Invalid choice {choiceIndex} for node {currentNode.id}");
                return;
            }
            nextNodeId = choiceNode.choices[choiceIndex.Value].nextNodeId;
        }
        else if (currentNode is IHaveSingleNextNode singleNextNode)
        {
            nextNodeId = singleNextNode.GetNextNodeId();
        }
        // A null next id finds no node unless one has a null id, and EnterNode(null) ends the
        // dialogue.
        EnterNode(GetDialogueNode(nextNodeId));
    }

    public DialogueNode GetDialogueNode(string id)
    {
        return currentDialogue.nodes.Find(n => n.id == id);
    }

    public NetworkIdentity GetCurrentNpcIdentity()
    {
        return currentNpc;
    }

    [Server]
    public void StartDialogue(NetworkIdentity npc, DialogueData dialogue)
    {
        currentNpc = npc;
        currentDialogue = dialogue;
        EnterNode(GetDialogueNode(dialogue.entryNodeId));
    }

    [Server]
    private void EnterNode(DialogueNode node)
    {
        // A node whose OnEnter returns false is passed through: the override node is used if
        // given, else its single next node, else nothing, which ends the dialogue.
        while (node != null)
        {
            if (node.OnEnter(netIdentity, out var overrideNextNode))
            {
                currentNode = node;
                RpcDisplayNode(connectionToClient, currentNpc, currentDialogue.dialogueId, node.id);
                return;
            }
            // Such a node returns without changing currentNode or sending anything to the client.
            if (node is IHaveNoOutput)
            {
                return; // The node has handed over by itself
            }
            node = overrideNextNode ?? (node is IHaveSingleNextNode singleNextNode ? GetDialogueNode(singleNextNode.GetNextNodeId()) : null);
        }
        // Clearing the node makes later CmdRequestNextNode calls be rejected until a new dialogue
        // starts.
        currentNode = null;
        RpcDisplayNode(connectionToClient, currentNpc, currentDialogue.dialogueId, null);
    }

    [TargetRpc]
    private void RpcDisplayNode(NetworkConnection target, NetworkIdentity npc, string dialogueId, string nodeId)
    {
        DialogueManager.Instance.DisplayNode(npc, dialogueId, nodeId);
    }
}
