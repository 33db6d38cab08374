/*
 * Holds one party's membership as a set of player identities plus a leader. After every change
 * that leaves at least one member, it pushes the whole party to each member's client. Callers set
 * leader themselves: AddMember never assigns it, while RemoveMember passes it on when the leader
 * leaves.
 */
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;

public class Party
{
    public readonly HashSet<NetworkIdentity> members = new HashSet<NetworkIdentity>();
    public NetworkIdentity leader;

    public void AddMember(NetworkIdentity player)
    {
        if (members.Add(player))
        {
            NotifyAllMembers();
        }
    }

    public void RemoveMember(NetworkIdentity player)
    {
        if (!members.Remove(player))
        {
            return; // player not in party
        }

        // With nobody left there is no one to notify, and leader keeps pointing at the removed
        // player.
        if (members.Count == 0)
        {
            return; // no one left in party
        }

        if (player == leader)
        {
            leader = GetAnyMember();
        }

        NotifyAllMembers();
    }

    public bool IsLeader(NetworkIdentity player)
    {
        return player == leader;
    }

    NetworkIdentity GetAnyMember()
    {
        // HashSet order is unspecified, so the new leader is whichever member enumeration yields
        // first, not the longest-standing one.
        List<NetworkIdentity> temp = new List<NetworkIdentity>(members);
        return temp.Count > 0 ? temp[0] : null;
    }

    void NotifyAllMembers()
    {
        foreach (NetworkIdentity member in members)
        {
            member.GetComponent<PlayerPartyHandler>()?.TargetUpdateParty(member.connectionToClient, this);
        }
    }
}
