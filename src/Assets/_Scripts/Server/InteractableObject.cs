/*
 * Lets the local player interact with an object while standing inside its 2D trigger. Entering or
 * leaving the trigger flips a flag. The Interact action then sends CmdInteract for this object
 * through the local player's PlayerInteractServerHandler.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;

public class InteractableObject : NetworkBehaviour
{
    /// <summary>
    /// SerializeReference lets the list hold subclasses of the abstract InteractionNode, such as
    /// ReactionNode.
    /// </summary>
    [SerializeReference] public List<InteractionNode> nodes = new();

    /// <summary>
    /// Only the local player's collider changes this, as both trigger handlers check isLocalPlayer.
    /// </summary>
    private bool playerInRange;
    InputAction interactAction;

    public override void OnStartClient()
    {
        // Every instance subscribes to the same action, so one press reaches all of them and the
        // range flag picks which ones act.
        interactAction = InputSystem.actions.FindAction("Interact");
        interactAction.performed += InteractAction_performed;
    }

    private void InteractAction_performed(InputAction.CallbackContext context)
    {
        if (!playerInRange || UIGroupManager.Instance.IsAnyFocussed(out _))
            return; // Only the local player in range, when no other UI is focussed

        NetworkClient.localPlayer.GetComponent<PlayerInteractServerHandler>().CmdInteract(this);
    }

    void OnDestroy()
    {
        if (interactAction != null)
        {
            interactAction.performed -= InteractAction_performed;
            interactAction = null;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.TryGetComponent(out NetworkIdentity identity) && identity.isLocalPlayer)
        {
            playerInRange = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.TryGetComponent(out NetworkIdentity identity) && identity.isLocalPlayer)
        {
            playerInRange = false;
        }
    }
}
