/*
 * Tests drive the running game through the Game base class: each step is a Run command string
 * ("hold", "key", "wait", "type", "join", "as", "screen"), and the test then asserts on the local
 * player's position, scene and components, server connections, or the captured logs. Small helpers
 * read the position, send chat commands, find components by object name and walk to the forest
 * portal. WorldTests logs in from its constructor. DedicatedServerTests passes true to the base
 * constructor and joins its own players.
 */
using System.Collections.Generic;
using System.Linq;
using Mirror;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

/// Issue 8: moving, portals, dying, monsters, watchplants, who sees what, movement checks.
public class WorldTests : Game
{
    /// <summary>
    /// xUnit builds a new instance for every Fact, so each test starts freshly logged in.
    /// </summary>
    public WorldTests()
    {
        LogIn();
    }

    static Vector3 At => Player.transform.position;

    /// <summary>
    /// Enter opens the chat and the second enter sends it; the returned screen text lets callers
    /// check a command's reply.
    /// </summary>
    static string Say(string text) => Run("key enter", "type " + text, "key enter", "screen");

    /// <summary>
    /// Single throws unless exactly one component of type T has that name, so a missing or
    /// duplicated object fails the test.
    /// </summary>
    static T Find<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Single(c => c.name == name);

    static bool Shown(string name) => Object.FindObjectsOfType<Transform>().Any(t => t.name == name);

    /// <summary>
    /// The default of -1 tells "never set" apart from a reset counter of 0.
    /// </summary>
    static int Passed => Player.GetComponent<PlayerFlagSystem>().GetFlag("quest1.watchplants_passed", -1);

    /// <summary>
    /// Three seconds to the right reach the Dark Forest portal, as the portal test shows with its 2
    /// s plus 1 s walk.
    /// </summary>
    static void ToForest() => Run("hold d 3", "key f", "wait 0.5");

    static NetworkIdentity JoinBob()
    {
        Run("join bob@oddspell.test bob123");
        // Bob is looked up under connection key 1; the guard test passes that same id and later
        // expects key 1 to be gone.
        return NetworkServer.connections[1].identity;
    }

    [Fact]
    public void MoveKeysWalkTurnJumpAndDropThroughThePlatform()
    {
        Run("hold d 1");
        Assert.Equal(3, At.x, 1);
        // The expected 3.9 works out as 3 + 1.5 − 0.2 × 3, so holding shift moves at about half
        // walking speed, and the step back left turns the sprite.
        Run("hold leftShift+d 1", "hold a 0.2");
        Assert.Equal(3.9f, At.x, 1);
        Assert.True(Player.GetComponentInChildren<SpriteRenderer>().flipX);
        Assert.Equal(Vector2.left, Player.GetComponent<TargetSpriteDirection>().GetDirection());

        Run("key space", "wait 0.3");
        // This is the height of a tapped jump after 0.3 s; holding space for 0.3 s must climb more
        // than one unit above it.
        float cut = At.y;
        Run("wait 1", "hold space 0.3");
        Assert.True(At.y > cut + 1);
        Run("hold a 3.63", "hold space 0.6", "wait 1");
        Assert.Equal(3.1f, At.y, 1);
        // Holding down with space drops the player through the platform at 3.1 to the ground
        // height of 0.9.
        Run("hold s+space 0.2", "wait 1");
        Assert.Equal(0.9f, At.y, 1);
    }

    [Fact]
    public void NothingMovesWhileFrozenTypingOrBeingTransferred()
    {
        var movement = Player.GetComponent<PlayerMovement>();
        movement.SetFrozenState(true);
        Run("wait 0.1", "hold d 0.5", "key space");
        movement.SetFrozenState(false);
        Run("key enter", "hold d 0.5", "key space", "key escape");
        // A null scene name stands for a scene transfer in progress, the third state that must
        // block input.
        OddSpellManager.CurrentSceneName = null;
        Run("hold d 0.5", "key space", "wait 0.5");
        // Frozen, typing and transferring each stop walking and jumping, so the player is still
        // exactly at spawn.
        Assert.Equal(new Vector3(0, 0.9f, 0), At);
    }

