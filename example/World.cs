/*
 * Registers the monster prefab and the death screen, and adjusts the player prefab's death screen,
 * platform layers and movement sync. It then fills each scene: in the start scene, a platform, a
 * portal, the watchplant, two flag-driven signs and water; in the other scene, a return portal and
 * a slime spawner. WorldObject and WorldSign return inactive objects, and each caller activates
 * them once its components are set.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace OddSpell.Example
{
    public static partial class Scenes
    {
        public const string MonsterPrefabPath = "Prefabs/Monster";

        /// The monster (spawned by spawners), the death screen, and dropping through platforms for the player.
        static partial void RegisterWorld()
        {
            GameObject monster = Resources.NewPrefab(MonsterPrefabPath);
            // The monster sits on the monster layer, the only layer the magic arrow's target mask
            // includes.
            monster.layer = MonsterLayer;
            Make("Sprite", Vector2.zero, monster.transform).AddComponent<SpriteRenderer>();
            Make("NameTag", new Vector2(0, 0.9f), monster.transform).AddComponent<TextMeshPro>();
            var healthBarFill = HealthBar(monster, 0.7f);
            monster.AddComponent<NetworkIdentity>();
            monster.AddComponent<Rigidbody2D>();
            Box(monster, new Vector2(0.8f, 0.8f));
            Box(monster, Vector2.one, true);
            var jump = monster.AddComponent<JumpController>();
            // Ground includes the platform layer so monsters can stand on platforms.
            // platformLayers marks which of those grounds JumpController lets them drop through.
            jump.groundLayers = (1 << GroundLayer) | (1 << PlatformLayer);
            jump.platformLayers = 1 << PlatformLayer;
            // This reads DigitSpriteSets as it is at this point, so it is filled only if
            // RegisterSkills ran before RegisterWorld.
            monster.AddComponent<NumberSpawner>().digitSpriteSets = DigitSpriteSets;
            monster.AddComponent<TargetHealth>().healthBarFill = healthBarFill;
            monster.AddComponent<MonsterController>();
            monster.AddComponent<MonsterHurtTrigger>();
            monster.AddComponent<TargetSpriteDirection>();

            GameObject deathScreen = Resources.NewPrefab("Prefabs/DeathScreen");
            deathScreen.AddComponent<Canvas>();
            var countdown = deathScreen.AddComponent<RespawnCountdown>();
            // Five is the starting value of the respawn countdown.
            countdown.countdownFrom = 5;
            countdown.quoteText = Make("Quote", Vector2.zero, deathScreen.transform).AddComponent<TextMeshProUGUI>();
            countdown.countdownText = Make("Countdown", Vector2.down, deathScreen.transform).AddComponent<TextMeshProUGUI>();
            countdown.deathQuotes = new[] { "Even the bravest fall.", "The meadow will wait for you." };
            PlayerPrefab.GetComponent<PlayerHealth>().deathScreenPrefab = deathScreen;
            PlayerPrefab.GetComponent<JumpController>().platformLayers = 1 << PlatformLayer;
            // The owning client moves its player: the watchplant reads the host's own player's velocity
            PlayerPrefab.GetComponent<PlayerMovement>().syncDirection = SyncDirection.ClientToServer;
        }

        /// Start scene: a platform, the portal to the forest, the tutorial watchplant, signs shown or hidden by
        /// quest1.completed, water. Forest: the portal back and a slime spawner.
        static partial void AddWorld(Scene scene, bool start)
        {
            if (start)
            {
                Box(Make("Platform", new Vector2(-7, 2), null, PlatformLayer), new Vector2(3, 0.4f));
                // The arrival point (-6, 1) is 2 units right of the forest's return portal at (-8,
                // 1), outside that portal's 1.5-wide box.
                WorldPortal(new Vector2(9, 1), SecondScenePath, new Vector2(-6, 1));

                var plant = WorldObject("Watchplant", new Vector2(-14, 0.5f));
                Box(plant, new Vector2(4, 3), true);
                var detector = plant.AddComponent<NPCMotionDetector>();
                detector.onFastWalkDetected = new UnityEvent<PlayerMovement>();
                detector.onJumpNearDetected = new UnityEvent<PlayerMovement>();
                detector.onDetectionZoneEnter = new UnityEvent<PlayerMovement>();
                detector.onDetectionZoneExit = new UnityEvent<PlayerMovement>();
                var watchplant = plant.AddComponent<Watchplant>();
                // The SpriteRenderer was added by WorldObject.
                watchplant.SpriteRenderer = plant.GetComponent<SpriteRenderer>();
                watchplant.SpriteOpen = Resources.Load<Sprite>("Sprites/WatchplantOpen");
                watchplant.SpriteClosing = Resources.Load<Sprite>("Sprites/WatchplantClosing");
                watchplant.SpriteClosed = Resources.Load<Sprite>("Sprites/WatchplantClosed");
                plant.SetActive(true);

                // This sign and the trophy below test the same flag key and value with opposite
                // conditions, so for a connection exactly one of the two applies.
                var hide = WorldSign("Tutorial Sign", new Vector2(-10, 1), "Walk slowly past the watchplant.").AddComponent<HideForConnectionFlagCondition>();
                hide.flagKey = "quest1.completed";
                hide.flagValue = new FlagValue(true);
                // WorldSign leaves the sign inactive, so it is turned on only once its condition
                // is set.
                hide.gameObject.SetActive(true);

                var show = WorldSign("Trophy", new Vector2(-11, 1), "You passed the watchplants!").AddComponent<ShowForConnectionFlagCondition>();
                show.flagKey = "quest1.completed";
                show.flagValue = new FlagValue(true);
                show.gameObject.SetActive(true);

                var water = Make("Water", new Vector2(20, -0.3f));
                water.AddComponent<SpriteRenderer>();
                water.AddComponent<WaterBobbing>();
            }
            else
            {
                // The arrival point (6, 1) is 3 units left of the start scene's portal at (9, 1).
                WorldPortal(new Vector2(-8, 1), StartScenePath, new Vector2(6, 1));

                var spawner = WorldObject("Slime Spawner", new Vector2(12, 2));
                Box(spawner, new Vector2(2, 2), true);
                var monsterSpawner = spawner.AddComponent<MonsterSpawner>();
                // The spawner's fields are filled by name, with a limit of 3 monsters.
                Set(monsterSpawner, "monsterPrefab", Resources.Load<GameObject>(MonsterPrefabPath));
                Set(monsterSpawner, "monsterType", Resources.Load<MonsterData>("Monsters/Slime"));
                Set(monsterSpawner, "maxMonsters", 3);
                spawner.SetActive(true);
            }
        }

        /// An inactive networked object with a sprite, to be set up and then activated.
        static GameObject WorldObject(string name, Vector2 position)
        {
            // Callers must call SetActive(true) once they finish adding components.
            var gameObject = Make(name, position);
            gameObject.SetActive(false);
            gameObject.AddComponent<NetworkIdentity>();
            gameObject.AddComponent<SpriteRenderer>();
            return gameObject;
        }

        /// An inactive networked object with a text on its canvas.
        static GameObject WorldSign(string name, Vector2 position, string text)
        {
            var sign = WorldObject(name, position);
            // The canvas sits one unit above the object.
            var canvas = Make("Canvas", Vector2.up, sign.transform);
            canvas.AddComponent<Canvas>();
            Make(name, Vector2.zero, canvas.transform).AddComponent<TextMeshProUGUI>().text = text;
            return sign;
        }

        static void WorldPortal(Vector2 position, string destination, Vector2 arrival)
        {
            // The portal is a sign with empty text, and that text element becomes its label.
            var gameObject = WorldSign("Portal", position, "");
            Box(gameObject, new Vector2(1.5f, 2), true);
            var portal = gameObject.AddComponent<Portal>();
            portal.destinationScene = destination;
            portal.startPosition = arrival;
            // includeInactive is true because the portal is still inactive at this point, and
            // without it the label would not be found.
            portal.label = gameObject.GetComponentInChildren<TextMeshProUGUI>(true);
            gameObject.SetActive(true);
        }
    }
}
