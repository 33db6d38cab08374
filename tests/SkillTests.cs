/*
 * Tests skills for a logged-in player: granting them by chat command or by a GiveSkillNode, the
 * skill window and its drag-to-slot bar, casting with number keys and cooldowns, the three skills'
 * effects on a target dummy, health rules, and the network forms of skill, data and quest types.
 * Most tests first put skills into bar slots 1 to 3 through SkillsInSlots, then act with key steps
 * and check the dummy's health, the player's position, the screen dump or the logs. Relog restarts
 * the host, so anything present afterwards came from the save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Mirror;
using OddSpell.Example;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 7: getting skills, the skill window and bar, casting, the three skills, damage and healing, network forms.
/// </summary>
public class SkillTests : Game
{
    /// <summary>
    /// Every test starts logged in, so the local player and the dummy already exist.
    /// </summary>
    public SkillTests()
    {
        LogIn();
    }

    /// <summary>
    /// Searches every active transform by name and returns null when there is no match, which is
    /// how the damage-number checks confirm that a number has gone.
    /// </summary>
    static GameObject Find(string name) => Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(o => o.name == name);

    static TargetHealth Dummy => Find("Target Dummy").GetComponent<TargetHealth>();

    /// <summary>
    /// Matches the slot line, then any single line, then the skill-icon line, so the icon must sit
    /// two lines below the slot's own name in the dump. For example, "slot1", a line in between,
    /// and then "  skill-icon: MagicArrow".
    /// </summary>
    static bool InSlot(string screen, int slot, string icon) => Regex.IsMatch(screen, $@"slot{slot}\n.*\n\s*skill-icon: {icon}");

    static void Relog()
    {
        Host.Stop();
        Host.Start();
        LogIn();
    }

    // All skills, each in its slot: 1 arrow, 2 buff, 3 slash
    static void SkillsInSlots()
    {
        // Opens the chat, grants all skills, opens the skill window, drags each skill onto its
        // slot, and closes the window again.
        Run("key enter", "type /allskills", "key enter", "key k", "drag MagicArrow slot1", "drag StrengthBuff slot2", "drag TeleportSlash slot3", "key k");
    }

    [Fact]
    public void AllSkillsAndGiveSkillNodeGiveSkillsThatAreSaved()
    {
        // Granting the arrow through the node first makes the chat command report a duplicate
        // while still giving the other two skills, so three distinct skills are listed after the
        // restart.
        new GiveSkillNode { skillToGive = Resources.Load<SkillData>("Skills/MagicArrow") }.OnEnter(Player.GetComponent<NetworkIdentity>(), out _);
        Run("key enter", "type /allskills", "key enter");
        Assert.Contains("Player already has skill magic_arrow", logs);
        Relog();
        string screen = Run("key k", "screen");
        Assert.Equal(3, Regex.Matches(screen, "skill-name: (Magic Arrow|Strength Buff|Teleport Slash)").Count);

        // A saved skill that is no longer in the skill resources is dropped; the rest still load
        Host.Stop();
        string save = Path.Combine(Application.persistentDataPath, "characters", "char-1.json");
        // Renaming the arrow's id in the save while the host is stopped leaves an id that no skill
        // resource has.
        File.WriteAllText(save, File.ReadAllText(save).Replace("magic_arrow", "retired_arrow"));
        Host.Start();
        LogIn();
        Assert.Equal(2, Regex.Matches(Run("key k", "screen"), "skill-name: (Strength Buff|Teleport Slash)").Count);
    }

    [Fact]
    public void SkillWindowToggleAndDraggingOnAndOffSlotsIsSaved()
    {
        Assert.Contains("window-title: Skills", Run("key k", "screen"));
        Assert.DoesNotContain("window-title: Skills", Run("key k", "screen"));
        // With the chat input focused, the K key is typed as text and does not open the window.
        // The Escape step that follows leaves the chat.
        Assert.DoesNotContain("window-title: Skills", Run("key enter", "key k", "screen"));
        Run("key escape");
        SkillsInSlots();
        Relog();
        string screen = Run("screen");
        Assert.True(InSlot(screen, 1, "MagicArrow") && InSlot(screen, 3, "TeleportSlash"));
        // A drag with no target takes the arrow off the bar, and dragging the slash onto slot 4
        // moves it out of slot 3.
        Run("drag MagicArrow", "drag TeleportSlash slot4");
        Relog();
        screen = Run("screen");
        Assert.DoesNotContain("MagicArrow", screen);
        Assert.True(InSlot(screen, 4, "TeleportSlash") && !InSlot(screen, 3, "TeleportSlash"));
    }

    [Fact]
    public void SlotKeyCastsAndRefusesOnCooldownOrWhenEmpty()
    {
        SkillsInSlots();
        // The dictionary is a private field on the SkillCaster base, so it is read by reflection.
        // OnSet records the id of each entry that changes.
        var castable = (SyncDictionary<string, CastableSkill>)typeof(SkillCaster).GetField("castableSkills", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Player.GetComponent<PlayerSkillCaster>());
        var changed = new List<string>();
        castable.OnSet += (skillId, old) => changed.Add(skillId);
        // One cast takes the dummy from 100 to 80 and changes only the arrow's entry.
        Run("key 1", "wait 1");
        Assert.Equal(80, Dummy.currentHealth);
        Assert.Equal(new[] { "magic_arrow" }, changed);
        // A press during the cooldown is refused and shows the overlay, and slot 5 has no skill.
        // One more second clears the cooldown, and the second hit brings the dummy to 60.
        Assert.Contains("cooldown-overlay", Run("key 1", "screen"));
        Assert.Contains("Skill Magic Arrow in slot 1 is on cooldown.", logs);
        Run("key 5");
        Assert.Contains("Skill in slot 5 is not castable.", logs);
        Assert.DoesNotContain("cooldown-overlay", Run("wait 1", "screen"));
        Run("key 1", "wait 1");
        Assert.Equal(60, Dummy.currentHealth);
    }

    [Fact]
    public void SlotKeyTypesInTheOpenChatInsteadOfCasting()
    {
        SkillsInSlots();
        // With the chat open, the digit goes into the input and the dummy keeps full health. After
        // Escape, the same key casts.
        Assert.Contains("chatInput: 1", Run("key enter", "key 1", "wait 1", "screen"));
        Assert.Equal(100, Dummy.currentHealth);
        Run("key escape", "key 1", "wait 1");
        Assert.Equal(80, Dummy.currentHealth);
    }

    [Fact]
    public void BuffShowsItsIconAndTeleportSlashMovesAndDamages()
    {
        SkillsInSlots();
        Run("key 2", "wait 1");
        BuffIconController icon = Player.GetComponentInChildren<BuffIconController>();
        TMP_Text[] texts = icon.GetComponentsInChildren<TMP_Text>();
        // After one second the icon shows the buff's name with 9, and its scale differs from one.
        // Ten more seconds remove it.
        Assert.Equal(new[] { "Strength Up", "9" }, texts.Select(t => t.text));
        Assert.NotEqual(Vector3.one, icon.transform.localScale);
        Run("wait 10");
        Assert.True(Player.GetComponentInChildren<BuffIconController>() == null);

        Run("key space", "wait 0.1", "key 3", "wait 1");
        // After the jump and the slash, the player ends near x = 8 (checked to one decimal), and
        // the dummy has dropped from 100 to 25. Every sprite renderer is enabled again afterwards.
        Assert.Equal(8f, Player.transform.position.x, 1);
        Assert.Equal(25, Dummy.currentHealth);
        Assert.All(Player.GetComponentsInChildren<SpriteRenderer>(), sprite => Assert.True(sprite.enabled));
    }

    [Fact]
    public void TeleportSlashHitsNothingInAnotherScene()
    {
        SkillsInSlots();
        // The range is read from the skill's data, so the walking time in the next step adapts to
        // it.
        float range = ((TeleportSlashSkill)SkillData.GetSkill("teleport_slash").skillBehavior).teleportRange;
        // From the forest's arrival (-6) she walks to 7 - range and lands where the dummy stands in the meadow
        Run("hold d 3", "key f", "wait 0.5", System.FormattableString.Invariant($"hold d {(13 - range) / 3}"), "wait 0.3", "key 3", "wait 0.5");
        // The slash lands at x 7 in the forest scene, but the dummy in the meadow keeps full
        // health, so the hit only reaches targets in the player's own scene.
        Assert.Equal(("DarkForest", 7), (Player.scene.name, (int)System.MathF.Round(Player.transform.position.x)));
        Assert.Equal(100, Dummy.currentHealth);
    }

    [Fact]
    public void ArrowAndTeleportStopAtTheWall()
    {
        SkillsInSlots();
        // Walking 4.1 s brings the player to the wall. An arrow fired there is gone within 0.3 s,
        // and the slash stops at x = 13 instead of passing through.
        Run("hold d 4.1", "wait 0.3", "key 1", "wait 0.3");
        Assert.Empty(Object.FindObjectsOfType<MagicArrow>());
        Run("key 3", "wait 0.5");
        Assert.Equal(13f, Player.transform.position.x, 1);
    }

    [Fact]
    public void ArrowDamageShowsTheNumberAndTheHealthBar()
    {
        SkillsInSlots();
        // The hit creates a number object named after the damage, and the bar fill is 80 / 100 =
        // 0.8. One second later the number is gone.
        Run("key 1", "wait 0.8");
        Assert.NotNull(Find("damage 20"));
        Assert.Equal(0.8f, Dummy.healthBarFill.fillAmount);
        Run("wait 1");
        Assert.Null(Find("damage 20"));
    }

    [Fact]
    public void DamageAndHealingRules()
    {
        TargetHealth dummy = Dummy;
        int deaths = 0;
        dummy.OnDeath.AddListener(() => deaths++);
        // A hit from the left pushes the dummy right. The second hit straight after it is ignored,
        // so health is 70 and not 40.
        dummy.TakeDamage(null, 30, dummy.transform.position + Vector3.left);
        dummy.TakeDamage(null, 30, dummy.transform.position);
        Assert.Equal(70, dummy.currentHealth);
        Assert.True(dummy.GetComponent<Rigidbody2D>().linearVelocity.x > 0);
        Run("wait 0.3");
        // After the 0.3 s waits, 500 damage leaves health clamped at 0, and the later hit does not
        // raise the death event a second time.
        dummy.TakeDamage(null, 500, Vector3.zero);
        Run("wait 0.3");
        dummy.TakeDamage(null, 10, Vector3.zero);
        Assert.Equal(0, dummy.currentHealth);
        Assert.Equal(1, deaths);

        PlayerHealth health = Player.GetComponent<PlayerHealth>();
        // Damage to a player shows a differently named number than damage to the dummy. Healing
        // 100 on 60 health stops at 100, with a full bar.
        health.TakeDamage(null, 40, Vector3.zero);
        Assert.NotNull(Find("friendlyDamage 40"));
        health.Heal(100);
        Run("wait 0.1");
        Assert.Equal(100, health.currentHealth);
        Assert.NotNull(Find("heal 100"));
        Assert.Equal(1f, health.healthBarFill.fillAmount);
    }

    [Fact]
    public void NetworkFormsRoundTripAndAnUnknownConditionIsSkipped()
    {
        var skill = new CastableSkill { skillData = SkillData.GetSkill("teleport_slash"), nextCastTime = 4.5, currentPoints = 2, slotId = 3 };
        var quest = new QuestState { questId = "q", isAccepted = true, taskStates = new List<QuestTaskState>
        {
            new() { taskId = "t", isCompleted = true, conditionState = new MonstersSlayedConditionState { progressText = "1/3", currentCount = 1, requiredCount = 3 } }
        } };
        var writer = new NetworkWriter();
        // Several values are written one after another on a single writer, so they must be read
        // back in exactly this order.
        writer.Write(skill);
        MonsterData.TryGetMonster("slime", out MonsterData slime);
        writer.Write(slime);
        ItemData.TryGetItem("wooden_sword", out ItemData sword);
        writer.Write(sword);
        writer.Write<ItemData>(null);
        writer.Write(quest);
        var reader = new NetworkReader(writer.ToArray());
        CastableSkill readSkill = reader.Read<CastableSkill>();
        Assert.Equal((skill.skillData, 4.5, 2u, (byte)3), (readSkill.skillData, readSkill.nextCastTime, readSkill.currentPoints, readSkill.slotId));
        // Monster and item data come back as the very same instances, not as copies, and a null
        // item comes back as null.
        Assert.Same(slime, reader.Read<MonsterData>());
        Assert.Same(sword, reader.Read<ItemData>());
        Assert.Null(reader.Read<ItemData>());
        QuestTaskState task = reader.Read<QuestState>().taskStates.Single();
        var condition = (MonstersSlayedConditionState)task.conditionState;
        Assert.Equal(("t", true, "1/3", 1, 3), (task.taskId, task.isCompleted, condition.progressText, condition.currentCount, condition.requiredCount));
        // Reading the quest also sets each task's link back to its quest.
        Assert.Equal("q", task.questState.questId);

        writer = new NetworkWriter();
        // An unknown condition type name is followed by a string and an int. The reader still
        // consumes all of it, returns null and logs the type name.
        writer.WriteString("NoSuchCondition");
        writer.WriteString("?");
        writer.WriteInt(7);
        reader = new NetworkReader(writer.ToArray());
        Assert.Null(reader.ReadQuestConditionState());
        Assert.Equal(0, reader.Remaining);
        Assert.Contains("Unknown condition type: NoSuchCondition", logs);
    }
}
