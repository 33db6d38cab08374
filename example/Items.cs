using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OddSpell.Example
{
    public static partial class Scenes
    {
        public const string WorldItemPrefabPath = "Prefabs/WorldItem";

        /// The item lying in the world: what the player picks up, drops and spawns with /spawnitem.
        static partial void RegisterItems()
        {
            GameObject item = Resources.NewPrefab(WorldItemPrefabPath);
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(item.transform, false);
            sprite.AddComponent<SpriteRenderer>();
            item.AddComponent<NetworkIdentity>();
            Box(item, Vector2.one, true);
            item.AddComponent<WorldItem>();
            PlayerPrefab.GetComponent<PlayerInventory>().itemDropPrefab = item;
        }

        /// A health potion on the ground of the start scene, left of the start, and a watchplant leaf past the watchplant.
        static partial void AddItems(Scene scene, bool start)
        {
            if (!start)
            {
                return;
            }
            GameObject item = Object.Instantiate(Resources.Load<GameObject>(WorldItemPrefabPath), new Vector2(-4, 0.5f), Quaternion.identity);
            item.GetComponent<WorldItem>().itemId = "health_potion";
            GameObject leaf = Object.Instantiate(Resources.Load<GameObject>(WorldItemPrefabPath), new Vector2(-17, 0.5f), Quaternion.identity);
            leaf.GetComponent<WorldItem>().itemId = "watchplant_leaf";
        }
    }
}
