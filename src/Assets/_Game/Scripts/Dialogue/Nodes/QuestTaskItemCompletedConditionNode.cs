/*
 * Condition node that follows the positive node when the player's QuestManager reports the given
 * task of the quest as completed.
 */
using Mirror;
using UnityEngine;

namespace Decay.Dialogue
{
    [System.Serializable]
    [DialogueEditorSearchable("Quest Task Item Completed Condition", "Quest")]
    public class QuestTaskItemCompletedConditionNode : ConditionNode
    {
        public string taskId;
        public QuestData quest;

        protected override bool GetShouldFollowPositiveNode(NetworkIdentity player)
        {
            // If the quest is missing or taskId is blank, it logs a warning and does not follow
            // the positive node.
            if (quest == null || string.IsNullOrWhiteSpace(taskId))
            {
                Debug.LogWarning("Quest Task Item Condition Completed Node has no quest and/or taskId set.");
                return false;
            }

            return player.GetComponent<QuestManager>().IsQuestTaskCompleted(quest.questId, taskId);
        }
    }
}
