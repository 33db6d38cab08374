using System;
using Mirror;
using UnityEngine;

[Serializable]
public abstract class DialogueNode
{
    public string id; // Unique identifier for the node
    public abstract string GetText();

    /// <summary>
    /// Default: no override, and true to move on to the next node.
    /// </summary>
    public virtual bool OnEnter(NetworkIdentity player, out DialogueNode overrideNextNode)
    {
        overrideNextNode = null;
        return true; // True = Move to next node; False = Stay/custom logic
    }
    
}
