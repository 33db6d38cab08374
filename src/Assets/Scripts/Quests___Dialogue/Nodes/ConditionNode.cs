/*
 * Base for branching nodes: a subclass answers a yes/no question about the player, and OnEnter
 * resolves positiveNodeId or negativeNodeId to a node through the player's
 * PlayerDialogueServerHandler.
 */
using Mirror;

public abstract class ConditionNode : DialogueNode
{
    public string positiveNodeId;
    public string negativeNodeId;
    protected abstract bool GetShouldFollowPositiveNode(NetworkIdentity player);

    public override string GetText()
    {
        // Returns null, as condition nodes have no text of their own.
        return null;
    }

    public override bool OnEnter(NetworkIdentity player, out DialogueNode overrideNextNode)
    {
        var doPositiveNode = GetShouldFollowPositiveNode(player);
        var handler = player.GetComponent<PlayerDialogueServerHandler>();
        if (doPositiveNode)
        {
            if (!string.IsNullOrEmpty(positiveNodeId))
            {
                overrideNextNode = handler.GetDialogueNode(positiveNodeId);
                return false;
            }
            else
            {
                UnityEngine.Debug.LogError("Quest completed but no completedNodeId specified.");
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(negativeNodeId))
            {
                overrideNextNode = handler.GetDialogueNode(negativeNodeId);
                return false;
            }
            else
            {
                UnityEngine.Debug.LogError("Quest not completed and no notCompletedNodeId specified.");
            }
        }
        // Reached only when the chosen branch's ID is null or empty; the error is logged and no
        // override node is given. OnEnter returns false on every path.
        overrideNextNode = null;
        return false;
    }
}
