/*
 * Generic dialogue node that writes one typed flag into the player's PlayerFlagSystem on entry and
 * then points to a single next node by id. The four subclasses only fix T to int, float, bool or
 * string, so each one is listed as its own searchable editor entry under Change Character Info.
 */
using UnityEngine;

namespace Decay.Dialogue
{
    [System.Serializable]
    public abstract class SetFlagNode<T>: DialogueNode, IHaveSingleNextNode
    {
        public string nextNodeId;
        public string flagKey;
        public T flagValue;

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

        /// <summary>
        /// The key and value come straight from the node's fields. No override node is given, and
        /// false is returned.
        /// </summary>
        public override bool OnEnter(Mirror.NetworkIdentity player, out DialogueNode overrideNextNode)
        {
            PlayerFlagSystem flagSystem = player.GetComponent<PlayerFlagSystem>();
            flagSystem.SetFlag(flagKey, flagValue);
            overrideNextNode = null;
            return false;
        }
    }

    /// <summary>
    /// Concrete closed types are needed because the generic base is abstract.
    /// </summary>
    [System.Serializable]
    [DialogueEditorSearchable("Set Int Flag", "Change Character Info")]
    public class SetFlagIntNode : SetFlagNode<int>
    { }

    [System.Serializable]
    [DialogueEditorSearchable("Set Float Flag", "Change Character Info")]
    public class SetFlagFloatNode : SetFlagNode<float>
    { }

    [System.Serializable]
    [DialogueEditorSearchable("Set Bool Flag", "Change Character Info")]
    public class SetFlagBoolNode : SetFlagNode<bool>
    { }

    [System.Serializable]
    [DialogueEditorSearchable("Set String Flag", "Change Character Info")]
    public class SetFlagStringNode : SetFlagNode<string>
    { }
}
