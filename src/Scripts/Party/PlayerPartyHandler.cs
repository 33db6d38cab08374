/*
 * Runs party membership on the server and relays the results to each player's client. Buttons in
 * PartyUI call the Cmd methods, which check currentParty and send chat errors on failure;
 * successful changes go through Party, whose notifications reach clients via TargetUpdateParty.
 * Every member's handler points at the same Party object, so one AddMember or RemoveMember call is
 * seen by all of them. Invites take two steps: the leader's command stores the leader as the
 * target's pendingInviter, and the target's later accept must name that same identity. The local
 * player's instance also binds the party toggle input to the window.
 */
using System;
using Mirror;
using UI.Controls;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.UIElements;

public class PlayerPartyHandler : NetworkBehaviour
{
    /// <summary>
    /// Set on the server only; the client learns of its party through TargetUpdateParty instead.
    /// </summary>
    Party currentParty;

    // The player whose invite this player may accept (server)
    NetworkIdentity pendingInviter;

    InputAction partyMenuAction;

    public override void OnStartLocalPlayer()
    {
        if (!isClient)
            return;

        // Get action
        partyMenuAction = InputSystem.actions.FindAction("PartyToggle");

        // Register callbacks
        partyMenuAction.performed += PartyMenuToggle_performed;
    }

    [Client]
    private void OnPartyChanged(Party oldParty, Party newParty)
    {
        Debug.Log($"Party changed from {oldParty} to {newParty}");

        if (newParty == null)
        {
            PartyUI.Instance.HideActiveParty();
        }
        else
        {
            PartyUI.Instance.UpdateMemberList(newParty);
            PartyUI.Instance.ShowActiveParty(newParty);
        }
    }

    [Client]
    private void PartyMenuToggle_performed(InputAction.CallbackContext context)
    {
        // Handle closing focussed windows
        UnityEngine.UIElements.Focusable focussed;

        // While any UI element has focus the key does not toggle: a focused DraggableWindow of any
        // kind closes the party window, and any other focused element just swallows the press.
        if (UIGroupManager.Instance.IsAnyFocussed(out focussed))
        {
            if (focussed is DraggableWindow)
                PartyUI.Instance.SetOpen(false);

            return;
        }

        // Otherwise, toggle party window
        PartyUI.Instance.Toggle();
    }

    private void OnDestroy()
    {
        // Only the local player subscribed in OnStartLocalPlayer, so only it has a callback to
        // remove.
        if (!isLocalPlayer)
            return;

        if (partyMenuAction != null)
        {
            partyMenuAction.performed -= PartyMenuToggle_performed;
            partyMenuAction = null;
        }
    }

    [Command]
    public void CmdCreateParty()
    {
        if (currentParty != null)
        {
            GetComponent<ChatMessaging>().SendSystemError("You are already in a party.");
            return;   // already partied
        }

        // Leader is set before AddMember so that the notification AddMember sends already names
        // the creator as leader.
        Party newParty = new Party
        {
            leader = netIdentity
        };
        newParty.AddMember(netIdentity);
        currentParty = newParty;
    }

    [Command]
    public void CmdInviteToParty(NetworkIdentity target)
    {
        TryInviteToParty(target);
    }

    [Command]
    public void CmdInviteToParty(string targetName)
    {
        // Takes the first connection whose character name matches ignoring case; for example,
        // 'rogue' finds 'Rogue'.
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn?.identity == null)
                continue;

