/*
 * Spawns a networked world item at the current NPC's position when the node is entered, then
 * returns false with no override node.
 */
using System;
using Mirror;
using UnityEngine;

[Serializable]
[DialogueEditorSearchable("Drop Item","Change Character Info")]
public class DropItemNode : DialogueNode, IHaveSingleNextNode
{
    public string nextNodeId;
    public GameObject itemDropPrefab;
    public ItemData itemToDrop;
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
        //spawn item drop
        var npcIdentity = player.GetComponent<PlayerDialogueServerHandler>().GetCurrentNpcIdentity();
        var itemDrop = UnityEngine.Object.Instantiate(itemDropPrefab, npcIdentity.transform.position, Quaternion.identity);
        // The WorldItem learns which item it represents by ID, copied from the ItemData asset.
        itemDrop.GetComponent<WorldItem>().itemId = itemToDrop.itemId;
        // Moving the object into the player's scene before NetworkServer.Spawn means scene-based
        // interest management already sees it there when picking observers.
        UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(itemDrop, player.gameObject.scene);
        NetworkServer.Spawn(itemDrop);
        overrideNextNode = null;
        return false;

    }
}