    [Fact]
    public void PortalsLeadToEachOthersSceneOnlyFromInsideAndNotTwiceWithinTwoSeconds()
    {
        // After 0.1 s more, the 0.2 s movement check falls inside the first trip's scene change.
        Assert.Contains("Portal: Dark Forest", Run("wait 0.1", "hold d 2", "key f", "wait 0.5", "screen"));
        Run("hold d 1", "key f", "wait 0.5");
        Assert.Equal(("DarkForest", -6f), (Player.scene.name, At.x));
        Assert.Contains("Portal: Green Meadow", Run("screen"));
        // The camera confiner's bounding shape must now belong to the new scene.
        Assert.Equal("DarkForest", Object.FindFirstObjectByType<CinemachineConfiner2D>().BoundingShape2D.gameObject.scene.name);

        // Going back within two seconds of arriving is ignored, so the player stays in the forest.
        Run("hold a 0.7", "key f", "wait 0.5");
        Assert.Equal("DarkForest", Player.scene.name);
        Run("wait 1.5", "key f", "wait 0.5");
        Assert.Equal(("GreenMeadow", 6f), (Player.scene.name, At.x));
        Assert.DoesNotContain(logs, log => log.Contains("Exception"));
    }

    [Fact]
    public void WallsAtTheLevelsEndsHoldThePlayerOnTheGround()
    {
        // Eleven seconds is longer than the walk to the edge, so the wall, not the timing, holds
        // the player at −29.6.
        Run("hold a 11");
        Assert.Equal(new Vector3(-29.6f, 0.9f, 0), At);
        Say("/teleportto 0 1");
        ToForest();
        Run("hold d 13");
        Assert.Equal(new Vector3(29.6f, 0.9f, 0), At);
    }

    [Fact]
    public void DyingShowsTheCountdownAndRespawnsInTheStartSceneAtFullHealth()
    {
        ToForest();
        Player.GetComponent<PlayerHealth>().TakeDamage(null, 100, At + Vector3.left);
        Assert.Contains("You have died...", Run("wait 0.1", "screen"));
        // While dead the player is inactive and has already been placed at the start scene's spawn
        // point.
        Assert.Equal((false, "GreenMeadow", new Vector3(0, 1, 0)), (Player.activeSelf, Player.scene.name, At));
        var texts = new List<string>();
        // The screen is polled every 0.02 s until it is destroyed; Distinct folds repeated frames
        // so each second's text appears once, in order.
        while (Object.FindObjectOfType<RespawnCountdown>() is RespawnCountdown screen)
        {
            texts.Add(screen.countdownText.text);
            Run("wait 0.02");
        }
        Assert.Equal(new[] { 5, 4, 3, 2, 1 }.Select(n => $"You will respawn in {n} seconds"), texts.Distinct());
        Assert.Equal((true, 100f), (Player.activeSelf, Player.GetComponent<PlayerHealth>().currentHealth));

        // The killing blow's knockback is over: she stands still and can be hurt again
        float x = At.x;
        Run("wait 1");
        Player.GetComponent<PlayerHealth>().TakeDamage(null, 10, At);
        // Both the x position and the 10 damage taken show that the knockback is over and damage
        // lands again.
        Assert.Equal((x, 90f), (At.x, Player.GetComponent<PlayerHealth>().currentHealth));
    }

    [Fact]
    public void KillRespawnAndTeleportCommands()
    {
        Assert.Contains("Player 'nobody' not found.", Say("/respawn nobody"));
        GameObject bob = JoinBob().gameObject;
        Say("/kill bob");
        Assert.Equal((false, true), (bob.activeSelf, Player.activeSelf));
        // Kill names Bob in lower case and respawn in capitals, and both reach him.
        Say("/respawn Bob");
        Assert.True(bob.activeSelf);
        Say("/teleportto -20 1");
        Run("wait 0.5");
        // Teleporting to y 1 settles at 0.9, the standing height on the ground.
        Assert.Equal(new Vector3(-20, 0.9f, 0), At);
    }

