/*
 * Drives the in-game chat with scripted key presses and typing, then checks the lines in the
 * chat's scroll view, whether the input field is shown, and the game state that slash commands
 * change. Say opens the input with Enter, types, sends with Enter and returns the newest line with
 * its color tags stripped, so each assertion reads what the player sees. Every test logs in first.
 * Some stop and start the host to check what survives a restart or a platform change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using OddSpell.Example;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class ChatTests : Game
{
    /// <summary>
    /// Expression-bodied, so it is evaluated on each use and follows whatever
    /// UIGroupManager.Instance is at that moment, including after Host.Stop and Host.Start.
    /// </summary>
    static VisualElement Root => UIGroupManager.Instance.GetComponent<UIDocument>().rootVisualElement;

    /// <summary>
    /// The chat input. Its style.display is None whenever the chat is closed.
    /// </summary>
    static TextField Input => Root.Q<TextField>("chatInput");

    /// The chat's lines as shown (raw: with their color tags).
    static List<string> Lines(bool raw = false) => Root.Q<ScrollView>("chatScrollView").Children().Cast<Label>()
        .Select(l => raw ? l.text : Regex.Replace(l.text, "</?color[^>]*>", "")).ToList();

    /// <summary>
    /// Returns the last line after sending. That is the sender's own line for plain text and the
    /// reply for a slash command. It is null if the chat has no lines, since LastOrDefault gives
    /// null on an empty list.
    /// </summary>
    static string Say(string text)
    {
        Run("key enter", "type " + text, "key enter");
        return Lines().LastOrDefault();
    }

    [Fact]
    public void ChatLineReachesThePlayersWithTheSenderNameAndEscapeOrBlankSendNothing()
    {
        LogIn();
        // A second player joins so that a line sent from another client can be checked.
        Run("join bob@oddspell.test bob123");

        Assert.Equal("Alice: hello there", Say("hello there"));
        Assert.Equal(DisplayStyle.None, Input.style.display.value);
        Run("as Bob hi all");
        Assert.Equal("Bob: hi all", Lines().Last());

        // Typing "nope" and then Escape sends nothing. The next two Enters open the input and
        // close it while it is empty. The third Enter reopens it, blanks are typed, and the last
        // Enter sends only whitespace. None of this adds a line, so only the two earlier lines
        // remain.
        Run("key enter", "type nope", "key escape", "key enter", "key enter", "key enter");
        UIToolkitHost.TypeText("   ");
        Run("key enter");
        Assert.Equal(2, Lines().Count);
        Assert.Equal(DisplayStyle.None, Input.style.display.value);
    }

    [Fact]
    public void ArrowsWalkTheLast50SentLinesAndInputIsCutAt300()
    {
        LogIn();
        // Sends m0 through m50, which is 51 lines and one more than the history keeps, so m0 drops
        // out.
        for (int i = 0; i <= 50; i++)
        {
            Say("m" + i);
        }

        Run("key enter", "key upArrow");
        Assert.Equal("m50", Input.value);
        // Up goes to m49 and Down returns to m50. Down past the newest entry then wraps to the
        // oldest kept entry, m1, not m0.
        Run("key upArrow", "key downArrow", "key downArrow");
        Assert.Equal("m1", Input.value);
        // Down reaches m2 and Up returns to m1. Up past the oldest entry then wraps to the newest,
        // m50.
        Run("key downArrow", "key upArrow", "key upArrow");
        Assert.Equal("m50", Input.value);
        // Forty-nine Ups from m50 land on m1, so exactly 50 sent lines are kept.
        for (int i = 0; i < 49; i++)
        {
            Run("key upArrow");
        }
        Assert.Equal("m1", Input.value);
        Run("key escape");

        // Of the 400 typed characters, only the first 300 reach the shown line.
        Assert.Equal("Alice: " + new string('x', 300), Say(new string('x', 400)));
    }

    [Fact]
    public void LinesGoStaleBySizeAndChatIsHiddenOnMobile()
    {
        LogIn();
        Say("hi");
        Say(new string('y', 300));
        // Reads ChatUI's private chatLabels list by reflection so the test can backdate lines
        // instead of waiting in real time.
        var labels = (List<ChatMessageLabel>)typeof(ChatUI).GetField("chatLabels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ChatUI.Instance);
        // Replaces an entry with one stamped the given number of seconds in the past, keeping its
        // Label.
        void Age(int index, double seconds) => labels[index] = new ChatMessageLabel(DateTime.Now.AddSeconds(-seconds), labels[index].Label);
        bool Stale(int index) => labels[index].Label.ClassListContains("stale");

        // "<color=#00FFFF>Alice: </color>hi" is 32 characters: 5 + 9.6 s; the long line is capped at 5 + 30 s.
        Age(0, 13.5);
        Age(1, 34);
        // Both ages are still below their limits, so neither line is marked stale.
        Run("wait 1.1");
        Assert.False(Stale(0) || Stale(1));
        Age(0, 15);
        Age(1, 36);
        // Both lines are now past their limits, but neither is marked stale while Enter holds the
        // input open.
        Run("key enter", "wait 1.1");
        Assert.False(Stale(0) || Stale(1));
        // Once Escape closes the input, both lines turn stale.
        Run("key escape", "wait 1.1");
        Assert.True(Stale(0) && Stale(1));

        // Restarts the host as a mobile WebGL player, where the chat root must be hidden. The
        // finally block restores the platform and clears the mobile flag so later tests run as
        // before.
        Host.Stop();
        var platform = Application.platform;
        try
        {
            Application.platform = RuntimePlatform.WebGLPlayer;
            Application.isMobilePlatform = true;
            Host.Start();
            Assert.False(Root.Q("Chat").visible);
        }
        finally
        {
            Application.platform = platform;
            Application.isMobilePlatform = false;
        }
    }

    [Fact]
    public void SlashLineRunsTheCommandOrAnswersWithTheUsage()
    {
        LogIn();

        // An unknown command is echoed back whole, arguments included.
        Assert.Equal("Unknown command: /nosuch 1", Say("/nosuch 1"));
        // A missing argument, or one that cannot be parsed, is answered with a usage line built
        // from the command's parameter names.
        Assert.Equal("Missing <flag_value>. Usage: /setflagint <flag_key> <flag_value>", Say("/setflagint k"));
        Assert.Equal("Invalid <flag_value>: 1.5. Usage: /setflagint <flag_key> <flag_value>", Say("/setflagint k 1.5"));
        Assert.Equal("Invalid <flag_value>: yes. Usage: /setflagbool <flag_key> <flag_value>", Say("/setflagbool k yes"));
        Assert.Equal("Set flag k to 2.5", Say("/setflagfloat k 2.5"));
        Assert.Equal("Item with ID 'nothing' not found.", Say("/spawnitem nothing"));

        // Each command above added exactly one reply line and the typed command itself is not
        // shown. /kill adds no line, so the count stays at six.
        Say("/kill");
        Run("wait 0.5");
        Assert.False(Player.activeSelf);
        Assert.Equal(6, Lines().Count);
    }

    [Fact]
    public void LastTextArgumentTakesTheRestOfTheLineAndNumbersHaveNoThousandsSeparator()
    {
        LogIn();

        // The last text parameter takes the rest of the line, spaces included.
        Say("/setflagstring greeting hello world");
        Assert.Equal("Flag greeting has value hello world (type: String)", Say("/getflagstring greeting"));
        // A comma is not read as a decimal or thousands separator, so 1,5 is rejected.
        Assert.Equal("Invalid <flag_value>: 1,5. Usage: /setflagfloat <flag_key> <flag_value>", Say("/setflagfloat speed 1,5"));
    }

    [Fact]
    public void ShownUsageKeepsItsParameterNamesAndNamesLoseTheirColorTags()
    {
        LogIn();
        Say("/teleportto 1");
        Say("hi");

        // In the screen text each chat line follows a colon and ends with a newline. Angle
        // brackets in the usage survive there, while the color tags around the sender's name do
        // not.
        string screen = Run("screen");
        Assert.Contains(": Missing <y>. Usage: /teleportto <x> <y>\n", screen);
        Assert.Contains(": Alice: hi\n", screen);
    }

    [Fact]
    public void SystemMessagesAreColoredLinesInThePlayersChat()
    {
        LogIn();

        Say("/discovercollectible old_coin");
        Say("/getflagint nothing");
        Say("/setflagint n 1");
        Say("/getflagint n");

        var lines = Lines(true);
        Assert.Matches("^<color=#FFFFFF>New collectible discovered: .+</color>$", lines[0]);
        // The second report is for an already known collectible. Its color's second hex digit may
        // be C or D.
        Assert.Matches("^<color=#4[CD]CCFF>Discovered collectible: .+</color>$", lines[1]);
        Assert.Equal("<color=#FF0000>Flag nothing not found</color>", lines[2]);
        Assert.Equal("<color=#FFFFFF>Set flag n to 1</color>", lines[3]);
        // A flag readout alternates white text with cyan values, each in its own color run.
        Assert.Equal("<color=#FFFFFF>Flag </color><color=#00FFFF>n</color><color=#FFFFFF> has value </color><color=#00FFFF>1</color>"
            + "<color=#FFFFFF> (type: </color><color=#00FFFF>Int</color><color=#FFFFFF>)</color>", lines[4]);
    }

    [Fact]
    public void FlagCommandsSetGetRemoveAndTheFlagIsSavedWithTheCharacter()
    {
        LogIn();

        Assert.Equal("Set flag quest1.watchplants_passed to 3", Say("/setflagint quest1.watchplants_passed 3"));
        Assert.Equal("Flag quest1.watchplants_passed has value 3 (type: Int)", Say("/getflagint quest1.watchplants_passed"));
        Say("/setflagstring s seen");
        Assert.Equal("Flag s has value seen (type: String)", Say("/getflagstring s"));
        Say("/setflagbool b true");
        Assert.Equal("Flag b has value True (type: Bool)", Say("/getflagbool b"));
        Say("/setflagfloat f 0.25");
        Assert.Equal("Flag f has value 0.25 (type: Float)", Say("/getflagfloat f"));
        Assert.Equal("Removed flag s", Say("/removeflag s"));
        Assert.Equal("Flag s not found", Say("/getflagstring s"));
        Assert.Equal("Flag nothing not found", Say("/getflagbool nothing"));

        // After a restart and a new login, the int flag is back and the removed flag is still
        // gone, so flags are saved with the character.
        Host.Stop();
        Host.Start();
        LogIn();
        Assert.Equal("Flag quest1.watchplants_passed has value 3 (type: Int)", Say("/getflagint quest1.watchplants_passed"));
        Assert.Equal("Flag s not found", Say("/getflagstring s"));
    }
}
