// Stand-in for Mirror's NetworkBehaviour (Mirror): a component of a networked object, with its identity's state and the start/stop callbacks. Written from the project's callers.
using UnityEngine;

namespace Mirror;

public enum SyncDirection
{
    ServerToClient,
    ClientToServer
}

public abstract class NetworkBehaviour : MonoBehaviour
{
    public SyncDirection syncDirection = SyncDirection.ServerToClient;

    NetworkIdentity identityCache;

    public NetworkIdentity netIdentity
    {
        get
        {
            if (identityCache == null)
            {
                identityCache = GetComponentInParent<NetworkIdentity>(true);
            }
            return identityCache;
        }
    }

    public bool isServer => netIdentity != null && netIdentity.isServer;
    public bool isClient => netIdentity != null && netIdentity.isClient;
    public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
    public bool isOwned => netIdentity != null && netIdentity.isOwned;
    public uint netId => netIdentity != null ? netIdentity.netId : 0;
    public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;
    public NetworkConnection connectionToServer => netIdentity != null ? netIdentity.connectionToServer : null;

    // Whether this side may change the synced state: the owner for client-to-server, else the server.
    public bool authority => isClient ? syncDirection == SyncDirection.ClientToServer && isOwned : syncDirection == SyncDirection.ServerToClient;

    public virtual void OnStartServer()
    {
    }

    public virtual void OnStopServer()
    {
    }

    public virtual void OnStartClient()
    {
    }

    public virtual void OnStopClient()
    {
    }

    public virtual void OnStartLocalPlayer()
    {
    }
}
