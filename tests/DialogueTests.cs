/*
 * Exercises the guide NPC's dialogue end to end: walking into range, pressing E, clicking choices
 * and reading the screen. It also calls the server-side dialogue handler and the quest manager
 * directly. The constructor logs in before every test, and Talk appends a screen dump so
 * assertions see the dialogue window's text and choice buttons. The quest tests check flags,
 * inventory counts and journal text, and several restart the host to confirm that quest state
 * comes back after logging in again.
 */
using System.Collections.Generic;
using System.Linq;
using Decay.Dialogue;
using Mirror;
using OddSpell.Example;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Issue 5: talking to the NPC guide, the dialogue nodes on the server, quests from accepting to rewards.
/// </summary>
public class DialogueTests : Game
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts already logged in.
    /// </summary>
    public DialogueTests()
    {
        LogIn();
    }

    /// <summary>
    /// Single throws unless exactly one NPCInteraction exists, so the scene must hold only the
    /// guide.
    /// </summary>
    static NetworkIdentity Guide => Object.FindObjectsOfType<NPCInteraction>().Single().netIdentity;

    static PlayerFlagSystem Flags => Player.GetComponent<PlayerFlagSystem>();

    static QuestManager Quests => Player.GetComponent<QuestManager>();

    /// <summary>
    /// Presses E to talk, clicks each named choice in order, then returns the screen text. With no
    /// clicks, it shows whatever the E press opened.
    /// </summary>
    static string Talk(params string[] clicks) => Run(new[] { "key e" }.Concat(clicks.Select(c => "click " + c)).Append("screen").ToArray());

    /// <summary>
    /// Sends a chat line or slash command through the chat input and returns Run's output.
    /// </summary>
    static string Chat(string text) => Run("key enter", "type " + text, "key enter");

    [Fact]
    public void TalkingInRangeShowsTextAndChoicesAndTheLastNodeCloses()
    {
        // From the starting position the guide is out of range, so E opens no dialogue window.
        Assert.DoesNotContain("dialogueText", Talk());
        Run("hold d 1.3");
        Assert.Contains("Teach me a skill.", Talk());
        // The last node of a branch offers Continue, and clicking it closes the window.
        string text = Run("click Teach me a skill.", "screen");
        Assert.Contains("dialogueText: Pass the watchplants first, then I will teach you.", text);
        Assert.Contains(": Continue", text);
        Assert.DoesNotContain("dialogueText", Run("click Continue", "screen"));
    }

    [Fact]
    public void GuideNodesSwitchDialogueSetFlagsAndDropAnItem()
    {
        Run("hold d 1.3");
        Assert.Contains("Long ago the watchplants", Talk("Tell me a story."));
        // The story choice sets both a string flag and a float flag.
        Assert.Equal("story", Flags.GetFlag("guide.topic", ""));
        Assert.Equal(0.5f, Flags.GetFlag("guide.friendship", 0f));

        Run("click Continue");
        Assert.Contains("Here, pick up this sword.", Talk("Do you have a weapon?"));
        // The weapon choice drops one wooden_sword at the guide's position. It lands in the
        // player's scene and is spawned on the server.
        WorldItem sword = Object.FindObjectsOfType<WorldItem>().Single(i => i.itemId == "wooden_sword");
        Assert.Equal(Guide.transform.position, sword.transform.position);
        Assert.Equal(Player.scene, sword.gameObject.scene);
        Assert.True(sword.netIdentity.isServer);

        // G, followed by a one-second wait, picks the sword up. Asking again then takes the branch
        // for a player who already holds one.
        Run("click Continue", "key g", "wait 1");
        Assert.Contains("You already have a sword.", Talk("Do you have a weapon?"));
    }

    [Fact]
    public void TutorialQuestGoesFromAcceptingThroughTheJournalToRewardsAndSurvivesLoggingInAgain()
    {
        Run("hold d 1.3");
        Talk("Any work for me?", "Continue");
        Assert.True(Quests.IsQuestAccepted("quest1"));
        // Accepting the quest sets the counter flag to 0. The -1 default shows that the flag
        // really exists.
        Assert.Equal(0, Flags.GetFlag("quest1.watchplants_passed", -1));
        string journal = Run("key l", "click Sneaky Steps", "screen");
        Assert.Contains("quest-status: Progress: 0/2", journal);
        // The task shows its current count against the threshold of 3.
        Assert.Contains("task-progress: 0 (at least 3)", journal);
        Assert.Contains("Health Potion x1", journal);

        Run("key escape");
        // Setting the counter to 3 through chat completes the first task immediately, and its
        // status icon gains the completed class.
        Chat("/setflagint quest1.watchplants_passed 3");
        Assert.Contains("Task completed: Pass the watchplants", Run("screen"));
        Assert.Equal(new[] { "task-status-icon", "completed" }, UIGroupManager.Instance.GetComponent<UIDocument>().rootVisualElement.Q("task-status-icon").GetClasses());
        Assert.Contains("quest-status: Progress: 1/2", Run("key l", "screen"));
        Run("key escape");

        // Talking again hands the quest in. The quest is completed, a completion flag is set, the
        // counter flag is removed, and one health potion is given.
        Assert.Contains("Well done, you move like a shadow!", Talk("Any work for me?"));
        Assert.Contains("Quest completed: Sneaky Steps", Run("screen"));
        Assert.True(Quests.IsQuestCompleted("quest1"));
        Assert.True(Flags.GetFlag("quest1.completed", false));
        Assert.False(Flags.TryGetFlag("quest1.watchplants_passed", out int _));
        Assert.Equal(1, Player.GetComponent<PlayerInventory>().CountItem("health_potion"));
        Assert.Contains("TODO: Give 10 Gold", logs);
        // Once closed, the quest leaves the journal's active list and appears under the completed
        // tab.
        Run("click Continue", "key l");
        Assert.DoesNotContain("quest-name: Sneaky Steps", Run("screen"));
        Assert.Contains("quest-status: Completed", Run("click completed", "screen"));

        Host.Stop();
        Host.Start();
        LogIn();
        Assert.True(Quests.IsQuestCompleted("quest1"));
        // After logging in again, LocalInstance points back at this player's quest manager.
        Assert.Same(Quests, QuestManager.LocalInstance);
        // The single saved quest state keeps every task completed.
        Assert.All(Quests.states.Single().taskStates, t => Assert.True(t.isCompleted));
    }

    [Fact]
    public void KillsCountOnlyForTasksOfTheMonsterKilledAndInventoryProgressCounts()
    {
        Quests.AcceptQuest("quest2");
        Quests.AcceptQuest("quest3");
        // The bat kill counts toward no task in quest2. Only the slime kills move its task from
        // 1/2 to done.
        MonsterController.ReportMonsterKilled("bat", Player.GetComponent<NetworkIdentity>());
        MonsterController.ReportMonsterKilled("slime", Player.GetComponent<NetworkIdentity>());
        Assert.Equal("1/2", Quests.states.Single(q => q.questId == "quest2").taskStates[0].conditionState.progressText);
        MonsterController.ReportMonsterKilled("slime", Player.GetComponent<NetworkIdentity>());
        Assert.True(Quests.IsQuestCompleted("quest2"));

        // The shared task list is reversed across the restart and restored afterwards. The saved
        // task states therefore meet a different task order from the one in use, and the leaf task
        // must still complete.
        var tasks = QuestData.GetQuest("quest3").tasks;
        tasks.Reverse();
        Host.Stop();
        Host.Start();
        LogIn();
        tasks.Reverse();
        // Adding the leaf to the inventory is enough to complete the task, with no kill or
        // dialogue.
        Player.GetComponent<PlayerInventory>().AddItem("watchplant_leaf");
        Assert.True(Quests.IsQuestTaskCompleted("quest3", "leaf"));
    }

    [Fact]
    public void LeafByTheWatchplantDoesTheLeafTaskAndTheGuideHandsInTheQuest()
    {
        Quests.AcceptQuest("quest1");
        // Setting quest1.reported directly does not complete the report task.
        Flags.SetFlag("quest1.reported", true);
        Assert.False(Quests.IsQuestTaskCompleted("quest1", "report"));
        Flags.SetFlag("quest1.watchplants_passed", 3);
        Run("hold d 1.3");
        Talk("Any work for me?", "Continue");
        // Walking left to the watchplant and picking up its leaf completes quest3's leaf task.
        Assert.Contains("Task completed: Find a watchplant leaf", Run("hold a 7", "key g", "wait 1", "screen"));
        Run("hold d 7");
        Assert.Contains("Thank you for the leaf!", Talk("Any work for me?"));
        Assert.True(Quests.IsQuestCompleted("quest3"));
        // After the hand-ins, the player holds three health potions.
        Assert.Equal(3, Player.GetComponent<PlayerInventory>().CountItem("health_potion"));
    }

    [Fact]
    public void ServerRefusesAWrongNpcOrChoiceAndConditionsAndCompletingFollowTheQuestState()
    {
        var handler = Player.GetComponent<PlayerDialogueServerHandler>();
        // Before any dialogue there are four refusals: a next-node request, a start while out of
        // range, a start with a null NPC, and a start with the player's own identity. The three
        // starts each log "cannot start a dialogue".
        handler.CmdRequestNextNode(Guide, 0);
        handler.CmdRequestStartDialogue(Guide);
        handler.CmdRequestStartDialogue(null);
        handler.CmdRequestStartDialogue(Player.GetComponent<NetworkIdentity>());
        Assert.Equal(3, logs.Count(l => l.Contains("cannot start a dialogue")));
        Run("hold d 1.3");
        handler.CmdRequestStartDialogue(Guide);
        handler.CmdRequestNextNode(Player.GetComponent<NetworkIdentity>(), 0);
        // With the dialogue now open, a wrong NPC, choice index 5 and a null choice are refused.
        // Together with the earlier next-node request, that makes four such logs.
        handler.CmdRequestNextNode(Guide, 5);
        handler.CmdRequestNextNode(Guide, null);
        Assert.Equal(4, logs.Count(l => l.Contains("is not in a dialogue with") || l.StartsWith("Invalid choice")));
        Assert.Contains("Welcome to Green Meadow!", Run("screen"));

        // The client finds a dialogue by its id: this one ends at once, so the guide's id only closes the window
        var quest = QuestData.GetQuest("quest3");
        // Built in code to exercise each node kind. With quest3 not accepted, the condition takes
        // the negative path. The complete node then refuses and logs, and the "no" node sets the
        // branch flag to 0.
        var dialogue = ScriptableObject.CreateInstance<DialogueData>();
        dialogue.dialogueId = "guide";
        dialogue.entryNodeId = "check";
        dialogue.nodes = new List<DialogueNode>
        {
            new QuestAcceptedConditionNode { id = "check", quest = quest, positiveNodeId = "yes", negativeNodeId = "complete" },
            new QuestCompleteNode { id = "complete", quest = quest, nextNodeId = "no" },
            new SetFlagIntNode { id = "no", flagKey = "branch", flagValue = 0 },
            new SetFlagIntNode { id = "yes", flagKey = "branch", flagValue = 1 },
        };
        handler.StartDialogue(Guide, dialogue);
        Assert.Contains(logs, l => l.EndsWith("has not accepted quest quest3."));
        Assert.False(Quests.IsQuestCompleted("quest3"));
        Assert.Equal(0, Flags.GetFlag("branch", -1));
        Assert.DoesNotContain("dialogueText", Run("screen"));
        // Once quest3 is accepted, the same dialogue takes the positive path and sets the flag to
        // 1.
        Quests.AcceptQuest("quest3");
        handler.StartDialogue(Guide, dialogue);
        Assert.Equal(1, Flags.GetFlag("branch", -1));
    }
}
