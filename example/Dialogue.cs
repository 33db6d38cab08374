/*
 * Builds the guide NPC, and only into the start scene. While the guide is inactive, it gets a
 * sprite, a name tag, a network identity, a box of 3 by 2 with the flag set, and an NPCInteraction
 * wired to its dialogue asset.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OddSpell.Example
{
    public static partial class Scenes
    {
        /// The NPC guide right of the start: talk to it in range of its trigger with the Interact key.
        static partial void AddDialogue(Scene scene, bool start)
        {
            if (!start)
            {
                return;
            }
            var guide = Make("Guide", new Vector2(4, 1));
            guide.SetActive(false);
            Make("Sprite", Vector2.zero, guide.transform).AddComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Sprites/Guide");
            var nameTag = Make("NameTag", new Vector2(0, 1.2f), guide.transform).AddComponent<TextMeshPro>();
            guide.AddComponent<NetworkIdentity>();
            Box(guide, new Vector2(3, 2), true);
            var interaction = guide.AddComponent<NPCInteraction>();
            // The layer mask has only the player layer's bit set.
            interaction.playerLayer = (LayerMask)(1 << PlayerLayer);
            interaction.nameTagTextMeshPro = nameTag;
            interaction.characterName = "Guide";
            interaction.dialogueData = Resources.Load<DialogueData>("Quests & Dialogue/Guide");
            guide.SetActive(true);
        }
    }
}
