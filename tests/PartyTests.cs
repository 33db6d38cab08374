/*
 * Covers parties between two logged-in players, collectibles and their window, and interaction
 * chains that wait for a timed reaction. The join step logs in a second account, and the "as
 * <name> cmd" step runs a named command as that player, so both sides of an invite can be driven
 * from one test. Party membership is read from the party window's member list, and other results
 * come from the screen dump or the captured log.
 */
using System.Linq;
using Mirror;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Issue 9: parties (with a second player), collections, and interaction chains that wait for a reaction.
/// A TargetRpc for the second player also runs on the host (the stand-in's known limit): its invites show here.
/// </summary>
public class PartyTests : Game
{
    /// <summary>
    /// Every test starts with the first player logged in, so that player's view is what the screen
    /// dump and the member list show.
    /// </summary>
    public PartyTests()
    {
        LogIn();
    }

    /// The party window's members, in name order, each with its buttons.
    static string Members() => string.Join(", ", UIGroupManager.Instance.GetComponent<UIDocument>().rootVisualElement.Q("party-member-list")
        .Children().Select(member => string.Join(" ", member.Query<TextElement>().Select(t => t.text))).OrderBy(m => m));

    /// <summary>
    /// Finds the server-side connection whose player object has the given name. First throws if no
    /// connection matches, so this is only used for a player who is known to be connected.
    /// </summary>
    static NetworkConnectionToClient Connection(string name) =>
        NetworkServer.connections.Values.First(c => c.identity != null && c.identity.name == name);

    [Fact]
    public void PartyMadeInTheWindowListsTheMemberWhoAcceptsAndLosesHimOnDisconnect()
    {
        // The leader creates the party and invites through the window and its text prompt, and the
        // second player accepts through a command.
        Run("join bob@oddspell.test bob123", "key p", "click create-button", "click invite-button", "type Bob", "click OK");
        Assert.Contains("You have received a party invite from 'Alice'", Run("screen"));
        Run("as Bob cmd PlayerPartyHandler.CmdAcceptInvite Alice");
        // Each entry lists the member's name followed by its buttons. The leader sees a Kick
        // button beside the other member and none beside herself.
        Assert.Equal("Alice, Bob Kick", Members());
        // After a short wait following the disconnect, the server has removed the member from the
        // list.
        Connection("Bob").Disconnect();
        Run("wait 0.1");
        Assert.Equal("Alice", Members());
    }

    [Fact]
    public void InviteRulesDeclineAndALeavingLeaderHandsTheLeadOn()
    {
        // The steps are ordered so that each one is refused. The invite is sent before the sender
        // has a party, the next invite names a missing player, and the accept answers an invite
        // that never arrived.
        Run("join bob@oddspell.test bob123", "as Bob cmd PlayerPartyHandler.CmdInviteToParty Alice",
            "as Bob cmd PlayerPartyHandler.CmdCreateParty", "as Bob cmd PlayerPartyHandler.CmdInviteToParty Nobody",
            "as Alice cmd PlayerPartyHandler.CmdAcceptInvite Bob");
        string screen = Run("screen");
        Assert.Contains("You are not the party leader.", screen);
        Assert.Contains("Player 'Nobody' not found.", screen);
        Assert.Contains("You have no invite from this player.", screen);

        // A valid invite now shows the invite panel. Declining removes the panel, and the next
        // invite is accepted through its button.
        Run("as Bob cmd PlayerPartyHandler.CmdInviteToParty Alice");
        Assert.Contains("invite-text: Bob invited you to their party.", Run("screen"));
        Assert.DoesNotContain("invite-panel", Run("click decline-button", "screen"));
        Run("as Bob cmd PlayerPartyHandler.CmdInviteToParty Alice", "click accept-button");
        // No Kick button appears because the viewing player is not the leader here.
        Assert.Equal("Alice, Bob", Members());
        Assert.Contains("Target is already in a party.", Run("as Bob cmd PlayerPartyHandler.CmdInviteToParty Alice", "screen"));

        // When the leader leaves, the remaining member becomes leader and invites the other back.
        // Kick now shows beside the returning member, who in turn is refused when trying to kick.
        Run("as Bob cmd PlayerPartyHandler.CmdLeaveParty", "as Alice cmd PlayerPartyHandler.CmdInviteToParty Bob",
            "as Bob cmd PlayerPartyHandler.CmdAcceptInvite Alice");
        Assert.Equal("Alice, Bob Kick", Members());
        Assert.Contains("You cannot kick members", Run("as Bob cmd PlayerPartyHandler.CmdKickMember Alice", "screen"));
    }

