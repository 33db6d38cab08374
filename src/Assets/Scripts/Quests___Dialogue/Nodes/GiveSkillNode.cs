/*
 * When entered, adds skillToGive to the player through the static PlayerSkillCaster.AddSkill,
 * using the player's PlayerSkillCaster component, then returns false with no override node.
 */
using System;
using Mirror;

[Serializable]
[DialogueEditorSearchable("Give Skill","Change Character Info")]
public class GiveSkillNode : DialogueNode, IHaveSingleNextNode
{
    /// <summary>
    /// Exposed through the IHaveSingleNextNode accessors below.
    /// </summary>
    public string nextNodeId;
    public SkillData skillToGive;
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

    public override bool OnEnter(NetworkIdentity player, out DialogueNode overrideNextNode)
    {
        //give skill
        PlayerSkillCaster.AddSkill(player.GetComponent<PlayerSkillCaster>(), skillToGive);
        overrideNextNode = null;
        return false;
    }
}
