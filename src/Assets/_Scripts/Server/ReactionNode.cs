using System;
using System.Collections;
using Mirror;

/// <summary>
/// Waits for the player's reaction for its time; too late cancels the chain.
/// </summary>
[Serializable]
public class ReactionNode : InteractionNode
{
    public float time = 2f;

    public override IEnumerator Execute(NetworkIdentity player, InteractionNodeResult result)
    {
        return player.GetComponent<PlayerInteractServerHandler>().ServerWaitForReaction(time, result);
    }
}
