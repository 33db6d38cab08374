/*
 * Dialogue node with no output that, on entry, starts targetDialogue through the player's dialogue
 * handler, using the NPC identity the handler currently holds.
 */
using Mirror;
using UnityEngine;

namespace Decay.Dialogue
{
    [System.Serializable]
    [DialogueEditorSearchable("Start Dialogue", "Dialogue")]
    public class StartDialogueNode: DialogueNode, IHaveNoOutput
    {
        public DialogueData targetDialogue;

        public override bool OnEnter(NetworkIdentity player, out DialogueNode overrideNextNode)
        {
            // Without a target it only logs a warning and starts nothing.
            if (targetDialogue == null)
            {
                Debug.LogWarning("Start Dialogue Node has no target dialogue set.");
                overrideNextNode = null;
                return false;
            }

            PlayerDialogueServerHandler playerHandler = player.GetComponent<PlayerDialogueServerHandler>();
            NetworkIdentity npcIdentity = playerHandler.GetCurrentNpcIdentity();
            playerHandler.StartDialogue(npcIdentity, targetDialogue);

            overrideNextNode = null;
            return false;
        }

        public override string GetText()
        { 
            return null;
        }
    }
}