    [Fact]
    public void SlimesChaseAndHurtAndAKillCountsForWhoeverHitLast()
    {
        var bob = JoinBob();
        var quests = Player.GetComponent<QuestManager>();
        quests.AcceptQuest("quest2");
        ToForest();
        var slimes = Object.FindObjectsOfType<MonsterController>();
        Assert.Equal(3, slimes.Length);
        Assert.All(slimes, s => Assert.Equal(("Slime", "Slime", 30f), (s.GetComponentInChildren<TMPro.TextMeshPro>().text, s.transform.Find("Sprite").GetComponent<SpriteRenderer>().sprite.name, s.GetComponent<TargetHealth>().currentHealth)));

        // Walking 3.67 s into the forest draws the slimes, and after 6 s every one has chased left
        // of x 10.
        Run("hold d 3.67", "wait 6");
        Assert.All(slimes, s => Assert.True(s.transform.position.x < 10));
        float health = Player.GetComponent<PlayerHealth>().currentHealth;
        // The health check allows only multiples of ten, so each hit takes a whole 10.
        Assert.True(health < 100 && health % 10 == 0);

        TargetHealth first = slimes[1].GetComponent<TargetHealth>(), second = slimes[2].GetComponent<TargetHealth>();
        first.TakeDamage(bob, 10, At);
        Run("wait 0.5");
        // Bob dealt 10 first and the player's 20 ends the 30 health, so this kill belongs to the
        // player; Bob's 30 kills the second slime outright.
        first.TakeDamage(Player.GetComponent<NetworkIdentity>(), 20, At);
        second.TakeDamage(bob, 30, At);
        Run("wait 0.1");
        // Unity reports destroyed components as false, so both slimes must be gone.
        Assert.False(first || second);
        // Only the player's kill counts toward quest2, giving 1/2.
        Assert.Equal("1/2", quests.states.Single().taskStates[0].conditionState.progressText);
        // Within 24 s the two killed slimes have respawned.
        Run("wait 24");
        Assert.Equal(3, Object.FindObjectsOfType<MonsterController>().Length);
    }

    [Fact]
    public void FleeingSlimesRunAwayFromThePlayer()
    {
        // Setting state 1 of the loaded Slime data to flee before entering the forest makes the
        // spawned slimes run away.
        Resources.Load<MonsterData>("Monsters/Slime").stateConfig.states[1].action = MonsterActionType.FleeFromPlayer;
        ToForest();
        Run("hold d 3.67", "wait 2");
        Assert.All(Object.FindObjectsOfType<MonsterController>(), s => Assert.True(s.transform.position.x > 13));
    }

    [Fact]
    public void SlimesThatLoseTheirTargetComeToRestOnTheGround()
    {
        ToForest();
        Run("hold d 3.67", "hold a 3", "wait 1");
        Vector3[] resting = Object.FindObjectsOfType<MonsterController>().Select(s => s.transform.position).ToArray();
        // Ten seconds later every slime must be at exactly the same position.
        Run("wait 10");
        Assert.Equal(resting, Object.FindObjectsOfType<MonsterController>().Select(s => s.transform.position));
    }

    [Fact]
    public void WatchplantCountsSlowPassesAndClosesOnRunningOrJumping()
    {
        var plant = Find<Watchplant>("Watchplant");
        JoinBob();
        Run("as Bob /teleportto -14 0.9", "wait 0.2");
        // The pass counter is reset to 0 first.
        Say("/setflagint quest1.watchplants_passed 0");
        // Walking 3.3 s and then 4.4 s slowly with shift counts as one pass.
        Run("hold a 3.3", "hold leftShift+a 4.4");
        Assert.Equal(1, Passed);
        Assert.True(Shown("heal 1"));

        // Walking at full speed resets the counter and closes the plant, which is closed one
        // second later.
        Run("hold d 0.5");
        Assert.Equal(0, Passed);
        Assert.True(Shown("friendlyDamage 0"));
        Assert.Equal("WatchplantClosing", plant.SpriteRenderer.sprite.name);
        Run("wait 1");
        Assert.Equal("WatchplantClosed", plant.SpriteRenderer.sprite.name);
        // A jump after the plant reopens closes it again.
        Run("wait 4", "key space", "wait 0.2");
        Assert.Equal(WatchplantState.Closing, plant.currentState);

        Run("wait 5");
        // Once quest1 is completed, even running leaves the plant open and counts nothing.
        Say("/setflagbool quest1.completed true");
        Run("hold leftShift+a 1");
        Assert.Equal(WatchplantState.Open, plant.currentState);
        Assert.Equal(0, Passed);
    }

