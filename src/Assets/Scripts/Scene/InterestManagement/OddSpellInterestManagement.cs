/*
 * Extends Mirror's scene interest management with per-object connection filters. After the base
 * rules pick observers by scene, an object with a HideForConnectionFlagCondition or
 * ShowForConnectionFlagCondition drops every connection its component rejects; with both
 * components, a connection must pass both. OnRebuildObservers applies this to a full rebuild and
 * OnCheckObserver to a single new connection, so both paths give the same answer.
 */
using System.Collections.Generic;
using Mirror;

public class OddSpellInterestManagement : SceneInterestManagement
{
    [ServerCallback]
    public override void SetHostVisibility(NetworkIdentity identity, bool visible)
    {
        if (!NetworkServer.active) return;

        // Canvases under the object are switched along with the base call, so UI attached to a
        // hidden object is hidden for the host too.
        base.SetHostVisibility(identity, visible);

        // enable/disable all canvases
        foreach (var canvas in identity.GetComponentsInChildren<UnityEngine.Canvas>())
        {
            canvas.enabled = visible;
        }
    }

    public override void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnectionToClient> newObservers)
    {
        base.OnRebuildObservers(identity, newObservers);

        // Additional rule: remove observers that the connection flag conditions reject
        if (identity.TryGetComponent(out HideForConnectionFlagCondition hideCondition))
        {
            // Rejected connections are collected first because removing from a HashSet while
            // enumerating it throws InvalidOperationException.
            var toRemove = new List<NetworkConnectionToClient>();
            foreach (var observer in newObservers)
            {
                if (!hideCondition.ShouldBeObserver(observer))
                {
                    toRemove.Add(observer);
                }
            }
            foreach (var observer in toRemove)
            {
                newObservers.Remove(observer);
            }
        }
        if (identity.TryGetComponent(out ShowForConnectionFlagCondition showCondition))
        {
            var toRemove = new List<NetworkConnectionToClient>();
            foreach (var observer in newObservers)
            {
                if (!showCondition.ShouldBeObserver(observer))
                {
                    toRemove.Add(observer);
                }
            }
            foreach (var observer in toRemove)
            {
                newObservers.Remove(observer);
            }
        }
    }
    public override bool OnCheckObserver(NetworkIdentity identity, NetworkConnectionToClient newObserver)
    {
        // The filters run before the base scene check, and any rejection returns false at once.
        if (identity.TryGetComponent(out HideForConnectionFlagCondition hideCondition))
        {
            if (!hideCondition.ShouldBeObserver(newObserver)) return false;
        }
        if (identity.TryGetComponent(out ShowForConnectionFlagCondition showCondition))
        {
            if (!showCondition.ShouldBeObserver(newObserver)) return false;
        }
        return base.OnCheckObserver(identity, newObserver);
    }
}
