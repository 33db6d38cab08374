using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OddSpell.Example
{
    public static partial class Scenes
    {
        /// An interactable stone with two reaction nodes: press X in time for each.
        static partial void AddParty(Scene scene, bool start)
        {
            var stone = Make(start ? "Reaction Stone" : "Far Stone", start ? new Vector2(-8, 1) : new Vector2(4, 1));
            stone.AddComponent<NetworkIdentity>();
            stone.AddComponent<SpriteRenderer>();
            Box(stone, new Vector2(2, 2), true);
            stone.AddComponent<InteractableObject>().nodes = new() { new ReactionNode { time = 2 }, new ReactionNode { time = 2 } };
        }
    }
}
