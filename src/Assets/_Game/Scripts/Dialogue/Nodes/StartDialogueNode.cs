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
            if (targetDialogue == null)
            {
                Debug.LogWarning("Start Dialogue Node has no target dialogue set.");
                overrideNextNode = null;
                return false;
            }

            PlayerDialogueServerHandler playerHandler = player.GetComponent<PlayerDialogueServerHandler>();
            NetworkIdentity participant1 = playerHandler.GetCurrentNpcIdentity();
            playerHandler.StartDialogue(participant1, targetDialogue);

            overrideNextNode = null;
            return false;
        }

        public override string GetText()
        { 
            return null;
        }
    }
}
