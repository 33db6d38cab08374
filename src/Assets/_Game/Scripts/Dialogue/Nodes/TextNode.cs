/*
 * Dialogue node that returns its text field as its line and links to exactly one next node by id.
 */
namespace Decay.Dialogue
{
    [System.Serializable]
    [DialogueEditorSearchable("Text", "Dialogue")]
    public class TextNode: DialogueNode, IHaveSingleNextNode
    {
        public string text;
        public string nextNodeId;

        public override string GetText()
        {
            return text;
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
