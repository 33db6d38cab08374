// Stand-in for Mirror's interest management (Mirror): which connections observe a spawned object; scene-based rules. Written from the project's callers.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror;

// NetworkServer.aoi is the one on the NetworkManager's object, found when the server starts.
public abstract class InterestManagement : MonoBehaviour
{
    public abstract bool OnCheckObserver(NetworkIdentity identity, NetworkConnectionToClient newObserver);

    public abstract void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnectionToClient> newObservers);

    // Objects the host's own client doesn't observe stay in memory but are not drawn.
    public virtual void SetHostVisibility(NetworkIdentity identity, bool visible)
    {
        foreach (Renderer rend in identity.GetComponentsInChildren<Renderer>(true))
        {
            rend.enabled = visible;
        }
    }

    public virtual void Rebuild(NetworkIdentity identity, bool initialize) => NetworkServer.RebuildObservers(identity, initialize);

    protected void RebuildAll() => NetworkServer.RebuildAll();

    internal virtual void Tick()
    {
    }
}

// Observers of an object are the connections whose player is in the object's scene; rebuilt when something changes scene.
public class SceneInterestManagement : InterestManagement
{
    Dictionary<NetworkIdentity, Scene> lastScene = new Dictionary<NetworkIdentity, Scene>();

    public override bool OnCheckObserver(NetworkIdentity identity, NetworkConnectionToClient newObserver) =>
        newObserver.identity != null && identity.gameObject.scene == newObserver.identity.gameObject.scene;

    public override void OnRebuildObservers(NetworkIdentity identity, HashSet<NetworkConnectionToClient> newObservers)
    {
        Scene scene = identity.gameObject.scene;
        foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
        {
            if (conn.isReady && conn.identity != null && conn.identity.gameObject.scene == scene)
            {
                newObservers.Add(conn);
            }
        }
    }

    internal override void Tick()
    {
        bool moved = false;
        var now = new Dictionary<NetworkIdentity, Scene>();
        foreach (NetworkIdentity identity in NetworkServer.spawned.Values)
        {
            Scene scene = identity.gameObject.scene;
            now[identity] = scene;
            moved |= lastScene.TryGetValue(identity, out Scene was) && was != scene;
        }
        lastScene = now;
        if (moved)
        {
            RebuildAll();
        }
    }
}
