/*
 * Dialogue node that, on entry, completes its quest through the player's QuestManager if that
 * quest is accepted, and otherwise logs a warning. In both cases it sets no override node and
 * returns false.
 */
using UnityEngine;

namespace Decay.Dialogue
{
    [System.Serializable]
    [DialogueEditorSearchable("Complete Quest", "Quest")]
    public class QuestCompleteNode: QuestNode
    {
        public override bool OnEnter(Mirror.NetworkIdentity player, out DialogueNode overrideNextNode)
        {
            QuestManager questManager = player.GetComponent<QuestManager>();
            if (questManager != null && questManager.IsQuestAccepted(quest.questId))
            {
                questManager.CompleteQuest(quest.questId);
            }
            else
            {
                Debug.LogWarning($"Player {player.name} has not accepted quest {quest.questId}.");
            }
            
            overrideNextNode = null;
            return false;
        }
    }
}
