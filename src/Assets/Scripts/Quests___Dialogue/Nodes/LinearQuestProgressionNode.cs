/*
 * Routes the player to the first quest in a chain that is not yet completed. Steps are checked in
 * list order and steps without a quest are skipped; for steps A completed, B not, C not, the node
 * returns B's nextNodeId resolved through PlayerDialogueServerHandler. When every step's quest is
 * completed there is no override node.
 */
using System;
using System.Collections.Generic;
using Mirror;

[Serializable]
[DialogueEditorSearchable("Linear Quest Progression", "Quest")]
public class LinearQuestProgressionNode : DialogueNode, IHaveManyOutputs
{
    [Serializable]
    public class QuestStep : IHaveSingleNextNode
    {
        public QuestData quest;
        public string nextNodeId;
        public string GetNextNodeId()
        {
            return nextNodeId;
        }

        public void SetNextNodeId(string nodeId)
        {
            nextNodeId = nodeId;
        }
    }

    public List<QuestStep> steps = new();
    public List<IHaveSingleNextNode> GetOutputs()
    {
        return new List<IHaveSingleNextNode>(steps);
    }

    public override string GetText()
    {
        return null;
    }

    public override bool OnEnter(NetworkIdentity player, out DialogueNode overrideNextNode)
    {
        //get the quest manager
        var qm = player.GetComponent<QuestManager>();
        foreach (var step in steps)
        {
            if (step.quest == null) continue;
            if (!qm.IsQuestCompleted(step.quest.questId))
            {
                //set the next node to this step
                var playerDialogueHandler = player.GetComponent<PlayerDialogueServerHandler>();
                // If the player has no PlayerDialogueServerHandler, the override is null.
                overrideNextNode = playerDialogueHandler?.GetDialogueNode(step.nextNodeId);
                return false;
            }
        }

        overrideNextNode = null;
        return false;
    }
}