            PlayerCustomization customization = conn.identity.GetComponent<PlayerCustomization>();
            if (customization.characterName.Equals(targetName, StringComparison.OrdinalIgnoreCase))
            {
                TryInviteToParty(conn.identity);
                return;
            }
        }

        GetComponent<ChatMessaging>().SendSystemError($"Player '{targetName}' not found.");
    }

    void TryInviteToParty(NetworkIdentity target)
    {
        if (currentParty == null || currentParty.leader != netIdentity)
        {
            GetComponent<ChatMessaging>().SendSystemError("You are not the party leader.");
            return; // not partied or not party leader
        }

        PlayerPartyHandler targetPartyHandler = target.GetComponent<PlayerPartyHandler>();
        if (targetPartyHandler.currentParty != null)
        {
            GetComponent<ChatMessaging>().SendSystemError("Target is already in a party.");
            return; // target already partied
        }

        // A target holds a single pending invite, so a newer invite replaces an older one from
        // another leader.
        targetPartyHandler.pendingInviter = netIdentity;
        // Invoked on the target's handler with the target's connection so the RPC reaches the
        // invited client, not the inviter.
        targetPartyHandler.TargetShowPartyInvite(target.connectionToClient, netIdentity);
    }

    [TargetRpc]
    public void TargetShowPartyInvite(NetworkConnection conn, NetworkIdentity from)
    {
        PartyUI.Instance.ShowInvite(from);

        string inviteFrom = from.GetComponent<PlayerCustomization>()?.characterName ?? "an unknown user";
        ChatUI.Instance.AddChatLine($"You have received a party invite from '{inviteFrom}'. Press 'P' to view the invite.");
    }

    [Command]
    public void CmdAcceptInvite(NetworkIdentity inviter)
    {
        // Rejects any inviter other than the one most recently stored by TryInviteToParty.
        if (inviter != pendingInviter)
        {
            GetComponent<ChatMessaging>().SendSystemError("You have no invite from this player.");
            return; // not invited by this player
        }

        PlayerPartyHandler inviterPartyHandler = inviter.GetComponent<PlayerPartyHandler>();
        if (inviterPartyHandler.currentParty == null)
        {
            GetComponent<ChatMessaging>().SendSystemError("This party has been disbanded.");
            return; // party no longer exists
        }

        if (currentParty != null)
        {
            GetComponent<ChatMessaging>().SendSystemError("You are already in a party.");
            return; // player already partied
        }

        // AddMember notifies every member, newcomer included, and both handlers then share the one
        // Party instance.
        inviterPartyHandler.currentParty.AddMember(netIdentity);
        currentParty = inviterPartyHandler.currentParty;
        pendingInviter = null;
    }

    [Command]
    public void CmdLeaveParty()
    {
        if (currentParty == null)
        {
            GetComponent<ChatMessaging>().SendSystemError("You are not in a party.");
            return; // not in a party
        }

        currentParty.RemoveMember(netIdentity);
        currentParty = null;

        // RemoveMember only notifies those still in the party, so the leaver's own client is told
        // separately.
        TargetUpdateParty(connectionToClient, null);
    }

    [Command]
    public void CmdKickMember(NetworkIdentity member)
    {
        if (currentParty == null)
        {
            GetComponent<ChatMessaging>().SendSystemError("You are not in a party.");
            return; // not in a party
        }

        if (currentParty.leader != netIdentity)
        {
            GetComponent<ChatMessaging>().SendSystemError("You cannot kick members as are not the party leader.");
            return; // not party leader
        }

        currentParty.RemoveMember(member);
        PlayerPartyHandler memberPartyHandler = member.GetComponent<PlayerPartyHandler>();
        memberPartyHandler.currentParty = null;
        // As with leaving, the kicked player is outside the set RemoveMember notified, so it gets
        // its own null update.
        memberPartyHandler.TargetUpdateParty(member.connectionToClient, null);
    }

    [TargetRpc]
    public void TargetUpdateParty(NetworkConnection conn, Party party)
    {
        if (party == null)
        {
            PartyUI.Instance.HideActiveParty();
        }
        else
        {
            PartyUI.Instance.ShowActiveParty(party);
        }
    }

    /// <summary>
    /// Server-side cleanup for a disconnecting connection: removal reassigns the leader if needed
    /// and updates the remaining members, and no RPC goes to the departing client.
    /// </summary>
    internal static void HandleDisconnect(NetworkConnectionToClient conn)
    {
        if (conn.identity == null)
            return;

        PlayerPartyHandler partyHandler = conn.identity.GetComponent<PlayerPartyHandler>();
        if (partyHandler.currentParty == null)
            return;

        partyHandler.currentParty.RemoveMember(conn.identity);
        partyHandler.currentParty = null;
    }
}
