/*
 * Drives the party window's UI Toolkit elements on the client. Its buttons send party commands
 * through the local player's PlayerPartyHandler, and that handler calls back into the shared
 * static Instance to show invites and redraw the member list. Bind must run before any other
 * method, since it caches every element reference and wires each button. An incoming invite is
 * remembered until it is accepted or declined, and accepting hands that identity back to the
 * server. The window switches between a no-party layout with only the create button and an
 * active-party layout with leave, invite and the member list.
 */
using System;
using Mirror;
using UI;
using UI.Controls;
using UnityEngine.UIElements;

public class PartyUI : UIGroupBindable
{
    /// <summary>
    /// Set by the constructor, so it refers to the most recently constructed PartyUI.
    /// </summary>
    public static PartyUI Instance;
    public PartyUI()
    {
        Instance = this;
    }

    VisualElement root;

    //  Elements
    DraggableWindow window;
    VisualElement memberList;
    VisualElement invitePanel;
    Button inviteButton;
    Label inviteText;
    Button createButton;
    Button acceptButton;
    Button declineButton;
    Button leaveButton;

    NetworkIdentity pendingInviteFrom;

    public override void Bind(VisualElement root)
    {
        this.root = root;
        //  Cache all element references
        window = root.Q<DraggableWindow>("window");
        invitePanel = root.Q<VisualElement>("invite-panel");
        inviteText = root.Q<Label>("invite-text");
        acceptButton = root.Q<Button>("accept-button");
        declineButton = root.Q<Button>("decline-button");
        createButton = root.Q<Button>("create-button");
        leaveButton = root.Q<Button>("leave-button");
        memberList = root.Q<VisualElement>("party-member-list");
        inviteButton = root.Q<Button>("invite-button");

        createButton.clicked += OnCreateParty;
        acceptButton.clicked += OnAcceptInvite;
        declineButton.clicked += HideInvite;
        leaveButton.clicked += OnLeaveParty;
        inviteButton.clicked += OnInviteButtonClicked;

        // Start with no invite and the no-party button layout, and keep the window closed until it
        // is opened.
        HideInvite();
        HideActiveParty();
        window.Title = "Party";
        window.Hide();
    }

    public void UpdateMemberList(Party party)
    {
        // The list is rebuilt from scratch on each call, so repeated updates never duplicate rows.
        memberList.Clear();
        foreach (NetworkIdentity member in party.members)
        {
            String memberName = member.GetComponent<PlayerCustomization>().characterName;
            VisualElement element = new VisualElement();
            element.AddToClassList("party-member");
            Label name = new Label(memberName);
            name.AddToClassList("party-member-name");
            element.Add(name);

            // Kick buttons appear only on the leader's own client and never on the leader's own
            // row; for example, a three-member party led by the local player shows two.
            if (party.leader == NetworkClient.localPlayer && member != NetworkClient.localPlayer)
            {
                Button kickButton = new Button(() => KickMember(member))
                {
                    text = "Kick"
                };
                kickButton.AddToClassList("button");
                kickButton.AddToClassList("kick-button");
                element.Add(kickButton);
            }

            memberList.Add(element);
        }
    }

    private void KickMember(NetworkIdentity member)
    {
        NetworkClient.localPlayer.GetComponent<PlayerPartyHandler>().CmdKickMember(member);
    }

    void OnInviteButtonClicked()
    {
        PlayerPartyHandler handler = NetworkClient.localPlayer.GetComponent<PlayerPartyHandler>();
        ModalController.Instance.Query(
            "Invite to Party",
            "Enter the name of a character to invite to your party.",
            (input) =>
            {
                // The typed text goes to the server unchanged, and the character name lookup
                // happens there.
                handler.CmdInviteToParty(input);
            }
        );
    }

    public void ShowInvite(NetworkIdentity from)
    {
        pendingInviteFrom = from;
        invitePanel.style.display = DisplayStyle.Flex;
        // Uses the inviter's GameObject name, while the chat message sent alongside it uses the
        // character name.
        inviteText.text = $"{from.name} invited you to their party.";
    }

    void HideInvite()
    {
        invitePanel.style.display = DisplayStyle.None;
        pendingInviteFrom = null;
    }

    internal void ShowActiveParty(Party newParty)
    {
        // A null party closes the window outright, whereas HideActiveParty only swaps the buttons
        // and empties the list.
        if (newParty == null)
        {
            window.Hide();
            return;
        }

        window.Show();
        UpdateMemberList(newParty);
        leaveButton.style.display = DisplayStyle.Flex;
        inviteButton.style.display = DisplayStyle.Flex;
        createButton.style.display = DisplayStyle.None;
    }

    internal void HideActiveParty()
    {
        memberList.Clear();
        leaveButton.style.display = DisplayStyle.None;
        inviteButton.style.display = DisplayStyle.None;
        createButton.style.display = DisplayStyle.Flex;
    }

    void OnCreateParty()
    {
        NetworkClient.localPlayer.GetComponent<PlayerPartyHandler>().CmdCreateParty();
    }

    void OnAcceptInvite()
    {
        // Ignores a click when no invite is stored, such as after declining has cleared it.
        if (pendingInviteFrom == null)
            return;

        NetworkClient.localPlayer.GetComponent<PlayerPartyHandler>().CmdAcceptInvite(pendingInviteFrom);
        // The panel closes as soon as the command is sent; any rejection arrives later as a chat
        // error.
        HideInvite();
    }

    void OnLeaveParty()
    {
        NetworkClient.localPlayer.GetComponent<PlayerPartyHandler>().CmdLeaveParty();
    }

    internal void Toggle()
    {
        window.Toggle();
    }

    internal void SetOpen(bool isOpen)
    {
        if (isOpen)
        {
            window.Show();
        }
        else
        {
            window.Hide();
        }
    }
}