    [Fact]
    public void FlagConditionsAndScenesDecideWhoObservesWhat()
    {
        var sign = Find<HideForConnectionFlagCondition>("Tutorial Sign").netIdentity;
        var trophy = Find<ShowForConnectionFlagCondition>("Trophy").netIdentity;
        JoinBob();
        // At the start both players observe the sign and nobody observes the trophy.
        Assert.Equal((2, 0), (sign.observers.Count, trophy.observers.Count));

        string screen = Say("/setflagbool quest1.completed true");
        Assert.Contains("Trophy: You passed", screen);
        Assert.DoesNotContain("Tutorial Sign:", screen);
        Assert.False(sign.GetComponentInChildren<Canvas>().enabled);
        // The player's flag moves them from the sign's observers to the trophy's; Bob still sees
        // only the sign.
        Assert.Equal((1, 1), (sign.observers.Count, trophy.observers.Count));

        ToForest();
        // After the scene change the player observes neither, so the scene also decides who
        // observes what.
        Assert.Equal((1, 0), (sign.observers.Count, trophy.observers.Count));
    }

    [Fact]
    public void GuardCorrectsAfterFiveViolationsAndKicksAfterTen()
    {
        Transform bob = JoinBob().transform;
        var guard = Object.FindObjectOfType<NetworkMovementGuard>();
        bob.position += Vector3.right;
        for (int i = 0; i < 11; i++)
        {
            // Every report claims a speed of 25, above the logged limit of 20.
            guard.RegisterPlayerPosition(1, new Vector3(i * 0.1f, 0, 0), new Vector2(25, 0), false);
            Run("wait 0.02");
            // For the first five calls Bob stays at x 1; from the sixth his x is set back to 0;
            // once he is kicked, both sides are 0.
            Assert.Equal(i < 5 ? 1 : 0, i < 10 ? bob.position.x : 0);
        }
        Assert.Contains("[NetworkMovementGuard] Player 1 kicked for cheating: Speed hack detected: 25.00 > 20.00", logs);
        Assert.False(NetworkServer.connections.ContainsKey(1));
    }

    [Fact]
    public void WaterBobsInItsFigure()
    {
        Run("wait 1");
        Vector3 water = Find<WaterBobbing>("Water").transform.localPosition;
        // At one second the water sits near x 20.42 and y 0.155: sine of the time on x, sine of
        // twice the time on y, which traces a figure.
        Assert.Equal(20 + Mathf.Sin(Time.time) * 0.5f, water.x, 3);
        Assert.Equal(-0.3f + Mathf.Sin(Time.time * 2) * 0.5f, water.y, 3);
    }
}

/// The dedicated server (-batchmode) checks its players' movement.
public class DedicatedServerTests : Game
{
    /// <summary>
    /// The true argument starts the game as the dedicated server, so no one is logged in.
    /// </summary>
    public DedicatedServerTests() : base(true)
    {
    }

    [Fact]
    public void MovementChecksCorrectKickAndBanAlsoAfterARespawn()
    {
        // Alice gets connection 1 and Bob connection 2.
        Run("join alice@oddspell.test alice123", "join bob@oddspell.test bob123");
        var bob = NetworkServer.connections[2].identity.GetComponent<Rigidbody2D>();
        for (int i = 0; i < 50; i++)
        {
            // Pushing Bob at 5 per second for 50 × 0.02 s would carry him 5 units; being corrected
            // against the 3.00 limit keeps him below x 2.
            bob.linearVelocity = new Vector2(5, 0);
            Run("wait 0.02");
        }
        Assert.Contains("Player 2 suspicious movement: Horizontal speed hack detected: 5.00 > 3.00", logs);
        Assert.True(bob.position.x < 2);

        // Alice is killed, waits out the 5 s countdown, and then jumps 20 units, so the checks
        // still apply after a respawn.
        Run("as Alice /kill", "wait 6", "as Alice /teleportto -20 1", "wait 0.5");
        Assert.Contains("Player 1 suspicious movement: Position jump detected: 20.00m vs max 2.15m", logs);
        Assert.Contains("[NetworkMovementGuard] Player 1 kicked for cheating: Teleport detected: 20.00m in 0.20s", logs);
        // The kick came with a temporary ban, so her new join is refused and logged.
        Assert.Equal("alice@oddspell.test could not join.", Run("join alice@oddspell.test alice123"));
        Assert.Contains(logs, l => l.StartsWith("[NetworkMovementGuard] Player 1 attempted to connect while temporarily banned."));
    }
}
