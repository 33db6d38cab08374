/*
 * Base dialogue node that holds a QuestData and one next-node id and has no text of its own;
 * QuestCompleteNode builds on it.
 */
using UnityEngine;

namespace Decay.Dialogue
{
    [System.Serializable]
    public class QuestNode: DialogueNode, IHaveSingleNextNode
    {
        public QuestData quest;
        public string nextNodeId;

        public override string GetText()
        {
            return null;
        }

        public void SetNextNodeId(string nodeId)
        { 
            nextNodeId = nodeId;
        }

        public string GetNextNodeId()
        {
            return nextNodeId;
        }
    }
}
