/*
 * Runs an object's interaction chain on the server when a client asks for it. CmdInteract checks
 * that the caller can observe the object, stops any chain it already has running, and starts a
 * coroutine that runs the object's nodes one after another, waiting for each to finish. A node can
 * stop the rest of the chain by setting ShouldCancelChain. ServerWaitForReaction is one such wait:
 * it shows the prompt on the owning client and watches the reacted flag, which only CmdReact sets.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class PlayerInteractServerHandler : NetworkBehaviour
{
    private Coroutine interactionCoroutine;

    private bool reacted = false;

    [Command]

    public void CmdInteract(InteractableObject interactableObject)
    {
        NetworkIdentity target = interactableObject.netIdentity;


        // Rejects objects that are not currently networked to this client, so it can only interact
        // with what it can see.
        if (!target.observers.ContainsValue(connectionToClient))
        {
            Debug.LogError($"Player {connectionToClient} is not observing interactable object {target.name}");
            return;
        }
        // Each player has at most one chain running, and a new interaction replaces the old one.
        if (interactionCoroutine != null)
        {
            StopCoroutine(interactionCoroutine);
            interactionCoroutine = null;
        }
        interactionCoroutine = StartCoroutine(RunInteractionChain(interactableObject.nodes));

    }

    [Server]
    private IEnumerator RunInteractionChain(List<InteractionNode> nodes)
    {
        // Iterate through nodes
        foreach (var node in nodes)
        {
            var result = new InteractionNodeResult();
            // A fresh result per node; yielding the node's enumerator waits until that node
            // completes.
            yield return node.Execute(netIdentity, result);
            if (result.ShouldCancelChain)
            {
                Debug.Log($"[Server] Interaction chain cancelled for {netIdentity.name} by node {node.GetType().Name}");
                break;
            }
        }
    }


    [TargetRpc]
    public void TargetShowReactionPrompt(NetworkConnection target)
    {
        ReactionUI.Instance.ShowPrompt();
    }

    [TargetRpc]
    public void TargetHideReactionPrompt(NetworkConnection target)
    {
        ReactionUI.Instance.HidePrompt();
    }

    [Command]
    public void CmdReact()
    {
        reacted = true;
    }

    [Server]
    public IEnumerator ServerWaitForReaction(float time, InteractionNodeResult result)
    {
        // Cleared first so that a reaction sent earlier does not count for this prompt.
        reacted = false;
        TargetShowReactionPrompt(connectionToClient);

        float t = 0f;
        while (t < time)
        {
            if (reacted)
            {
                yield break;
            }
            // Time adds up frame by frame, so with time 2 at 60 fps the loop runs about 120
            // frames.
            t += Time.deltaTime;
            yield return null;
        }
        // server tells player to hide the prompt
        TargetHideReactionPrompt(connectionToClient);
        GetComponent<ChatMessaging>().SendSystemError("Failed. Too slow to react...");
        // Makes RunInteractionChain stop after the current node.
        result.ShouldCancelChain = true;
    }
}
