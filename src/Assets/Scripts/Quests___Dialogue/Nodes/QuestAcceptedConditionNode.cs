/*
 * A condition node that takes the positive branch when the player's QuestManager reports quest as
 * accepted; an unset quest logs a warning and takes the negative branch.
 */
using System;
using Mirror;

[Serializable]
[DialogueEditorSearchable("Quest Accepted Condition","Quest")]
public class QuestAcceptedConditionNode : ConditionNode
{
    public QuestData quest;
    protected override bool GetShouldFollowPositiveNode(NetworkIdentity player)
    {
        if (quest == null)
        {
            UnityEngine.Debug.LogWarning("Quest Accepted Condition Node has no quest set.");
            return false;
        }
        var qm = player.GetComponent<QuestManager>();
        return qm.IsQuestAccepted(quest.questId);
    }
}
