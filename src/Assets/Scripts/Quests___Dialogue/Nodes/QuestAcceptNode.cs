/*
 * When entered, accepts the quest held in the inherited quest field, skipping players without a
 * QuestManager or who already accepted it; returns false with no override node.
 */
using System;
using Mirror;
using Decay.Dialogue;

[Serializable]
[DialogueEditorSearchable("Accept Quest","Quest")]
public class QuestAcceptNode : QuestNode
{ 
    public override bool OnEnter(NetworkIdentity player, out DialogueNode overrideNextNode)
    {
        QuestManager questManager = player.GetComponent<QuestManager>();
        if (questManager != null && !questManager.IsQuestAccepted(quest.questId))
        {
            questManager.AcceptQuest(quest.questId);
        }
        overrideNextNode = null;
        return false;
    }
}