    [Fact]
    public void DiscoveredCollectibleShowsInTheWindowWhichFollowsNewOnes()
    {
        Run("key enter", "type /discovercollectible blue_feather", "key enter", "key c");
        string screen = Run("screen");
        Assert.Contains("New collectible discovered: Blue Feather", screen);
        Assert.Contains("Discovered collectible: Blue Feather", screen);
        // One of three collectibles gives 1/3, shown as 33%. After the second discovery the window
        // updates without being reopened to 2/3, shown as 67%.
        Assert.Contains("Meadow Finds 1/3 (33%)", screen);
        Run("as Alice /discovercollectible old_coin");
        Assert.Contains("Meadow Finds 2/3 (67%)", Run("screen"));
        // Clicking a discovered entry shows its description, while an undiscovered entry shows
        // only placeholders.
        Assert.Contains("collectibleDescription: A feather of a bird rarely seen.", Run("click Blue Feather", "screen"));
        Assert.Contains("collectibleDescription: ???", Run("click ???", "screen"));

        // An item marked discovered, then undiscovered again, reports and shows that when pressed
        CollectionManager.TryGetCollectible("old_coin", out CollectibleData coin);
        // The item is built on its own, outside the window, starting undiscovered.
        var item = new CollectibleItem(coin, false);
        bool? selected = null;
        item.OnCollectibleSelected += (data, discovered) => selected = discovered;
        item.SetDiscovered(true);
        // A pointer press raises the selection event and passes the current discovered state to
        // it.
        item.SendEvent(new PointerDownEvent());
        Assert.True(selected);
        item.SetDiscovered(false);
        item.SendEvent(new PointerDownEvent());
        // After it is undiscovered again, the event reports false and the label falls back to the
        // placeholder.
        Assert.Equal((false, "???"), (selected.Value, item.Q<Label>().text));
    }

    [Fact]
    public void RediscoveryAndUnknownIdsAreRefusedAndTheToggleKeyYieldsToFocus()
    {
        var manager = Player.GetComponent<CollectionManager>();
        CollectionManager.TryGetCollectible("snail_shell", out CollectibleData shell);
        // Calling the method directly twice: the second call is refused and logged, and the count
        // for the meadow group stays at 1.
        manager.DiscoverCollectible(shell);
        manager.DiscoverCollectible(shell);
        Assert.Contains("Collectible snail_shell already discovered.", logs);
        Assert.Equal(1, manager.GetDiscoveredCount("meadow"));
        // The chat command path refuses the same rediscovery, and also an unknown id, with
        // messages shown on screen.
        string screen = Run("as Alice /discovercollectible snail_shell", "as Alice /discovercollectible golden_egg", "screen");
        Assert.Contains("Collectible 'snail_shell' is already discovered.", screen);
        Assert.Contains("Collectible with ID 'golden_egg' not found.", screen);

        Assert.Contains("Meadow Finds", Run("key c", "screen"));
        Assert.DoesNotContain("Meadow Finds", Run("key c", "screen"));
        // While the chat input has the focus, the key is typed, not a toggle
        Assert.DoesNotContain("Meadow Finds", Run("key enter", "key c", "screen"));
    }

    [Fact]
    public void ReactingInTimeGoesOnToTheNextNodeAndTooLateFails()
    {
        // Walking right for 2.4 s reaches the interactable object. The E key starts the chain, and
        // its reaction prompt is showing after 0.5 s.
        Run("hold a 2.4", "key e", "wait 0.5");
        Assert.Contains("Reaction prompt", Run("screen"));
        // After the X key the prompt is still shown 0.5 s later. Waiting 2 s more without pressing
        // anything ends it with the too-slow failure.
        Run("key x", "wait 0.5");
        Assert.Contains("Reaction prompt", Run("screen"));
        Run("wait 2");
        string screen = Run("screen");
        Assert.DoesNotContain("Reaction prompt", screen);
        Assert.Contains("Failed. Too slow to react...", screen);
    }

    [Fact]
    public void TooLateCancelsTheRestAndOnlyObserversInRangeInteract()
    {
        // At the start position the E key starts nothing, because no interactable object is in
        // reach.
        Run("key e", "wait 0.5");
        Assert.DoesNotContain("Reaction prompt", Run("screen"));
        // With no reaction within 2.5 s, the server logs that the reaction node cancelled the
        // chain, and no later prompt appears.
        Run("hold a 2.4", "key e", "wait 2.5");
        Assert.Contains("[Server] Interaction chain cancelled for Alice by node ReactionNode", logs);
        Assert.DoesNotContain("Reaction prompt", Run("wait 1", "screen"));

        // The second scene is loaded alongside the first. Its object is not observed by the
        // player's connection, so the server refuses the interact command.
        SceneManager.LoadSceneAsync(OddSpell.Example.Scenes.SecondScenePath, LoadSceneMode.Additive);
        Run("wait 0.1", "as Alice cmd PlayerInteractServerHandler.CmdInteract Far Stone", "wait 0.5");
        Assert.Contains("Player connection(0) is not observing interactable object Far Stone", logs);
        Assert.DoesNotContain("Reaction prompt", Run("screen"));
    }
}
