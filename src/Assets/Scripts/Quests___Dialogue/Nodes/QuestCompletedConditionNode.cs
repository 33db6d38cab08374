/*
 * A condition node that takes the positive branch when the player's QuestManager reports quest as
 * completed; an unset quest logs a warning and takes the negative branch.
 */
using System;
using Mirror;
using UnityEngine;

[Serializable]
[DialogueEditorSearchable("Quest Completed Condition","Quest")]
public class QuestCompletedConditionNode : ConditionNode
{
    public QuestData quest;
    protected override bool GetShouldFollowPositiveNode(NetworkIdentity player)
    {
        if (quest == null)
        {
            Debug.LogWarning("Quest Accepted Condition Node has no quest set.");
            return false;
        }
        var qm = player.GetComponent<QuestManager>();
        return qm.IsQuestCompleted(quest.questId);
    }
}
