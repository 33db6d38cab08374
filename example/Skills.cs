/*
 * Registers the combat prefabs, which are the magic arrow and the buff icon, and loads the three
 * digit sprite sets. It also gives the player prefab those digits and a health bar. In the start
 * scene it places a target dummy that logs its damage and death, and a wall on the ground layer.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace OddSpell.Example
{
    public static partial class Scenes
    {
        /// The digit sprites of the numbers shown over damaged and healed targets ("damage", "friendlyDamage", "heal").
        public static DigitSpriteSet[] DigitSpriteSets { get; private set; }

        /// The magic arrow, the buff icon, and the player's digit sets and health bar.
        static partial void RegisterSkills()
        {
            // Each set holds ten sprites indexed by digit: for "heal", index 7 is loaded from
            // "Digits/heal7".
            DigitSpriteSets = new[] { "damage", "friendlyDamage", "heal" }
                .Select(set => new DigitSpriteSet { name = set, sprites = Enumerable.Range(0, 10).Select(digit => Resources.Load<Sprite>($"Digits/{set}{digit}")).ToArray() })
                .ToArray();

            GameObject arrow = Resources.NewPrefab("Prefabs/MagicArrow");
            arrow.AddComponent<NetworkIdentity>();
            var body = arrow.AddComponent<Rigidbody2D>();
            // With no gravity, the arrow keeps the velocity it is given and flies level.
            body.gravityScale = 0;
            Box(arrow, new Vector2(0.5f, 0.1f));
            var magicArrow = arrow.AddComponent<MagicArrow>();
            Set(magicArrow, "rb", body);
            Set(magicArrow, "spriteRenderer", arrow.AddComponent<SpriteRenderer>());
            // The arrow's target mask has only the monster layer's bit set.
            Set(magicArrow, "targetLayerMask", (LayerMask)(1 << MonsterLayer));

            GameObject buffIcon = Resources.NewPrefab("Prefabs/BuffIcon");
            buffIcon.AddComponent<Canvas>();
            var icon = buffIcon.AddComponent<BuffIconController>();
            Set(icon, "iconImage", Make("Icon", Vector2.zero, buffIcon.transform).AddComponent<Image>());
            Set(icon, "buffNameText", Make("Name", new Vector2(0, 0.5f), buffIcon.transform).AddComponent<TextMeshProUGUI>());
            Set(icon, "durationText", Make("Duration", Vector2.zero, buffIcon.transform).AddComponent<TextMeshProUGUI>());

            // The player, the dummy and the monster prefab all share this one array.
            PlayerPrefab.GetComponent<NumberSpawner>().digitSpriteSets = DigitSpriteSets;
            PlayerPrefab.GetComponent<PlayerHealth>().healthBarFill = HealthBar(PlayerPrefab, 1.5f);
        }

        /// Start scene: a target dummy right of the start and a wall far right, past the portal.
        static partial void AddSkills(Scene scene, bool start)
        {
            if (!start)
            {
                return;
            }
            var dummy = Make("Target Dummy", new Vector2(7, 0.9f), null, MonsterLayer);
            dummy.SetActive(false);
            dummy.AddComponent<NetworkIdentity>();
            dummy.AddComponent<Rigidbody2D>();
            Box(dummy, new Vector2(0.8f, 1.8f));
            Box(dummy, new Vector2(1.2f, 2f), true);
            dummy.AddComponent<NumberSpawner>().digitSpriteSets = DigitSpriteSets;
            var health = dummy.AddComponent<TargetHealth>();
            health.healthBarFill = HealthBar(dummy, 1.2f);
            // What the dummy's board shows
            health.OnTakeDamage.AddListener((attacker, amount) => Debug.Log($"Target Dummy took {amount} damage, health {health.currentHealth}/{health.maxHealth}"));
            health.OnDeath.AddListener(() => Debug.Log("Target Dummy is down"));
            dummy.SetActive(true);

            Box(Make("Wall", new Vector2(14, 1.5f), null, GroundLayer), new Vector2(1, 3));
        }

        /// <summary>
        /// Adds a canvas child at the given height above the owner and returns its Fill image,
        /// which the caller passes to a health component.
        /// </summary>
        static Image HealthBar(GameObject owner, float height)
        {
            var healthBar = Make("HealthBar", new Vector2(0, height), owner.transform);
            healthBar.AddComponent<Canvas>();
            return Make("Fill", Vector2.zero, healthBar.transform).AddComponent<Image>();
        }
    }
}
