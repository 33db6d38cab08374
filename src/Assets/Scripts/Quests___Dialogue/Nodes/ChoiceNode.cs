/*
 * A dialogue node that shows a prompt and a list of choices, each holding the ID of the node it
 * leads to.
 */
using System;
using System.Collections.Generic;
using Mirror;

[Serializable]
[DialogueEditorSearchable("Choice", "Dialogue")]
public class ChoiceNode : DialogueNode, IHaveManyOutputs
{
    public string prompt;


    [Serializable]
    public class Choice : IHaveSingleNextNode
    {
        public string text;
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
    public List<Choice> choices = new();
    public List<IHaveSingleNextNode> GetOutputs()
    {
        // Returns a new list, so callers can change it without altering choices; the Choice
        // objects themselves are shared.
        return new List<IHaveSingleNextNode>(choices);
    }

    public override string GetText()
    {
        return prompt;
    }
}
